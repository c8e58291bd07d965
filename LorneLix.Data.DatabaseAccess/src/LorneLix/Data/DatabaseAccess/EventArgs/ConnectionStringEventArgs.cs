namespace LorneLix.Data.DatabaseAccess.EventArgs
{
    /// <summary>
    /// Carries the connection string that became active.
    /// </summary>
    public class ConnectionStringEventArgs : System.EventArgs
    {
        public ConnectionStringEventArgs(DatabaseTypeConnString connectionString)
        {
            ConnectionString = connectionString;
        }

        public DatabaseTypeConnString ConnectionString { get; }
    }

    /// <summary>
    /// Carries the data source whose active connection string changed, and that string.
    /// </summary>
    public class ActiveConnectionStringChangedEventArgs : ConnectionStringEventArgs
    {
        public ActiveConnectionStringChangedEventArgs(DataSource dataSource, DatabaseTypeConnString connectionString)
            : base(connectionString)
        {
            DataSource = dataSource;
        }

        public DataSource DataSource { get; }
    }

    /// <summary>
    /// Carries a data source and its status.
    /// </summary>
    public class DataSourceStatusChangedEventArgs : System.EventArgs
    {
        public DataSourceStatusChangedEventArgs(DataSource dataSource, DataSourceStatus status)
        {
            DataSource = dataSource;
            Status = status;
        }

        public DataSource DataSource { get; }

        public DataSourceStatus Status { get; }
    }
}
