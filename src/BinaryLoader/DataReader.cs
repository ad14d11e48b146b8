using System;
using System.Data;
using System.Data.SqlClient;
using Library;

namespace BinaryLoader
{
    /// <summary>
    /// Represent the databse modes
    /// </summary>
    public enum Modes
    {
        /// <summary>
        /// The letter in SavedValue is what gets stored; use ValueSaved() to read and write it, not
        /// the member name.
        /// </summary>
        [SavedValue("S")]Snapshot,
        [SavedValue("A")]Append
    }
    /// <summary>
    /// Post actions for binary file processing
    /// </summary>
    public enum PostActions
    {
        [SavedValue("N")]None,
        [SavedValue("D")]Delete,
        [SavedValue("M")]Move
    }
    /// <summary>
    /// Represents a reader and the managed connection for it
    /// </summary>
    public interface IReaderConnection : IDisposable
    {
        IDataReader Reader { get; }
        IDbConnection Connection { get; }
        void Close();
    }
}
