/*
 * Attribute that tags a value with a module direction: In, Out, InAndOut or NotModule.
 * GetEntityTypeModuleType reads the tag from an enum value through the shared attribute helper. It
 * returns NotModule when the value carries no such attribute, so untagged and NotModule-tagged
 * values look the same to callers.
 */
using System;

namespace Library
{
    public class DataModuleType : Attribute
    {
        #region Types
        public enum ModuleTypes
        {
            NotModule = 0,
            In,
            Out,
            InAndOut
        }
        #endregion

        public ModuleTypes ModuleType;

        public DataModuleType(DataModuleType.ModuleTypes ModuleType)
        {
            this.ModuleType = ModuleType;
        }

        public static DataModuleType.ModuleTypes GetEntityTypeModuleType<T>(T EnumValue)
        {
            DataModuleType Attrib = Extensions.GetAttribute<DataModuleType>(EnumValue);
            if (Attrib == null)
            {
                return DataModuleType.ModuleTypes.NotModule;
            }
            else
            {
                return Attrib.ModuleType;
            }
        }
    }
}
