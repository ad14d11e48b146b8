/*
 * xUnit tests that pin the behaviour of the Library helpers. They cover enum parsing by saved
 * value, by description and by name, enum binding lists sorted and filtered by attribute, and
 * string, date, value and file helpers, plus deep cloning. The Colours enum supplies the
 * attributes for the enum tests. DateAndValueRules changes the process-wide TZ variable, and its
 * finally block puts it back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Xunit;
using Library;

namespace BinaryLoader.Tests
{
    public class LibraryTests
    {
        public enum Colours
        {
            /// <summary>
            /// Red, Blue and Amber carry a Description; Green has only a SavedValue, so the tests
            /// below show what happens when each attribute is absent.
            /// </summary>
            [Description("Red colour")][DataModuleType(DataModuleType.ModuleTypes.In)] Red,
            [Description("Blue colour")][DataModuleType(DataModuleType.ModuleTypes.Out)] Blue,
            [Description("Amber colour")][DataModuleType(DataModuleType.ModuleTypes.In)] Amber,
            [SavedValue("G")][DataModuleType(DataModuleType.ModuleTypes.In)] Green
        }

        [Fact]
        public void EnumParsing()
        {
            Assert.Equal(Modes.Append, Enum<Modes>.ParseByValueSaved("A"));
            Assert.Equal(PostActions.Move, Enum<PostActions>.ParseByValueSaved("M"));
            // Red has no SavedValue, so ParseByValueSaved is expected to fall back to the member
            // name.
            Assert.Equal(Colours.Red, Enum<Colours>.ParseByValueSaved("Red"));
            // A member with a SavedValue is no longer matched by its name.
            Assert.Throws<InvalidEnumArgumentException>(() => Enum<Modes>.ParseByValueSaved("Append"));
            // Lower-case "a" fails where "A" succeeds, so saved-value matching is case-sensitive.
            Assert.Throws<InvalidEnumArgumentException>(() => Enum<Modes>.ParseByValueSaved("a"));
            Assert.Equal(Colours.Amber, Enum<Colours>.ParseByDescription("Amber colour"));
            // Green has no Description, so its name stands in for one.
            Assert.Equal(Colours.Green, Enum<Colours>.ParseByDescription("Green"));
            // A part of a description does not match; the whole text is needed.
            Assert.Throws<InvalidEnumArgumentException>(() => Enum<Colours>.ParseByDescription("Amber"));
            Assert.Throws<InvalidEnumArgumentException>(() => Enum<Colours>.Parse("Purple"));
        }

        [Fact]
        public void EnumListsOrderedByDescription()
        {
            string[] Sorted = { "Amber colour", "Blue colour", "Green", "Red colour" };
            // Sorting by description puts Green among the others under its name, as the Sorted
            // array expects.
            Assert.Equal(Sorted, Enum<Colours>.GetValues(EnumBindingListOrderBy.Description).Select(c => c.Description()));
            // With no order given, the list keeps declaration order.
            Assert.Equal(new[] { "Red colour", "Blue colour", "Amber colour", "Green" }, Enum<Colours>.GetBindingList().Select(p => p.Value));
            SortableBindingList<KeyValuePair<int, string>> List = Enum<Colours>.GetBindingList(EnumBindingListOrderBy.Description);
            Assert.Equal(Sorted, List.Select(p => p.Value));
            // Keys are the underlying enum values: Amber 2, Blue 1, Green 3, Red 0.
            Assert.Equal(new[] { 2, 1, 3, 0 }, List.Select(p => p.Key));

            // Keeps the members whose DataModuleType attribute has ModuleType equal to In (Red,
            // Amber and Green), then sorts them by description.
            SortableBindingList<KeyValuePair<int, string>> Ins = Enum<Colours>.GetBindingListByAttribute<DataModuleType, DataModuleType.ModuleTypes>(DataModuleType.ModuleTypes.In, "ModuleType", EnumBindingListOrderBy.Description);
            Assert.Equal(new[] { "Amber colour", "Green", "Red colour" }, Ins.Select(p => p.Value));
            // A property name that the attribute lacks is expected to throw
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => Enum<Colours>.GetBindingListByAttribute<DataModuleType, int>(0, "Missing", EnumBindingListOrderBy.None));
            // The property exists, but asking for it as int instead of ModuleTypes is expected to
            // throw InvalidCastException.
            Assert.Throws<InvalidCastException>(() => Enum<Colours>.GetBindingListByAttribute<DataModuleType, int>(0, "ModuleType", EnumBindingListOrderBy.None));
        }

        [Fact]
        public void StringRules()
        {
            // Removal repeats until nothing is left to remove: "aabb" becomes "ab", then "".
            Assert.Equal("", "aabb".RemoveSubstring("ab"));
            // Inserted text is not searched again; otherwise "aa" for "a" would never end.
            Assert.Equal("aaaa", "aa".Replace("a", "aa", StringComparison.Ordinal));
            Assert.Equal("xXaA", "aXaA".ReplaceFirstOccurrence("a", "x"));
            // Matching is case-sensitive: the upper-case A at the end is skipped, and the last "a"
            // is the one at index 2.
            Assert.Equal("aXxA", "aXaA".ReplaceLastOccurrence("a", "x"));
            // Underscores count as spaces, and case is ignored.
            Assert.True("Field_Name".IsEqual("field name"));
            // "pdf" matches "PDF", so the list check ignores case.
            Assert.True("A Report.PDF".Contains(new List<string> { "xls", "pdf" }));
            Assert.Equal("abc", "abcdef".TrimLength(3));
            // A length of 0 leaves the string whole.
            Assert.Equal("abcdef", "abcdef".TrimLength(0));
            Assert.True("*.*".IsStarFileExtension());
            Assert.True("*.pdf".IsStarFileExtension());
            // "*.*" and "*.pdf" pass, but "*.html5" is rejected.
            Assert.False("*.html5".IsStarFileExtension());
            // Tabs and line breaks count as spaces, and each run becomes a single space.
            Assert.Equal("a b c", "a \t b\r\nc".CollapseSpaces());
            Assert.Equal("C:\\dir", TALLETOHelper.AddStringToStart("dir", "C:\\"));
            // The prefix is added only when the string does not already start with it.
            Assert.Equal("C:\\dir", TALLETOHelper.AddStringToStart("C:\\dir", "C:\\"));
            Assert.Equal("dir\\", TALLETOHelper.AddStringToEnd("dir\\", "\\"));
            // Splits on commas without trimming, so the leading space and the trailing empty item
            // are kept.
            Assert.Equal(new List<string> { "a", " b", "" }, TALLETOHelper.GetExtensions("a, b,"));
        }

        [Fact]
        public void DateAndValueRules()
        {
            // DateTime.MinValue and null both format as an empty string.
            Assert.Equal("", DateTime.MinValue.ToDDMMMHHMMSS());
            Assert.Equal("", DateTime.MinValue.ToYYYYMMDD());
            Assert.Equal("", ((DateTime?)null).ToYYYYMMDDHHMMSSMM());
            Assert.Equal("20260304", new DateTime(2026, 3, 4).ToYYYYMMDD());
            // The milliseconds take three digits, so 89 ms shows as "089".
            Assert.Equal("20260304050607089", ((DateTime?)new DateTime(2026, 3, 4, 5, 6, 7, 89)).ToYYYYMMDDHHMMSSMM());

            // Each date gets the offset of its own season, whatever the season now.
            string Zone = Environment.GetEnvironmentVariable("TZ");
            // Setting TZ and clearing the cache makes TimeZoneInfo.Local read the zone again.
            Environment.SetEnvironmentVariable("TZ", "Europe/Madrid");
            TimeZoneInfo.ClearCachedData();
            try
            {
                // In January Madrid is UTC+1, so 12:00 becomes 13:00; in July it is UTC+2, so
                // 12:00 becomes 14:00.
                Assert.Equal(new DateTime(2026, 1, 15, 13, 0, 0), TALLETOHelper.UTCToLocal(new DateTime(2026, 1, 15, 12, 0, 0)));
                Assert.Equal(new DateTime(2026, 7, 15, 14, 0, 0), TALLETOHelper.UTCToLocal(new DateTime(2026, 7, 15, 12, 0, 0)));
            }
            finally
            {
                // Runs even if an assert fails, so later tests see the original zone.
                Environment.SetEnvironmentVariable("TZ", Zone);
                TimeZoneInfo.ClearCachedData();
            }

            // Zero, text that is not a number, and empty text all give null.
            Assert.Null(TALLETOHelper.TextToIntNullNoCeroes("0"));
            Assert.Null(TALLETOHelper.TextToIntNullNoCeroes("abc"));
            Assert.Null(TALLETOHelper.TextToIntNullNoCeroes(""));
            Assert.Equal(12, TALLETOHelper.TextToIntNullNoCeroes("12"));
            // 3.5 is not an integer, so the default 7 is returned rather than a rounded value.
            Assert.Equal(7, 3.5.GetIntOrDefault(7));
            // A number followed by text is rejected as a whole.
            Assert.Equal(7, "12abc".GetIntOrDefault(7));
            Assert.Equal(12, "12".GetIntOrDefault(7));
            Assert.Equal("x", ((object)null).GetStringOrDefault("x"));
            Assert.True(((object)null).IsNullOrEmptyString());
            Assert.True("".IsNullOrEmptyString());
            // Zero is a value, not empty.
            Assert.False(0.IsNullOrEmptyString());
            // DBNull counts as null and gets the default.
            Assert.Equal("d", TALLETOHelper.ISNULL<object>(DBNull.Value, "d"));
            Assert.Equal(5, TALLETOHelper.ISToIntNULL(null, 5));
            // Compares values across numeric types: int 5 equals long 5.
            Assert.True(TALLETOHelper.AreEqual(5, 5L));
            Assert.True(TALLETOHelper.AreEqual(null, null));
            // null equals only null.
            Assert.False(TALLETOHelper.AreEqual(null, 0));
            Assert.Equal(DBNull.Value, ((object)null).DBValue());
            Assert.Equal("S", Modes.Snapshot.ValueSaved());
            Assert.Equal("Red colour", Colours.Red.Description());
            Assert.Equal(DataModuleType.ModuleTypes.Out, DataModuleType.GetEntityTypeModuleType(Colours.Blue));
            // An enum with no DataModuleType attribute gives NotModule.
            Assert.Equal(DataModuleType.ModuleTypes.NotModule, DataModuleType.GetEntityTypeModuleType(Modes.Append));
        }

        [Fact]
        public void FileRules()
        {
            // A GUID in the name keeps parallel runs from sharing a folder.
            string Folder = Path.Combine(Path.GetTempPath(), "LibraryTests" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Folder, "sub"));
            string ReadOnly = Path.Combine(Folder, "ro.txt");
            File.WriteAllText(ReadOnly, "a\r\nb");
            // Each line, the last one included, ends with Environment.NewLine, so "a\r\nb" comes
            // back with a line break after b.
            Assert.Equal("a" + Environment.NewLine + "b" + Environment.NewLine, TALLETOHelper.GetTextFile(ReadOnly));
            Assert.Equal("", TALLETOHelper.GetTextFile(Path.Combine(Folder, "missing.txt")));
            File.SetAttributes(ReadOnly, FileAttributes.ReadOnly);
            Assert.True(TALLETOHelper.IsFileReadOnly(ReadOnly));
            File.WriteAllText(Path.Combine(Folder, "b.txt"), "b");

            // null means the path is valid; a read-only file does not change that.
            Assert.Null(TALLETOHelper.ValidateFileNameAndPath(ReadOnly));
            Assert.Equal("There is no directory in the file path given.", TALLETOHelper.ValidateFileNameAndPath("load.log"));
            string Missing = Path.Combine(Folder, "missing");
            // The message names the missing directory and ends with a line break.
            Assert.Equal("The directory given '" + Missing + "' in the file path does not exist." + Environment.NewLine, TALLETOHelper.ValidateFileNameAndPath(Path.Combine(Missing, "load.log")));

            // ro.txt is still read-only here, yet the asserts below expect every top-level file
            // gone and the subdirectory kept.
            TALLETOHelper.CleanFoder(Folder, true);
            Assert.Empty(Directory.GetFiles(Folder));
            Assert.True(Directory.Exists(Path.Combine(Folder, "sub")));
            Directory.Delete(Folder, true);
        }

        [Fact]
        public void CloneIsDeep()
        {
            Dictionary<string, List<int>> Source = new Dictionary<string, List<int>> { { "a", new List<int> { 1 } } };
            SortableBindingList<Dictionary<string, List<int>>> List = new SortableBindingList<Dictionary<string, List<int>>> { Source };
            Dictionary<string, List<int>> Copy = Source.Clone();
            SortableBindingList<Dictionary<string, List<int>>> ListCopy = List.Clone();
            // The inner list is changed after cloning; the copies still holding only 1 shows that
            // nested collections were copied, not shared.
            Source["a"].Add(2);
            Assert.Equal(new[] { 1 }, Copy["a"]);
            Assert.Equal(new[] { 1 }, ListCopy[0]["a"]);
            Assert.NotSame(Source, ListCopy[0]);
        }
    }
}
