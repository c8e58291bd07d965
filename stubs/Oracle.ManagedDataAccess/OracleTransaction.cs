// Stand-in for Oracle.ManagedDataAccess.Client.OracleTransaction: a SQLite transaction on the
// stand-in connection.
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleTransaction : DbTransaction
    {
        private readonly OracleConnection _connection;

        internal OracleTransaction(OracleConnection connection, SqliteTransaction inner)
        {
            _connection = connection;
            Inner = inner;
        }

        internal SqliteTransaction Inner { get; private set; }

        public new OracleConnection Connection => Inner == null ? null : _connection;

        protected override DbConnection DbConnection => Connection;

        public override IsolationLevel IsolationLevel => Inner?.IsolationLevel ?? IsolationLevel.ReadCommitted;

        public override void Commit()
        {
            Inner.Commit();
        }

        public override void Rollback()
        {
            Inner.Rollback();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Inner != null)
            {
                // Disposing a transaction that was not committed rolls it back.
                Inner.Dispose();
                Inner = null;
            }
            base.Dispose(disposing);
        }
    }
}
