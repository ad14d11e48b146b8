/*
 * Opens a connection and runs one query, keeping the connection and the resulting data reader
 * alive together so the caller can read rows and then release both with one Dispose. It is generic
 * over reader, connection and command types, so any ADO.NET provider whose classes have
 * parameterless constructors fits. DataAccess uses the SQL Server classes.
 */
using System;
using System.Data;

namespace BinaryLoader
{
    public class ReaderConnection<R, C, M> : IReaderConnection, IDisposable
        where R : IDataReader
        where C : IDbConnection, new()
        where M : IDbCommand, new()
    {
        public IDataReader Reader { get; private set; }
        public IDbConnection Connection { get; private set; }

        /// <summary>
        /// If opening or executing fails, the connection is disposed and the exception rethrown, so
        /// a failed call never leaves an open connection behind. The command is disposed when its
        /// using block ends, while the reader stays open on the connection.
        /// </summary>
        public ReaderConnection(string ConnectionString, string SQLString, int TimeOut, CommandBehavior CommandBehavior)
        {
            Connection = new C();
            Connection.ConnectionString = ConnectionString;
            try
            {
                Connection.Open();

                using (M Command = new M())
                {
                    Command.Connection = Connection;
                    Command.CommandText = SQLString;
                    try
                    {
                        Command.CommandTimeout = TimeOut;
                        Reader = (R)Command.ExecuteReader(CommandBehavior);
                    }
                    catch (Exception ex)
                    {
                        //Cleaning memory if this point is reached is not necessary because don't exist Reader
                        Command.Dispose();
                        throw ex;
                    }
                }
            }
            catch (Exception ex)
            {
                //Cleaning memory clossing the conntection to database
                Connection.Dispose();
                throw ex;
            }
        }

        /// <summary>
        /// Checks state before closing, so calling Close more than once, or before Dispose, does
        /// nothing extra.
        /// </summary>
        public void Close()
        {
            if(!Reader.IsClosed)
                Reader.Close();
            
            if (Connection.State == ConnectionState.Open)
                Connection.Close();
        }

        public void Dispose()
        {
            // Closes first, then disposes the reader and the connection in that order.
            Close();
            Reader.Dispose();
            Connection.Dispose();
        }
    }
}
