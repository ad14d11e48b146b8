/*
 * Attribute giving an enum member the text that Enum<T>.ParseByValueSaved matches in place of its
 * name.
 */
using System;

namespace Library
{
    public class SavedValue : Attribute
    {
        public string ValueSaved;

        public SavedValue(string ValueSaved)
        {
            this.ValueSaved = ValueSaved;
        }
    }
}
