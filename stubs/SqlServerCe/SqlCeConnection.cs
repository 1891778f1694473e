// Stand-in for SQL Server Compact (System.Data.SqlServerCe): the connection and the engine, handing
// on to SQLite through Mono.Data.Sqlite. The .sdf file named by "Data Source" is a SQLite file; its
// device path (backslashes, e.g. \privodexShared\Belvizo.sdf) is read with '/' for '\', so it is
// /privodexShared/Belvizo.sdf here. Other keys of the connection string (SSCE:...) are ignored.
using System;
using System.Data;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeConnection
    {
        internal SqliteConnection inner;

        static SqlCeConnection()
        {
            SqliteFunction.RegisterFunction(typeof(SqlCeCollation));
        }

        public SqlCeConnection(string connectionString)
        {
            // Like SQL CE, opening a file that is not there fails; SqlCeEngine creates it.
            this.inner = new SqliteConnection("Data Source=" + SqlCeEngine.FilePath(connectionString) +
                ";FailIfMissing=True;Default Timeout=30");
        }

        public ConnectionState State
        {
            get { return this.inner.State; }
        }

        public void Open()
        {
            try
            {
                this.inner.Open();
            }
            catch (Exception ex)
            {
                throw SqlCeException.From(ex);
            }
        }

        public void Close()
        {
            this.inner.Close();
        }

        public SqlCeCommand CreateCommand()
        {
            return new SqlCeCommand(null, this);
        }
    }

    public class SqlCeEngine
    {
        private string connectionString;

        public SqlCeEngine(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// Creates an empty database file. As in SQL CE it fails when the file is already there,
        /// and when its folder is missing.
        /// </summary>
        public void CreateDatabase()
        {
            string path = FilePath(this.connectionString);
            if (File.Exists(path))
            {
                throw new SqlCeException("The database file already exists: " + path, SqlCeException.E_FAIL, 25114, null);
            }
            try
            {
                SqliteConnection.CreateFile(path);
            }
            catch (Exception ex)
            {
                throw SqlCeException.From(ex);
            }
        }

        /// <summary>
        /// The "Data Source" of a SQL CE connection string, with '/' for '\'.
        /// </summary>
        internal static string FilePath(string connectionString)
        {
            foreach (string part in connectionString.Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq > 0 && string.Equals(part.Substring(0, eq).Trim(), "Data Source", StringComparison.OrdinalIgnoreCase))
                {
                    return part.Substring(eq + 1).Trim().Replace('\\', '/');
                }
            }
            throw new ArgumentException("No Data Source in the connection string");
        }
    }

    /// <summary>
    /// SQL CE compares and sorts text without regard to case. The text columns get this collation
    /// (see SqlCeCommand), so that "order by itemId" sorts as String.CompareTo does, which
    /// Database.LoadMessage's callers rely on (List.BinarySearch).
    /// </summary>
    [SqliteFunction(Name = "SQLCE", FuncType = FunctionType.Collation)]
    internal class SqlCeCollation : SqliteFunction
    {
        public override int Compare(string param1, string param2)
        {
            return string.Compare(param1, param2, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
