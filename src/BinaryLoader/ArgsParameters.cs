/*
 * Turns command-line arguments of the form NameValue into read-only settings, then checks the
 * required ones. Each argument is a known prefix glued directly to its value, with no separator.
 * All parsing happens in the constructor, which throws InvalidParameterException at the first
 * missing setting it finds. As side effects, the constructor creates the move directory when the
 * post action is Move. It also creates the log file's directory when that directory is missing, so
 * later file moves and log writes find their folders in place.
 */
using System;
using Library;
using System.IO;

namespace BinaryLoader
{
    public class ArgsParameters
    {
        public string Server { get; private set; }
        public string DatabaseName { get; private set; }
        public string UserName { get; private set; }
        public string Password { get; private set; }
        public int TimeOut { get; private set; }
        public string Table { get; private set; }
        public Modes Mode { get; private set; }
        public string DirectoryRead { get; private set; }
        public bool SubDirs { get; private set; }
        public string Filter { get; private set; }
        public PostActions PostAction { get; private set; }
        public string MoveDir { get; private set; }
        public string LogFile { get; private set; }

        public ArgsParameters(string[] args)
        {
            // Each argument is tested against the prefixes in the order written, and the first
            // prefix it starts with wins. The match is case-sensitive. An argument matching no
            // prefix is ignored, and a repeated prefix overwrites the earlier value. Example:
            // "ServerSQL01" sets Server to "SQL01", and "Server" alone sets it to an empty string.
            foreach (string arg in args)
            {
                if (arg.StartsWith("Server"))
                {
                    this.Server = arg.Substring("Server".Length);
                }
                else if (arg.StartsWith("DatabaseName"))
                {
                    this.DatabaseName = arg.Substring("DatabaseName".Length);
                }
                else if (arg.StartsWith("UserName"))
                {
                    this.UserName = arg.Substring("UserName".Length);
                }
                else if (arg.StartsWith("Password"))
                {
                    this.Password = arg.Substring("Password".Length);
                }
                else if (arg.StartsWith("TimeOut"))
                {
                    // int.Parse throws FormatException for text such as "TimeOut30s". That
                    // exception leaves the constructor as it is, not as InvalidParameterException.
                    this.TimeOut = int.Parse(arg.Substring("TimeOut".Length));
                }
                else if (arg.StartsWith("Table"))
                {
                    this.Table = arg.Substring("Table".Length);
                }
                else if (arg.StartsWith("Mode"))
                {
                    // The text after "Mode" must equal a member's SavedValue text, or the member's
                    // name when it has none. Anything else throws InvalidEnumArgumentException.
                    this.Mode = Enum<Modes>.ParseByValueSaved(arg.Substring("Mode".Length));
                }
                else if (arg.StartsWith("Directory"))
                {
                    this.DirectoryRead = arg.Substring("Directory".Length);
                }
                else if (arg.StartsWith("SubDirs"))
                {
                    // Only the exact text "Y" turns on subdirectory search. "SubDirsy",
                    // "SubDirsYes" and a bare "SubDirs" all give false.
                    this.SubDirs = arg.Substring("SubDirs".Length) == "Y";
                }
                else if (arg.StartsWith("Filter"))
                {
                    this.Filter = arg.Substring("Filter".Length);
                }
                else if (arg.StartsWith("PostAction"))
                {
                    this.PostAction = Enum<PostActions>.ParseByValueSaved(arg.Substring("PostAction".Length));
                }
                else if (arg.StartsWith("MoveDir"))
                {
                    this.MoveDir = arg.Substring("MoveDir".Length);
                }
                else if(arg.StartsWith("LogFile"))
                {
                    this.LogFile = arg.Substring("LogFile".Length);
                }
            }

            // The checks run in this order and stop at the first failure, so one run reports only
            // one missing setting. UserName and Password are not checked; an empty UserName makes
            // DataAccess use integrated security.
            if (Server.IsNullOrEmptyString())
            {
                throw new InvalidParameterException("Server cannot be empty");
            }
            if (DatabaseName.IsNullOrEmptyString())
            {
                throw new InvalidParameterException("DatabaseName cannot be empty");
            }
            if (TimeOut.IsNullOrEmptyString())
            {
                throw new InvalidParameterException("TimeOut cannot be empty");
            }
            if (Table.IsNullOrEmptyString())
            {
                throw new InvalidParameterException("Table cannot be empty");
            }
            if (Mode.IsNullOrEmptyString())
            {
                throw new InvalidParameterException("Mode cannot be empty");
            }
            if (DirectoryRead.IsNullOrEmptyString())
            {
                throw new InvalidParameterException("Directory cannot be empty");
            }
            if (SubDirs.IsNullOrEmptyString())
            {
                throw new InvalidParameterException("SubDirs cannot be empty");
            }
            if (Filter.IsNullOrEmptyString())
            {
                throw new InvalidParameterException("Filter cannot be empty");
            }
            if (PostAction.IsNullOrEmptyString())
            {
                throw new InvalidParameterException("PostAction cannot be empty");
            }
            // MoveDir is required only for Move, and it is created here when absent. Program can
            // therefore move files into it without testing for it.
            if (PostAction == PostActions.Move)
            {
                if (MoveDir.IsNullOrEmptyString())
                {
                    throw new InvalidParameterException("MoveDir cannot be empty");
                }

                if (!Directory.Exists(MoveDir))
                {
                    Directory.CreateDirectory(MoveDir);
                }
            }
            if (LogFile.IsNullOrEmptyString())
            {
                throw new InvalidParameterException("LogFile cannot be empty");
            }
            else
            {
                // For a bare name such as "load.log", GetDirectoryName returns an empty string.
                // Nothing is created and the log lands in the current directory.
                string LogDir = Path.GetDirectoryName(this.LogFile);
                if (!string.IsNullOrEmpty(LogDir) && !Directory.Exists(LogDir))
                {
                    Directory.CreateDirectory(LogDir);
                }
            }
        }
    }
}
