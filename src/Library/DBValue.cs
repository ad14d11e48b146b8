/*
 * Attribute that attaches a string value, stored exactly as given, to whatever it decorates.
 */
using System;

namespace Library
{
    public class DBValue : Attribute
    {
        public string Value;

        public DBValue(string Value)
        {
            this.Value = Value;
        }
    }
}
