// Stand-in for Oracle.ManagedDataAccess.Client.OracleException: a SQLite error in Oracle's terms;
// a unique or primary key failure carries Oracle's number and text for it (ORA-00001).
using System.Data.Common;
using Mono.Data.Sqlite;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleException : DbException
    {
        internal OracleException(int number, string message, System.Exception inner = null)
            : base(message, inner)
        {
            Number = number;
        }

        public int Number { get; }

        internal static OracleException From(SqliteException ex)
        {
            if (ex.ErrorCode == SQLiteErrorCode.Constraint && (ex.Message.Contains("UNIQUE") || ex.Message.Contains("PRIMARY KEY")))
                return new OracleException(1, "ORA-00001: unique constraint violated. " + ex.Message, ex);
            return new OracleException((int)ex.ErrorCode, ex.Message, ex);
        }
    }
}
