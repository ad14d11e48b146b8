/*
 * Prints a message to the console and appends it to the log file as one line, prefixed by the
 * local time from ToDDMMMHHMMSS and " - ". FileMode.Append creates the file when it is absent, and
 * each call opens and closes the file.
 */
using System;
using System.Linq;
using Library;
using System.IO;

namespace BinaryLoader
{
    public class SaveLog
    {
        public static void Save(string LogFile, string Message)
        {
            Console.WriteLine(Message);
            using(FileStream F = File.Open(LogFile, FileMode.Append))
            {
                using (StreamWriter Writer = new StreamWriter(F))
                {
                    Writer.WriteLine(DateTime.Now.ToLocalTime().ToDDMMMHHMMSS() + " - " + Message);
                }
            }
        }
    }
}
