using System;

namespace LorneLix.Data.DatabaseAccess.Exceptions
{
    /// <summary>
    /// The configuration file cannot be read or does not hold together.
    /// </summary>
    public class DataAccessManagerConfigException : Exception
    {
        public DataAccessManagerConfigException(string message) : base(message) { }

        public DataAccessManagerConfigException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// The data sources need setting up and that cannot happen now.
    /// </summary>
    public class InvalidConfigurationException : Exception
    {
        public InvalidConfigurationException(string message) : base(message) { }
    }

    public class DatabaseTypeConnStringNotFoundException : Exception
    {
        public DatabaseTypeConnStringNotFoundException(DatabaseTypeConnString connString, string message) : base(message) { }

        public DatabaseTypeConnStringNotFoundException(string connectionStringID, string message) : base(message) { }
    }

    public class DatabaseTypeConnStringInvalidException : Exception
    {
        public DatabaseTypeConnStringInvalidException(DatabaseTypeConnString connString, string message) : base(message) { }
    }

    public class DatabaseTypeConnStringAlreadyExistsException : Exception
    {
        public DatabaseTypeConnStringAlreadyExistsException(DatabaseTypeConnString connString, string message) : base(message) { }
    }

    public class DatabaseTypeNotFoundException : Exception
    {
        public DatabaseTypeNotFoundException(string databaseTypeID, string message) : base(message) { }
    }

    public class DataAdapterNotFoundException : Exception
    {
        public DataAdapterNotFoundException(string message, string dataAdapterID) : base(message) { }
    }

    /// <summary>
    /// A write was asked of a data source that the user marked Ignored.
    /// </summary>
    public class DataSourceIgnoredException : Exception
    {
        public DataSourceIgnoredException(string message) : base(message) { }
    }
}
