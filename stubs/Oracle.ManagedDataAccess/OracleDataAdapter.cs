// Stand-in for Oracle.ManagedDataAccess.Client.OracleDataAdapter and its row events: the
// framework's DbDataAdapter over the stand-in commands, raising RowUpdating and RowUpdated with
// the Oracle event types.
using System.Data;
using System.Data.Common;

namespace Oracle.ManagedDataAccess.Client
{
    public delegate void OracleRowUpdatedEventHandler(object sender, OracleRowUpdatedEventArgs eventArgs);

    public delegate void OracleRowUpdatingEventHandler(object sender, OracleRowUpdatingEventArgs eventArgs);

    public sealed class OracleRowUpdatedEventArgs : RowUpdatedEventArgs
    {
        public OracleRowUpdatedEventArgs(DataRow row, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
            : base(row, command, statementType, tableMapping)
        {
        }
    }

    public sealed class OracleRowUpdatingEventArgs : RowUpdatingEventArgs
    {
        public OracleRowUpdatingEventArgs(DataRow row, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
            : base(row, command, statementType, tableMapping)
        {
        }
    }

    /// <summary>
    /// This stub has only the parameterless constructor. ODP.NET's adapter can also be built from a
    /// select command, or from select text with a connection or a connection string.
    /// </summary>
    public sealed class OracleDataAdapter : DbDataAdapter, IDbDataAdapter
    {
        private OracleCommand _select, _insert, _update, _delete;

        public event OracleRowUpdatedEventHandler RowUpdated;
        public event OracleRowUpdatingEventHandler RowUpdating;

        public new OracleCommand SelectCommand { get { return _select; } set { _select = value; } }
        public new OracleCommand InsertCommand { get { return _insert; } set { _insert = value; } }
        public new OracleCommand UpdateCommand { get { return _update; } set { _update = value; } }
        public new OracleCommand DeleteCommand { get { return _delete; } set { _delete = value; } }

        IDbCommand IDbDataAdapter.SelectCommand { get { return _select; } set { _select = (OracleCommand)value; } }
        IDbCommand IDbDataAdapter.InsertCommand { get { return _insert; } set { _insert = (OracleCommand)value; } }
        IDbCommand IDbDataAdapter.UpdateCommand { get { return _update; } set { _update = (OracleCommand)value; } }
        IDbCommand IDbDataAdapter.DeleteCommand { get { return _delete; } set { _delete = (OracleCommand)value; } }

        protected override RowUpdatedEventArgs CreateRowUpdatedEvent(DataRow dataRow, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
        {
            return new OracleRowUpdatedEventArgs(dataRow, command, statementType, tableMapping);
        }

        protected override RowUpdatingEventArgs CreateRowUpdatingEvent(DataRow dataRow, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
        {
            return new OracleRowUpdatingEventArgs(dataRow, command, statementType, tableMapping);
        }

        protected override void OnRowUpdated(RowUpdatedEventArgs value)
        {
            RowUpdated?.Invoke(this, (OracleRowUpdatedEventArgs)value);
        }

        protected override void OnRowUpdating(RowUpdatingEventArgs value)
        {
            RowUpdating?.Invoke(this, (OracleRowUpdatingEventArgs)value);
        }
    }
}
