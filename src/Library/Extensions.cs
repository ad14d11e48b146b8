using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.Serialization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

namespace Library
{
    public static class Extensions
    {

        #region StringBuilder

        public static void Clear(this StringBuilder strBuilder)
        {
            try
            {
                strBuilder.Length = 0;
            }
            catch (OutOfMemoryException)
            {
                //we put this to give the thread the oportunity to clear some space in the memory:
                Thread.Sleep(200);
                // The retry happens once; a second OutOfMemoryException goes to the caller.
                strBuilder.Length = 0;
            }

        }
        #endregion

        #region DateTime
        /// <summary>
        /// Converts the specified DateTime value from one time zone to another.
        /// </summary>
        /// <param name="DT">The date and time to convert.</param>
        /// <param name="sourceTimeZone">The sourceTimeZone, destinationTimeZone, destinationApplyDayLightSaving, gives the conversion zone.
        /// </param>
        /// <param name="destinationTimeZone"></param>
        /// <param name="destinationApplyDayLightSaving"></param>
        /// <returns>The converted DateTime.</returns>
        public static DateTime ConvertTimeZone(this DateTime DT, TimeZoneInfo sourceTimeZone, TimeZoneInfo destinationTimeZone, bool destinationApplyDayLightSaving)
        {
            // ConvertTime throws when DT's Kind does not match sourceTimeZone, for example a Utc
            // value with a non-UTC source zone.
            DateTime Ret = TimeZoneInfo.ConvertTime(DT, sourceTimeZone, destinationTimeZone);

            if (!destinationApplyDayLightSaving)
            {
                // Takes one hour off to give standard time. This assumes the zone's daylight
                // offset is exactly one hour.
                if (destinationTimeZone.IsDaylightSavingTime(Ret))
                    Ret = Ret.AddHours(-1);

            }

            return Ret;
        }

        public static string ToDDMMMHHMMSS(this DateTime dt)
        {
            // MinValue stands for "no date", so it formats as an empty string instead of 01-Jan.
            if (dt == DateTime.MinValue)
                return "";
            else
                return dt.ToString("dd-MMM HH:mm:ss");

        }

        public static string ToYYYYMMDD(this DateTime dt)
        {
            if (dt == DateTime.MinValue)
                return "";
            else
                return dt.ToString("yyyyMMdd");

        }
        public static string ToYYYYMMDDHHMMSSMM(this DateTime dt)
        {
            if (dt == DateTime.MinValue)
                return "";
            else
                return dt.ToString("yyyyMMddHHmmssfff");

        }
        public static string ToDDMMYYYYHHMM(this DateTime dt)
        {
            if (dt == DateTime.MinValue)
                return "";
            else
                return dt.ToString("dd/MM/yyyy HH:mm");

        }
        public static string ToYYYYMMDD(this DateTime? dt)
        {
            if (dt == null)
                return "";
            else
                return ToYYYYMMDD(dt.Value);

        }
        public static string ToYYYYMMDDHHMMSSMM(this DateTime? dt)
        {
            if (dt == null)
                return "";
            else
                return ToYYYYMMDDHHMMSSMM(dt.Value);

        }
        public static string ToDDMMYYYYHHMM(this DateTime? dt)
        {
            if (dt == null)
                return "";
            else
                return ToDDMMYYYYHHMM(dt.Value);

        }

        #endregion

        #region Strings

        public static bool IsStarFileExtension(this string s)
        {
            if (s == "*.*")
                return true;
            else
                if (s.Length >= 4 && s.Length <= 5 && s.Substring(0, 2) == "*.")
                    return true;


            return false;

        }


        /// <summary>
        /// Extension method to replace the first occurance of given string
        /// </summary>
        public static String ReplaceFirstOccurrence(this string Source, String Find, String Replace)
        {
            int Place = Source.IndexOf(Find);
            return (Place == -1) ? Source : Source.Remove(Place, Find.Length).Insert(Place, Replace);
        }
        /// <summary>
        /// Replaces the last occurance of the find string
        /// </summary>
        /// <param name="Source"></param>
        /// <param name="Find"></param>
        /// <param name="Replace"></param>
        /// <returns></returns>
        public static String ReplaceLastOccurrence(this string Source, String Find, String Replace)
        {
            int Place = Source.LastIndexOf(Find);
            return (Place == -1) ? Source : Source.Remove(Place, Find.Length).Insert(Place, Replace);
        }
        public static string RemoveSubstring(this string value, string Substring)
        {
            var idx = value.IndexOf(Substring);

            // The search starts again from the beginning after each removal, so pieces joined by a
            // removal are removed too. For example, "aabb" with "ab" becomes "".
            while (idx > -1)
            {
                value = value.Remove(idx, Substring.Length);
                idx = value.IndexOf(Substring);
            }



            return value;


        }
        public static string TrimLength(this string value, int NewLength)
        {
            // Zero or a negative NewLength means no limit.
            if (NewLength > 0)
                if (value.Length > NewLength)
                    value = value.Substring(0, NewLength);

            return value;


        }
        /// <summary>
        /// Collapses every run of whitespace in a string into a single space
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string CollapseSpaces(this string value)
        {

            return Regex.Replace(value, @"\s+", " ");

        }
        /// <summary>
        /// Compares two strings ignoring case, underscores and spaces
        /// </summary>
        /// <param name="value">first string to compare</param>
        /// <param name="Otherstring">second string to compare</param>
        /// <returns></returns>
        public static bool IsEqual(this string value, string Otherstring)
        {
            string StringToCompare1, StringToCompare2;
            // Underscores and spaces are removed, and ToLower follows the current culture, so
            // "Field_Name" equals "field name". Only space characters are removed, not other
            // whitespace.
            StringToCompare1 = value.ToLower().RemoveSubstring("_").RemoveSubstring(" ");
            StringToCompare2 = Otherstring.ToLower().RemoveSubstring("_").RemoveSubstring(" ");

            return StringToCompare1 == StringToCompare2 ? true : false;

        }

        /// <summary>
        /// This method performs a case insensitive search of any of the given strings.
        /// </summary>
        /// <param name="value">string in which the search is performed</param>
        /// <param name="ValuesToSearch">the string list to search</param>
        /// <returns></returns>
        public static bool Contains(this string value, List<string> ValuesToSearch)
        {

            if (value.IsNullOrEmptyString())
                return false;

            foreach (string s in ValuesToSearch)
                if (value.Contains(s, StringComparison.OrdinalIgnoreCase))
                    return true;


            return false;

        }

        public static bool Contains(this string source, string value, StringComparison comparison)
        {
            return source.IndexOf(value, comparison) >= 0;

        }

        public static string Replace(this string source, string oldValue, string newValue, StringComparison comparison)
        {
            StringBuilder sb = new StringBuilder();

            int previousIndex = 0;
            int index = source.IndexOf(oldValue, comparison);
            while (index != -1)
            {
                sb.Append(source.Substring(previousIndex, index - previousIndex));
                sb.Append(newValue);
                // The search goes on after the match, so the replacement text is never searched
                // again. For example, replacing "a" with "aa" in "aa" gives "aaaa". An empty
                // oldValue would loop forever.
                index += oldValue.Length;

                previousIndex = index;
                index = source.IndexOf(oldValue, index, comparison);
            }
            sb.Append(source.Substring(previousIndex));

            return sb.ToString();

        }

        #endregion

        #region Objects
        public static string GetStringOrDefault(this object o, string Default)
        {
            if (o.IsNull())
                return Default;
            else
                return o.ToString();

        }

        public static int GetIntOrDefault(this object o, int Default)
        {
            int IntValue;
            if (o.IsNull())
                return Default;
            else
            {
                // Parses the ToString text, so 3.0 or "12abc" gives the default.
                if (int.TryParse(o.ToString(), out IntValue))
                    return IntValue;
                else
                    return Default;
            }

        }
        /// <summary>
        /// Cheks weater an object type is a string
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static bool IsString(this object o)
        {
            // A null value throws NullReferenceException here. IsNullOrEmptyString avoids this by
            // checking for null first.
            return o.GetType() == typeof(String);
        }

        public static bool IsNull(this object o)
        {

            if (o == null)
                return true;
            else
                return false;
        }

        public static bool IsNullOrEmptyString(this object o)
        {
            if (IsNull(o))
                return true;

            if (IsString(o))
                return string.IsNullOrEmpty(o.ToString());

            return false;
        }

        #endregion

        #region List<string>
        public static List<string> ToLower(this List<string> l)
        {
            List<string> Liste = new List<string>(l.Count);
            foreach (string s in l)
                Liste.Add(s.ToLower());

            return Liste;
        }

        #endregion

        #region DataReader

        public static object DBValue(this object ObjectEvaluated)
        {
            if (ObjectEvaluated == null)
                return DBNull.Value;
            else
                return ObjectEvaluated;
        }

        #endregion

        #region Attributes

        public static T GetAttributeFieldValue<T>(this Attribute AttributeValue, string AttribFieldName)
        {
            Type AttributeType = AttributeValue.GetType();
            System.Reflection.FieldInfo FldInfo = AttributeType.GetField(AttribFieldName);
            if (FldInfo != null)
            {
                object AttribFldValue = FldInfo.GetValue(AttributeValue);
                // Needs the exact type, so a derived value or a boxed value of another numeric
                // type is rejected. A null field value throws NullReferenceException.
                if (AttribFldValue.GetType() == typeof(T))
                    return (T)AttribFldValue;
                else
                    throw new InvalidCastException("Field in attribute " + AttributeType.ToString() + "." + AttribFieldName + " is of incorrect type.");
            }
            else
                throw new InvalidOperationException("Field " + AttribFieldName + " not found in attribute type " + AttributeType.ToString());
            
        }

        public static A GetAttribute<A>(this object o) where A : System.Attribute
        {
            // We can now get the type of the attribute we have passed in at 
            // design time instead of hard coding it.
            Type att = typeof(A);

            // Get the type information from the object instance
            Type t = o.GetType();

            // this will return us a field information object ofr the field 
            // 'o' is referring to.
            System.Reflection.FieldInfo fi = t.GetField(o.ToString());

            if (fi != null)
            {
                // We can pass in an optional boolean to check for inheritance.
                System.Attribute[] attrs = 
                    (System.Attribute[])fi.GetCustomAttributes(att, false);

                // Check that we have attributes and return the first.
                // There should only be one because AllowMultiple is false.
                if (attrs != null && attrs.Length > 0)
                {
                    foreach (System.Attribute a in attrs)
                    {
                        // We have to cast here and perform an exact type 
                        // comparison because we could have multiple attributes
                        // and inheritance could cause us to return the wrong one.
                        if (a.GetType() == att)
                            return (A)a;
                    }
                }
            }
            return null;
        }


        public static string Description(this System.Enum e)
        {
            System.ComponentModel.DescriptionAttribute a = e.GetAttribute<System.ComponentModel.DescriptionAttribute>();

            return (a == null) ? e.ToString() : a.Description;
        }

        public static string ValueSaved(this System.Enum e)
        {
            SavedValue a = e.GetAttribute<SavedValue>();

            return (a == null) ? e.ToString() : a.ValueSaved;
        }
        public static string DBValue(this System.Enum e)
        {
            Library.DBValue a = e.GetAttribute<Library.DBValue>();

            return (a == null) ? e.ToString() : a.Value;
        }
        #endregion

        #region SqlCommand

        public static int ExecuteNonQuery(this SqlCommand Comm, CommandType CommandType, string SQL)
        {
            Comm.CommandType = CommandType;
            Comm.CommandText = SQL;
            // The command text and type stay set on Comm after the call.
            return (Comm.ExecuteNonQuery());

        }

        public static int ExecuteNonQuery(this SqlCommand Comm, CommandType CommandType, int Timeout, string SQL)
        {
            Comm.CommandType = CommandType;
            Comm.CommandTimeout = Timeout;
            Comm.CommandText = SQL;
            return (Comm.ExecuteNonQuery());

        }
        #endregion

        #region SqlDataReader
        /// <summary>
        /// Returns the value on the FieldName, In case the value is DBNULL return the default value
        /// </summary>
        /// <param name="myReader"></param>
        /// <param name="FieldName"></param>
        /// <returns></returns>
        public static T GetValue<T>(this SqlDataReader myReader, string FieldName, T DefaultValue)
        {
            int Ord = myReader.GetOrdinal(FieldName);
            if (!myReader.IsDBNull(Ord))
                return (T)myReader.GetValue(Ord);


            return DefaultValue;


        }
        #endregion

        #region SQLParameter

        public static void AddNewSQLParameter(this SqlParameterCollection Params, string ParamName, object ParamValue)
        {

            SqlParameter NewParameter = null;



            if (ParamValue == null)
                NewParameter = new SqlParameter(ParamName, DBNull.Value);
            else
                NewParameter = new SqlParameter(ParamName, ParamValue);


            Params.Add(NewParameter);

        }
        #endregion
        #region ISerializable
        /// <summary>
        /// This method creates a clone of the object passed as parameter. I can be used on any property that is serilizable.
        /// </summary>
        public static T Clone<T>(this T source) where T : ISerializable
        {
            if (object.ReferenceEquals(source, null))
            {
                return default(T);
            }

            // Needs every type in the graph to be marked [Serializable]. The copy is deep.
            IFormatter formatter = new BinaryFormatter();
            Stream stream = new MemoryStream();
            using (stream)
            {
                formatter.Serialize(stream, source);
                stream.Seek(0, SeekOrigin.Begin);
                return (T)formatter.Deserialize(stream);
            }

        }
        public static SortableBindingList<T> Clone<T>(this SortableBindingList<T> listToClone) where T : ISerializable
        {
            SortableBindingList<T> Ret = new SortableBindingList<T>();
            foreach (T obj in listToClone)
                Ret.Add(obj.Clone());

            return Ret;
        }


        #endregion

        #region Bool conversions
        public static bool ToBool(this Int32 e)
        {
            if (e != 0)
                return true;
            else
                return false;


        }
        public static int ToInt(this bool e)
        {
            if (e == false)
                return 0;
            else
                return 1;


        }

        #endregion
    }
}
