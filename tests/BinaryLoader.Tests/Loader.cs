using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace BinaryLoader.Tests
{
    /// <summary>
    /// Runs BinaryLoader.exe under Mono the way a user does, with MONO_IOMAP=all.
    /// </summary>
    public static class Loader
    {
        public static string Run(IEnumerable<string> Args)
        {
            ProcessStartInfo Info = new ProcessStartInfo("mono", string.Join(" ", new[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BinaryLoader.exe") }.Concat(Args).Select(a => "\"" + a + "\"")));
            Info.UseShellExecute = false;
            Info.RedirectStandardOutput = true;
            Info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process P = Process.Start(Info))
            {
                string Output = P.StandardOutput.ReadToEnd();
                P.WaitForExit();
                return Output;
            }
        }

        public static int FreePort()
        {
            TcpListener Probe = new TcpListener(IPAddress.Loopback, 0);
            Probe.Start();
            int Port = ((IPEndPoint)Probe.LocalEndpoint).Port;
            Probe.Stop();
            return Port;
        }

        public static string NewFolder()
        {
            string Folder = Path.Combine(Path.GetTempPath(), "BinaryLoaderTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            return Folder;
        }

        /// <summary>
        /// Runs a load of Folder into Table and gives the log file's text; the arguments in More
        /// come last, so they override the defaults before them.
        /// </summary>
        public static string Load(int Port, string Table, string Folder, params string[] More)
        {
            string Log = Folder + ".log";
            File.Delete(Log);
            Run(new[] { "Server127.0.0.1," + Port, "DatabaseNameTests", "UserNamesa", "PasswordSecret1", "TimeOut30", "Table" + Table,
                "ModeA", "Directory" + Folder, "SubDirsN", "Filter*.*", "PostActionN", "LogFile" + Log }.Concat(More));
            return File.ReadAllText(Log);
        }
    }

    /// <summary>
    /// Starts the SQL Server stand-in on a free port of 127.0.0.1 and stops it afterwards.
    /// </summary>
    public class SqlServerFixture : IDisposable
    {
        public int Port { get; private set; }
        private readonly Process Server;

        public SqlServerFixture()
        {
            Port = Loader.FreePort();
            ProcessStartInfo Info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlServer.exe") + "\" " + Port);
            Info.UseShellExecute = false;
            Info.RedirectStandardOutput = true;
            Server = Process.Start(Info);
            // The stand-in prints its line once it listens.
            Server.StandardOutput.ReadLine();
        }

        public DataAccess Db()
        {
            return new DataAccess("127.0.0.1," + Port, "Tests", "sa", "Secret1", "", "", 30);
        }

        /// <summary>
        /// The table's rows in insertion order, each column by name.
        /// </summary>
        public List<Dictionary<string, object>> Rows(string Table)
        {
            List<Dictionary<string, object>> Ret = new List<Dictionary<string, object>>();
            using (IReaderConnection Rs = Db().GetDataReader("select * from " + Table))
            {
                while (Rs.Reader.Read())
                {
                    Ret.Add(Enumerable.Range(0, Rs.Reader.FieldCount).ToDictionary(i => Rs.Reader.GetName(i), i => Rs.Reader.GetValue(i)));
                }
            }
            return Ret;
        }

        public void Dispose()
        {
            Server.Kill();
            Server.WaitForExit();
        }
    }

    [CollectionDefinition("SqlServer")]
    public class SqlServerCollection : ICollectionFixture<SqlServerFixture>
    {
    }
}
