/*
 * Manages one configured kind of database. It loads its SQL, install and version scripts, data
 * adapters and failover settings from a configuration row, keeps an ordered list of connection
 * strings with at most one active, and runs reads, updates and deletes through the adapters on the
 * active connection. Reads and updates go through BeginDataOperation. That builds a DataOperation
 * which locks the adapter, opens a connection and a transaction when one is available, and binds
 * the adapter's commands; disposing it releases all of these. ReadData runs an up-to-date query on
 * each connection string at intervals and switches to the one with the newest timestamp, backing
 * off on strings that fail. Version checks compare a database's version with the newest script and
 * run the missing scripts, asking the user through UserInterface.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using lornelix.Data.DatabaseAccess.Exceptions;
using System.Threading;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using lornelix.Data.DatabaseAccess.Interfaces;
using lornelix.Diagnostics;

namespace lornelix.Data.DatabaseAccess
{
    /// <summary>
    /// This is an abstract class because it can't be instantiated due to its abstract methods.
    /// To create a real database type (in a derived class) and implement the abstract methods.
    /// </summary>
    public abstract class DatabaseType
    {
        /// <summary>
        /// Time of the last failover check. ReadData compares it with UpToDateCheckSeconds to
        /// decide when FailoverConnStrings runs again.
        /// </summary>
        private DateTime _lastUpToDateCheck = DateTime.MinValue;
        private DateTime _LastSettlementDate = DateTime.MinValue;
        /// <summary>
        /// Database versions keyed by connection string, filled by GetDatabaseVersion. Failed
        /// lookups are cached as -1 too. RunMissingDatabaseVersionScripts clears the whole cache
        /// after running scripts.
        /// </summary>
        private readonly Dictionary<string, decimal> _databaseVersionCache = new Dictionary<string, decimal>();

        #region Delegates

        /// <summary>
        /// Signature of ActiveConnStringChanged. It receives the connection string that has just
        /// become active.
        /// </summary>
        public delegate void ActiveConnStringChangedEventHandler(DatabaseTypeConnString e);

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor for the DatabaseType class.
        /// </summary>
        /// <param name="databaseTypesRow">Configuration settings for the kind of database type being built</param>
        public DatabaseType(DataAccessManagerConfig.DatabaseTypesRow databaseTypesRow)
        {
            // Optional configuration columns fall back to an empty string, zero or the static
            // failover defaults. The three script/name properties stay null when their column is
            // null.
            DataSourceId = databaseTypesRow.DataSourcesRow.DataSourceID;
            ID = databaseTypesRow.DatabaseTypeID;
            MinimumVersionRequired = databaseTypesRow.DataSourcesRow.MinimumVersionRequired;
            VersionCheckSQL = databaseTypesRow.IsVersionCheckSQLNull() ? string.Empty : databaseTypesRow.VersionCheckSQL;
            // Parsed without regard to case. A value that names no Mode member makes Enum.Parse
            // throw, so construction fails.
            InstallAllowedInMode = (Mode)Enum.Parse(typeof(Mode), databaseTypesRow.InstallAllowedInMode, true);
            UpToDateCheckSQL = databaseTypesRow.IsUpToDateCheckSQLNull() ? string.Empty : databaseTypesRow.UpToDateCheckSQL;
            UpToDateCheckSeconds = databaseTypesRow.IsUpToDateCheckSecondsNull() ? 0 : databaseTypesRow.UpToDateCheckSeconds;
            ExistenceCheckSQL = databaseTypesRow.IsExistenceCheckSQLNull() ? string.Empty : databaseTypesRow.ExistenceCheckSQL;
            DatabaseInformationSql = databaseTypesRow.IsDatabaseInformationSqlNull() ? string.Empty : databaseTypesRow.DatabaseInformationSql;
            // Example with all three failover columns null: the delays are 10 minutes and 24 hours
            // and the multiplier is 2, taken from the static defaults further down.
            MinFailoverDelay = databaseTypesRow.IsMinFailoverDelayMinutesNull() ? _defaultMinFailoverDelay : TimeSpan.FromMinutes(databaseTypesRow.MinFailoverDelayMinutes);
            MaxFailoverDelay = databaseTypesRow.IsMaxFailoverDelayMinutesNull() ? _defaultMaxFailoverDelay : TimeSpan.FromMinutes(databaseTypesRow.MaxFailoverDelayMinutes);
            FailoverDelayMultiplier = databaseTypesRow.IsFailoverDelayMultiplierNull() ? _defaultFailoverMultiplier : databaseTypesRow.FailoverDelayMultiplier;
            if (!databaseTypesRow.IsDefaultDatabaseNameNull())
            {
                DefaultDatabaseName = databaseTypesRow.DefaultDatabaseName;
            }
            if (!databaseTypesRow.IsDatabaseInstallScriptNull())
            {
                DatabaseInstallScript = databaseTypesRow.DatabaseInstallScript;
            }
            if (!databaseTypesRow.IsDatabaseUninstallScriptNull())
            {
                DatabaseUninstallScript = databaseTypesRow.DatabaseUninstallScript;
            }
            _RequiredTables = new List<string>();
            if (databaseTypesRow.GetRequiredTablesRows().Any())
            {
                // Single() requires exactly one RequiredTables row under this database type; two
                // or more make it throw.
                foreach (DataAccessManagerConfig.TableRow table in databaseTypesRow.GetRequiredTablesRows().Single().GetTableRows())
                {
                    _RequiredTables.Add(table.TableName);
                }
            }
            if (databaseTypesRow.GetInstallScriptsRows().Any())
            {
                // Maps version number to script text. ToDictionary throws if two scripts share a
                // version, so versions must be unique.
                VersionScripts = databaseTypesRow.GetInstallScriptsRows().Single().GetInstallScriptRows().ToDictionary(r => r.Version, r => r.Script);
            }
            else
            {
                VersionScripts = new Dictionary<decimal, string>();
            }
            // Sets the last check into the past so the first eligible read runs a failover check.
            // The later assignment at the end of the constructor replaces this value.
            _lastUpToDateCheck = DateTime.Now.Subtract(new TimeSpan(0, 0, 0, UpToDateCheckSeconds + 100));
            _DataAdapters = new HybridDictionary();
            if (databaseTypesRow.GetDataAdaptersRows().Any())
            {
                foreach (DataAccessManagerConfig.DataAdapterRow dataAdapter in databaseTypesRow.GetDataAdaptersRows().Single().GetDataAdapterRows())
                {
                    // CreateDataAdapter is abstract and is called from this base constructor, so a
                    // derived override runs before the derived constructor body. Adding a second
                    // adapter with the same Id throws, because HybridDictionary.Add rejects
                    // duplicate keys.
                    IDbDataAdapter newAdapter = CreateDataAdapter(dataAdapter);
                    _DataAdapters.Add(dataAdapter.Id, newAdapter);
                }
            }
            _connectionStrings = new List<DatabaseTypeConnString>();
            // The list is empty here, so the null path only clears the active connection string;
            // no test runs and no event is raised.
            SetActiveConnString(null);
            // Example: with UpToDateCheckSeconds = 30 the last check becomes now minus 40 seconds.
            // The first ReadData then sees 40 > 30 and runs FailoverConnStrings.
            _lastUpToDateCheck = DateTime.Now.Subtract(new TimeSpan(0, 0, 0, UpToDateCheckSeconds + 10, 0));
        }

        #endregion

        #region Properties

        public string DatabaseInstallScript { get; private set; }
        public string DefaultDatabaseName { get; private set; }
        public string DatabaseUninstallScript { get; private set; }

        /// <summary>
        /// Non-null only while the progress-reporting UpdateData overload runs.
        /// DataAdapter_RowUpdated reads it to count updated rows.
        /// </summary>
        private ProgressInformation _ProgressInfo;
        public ProgressInformation ProgressInfo
        {
            get { return _ProgressInfo; }
        }

        /// <summary>
        /// Describes the machine (or datasource) where the database is located
        /// For example a location could be Asia, EU, USA
        /// </summary>
        public string DataSourceId { get; private set; }

        /// <summary>
        /// Describe the kind of database type
        /// For example a sqlServer database can be ski, GM
        /// </summary>
        public string ID { get; private set; }

        /// <summary>
        /// The SQL that returns the database version for this database type.
        /// </summary>
        public string VersionCheckSQL { get; private set; }

        /// <summary>
        /// This SQL that is run to do a quick version check that a database is up to date.
        /// Should return a quick result.
        /// </summary>
        public string UpToDateCheckSQL { get; private set; }

        /// <summary>
        /// The number of seconds to wait between version checks using UpToDateCheckSQL.
        /// </summary>
        public int UpToDateCheckSeconds { get; private set; }

        /// <summary>
        /// The minimum amount of time to wait to retry connecting to a connection that failed
        /// </summary>
        public TimeSpan MinFailoverDelay { get; private set; }

        /// <summary>
        /// The maximum amount of time to wait to retry connecting to a connection that failed when using the FailoverDelayMultiplier
        /// </summary>
        public TimeSpan MaxFailoverDelay { get; private set; }

        /// <summary>
        /// The value to multiple the FailoverDelay by each time a retry fails.
        /// </summary>
        public double FailoverDelayMultiplier { get; private set; }

        /// <summary>
        /// Determines whether the client program is allowed to install a new database or update an existing database of this type.
        /// </summary>
        public Mode InstallAllowedInMode { get; private set; }

        public bool CanInstallOrUpdateDatabse
        {
            // True when the manager's current mode equals the configured mode, or the configured
            // mode is Both. TestWithUpgrade needs this before it offers an install or upgrade.
            get { return DataAccessManager.Mode == InstallAllowedInMode || InstallAllowedInMode == Mode.Both; }
        }

        protected string DatabaseInformationSql { get; private set; }
        public string ExistenceCheckSQL { get; private set; }
        /// <summary>
        /// Keyed by database version. RunMissingDatabaseVersionScripts runs every key greater than
        /// the current version, and ExpectedDatabaseVersion uses the largest key.
        /// </summary>
        protected Dictionary<decimal, string> VersionScripts { get; set; }

        private readonly List<string> _RequiredTables;
        /// <summary>
        /// Provides a List of Required Tables for running this class
        /// </summary>
        public List<string> RequiredTables
        {
            get { return _RequiredTables; }
        }

        /// <summary>
        /// Keyed by the adapter Id from configuration. GetDataAdapter casts each entry to
        /// DbDataAdapter, so entries used for reads and updates must derive from it.
        /// </summary>
        private HybridDictionary _DataAdapters;
        /// <summary>
        /// Stores an accessor to the IDbDataAdapters associated with this DatabaseType
        /// </summary>
        public virtual HybridDictionary DataAdapters
        {
            get { return _DataAdapters; }
            set { _DataAdapters = value; }
        }

        /// <summary>
        /// Null when no connection string is active. Data operations then throw. It is replaced
        /// only through SetActiveConnString, which also updates statuses and raises
        /// ActiveConnStringChanged.
        /// </summary>
        private DatabaseTypeConnString _ActiveConnString;
        /// <summary>
        /// Provides access to the currently active DataTypeConnString
        /// </summary>
        public DatabaseTypeConnString ActiveConnString
        {
            get { return _ActiveConnString; }
        }

        /// <summary>
        /// Order matters. RemoveConnString activates index 0, GetNextConnString walks forward from
        /// the active entry, and FindBestConnString lets earlier entries win timestamp ties.
        /// UpdateConnectionStrings replaces this reference with the caller's list.
        /// </summary>
        private List<DatabaseTypeConnString> _connectionStrings;

        /// <summary>
        /// This function gives access to the collection of different connection strings available for this database
        /// </summary>
        public List<DatabaseTypeConnString> ConnectionStrings
        {
            get { return _connectionStrings; }
        }

        /// <summary>
        /// Allow the user to specify a new connection string for a different database or database server and provides the ability
        /// to test the connection string (just test the databse connection).
        /// </summary>
        public DatabaseTypeConnString CreateConnString(List<DatabaseTypeConnString> connectionStrings)
        {
            // Overload without an owner form; passes null as the owner to the abstract overload.
            return CreateConnString(connectionStrings, null);
        }

        /// <summary>
        /// Allows the user to specify a new connection string for a different database or database server and provides the ability
        /// to test the connection string (just test the databse connection).
        /// </summary>
        /// <param name="owner">The parent form of the dialogue boxes</param>
        public abstract DatabaseTypeConnString CreateConnString(List<DatabaseTypeConnString> connectionStrings, Form owner);

        public DatabaseTypeConnString ModifyConnString(List<DatabaseTypeConnString> connectionStrings, DatabaseTypeConnString connString)
        {
            // Overload without an owner form; passes null as the owner to the abstract overload.
            return ModifyConnString(connectionStrings, connString, null);
        }

        /// <summary>
        /// Allows users to edit a connection string from the current list.
        /// </summary>
        public abstract DatabaseTypeConnString ModifyConnString(List<DatabaseTypeConnString> connectionStrings, DatabaseTypeConnString connString, Form owner);

        /// <summary>
        /// Tests the connection string.
        /// </summary>
        /// <param name="connString">A connecion string</param>
        /// <returns>The test response</returns>
        public abstract bool TestConnectionString(DatabaseTypeConnString connString);

        /// <summary>
        /// Tests the string once. If the test fails because of an invalid version and this mode may
        /// install or update, it runs the interactive version upgrade and tests again. The second
        /// result is returned, so a successful upgrade turns a failure into success.
        /// </summary>
        public bool TestWithUpgrade(DatabaseTypeConnString connString)
        {
            var success = TestConnectionString(connString);
            if (!success)
            {
                // The failure message is shown for every failed test, before any upgrade is
                // attempted.
                _userInterface.Show(connString.ErrorMessage, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                if (connString.Status == DatabaseTypeConnStringStatus.InvalidVersion && CanInstallOrUpdateDatabse)
                {
                    EnsureDatabaseVersionIsCurrent(connString.ConnectionString);
                    success = TestConnectionString(connString);
                }
            }
            return success;
        }
        #endregion

        #region Methods and Functions

        /// <summary>
        /// Stores a new database connection for accessing data.
        /// </summary>
        /// <param name="connString">The DatabaseTypeConnString to add to the list</param>
        /// <exception cref="DatabaseTypeConnStringAlreadyExistsException">Thrown if ConnectionStringsContains returns true</exception>
        public void AddConnString(DatabaseTypeConnString connString)
        {
            // Contains uses the connection string type's Equals, so an equal but distinct object
            // also counts as already present.
            if (_connectionStrings.Contains(connString))
            {
                throw new DatabaseTypeConnStringAlreadyExistsException(connString, string.Format("The DatabaseTypeConnString with connection string: {0} already exists.", connString.GetSafeConnectionString()));
            }
            else
            {
                //If it is a bad conection string then it will be marked as an error
                //Connection strings for which testing fails continue to be added
                TestConnectionString(connString);

                //if connString is a default connection string then it will be added to the top of the list
                if (connString.DefaultConnectionString)
                {
                    // Default connection strings are appended to the end of the list.
                    _connectionStrings.Add(connString);
                }
                //if connString is not a default connection string then it will be added below the default connection strings but above any non-default connection strings
                else
                {
                    // Counts back from the end past the run of trailing default entries, to find
                    // the insertion index. Examples: [D, D] gives index 0; [N, D] gives 1; [D, D,
                    // N] gives 3, so the new entry is appended.
                    int countDefaults = 0;
                    if (_connectionStrings.Count > 0)
                    {
                        countDefaults = _connectionStrings.Count;
                        for (; countDefaults > 0; countDefaults--)
                        {
                            //This only works if the default connection strings are grouped together at the top of the collection
                            if (!_connectionStrings[countDefaults - 1].DefaultConnectionString)
                            {
                                break;
                            }
                        }
                    }
                    // The new non-default entry goes just before the trailing run of default
                    // entries. An empty list gives index 0.
                    _connectionStrings.Insert(countDefaults, connString);
                }
            }
        }

        /// <summary>
        /// Removes a database type connection string from this.
        /// </summary>
        /// <param name="connString">The connection string to remove</param>
        /// <exception cref="DatabaseTypeConnStringNotFoundException">Thrown if the connection does not already exist in connectionStrings</exception>
        public void RemoveConnString(DatabaseTypeConnString connString)
        {
            // When the argument is not in the list, the method throws and nothing changes.
            if (_connectionStrings.Contains(connString))
            {
                _connectionStrings.Remove(connString);
                // The cast to object makes this a reference comparison, so only the very instance
                // that is active triggers re-selection. Here it falls to the first remaining
                // entry, or to none when the list is now empty.
                if ((connString as Object) == _ActiveConnString)
                {
                    if (_connectionStrings.Count > 0)
                    {
                        // Activation tests the new first entry and throws
                        // DatabaseTypeConnStringInvalidException if that test fails, after the
                        // removal has already happened.
                        SetActiveConnString(_connectionStrings[0]);
                    }
                    else
                    {
                        SetActiveConnString(null);
                    }
                }
            }
            else
            {
                throw new DatabaseTypeConnStringNotFoundException(connString, string.Format("The DatabaseTypeConnString with connection string: {0} could not be found.", connString.GetSafeConnectionString()));
            }
        }

        /// <summary>
        /// Makes connString the active entry. A null argument only clears the active entry.
        /// Otherwise the entry must be in the list and must pass TestWithUpgrade, or this throws.
        /// On success the previous active entry is reset and retested, the new one is marked Active
        /// with a zero failover delay, and the change is logged and announced.
        /// </summary>
        public void SetActiveConnString(DatabaseTypeConnString connString)
        {
            // The lock statement is re-entrant for the thread holding it, so calls from
            // UpdateConnectionStrings and from ReadData's failover check can nest here.
            lock (DataAccessManager.TheBigLock)
            {
                if (connString != null)
                {
                    if (_connectionStrings.Contains(connString))
                    {
                        // The instance stored in the list. It is the one that becomes active, even
                        // when the argument is a different object that only Equals it.
                        var testConnString = _connectionStrings[_connectionStrings.IndexOf(connString)];
                        var success = TestWithUpgrade(connString);
                        if (success)
                        {
                            // The old active entry is set back to NotValidated and retested, so
                            // its status reflects its own state rather than staying Active.
                            if (_ActiveConnString.IsNotNull())
                            {
                                _ActiveConnString.Status = DatabaseTypeConnStringStatus.NotValidated;
                                TestConnectionString(_ActiveConnString);
                            }

                            _ActiveConnString = testConnString;
                            _ActiveConnString.Status = DatabaseTypeConnStringStatus.Active;

                            GLog.SetSessionInfo(ID, "Active connection string for '{0}' = '{1}'", ID, ActiveConnString.GetSafeConnectionString());
                            LogActiveConnectionDatabaseInfo();
                            // Clearing the delay restarts the back-off in FindBestConnString at
                            // MinFailoverDelay the next time this string fails.
                            connString.FailoverDelay = TimeSpan.Zero;
                            connString.ActivatedDateTime = System.DateTime.Now;
                            GLog.Info("Active connection set to {0}", connString.GetSafeConnectionString());
                            // Handlers run while TheBigLock is still held.
                            OnActiveConnStringChanged(connString);
                        }
                        else
                        {
                            throw new DatabaseTypeConnStringInvalidException(connString, String.Format("The DatabaseTypeConnString with connection string: {0} is invalid when tested with a {1} DatabaseType.\nError: {2}", connString.GetSafeConnectionString(), GetType().ToString(), connString.ErrorMessage));
                        }
                    }
                    else
                    {
                        throw new DatabaseTypeConnStringNotFoundException(connString, string.Format("The DatabaseTypeConnString with connection string: {0} could not be found.", connString.GetSafeConnectionString()));
                    }
                }
                else
                {
                    _ActiveConnString = null;
                }
            }
        }

        /// <summary>
        /// Logs one value from DatabaseInformationSql on a fresh active connection. Any failure,
        /// including a null scalar result, is caught and logged, so activation never fails because
        /// of this step.
        /// </summary>
        private void LogActiveConnectionDatabaseInfo()
        {
            try
            {
                if (!String.IsNullOrEmpty(DatabaseInformationSql))
                {
                    using (var connection = GetActiveConnection())
                    {
                        connection.Open();
                        IDbCommand command = connection.CreateCommand();
                        command.CommandText = DatabaseInformationSql;

                        string databaseInformation = command.ExecuteScalar().ToString();
                        GLog.Info("Active Database information: {0}", databaseInformation);
                    }
                }
            }
            catch (Exception ex)
            {
                GLog.Error(ex, "Failed to check database information");
            }
        }

        /// <summary>
        /// This function is designed to work in configuration settings when a user needs to enter a specific DatabaseTypeConnString.
        /// </summary>
        /// <exception cref="DatabaseTypeConnStringNotFoundException">If connString ID is not found</exception>
        public DatabaseTypeConnString GetConnStringByID(string connectionStringID)
        {
            // Linear search by ID. The first match wins when several entries share an ID.
            foreach (DatabaseTypeConnString connString in _connectionStrings)
            {
                if (connString.ID == connectionStringID)
                {
                    return connString;
                }
            }
            throw new DatabaseTypeConnStringNotFoundException(connectionStringID, String.Format("The connection string with ID [{0}] could not be found.", connectionStringID));
        }

        /// <summary>
        /// This function determines which DatabaseTypeConnString to use as the 
        /// next ConnectionString after the currently active one, and returns it.
        /// Returns null if there is no active connection string.
        /// </summary>
        public DatabaseTypeConnString GetNextConnString()
        {
            // Picks the entry after the active one, wrapping around, and prefers the first one
            // still NotValidated. If none qualifies, it returns the last entry it examined, or the
            // active one when it is the only entry. Returns null when nothing is active.
            if (_ActiveConnString != null)
            {
                DatabaseTypeConnString returnConnection = _ActiveConnString;
                int currentIndex = _connectionStrings.IndexOf(_ActiveConnString);
                int maxIndex = _connectionStrings.Count;
                var currentOffsetIndex = currentIndex;
                // When the active entry is no longer in the list (index -1), the walk stops at the
                // last index, so it covers indices 0 to Count-1 once.
                var stopIndex = currentIndex < 0 ? maxIndex - 1 : currentIndex;
                do
                {
                    // Example: three entries, active at index 1. The walk checks index 2, then 0,
                    // then reaches 1 and stops. Index 0 is returned if neither was NotValidated.
                    currentOffsetIndex = (currentOffsetIndex + 1) % maxIndex;
                    if (currentOffsetIndex != currentIndex)
                    {
                        returnConnection = _connectionStrings[currentOffsetIndex];
                        if (returnConnection.Status == DatabaseTypeConnStringStatus.NotValidated)
                        {
                            return returnConnection;
                        }
                    }
                } while (currentOffsetIndex != stopIndex);
                return returnConnection;
            }
            return null;
        }

        /// <summary>
        /// Makes a copy of all connection strings
        /// </summary>
        /// <returns>A copy of all connection strings</returns>
        public List<DatabaseTypeConnString> CopyConnectionStrings()
        {
            // Each entry is copied with Copy() and only the copy's ErrorMessage is cleared; the
            // stored entries keep their messages.
            List<DatabaseTypeConnString> connStringsCopy = new List<DatabaseTypeConnString>();
            foreach (DatabaseTypeConnString connString in _connectionStrings)
            {
                DatabaseTypeConnString temp = connString.Copy();
                temp.ErrorMessage = string.Empty;
                connStringsCopy.Add(temp);
            }

            return connStringsCopy;
        }

        /// <summary>
        /// Sets a new list of connecion strings under the control of this
        /// </summary>
        /// <param name="connStringsList">The list of new connection strings</param>
        public void UpdateConnectionStrings(List<DatabaseTypeConnString> connStringsList)
        {
            // A null list does nothing. An empty list only clears the active entry and keeps the
            // current list. A non-empty list replaces the current one by reference, so later
            // changes to the caller's list affect this instance.
            lock (DataAccessManager.TheBigLock)
            {
                if (connStringsList != null)
                {
                    if (connStringsList.Count > 0)
                    {
                        _connectionStrings = connStringsList;
                        foreach (DatabaseTypeConnString connString in _connectionStrings)
                        {
                            // Each entry marked Active is activated in turn, so with several the
                            // last successful one stays active. A failing test throws and stops
                            // the loop. If no entry is marked Active, the active entry is left as
                            // it was.
                            if (connString.Status == DatabaseTypeConnStringStatus.Active)
                            {
                                SetActiveConnString(connString);
                            }
                        }
                    }
                    else
                    {
                        SetActiveConnString(null);
                    }
                }
            }
        }

        /// <summary>
        /// Switches the active entry to the one FindBestConnString picks. This needs an up-to-date
        /// query and at least two connection strings. The check time is reset either way, so the
        /// next check waits a full UpToDateCheckSeconds.
        /// </summary>
        private void FailoverConnStrings()
        {
            if (UpToDateCheckSQL != string.Empty && _connectionStrings.Count > 1)
            {
                DatabaseTypeConnString connString = FindBestConnString();
                if (connString.IsNotNull())
                {
                    // Called even when the best entry is already active. That entry is then
                    // retested and the change event is raised again.
                    SetActiveConnString(connString);
                }
            }
            _lastUpToDateCheck = DateTime.Now;
        }

        /// <summary>
        /// Opens each eligible connection string on one reusable provider connection and runs
        /// UpToDateCheckSQL. Only DateTime results count; the newest wins. Strings still inside
        /// their failover delay are skipped. Failures grow their delay. Returns null when no string
        /// yields a DateTime.
        /// </summary>
        private DatabaseTypeConnString FindBestConnString()
        {
            DatabaseTypeConnString bestConnString = null;
            DateTime maxTime = DateTime.MinValue;
            // GetConnectionType must name a type with a public parameterless constructor, because
            // it is invoked here with no arguments.
            IDbConnection tConnection = (IDbConnection)(GetConnectionType()).GetConstructor(new Type[] { }).Invoke(null);
            //Favour the default ones as they are the start of the list, match time the favour first ones.
            for (int i = _connectionStrings.Count - 1; i >= 0; i--)
            {
                // Walking from the last entry to the first, together with the >= comparison below,
                // makes an earlier entry replace a later one on equal timestamps.
                DatabaseTypeConnString testConnString = _connectionStrings[i];
                tConnection.ConnectionString = testConnString.ConnectionString;
                try
                {
                    if (testConnString.NextFailoverDateTime <= DateTime.Now)
                    {
                        tConnection.Open();
                        using (var command = tConnection.CreateCommand())
                        {
                            command.CommandText = UpToDateCheckSQL;
                            var result = command.ExecuteScalar();
                            if (result is DateTime)
                            {
                                var fetchTime = (DateTime)result;
                                if (fetchTime >= maxTime)
                                {
                                    maxTime = fetchTime;
                                    bestConnString = testConnString;
                                }
                            }
                        }
                    }
                    else
                    {
                        GLog.Info("[{0}] connection skipped due to failover delay. Next retry {1}", testConnString.GetSafeConnectionString(), testConnString.NextFailoverDateTime);
                    }
                }
                catch (Exception ex)
                {
                    // Back-off on failure: the first failure sets MinFailoverDelay, and each later
                    // one multiplies the delay, capped at MaxFailoverDelay. With the defaults the
                    // delay goes 10, 20, 40, …, 1280 minutes, then 2560 is capped to 1440.
                    if (testConnString.FailoverDelay == TimeSpan.Zero)
                    {
                        testConnString.FailoverDelay = MinFailoverDelay;
                    }
                    else
                    {
                        testConnString.FailoverDelay = TimeSpan.FromMinutes(testConnString.FailoverDelay.TotalMinutes * FailoverDelayMultiplier);
                        if (testConnString.FailoverDelay > MaxFailoverDelay)
                        {
                            testConnString.FailoverDelay = MaxFailoverDelay;
                        }
                    }
                    testConnString.LastFailureDateTime = DateTime.Now;
                    GLog.Warning(ex, "Error while attempting to open connection string: [{0}].", testConnString.GetSafeConnectionString());
                    GLog.Info(ex, "Setting failover delay to {0} minutes.", testConnString.FailoverDelay.TotalMinutes);
                }
                finally
                {
                    // Closed after every attempt, so the same connection object can take the next
                    // ConnectionString. A close error is logged and does not stop the loop.
                    try
                    {
                        tConnection.Close();
                    }
                    catch (Exception ex)
                    {
                        GLog.Warning(ex, "Error while attempting to close connection string: [{0}].", testConnString.GetSafeConnectionString());
                    }
                }
            }
            return bestConnString;

        }


        /// <summary>
        /// This function is responsible for opening a database connection and performing a data query returning data.
        /// </summary>
        /// <param name="dataSourceID">The file Id</param>
        /// <param name="dataAdapterID">Indicate which data adapter to use to populate the data.</param>
        /// <param name="dataTable">The returned data table</param>
        /// <param name="parameters">Parameters to be passed with the data adapter's select SQL command.</param>
        /// <exception cref="DataAdapterNotFoundException">Thrown if the dataAdapterID doesn't refer to a data adapter, configured with this class.</exception>
        public virtual void ReadData(string dataSourceID, string dataAdapterID, DataTable dataTable, IDictionary parameters, bool acceptChangesDuringFill, CancellationToken cancellationToken)
        {
            // Holds TheBigLock for the whole read, while BeginDataOperation also holds the
            // adapter's monitor until the operation is disposed. Complete is not called, so any
            // transaction opened for the read is disposed without a commit.
            lock (DataAccessManager.TheBigLock)
            {
                // The adapter's AcceptChangesDuringFill is set here and carried on the operation,
                // so the ReadData overload called below applies it before filling.
                using (var process = BeginDataOperation(dataAdapterID, false, cancellationToken))
                {
                    var dataAdapter = process.DataAdapter;
                    if (dataAdapter is DataAdapter)
                    {
                        ((DataAdapter)dataAdapter).AcceptChangesDuringFill = acceptChangesDuringFill;
                    }
                    process.AcceptChangesDuringFill = acceptChangesDuringFill;
                    // The operation was created with forUpdate false, so only the Select command
                    // was required to exist.
                    ReadData(dataSourceID, dataTable, parameters, process);
                }
            }
        }

        /// <summary>
        /// Fills dataTable through an operation that already owns a connection and a locked
        /// adapter. It first rebinds the adapter's commands to that operation, checks cancellation,
        /// validates the adapter and parameter count, may run a failover check, sets the select
        /// parameters, and then fills.
        /// </summary>
        public virtual void ReadData(string dataSourceID, DataTable dataTable, IDictionary parameters, DataOperation existingOperation)
        {
            var dataAdapterID = existingOperation.DataAdapterID;
            // Rebinding matters because the same adapter object is shared; another operation may
            // have pointed its commands at a different connection.
            existingOperation.PrepareDataAdapter();
            existingOperation.CancellationToken.ThrowIfCancellationRequested();
            using (var logTimer = new LogDataTimer(TimeSpan.FromSeconds(5), "Reading DataAdapter [{0}]. Params: [{1}]. Connection: [{2}].", dataAdapterID, string.Join(", ", parameters), ActiveConnString.GetSafeConnectionString()))
            {
                IDbDataAdapter dataAdapter = existingOperation.DataAdapter;
                if (dataAdapter is DataAdapter)
                {
                    ((DataAdapter)dataAdapter).AcceptChangesDuringFill = existingOperation.AcceptChangesDuringFill;
                }

                if (dataAdapter == null)
                {
                    throw new DataAdapterNotFoundException(string.Format("DataAdapter with ID [{0}] cannot be found.", dataAdapterID), dataAdapterID);
                }

                if (dataAdapter.SelectCommand == null)
                {
                    throw new Exception(string.Format("The DataAdapter with ID [{0}] has no Select Command.", dataAdapterID));
                }
                // Only too few parameters is rejected; extra entries are allowed, and a null
                // dictionary skips the check.
                if (parameters != null && parameters.Count < dataAdapter.SelectCommand.Parameters.Count)
                {
                    throw new ArgumentException("parameters", string.Format("Incorrect number of parameters. Expected [{0}]. Got [{1}].", dataAdapter.SelectCommand.Parameters.Count, parameters.Count));
                }

                //We have to figure out whether we've passed the failover delay
                if (UpToDateCheckSeconds > 0)
                {
                    // Example: with UpToDateCheckSeconds = 60 and the last check 75 seconds ago,
                    // 75 > 60, so the failover check runs. A value of 0 disables the check
                    // entirely.
                    if (DateTime.Now.Subtract(_lastUpToDateCheck).TotalSeconds > UpToDateCheckSeconds)
                    {
                        FailoverConnStrings();
                    }
                }

                SetSelectParameters(dataAdapter, parameters);
                try
                {
                    existingOperation.CancellationToken.ThrowIfCancellationRequested();
                    ((DbDataAdapter)dataAdapter).Fill(dataTable);
                }
                catch (Exception ex)
                {
                    // Any non-cancellation exception raised after cancellation was requested is
                    // rethrown as OperationCanceledException carrying the token. Other errors
                    // propagate unchanged.
                    if (existingOperation.CancellationToken.IsCancellationRequested
                        && !(ex is OperationCanceledException))
                    {
                        //we expect on cancellation for the fill to throw an error.
                        //rethrow as cancellation exception
                        throw new OperationCanceledException("Operation Was Canceled", ex, existingOperation.CancellationToken);
                    }
                    else
                    {
                        throw;
                    }
                }

                // Appends the row count to the timer's log text; this is skipped when the fill
                // throws.
                logTimer.SetPostMessage("Returned Rows: {0}", dataTable.Rows.Count);
            }
        }

        //AutoIncrementSeed and AutoIncrement step must be preset in the DataTable.
        //To update a table to a database and retrive autoinccrement values into the datatable:
        public virtual void UpdateData(DataTable dataTable, DataOperation existingOperation)
        {
            // Uses an operation the caller owns. This method neither commits nor disposes it, so
            // the caller must call Complete to commit and must dispose it.
            using (new LogDataTimer(TimeSpan.FromSeconds(5),
                "Updating DataAdapter [{0}]. Connection: [{1}].", existingOperation.DataAdapterID, ActiveConnString.GetSafeConnectionString()))
            {
                existingOperation.PrepareDataAdapter();
                UpdateDataTable(dataTable, existingOperation.DataAdapter, existingOperation.CancellationToken);
            }
        }

        /// <summary>
        /// Looks up the adapter and checks its commands. Every adapter needs a Select command, and
        /// forUpdate also requires Insert and Update commands; a Delete command is not required
        /// here.
        /// </summary>
        protected DbDataAdapter GetDataAdapter(string dataAdapterID, bool forUpdate)
        {
            DbDataAdapter dataAdapter = (DbDataAdapter)_DataAdapters[dataAdapterID];
            if (dataAdapter == null)
            {
                throw new DataAdapterNotFoundException(string.Format("DataAdapter with ID [{0}] cannot be found.", dataAdapterID), dataAdapterID);
            }
            else if (dataAdapter.SelectCommand == null)
            {
                throw new Exception(string.Format("The DataAdapter with ID [{0}] has no Select Command.", dataAdapterID));
            }
            else if (forUpdate)
            {
                if (dataAdapter.InsertCommand == null)
                {
                    throw new Exception(string.Format("The DataAdapter with ID [{0}] has no Insert Command.", dataAdapterID));
                }
                else if (dataAdapter.UpdateCommand == null)
                {
                    throw new Exception(string.Format("The DataAdapter with ID [{0}] has no Update Command.", dataAdapterID));
                }
            }
            return dataAdapter;
        }

        /// <summary>
        /// This function is responsible for opening a database connection and performing a data update.
        /// </summary>
        /// <param name="dataAdapterID">Indicate which data adapter to use to populate the data.</param>
        /// <exception cref="DataAdapterNotFoundException">Thrown if the dataAdapterID doesn't refer to a data adapter, configured with this class.</exception>
        /// <exception cref="Exception">Thrown if the dataAdapter in question doesn't have one of the following, Select, Insert or Update Commands prepared.</exception>
        public virtual void UpdateData(DataTable dataTable, string dataAdapterID, UpdateProgressCallbackEventHandler progressEventHandler, CancellationToken cancellationToken)
        {

            // Holds TheBigLock for the whole update. Rows are counted into ProgressInfo while
            // CoreUpdate runs.
            lock (DataAccessManager.TheBigLock)
            {
                cancellationToken.ThrowIfCancellationRequested();
                using (var logtimer = new LogDataTimer(TimeSpan.FromSeconds(5), "Updating DataAdapter [{0}]. Connection: [{1}].", dataAdapterID, ActiveConnString.GetSafeConnectionString()))
                {
                    if (_ActiveConnString == null)
                    {
                        throw new Exception(string.Format("The DataAdapter with ID [{0}] does not have a valid connection.", dataAdapterID));
                    }
                    try
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        // Sized to the table's current row count, so deleted and unchanged rows
                        // are included in the total.
                        _ProgressInfo = new ProgressInformation(progressEventHandler, dataTable.Rows.Count);
                        CoreUpdate(dataTable, dataAdapterID, cancellationToken);
                    }
                    finally
                    {
                        // Cleared even on failure, so DataAdapter_RowUpdated stops reporting once
                        // the update ends.
                        _ProgressInfo = null;
                    }
                }
            }
        }

        /// <summary>
        /// For each parameter bound to the column by SourceColumn, sets its DbType from GetDBType,
        /// which receives the column's CLR type name, for example "Int32" or "String".
        /// </summary>
        private void FindAndSychronizeParameterTypeWithColumnType(DataColumn column, IDataParameterCollection parameters)
        {
            foreach (IDbDataParameter param in parameters)
            {
                if (param.SourceColumn == column.ColumnName)
                {
                    DbType dbtype = GetDBType(column.DataType.Name);
                    if (param.DbType != dbtype)
                    {
                        param.DbType = dbtype;
                    }
                }
            }
        }

        /// <summary>
        /// Validates the adapter, requires an active connection string, creates a new connection
        /// and registers the adapter for cancellation. The returned DataOperation has already
        /// locked the adapter and opened the connection, so the caller must dispose it on the same
        /// thread.
        /// </summary>
        public DataOperation BeginDataOperation(string dataAdapterID, bool forUpdate, CancellationToken cancellationToken)
        {
            var dataAdapter = GetDataAdapter(dataAdapterID, forUpdate);
            if (_ActiveConnString == null)
            {
                throw new Exception(string.Format("The DataAdapter with ID [{0}] does not have a valid connection.", dataAdapterID));
            }
            var connection = GetActiveConnection() as DbConnection;
            var cancellationRegistration = RegisterForCancellation(dataAdapter, cancellationToken);
            // The DataOperation constructor can throw, for example when Open fails. In that case
            // it releases the adapter lock before rethrowing.
            var process = new DataOperation(dataAdapterID, dataAdapter, connection, cancellationRegistration, cancellationToken);
            return process;
        }

        /// <summary>
        /// Runs the update in one operation. Complete commits the transaction only after
        /// UpdateDataTable returns normally. On an exception, the using block disposes the
        /// operation without committing.
        /// </summary>
        protected virtual void CoreUpdate(DataTable dataTable, string dataAdapterID, CancellationToken cancellationToken)
        {
            using (var process = BeginDataOperation(dataAdapterID, true, cancellationToken))
            {

                UpdateDataTable(dataTable, process.DataAdapter, cancellationToken);
                process.Complete();
            }
        }

        /// <summary>
        /// Older path that builds its own connection and transaction. It requires Insert, Update
        /// and Delete commands to be non-null, because it assigns to each without a check.
        /// </summary>
        [Obsolete]
        protected virtual void CoreUpdate(DataTable dataTable, IDbDataAdapter dataAdapter, CancellationToken cancellationToken)
        {
            IDbTransaction transaction = null;
            using (IDbConnection connection = GetActiveConnection())
            {
                connection.Open();

                //This makes sure that the select command has access to its connection
                if (dataAdapter.SelectCommand != null)
                {
                    dataAdapter.SelectCommand.Connection = connection;
                }

                //This makes sure that commands that update data have the same connection object
                dataAdapter.InsertCommand.Connection = connection;
                // All four commands must share one connection object, so that the transaction
                // started below covers every statement the adapter runs.
                dataAdapter.DeleteCommand.Connection = connection;
                dataAdapter.UpdateCommand.Connection = connection;

                try
                {
                    using (RegisterForCancellation(dataAdapter, cancellationToken))
                    {
                        try
                        {
                            // If the provider cannot start a transaction, the update still runs
                            // with autocommit; commit and rollback are then skipped.
                            transaction = connection.BeginTransaction();
                        }
                        catch (Exception e)
                        {
                            GLog.Warning(e, "Unable to begin transaction.  Update will continue without a transaction");
                            transaction = null;
                        }

                        //This ensures the select command has access to its Transaction
                        if (dataAdapter.SelectCommand != null)
                        {
                            dataAdapter.SelectCommand.Transaction = transaction;
                        }

                        //This makes sure that commands that update data have the same transaction object
                        dataAdapter.InsertCommand.Transaction = transaction;
                        dataAdapter.UpdateCommand.Transaction = transaction;
                        dataAdapter.DeleteCommand.Transaction = transaction;

                        try
                        {
                            UpdateDataTable(dataTable, (DbDataAdapter)dataAdapter, cancellationToken);
                            if (transaction != null)
                            {
                                transaction.Commit();
                            }
                        }
                        catch (Exception)
                        {
                            // Rolls back before rethrowing, so a failed update leaves no partial
                            // changes when a transaction exists.
                            if (transaction != null)
                            {
                                transaction.Rollback();
                            }
                            throw;
                        }
                    }
                }
                finally
                {
                    // Disposed in finally on every path, after Commit or Rollback has already run.
                    if (transaction != null)
                    {
                        transaction.Dispose();
                        transaction = null;
                    }
                }
            }
        }

        /// <summary>
        /// Matches the message ADO.NET gives when a unique constraint in the DataTable is broken.
        /// </summary>
        private Regex primaryKeyViolationRegex = new Regex(@"Column .+ is constrained to be unique\.  Value .+ is already present\.", RegexOptions.Compiled);
        protected virtual bool IsPrimaryKeyViolation(string rowError)
        {
            // Because && binds tighter than ||, this is true for the first pattern, for a message
            // containing both primary key phrases, or for the third literal message on its own.
            if (primaryKeyViolationRegex.Match(rowError).Success
                || (rowError.IndexOf("Violation of PRIMARY KEY constraint") != -1
                    && rowError.IndexOf("Cannot insert duplicate key in object") != -1
                    || rowError.IndexOf("The changes you requested to the table were not successful because they would create duplicate values in the index, primary key, or relationship.  Change the data in the field or fields that contain duplicate data, remove the index, or redefine the index to permit duplicate entries and try again.") != -1))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Matches the message that DbDataAdapter.Update records when an update affects no rows.
        /// </summary>
        private Regex concurrencyViolationRegex = new Regex(@"Concurrency violation: the UpdateCommand affected 0 of the expected 1 records\.", RegexOptions.Compiled);
        protected virtual bool IsConcurrencyViolation(string rowError)
        {
            if (concurrencyViolationRegex.Match(rowError).Success)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sends dataTable's changes in batches, collecting row errors instead of throwing. Rows
        /// that failed with a primary key violation are accepted and marked for another attempt,
        /// and all rows in error are sent a second time. Concurrency violations left after that are
        /// logged and ignored. Any other errors are grouped by message and thrown as one
        /// DataException. Batching settings are restored afterwards.
        /// </summary>
        protected void UpdateDataTable(DataTable dataTable, DbDataAdapter dataAdapter, CancellationToken cancellationToken)
        {
            DataRow[] errorRows = null;
            StringBuilder errorSummary = null;
            // With ContinueUpdateOnError, a failing row gets a RowError and the update carries on,
            // which the error handling below relies on.
            dataAdapter.ContinueUpdateOnError = true;
            cancellationToken.ThrowIfCancellationRequested();
            // The Oracle managed adapter gets a batch size of 1; every other adapter gets 2500.
            var originalUpdateRowSources = EnableBatching((dataAdapter is Oracle.ManagedDataAccess.Client.OracleDataAdapter ? 1 : 2500), dataAdapter);

            try
            {
                GLog.Verbose("Beginning Update on [{0}] (Rows [{1}]) using [{2}].", dataTable.TableName, dataTable.Rows.Count, GetUsefulStringRepresentationOfDbDataAdapter(dataAdapter));

                // The first pass over every changed row in the table.
                dataAdapter.Update(dataTable);

                cancellationToken.ThrowIfCancellationRequested();

                if (dataTable.HasErrors)
                {
                    errorRows = dataTable.GetErrors();

                    GLog.Verbose("[{0}] errors occurred during Update. Checking for Primary Key Violations.", errorRows.Length);

                    //Sort out any primary key violations as they are probably due to an identity key issue, which will fix itself now that
                    //we have the real Identity values.
                    int pkViolationsFound = 0;
                    foreach (DataRow row in errorRows)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        // Rows whose error is not a primary key violation keep their state and
                        // error, and are also part of the second Update below.
                        if (IsPrimaryKeyViolation(row.RowError))
                        {
                            pkViolationsFound++;
                            // AcceptChanges sets the row to Unchanged, so the following edit cycle
                            // starts from the current values.
                            row.AcceptChanges();
                            //This will set row.RowState == RowState.Modified and will ensure that the row is update at the second attempt.
                            row.BeginEdit();
                            row.EndEdit();
                        }
                        else
                        {
                            GLog.Info("Update Row Error {0}. ItemArray: [{1}].", row.RowError, string.Join(",", row.ItemArray));
                        }
                    }
                    cancellationToken.ThrowIfCancellationRequested();

                    // The second Update covers all rows from the first error list, including those
                    // that were not primary key violations.
                    GLog.Verbose("[{0}] Primary Key Violations found, RowState set to Modified. Doing second Update.", pkViolationsFound);

                    //Try the update again with the rows that had pkViolations.
                    dataAdapter.Update(errorRows);
                    cancellationToken.ThrowIfCancellationRequested();

                    if (dataTable.HasErrors)
                    {
                        // The error list is read again after the second pass. Only rows that still
                        // carry an error are counted.
                        errorRows = dataTable.GetErrors();
                        errorSummary = new StringBuilder();
                        Dictionary<string, int> errorGroupings = new Dictionary<string, int>();
                        int concurrencyViolationsFound = 0;
                        int numDataRowsError = 0;
                        foreach (DataRow row in errorRows)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            // Concurrency violations are only counted and never reach the thrown
                            // summary.
                            if (IsConcurrencyViolation(row.RowError))
                            {
                                concurrencyViolationsFound++;
                            }
                            else
                            {
                                numDataRowsError++;
                                // Groups identical messages. Example: two rows with error X and
                                // one with error Y give numDataRowsError 3, and lines "2/3: [X], "
                                // and "1/3: [Y], ".
                                if (!errorGroupings.ContainsKey(row.RowError))
                                {
                                    errorGroupings.Add(row.RowError, 0);
                                }
                                errorGroupings[row.RowError]++;
                            }
                        }
                        foreach (KeyValuePair<string, int> g in errorGroupings)
                        {
                            errorSummary.AppendLine(string.Format("{0}/{1}: [{2}], ", g.Value, numDataRowsError, g.Key));
                        }
                        // Removes the final two characters of the summary, which are the ones
                        // AppendLine wrote after the last entry.
                        if (errorSummary.Length > 2) { errorSummary.Remove(errorSummary.Length - 2, 2); }
                        if (concurrencyViolationsFound > 0)
                        {
                            GLog.Verbose("{0} Concurrency violations occurred and were ignored while updating {1}", concurrencyViolationsFound, dataTable.TableName);
                        }
                        // When every remaining error was a concurrency violation, the summary is
                        // empty and the method returns normally.
                        if (errorSummary.Length > 0)
                        {

                            throw new DataException(string.Format("{0} Data Errors ({1})", numDataRowsError, errorSummary.ToString()));
                        }
                    }
                }
            }
            finally
            {
                // Runs even on cancellation or a thrown DataException, so the shared adapter never
                // keeps the batching settings.
                DisableBatching(dataAdapter, originalUpdateRowSources);
            }
        }

        /// <summary>
        /// Applies batching to the adapter. For each command present it records the original
        /// UpdatedRowSource and CommandTimeout, keyed by the command object, then sets
        /// UpdatedRowSource to None and the timeout to 60 seconds. Dictionary.Add throws if one
        /// command object fills two roles.
        /// </summary>
        private Dictionary<DbCommand, Tuple<UpdateRowSource, int>> EnableBatching(int batchSize, DbDataAdapter adapter)
        {
            GLog.Verbose("Enabling Batching of size [{0}] on [{1}].", batchSize, GetUsefulStringRepresentationOfDbDataAdapter(adapter));
            Dictionary<DbCommand, Tuple<UpdateRowSource, int>> originalUpdateRowSources = new Dictionary<DbCommand, Tuple<UpdateRowSource, int>>();

            // UpdatedRowSource None is set on every command below; providers reject batching when
            // commands return rows or output parameters into the DataRow.
            adapter.UpdateBatchSize = batchSize;
            int timeoutSec = 60;

            if (adapter.SelectCommand != null)
            {
                originalUpdateRowSources.Add(adapter.SelectCommand, new Tuple<UpdateRowSource, int>(adapter.SelectCommand.UpdatedRowSource, adapter.SelectCommand.CommandTimeout));
                adapter.SelectCommand.UpdatedRowSource = UpdateRowSource.None;
                adapter.SelectCommand.CommandTimeout = timeoutSec;
            }

            if (adapter.InsertCommand != null)
            {
                originalUpdateRowSources.Add(adapter.InsertCommand, new Tuple<UpdateRowSource, int>(adapter.InsertCommand.UpdatedRowSource, adapter.InsertCommand.CommandTimeout));
                adapter.InsertCommand.UpdatedRowSource = UpdateRowSource.None;
                adapter.InsertCommand.CommandTimeout = timeoutSec;
            }

            if (adapter.UpdateCommand != null)
            {
                originalUpdateRowSources.Add(adapter.UpdateCommand, new Tuple<UpdateRowSource, int>(adapter.UpdateCommand.UpdatedRowSource, adapter.UpdateCommand.CommandTimeout));
                adapter.UpdateCommand.UpdatedRowSource = UpdateRowSource.None;
                adapter.UpdateCommand.CommandTimeout = timeoutSec;
            }

            if (adapter.DeleteCommand != null)
            {
                originalUpdateRowSources.Add(adapter.DeleteCommand, new Tuple<UpdateRowSource, int>(adapter.DeleteCommand.UpdatedRowSource, adapter.DeleteCommand.CommandTimeout));
                adapter.DeleteCommand.UpdatedRowSource = UpdateRowSource.None;
                adapter.DeleteCommand.CommandTimeout = timeoutSec;
            }

            // Returned so that DisableBatching can restore exactly the commands that were changed.
            return originalUpdateRowSources;
        }

        /// <summary>
        /// Undoes EnableBatching. UpdateBatchSize is set to 1 rather than to its earlier value.
        /// Each command that is still on the adapter and was recorded gets its original
        /// UpdatedRowSource and timeout back.
        /// </summary>
        private void DisableBatching(DbDataAdapter adapter, Dictionary<DbCommand, Tuple<UpdateRowSource, int>> originalUpdateRowSources)
        {
            GLog.Verbose("Disabling Batching on [{0}].", GetUsefulStringRepresentationOfDbDataAdapter(adapter));
            adapter.UpdateBatchSize = 1;

            if (adapter.SelectCommand != null && originalUpdateRowSources.ContainsKey(adapter.SelectCommand))
            {
                adapter.SelectCommand.UpdatedRowSource = originalUpdateRowSources[adapter.SelectCommand].Item1;
                adapter.SelectCommand.CommandTimeout = originalUpdateRowSources[adapter.SelectCommand].Item2;
            }

            if (adapter.InsertCommand != null && originalUpdateRowSources.ContainsKey(adapter.InsertCommand))
            {
                adapter.InsertCommand.UpdatedRowSource = originalUpdateRowSources[adapter.InsertCommand].Item1;
                adapter.InsertCommand.CommandTimeout = originalUpdateRowSources[adapter.InsertCommand].Item2;
            }

            if (adapter.UpdateCommand != null && originalUpdateRowSources.ContainsKey(adapter.UpdateCommand))
            {
                adapter.UpdateCommand.UpdatedRowSource = originalUpdateRowSources[adapter.UpdateCommand].Item1;
                adapter.UpdateCommand.CommandTimeout = originalUpdateRowSources[adapter.UpdateCommand].Item2;
            }

            if (adapter.DeleteCommand != null && originalUpdateRowSources.ContainsKey(adapter.DeleteCommand))
            {
                adapter.DeleteCommand.UpdatedRowSource = originalUpdateRowSources[adapter.DeleteCommand].Item1;
                adapter.DeleteCommand.CommandTimeout = originalUpdateRowSources[adapter.DeleteCommand].Item2;
            }
        }

        /// <summary>
        /// Builds a one-line description for logging, with the adapter type and each command's text
        /// with line breaks removed; missing commands show as "NULL".
        /// </summary>
        private string GetUsefulStringRepresentationOfDbDataAdapter(DbDataAdapter adapter)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(String.Format("Type: [{0}]. ", adapter.GetType().Name));
            sb.Append(String.Format("SelectCommand: [{0}]. ", adapter.SelectCommand == null ? "NULL" : adapter.SelectCommand.CommandText.Replace(Environment.NewLine, string.Empty).Trim()));
            sb.Append(String.Format("InsertCommand: [{0}]. ", adapter.InsertCommand == null ? "NULL" : adapter.InsertCommand.CommandText.Replace(Environment.NewLine, string.Empty).Trim()));
            sb.Append(String.Format("UpdateCommand: [{0}]. ", adapter.UpdateCommand == null ? "NULL" : adapter.UpdateCommand.CommandText.Replace(Environment.NewLine, string.Empty).Trim()));
            sb.Append(String.Format("DeleteCommand: [{0}].", adapter.DeleteCommand == null ? "NULL" : adapter.DeleteCommand.CommandText.Replace(Environment.NewLine, string.Empty).Trim()));
            return sb.ToString();
        }

        /// <summary>
        /// This function is responsible for opening a database connection and deleting data.
        /// </summary>
        /// <param name="dataAdapterID">Indicate which data adapter to use to populate the data.</param>
        /// <exception cref="DataAdapterNotFoundException">Thrown if the dataAdapterID doesn't refer to a data adapter, configured with this class.</exception>
        /// <exception cref="Exception">Thrown if the dataAdapter in question doesn't have its Delete Command prepared.</exception>
        public void DeleteData(string dataAdapterID, IDictionary parameters)
        {
            // Runs the adapter's Delete command directly, not through Update, on a new connection
            // for the active string and without a transaction. The parameter count must be at
            // least the command's count.
            lock (DataAccessManager.TheBigLock)
            {
                using (var logtimer = new LogDataTimer(TimeSpan.FromSeconds(5), "Deleting DataAdapter [{0}]. Params: [{1}]. Connection: [{2}].", dataAdapterID, string.Join(", ", parameters), ActiveConnString.GetSafeConnectionString()))
                {
                    IDbDataAdapter dataAdapter = (IDbDataAdapter)_DataAdapters[dataAdapterID];
                    IDbConnection connection = null;
                    if (dataAdapter == null)
                    {
                        throw new DataAdapterNotFoundException(string.Format("DataAdapter with ID [{0}] cannot be found.", dataAdapterID), dataAdapterID);
                    }

                    if (dataAdapter.DeleteCommand == null)
                    {
                        throw new Exception(string.Format("The DataAdapter with ID [{0}] has no Delete Command.", dataAdapterID));
                    }
                    if (_ActiveConnString == null)
                    {
                        throw new Exception(string.Format("The DataAdapter with ID [{0}] does not have a valid connection.", dataAdapterID));
                    }

                    if (parameters != null && parameters.Count < dataAdapter.DeleteCommand.Parameters.Count)
                    {
                        throw new ArgumentException("parameters", string.Format("Incorrect number of parameters. Expected [{0}]. Got [{1}].", dataAdapter.DeleteCommand.Parameters.Count, parameters.Count));
                    }
                    // Uses a new connection for the active connection string.
                    connection = GetActiveConnection();
                    dataAdapter.DeleteCommand.Connection = connection;
                    // Clears any transaction left on the shared command by an earlier operation;
                    // that transaction would belong to a different connection.
                    dataAdapter.DeleteCommand.Transaction = null;

                    // Parameters are bound after the connection is assigned and before it is
                    // opened.
                    SetDeleteParameters(dataAdapter, parameters);
                    // isOpen is true when the connection was not already open. In that case this
                    // method opens it and closes it again in finally.
                    bool isOpen = !(connection.State == ConnectionState.Open);
                    if (isOpen)
                    {
                        connection.Open();
                    }
                    try
                    {
                        dataAdapter.DeleteCommand.ExecuteNonQuery();
                    }
                    finally
                    {
                        if (isOpen)
                        {
                            connection.Close();
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Overidds the default ToString method of this class, allows us to recognise which object is which.
        /// </summary>
        /// <returns>A string representation of this object instance</returns>
        public override string ToString()
        {
            // Uses ID, so lists and logs show the configured database type identifier.
            return this.ID;
        }

        /// <summary>
        /// This function calls TestConnectionString on each connection string stored and returns those that failed.
        /// </summary>
        /// <returns>An array list of error messages, if some of the connection strings are bad, otherwise returns null.</returns>
        public System.Collections.ArrayList ValidateConnections()
        {
            bool success;
            System.Collections.ArrayList invalidList = null;
            foreach (DatabaseTypeConnString connString in _connectionStrings)
            {
                success = TestWithUpgrade(connString);
                if (!success)
                {
                    if (invalidList == null)
                    {
                        invalidList = new System.Collections.ArrayList();
                    }
                    invalidList.Add(connString);
                }
                // Testing can overwrite the status of the active entry, so it is set back to
                // Active after its test, whatever the result.
                if (_ActiveConnString != null)
                {
                    if (connString.Equals(_ActiveConnString))
                    {
                        connString.Status = DatabaseTypeConnStringStatus.Active;
                    }
                }
            }
            return invalidList;
        }

        #endregion

        #region EventHandlers

        public event ActiveConnStringChangedEventHandler ActiveConnStringChanged;
        protected virtual void OnActiveConnStringChanged(DatabaseTypeConnString e)
        {
            // The delegate is invoked directly after the null check; no handler means no call.
            if (ActiveConnStringChanged != null)
            {
                ActiveConnStringChanged(e);
            }
        }

        /// <summary>
        /// A handler for an adapter's RowUpdated event. It advances ProgressInfo once per event
        /// while the progress-reporting UpdateData is running.
        /// </summary>
        protected void DataAdapter_RowUpdated(object sender, RowUpdatedEventArgs e)
        {
            // Copied to a local so the null check and the call use the same instance, even if
            // UpdateData clears the field in between.
            var progressInfo = ProgressInfo;
            if (progressInfo != null)
            {
                progressInfo.IncrementProgress();
            }
        }

        #endregion

        #region Abstract Methods


        /// <summary>
        /// Callers open the returned connection themselves: DataOperation, DeleteData and
        /// LogActiveConnectionDatabaseInfo each call Open or check its state.
        /// </summary>
        public abstract IDbConnection GetActiveConnection();
        public abstract Type GetConnectionType();
        /// <summary>
        /// Receives a CLR type name such as "Decimal", taken from DataColumn.DataType.Name.
        /// </summary>
        public abstract DbType GetDBType(string typeName);
        /// <summary>
        /// Called once per configured adapter during base construction, before any derived
        /// constructor body has run.
        /// </summary>
        public abstract IDbDataAdapter CreateDataAdapter(DataAccessManagerConfig.DataAdapterRow dataAdapterRow);
        /// <summary>
        /// Must assign the dictionary values to the adapter's Select command parameters; ReadData
        /// has already checked that there are enough entries.
        /// </summary>
        public abstract void SetSelectParameters(IDbDataAdapter dataAdapter, IDictionary parameters);
        public abstract void SetDeleteParameters(IDbDataAdapter dataAdapter, IDictionary parameters);

        /// <summary>
        /// Allows a IDbConnection to be registered with anything that may need to cancel queries running on the connection e.g. IDbDataAdapter / IDbCommand.
        /// oracle.DataAccess.Client.OracleCommand.BindByName would be useful to set here for an OracleDataAdapter
        /// </summary>
        public abstract CancellationRegistration RegisterForCancellation(IDbDataAdapter dataAdapter, CancellationToken cancellationToken);
        /// <summary>
        /// InstallDatabase and EnsureDatabaseVersionIsCurrent open the returned connection
        /// themselves.
        /// </summary>
        public abstract IDbConnection GetConnection(string connectionString);
        /// <summary>
        /// progressCallback takes values on the 0 to 100 scale of the Progress dialog;
        /// RunMissingDatabaseVersionScripts rescales them across several scripts.
        /// </summary>
        public abstract void RunScript(string script, IDbConnection connection, IDbTransaction transaction, Action<double> progressCallback);
        public abstract DbCommand CreateDbCommand(string sql, IDbConnection connection, IDbTransaction transaction);

        #endregion

        #region Virtual Methods

        /// <summary>
        /// Formats the install script with databaseName and runs it on a new connection, with no
        /// transaction, while showing a progress dialog.
        /// </summary>
        public virtual void InstallDatabase(string connectionString, string databaseName)
        {
            using (IDbConnection connection = GetConnection(connectionString))
            {
                connection.Open();
                // The script is a composite format string: {0} becomes the database name, so any
                // other literal braces must be doubled or string.Format throws.
                var sql = string.Format(DatabaseInstallScript, databaseName);
                using (Progress progressDialog = new Progress(100))
                {
                    progressDialog.UpdateProgress(0);
                    Action<double> progressCallback = p => progressDialog.UpdateProgress(p);
                    RunScript(sql, connection, null, progressCallback);
                }
            }
        }

        /// <summary>
        /// Reads the current version, then runs each version script with a higher version in
        /// ascending order on the caller's connection and transaction. Progress is shown in one
        /// dialog, and the version cache is cleared afterwards.
        /// </summary>
        public virtual void RunMissingDatabaseVersionScripts(IDbConnection connection, IDbTransaction transaction)
        {
            decimal currentVersion = GetDatabaseVersion(connection, transaction);

            // With current version -1, every script with a version above -1 runs, so a new
            // database gets the full chain.
            var scriptsToRun = VersionScripts.Where(kvp => kvp.Key > currentVersion).OrderBy(kvp => kvp.Key).ToList();

            double totalProgress = 0;

            using (Progress progressDialog = new Progress(100))
            {
                progressDialog.UpdateProgress(0);
                foreach (var kvp in scriptsToRun)
                {
                    double progress = 0;
                    Action<double> progressCallback = p =>
                    {
                        // Scales each script's progress into its share. Example: four scripts, the
                        // second one reporting 50 after the first finished at 25 gives 25 + 50 / 4
                        // = 37.5.
                        progress = totalProgress + (p / scriptsToRun.Count);

                        progressDialog.UpdateProgress(progress);
                    };
                    RunScript(kvp.Value, connection, transaction, progressCallback);
                    // Carries the last value reported by this script forward as the base for the
                    // next.
                    totalProgress = progress;
                }
            }

            //If we need to run any scripts then the cached database version is no longer relevent
            _databaseVersionCache.Clear();
        }

        /// <summary>
        /// Returns the version cached for this connection string, or runs VersionCheckSQL and
        /// caches the result. An empty result or any error gives -1, and -1 is cached as well, so
        /// no retry happens until the cache is cleared.
        /// </summary>
        public decimal GetDatabaseVersion(IDbConnection connection, IDbTransaction transaction)
        {
            decimal databaseVersion;
            if (_databaseVersionCache.TryGetValue(connection.ConnectionString, out databaseVersion))
            {
                GLog.Verbose("Using the cached database version {0} for {1}", databaseVersion, ID);
                return databaseVersion;
            }
            else
            {
                using (DbCommand command = CreateDbCommand(VersionCheckSQL, connection, transaction))
                {
                    try
                    {
                        object outObj = command.ExecuteScalar();

                        //There will only be a result here if the table that holds the database version exists
                        if (outObj != null && outObj != DBNull.Value)
                        {
                            // Unboxing needs the scalar to be a boxed decimal. Any other numeric
                            // type throws InvalidCastException, which the general catch turns into
                            // -1.
                            databaseVersion = (decimal)outObj;
                        }
                        else
                        {
                            databaseVersion = -1;
                            GLog.Error("Attempted to get the database version for {0}, but the table was empty. This could mean a database upgrade failed.", ID);
                        }
                    }
                    catch (System.Data.SqlClient.SqlException e)
                    {
                        databaseVersion = -1;

                        //error 208 is "Invalid Object Name"
                        if (e.Number == 208)
                        {
                            // A missing version table is logged at information level, while other
                            // SQL errors are logged as errors; both give -1.
                            GLog.Info(e, "Unable to get the database version for {0}, this is expected behaviour on an MMS database or a database not populated by ez2view.", ID);
                        }
                        else
                        {
                            GLog.Error(e, "Unexpected error getting the database version for {0}", ID);
                        }
                    }
                    catch (Exception e)
                    {
                        databaseVersion = -1;
                        GLog.Error(e, "Unexpected error getting the database version for {0}", ID);
                    }
                }
            }
            // Keyed by ConnectionString, so two connections with the same string share one cached
            // version.
            _databaseVersionCache.Add(connection.ConnectionString, databaseVersion);
            return databaseVersion;
        }

        /// <summary>
        /// Lower bound for ExpectedDatabaseVersion, taken from the data source configuration.
        /// </summary>
        public decimal MinimumVersionRequired { get; set; }

        /// <summary>
        /// The larger of the highest script version and MinimumVersionRequired. Examples: scripts
        /// 1.0, 1.1 and 2.0 with minimum 1.5 give 2.0; no scripts with minimum 1.5 give 1.5.
        /// </summary>
        public decimal ExpectedDatabaseVersion()
        {
            var latestScriptVersion = VersionScripts.Any() ? VersionScripts.Keys.Max() : 0;
            return Math.Max(latestScriptVersion, MinimumVersionRequired);
        }

        /// <summary>
        /// True when the stored version is at least the expected one, or when it is -1. Example:
        /// expected 2.0 and current 1.1 give false; current -1 gives true.
        /// </summary>
        public bool IsCorrectVersion(IDbConnection connection, IDbTransaction transaction)
        {
            decimal expectedVersion = ExpectedDatabaseVersion();
            decimal currentVersion = GetDatabaseVersion(connection, transaction);

            // The database will contain -1 if it is either a MMS database or an unpopulated ez2view database (InvalidObject) 
            if (currentVersion == -1)
            {
                // This database type does not require version control
                return true;
            }

            return expectedVersion <= currentVersion;
        }

        /// <summary>
        /// All version scripts run in one transaction, and it is committed only if the inner call
        /// reports no failed script. The inner call reports script errors and returns false, so a
        /// failure skips this Commit.
        /// </summary>
        public virtual void EnsureDatabaseVersionIsCurrent(string connectionString, bool requireUserConfirmation = true)
        {
            using (IDbConnection connection = GetConnection(connectionString))
            {
                connection.Open();
                // Disposing the transaction without Commit leaves the database unchanged when the
                // inner call returns false.
                using (IDbTransaction transaction = connection.BeginTransaction())
                {
                    if (EnsureDatabaseVersionIsCurrent(connection, transaction, requireUserConfirmation))
                        transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Compares the current and expected versions and picks one branch. Below zero, it installs
        /// all scripts; below expected, it runs the missing scripts; above expected, it reports an
        /// error; equal, it reports up to date. Install and upgrade may ask for confirmation.
        /// Returns false only when running scripts throws; a declined prompt still returns true.
        /// </summary>
        protected bool EnsureDatabaseVersionIsCurrent(IDbConnection connection, IDbTransaction transaction, bool requireUserConfirmation = true)
        {
            //The version will be -1 when the database is an MMS database
            decimal currentVersion = GetDatabaseVersion(connection, transaction);

            decimal expectedVersion = ExpectedDatabaseVersion();
            // Any negative version, including the -1 used for a failed version lookup, is treated
            // as a database without tables.
            if (currentVersion < decimal.Zero)
            {
                string message = string.Format("Are sure you want to install the tables for the {0} database to the selected database?", ID);
                // With requireUserConfirmation false, the prompt is skipped and the scripts run
                // straight away.
                if (!requireUserConfirmation || DialogResult.Yes == _userInterface.Show(message, "Install database", MessageBoxButtons.YesNo, MessageBoxIcon.Information))
                {
                    try
                    {
                        GLog.Info("Installing database version {0}", expectedVersion);
                        RunMissingDatabaseVersionScripts(connection, transaction);
                        _userInterface.Show("Tables Successfully Installed", "Install Successful", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    catch (Exception e)
                    {
                        GLog.Error(e);
                        _userInterface.Show(string.Format("The following error occurred during the install. No changes were made.\n\nError:\n{0}", e.ToString()), "Database Install Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        // Returning false tells the caller not to commit, which is what makes the
                        // "No changes were made" message hold.
                        return false;
                    }
                }
            }
            else if (currentVersion < expectedVersion)
            {
                // Application.ProductName gives the running program's product name for the prompt.
                string message = string.Format("{0} has detected an old version of the {1} database. Do you want to upgrade this database.", Application.ProductName, ID);
                if (!requireUserConfirmation || DialogResult.Yes == _userInterface.Show(message, "Upgrade database", MessageBoxButtons.YesNo, MessageBoxIcon.Information))
                {
                    try
                    {
                        GLog.Info("Upgrading database from version {0} to {1}", currentVersion, expectedVersion);
                        RunMissingDatabaseVersionScripts(connection, transaction);
                        _userInterface.Show("Database Successfully upgraded", "Upgrade Successful", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    catch (Exception e)
                    {
                        GLog.Error(e);
                        _userInterface.Show(string.Format("The following error occurred during the upgrade. No changes were made.\n\nError:\n{0}", e.ToString()), "Database Install Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }
            }
            else if (currentVersion > expectedVersion)
            {
                // A newer database is only reported; it still returns true, so the caller commits
                // the transaction, in which nothing was run.
                GLog.Error("Current database version {0} is greater than the expected version {1}", currentVersion, expectedVersion);
                _userInterface.Show("You have a version of the database that is newer than the version in the configuration file. Please contact lornelix.", "Logic Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                GLog.Info("Current database version {0} matches expected version {1}", currentVersion, expectedVersion);
                _userInterface.Show("Database up to date.", "", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            return true;
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Starts as NullUserInterface.Instance and the setter maps null back to it, so the many
        /// Show calls in this class never see a null reference.
        /// </summary>
        private IUserInterface _userInterface = NullUserInterface.Instance;
        public IUserInterface UserInterface
        {
            get { return _userInterface; }
            set
            {
                _userInterface = value;
                if (_userInterface == null)
                {
                    _userInterface = NullUserInterface.Instance;
                }
            }
        }

        #endregion

        #region DataOperation Class

        /// <summary>
        /// Failover defaults used by the constructor when the configuration leaves the values
        /// empty.
        /// </summary>
        private static readonly TimeSpan _defaultMinFailoverDelay = TimeSpan.FromMinutes(10);
        private static readonly TimeSpan _defaultMaxFailoverDelay = TimeSpan.FromHours(24);
        private static readonly double _defaultFailoverMultiplier = 2d;

        /// <summary>
        /// One unit of database work on a single adapter. Creating it locks the adapter, opens the
        /// connection, starts a transaction when possible and binds the commands. Complete commits
        /// and disposes; Dispose alone releases everything without committing.
        /// </summary>
        public class DataOperation : IDisposable
        {
            private DbTransaction Transaction;
            private DbConnection Connection;
            /// <summary>
            /// Read by ReadData and applied to the adapter before each fill; the outer ReadData
            /// overload sets it.
            /// </summary>
            internal bool AcceptChangesDuringFill = true;

            internal DataOperation(string dataAdapterID, DbDataAdapter dataAdapter, DbConnection connection, CancellationRegistration cancellationRegistration, CancellationToken cancellationToken)
            {
                this.DataAdapterID = dataAdapterID;
                this.DataAdapter = dataAdapter;

                try
                {
                    // Locks the shared adapter object, so only one operation uses it at a time.
                    // The lock lasts until Dispose. Monitor.Exit must run on the thread that
                    // entered, so the operation has to be disposed on the thread that created it.
                    Monitor.Enter(DataAdapter);
                    this.CancellationRegistration = cancellationRegistration;
                    this.CancellationToken = cancellationToken;

                    Connection = connection;
                    this.CancellationRegistration = cancellationRegistration;
                    // The connection is opened here, before any command runs, and stays open until
                    // the operation is disposed.
                    Connection.Open();


                    try
                    {
                        // Falls back to no transaction when the provider refuses. Commands then
                        // run in autocommit, and Complete has nothing to commit.
                        Transaction = connection.BeginTransaction();
                    }
                    catch (Exception e)
                    {
                        GLog.Warning(e, "Unable to begin transaction.  Update will continue without a transaction");
                        Transaction = null;
                    }
                    PrepareDataAdapter();
                }
                catch (Exception )
                {
                    // Releases the adapter lock before rethrowing, because a failed constructor
                    // returns no object to dispose.
                    Monitor.Exit(DataAdapter);
                    throw;
                }
            }

            public string DataAdapterID
            {
                get;
                private set;
            }

            public DbDataAdapter DataAdapter
            {
                get;
                private set;
            }

            public CancellationRegistration CancellationRegistration
            {
                get;
                private set;
            }

            public CancellationToken CancellationToken
            {
                get;
                private set;
            }

            /// <summary>
            /// Points each command on the adapter at this operation's connection and transaction.
            /// ReadData and UpdateData call it again before use, because the shared adapter may
            /// have been rebound since construction.
            /// </summary>
            public void PrepareDataAdapter()
            {
                //This makes sure that the select command has access to its connection
                if (DataAdapter.SelectCommand != null)
                {
                    DataAdapter.SelectCommand.Connection = Connection;
                    DataAdapter.SelectCommand.Transaction = Transaction;
                }

                //This makes sure that commands that update data have the same connection object
                if (DataAdapter.InsertCommand != null)
                {
                    DataAdapter.InsertCommand.Connection = Connection;
                    DataAdapter.InsertCommand.Transaction = Transaction;
                }

                if (DataAdapter.DeleteCommand != null)
                {
                    DataAdapter.DeleteCommand.Connection = Connection;
                    DataAdapter.DeleteCommand.Transaction = Transaction;
                }

                if (DataAdapter.UpdateCommand != null)
                {
                    DataAdapter.UpdateCommand.Connection = Connection;
                    DataAdapter.UpdateCommand.Transaction = Transaction;
                }
            }

            /// <summary>
            /// Commits when a transaction exists and then disposes, even if Commit throws. After
            /// this the operation holds no connection, transaction or adapter.
            /// </summary>
            public void Complete()
            {
                try
                {
                    if (Transaction != null)
                    {
                        Transaction.Commit();
                    }
                }
                finally
                {
                    Dispose();
                }
            }

            bool disposed;
            private void Dispose(bool disposing)
            {
                // The disposed flag makes later calls do nothing, so the using block's Dispose
                // after Complete causes no second Monitor.Exit.
                if (!disposed)
                {
                    if (disposing)
                    {
                        DisposeManagedResources();
                    }
                    DisposeUnmanagedResources();
                    disposed = true;
                }
            }

            /// <summary>
            /// Disposes the transaction, the connection and the cancellation registration in that
            /// order.
            /// </summary>
            protected virtual void DisposeManagedResources()
            {
                try
                {
                    if (Transaction != null)
                    {
                        Transaction.Dispose();
                        Transaction = null;
                    }
                    if (Connection != null)
                    {
                        Connection.Dispose();
                        Connection = null;
                    }
                    if (CancellationRegistration != null)
                    {
                        CancellationRegistration.Dispose();
                        CancellationRegistration = null;
                    }
                }
                finally
                {
                    // In finally, so the adapter lock is released even if disposing a resource
                    // above throws; the adapter reference is then cleared.
                    if (DataAdapter != null)
                    {
                        Monitor.Exit(DataAdapter);
                        DataAdapter = null;
                    }
                }
            }

            /// <summary>
            /// Extension point for derived operations; empty here.
            /// </summary>
            protected virtual void DisposeUnmanagedResources()
            { }

            /// <summary>
            /// Runs the managed cleanup once and suppresses finalization, following the standard
            /// dispose pattern.
            /// </summary>
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        #endregion
    }
}
