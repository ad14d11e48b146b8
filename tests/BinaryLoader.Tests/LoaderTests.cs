/*
 * End-to-end tests that run BinaryLoader.exe through Loader.Load and check both the log text and
 * the table rows read back through the fixture. Each test makes its own temporary folder and uses
 * its own table name, so the tests sharing the one server do not interfere with each other.
 * Loader.Load passes ModeA, SubDirsN, Filter*.* and PostActionN by default, and each test appends
 * arguments that override them. LoaderWithoutServerTests needs no fixture: it points the loader at
 * a port with nothing listening, or passes bad arguments.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Xunit;

namespace BinaryLoader.Tests
{
    /// <summary>
    /// Joins the collection whose SqlServerFixture xUnit starts once, shares across these tests and
    /// disposes at the end.
    /// </summary>
    [Collection("SqlServer")]
    public class LoaderTests
    {
        private readonly SqlServerFixture Server;

        /// <summary>
        /// xUnit injects the shared fixture through this constructor.
        /// </summary>
        public LoaderTests(SqlServerFixture Server)
        {
            this.Server = Server;
        }

        [Fact]
        public void FirstLoadMakesTheTableWithARowPerFile()
        {
            string Folder = Loader.NewFolder();
            File.WriteAllText(Path.Combine(Folder, "a.txt"), "hello");
            // Casting to byte wraps modulo 256, so the 20000 bytes are not all one value and any
            // corrupted byte would show.
            byte[] Big = Enumerable.Range(0, 20000).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(Path.Combine(Folder, "big.bin"), Big);
            // Read before the load, because LinkId is expected to be each file's index in this
            // listing.
            string[] Files = Directory.GetFiles(Folder);

            string Log = Loader.Load(Server.Port, "FirstLoad", Folder);

            List<Dictionary<string, object>> Rows = Server.Rows("FirstLoad");
            Assert.Equal(2, Rows.Count);
            foreach (Dictionary<string, object> Row in Rows)
            {
                string File = Path.Combine(Folder, (string)Row["FileName"]);
                // The first load into a new table gets LoadId 0.
                Assert.Equal(0, Row["LoadId"]);
                Assert.Equal(Array.IndexOf(Files, File), Row["LinkId"]);
                Assert.Equal(System.IO.File.ReadAllBytes(File), Row["Object"]);
                Assert.Equal(Path.GetExtension(File), Row["FileExtension"]);
                Assert.Equal(new FileInfo(File).Length, Row["FileSize"]);
                Assert.Equal(Folder, Row["FilePathOrigin"]);
                // With PostActionN, the source files stay where they were.
                Assert.True(System.IO.File.Exists(File));
            }
            Assert.Equal(Big, Rows.Single(r => (string)r["FileName"] == "big.bin")["Object"]);
            // Every log line starts with a timestamp of the form dd-Mon hh:mm:ss followed by " -
            // ".
            Assert.All(Log.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries), l => Assert.Matches(@"^\d\d-\w{3} \d\d:\d\d:\d\d - ", l));
            Assert.Contains("File '" + Path.Combine(Folder, "big.bin") + "' saved.", Log);
        }

        [Fact]
        public void AppendTakesTheNextLoadIdAndSnapshotEmptiesTheTable()
        {
            string Folder = Loader.NewFolder();
            File.WriteAllText(Path.Combine(Folder, "a.txt"), "a");
            Loader.Load(Server.Port, "Modes", Folder, "ModeS");
            Loader.Load(Server.Port, "Modes", Folder, "ModeA");
            // Snapshot makes the first load 0, and Append then takes the next id, 1.
            Assert.Equal(new object[] { 0, 1 }, Server.Rows("Modes").Select(r => r["LoadId"]));

            File.WriteAllText(Path.Combine(Folder, "b.txt"), "b");
            // Snapshot empties the table, so only a.txt and b.txt remain, with LoadId back to 0.
            Loader.Load(Server.Port, "Modes", Folder, "ModeS");
            List<Dictionary<string, object>> Rows = Server.Rows("Modes");
            Assert.Equal(2, Rows.Count);
            Assert.All(Rows, r => Assert.Equal(0, r["LoadId"]));
        }

        [Fact]
        public void SubDirsWithFilterTakesOnlyTheMatchingFiles()
        {
            string Folder = Loader.NewFolder();
            Directory.CreateDirectory(Path.Combine(Folder, "sub"));
            File.WriteAllText(Path.Combine(Folder, "top.pdf"), "1");
            File.WriteAllText(Path.Combine(Folder, "top.txt"), "2");
            File.WriteAllText(Path.Combine(Folder, "sub", "inner.pdf"), "3");
            File.WriteAllText(Path.Combine(Folder, "sub", "inner.txt"), "4");

            Loader.Load(Server.Port, "SubDirs", Folder, "SubDirsY", "Filter*.pdf");

            // Only .pdf files at both levels are loaded. FileName holds the bare name, and the
            // rows are sorted because their order is not fixed.
            Assert.Equal(new[] { "inner.pdf", "top.pdf" }, Server.Rows("SubDirs").Select(r => (string)r["FileName"]).OrderBy(n => n));
        }

        [Fact]
        public void PostActionsDeleteOrMoveTheLoadedFiles()
        {
            string Folder = Loader.NewFolder();
            File.WriteAllText(Path.Combine(Folder, "gone.txt"), "d");
            // PostActionD deletes each loaded file from the folder.
            Loader.Load(Server.Port, "PostActions", Folder, "PostActionD");
            Assert.Empty(Directory.GetFiles(Folder));
            Assert.Single(Server.Rows("PostActions"));

            string MoveDir = Folder + "-done";
            Directory.CreateDirectory(MoveDir);
            // A file already waiting in MoveDir forces the moved files to take new names.
            File.WriteAllText(Path.Combine(MoveDir, "a.txt"), "old");
            for (int Run = 1; Run <= 2; Run++)
            {
                File.WriteAllText(Path.Combine(Folder, "a.txt"), "run" + Run);
                Loader.Load(Server.Port, "PostActions", Folder, "PostActionM", "MoveDir" + MoveDir);
                Assert.Empty(Directory.GetFiles(Folder));
            }
            // The existing file is kept. The first clash adds "_Copy", and the second adds
            // "_Copy1".
            Assert.Equal("old", File.ReadAllText(Path.Combine(MoveDir, "a.txt")));
            Assert.Equal("run1", File.ReadAllText(Path.Combine(MoveDir, "a_Copy.txt")));
            Assert.Equal("run2", File.ReadAllText(Path.Combine(MoveDir, "a_Copy1.txt")));
        }

        [Fact]
        public void EmptyOrMissingFolderLoadsNothing()
        {
            string Folder = Loader.NewFolder();
            Assert.Contains("No files at '" + Folder + "'.", Loader.Load(Server.Port, "Empty", Folder));
            // SQL Server error 208 is an invalid object name, so an empty folder never creates the
            // table.
            SqlException Error = Assert.Throws<SqlException>(() => Server.Rows("Empty"));
            Assert.Equal(208, Error.Number);

            string Missing = Path.Combine(Folder, "missing");
            Assert.Contains("Directory '" + Missing + "' not found", Loader.Load(Server.Port, "Empty", Missing));
        }
    }

    /// <summary>
    /// Runs that need no server: they run beside the others.
    /// </summary>
    public class LoaderWithoutServerTests
    {
        [Fact]
        public void NoServerListeningIsLogged()
        {
            string Folder = Loader.NewFolder();
            File.WriteAllText(Path.Combine(Folder, "a.txt"), "a");
            // FreePort returns a port that nothing is listening on.
            string Log = Loader.Load(Loader.FreePort(), "Files", Folder);
            Assert.Contains("Could not connect to database: Connection failed - Message:", Log);
            // A failed connection leaves the source file in place.
            Assert.True(File.Exists(Path.Combine(Folder, "a.txt")));
        }

        [Fact]
        public void ArgumentErrorsAreReported()
        {
            string Folder = Loader.NewFolder();
            // The Server argument comes first so that Skip(1) can drop it; the user name and
            // password are left out.
            string[] Args = { "Server127.0.0.1,1", "DatabaseNameDocs", "TimeOut30", "TableFiles", "ModeA", "Directory" + Folder, "SubDirsN", "Filter*.*", "PostActionN", "LogFile" + Folder + ".log" };
            string ExceptionLog = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TALLETOExceptionLog.txt");
            // Deleted first, so the read below sees only this run's message.
            File.Delete(ExceptionLog);
            // Run returns the program's standard output.
            Assert.Contains("Server cannot be empty", Loader.Run(Args.Skip(1)));
            // The program's folder can be written to, so the message is kept there too.
            Assert.Contains("Server cannot be empty", File.ReadAllText(ExceptionLog));
            // ModeX comes after ModeA, so it overrides it and is rejected as an unknown saved
            // value.
            Assert.Contains("'BinaryLoader.Modes' of type 'ValueSaved' and value 'X' is not recognized", Loader.Run(Args.Concat(new[] { "ModeX" })));
            // PostActionM with no MoveDir argument is reported.
            Assert.Contains("MoveDir cannot be empty", Loader.Run(Args.Concat(new[] { "PostActionM" })));
            // When the arguments are bad, no log file is created.
            Assert.False(File.Exists(Folder + ".log"));
        }
    }
}
