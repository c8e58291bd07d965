namespace LorneLix.Data.DatabaseAccess
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Windows.Forms;

    using LorneLix.Data.DatabaseAccess.Exceptions;
    using LorneLix.Data.DatabaseAccess.EventArgs;
    using LorneLix.Data.DatabaseAccess.Extensions;

    using Serilog;

    /// <summary>
    /// A data source that can be reached through one of several <see cref="DatabaseType" />s.
    /// </summary>
    public class DataSource
    {
        private static readonly ILogger _logger = Log.ForContext<DataSource>();

        /// <summary>
        /// ID, Name and Description are fixed at construction and have no setters.
        /// </summary>
        private string _ID;
        private string _Name;
        private string _Description;
        private DataSourceStatus _Status = DataSourceStatus.NotValidated;

        // Used to store the error message created if this data source has an error.
        // Follow nameing convention of the Exception class.
        /// <summary>The Error message for this data source.</summary>
        public string ErrorMessage = string.Empty;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DataSource" /> class from the specified
        /// data Source ID and <see cref="DatabaseType" />.
        /// </summary>
        /// <param name="dataSourceID">The data source ID.</param>
        public DataSource(string dataSourceID, string name, string description)
        {
            this._ID = dataSourceID;
            this._Name = name;
            this._Description = description;
            // This constructor starts with an empty dictionary; the other one keeps the caller's
            // dictionary instance, so later changes the caller makes are visible here.
            this.DatabaseTypes = new Dictionary<string, DatabaseType>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataSource" /> class from the specified
        /// data Source ID and <see cref="DatabaseType" />.
        /// </summary>
        /// <param name="dataSourceID">The data source ID.</param>
        /// <param name="databaseTypes">The <see cref="DatabaseType" />s.</param>
        public DataSource(string dataSourceID, string name, string description, IDictionary<string, DatabaseType> databaseTypes)
        {
            this._ID = dataSourceID;
            this._Name = name;
            this._Description = description;
            this.DatabaseTypes = databaseTypes;
        }

        #endregion Constructors

        #region Events

        /// <summary>
        /// Occurs when the status of the data source has changed.
        /// </summary>
        public event StatusChangedHandler StatusChanged;

        /// <summary>
        /// Used to handle the <see cref="E:StatusChanged" /> event.
        /// </summary>
        public delegate void StatusChangedHandler(object sender, System.EventArgs e);

        /// <summary>
        /// This event is fired when the active Conection String is changed.
        /// </summary>
        public event EventHandler<ConnectionStringEventArgs> ActiveDBTypeConnStringChanged;

        /// <summary>
        /// Used to handle the <see cref="ActiveDBTypeConnStringChanged" /> event.
        /// </summary>
        public delegate void ActiveDBTypeConnStringChangedEventHandler(DatabaseTypeConnString e);

        #endregion Events

        #region Properties

        /// <summary>
        /// Gets the Unique ID of this data source.
        /// </summary>
        /// <value>The ID.</value>
        public string ID
        {
            get
            {
                return _ID;
            }
        }

        /// <summary>
        /// Gets the Name of this data source.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                return _Name;
            }
        }

        /// <summary>
        /// Gets the description of this data source.
        /// </summary>
        /// <value>The description.</value>
        public string Description
        {
            get
            {
                return _Description;
            }
        }

        /// <summary>
        /// Gets the <see cref="DatabaseType" />s that this data source can be connected to.
        /// </summary>
        /// <value>The database types.</value>
        public IDictionary<string, DatabaseType> DatabaseTypes { get; }

        /// <summary>
        /// Gets or sets the status of the data source.
        /// Must be set to <see cref="DataSourceStatus.Error">Error</see> when there is an error with the data source.
        /// Setting this value when the LogResults property is true will
        /// result in the status being logged.
        /// </summary>
        /// <value>The status.</value>
        public DataSourceStatus Status
        {
            get
            {
                return _Status;
            }
            set
            {
                // A non-error status clears ErrorMessage, so callers set Status first and
                // ErrorMessage afterwards, as ValidateActiveDatabaseType does.
                if (value is DataSourceStatus.Error)
                { // set when error so leave it
                }
                else
                {
                    ErrorMessage = string.Empty; // not in Error status so clear any error messages
                }
                // StatusChanged is raised only on a real change; however, the error message is
                // still cleared even when the status stays the same.
                if (_Status != value)
                {
                    _Status = value;
                    // fire the StatusChanged event
                    if (this.StatusChanged != null)
                    {
                        // Session info is recorded only when there is at least one StatusChanged
                        // subscriber.
                        DataAccessManager.SetSessionInfo(String.Join("DataSourceStatus", this.ID), string.Format(CultureInfo.InvariantCulture, "{0} Status is {1}", this.ID, value));
                        this.StatusChanged(this, new System.EventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// Gets the active database type.
        /// </summary>
        /// <value>The active database type.</value>
        public DatabaseType ActiveDatabaseType { get; private set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Method to set the active database type
        /// </summary>
        /// <param name="databaseTypeID">The ID of the Database type</param>
        public void SetDatabaseTypeAsActive(string databaseTypeID, bool skipDataSourceValidation)
        {
            DatabaseType dbType;
            // An unknown ID throws DatabaseTypeNotFoundException and leaves the current active
            // type and its subscription untouched.
            if (DatabaseTypes.TryGetValue(databaseTypeID, out dbType))
            {
                if (ActiveDatabaseType != null)
                {
                    // Detach from the previous type first so that events from a type that is no
                    // longer active are not forwarded.
                    ActiveDatabaseType.ActiveConnStringChanged -= ActiveDatabaseType_ActiveConnStringChanged;
                }

                ActiveDatabaseType = dbType;

                // attempt the setting of the Active connection string.
                if (!skipDataSourceValidation)
                {
                    // Validation runs before the subscription is attached, so any active
                    // connection string changes it causes are not forwarded. The single
                    // notification below reports the final state instead.
                    ValidateActiveDatabaseType();
                }

                // dbType may be a null value stored in the dictionary, and that null becomes the
                // active type.
                if (ActiveDatabaseType != null)
                {
                    ActiveDatabaseType.ActiveConnStringChanged += new DatabaseType.ActiveConnStringChangedEventHandler(ActiveDatabaseType_ActiveConnStringChanged);
                }

                if (ActiveDatabaseType != null)
                {
                    // Always raised after a successful switch, even when validation was skipped,
                    // so listeners learn which connection string is active now.
                    this.OnActiveDBTypeConnStringChanged(ActiveDatabaseType.ActiveConnString);
                }
            }
            else
            {
                throw new DatabaseTypeNotFoundException(databaseTypeID, string.Format("The DatabaseType with ID: {0} could not be found in the collection.", databaseTypeID));
            }
        }

        /// <summary>
        /// Verifies that there is only connection for the DatabaseType and the Status is correct.
        /// Sets the Data Source to <see cref="DataSourceStatus.Incomplete">Incomplete</see> when a
        /// <see cref="DatabaseType" /> only has the default connection string.
        /// </summary>
        public void ValidateActiveDatabaseType()
        {
            if (this.ActiveDatabaseType != null)
            {
                if (this.ActiveDatabaseType.ConnectionStrings.Count > 0)
                {
                    // Stays false when ValidateConnections returns null, which is then treated as
                    // "none invalid".
                    bool AllInvalid = false;

                    // validate all the connection strings.
                    List<DatabaseTypeConnString> invalidConns = this.ActiveDatabaseType.ValidateConnections();
                    if (invalidConns != null)
                    {
                        // Every string counts as invalid only when the invalid count is at least
                        // the total; if only some are invalid, the data source still counts as
                        // usable.
                        AllInvalid = (invalidConns.Count >= this.ActiveDatabaseType.ConnectionStrings.Count);
                    }
                    if (AllInvalid)
                    {
                        // all the connection strings are invalid, so set Data Source status to Error and set error message
                        this.Status = DataSourceStatus.Error;
                        this.ErrorMessage = "One or more of the connection strings for this Data Source is invalid.";
                    }
                    else
                    {
                        // make sure, that the connection strings are not defaults.
                        bool onlyDefault = true;
                        // Incomplete means every connection string is a default one; a single
                        // non-default string makes the data source Valid.
                        foreach (DatabaseTypeConnString dbConnString in this.ActiveDatabaseType.ConnectionStrings)
                        {
                            if (!dbConnString.DefaultConnectionString)
                            {
                                onlyDefault = false;
                                break;
                            }
                        }
                        if (onlyDefault)
                        {
                            // set Data Source status to Incomplete as there are only default connection strings
                            this.Status = DataSourceStatus.Incomplete;
                        }
                        else
                        {
                            // set Data Source status to OK
                            this.Status = DataSourceStatus.Valid;
                        }
                    }
                }
                else
                {
                    // this data source has no connection strings
                    this.Status = DataSourceStatus.Error;
                    this.ErrorMessage = "This Data Source has no connection strings.";
                }
            }
            else
            {
                // no DB Type specified so we cannot connect via this data source
                this.Status = DataSourceStatus.Error;
                this.ErrorMessage = "There is no Active Database Type specified for this Data Source.";
            }
        }

        /// <summary>
        /// Returns bool to indicate if the DatabaseType is current.
        /// </summary>
        public bool IsCurrentVersion()
        {
            return false;
        }

        /// <summary>
        /// Upgrades this instance.
        /// </summary>
        public void Upgrade()
        {
        }

        /// <summary>
        /// Handles the ActiveConnStringChanged event of the ActiveDatabaseType control.
        /// </summary>
        /// <param name="connString">The conn string.</param>
        private void ActiveDatabaseType_ActiveConnStringChanged(
            DatabaseTypeConnString connString)
        {
            this.OnActiveDBTypeConnStringChanged(connString);
        }

        /// <summary>
        /// Raises the <see cref="E:ActiveDBTypeConnStringChanged" /> event.
        /// </summary>
        /// <param name="e">The connection string that is now active.</param>
        protected virtual void OnActiveDBTypeConnStringChanged(
            DatabaseTypeConnString e)
        {
            if (this.ActiveDBTypeConnStringChanged != null)
            {
                this.ActiveDBTypeConnStringChanged(
                    this, new ConnectionStringEventArgs(e));
            }
        }

        #endregion Methods
    }

    public class MessageBoxUserInterface : IUserInterface
    {
        private static readonly ILogger _logger = Log.ForContext<NullUserInterface>();

        private IWin32Window _owner = null;

        public MessageBoxUserInterface(IWin32Window owner)
        {
            this.Owner = owner;
        }

        public IWin32Window Owner
        {
            get => this._owner;
            set => this._owner = value;
        }

        public DialogResult Show(string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            _logger.Information(message);
            return MessageBox.Show(Owner, message, caption, buttons, icon);
        }

        public DialogResult Show(IWin32Window owner, string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            _logger.Information(message);
            return MessageBox.Show(owner, message, caption, buttons, icon);
        }
    }
}
