using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;

namespace Library
{
    public class TALLETOHelper
    {
        #region DB
        /// <summary>
        /// Returns the value on the FieldName marked as UTC, In case the value is DBNULL return null
        /// </summary>
        /// <param name="myReader"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public static DateTime? GetReaderDateTimeToLocalTimeNull(SqlDataReader myReader, string fieldName)
        {
            // The stored value is taken to be UTC; only the Kind is changed, so the clock value
            // itself is never shifted to local time despite the method name.
            DateTime? UTCDateTime = GetReaderDateTimeNull(myReader, fieldName);
            if (UTCDateTime != null)
            {
                // SpecifyKind keeps the ticks and only relabels the Kind, so later ToLocalTime
                // calls convert from UTC instead of treating the value as local.
                UTCDateTime = DateTime.SpecifyKind((DateTime)UTCDateTime, DateTimeKind.Utc);
            }
            

            return UTCDateTime;

        }
        /// <summary>
        /// Returns the value on the FieldName marked as UTC, In case the value is DBNULL return DateTime.MinValue
        /// </summary>
        /// <param name="myReader"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public static DateTime GetReaderDateTimeToLocalTime(SqlDataReader myReader, string fieldName)
        {
            // A DBNull column comes back as DateTime.MinValue tagged as UTC, so callers that test
            // for MinValue still see it.
            return DateTime.SpecifyKind(GetReaderDateTime(myReader, fieldName), DateTimeKind.Utc);
        }

        /// <summary>
        /// Returns the value on the FieldName, In case the value is DBNULL return null
        /// </summary>
        /// <param name="myReader"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public static DateTime? GetReaderDateTimeNull(SqlDataReader myReader, string fieldName)
        {
            // GetOrdinal throws IndexOutOfRangeException when the column name is not in the result
            // set, so every reader helper fails the same way on a bad name.
            int Ord = myReader.GetOrdinal(fieldName);
            if (!myReader.IsDBNull(Ord))
            {
                return myReader.GetDateTime(Ord);

            }
            return null;
        }
        /// <summary>
        /// Returns the value on the FieldName, In case the value is DBNULL return DateTime.MinValue
        /// </summary>
        /// <param name="myReader"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public static DateTime GetReaderDateTime(SqlDataReader myReader, string fieldName)
        {
            int Ord = myReader.GetOrdinal(fieldName);
            if (!myReader.IsDBNull(Ord))
            {
                return myReader.GetDateTime(Ord);

            }
            // DateTime.MinValue stands for DBNull here; the date formatting extensions turn
            // MinValue into an empty string.
            return DateTime.MinValue;
        }
        /// <summary>
        /// Returns the value on the FieldName, In case the value is DBNULL return null
        /// </summary>
        /// <param name="myReader"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public static int? GetReaderIntNull(SqlDataReader myReader, string fieldName)
        {
            int Ord = myReader.GetOrdinal(fieldName);
            if (!myReader.IsDBNull(Ord))
            {
                return myReader.GetInt32(Ord);

            }
            return null;
        }
        /// <summary>
        /// Returns the value on the FieldName, In the case it's DBNull an error ocurrs (it will try to convert a null value in an integer)
        /// </summary>
        /// <param name="myReader"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public static int GetReaderInt(SqlDataReader myReader, string fieldName)
        {
            int Ord = myReader.GetOrdinal(fieldName);
            // No DBNull check is made, so a null column throws instead of returning a default.
            return myReader.GetInt32(Ord);

        }
        /// <summary>
        /// Returns the value on the FieldName, In case the value is DBNULL return the default value
        /// </summary>
        /// <param name="myReader"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public static string GetReaderString(SqlDataReader myReader, string fieldName, string DefaultValue)
        {
            int Ord = myReader.GetOrdinal(fieldName);
            if (!myReader.IsDBNull(Ord))
            {
                return myReader.GetString(Ord);

            }
            return DefaultValue;

        }
        /// <summary>
        /// Returns the value on the FieldName, In case the value is DBNULL return default
        /// </summary>
        /// <param name="myReader"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public static bool GetReaderBoolean(SqlDataReader myReader, string fieldName, bool DefaultValue)
        {
            int Ord = myReader.GetOrdinal(fieldName);
            if (!myReader.IsDBNull(Ord))
            {
                return myReader.GetBoolean(Ord);

            }
            return DefaultValue;

        }
        /// <summary>
        /// Returns the value on the FieldName, In case the value is DBNULL return null
        /// </summary>
        /// <param name="myReader"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public static bool? GetReaderBooleanNull(SqlDataReader myReader, string fieldName)
        {
            int Ord = myReader.GetOrdinal(fieldName);
            if (!myReader.IsDBNull(Ord))
            {
                return myReader.GetBoolean(Ord);

            }
            return null;

        }
        /// <summary>
        /// Returns the value on the FieldName, In case the value is DBNULL return null
        /// </summary>
        /// <param name="myReader"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public static double? GetReaderDoubleNull(SqlDataReader myReader, string fieldName)
        {
            int Ord = myReader.GetOrdinal(fieldName);
            if (!myReader.IsDBNull(Ord))
            {
                return myReader.GetDouble(Ord);

            }
            return null;
        }
        /// <summary>
        /// Returns the value on the FieldName, In the case it's DBNull an error ocurrs (it will try to convert a null value in a double)
        /// </summary>
        /// <param name="myReader"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public static double GetReaderDouble(SqlDataReader myReader, string fieldName)
        {

            int Ord = myReader.GetOrdinal(fieldName);
            return myReader.GetDouble(Ord);

        }
        /// <summary>
        /// Returns the value on the FieldName, In case the value is DBNULL return null
        /// </summary>
        /// <param name="myReader"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public static Single? GetReaderSingleNull(SqlDataReader myReader, string fieldName)
        {
            int Ord = myReader.GetOrdinal(fieldName);
            if (!myReader.IsDBNull(Ord))
            {
                // GetSqlSingle returns SqlSingle, and the explicit cast unwraps it to float; this
                // branch only runs when the value is not null.
                return (Single)myReader.GetSqlSingle(Ord);

            }
            return null;
        }
        /// <summary>
        /// Returns the value on the FieldName, In the case it's DBNull an error ocurrs (it will try to convert a null value in a single)
        /// </summary>
        /// <param name="myReader"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public static Single GetReaderSingle(SqlDataReader myReader, string fieldName)
        {

            int Ord = myReader.GetOrdinal(fieldName);
            // Casting a null SqlSingle throws SqlNullValueException, so callers must be sure the
            // column is never null.
            return (Single)myReader.GetSqlSingle(Ord);

        }

        #endregion
        
        #region File

        /// <summary>
        /// Check if the path and file name are ok
        /// </summary>
        /// <param name="FileNameAndPath"></param>
        /// <returns>Return null if all is OK</returns>
        public static string ValidateFileNameAndPath(string FileNameAndPath)
        {
            string ReturnValue = null;

            // GetDirectoryName returns null for a root such as "C:\" and empty for a bare file
            // name, and the null-safe check below covers both.
            string DirName = Path.GetDirectoryName(FileNameAndPath);

            if (DirName.IsNullOrEmptyString())
                ReturnValue = "There is no directory in the file path given.";
            else
                if (!Directory.Exists(DirName))
                    ReturnValue = "The directory given '" + DirName + "' in the file path does not exist." + Environment.NewLine;
                else
                    if (Directory.Exists(FileNameAndPath + "\\"))
                        ReturnValue = "The file path entered is directory, you need to add a file name or extension.";
                    else
                        if (Path.GetFileName(FileNameAndPath).IsNullOrEmptyString())
                            ReturnValue = "There is no file name in the file path given.";




            return ReturnValue;

        }
        /// <summary>
        /// Remove all the files in a folder
        /// </summary>
        /// 
        public static void CleanFoder(string Folder, bool AlsoDeleteReadOnly)
        {
            if (Directory.Exists(Folder))
            {
                string[] Files = Directory.GetFiles(Folder);
                // Read-only files make File.Delete throw, so their attributes are reset to Normal
                // first. Subfolders are left in place.
                if (AlsoDeleteReadOnly)
                {
                    foreach (string FileName in Files)
                    {
                        File.SetAttributes(FileName, FileAttributes.Normal);
                        File.Delete(FileName);

                    }
                }
                else
                {
                    foreach (string FileName in Files)
                    {
                        File.Delete(FileName);

                    }
                }
            }

        }

        /// <summary>
        /// Delete teh files passed by Parameter
        /// </summary>
        /// <param name="Files"></param>
        public static void DeleteFiles(List<string> Files)
        {
            foreach (string FileName in Files)
            {
                File.Delete(FileName);

            }
        }
        public static bool IsFileReadOnly(string FileName)
        {
            // Tests only the ReadOnly bit, so other attributes such as Hidden do not change the
            // result.
            return ((File.GetAttributes(FileName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly);
        }


        /// <summary>
        /// Remove the path from a list of file names (List(of string) of files with path)
        /// </summary>
        /// <param name="FileNames"></param>
        /// <returns></returns>
        public static List<string> RemovePath(List<string> FileNames)
        {
            List<string> Files = new List<string>();
            foreach (string FileName in FileNames)
            {
                Files.Add(Path.GetFileName(FileName));
            }
            return Files;
        }
        /// <summary>
        /// Gets the file size of a given file name (with path)
        /// </summary>
        /// <param name="FileName"></param>
        /// <returns></returns>
        public static Int64 GetFileSize(string FileName)
        {
            FileInfo FI = new FileInfo(FileName);
            return FI.Length;
        }
        /// <summary>
        /// Splits the comma separated extensions string into a list of string
        /// </summary>
        /// <param name="ExtensionsString"></param>
        /// <returns></returns>
        public static List<string> GetExtensions(string ExtensionsString)
        {
            List<string> ret = new List<string>();

            // Parts are kept exactly as written, with no trimming, so "a, b" gives "a" and " b",
            // and an empty input gives one empty entry.
            string[] Extensions = ExtensionsString.Split(new char[] { ',' });

            foreach (string Extension in Extensions)
                ret.Add(Extension);

            return ret;
        }
        #endregion

        #region Datetime

        /// <summary>
        /// Converts a utc datetime to local datetime
        /// </summary>
        /// <param name="UTCDateTime"></param>
        /// <returns></returns>
        public static DateTime UTCToLocal(DateTime UTCDateTime)
        {

            // The offset is the one in force at the given date, so a winter date gets the winter
            // offset even in summer.
            double UTCDif = TimeZoneInfo.Local.GetUtcOffset(System.DateTime.SpecifyKind(UTCDateTime, DateTimeKind.Utc)).TotalHours;
            return UTCDateTime.AddHours(UTCDif);
        }


        #endregion

        #region Values

        /// <summary>
        /// Retrieves DefaultValue when the ObjectEvaluated is null or DBNull.
        /// </summary>
        public static T ISNULL<T>(T ObjectEvaluated, T DefaultValue)
        {
            // Casting to object lets one check cover null references, boxed null Nullable values
            // and DBNull without a type constraint.
            if ((object)ObjectEvaluated == null || (object)ObjectEvaluated == (object)DBNull.Value)
                return DefaultValue;
            else
                return ObjectEvaluated;
        }

        public static int? TextToIntNullNoCeroes(string Text)
        {
            int? Ret;
            Ret = null;
            int TempInt = 0;
            if (!Text.IsNullOrEmptyString())
            {
                // When parsing fails TempInt becomes 0, so text that is not a number and the text
                // "0" both give null.
                int.TryParse(Text, out TempInt);
                if (TempInt != 0)
                    Ret = TempInt;
            }
            return Ret;

        }

        /// <summary>
        /// Retrieves DefaultValue when the ObjectEvaluated is null.
        /// </summary>
        public static int? ISToIntNULL(object ObjectEvaluated, int? DefaultValue)
        {
            int? Ret;
            if (ObjectEvaluated == null)
            {
                if (DefaultValue != null)
                    Ret = DefaultValue;
                else
                    Ret = null;
            }
            else
                Ret = (int)ObjectEvaluated;

            return Ret;
        }

        #endregion
      
        #region UtilitiesOld

        public static void SaveDataSetAsXML(DataSet DS, string FileName, bool DeleteIfExists)
        {
            if (DeleteIfExists)
                if (File.Exists(FileName))
                    File.Delete(FileName);

            // Without DeleteIfExists, WriteXml overwrites an existing file anyway, so the flag
            // only makes the delete explicit.
            DS.WriteXml(FileName);

        }
        #endregion

        #region TextFile
        public static string GetTextFile(string FileName)
        {


            StringBuilder sb = new StringBuilder();
            //open the file
            if (File.Exists(FileName))
            {
                using (StreamReader sr = new StreamReader(FileName))
                {
                    string line;
                    // ReadLine removes the line endings and AppendLine adds Environment.NewLine,
                    // so the endings are normalised and a last line without a newline gets one.
                    while ((line = sr.ReadLine()) != null)
                    {
                        sb.AppendLine(line);
                    }
                }
            }
            // A missing file gives an empty string, not an exception.
            return sb.ToString();
        }
        #endregion

        #region String

        public static string AddStringToStart(string TargetString, string StringToAdd)
        {
            string ret = TargetString;

            Int32 LenghtString = StringToAdd.Length;
            //first check weather the first chars are the same as the string to add

            if (ret.Length < LenghtString || ret.Substring(0, LenghtString) != StringToAdd)
                ret = StringToAdd + ret;

            return ret;
        }


        public static string AddStringToEnd(string TargetString, string StringToAdd)
        {
            string ret = TargetString;

            Int32 LenghtString = StringToAdd.Length;
            //first check weather the last chars are the same as the string to add

            if (ret.Length < LenghtString || ret.Substring(ret.Length - LenghtString, LenghtString) != StringToAdd)
                ret = ret + StringToAdd;

            return ret;
        }
        #endregion

        #region Security
        /// <summary>
        /// This function check if the application has permission to write to the given folder
        /// </summary>
        /// <param name="FolderPath"></param>
        /// <returns></returns>
        public static bool HasPermisionToWrite(string FolderPath)
        {

            try
            {
                // A file created and removed at once shows that the folder can be written to.
                using (File.Create(Path.Combine(FolderPath, Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose))
                {
                }
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }
        #endregion

        #region Utility

        /// <summary>
        /// Based on microsofts source for windows service exception handling (supposed to be an unhandled exception catcher for long running apps)
        /// </summary>
        /// <param name="ex"></param>
        public static void HandleUltimateException(Exception ex)
        {
            string ExceptionMessage = "Unhandled exception:" + Environment.NewLine;
            ExceptionMessage += ex.Message + Environment.NewLine;
            // Also report if this exception terminated the process
            ExceptionMessage += "The process will terminate.";
            try
            {
                string FolderPath = AppDomain.CurrentDomain.BaseDirectory;

                // Check that we can write to the applications folder
                // if not use the personal directory
                if (HasPermisionToWrite(FolderPath) == false)
                {
                    FolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

                    if (Directory.Exists(FolderPath) == false || HasPermisionToWrite(FolderPath) == false)
                        FolderPath = Path.GetPathRoot(AppDomain.CurrentDomain.BaseDirectory);


                }

                // Write the exception details to the log file
                using (FileStream fs = File.Open(Path.Combine(FolderPath, "TALLETOExceptionLog.txt"), FileMode.Append))
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    // Save the caption above the exception
                    // record we cannot always write to EventLog or 
                    // the user may not view the log

                    sw.Write(ExceptionMessage);
                }

                Console.Write(ExceptionMessage);
            }
            // Catch and report any errors that occur during the 
            // logging procedure 
            catch (Exception newEx)
            {
                Console.WriteLine(String.Empty);
                Console.WriteLine("Critical exception. The error was:");
                Console.WriteLine(newEx.ToString());
                Console.WriteLine(String.Empty);
                Console.WriteLine("The critical exception occured while trying to save the log file with the following message: ");
                Console.WriteLine(ExceptionMessage);

                string LogName = "TALLETO Ultimate Exceptions";
                string EventSource = "TALLETO";
                // LogName is passed as both the source name checked here and the source created
                // below, and EventSource is used as the log name. Creating a source needs
                // administrative rights, and an exception thrown here leaves this method.
                if (!EventLog.SourceExists(LogName))
                {
                    System.Diagnostics.EventLog.CreateEventSource(LogName, EventSource);
                }

                EventLog.WriteEntry(LogName, ex.ToString(), EventLogEntryType.Error, 0);
            }
            //Wait for a bit to allow the caption to be seen
            Thread.Sleep(5000);
        }

        /// <summary>
        /// Byt using the ToString we garantee to equalize types so it's easy to compare 2 values when we dont know the types duing casting for example integer to integer32 designates the same type, 9and there are 2 diferent microsoft types for them in .net)
        /// </summary>
        /// <param name="Val1"></param>
        /// <param name="Val2"></param>
        /// <returns></returns>
        public static bool AreEqual(object Val1, object Val2)
        {
            if (Val1 == null)
                if (Val2 == null)
                    return true;
                else
                    return false;

            if (Val2 == null)
                return false;

            // Compares the text forms, so the boxed int 5 and the boxed long 5 are equal, and so
            // are 5 and "5". The text forms depend on the current culture.
            return (Val1.ToString() == Val2.ToString());
        }


        #endregion


    }
}
