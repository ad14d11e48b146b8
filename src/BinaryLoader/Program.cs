/*
 * Loads each file that matches a pattern in a folder into a SQL Server table as one binary row,
 * then optionally deletes or moves the source file. Main parses arguments, logs start and finish,
 * and sends any exception to the log file when one is known. Process checks the folder and lists
 * the files, then verifies the connection. Next it picks a load number, creating the table when
 * the max query fails or emptying it in Snapshot mode. It then inserts the files one at a time. An
 * error partway through stops the run, and rows already inserted and files already moved or
 * deleted stay as they are.
 */
using System;
using System.Linq;
using System.IO;
using System.Data.SqlClient;
using System.Data;
using Library;

namespace BinaryLoader
{
    class Program
    {
        static void Main(string[] args)
        {
            ArgsParameters Params = null;
            try
            {
                Params = new ArgsParameters(args);

                SaveLog.Save(Params.LogFile, "Satrting binary loader...");

                Process(Params);

                SaveLog.Save(Params.LogFile, "Finishing binary loader...");
            }
            catch (Exception ex)
            {
                // When the constructor itself threw, Params is still null and no log path exists.
                // The exception then goes to the library's fallback handler instead of the log.
                if (Params == null || Params.LogFile.IsNullOrEmptyString())
                {
                    TALLETOHelper.HandleUltimateException(ex);
                }
                else
                {
                    SaveLog.Save(Params.LogFile, ex.ToString());
                    SaveLog.Save(Params.LogFile, "Finishing binary loader...");
                }
            }

            // Waits two seconds before the process exits, on both the success path and the failure
            // path.
            System.Threading.Thread.Sleep(2000);
        }

        private static void Process(ArgsParameters Params)
        {
            if (!Directory.Exists(Params.DirectoryRead))
            {
                throw new InvalidParameterException("Directory '" + Params.DirectoryRead + "' not found");
            }

            string[] Files = GetFilesToProcess(Params);

            // When nothing matches, the run ends before any database work, so the table is neither
            // created nor truncated.
            if (Files.Length == 0)
            {
                SaveLog.Save(Params.LogFile, "No files at '" + Params.DirectoryRead + "'.");
                return;
            }

            // Port and provider are passed as empty strings. Params.TimeOut converts to a non-null
            // int?, so DataAccess's 60-second fallback never applies here.
            DataAccess db = new DataAccess(Params.Server, Params.DatabaseName, Params.UserName, Params.Password, "", "", Params.TimeOut);

            bool ConnectionOK = true;
            string ConnectionMessage = "";
            // TryConnect reports failure through ConnectionOK rather than throwing, so a failed
            // connection ends in the exception in the else branch.
            db.TryConnect(ref ConnectionOK, ref ConnectionMessage);
            if (ConnectionOK)
            {
                #region Cálculo loadID
                int loadID = 0;
                bool TableExists = true;
                try
                {
                    // Example: if the highest LoadID in the table is 4, this run uses 5. On an
                    // empty table max returns NULL, ToString gives "", TryParse fails and leaves
                    // 0, and the increment makes it 1.
                    using (IReaderConnection Rs = db.GetDataReader("Select max(LoadID) maxLoadID from " + Params.Table, Params.TimeOut))
                    {
                        if (Rs.Reader.Read())
                        {
                            int.TryParse(Rs.Reader["maxLoadID"].ToString(), out loadID);
                        }
                    }
                    loadID++;
                }
                catch (Exception)
                {
                    // Any exception from the query is taken to mean the table is missing. The
                    // increment is skipped when the query throws before a value is read, so a
                    // newly created table starts at LoadID 0.
                    TableExists = false;
                }

                if (!TableExists)
                {
                    // The columns match the insert list in LoadFile, with Idnkey filled by the
                    // identity.
                    string SQLStrCreateTable = "CREATE TABLE " + Params.Table;
                    SQLStrCreateTable += "(Idnkey [int] IDENTITY(1,1) NOT NULL,";
                    SQLStrCreateTable += "LoadId int not null,";
                    SQLStrCreateTable += "LinkId int not null,";
                    SQLStrCreateTable += "Object varbinary(max) not null,";
                    SQLStrCreateTable += "FilePathOrigin varchar(255) not null,";
                    SQLStrCreateTable += "FileName varchar(255) not null,";
                    SQLStrCreateTable += "FileExtension varchar(255) not null,";
                    SQLStrCreateTable += "FileSize bigint not null,";
                    SQLStrCreateTable += "FileDateCreated datetime not null,";
                    SQLStrCreateTable += "DateLoaded datetime not null)";
                    db.ExecuteNonQuery(SQLStrCreateTable, Params.TimeOut);
                }
                else if (Params.Mode == Modes.Snapshot)
                {
                    // Snapshot empties the table and restarts at LoadID 0; every other mode
                    // appends with the next LoadID.
                    db.ExecuteNonQuery("truncate table " + Params.Table, Params.TimeOut);
                    loadID = 0;
                }
                #endregion

                #region Cargar Archivos
                // FileNumber becomes LinkId, so within one load each row records its 0-based
                // position in the file list. The "saved" log line is written only after the insert
                // succeeds.
                for (int FileNumber = 0; FileNumber < Files.Length; FileNumber++)
                {
                    string File = Files[FileNumber];
                    LoadFile(db, Params.Table, Params.TimeOut, loadID, FileNumber, File);

                    SaveLog.Save(Params.LogFile, "File '" + File + "' saved.");
                    // The post action runs right after each insert. A delete or move failure is
                    // rethrown with the file name and stops the remaining files, while this file's
                    // row stays inserted.
                    switch (Params.PostAction)
                    {
                        case PostActions.None:
                            break;
                        case PostActions.Delete:
                            try
                            {
                                System.IO.File.Delete(File);
                            }
                            catch (Exception ex)
                            {
                                throw new Exception("Error: Failure in Delete process. Can't delete file '" + File + "'.", ex);
                            }
                            break;
                        case PostActions.Move:
                            // Declared outside the try so the error message can show the target
                            // path that was being tried.
                            string MoveTo = "";
                            try
                            {
                                string Name = Path.GetFileNameWithoutExtension(File);
                                string Extension = Path.GetExtension(File);

                                // Example: if "a.pdf" already exists in MoveDir, the loop tries
                                // "a_Copy.pdf", then "a_Copy1.pdf", "a_Copy2.pdf" and so on until
                                // a name is free.
                                MoveTo = Params.MoveDir + "\\" + Name + Extension;
                                if (System.IO.File.Exists(MoveTo))
                                {
                                    MoveTo = Params.MoveDir + "\\" + Name + "_Copy" + Extension;

                                    int j = 0;
                                    while (System.IO.File.Exists(MoveTo))
                                    {
                                        j++;
                                        MoveTo = Params.MoveDir + "\\" + Name + "_Copy" + j + Extension;
                                    }
                                }

                                System.IO.File.Move(File, MoveTo);
                            }
                            catch (Exception ex)
                            {
                                throw new Exception("Error: Failure in Move process. Can't move file '" + File + "' to '" + MoveTo + "'.", ex);
                            }
                            break;
                    }
                }
                #endregion
            }
            else
            {
                throw new InvalidParameterException("Could not connect to database: " + ConnectionMessage);
            }
        }

        private static string[] GetFilesToProcess(ArgsParameters Params)
        {
            // Filter is a Directory.GetFiles wildcard pattern such as "*.pdf", and SubDirs decides
            // whether nested folders are searched.
            SearchOption SearchSubDir = Params.SubDirs ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            return Directory.GetFiles(Params.DirectoryRead, Params.Filter, SearchSubDir);
        }

        /// <summary>
        /// Inserts one file as one row on its own connection. The whole file is read into memory
        /// with ReadAllBytes and sent as a VarBinary parameter, so memory use grows with file size.
        /// FilePathOrigin holds only the directory, while FileName includes the extension.
        /// </summary>
        private static void LoadFile(DataAccess ExternalConnection, string FullTableName, int TimeOut, int LoadId, int FileNumber, string FileName)
        {
            string SQLString = "Insert into  " + FullTableName;
            SQLString += "(LoadId, LinkId, Object, FilePathOrigin, FileName, FileExtension, FileSize, FileDateCreated, DateLoaded) ";
            SQLString += "Values(@LoadId, @LinkId, @Content, @FilePathOrigin, @FileName, @FileExtension, @FileSize, @FileDateCreated, @DateLoaded)";

            FileInfo File = new FileInfo(FileName);
            using (SqlConnection Conn = new SqlConnection(ExternalConnection.ConnectionString))
            {
                using (SqlCommand Command = new SqlCommand(SQLString, Conn))
                {
                    Command.Parameters.AddWithValue("@LoadId", LoadId);
                    Command.Parameters.AddWithValue("@LinkId", FileNumber);
                    SqlParameter image = Command.Parameters.Add("@Content", SqlDbType.VarBinary);
                    image.Value = System.IO.File.ReadAllBytes(FileName);
                    Command.Parameters.AddWithValue("@FilePathOrigin", File.DirectoryName);
                    Command.Parameters.AddWithValue("@FileName", File.Name);
                    Command.Parameters.AddWithValue("@FileExtension", File.Extension);
                    Command.Parameters.AddWithValue("@FileSize", File.Length);
                    // FileDateCreated is the file's local creation time, while DateLoaded is
                    // stored in UTC.
                    Command.Parameters.AddWithValue("@FileDateCreated", File.CreationTime);
                    Command.Parameters.AddWithValue("@DateLoaded", DateTime.Now.ToUniversalTime());

                    Conn.Open();
                    Command.ExecuteNonQuery(CommandType.Text, TimeOut, SQLString);
                    Conn.Close();
                }
            }
        }
    }
}
