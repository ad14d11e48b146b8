/*
 * Attribute that attaches a database type name, as plain text, to whatever it decorates.
 */
using System;

namespace Library
{
    public class DBTypeAttribute : Attribute
    {
        public string DBType;

        public DBTypeAttribute(string DBType)
        {
            this.DBType = DBType;
        }
    }
}
