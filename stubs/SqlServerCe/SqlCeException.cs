// Stand-in for SQL Server Compact (System.Data.SqlServerCe): the exception and its errors. Every
// error of the SQLite layer surfaces as a SqlCeException with one SqlCeError. HResult is E_FAIL,
// except for SQLite's "duplicate column name" (ALTER TABLE ADD of a column that is already there),
// which gets SQL CE's DB_E_DUPLICATECOLUMNID, as Database.ModifiedDatabase expects.
using System;
using System.Collections;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeException : Exception
    {
        internal const int E_FAIL = -2147467259;
        internal const int DB_E_DUPLICATECOLUMNID = -2147217858;

        private SqlCeErrorCollection errors;

        internal SqlCeException(string message, int hresult, int nativeError, Exception inner)
            : base(message, inner)
        {
            this.HResult = hresult;
            this.errors = new SqlCeErrorCollection(new SqlCeError(message, hresult, nativeError));
        }

        public SqlCeErrorCollection Errors
        {
            get { return this.errors; }
        }

        internal static SqlCeException From(Exception ex)
        {
            if (ex is SqlCeException)
            {
                return (SqlCeException)ex;
            }
            int nativeError = 0;
            if (ex is SqliteException)
            {
                nativeError = (int)((SqliteException)ex).ErrorCode;
            }
            int hresult = ex.Message.IndexOf("duplicate column name", StringComparison.OrdinalIgnoreCase) >= 0
                ? DB_E_DUPLICATECOLUMNID : E_FAIL;
            return new SqlCeException(ex.Message, hresult, nativeError, ex);
        }
    }

    /// <summary>
    /// This stub only enumerates its errors; the real SqlCeErrorCollection also has Count and an
    /// indexer.
    /// </summary>
    public class SqlCeErrorCollection : IEnumerable
    {
        private SqlCeError[] errors;

        internal SqlCeErrorCollection(params SqlCeError[] errors)
        {
            this.errors = errors;
        }

        public IEnumerator GetEnumerator()
        {
            return this.errors.GetEnumerator();
        }
    }

    public class SqlCeError
    {
        private string message;
        private int hresult;
        private int nativeError;

        internal SqlCeError(string message, int hresult, int nativeError)
        {
            this.message = message;
            this.hresult = hresult;
            this.nativeError = nativeError;
        }

        public int HResult
        {
            get { return this.hresult; }
        }

        public string Message
        {
            get { return this.message; }
        }

        public int NativeError
        {
            get { return this.nativeError; }
        }

        public string Source
        {
            get { return "SQLite"; }
        }

        /// <summary>
        /// Always three zeros in this stub, whatever the error, unlike SQL Server Compact, which
        /// fills them from the error.
        /// </summary>
        public int[] NumericErrorParameters
        {
            get { return new int[3]; }
        }

        public string[] ErrorParameters
        {
            get { return new string[] { "", "", "" }; }
        }
    }
}
