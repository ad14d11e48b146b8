/*
 * Generic helpers for an enum type T, built on reflection over its members and their attributes. A
 * value maps to and from text in three ways: its name, its DescriptionAttribute text, or its
 * SavedValue text, with the name used whenever the attribute is absent. Parsing walks the values
 * from GetValues and returns the first match. Failures surface as InvalidEnumArgumentException
 * naming the type, the input and the calling method. The binding-list builders pair each value's
 * integer with its display text, and the comparer classes chain property-based sorts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Library
{
    public static class Enum<T> where T : IConvertible
    {
        /// <summary>
        /// Any failure is replaced by an InvalidEnumArgumentException, without keeping the original
        /// exception. That covers null, an unknown name, or T not being an enum. Enum.Parse is
        /// case-sensitive here and also accepts numeric text such as "7", even when no member has
        /// that number.
        /// </summary>
        public static T Parse(string value)
        {
            try
            {
                return (T)System.Enum.Parse(typeof(T), value);
            }
            catch
            {
                throw Enum<T>.GetInvalidEnumArgumentException(value, "value", MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Example: a member Pending marked [Description("On hold")] matches "On hold" but not
        /// "Pending", because the description replaces the name. A member without the attribute
        /// matches by its name. If two members share a text, the one earlier in GetValues order
        /// wins.
        /// </summary>
        public static T ParseByDescription(string Description)
        {
            try
            {
                List<T> Values = Enum<T>.GetValues();
                foreach (T t in Values)
                {
                    string value = t.ToString();
                    DescriptionAttribute Attrib = t.GetAttribute<DescriptionAttribute>();
                    if (!Attrib.IsNull())
                    {
                        value = Attrib.Description;
                    }

                    if (value == Description)
                    {
                        return t;
                    }
                }
                throw Enum<T>.GetInvalidEnumArgumentException(Description, "Description", MethodBase.GetCurrentMethod());
            }
            catch (Exception ex)
            {
                // The check is for the exact type, so the no-match exception is rethrown
                // unchanged. Any other exception is wrapped with the input text in the message.
                if(ex.GetType() == typeof(InvalidEnumArgumentException))
                {
                    throw ex;
                }
                throw new InvalidEnumArgumentException("'" + Description + "' is an invalid description to parse into enum '" + typeof(T).ToString() + "'.", ex);
            }
        }

        /// <summary>
        /// Same search as ParseByDescription, but it compares SavedValue.ValueSaved. Example: a
        /// member marked [SavedValue("S")] parses from "S" and no longer from its own name.
        /// ArgsParameters uses this for the Mode and PostAction arguments.
        /// </summary>
        public static T ParseByValueSaved(string ValueSaved)
        {
            try
            {
                List<T> Values = Enum<T>.GetValues();
                foreach (T t in Values)
                {
                    string value = t.ToString();
                    SavedValue Attrib = t.GetAttribute<SavedValue>();
                    if (Attrib != null)
                    {
                        value = Attrib.ValueSaved;
                    }

                    if (value == ValueSaved)
                    {
                        return t;
                    }
                }
                throw Enum<T>.GetInvalidEnumArgumentException(ValueSaved, "ValueSaved", MethodBase.GetCurrentMethod());
            }
            catch (Exception ex)
            {
                if (ex.GetType() == typeof(InvalidEnumArgumentException))
                {
                    throw ex;
                }
                throw new InvalidEnumArgumentException("'" + ValueSaved + "' is an invalid saved value to parse into enum '" + typeof(T).ToString() + "'.", ex);
            }
        }

        public static List<T> GetValues()
        {
            // Enum.GetValues returns members sorted by underlying value, and this order decides
            // which member wins when the parse loops find duplicate texts.
            return System.Enum.GetValues(typeof(T)).OfType<T>().ToList();
        }

        public static List<T> GetValues(EnumBindingListOrderBy OrderBy)
        {
            List<T> Values = Enum<T>.GetValues();
            if (OrderBy == EnumBindingListOrderBy.Description)
            {
                // Compares display texts with culture-aware string.CompareTo. List.Sort is not
                // stable, so members with equal text may come out in either order.
                Values.Sort(delegate(T t1, T t2)
                            {
                                string value1 = t1.ToString();
                                DescriptionAttribute Attrib1 = t1.GetAttribute<DescriptionAttribute>();
                                if (Attrib1 != null)
                                {
                                    value1 = Attrib1.Description;
                                }

                                string value2 = t2.ToString();
                                DescriptionAttribute Attrib2 = t2.GetAttribute<DescriptionAttribute>();
                                if (Attrib2 != null)
                                {
                                    value2 = Attrib2.Description;
                                }

                                return value1.CompareTo(value2);
                            });
            }
            return Values;
        }

        public static SortableBindingList<KeyValuePair<int, string>> GetBindingList()
        {
            // Same as the ordered overload, with values left in GetValues order.
            return Enum<T>.GetBindingList(EnumBindingListOrderBy.None);
        }

        public static SortableBindingList<KeyValuePair<int, string>> GetBindingList(EnumBindingListOrderBy OrderBy)
        {
            SortableBindingList<KeyValuePair<int, string>> BindingList = new SortableBindingList<KeyValuePair<int, string>>();
            List<T> Values = Enum<T>.GetValues();
            foreach (T t in Values)
            {
                string value = t.ToString();
                DescriptionAttribute Attrib = t.GetAttribute<DescriptionAttribute>();
                if (Attrib != null)
                {
                    value = Attrib.Description;
                }
                // Convert.ToInt32 turns the value into its underlying integer for the key. An
                // underlying value outside the int range throws OverflowException.
                BindingList.Add(new KeyValuePair<int, string>(Convert.ToInt32(t), value));
            }

            if(OrderBy == EnumBindingListOrderBy.Description)
            {
                BindingList.ApplySort("Value", ListSortDirection.Ascending);
            }

            return BindingList;
        }
        /// <summary>
        /// Builds the same list as GetBindingList, but keeps only values whose attribute A yields,
        /// under the field name AttribFieldFilterName, a value equal to AttribFilterValue by
        /// Equals.
        /// </summary>
        public static SortableBindingList<KeyValuePair<int, string>> GetBindingListByAttribute<A, Z>(Z AttribFilterValue, string AttribFieldFilterName, EnumBindingListOrderBy OrderBy)
            where A : Attribute
        {
            SortableBindingList<KeyValuePair<int, string>> BindingList = new SortableBindingList<KeyValuePair<int, string>>();
            List<T> Values = Enum<T>.GetValues();
            foreach (T t in Values)
            {
                A Attrib = t.GetAttribute<A>();

                if (Attrib.GetAttributeFieldValue<Z>(AttribFieldFilterName).Equals(AttribFilterValue))
                {
                    string value = t.ToString();
                    DescriptionAttribute DescAttrib = t.GetAttribute<DescriptionAttribute>();
                    if (DescAttrib != null)
                    {
                        value = DescAttrib.Description;
                    }

                    BindingList.Add(new KeyValuePair<int, string>(Convert.ToInt32(t), value));
                }
            }

            if (OrderBy == EnumBindingListOrderBy.Description)
            {
                BindingList.ApplySort("Value", ListSortDirection.Ascending);
            }

            return BindingList;
        }

        /// <summary>
        /// Only builds the exception; callers throw it. CallerName joins the module file name, the
        /// reflected type name (Enum`1 for this class) and the method name with dots.
        /// </summary>
        public static InvalidEnumArgumentException GetInvalidEnumArgumentException(object EnumValue, string EnumVariableName, MethodBase CallerMethod)
        {
            string CallerName = CallerMethod.Module.Name + "." + CallerMethod.ReflectedType.Name + "." + CallerMethod.Name;
            return new InvalidEnumArgumentException(
                "The enum '" + typeof(T).FullName + "' of type '" + EnumVariableName + "' and value '" + EnumValue + "' is not recognized at '" + CallerName + "'.");
        }
    }

    /// <summary>
    /// Compares items through a chain of property sorts. The first comparer that finds a difference
    /// decides, and later ones only break ties. Example: with Name ascending then Size descending,
    /// two items with equal Name are ordered larger Size first. With no sorts, every pair compares
    /// equal.
    /// </summary>
    public class PropertyComparerCollection<T> : System.Collections.Generic.IComparer<T>
    {
        private readonly System.ComponentModel.ListSortDescriptionCollection sorts;
        private readonly PropertyComparer<T>[] comparers;

        public System.ComponentModel.ListSortDescriptionCollection Sorts
        {
            get { return sorts; }
        }

        /// <summary>
        /// Each ListSortDescription becomes one PropertyComparer in the same order, so the
        /// collection's order is the priority order. A null collection throws
        /// ArgumentNullException.
        /// </summary>
        public PropertyComparerCollection(ListSortDescriptionCollection sorts)
        {
            if (sorts == null) throw new ArgumentNullException("sorts");
            this.sorts = sorts;
            var list = new System.Collections.Generic.List<PropertyComparer<T>>();
            foreach (System.ComponentModel.ListSortDescription item in sorts)
            {
                list.Add(new PropertyComparer<T>(item.PropertyDescriptor,
                    item.SortDirection == System.ComponentModel.ListSortDirection.Descending));
            }
            comparers = list.ToArray();
        }

        /// <summary>
        /// With no sorts, PrimaryProperty is null and PrimaryDirection falls back to Ascending.
        /// </summary>
        public System.ComponentModel.PropertyDescriptor PrimaryProperty
        {
            get { return comparers.Length > 0 ? comparers[0].Property : null; }
        }

        public System.ComponentModel.ListSortDirection PrimaryDirection
        {
            get { return comparers.Length > 0 ? (comparers[0].Descending ? System.ComponentModel.ListSortDirection.Descending : System.ComponentModel.ListSortDirection.Ascending) : System.ComponentModel.ListSortDirection.Ascending; }
        }

        /// <summary>
        /// Explicit implementation, so Compare is reachable only through an IComparer&lt;T&gt;
        /// reference.
        /// </summary>
        int System.Collections.Generic.IComparer<T>.Compare(T x, T y)
        {
            int result = 0;
            for (int i = 0; i < comparers.Length; i++)
            {
                result = comparers[i].Compare(x, y);
                if (result != 0) break;
            }
            return result;
        }
    }

    public class PropertyComparer<T> : System.Collections.Generic.IComparer<T>
    {
        private readonly bool descending;
        private readonly System.ComponentModel.PropertyDescriptor property;


        public bool Descending
        {
            get { return descending; }
        }
        public System.ComponentModel.PropertyDescriptor Property
        {
            get { return property; }
        }

        public PropertyComparer(System.ComponentModel.PropertyDescriptor property,
            bool descending)
        {
            if (property == null) throw new ArgumentNullException("property");
            this.descending = descending;
            this.property = property;
        }

        /// <summary>
        /// Comparer.Default puts null before any non-null value and throws ArgumentException when
        /// neither value implements IComparable. Descending simply negates the result.
        /// </summary>
        public int Compare(T x, T y)
        {
            int cmp = System.Collections.Comparer.Default.Compare(
                property.GetValue(x), property.GetValue(y));
            return descending ? -cmp : cmp;
        }
    }
}
