// Stand-in for SQL Server Compact (System.Data.SqlServerCe): the command and its parameters,
// handing on to SQLite through Mono.Data.Sqlite. The SQL is passed on as written, except:
// - in CREATE TABLE / ALTER TABLE, nvarchar(n), nchar(n) and ntext columns get the collation that
//   compares text as SQL CE does (without regard to case; see SqlCeCollation);
// - parameters are bound in the order they were added to '?' (as SQL CE does), or by name when
//   the name starts with '@';
// - DateTime values are stored as 'yyyy-MM-dd HH:mm:ss' text, which reads back as a DateTime from
//   datetime columns;
// - a whole-number result of ExecuteScalar (e.g. COUNT(*)) is an int, as in SQL CE.
// Errors of any kind surface as SqlCeException.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeCommand
    {
        private static readonly Regex TextType = new Regex(@"\b(nvarchar|nchar)\s*\(\s*\d+\s*\)|\bntext\b", RegexOptions.IgnoreCase);
        private static readonly Regex TableDefinition = new Regex(@"^\s*(create|alter)\s+table\b", RegexOptions.IgnoreCase);

        private SqlCeConnection connection;
        private string commandText;
        private SqlCeParameterCollection parameters = new SqlCeParameterCollection();

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            this.commandText = commandText;
            this.connection = connection;
        }

        public string CommandText
        {
            get { return this.commandText; }
            set { this.commandText = value; }
        }

        public SqlCeParameterCollection Parameters
        {
            get { return this.parameters; }
        }

        public int ExecuteNonQuery()
        {
            try
            {
                using (SqliteCommand cmd = this.Build())
                {
                    return cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                throw SqlCeException.From(ex);
            }
        }

        /// <summary>
        /// The rows are read at once and the SQLite statement is finished before this returns, so
        /// an open reader holds no lock on the file.
        /// </summary>
        public SqlCeDataReader ExecuteReader(CommandBehavior behavior)
        {
            try
            {
                using (SqliteCommand cmd = this.Build())
                {
                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        return new SqlCeDataReader(reader);
                    }
                }
            }
            catch (Exception ex)
            {
                throw SqlCeException.From(ex);
            }
        }

        public object ExecuteScalar()
        {
            SqlCeDataReader reader = this.ExecuteReader(CommandBehavior.Default);
            object value = reader.Read() ? reader.GetValue(0) : null;
            reader.Close();
            if (value is long && (long)value >= int.MinValue && (long)value <= int.MaxValue)
            {
                value = (int)(long)value;
            }
            return value;
        }

        public void Dispose()
        {
        }

        private SqliteCommand Build()
        {
            string sql = this.commandText;
            if (sql != null && TableDefinition.IsMatch(sql))
            {
                sql = TextType.Replace(sql, "$0 COLLATE SQLCE");
            }
            SqliteCommand cmd = this.connection.inner.CreateCommand();
            cmd.CommandText = sql;
            foreach (SqlCeParameter p in this.parameters.list)
            {
                SqliteParameter sp = new SqliteParameter();
                if (p.ParameterName != null && p.ParameterName.StartsWith("@"))
                {
                    sp.ParameterName = p.ParameterName;
                }
                object value = p.Value;
                if (value == null)
                {
                    value = DBNull.Value;
                }
                else if (value is DateTime)
                {
                    value = ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                }
                sp.Value = value;
                cmd.Parameters.Add(sp);
            }
            return cmd;
        }
    }

    public class SqlCeParameterCollection
    {
        internal List<SqlCeParameter> list = new List<SqlCeParameter>();

        public SqlCeParameter Add(SqlCeParameter value)
        {
            this.list.Add(value);
            return value;
        }

        public SqlCeParameter this[string parameterName]
        {
            get
            {
                foreach (SqlCeParameter p in this.list)
                {
                    if (string.Equals(p.ParameterName, parameterName, StringComparison.OrdinalIgnoreCase))
                    {
                        return p;
                    }
                }
                throw new IndexOutOfRangeException("No parameter named " + parameterName);
            }
        }
    }

    public class SqlCeParameter
    {
        private string parameterName;
        private object value;

        public SqlCeParameter(string parameterName, SqlDbType dbType)
            : this(parameterName, dbType, 0)
        {
        }

        /// <summary>
        /// The type and size are not kept: SQLite takes the value as it is.
        /// </summary>
        public SqlCeParameter(string parameterName, SqlDbType dbType, int size)
        {
            this.parameterName = parameterName;
        }

        public string ParameterName
        {
            get { return this.parameterName; }
        }

        public object Value
        {
            get { return this.value; }
            set { this.value = value; }
        }
    }
}
