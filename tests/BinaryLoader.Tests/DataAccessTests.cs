/*
 * Checks DataAccess and the reader helpers against the server that SqlServerFixture provides. One
 * test connects and runs the same CREATE TABLE twice. The other inserts a full row and an all-NULL
 * row through parameters, reads the schema of a query without rows, and then reads both rows back.
 * The helpers are expected to return each stored value on the first row. On the second row they
 * are expected to give null, the supplied default, DateTime.MinValue or a SqlNullValueException,
 * depending on the helper.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Xunit;
using Library;

namespace BinaryLoader.Tests
{
    /// <summary>
    /// xUnit runs test classes of the same collection one at a time, not in parallel.
    /// </summary>
    [Collection("SqlServer")]
    public class DataAccessTests
    {
        private readonly SqlServerFixture Server;

        public DataAccessTests(SqlServerFixture Server)
        {
            this.Server = Server;
        }

        [Fact]
        public void ConnectsAndRunsStatements()
        {
            DataAccess Db = Server.Db();
            bool Ok = false;
            string Message = "";
            Db.TryConnect(ref Ok, ref Message);
            Assert.True(Ok);
            Assert.Equal("Success.", Message);

            // A CREATE TABLE has no row count, so the count is expected as -1; the second CREATE
            // of the same name must fail with SqlException.
            Assert.Equal(-1, Db.ExecuteNonQuery("CREATE TABLE Statements (Id int IDENTITY(1,1) NOT NULL)"));
            Assert.Throws<SqlException>(() => Db.ExecuteNonQuery("CREATE TABLE Statements (Id int)"));
        }

        [Fact]
        public void ReadsSchemasAndReaderHelpersReadValuesAndNulls()
        {
            DataAccess Db = Server.Db();
            // Every column is nullable, so the second row, all NULL, can be inserted.
            Db.ExecuteNonQuery("CREATE TABLE Helpers (i int null, b bit null, f float null, r real null, s varchar(20) null, d datetime null)");
            // Whole seconds survive datetime's three-hundredths of a second exactly: 7 s is 2100
            // units, so the value read back can equal When.
            DateTime When = new DateTime(2026, 3, 4, 5, 6, 7);
            object[][] Rows = { new object[] { 42, true, 2.5, 1.5f, "text", When }, new object[] { null, null, null, null, null, null } };
            using (SqlConnection Conn = new SqlConnection(Db.ConnectionString))
            {
                Conn.Open();
                foreach (object[] Row in Rows)
                {
                    using (SqlCommand Command = new SqlCommand("", Conn))
                    {
                        string[] Names = { "@i", "@b", "@f", "@r", "@s", "@d" };
                        for (int i = 0; i < Names.Length; i++)
                        {
                            Command.Parameters.AddNewSQLParameter(Names[i], Row[i]);
                        }
                        Assert.Equal(1, Command.ExecuteNonQuery(CommandType.Text, "INSERT INTO Helpers (i, b, f, r, s, d) VALUES (@i, @b, @f, @r, @s, @d)"));
                    }
                }
            }

            // The schema reader gives the query's column metadata and no rows; ColumnSize 20 comes
            // from the varchar(20) declaration.
            using (IReaderConnection Rs = Db.GetDataReaderSchema("select i, s from Helpers"))
            {
                DataTable Schema = Rs.Reader.GetSchemaTable();
                Assert.Equal(new object[] { "i", "s" }, new[] { Schema.Rows[0]["ColumnName"], Schema.Rows[1]["ColumnName"] });
                Assert.Equal(20, Schema.Rows[1]["ColumnSize"]);
                Assert.False(Rs.Reader.Read());
            }

            using (IReaderConnection Rs = Db.GetDataReader("select i, b, f, r, s, d from Helpers"))
            {
                SqlDataReader R = (SqlDataReader)Rs.Reader;
                Assert.True(R.Read());
                Assert.Equal(42, TALLETOHelper.GetReaderInt(R, "i"));
                Assert.Equal(42, TALLETOHelper.GetReaderIntNull(R, "i"));
                Assert.True(TALLETOHelper.GetReaderBoolean(R, "b", false));
                Assert.Equal(true, TALLETOHelper.GetReaderBooleanNull(R, "b"));
                Assert.Equal(2.5, TALLETOHelper.GetReaderDouble(R, "f"));
                Assert.Equal(2.5, TALLETOHelper.GetReaderDoubleNull(R, "f"));
                Assert.Equal(1.5f, TALLETOHelper.GetReaderSingle(R, "r"));
                Assert.Equal(1.5f, TALLETOHelper.GetReaderSingleNull(R, "r"));
                Assert.Equal("text", TALLETOHelper.GetReaderString(R, "s", "none"));
                Assert.Equal(When, TALLETOHelper.GetReaderDateTime(R, "d"));
                Assert.Equal(When, TALLETOHelper.GetReaderDateTimeNull(R, "d"));
                Assert.Equal(DateTimeKind.Utc, TALLETOHelper.GetReaderDateTimeToLocalTime(R, "d").Kind);
                Assert.Equal(When, TALLETOHelper.GetReaderDateTimeToLocalTimeNull(R, "d"));
                Assert.Equal("text", R.GetValue("s", "none"));
                // An unknown column name is expected to surface as IndexOutOfRangeException, which
                // SqlDataReader.GetOrdinal throws for names it does not find.
                Assert.Throws<IndexOutOfRangeException>(() => TALLETOHelper.GetReaderInt(R, "missing"));

                // On the all-NULL row the Null helpers give null and helpers with a default give
                // that default. GetReaderDateTime gives DateTime.MinValue, and the plain int and
                // single helpers throw SqlNullValueException.
                Assert.True(R.Read());
                Assert.Null(TALLETOHelper.GetReaderIntNull(R, "i"));
                Assert.False(TALLETOHelper.GetReaderBoolean(R, "b", false));
                Assert.Null(TALLETOHelper.GetReaderBooleanNull(R, "b"));
                Assert.Null(TALLETOHelper.GetReaderDoubleNull(R, "f"));
                Assert.Null(TALLETOHelper.GetReaderSingleNull(R, "r"));
                Assert.Equal("none", TALLETOHelper.GetReaderString(R, "s", "none"));
                Assert.Equal(DateTime.MinValue, TALLETOHelper.GetReaderDateTime(R, "d"));
                Assert.Null(TALLETOHelper.GetReaderDateTimeNull(R, "d"));
                Assert.Null(TALLETOHelper.GetReaderDateTimeToLocalTimeNull(R, "d"));
                Assert.Equal(7, R.GetValue("i", 7));
                Assert.Throws<SqlNullValueException>(() => TALLETOHelper.GetReaderInt(R, "i"));
                Assert.Throws<SqlNullValueException>(() => TALLETOHelper.GetReaderSingle(R, "r"));
                // Only the two inserted rows exist, so a third Read returns false.
                Assert.False(R.Read());
            }
        }
    }
}
