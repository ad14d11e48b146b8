/*
 * Builds a SQL Server connection string from server, database and credentials, and runs statements
 * or opens readers against it, each call on a connection of its own. The command timeout is
 * resolved per call. An explicit timeout wins, then the constructor's TimeOut, then 60 seconds.
 * Readers come back as IReaderConnection objects that keep their connection open until the caller
 * disposes them. TryConnect checks connectivity without throwing.
 */
using System;
using System.Data.SqlClient;
using System.Data;
namespace BinaryLoader
{
    public class DataAccess
    {
        public string daServer { get; private set; }

        public string daCatalog { get; private set; }

        public string daUserName { get; private set; }

        public string daPassword { get; private set; }

        public string daPort { get; private set; }

        public string daProvider { get; private set; }

        public int? TimeOut { get; private set; }

        public string ConnectionString { get; private set; }

        /// <summary>
        /// A non-empty UserName selects SQL Server login with User ID and pwd; a null or empty one
        /// selects Windows integrated security (SSPI). Both forms cap the pool at 10 connections
        /// and set a 30-second connect timeout, which is separate from the per-command TimeOut.
        /// </summary>
        public DataAccess(string Server, string DatabaseName, string UserName, string Password, string Port, string Provider, int? TimeOut)
        {
            this.daServer = Server;
            this.daCatalog = DatabaseName;
            this.daUserName = UserName;
            this.daPassword = Password;
            this.daPort = Port;
            this.daProvider = Provider;
            this.TimeOut = TimeOut;

            if (!string.IsNullOrEmpty(this.daUserName))
            {
                ConnectionString = "Persist Security Info=false;User ID=" + daUserName + ";pwd=" + daPassword + ";Max Pool Size=10;MultipleActiveResultSets=True;Connect Timeout=30;Application Name=TALLETO";
                // The pieces are prepended, so the final string starts "Data Source=srv;Initial
                // Catalog=db;" followed by the credential part.
                ConnectionString = "Initial Catalog=" + daCatalog + ";" + ConnectionString;
                ConnectionString = "Data Source=" + daServer + ";" + ConnectionString;
            }
            else
            {
                ConnectionString = "Integrated Security=SSPI;Max Pool Size=10;Connect Timeout=30;Application Name=TALLETO";
                ConnectionString = "Initial Catalog=" + daCatalog + ";" + ConnectionString;
                ConnectionString = "Data Source=" + daServer + ";" + ConnectionString;
            }
        }

        /// <summary>
        /// Reports through the ref parameters instead of throwing. On success ConnectionOK is true
        /// and Message is "Success."; on any exception ConnectionOK is false and Message holds the
        /// exception text after two line breaks. The connection is closed straight after opening,
        /// so this only proves the server accepts the connection.
        /// </summary>
        public void TryConnect(ref bool ConnectionOK, ref string Message)
        {
            SqlConnection Conn = null;
            try
            {
                using (Conn = new SqlConnection())
                {
                    Conn.ConnectionString = ConnectionString;
                    Conn.Open();
                    Conn.Close();

                    ConnectionOK = true;
                    Message = "Success.";
                }
            }
            catch (Exception ex)
            {
                ConnectionOK = false;
                Message = "Connection failed - Message: " + Environment.NewLine + Environment.NewLine + ex.Message;
            }
            finally
            {
                if (Conn != null && Conn.State == ConnectionState.Open)
                {
                    Conn.Close();
                }
            }
        }
        #region No ConfigTimeout
        public int ExecuteNonQuery(string SQLString)
        {
            return ExecuteNonQuery(SQLString, TimeOut);
        }

        public IReaderConnection GetDataReader(string SQLString)
        {
            return GetDataReader(SQLString, TimeOut);
        }

        public IReaderConnection GetDataReaderSchema(string SQLString)
        {
            return GetDataReaderSchema(SQLString, TimeOut);
        }
        #endregion

        #region With ConfigTimeout
        public int ExecuteNonQuery(string SQLString, int? ConfigTimeout)
        {
            // Example: ExecuteNonQuery(sql, null) with a constructor TimeOut of 120 uses 120
            // seconds; with both null it uses 60. A value of 0 reaches CommandTimeout as 0, which
            // ADO.NET treats as no limit.
            int _TimeOut = ConfigTimeout ?? TimeOut ?? 60;
            int result;
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                using (SqlCommand cmd = new SqlCommand(SQLString, connection))
                {
                    cmd.CommandTimeout = _TimeOut;
                    connection.Open();
                    // Returns the number of rows affected as reported by SQL Server.
                    result = cmd.ExecuteNonQuery();
                    connection.Close();
                }
            }
            return result;
        }
        public IReaderConnection GetDataReader(string SQLString, int? ConfigTimeout)
        {
            int _TimeOut = ConfigTimeout ?? TimeOut ?? 60;
            // The returned object owns an open connection and reader, and disposing it is what
            // releases both.
            return new ReaderConnection<SqlDataReader, SqlConnection, SqlCommand>(ConnectionString, SQLString, _TimeOut, CommandBehavior.Default);
        }
        public IReaderConnection GetDataReaderSchema(string SQLString, int? ConfigTimeout)
        {
            int _TimeOut = ConfigTimeout ?? TimeOut ?? 60;
            // SchemaOnly returns column metadata without fetching any rows.
            return new ReaderConnection<SqlDataReader, SqlConnection, SqlCommand>(ConnectionString, SQLString, _TimeOut, CommandBehavior.SchemaOnly);
        }
        #endregion
    }
}
