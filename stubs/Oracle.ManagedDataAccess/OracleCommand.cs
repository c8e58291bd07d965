// Stand-in for Oracle.ManagedDataAccess.Client.OracleCommand: runs its text as one SQLite
// statement on the stand-in connection and transaction. BindByName and the LONG/LOB fetch sizes
// are kept; SQLite binds by name and always fetches whole values.
using System;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleCommand : DbCommand
    {
        private readonly OracleParameterCollection _parameters = new OracleParameterCollection();
        private SqliteCommand _running;

        public OracleCommand()
        {
        }

        public OracleCommand(string commandText)
        {
            CommandText = commandText;
        }

        public OracleCommand(string commandText, OracleConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        /// <summary>
        /// BindByName is stored, but nothing in this stub reads it, so parameters reach SQLite the
        /// same way whatever its value. In ODP.NET it defaults to false, which binds parameters by
        /// position.
        /// </summary>
        public bool BindByName { get; set; }
        public int InitialLONGFetchSize { get; set; }
        public int InitialLOBFetchSize { get; set; }

        public override string CommandText { get; set; } = string.Empty;
        public override int CommandTimeout { get; set; } = 0;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; } = UpdateRowSource.None;

        public new OracleConnection Connection { get; set; }
        public new OracleTransaction Transaction { get; set; }
        public new OracleParameterCollection Parameters => _parameters;

        protected override DbConnection DbConnection
        {
            get { return Connection; }
            set { Connection = (OracleConnection)value; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return Transaction; }
            set { Transaction = (OracleTransaction)value; }
        }

        protected override DbParameterCollection DbParameterCollection => _parameters;

        protected override DbParameter CreateDbParameter()
        {
            return new OracleParameter();
        }

        public override void Cancel()
        {
            _running?.Cancel();
        }

        public override void Prepare()
        {
        }

        public override int ExecuteNonQuery()
        {
            return Run(c => { using (c) return c.ExecuteNonQuery(); });
        }

        public override object ExecuteScalar()
        {
            return Run(c => { using (c) return OracleDataReader.ToOracle(c.ExecuteScalar()); });
        }

        public new OracleDataReader ExecuteReader()
        {
            return ExecuteReader(CommandBehavior.Default);
        }

        public new OracleDataReader ExecuteReader(CommandBehavior behavior)
        {
            return Run(c => new OracleDataReader(c.ExecuteReader(behavior)));
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return ExecuteReader(behavior);
        }

        private T Run<T>(Func<SqliteCommand, T> execute)
        {
            if (Connection == null || Connection.State != ConnectionState.Open)
                throw new InvalidOperationException("The command's connection is not open.");
            // This stub runs only CommandType.Text. ODP.NET's command also runs stored procedures
            // with CommandType.StoredProcedure.
            if (CommandType != CommandType.Text)
                throw new NotSupportedException("The stand-in runs SQL text only.");
            var command = Connection.Inner.CreateCommand();
            command.CommandText = CommandText;
            // Oracle's 0 means no limit; SQLite keeps its own busy wait then.
            if (CommandTimeout > 0)
                command.CommandTimeout = CommandTimeout;
            if (Transaction?.Inner != null)
                command.Transaction = Transaction.Inner;
            foreach (OracleParameter parameter in _parameters)
                command.Parameters.Add(parameter.ToSqlite());
            _running = command;
            try
            {
                return execute(command);
            }
            catch (SqliteException ex)
            {
                throw OracleException.From(ex);
            }
            finally
            {
                _running = null;
            }
        }
    }
}
