// Stand-in for SQL Server: runs the few statements the loader sends on tables held in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SqlServer
{
    /// <summary>
    /// A failed statement, sent to the client as an ERROR token with SQL Server's number.
    /// </summary>
    public class SqlError : Exception
    {
        public int Number { get; private set; }

        public SqlError(int Number, string Message) : base(Message)
        {
            this.Number = Number;
        }
    }

    public class Column
    {
        public string Name;
        /// <summary>
        /// Lower case: int, bigint, bit, float, real, varchar, nvarchar, varbinary or datetime.
        /// </summary>
        public string Type;
        /// <summary>
        /// The declared length of varchar, nvarchar and varbinary, -1 for max.
        /// </summary>
        public int Size;
        public bool Nullable;
        public bool Identity;
        public long Step;
    }

    public class Table
    {
        public List<Column> Columns = new List<Column>();
        public List<object[]> Rows = new List<object[]>();
        public long Seed;
        public long NextIdentity;
    }

    /// <summary>
    /// What one statement gives back: columns and rows for a select, else only a row count.
    /// </summary>
    public class Result
    {
        public List<Column> Columns;
        public List<object[]> Rows = new List<object[]>();
        /// <summary>
        /// Rows affected or selected, -1 when the statement has no count.
        /// </summary>
        public long Count = -1;
        /// <summary>
        /// The TDS command code that DONE carries: 0xC1 for SELECT, 0xC3 for INSERT.
        /// </summary>
        public ushort Command;
    }

    public static class Engine
    {
        private const string Name = @"(?:\[[^\]]+\]|\w+)(?:\.(?:\[[^\]]+\]|\w+))*";
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        private static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
        {
            { "int", typeof(int) }, { "bigint", typeof(long) }, { "bit", typeof(bool) }, { "float", typeof(double) }, { "real", typeof(float) },
            { "varchar", typeof(string) }, { "nvarchar", typeof(string) }, { "varbinary", typeof(byte[]) }, { "datetime", typeof(DateTime) }
        };

        private static readonly Dictionary<string, Dictionary<string, Table>> Databases = new Dictionary<string, Dictionary<string, Table>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Gives the tables of a database, making it empty when it is new.
        /// </summary>
        public static Dictionary<string, Table> Open(string Database)
        {
            lock (Databases)
            {
                // A database name not seen before gets an empty set of tables here, while SQL
                // Server refuses a login to a database that does not exist.
                if (!Databases.ContainsKey(Database))
                {
                    Databases[Database] = new Dictionary<string, Table>(StringComparer.OrdinalIgnoreCase);
                }
                return Databases[Database];
            }
        }

        /// <summary>
        /// Runs one statement. Parameters are looked up by name, with their @; a statement wrapped
        /// in SET FMTONLY ON; ... SET FMTONLY OFF; gives its columns with no rows.
        /// </summary>
        public static Result Execute(Dictionary<string, Table> Database, string Sql, Dictionary<string, object> Parameters)
        {
            lock (Database)
            {
                Match Fmt = Regex.Match(Sql, @"^\s*(?:SET\s+FMTONLY\s+OFF\s*;)?\s*SET\s+FMTONLY\s+ON\s*;?(?<sql>.*?)\s*SET\s+FMTONLY\s+OFF\s*;?\s*$", Options);
                // Under FMTONLY the statement still runs here and only its rows are dropped
                // afterwards, so a wrapped CREATE TABLE or INSERT changes the tables, while SQL
                // Server with FMTONLY ON returns metadata without carrying out the statement.
                Result Ret = Run(Database, (Fmt.Success ? Fmt.Groups["sql"].Value : Sql).Trim().TrimEnd(';').Trim(), Parameters);
                if (Fmt.Success)
                {
                    Ret.Rows.Clear();
                    Ret.Count = 0;
                }
                return Ret;
            }
        }

        private static Result Run(Dictionary<string, Table> Database, string Sql, Dictionary<string, object> Parameters)
        {
            Match M;
            if ((M = Regex.Match(Sql, @"^CREATE\s+TABLE\s+(?<name>" + Name + @")\s*\((?<cols>.*)\)$", Options)).Success)
            {
                string TableName = Clean(M.Groups["name"].Value);
                if (Database.ContainsKey(TableName))
                {
                    throw new SqlError(2714, "There is already an object named '" + TableName + "' in the database.");
                }
                Table NewTable = new Table();
                foreach (string Definition in Split(M.Groups["cols"].Value))
                {
                    Match C = Regex.Match(Definition, @"^(?<col>" + Name + @")\s+\[?(?<type>" + string.Join("|", Types.Keys) + @")\]?(?:\s*\(\s*(?<size>\d+|max)\s*\))?"
                        + @"(?:\s+IDENTITY\s*\(\s*(?<seed>-?\d+)\s*,\s*(?<step>-?\d+)\s*\))?(?:\s+(?<not>NOT\s+)?NULL)?$", Options);
                    if (!C.Success)
                    {
                        // Only name, type, length, IDENTITY and NULL or NOT NULL are read, so a
                        // definition with PRIMARY KEY, DEFAULT or another constraint fails with
                        // error 102 here, though SQL Server accepts it.
                        throw Syntax(Definition);
                    }
                    Column NewColumn = new Column();
                    NewColumn.Name = Clean(C.Groups["col"].Value);
                    NewColumn.Type = C.Groups["type"].Value.ToLowerInvariant();
                    NewColumn.Size = !C.Groups["size"].Success ? 1 : C.Groups["size"].Value.ToLowerInvariant() == "max" ? -1 : int.Parse(C.Groups["size"].Value);
                    // An IDENTITY column without NOT NULL is left nullable here, while SQL Server
                    // makes identity columns NOT NULL.
                    NewColumn.Nullable = !C.Groups["not"].Success;
                    NewColumn.Identity = C.Groups["seed"].Success;
                    if (NewColumn.Identity)
                    {
                        NewTable.Seed = NewTable.NextIdentity = long.Parse(C.Groups["seed"].Value);
                        NewColumn.Step = long.Parse(C.Groups["step"].Value);
                    }
                    NewTable.Columns.Add(NewColumn);
                }
                Database[TableName] = NewTable;
                return new Result();
            }
            if ((M = Regex.Match(Sql, @"^TRUNCATE\s+TABLE\s+(?<name>" + Name + ")$", Options)).Success)
            {
                Table Target = Find(Database, M.Groups["name"].Value);
                Target.Rows.Clear();
                Target.NextIdentity = Target.Seed;
                return new Result();
            }
            if ((M = Regex.Match(Sql, @"^INSERT\s+INTO\s+(?<name>" + Name + @")\s*\((?<cols>[^)]*)\)\s*VALUES\s*\((?<vals>[^)]*)\)$", Options)).Success)
            {
                Table Target = Find(Database, M.Groups["name"].Value);
                List<string> Names = Split(M.Groups["cols"].Value);
                List<string> Values = Split(M.Groups["vals"].Value);
                if (Names.Count != Values.Count)
                {
                    throw Syntax(Sql);
                }
                object[] Row = new object[Target.Columns.Count];
                for (int i = 0; i < Names.Count; i++)
                {
                    // Every value must be a parameter name, so a literal such as 5 gives error 137
                    // here, while SQL Server accepts literals in VALUES.
                    if (Parameters == null || !Parameters.ContainsKey(Values[i]))
                    {
                        throw new SqlError(137, "Must declare the scalar variable \"" + Values[i] + "\".");
                    }
                    int Ord = Ordinal(Target, Names[i]);
                    object Value = Parameters[Values[i]];
                    Row[Ord] = Value == null || Value == DBNull.Value ? null : Convert.ChangeType(Value, Types[Target.Columns[Ord].Type]);
                }
                for (int i = 0; i < Row.Length; i++)
                {
                    // A value given for the identity column is overwritten by the next identity
                    // value here, while SQL Server rejects it with error 544 unless
                    // IDENTITY_INSERT is ON.
                    if (Target.Columns[i].Identity)
                    {
                        Row[i] = Convert.ChangeType(Target.NextIdentity, Types[Target.Columns[i].Type]);
                        Target.NextIdentity += Target.Columns[i].Step;
                    }
                    if (Row[i] == null && !Target.Columns[i].Nullable)
                    {
                        throw new SqlError(515, "Cannot insert the value NULL into column '" + Target.Columns[i].Name + "', table '" + Clean(M.Groups["name"].Value) + "'; column does not allow nulls. INSERT fails.");
                    }
                }
                Target.Rows.Add(Row);
                return new Result { Count = 1, Command = 0xC3 };
            }
            if ((M = Regex.Match(Sql, @"^SELECT\s+(?<list>.+?)\s+FROM\s+(?<name>" + Name + ")$", Options)).Success)
            {
                Table Source = Find(Database, M.Groups["name"].Value);
                Result Ret = new Result { Columns = new List<Column>(), Command = 0xC1 };
                List<int> Ordinals = new List<int>();
                List<bool> Maxes = new List<bool>();
                foreach (string Item in M.Groups["list"].Value.Trim() == "*" ? Source.Columns.Select(c => c.Name).ToList() : Split(M.Groups["list"].Value))
                {
                    Match Max = Regex.Match(Item, @"^MAX\s*\(\s*(?<col>" + Name + @")\s*\)(?:\s+(?<alias>" + Name + "))?$", Options);
                    int Ord = Ordinal(Source, Max.Success ? Max.Groups["col"].Value : Item);
                    Column Col = Source.Columns[Ord];
                    if (Max.Success)
                    {
                        Col = new Column { Name = Clean(Max.Groups["alias"].Value), Type = Col.Type, Size = Col.Size, Nullable = true };
                    }
                    Ret.Columns.Add(Col);
                    Ordinals.Add(Ord);
                    Maxes.Add(Max.Success);
                }
                if (Maxes.Contains(true))
                {
                    if (Maxes.Contains(false))
                    {
                        throw new SqlError(8120, "Column '" + Ret.Columns[Maxes.IndexOf(false)].Name + "' is invalid in the select list because it is not contained in either an aggregate function or the GROUP BY clause.");
                    }
                    Ret.Rows.Add(Ordinals.Select(o => Source.Rows.Select(r => r[o]).Where(v => v != null).OrderByDescending(v => v, Comparer<object>.Default).FirstOrDefault()).ToArray());
                }
                else
                {
                    Ret.Rows.AddRange(Source.Rows.Select(r => Ordinals.Select(o => r[o]).ToArray()));
                }
                Ret.Count = Ret.Rows.Count;
                return Ret;
            }
            // Any other statement, such as a SELECT with WHERE, an UPDATE or a DELETE, fails with
            // error 102 here though SQL Server runs it.
            throw Syntax(Sql);
        }

        private static Table Find(Dictionary<string, Table> Database, string TableName)
        {
            TableName = Clean(TableName);
            if (!Database.ContainsKey(TableName))
            {
                throw new SqlError(208, "Invalid object name '" + TableName + "'.");
            }
            return Database[TableName];
        }

        private static int Ordinal(Table Source, string ColumnName)
        {
            ColumnName = Clean(ColumnName);
            int Ord = Source.Columns.FindIndex(c => string.Equals(c.Name, ColumnName, StringComparison.OrdinalIgnoreCase));
            if (Ord < 0)
            {
                throw new SqlError(207, "Invalid column name '" + ColumnName + "'.");
            }
            return Ord;
        }

        private static SqlError Syntax(string Sql)
        {
            return new SqlError(102, "Incorrect syntax near '" + Sql.Split(' ', '(')[0] + "'.");
        }

        private static string Clean(string Name)
        {
            return Name.Trim().Replace("[", "").Replace("]", "");
        }

        /// <summary>
        /// Splits on the commas that are outside parentheses, so "varchar(255), IDENTITY(1,1)" stays whole.
        /// </summary>
        private static List<string> Split(string List)
        {
            List<string> Parts = new List<string>();
            int Depth = 0, Start = 0;
            for (int i = 0; i <= List.Length; i++)
            {
                if (i == List.Length || (List[i] == ',' && Depth == 0))
                {
                    Parts.Add(List.Substring(Start, i - Start).Trim());
                    Start = i + 1;
                }
                else if (List[i] == '(')
                {
                    Depth++;
                }
                else if (List[i] == ')')
                {
                    Depth--;
                }
            }
            return Parts;
        }
    }
}
