/*
 * Attribute that links a value to a .NET Type. GetType reads it from an enum value through the
 * shared attribute helper and returns DefaultType when the value has no such attribute.
 */
using System;

namespace Library
{
    public class TypeAttribute : Attribute
    {
        public Type UnderlyingType;

        public TypeAttribute(Type UnderlyingType)
        {
            this.UnderlyingType = UnderlyingType;
        }

        public static Type GetType<T>(T EnumValue, Type DefaultType)
        {
            TypeAttribute Attrib = Extensions.GetAttribute<TypeAttribute>(EnumValue);
            if (Attrib == null)
            {
                return DefaultType;
            }
            else
            {
                return Attrib.UnderlyingType;
            }
        }
    }
}
