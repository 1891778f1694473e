// Stand-in for SQL Server Compact (System.Data.SqlServerCe): the data reader. It holds the rows of
// one SQLite query, read at once by SqlCeCommand.ExecuteReader. Values come as Mono.Data.Sqlite
// types them from the declared column types: int columns give int, numeric give decimal, float
// gives double, nvarchar gives string, datetime gives DateTime, NULL gives DBNull.
using System;
using System.Collections.Generic;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeDataReader
    {
        private string[] names;
        private List<object[]> rows = new List<object[]>();
        private int position = -1;

        internal SqlCeDataReader(SqliteDataReader reader)
        {
            this.names = new string[reader.FieldCount];
            for (int i = 0; i < this.names.Length; i++)
            {
                this.names[i] = reader.GetName(i);
            }
            while (reader.Read())
            {
                object[] row = new object[this.names.Length];
                for (int i = 0; i < row.Length; i++)
                {
                    row[i] = reader.GetValue(i);
                }
                this.rows.Add(row);
            }
        }

        public bool Read()
        {
            if (this.position < this.rows.Count)
            {
                this.position++;
            }
            return this.position < this.rows.Count;
        }

        public void Close()
        {
        }

        /// <summary>
        /// Column names are matched without regard to case; an unknown name throws
        /// IndexOutOfRangeException.
        /// </summary>
        public object this[string name]
        {
            get
            {
                for (int i = 0; i < this.names.Length; i++)
                {
                    if (string.Equals(this.names[i], name, StringComparison.OrdinalIgnoreCase))
                    {
                        return this.GetValue(i);
                    }
                }
                throw new IndexOutOfRangeException(name);
            }
        }

        internal object GetValue(int ordinal)
        {
            if (this.position < 0 || this.position >= this.rows.Count)
            {
                throw new InvalidOperationException("No current row");
            }
            return this.rows[this.position][ordinal];
        }
    }
}
