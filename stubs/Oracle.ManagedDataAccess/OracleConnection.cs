// Stand-in for Oracle.ManagedDataAccess.Client.OracleConnection: opens the SQLite file named by the
// connection string's Data Source (which must exist, as a server's schema must), and gives it
// the Oracle dictionary views the project's SQL reads (user_tables, dual).
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleConnection : DbConnection
    {
        private string _connectionString = string.Empty;

        public OracleConnection()
        {
        }

        public OracleConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        internal SqliteConnection Inner { get; private set; }

        public override string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value ?? string.Empty; }
        }

        public override string Database => string.Empty;

        public override string DataSource
        {
            get
            {
                var builder = new DbConnectionStringBuilder { ConnectionString = _connectionString };
                return builder.TryGetValue("Data Source", out var value) ? (string)value : string.Empty;
            }
        }

        public override string ServerVersion => "SQLite " + (Inner?.ServerVersion ?? string.Empty);

        public override ConnectionState State => Inner?.State ?? ConnectionState.Closed;

        public override void Open()
        {
            if (State == ConnectionState.Open)
                throw new System.InvalidOperationException("The connection is already open.");
            if (string.IsNullOrEmpty(DataSource))
                throw new OracleException(12154, "ORA-12154: the connection string names no Data Source.");
            var inner = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = DataSource, FailIfMissing = true }.ConnectionString);
            try
            {
                inner.Open();
                using (var command = inner.CreateCommand())
                {
                    command.CommandText =
                        "CREATE TEMP VIEW IF NOT EXISTS user_tables AS SELECT upper(name) AS TABLE_NAME FROM main.sqlite_master WHERE type = 'table';" +
                        "CREATE TEMP VIEW IF NOT EXISTS dual AS SELECT 'X' AS DUMMY;";
                    command.ExecuteNonQuery();
                }
            }
            catch (SqliteException ex)
            {
                inner.Dispose();
                throw OracleException.From(ex);
            }
            Inner = inner;
        }

        /// <summary>
        /// Close disposes the SQLite connection every time, while ODP.NET by default returns the
        /// connection to its pool.
        /// </summary>
        public override void Close()
        {
            Inner?.Dispose();
            Inner = null;
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw new System.NotSupportedException();
        }

        public new OracleTransaction BeginTransaction()
        {
            return (OracleTransaction)BeginDbTransaction(IsolationLevel.Unspecified);
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            if (State != ConnectionState.Open)
                throw new System.InvalidOperationException("The connection is not open.");
            // Oracle's default, read committed, maps to SQLite's deferred transaction.
            var level = isolationLevel == IsolationLevel.Serializable ? IsolationLevel.Serializable : IsolationLevel.ReadCommitted;
            return new OracleTransaction(this, Inner.BeginTransaction(level));
        }

        public new OracleCommand CreateCommand()
        {
            return new OracleCommand { Connection = this };
        }

        protected override DbCommand CreateDbCommand()
        {
            return CreateCommand();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Close();
            base.Dispose(disposing);
        }
    }
}
