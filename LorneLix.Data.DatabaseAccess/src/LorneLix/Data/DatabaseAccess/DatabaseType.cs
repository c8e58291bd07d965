/*
 * Models one configured kind of database. The constructor reads its settings, scripts and data
 * adapters from a configuration row, and the class keeps an ordered list of connection strings
 * with at most one active string. Reads, batched updates and deletes go through shared
 * DbDataAdapter instances. Each read or update is wrapped in a DataOperation, which locks the
 * adapter, opens a connection, starts a transaction where it can, and later restores the adapter.
 * Between reads, an optional up-to-date check can switch the active string to the replica that
 * reports the latest timestamp. Failing strings are backed off with growing delays. The version
 * scripts install or upgrade a database under one transaction, and a WinForms-style user interface
 * asks the user first and reports the result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using LorneLix.Data.DatabaseAccess.Exceptions;
using LorneLix.Data.DatabaseAccess.Interfaces;
using Serilog;
using Serilog.Context;
using SerilogTimings;
using SerilogTimings.Extensions;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Oracle.ManagedDataAccess.Client;

namespace LorneLix.Data.DatabaseAccess
{

    /// <summary>
    /// Subclasses supply the provider-specific parts through the abstract members at the end.
    /// Public methods that change connection strings, or that read, update or delete data through
    /// the shared adapters, take DataAccessManager.TheBigLock. A C# lock is re-entrant on the same
    /// thread, so these methods can call each other while holding it, as UpdateConnectionStrings
    /// does with SetActiveConnString.
    /// </summary>
    public abstract class DatabaseType
    {

        /// <summary>
        /// One static logger serves every instance, and the nested DataOperation class also logs
        /// through it.
        /// </summary>
        private static readonly ILogger _logger = Log.ForContext<DatabaseType>();
        /// <summary>
        /// These defaults apply when the matching configuration column is null. With them, a
        /// connection string that keeps failing waits 10, 20, 40 and so on minutes between
        /// attempts, never more than 24 hours.
        /// </summary>
        private static readonly TimeSpan _defaultMinFailoverDelay = TimeSpan.FromMinutes(10);
        private static readonly TimeSpan _defaultMaxFailoverDelay = TimeSpan.FromHours(24);
        private static readonly double _defaultFailoverMultiplier = 2;

        /// <summary>
        /// The script used to populate Database with all the default values.
        /// </summary>
        public string DatabaseInstallScript { get; }
        /// <summary>
        /// Allows the script used to populate Database to create a randomly named Database.
        /// </summary>
        public string DefaultDatabaseName { get; }
        /// <summary>
        /// The script used to remove all the Database tables.
        /// </summary>
        public string DatabaseUninstallScript { get; }

        /// <summary>
        /// Contains information about the progress, used by the datahandling app blocks
        /// </summary>
        public ProgressInformation ProgressInfo { get; private set; }


        /// <summary>
        /// Keyed by the Id of each configured adapter row. The adapters are built once in the
        /// constructor and shared by every operation; DataOperation holds a Monitor lock on an
        /// adapter for as long as it uses it.
        /// </summary>
        private Dictionary<string, DbDataAdapter> _DataAdapters;

        public string DataSourceId { get; }

        public string ID { get; }

        /// <summary>
        /// Time of the last failover check. ReadData compares it with UpToDateCheckSeconds to
        /// decide when FailoverConnStrings runs again.
        /// </summary>
        private DateTime _lastUpToDateCheck = DateTime.MinValue;
        public string VersionCheckSQL { get; }
        public string UpToDateCheckSQL { get; }
        public int UpToDateCheckSeconds { get; }
        public TimeSpan MinFailoverDelay { get; }
        public TimeSpan MaxFailoverDelay { get; }
        public double FailoverDelayMultiplier { get; }
        public Mode InstallAllowedInMode { get; }

        /// <summary>
        /// True when the manager's current mode equals the configured mode, or when the configured
        /// mode is Both. TestWithUpgrade checks it before it offers an upgrade.
        /// </summary>
        public bool CanInstallOrUpdateDatabse => DataAccessManager.Mode == this.InstallAllowedInMode || this.InstallAllowedInMode == Mode.Both;
        protected string DatabaseInformationSql { get; }
        public string ExistenceCheckSQL { get; }
        /// <summary>
        /// Maps a schema version to the script that brings the database up to that version. The
        /// highest key feeds ExpectedDatabaseVersion, and RunMissingDatabaseVersionScripts runs the
        /// scripts in ascending key order.
        /// </summary>
        protected Dictionary<decimal, string> VersionScripts { get; set; }

        public HashSet<string> RequiredTables { get; }

        /// <summary>
        /// Exposes the same dictionary the constructor fills. The setter replaces the dictionary,
        /// and GetDataAdapter and DeleteData then look up adapters in the new one.
        /// </summary>
        public virtual Dictionary<string, DbDataAdapter> DataAdapters
        {
            get { return _DataAdapters; }
            set { _DataAdapters = value; }
        }

        /// <summary>
        /// Only SetActiveConnString assigns this property, and it tests a string before making it
        /// active. RemoveConnString and UpdateConnectionStrings also change the active string
        /// through that method.
        /// </summary>
        public DatabaseTypeConnString ActiveConnString { get; private set; }

        /// <summary>
        /// Order matters in three places: GetNextConnString walks the list in order,
        /// FindBestConnString breaks timestamp ties toward earlier entries, and AddConnString keeps
        /// the trailing run of default strings at the end. UpdateConnectionStrings can replace the
        /// whole list by reference.
        /// </summary>
        public List<DatabaseTypeConnString> ConnectionStrings { get; private set; }

        /// <summary>
        /// Nullable columns become an empty string, 0 or the static defaults. The optional scripts
        /// and the default database name stay null when their columns are null.
        /// </summary>
        protected DatabaseType(DataAccessManagerConfig.DatabaseTypesRow databaseTypesRow)
        {
            DataSourceId = databaseTypesRow.DataSourcesRow.DataSourceID;

            ID = databaseTypesRow.DatabaseTypeID;

            MinimumVersionRequired = databaseTypesRow.DataSourcesRow.MinimumVersionRequired;
            VersionCheckSQL = databaseTypesRow.IsVersionCheckSQLNull() ? String.Empty : databaseTypesRow.VersionCheckSQL;
            // The parse ignores case. A value that names no Mode member throws ArgumentException,
            // and the object is not created.
            InstallAllowedInMode = (Mode) Enum.Parse(typeof(Mode), databaseTypesRow.InstallAllowedInMode, true);

            UpToDateCheckSQL = databaseTypesRow.IsUpToDateCheckSQLNull() ? String.Empty : databaseTypesRow.UpToDateCheckSQL;
            // A value of 0 turns off the periodic failover check in ReadData, because that check
            // only runs when this value is positive.
            UpToDateCheckSeconds = databaseTypesRow.IsUpToDateCheckSecondsNull() ? 0 : databaseTypesRow.UpToDateCheckSeconds;
            ExistenceCheckSQL = databaseTypesRow.IsExistenceCheckSQLNull() ? String.Empty : databaseTypesRow.ExistenceCheckSQL;
            DatabaseInformationSql = databaseTypesRow.IsDatabaseInformationSqlNull() ? string.Empty : databaseTypesRow.DatabaseInformationSql;
            // The configuration gives these delays in minutes; they are converted to TimeSpan
            // here.
            MinFailoverDelay = databaseTypesRow.IsMinFailoverDelayMinutesNull() ? _defaultMinFailoverDelay : TimeSpan.FromMinutes(databaseTypesRow.MinFailoverDelayMinutes);
            MaxFailoverDelay = databaseTypesRow.IsMaxFailoverDelayMinutesNull() ? _defaultMaxFailoverDelay : TimeSpan.FromMinutes(databaseTypesRow.MaxFailoverDelayMinutes);
            FailoverDelayMultiplier = databaseTypesRow.IsFailoverDelayMultiplierNull() ? _defaultFailoverMultiplier : databaseTypesRow.FailoverDelayMultiplier;
            if(!databaseTypesRow.IsDefaultDatabaseNameNull()) DefaultDatabaseName = databaseTypesRow.DefaultDatabaseName;
            if(!databaseTypesRow.IsDatabaseInstallScriptNull()) DatabaseInstallScript = databaseTypesRow.DatabaseInstallScript;
            if(!databaseTypesRow.IsDatabaseUninstallScriptNull()) DatabaseUninstallScript = databaseTypesRow.DatabaseUninstallScript;

            RequiredTables = new HashSet<string>();
            // Single() throws if the row has more than one RequiredTables group, so at most one
            // group is allowed.
            if (databaseTypesRow.GetRequiredTablesRows().Any())
            {
                foreach (var requiredTable in databaseTypesRow.GetRequiredTablesRows().Single().GetTableRows())
                {
                    RequiredTables.Add(requiredTable.TableName);
                }
            }

            // ToDictionary throws ArgumentException when two install scripts share a version
            // number.
            if(databaseTypesRow.GetInstallScriptsRows().Any())
                VersionScripts = databaseTypesRow.GetInstallScriptsRows().Single().GetInstallScriptRows().ToDictionary(r => r.Version, r => r.Script);
            else
                VersionScripts = new Dictionary<decimal, string>();

            //Some set up
            _lastUpToDateCheck = DateTime.Now.Subtract(new TimeSpan(0, 0, 0, UpToDateCheckSeconds + 100));

            _DataAdapters = new Dictionary<string, DbDataAdapter>();
            if (databaseTypesRow.GetDataAdaptersRows().Any())
            {
                foreach (var dar in databaseTypesRow.GetDataAdaptersRows().Single().GetDataAdapterRows())
                {
                    // The subclass builds each adapter from its row. A repeated Id makes
                    // Dictionary.Add throw, and construction fails.
                    DbDataAdapter da = CreateDataAdapter(dar);
                    _DataAdapters.Add(dar.Id, da);
                }
            }

            ConnectionStrings = new List<DatabaseTypeConnString>();
            // The list was just created empty, so this call only clears ActiveConnString under the
            // lock.
            SetActiveConnString(null);

            // Places the last check UpToDateCheckSeconds + 10 seconds in the past. For example,
            // with an interval of 60 the first ReadData sees 70 seconds elapsed, which is more
            // than 60, so FailoverConnStrings runs on the very first read.
            _lastUpToDateCheck = DateTime.Now.Subtract(new TimeSpan(0, 0, 0, UpToDateCheckSeconds + 10, 0));
        }

        /// <summary>
        /// Convenience overload that passes no owner form to the abstract UI method.
        /// </summary>
        public DatabaseTypeConnString CreateConnString(List<DatabaseTypeConnString> connectionStrings)
        {
            return CreateConnString(connectionStrings, null);
        }
        /// <summary>
        /// Launches the UI to Create a connection string. Any implimentations of this
        /// will need an intance of a Form Viewer as they will have a Owner Form Call
        /// Not Data Handling block. This is why we are not insteading
        /// passing in a Control or UI object.
        /// </summary>
        /// <param name="connectionStrings">Connection Strings that already exist.</param>
        /// <param name="owner">The Owner Form.</param>
        /// <returns></returns>
        public abstract DatabaseTypeConnString CreateConnString(List<DatabaseTypeConnString> connectionStrings, System.Windows.Forms.Form owner);

        /// <summary>
        /// Convenience overload that passes no owner form to the abstract UI method.
        /// </summary>
        public DatabaseTypeConnString ModifyConnString(List<DatabaseTypeConnString> connectionStrings, DatabaseTypeConnString connString)
        {
            return ModifyConnString(connectionStrings, connString, null);
        }
        /// <summary>
        /// Launches the UI to Modify a connection string. Any implimentations of this will
        /// need an intance of a Form Viewer as they will have a Owner Form Call
        /// Not Data Handling block. This is why we are not instead 
        /// passing in a Control or UI object.
        /// </summary>
        /// <param name="connString">Connection string to modify.</param>
        /// <param name="connectionStrings">Connection strings that already stored.</param>
        /// <param name="owner">The Owner Form.</param>
        /// <returns></returns>
        public abstract DatabaseTypeConnString ModifyConnString(List<DatabaseTypeConnString> connectionStrings, DatabaseTypeConnString connString, System.Windows.Forms.Form owner);

        /// <summary>
        /// Public wrapper around the TestConnectionString method that offers to upgrade the database
        /// when its version is invalid.
        /// </summary>
        /// <param name="connString">The connection string object to be tested.</param>
        /// <returns>Returns true if the connection string passes some simple tests, 
        /// otherwise returns false.</returns>
        public bool TestWithUpgrade(DatabaseTypeConnString connString)
        {
            // The abstract test records its outcome on the object itself: the code below reads
            // connString.ErrorMessage and connString.Status after the call.
            var result = TestConnectionString(connString);
            if (!result)
            {
                // The error is always shown on failure, before any upgrade is offered. With the
                // default NullUserInterface, nothing appears.
                _userInterface.Show(connString.ErrorMessage, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // Only a version mismatch can be repaired here, and only in an allowed mode. Any
                // other failure is reported and returns false. After an upgrade attempt the string
                // is tested again, and that second result is returned.
                if (connString.Status == DatabaseTypeConnStringStatus.InvalidVersion && CanInstallOrUpdateDatabse)
                {
                    EnsureDatabaseVersionIsCurrent(connString.ConnectionString, true);
                    result = TestConnectionString(connString);
                }
            }
            return result;
        }

        /// <summary>
        /// Add a connstring to the list of connection strings.
        /// </summary>
        /// <param name="connString">Connection string to add.</param>
        public void AddConnString(DatabaseTypeConnString connString)
        {
            // Contains uses DatabaseTypeConnString's own equality, so an equal copy counts as a
            // duplicate even when it is a different object.
            if (ConnectionStrings.Contains(connString))
            {
                throw new DatabaseTypeConnStringAlreadyExistsException(connString, String.Format("The DatabaseTypeConnString with connection string: {0} already exists.", connString.GetSafeConnectionString()));
            }
            // The result is not checked, so a string that fails the test is still added with
            // whatever status the test recorded on it.
            TestConnectionString(connString);

            // Default strings always go to the end of the list.
            if (connString.DefaultConnectionString)
            {
                ConnectionStrings.Add(connString);
                return;
            }

            // A non-default string goes just before the trailing run of default strings. For
            // example, with [A, D1, D2] where D1 and D2 are defaults, adding B starts at 3, steps
            // back past D2 and D1 to 1, and the list becomes [A, B, D1, D2]. A default string in
            // the middle of the list does not move the insertion point.
            var startIndex = 0;
            if (ConnectionStrings.Count > 0)
            {
                startIndex = ConnectionStrings.Count;
                while (startIndex > 0 && ConnectionStrings[startIndex - 1].DefaultConnectionString)
                    startIndex--;
            }

            ConnectionStrings.Insert(startIndex, connString);
        }

        /// <summary>
        /// Remove a connstring to the list of connection strings.
        /// </summary>
        /// <param name="connString">Connection string to be removed.</param>
        public void RemoveConnString(DatabaseTypeConnString connString)
        {
            // Removal uses equality, but the active check below uses reference identity. An equal
            // copy of the active string is removed without changing ActiveConnString.
            if (ConnectionStrings.Contains(connString))
            {
                ConnectionStrings.Remove(connString);

                if (ReferenceEquals(connString, ActiveConnString))
                {
                    if (ConnectionStrings.Count > 0)
                    {
                        // The first remaining string becomes active. SetActiveConnString tests it
                        // and throws if the test fails, and by then the removed string is already
                        // gone from the list.
                        SetActiveConnString(ConnectionStrings[0]);
                    }
                    else
                    {
                        SetActiveConnString(null);
                    }
                }
            }
            else
            {
                throw new DatabaseTypeConnStringNotFoundException(connString, String.Format("The DatabaseTypeConnString with connection string: {0} could not be found.", connString.GetSafeConnectionString()));
            }
        }

        /// <summary>
        /// Activates a string that must already be in ConnectionStrings, and only if it passes
        /// TestWithUpgrade. Passing null clears the active string. Every path either sets the new
        /// active string, clears it, or throws without changing it.
        /// </summary>
        public void SetActiveConnString(DatabaseTypeConnString connString)
        {
            lock (DataAccessManager.TheBigLock)
            {
                if (connString != null)
                {
                    if (ConnectionStrings.Contains(connString))
                    {
                        // Takes the list's own instance, which may be a different object from the
                        // argument when the two are only equal.
                        var connStringInQuestion = ConnectionStrings[ConnectionStrings.IndexOf(connString)];
                        // TestWithUpgrade can show message boxes and run upgrade scripts, and all
                        // of that happens while the big lock is held.
                        var success = TestWithUpgrade(connString);

                        if (success)
                        {
                            // The old active string goes back to NotValidated and is tested again.
                            // Its status then reflects a fresh test rather than Active, and a
                            // string left NotValidated is a candidate for GetNextConnString.
                            if (ActiveConnString != null)
                            {
                                ActiveConnString.Status = DatabaseTypeConnStringStatus.NotValidated;
                                TestConnectionString(ActiveConnString);
                            }

                            ActiveConnString = connStringInQuestion;
                            ActiveConnString.Status = DatabaseTypeConnStringStatus.Active;

                            // The session entry is keyed by this type's ID and holds the
                            // GetSafeConnectionString form of the string.
                            DataAccessManager.SetSessionInfo(ID, FormattableString.Invariant($"Active connection string for '{ID}' = '{ActiveConnString.GetSafeConnectionString()}'"));

                            // Runs only after ActiveConnString is assigned, because
                            // GetActiveConnection is expected to open the newly active string.
                            LogActiveConnectionDatabaseInfo();

                            // Resetting the delay means the string's next failure in
                            // FindBestConnString starts again from MinFailoverDelay instead of
                            // growing from an old value.
                            connString.FailoverDelay = TimeSpan.Zero;
                            connString.ActivatedDateTime = DateTime.Now;
                            _logger.Information("Active connection set to {ConnectionString}", connString.GetSafeConnectionString());

                            // The event fires after status, session info and timestamps are
                            // updated, so handlers see the new state.
                            OnActiveConnStringChanged(connString);

                            return;
                        }

                        // The test failed even after any upgrade attempt. ActiveConnString keeps
                        // its previous value.
                        throw new DatabaseTypeConnStringInvalidException(connString, String.Format("The DatabaseTypeConnString with connection string: {0} is invalid when tested with a {1} DatabaseType.\nError: {2}", connString.GetSafeConnectionString(), GetType().ToString(), connString.ErrorMessage));
                    }

                    throw new DatabaseTypeConnStringNotFoundException(connString, String.Format("The DatabaseTypeConnString with connection string: {0} could not be found.", connString.GetSafeConnectionString()));
                }

                // Clearing leaves the previous active string's Status unchanged.
                ActiveConnString = null;
            }
        }

        private void LogActiveConnectionDatabaseInfo()
        {
            try
            {
                // Runs only when DatabaseInformationSql is configured. Any failure is caught and
                // logged, including a null scalar result that breaks ToString, so activation
                // continues.
                if (!string.IsNullOrEmpty(DatabaseInformationSql))
                {
                    using (var connection = GetActiveConnection())
                    {
                        connection.Open();
                        var command = connection.CreateCommand();
                        command.CommandText = DatabaseInformationSql;
                        var information = command.ExecuteScalar().ToString();
                        _logger.Information("Active Database information: {Information}", information);
                    }
                
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to check database information");
            }
        }

        /// <summary>
        /// Linear search by ID that returns the first match and throws if nothing matches. Callers
        /// never get null.
        /// </summary>
        public DatabaseTypeConnString GetConnStringByID(string connectionStringID)
        {
            foreach (DatabaseTypeConnString connString in ConnectionStrings)
            {
                if (connString.ID == connectionStringID)
                {
                    return connString;
                }
            }

            throw new DatabaseTypeConnStringNotFoundException(connectionStringID, String.Format("The connection string with ID [{0}] could not be found.", connectionStringID));
        }

        /// <summary>
        /// Gets next usable connString from the pool whereby a connstring is usable if its state is not set to Invalid
        /// </summary>
        public DatabaseTypeConnString GetNextConnString()
        {
            // Returns null when no string is active. Otherwise it looks after the active entry,
            // wrapping around, for the first string whose status is NotValidated.
            if (ActiveConnString != null)
            {
                var selectedConnString = ActiveConnString;
                // If ActiveConnString is not in the list, IndexOf gives -1, and the loop then
                // starts at index 0 and stops after the last index.
                var currentIndex = ConnectionStrings.IndexOf(ActiveConnString);
                var connStringCount = ConnectionStrings.Count;
                var index = currentIndex;
                // For example, with [A active, B Invalid, C NotValidated], currentIndex and
                // stopIndex are both 0. Index 1 (B) is skipped, index 2 (C) is returned, and the
                // loop would have stopped on returning to index 0.
                var stopIndex = currentIndex < 0 ? connStringCount - 1 : currentIndex;

                do
                {
                    index = (index + 1) % connStringCount;

                    // The active entry itself is never selected inside the loop.
                    if (index != currentIndex)
                    {
                        selectedConnString = ConnectionStrings[index];
                        if (selectedConnString.Status == DatabaseTypeConnStringStatus.NotValidated)
                        {
                            return selectedConnString;
                        }
                    }
                } while(index != stopIndex);

                // When no other string is NotValidated, this is the last other entry examined. For
                // the example above without C, that is B. With a single entry it is still
                // ActiveConnString.
                return selectedConnString;
            }

            return null;
        }

        /// <summary>
        /// Creates a copy of all the connection strings.
        /// </summary>
        public List<DatabaseTypeConnString> CopyConnectionStrings()
        {
            // Each entry is copied with Copy() and its ErrorMessage is cleared, so an edited list
            // starts without old error text.
            var newConnStringsList = new List<DatabaseTypeConnString>();
            foreach (DatabaseTypeConnString connString in ConnectionStrings)
            {
                var newConnString = connString.Copy();
                newConnString.ErrorMessage = String.Empty;
                newConnStringsList.Add(newConnString);
            }
            return newConnStringsList;
        }

        /// <summary>
        /// Update the connection strings with a new list of connection strings. Or sets
        /// them to null.
        /// </summary>
        public void UpdateConnectionStrings(List<DatabaseTypeConnString> connStringsList)
        {
            // A null list does nothing. An empty list keeps the current ConnectionStrings but
            // clears the active string. A non-empty list replaces ConnectionStrings by reference
            // and activates each entry marked Active, in order, so with several such entries the
            // last one that passes ends up active. A failing test throws out of the loop.
            lock (DataAccessManager.TheBigLock)
            {
                if (connStringsList != null)
                {
                    if (connStringsList.Count > 0)
                    {
                        ConnectionStrings = connStringsList;
                        foreach (DatabaseTypeConnString connString in ConnectionStrings)
                        {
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
        /// Switches to the replica that reports the freshest data. Nothing happens unless an
        /// up-to-date query exists and there is more than one string to choose from.
        /// </summary>
        private void FailoverConnStrings()
        {
            if(UpToDateCheckSQL != String.Empty && ConnectionStrings.Count > 1)
            {
                var bestConnString = FindBestConnString();
                if(bestConnString != null)
                {
                    // The best string may already be the active one. It is still tested and
                    // reactivated, which also resets its FailoverDelay and fires
                    // ActiveConnStringChanged.
                    SetActiveConnString(bestConnString);
                }
            }

            // The timestamp is updated whether or not a switch happened, so a failed check is not
            // retried until the interval passes again.
            _lastUpToDateCheck = DateTime.Now;
        }

        /// <summary>
        /// Queries each eligible string with UpToDateCheckSQL and returns the one with the latest
        /// DateTime result. Failures along the way only grow that string's failover delay.
        /// </summary>
        private DatabaseTypeConnString FindBestConnString()
        {
            var bestConnString = (DatabaseTypeConnString) null;
            var latestTimestamp = DateTime.MinValue;
            // The connection object is built by reflection through the type's public parameterless
            // constructor. The one object is reused for every string, with its ConnectionString
            // changed on each turn and the connection closed in the finally block.
            var connection = (IDbConnection) GetConnectionType().GetConstructor(new Type[0]).Invoke(null);

            // The walk runs from last to first, and the >= comparison means a later-visited entry
            // wins a tie. For example, if entries 2 and 0 report the same time, entry 0 is chosen.
            for (int index = ConnectionStrings.Count - 1; index >= 0; --index)
            {
                var connString = ConnectionStrings[index];
                connection.ConnectionString = connString.ConnectionString;
                try
                {
                    // A string still inside its failover delay is skipped without being opened,
                    // and it is only logged.
                    if((connString.NextFailoverDateTime <= DateTime.Now))
                    {
                        connection.Open();
                        using (IDbCommand selectCommand = connection.CreateCommand())
                        {
                            selectCommand.CommandText = UpToDateCheckSQL;
                            object obj = selectCommand.ExecuteScalar();

                            // Only a DateTime result counts. A null or other-typed result leaves
                            // the string unchosen but does not add to its delay.
                            if (obj is DateTime)
                            {
                                var now = (DateTime) obj;

                                if (now >= latestTimestamp)
                                {
                                    latestTimestamp = now;
                                    bestConnString = connString;
                                }
                            }
                            continue;
                        }
                    }

                    _logger.Information("[{ConnectionString}] connection skipped due to failover delay. Next retry {RetryTime}", connString.GetSafeConnectionString(), connString.NextFailoverDateTime);

                    continue;
                }catch (Exception ex)
                {
                    // Each failure grows the delay. With the defaults of 10 minutes, a multiplier
                    // of 2 and a maximum of 1440 minutes, the delays run 10, 20, 40 … 1280
                    // minutes, then 2560, which is capped to 1440.
                    if (connString.FailoverDelay == TimeSpan.Zero)
                    {
                        // This is the first failure we've seen when opening this connection.
                        // Setting this to a fixed value based on the the timespan from the configuration.
                        connString.FailoverDelay = MinFailoverDelay;
                    }
                    else
                    {
                        // This connection has already been failed over and has failed again.
                        // Multiplying the delay using the multiplication factor from the configuration.
                        connString.FailoverDelay = TimeSpan.FromMinutes(connString.FailoverDelay.TotalMinutes * FailoverDelayMultiplier);

                        if (connString.FailoverDelay > MaxFailoverDelay)
                        {
                            // Setting the delay to the maximum value from the configuration.
                            connString.FailoverDelay = MaxFailoverDelay;
                        }
                    }

                    // Records when the failure happened. The failover delay set above is what the
                    // retry schedule grows on each failure.
                    connString.LastFailureDateTime = DateTime.Now;

                    _logger.Warning(ex, "Error while attempting to open connection. [{ConnectionString}].", connString.GetSafeConnectionString());
                    _logger.Information(ex, "Setting failover delay to {FailoverDelayMinutes} minutes.", connString.FailoverDelay.TotalMinutes);

                    continue;
                }
                finally
                {
                    // Closing a connection that never opened is harmless. A failure to close is
                    // only logged, so the loop goes on to the next string.
                    try
                    {
                        connection.Close();
                    }
                    catch (Exception ex)
                    {
                        _logger.Warning(ex, "Error while attempting to close connection. [{ConnectionString}].", connString.GetSafeConnectionString());
                    }
                }
            }

            // Null when no string returned a DateTime. FailoverConnStrings then keeps the current
            // active string.
            return bestConnString;
        }

        /// <summary>
        /// Reading Data into a DataTable with the given DataAdapter from the given DataSource
        /// </summary>
        public virtual void ReadData(string dataSourceID, string dataAdapterID, DataTable dataTable,
         IDictionary<string, object> parameters, bool acceptChangesDuringFill, CancellationToken cancellationToken)
        {
            // The read runs under the big lock inside a fresh operation. The operation is only
            // disposed, never completed, so its transaction is disposed without a commit.
            lock (DataAccessManager.TheBigLock)
            {
                using (var operation = BeginDataOperation(dataAdapterID, false, cancellationToken))
                {
                    ReadData(dataSourceID, dataTable, parameters, operation, acceptChangesDuringFill);
                }
            }
        }

        /// <summary>
        /// Reading Data into a DataTable with the given DataAdapter from the given DataSource 
        /// using an existing data operation
        /// </summary>
        public virtual void ReadData(
         string dataSourceID, 
         DataTable dataTable,
         IDictionary<string, object> parameters, 
         DataOperation existingOperation)
        {
            // With AcceptChangesDuringFill true, filled rows end Unchanged. The caller owns
            // existingOperation and decides when to complete or dispose it.
            ReadData(dataSourceID, dataTable, parameters, existingOperation, true);
        }

        /// <summary>
        /// Shared core of both public ReadData overloads. It validates the adapter, may run the
        /// failover check, binds the parameters, fills the table and turns provider errors raised
        /// after a cancellation into OperationCanceledException.
        /// </summary>
        private void ReadData(string dataSourceID, DataTable dataTable, IDictionary<string, object> parameters, DataOperation existingOperation, bool acceptChangesDuringFill)
        {
            var dataAdapterId = existingOperation.DataAdapterId;

            // Rebinds all four commands to this operation's connection and transaction before the
            // adapter is used.
            existingOperation.PrepareDataAdapter();
            existingOperation.CancellationToken.ThrowIfCancellationRequested();

            using (LogContext.PushProperty("DataAdapterId", dataAdapterId))
            using (LogContext.PushProperty("Parameters", parameters == null ? "null" : string.Join(", ", parameters.Select(p => $"[{p.Key}:{p.Value}]"))))
            using (LogContext.PushProperty("ConnectionString", ActiveConnString.GetSafeConnectionString()))
            using (var operation = _logger.BeginOperation("Reading {DataAdapterId}", dataAdapterId))
            {

                var dataAdapter = existingOperation.DataAdapter;

                if (dataAdapter is DataAdapter dataAdapterFillChanges)
                {
                    // When false, rows added by Fill keep RowState Added instead of becoming
                    // Unchanged.
                    dataAdapterFillChanges.AcceptChangesDuringFill = acceptChangesDuringFill;
                }

                if (dataAdapter == null)
                {
                    throw new DataAdapterNotFoundException(string.Format("DataAdapter with Id '{0}' cannot be found.", dataAdapterId), dataAdapterId);
                }

                if (dataAdapter.SelectCommand == null)
                {
                    throw new Exception(string.Format("The DataAdapter with Id '{0}' has no Select Command.", dataAdapterId));
                }

                // Supplying fewer values than the select command has parameters throws. Extra
                // values are allowed, and a null dictionary skips the check.
                if (parameters != null && parameters.Count < dataAdapter.SelectCommand.Parameters.Count)
                {
                    throw new ArgumentException("parameters", string.Format("Incorrect number of parameters. Expected {0} but found {1}", dataAdapter.SelectCommand.Parameters.Count, parameters.Count));
                }

                // Failover can change ActiveConnString here. This fill still runs on the
                // connection the operation already bound, so only later operations use the new
                // string.
                if (UpToDateCheckSeconds > 0)
                {
                    if (DateTime.Now.Subtract(_lastUpToDateCheck).TotalSeconds > UpToDateCheckSeconds)
                    {
                        FailoverConnStrings();
                    }
                }

                // The subclass writes the values into the select command; this must happen before
                // Fill runs it.
                SetSelectParameters(dataAdapter, parameters);

                try
                {
                    existingOperation.CancellationToken.ThrowIfCancellationRequested();
                    dataAdapter.Fill(dataTable);
                }
                catch (Exception ex)
                {
                    // A cancellation can surface as a provider exception, for example when the
                    // command is aborted through the cancellation registration. Any such error
                    // after cancellation is rethrown as OperationCanceledException with the
                    // original as inner exception; other errors pass through unchanged.
                    if (existingOperation.CancellationToken.IsCancellationRequested 
                        && !(ex is OperationCanceledException))
                    {
                        throw new OperationCanceledException("Operation Was Canceled", ex, existingOperation.CancellationToken);
                    }
                    
                    throw;
                }

                // Rows.Count covers every row in the table, including rows that were there before
                // this fill.
                operation.Complete("ReturnedRows", dataTable.Rows.Count);
            }
        }

        /// <summary>
        /// Works inside the caller's operation and never commits. The caller must call
        /// existingOperation.Complete() to commit, or dispose it to end the transaction
        /// uncommitted.
        /// </summary>
        public virtual (int added,int modified, int deleted) UpdateData(DataTable dataTable, DataOperation existingOperation)
        {
            using (LogContext.PushProperty("DataAdapterId", existingOperation.DataAdapterId))
            using (LogContext.PushProperty("ConnectionString", ActiveConnString.GetSafeConnectionString()))
            using (_logger.TimeOperation("Updating DataAdapter"))
            {
                existingOperation.PrepareDataAdapter();
                return UpdateDataTable(dataTable, existingOperation.DataAdapter, existingOperation.CancellationToken);
            }
        }

        /// <summary>
        /// Every adapter needs a select command. An update additionally needs insert and update
        /// commands, while a delete command is not required here.
        /// </summary>
        protected DbDataAdapter GetDataAdapter(string dataAdapterID, bool forUpdate)
        {
            if (!_DataAdapters.TryGetValue(dataAdapterID, out var dataAdapter))
                throw new DataAdapterNotFoundException($"DataAdapter with ID [{dataAdapterID}] cannot be found.",
                    dataAdapterID);
            if (dataAdapter.SelectCommand == null)
                throw new Exception($"The DataAdapter with ID [{dataAdapterID}] has no Select Command.");
            if (forUpdate)
            {
                if (dataAdapter.InsertCommand == null)
                    throw new Exception($"The DataAdapter with ID [{dataAdapterID}] has no Insert Command.");
                if (dataAdapter.UpdateCommand == null)
                    throw new Exception($"The DataAdapter with ID [{dataAdapterID}] has no Update Command.");
            }

            return dataAdapter;
        }

        /// <summary>
        /// Updating DataAdapter with the given DataTable accessing DataSourceConfiguration for access to a
        /// ConnString if a Connection is not defined.
        /// </summary>
        /// <param name="dataTable"></param>
        /// <param name="dataAdapterID"></param>
        /// <param name="progressEventHandler"></param>
        /// <param name="cancellationToken"></param>
        /// <returns>The number of rows added, modified and deleted.</returns>
        public virtual (int added,int modified, int deleted) UpdateData(DataTable dataTable, string dataAdapterID, UpdateProgressCallbackEventHandler progressEventHandler, CancellationToken cancellationToken)
        {
            // ProgressInfo is set for the duration of the update and cleared in finally.
            // DataAdapter_RowUpdated reads it while rows are written.
            lock (DataAccessManager.TheBigLock)
            {
                cancellationToken.ThrowIfCancellationRequested();

                using (LogContext.PushProperty("DataAdapterId", dataAdapterID))
                using (LogContext.PushProperty("ConnectionString", ActiveConnString.GetSafeConnectionString()))
                using (_logger.TimeOperation("Updating DataAdapter"))
                {
                    if (ActiveConnString == null)
                    {
                        throw new Exception(String.Format("The DataAdapter with ID [{0}] does not have a valid connection.", dataAdapterID));
                    }

                    try
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        // The total is every row in the table, unchanged rows included, so
                        // progress may not reach the total when only some rows change.
                        ProgressInfo = new ProgressInformation(progressEventHandler, dataTable.Rows.Count);
                        return CoreUpdate(dataTable, dataAdapterID, cancellationToken);
                    }
                    finally
                    {
                        //Cancellation registration disposed in connection
                        ProgressInfo = null;
                    }
                }
            }
        }

        /// <summary>
        /// For every parameter whose SourceColumn names this column, sets DbType to the subclass
        /// mapping of the column's CLR type name (for example "Int32"). It only assigns when the
        /// value differs.
        /// </summary>
        private void FindAndSychronizeParameterTypeWithColumnType(DataColumn column, IDataParameterCollection parameters)
        {
            foreach (IDbDataParameter param in parameters)
            {
                if (param.SourceColumn == column.ColumnName)
                {
                    var convertedType = GetDBType(column.DataType.Name);

                    if (param.DbType != convertedType)
                    {
                        param.DbType = convertedType;
                    }
                }
            }
        }

        /// <summary>
        /// Order matters: validate the adapter, require an active string, get a connection,
        /// register for cancellation, and only then build the operation. The operation's
        /// constructor locks the adapter, opens the connection and begins the transaction. The
        /// caller must dispose the operation or call Complete.
        /// </summary>
        public DataOperation BeginDataOperation(string dataAdapterID, bool forUpdate,
            CancellationToken cancellationToken)
        {
            var dataAdapter = GetDataAdapter(dataAdapterID, forUpdate);
            if (ActiveConnString == null)
                throw new Exception($"The DataAdapter with ID [{dataAdapterID}] does not have a valid connection.");

            var connection = GetActiveConnection() as DbConnection;
            var cancellationRegistration = RegisterForCancellation(dataAdapter, cancellationToken);
            var dataOperation =
                new DataOperation(dataAdapterID, dataAdapter, connection, cancellationRegistration, cancellationToken);
            return dataOperation;
        }

        /// <summary>
        /// Commits only when UpdateDataTable returns normally. An exception skips Complete, and
        /// disposal ends the transaction without a commit.
        /// </summary>
        protected virtual (int added, int modified, int deleted) CoreUpdate(DataTable dataTable, string dataAdapterID,
            CancellationToken cancellationToken)
        {
            using (var operation = BeginDataOperation(dataAdapterID, true, cancellationToken))
            {
                var added = UpdateDataTable(dataTable, operation.DataAdapter, cancellationToken);
                operation.Complete();
                return added;
            }
        }

        /// <summary>
        /// Matches messages of the form "Column X is constrained to be unique.  Value Y is already
        /// present.", with two spaces after the first full stop.
        /// </summary>
        private Regex primaryKeyViolationRegex =
            new Regex(
                "Column .+ is constrained to be unique\\.  Value .+ is already present\\.",
                RegexOptions.Compiled);

        protected virtual bool IsPrimaryKeyViolation(string rowError)
        {
            var primaryKeyViolationRegexMatch = primaryKeyViolationRegex.Match(rowError);
            if (primaryKeyViolationRegexMatch.Success)
            {
                return true;
            }
            // && binds tighter than ||, so this is true when both PRIMARY KEY phrases appear, or
            // when the long duplicate-values message appears on its own.
            if (rowError.IndexOf("Violation of PRIMARY KEY constraint") != -1 &&
                rowError.IndexOf("Cannot insert duplicate key in object") != -1 ||
                rowError.IndexOf(
                    "The changes you requested to the table were not successful because they would create duplicate values in the index, primary key, or relationship.  Change the data in the field or fields that contain duplicate data, remove the index, or redefine the index to permit duplicate entries and try again.") !=
                -1)
            {
                return true;
            }

            return false;
        }

        private Regex concurrencyViolationRegex =
            new Regex(
                "Concurrency violation: the UpdateCommand affected 0 of the expected 1 records\\.",
                RegexOptions.Compiled);

        /// <summary>
        /// Only the exact "affected 0 of the expected 1 records" text matches. A message with other
        /// counts is treated as an ordinary error.
        /// </summary>
        protected virtual bool IsConcurrencyViolation(string rowError)
        {
            var concurrencyErrorMatch = concurrencyViolationRegex.Match(rowError);
            if (concurrencyErrorMatch.Success)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs the update in two passes. Rows rejected for a duplicate key are turned into
        /// modifications and retried, and concurrency violations left after the second pass are
        /// ignored. The counts returned are adjusted to match.
        /// </summary>
        protected (int added, int modified, int deleted) UpdateDataTable(DataTable dataTable,
            DbDataAdapter dataAdapter, CancellationToken cancellationToken)
        {
            int numRowsAdded = 0;
            int numRowsModified = 0;
            int numRowsDeleted = 0;
            // With this set, a failing row gets a RowError instead of stopping the update, and the
            // rows with errors are collected afterwards with GetErrors.
            dataAdapter.ContinueUpdateOnError = true;
            cancellationToken.ThrowIfCancellationRequested();
            // The row states are counted just after this line, before Update runs, because a
            // successful Update accepts changes and resets the states.
            _logger.Verbose("Beginning Update on [{TableName}] of {RowCount} rows", dataTable.TableName, dataTable.Rows.Count);
            (numRowsAdded, numRowsModified, numRowsDeleted) = GetRowStates(dataTable);
            dataAdapter
                .Update(dataTable);
            cancellationToken.ThrowIfCancellationRequested();
            if (dataTable.HasErrors)
            {
                var errorRows = dataTable.GetErrors();
                // Every error row is taken off the added count, whatever its state. For example,
                // 10 added rows of which 3 fail leaves numRowsAdded at 7.
                numRowsAdded -= errorRows.Length;
                _logger.Verbose("[{ErrorCount}] errors occurred during Update. Checking for Primary Key Violations.", errorRows.Length);
                var primaryKeyViolationsReassignedToModification = 0;
                foreach (DataRow errorRow in errorRows)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // AcceptChanges and the empty edit turn a rejected insert into a modification,
                    // so the second Update sends it through the UpdateCommand.
                    if (IsPrimaryKeyViolation(errorRow.RowError))
                    {
                        ++primaryKeyViolationsReassignedToModification;
                        // ReSharper disable once PossibleNullReferenceException 
                        errorRow.AcceptChanges();
                        errorRow.BeginEdit();
                        errorRow.EndEdit(); //ends up with this marked as modified
                    }
                    else
                    {
                        _logger.Information("Update {RowError}. ItemArray: [{Data}].", errorRow.RowError, string.Join(",", errorRow.ItemArray));
                    }
                }
                cancellationToken.ThrowIfCancellationRequested();
                _logger.Verbose("{PrimaryKeyViolationCount} Primary Key Violations found, RowState set to Modified. Doing second Update.", primaryKeyViolationsReassignedToModification);
                // The second pass gets the whole error array. Rows that were not key violations
                // are sent again in whatever state they are in.
                dataAdapter.Update(errorRows);
                cancellationToken.ThrowIfCancellationRequested();
                var concurrencyViolations = 0;
                // Errors left after the second pass are grouped by message. Concurrency violations
                // are only counted, and any other error aborts with a DataException.
                if ( dataTable.HasErrors )
                {
                    errorRows = dataTable.GetErrors();
                    var otherErrors = new Dictionary<string,int>();
                    var numUnignoredErrors = 0;
                    foreach ( DataRow errorRow in errorRows )
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        // Ignore concurrency errors - there's a race condition where paging can continue to prefetch
                        // while the write buffer also writes - so some rows in memory will be already written and the
                        // RowVersion will be different.
                        if ( IsConcurrencyViolation(errorRow.RowError) )
                            ++concurrencyViolations;
                        else
                        {
                            if ( !otherErrors.TryGetValue(errorRow.RowError, out var errorCount) )
                                errorCount = 0;
                            otherErrors[errorRow.RowError] = errorCount + 1;
                            ++numUnignoredErrors;
                        }
                    }
                    if ( concurrencyViolations > 0 )
                        _logger.Verbose("{ConcurrencyViolationCount} Concurrency violations occurred and were ignored while updating {TableName}", concurrencyViolations, dataTable.TableName);
                    if ( otherErrors.Count > 0 ) //then throw the rowerror
                    {
                        // For example, two rows with message A and one with message B give "3 Data
                        // Errors (2/3: [A], 1/3: [B])".
                        var errorString = string.Join(", ", otherErrors.Select(kvp => $"{kvp.Value}/{numUnignoredErrors}: [{kvp.Key}]" ));
                        throw new DataException($"{numUnignoredErrors} Data Errors ({errorString})");
                    }
                }
                // For example, with 5 modified rows, 3 key violations retried and 1 concurrency
                // violation, the result is 5 + 3 - 1 = 7.
                numRowsModified = numRowsModified + primaryKeyViolationsReassignedToModification - concurrencyViolations;
            }
            return (numRowsAdded, numRowsModified, numRowsDeleted);
        }

        /// <summary>
        /// Only Added, Deleted and Modified rows are counted; Unchanged and Detached rows are
        /// ignored.
        /// </summary>
        private static (int added, int modified, int deleted) GetRowStates(DataTable dataTable)
        {
            var numRowsAdded = 0;
            var numRowsModified = 0;
            var numRowsDeleted = 0;
            foreach (DataRow row in dataTable.Rows)
            {
                switch(row.RowState)
                {
                    case DataRowState.Added:
                        ++numRowsAdded;
                        break;
                    case DataRowState.Deleted:
                        ++numRowsDeleted; 
                        break;
                    case DataRowState.Modified:
                        ++numRowsModified;
                        break;
                }
            }
            return (numRowsAdded, numRowsModified, numRowsDeleted);
        }

        /// <summary>
        /// Runs the adapter's delete command once with the given parameters, under the big lock.
        /// Unlike reads and updates, it does not use a DataOperation.
        /// </summary>
        public void DeleteData(string dataAdapterID, IDictionary<string, object> parameters)
        {
            lock (DataAccessManager.TheBigLock)
            {
                using (LogContext.PushProperty("DataAdapterId", dataAdapterID))
                using (LogContext.PushProperty("Parameters", string.Join(", ", parameters)))
                using (LogContext.PushProperty("ConnectionString", ActiveConnString.GetSafeConnectionString()))
                using (_logger.TimeOperation("Deleting DataAdapter"))
                {
                    IDbConnection activeConnection = null;

                    if (!_DataAdapters.TryGetValue(dataAdapterID, out var dataAdapter))
                    {
                        throw new DataAdapterNotFoundException(String.Format("DataAdapter with ID [{0}] cannot be found.", dataAdapterID), dataAdapterID);
                    }

                    if (dataAdapter.DeleteCommand == null)
                    {
                        throw new System.Exception(String.Format("The DataAdapter with ID [{0}] has no Delete Command.", dataAdapterID));
                    }

                    if (ActiveConnString == null)
                    {
                        throw new Exception(String.Format("The DataAdapter with ID [{0}] does not have a valid connection.", dataAdapterID));
                    }

                    // The same count rule as ReadData applies: fewer values than the delete
                    // command's parameters throws, while more values or null pass.
                    if (parameters != null && parameters.Count < dataAdapter.DeleteCommand.Parameters.Count)
                    {
                        throw new ArgumentException("parameters", String.Format("Incorrect number of parameters. Expected [{0}]. Got [{1}].", dataAdapter.DeleteCommand.Parameters.Count, parameters.Count));
                    }

                    // Binds the DeleteCommand to a new connection for the active connection string,
                    // not a DataOperation, so no transaction is started here.
                    activeConnection = dataAdapter.DeleteCommand.Connection = (DbConnection)GetActiveConnection();
                    dataAdapter.DeleteCommand.Transaction = null;

                    SetDeleteParameters(dataAdapter, parameters);

                    // The connection is opened only if it is not already open, and it is closed
                    // afterwards only in that case.
                    var closeAfter = !(activeConnection.State == ConnectionState.Open);
                    if (closeAfter)
                    {
                        activeConnection.Open();
                    }

                    try
                    {
                        dataAdapter.DeleteCommand.ExecuteNonQuery();
                    }
                    finally
                    {
                        if (closeAfter)
                        {
                            activeConnection.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The configured ID doubles as the display text.
        /// </summary>
        public override string ToString()
        {
            return ID;
        }

        /// <summary>
        /// Iterates over all the connection strings testing each to ensure they can be used to
        /// connect to the database. Returns any connection strings that cannot be used to connect.
        /// </summary>
        /// <returns></returns>
        public List<DatabaseTypeConnString> ValidateConnections()
        {
            // Returns null, not an empty list, when every string passes. Failed strings stay in
            // ConnectionStrings; they are only reported.
            List<DatabaseTypeConnString> RemovedConnections = null;

            foreach (var connString in ConnectionStrings)
            {
                // Default strings are only tested. Other strings can trigger the upgrade prompt
                // through TestWithUpgrade.
                bool connectionResult = connString.DefaultConnectionString
                                 ? TestConnectionString(connString)
                                 : TestWithUpgrade(connString);
                if (!connectionResult)
                {
                    if (RemovedConnections == null)
                    {
                        RemovedConnections = new List<DatabaseTypeConnString>();
                    }

                    RemovedConnections.Add(connString);
                }

                // The test may have overwritten the active string's status, so it is set back to
                // Active here.
                if (ActiveConnString != null && connString.Equals(ActiveConnString))
                {
                    connString.Status = DatabaseTypeConnStringStatus.Active;
                }
            }

            return RemovedConnections;
        }

        #region ACTIVE CONNECTION STRING CHANGED EVENT

        public delegate void ActiveConnStringChangedEventHandler(DatabaseTypeConnString e); //The delegate
        public event ActiveConnStringChangedEventHandler ActiveConnStringChanged;

        //Override this function to perform what ever action the DatabaseType wishes to perform
        //when the ActiveConnString is changed.
        protected virtual void OnActiveConnStringChanged(DatabaseTypeConnString e)
        {
            // Handlers run synchronously on the caller's thread. From SetActiveConnString that
            // means they run while the big lock is held.
            if (ActiveConnStringChanged != null)
            {
                ActiveConnStringChanged(e);
            }
        }

        #endregion

        /// <summary>
        /// Used to update the progress bar, if their is one. This is used by the datahandling blocks
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void DataAdapter_RowUpdated(object sender, RowUpdatedEventArgs e)
        {
            try
            {
                // Copying to a local makes the null check and the call use the same instance, even
                // if UpdateData clears ProgressInfo at the same time.
                ProgressInformation progressInfo = ProgressInfo;
                progressInfo?.IncrementProgress();
            }
            catch (Exception exception)
            {
                _logger.Warning(exception, "DataAdapter_RowUpdated Error");
            }
        }

        #region INSTALL/UPDATE DATABASE
        /// <summary>
        /// Opens its own connection and runs the formatted install script without a transaction,
        /// with a progress dialog of 100 steps.
        /// </summary>
        public virtual void InstallDatabase(string connectionString, string databaseName)
        {

            using (var conn = GetConnection(connectionString))
            {
                conn.Open();

                // string.Format puts databaseName wherever the script has {0}. Any other braces in
                // the script must be doubled, or Format throws FormatException.
                var script = string.Format(DatabaseInstallScript, databaseName);
                using (var progressDialog = new Progress(100))
                {
                    // ReSharper disable once AccessToDisposedClosure
                    progressDialog.UpdateProgress(0);
                    // ReSharper disable once AccessToDisposedClosure
                    var progressCallback = new Action<double>(p => progressDialog.UpdateProgress(p));
                    RunScript(script, conn, null, progressCallback);
                }
            }
        }

        public virtual void RunMissingDatabaseVersionScripts(IDbConnection connection, IDbTransaction transaction)
        {
            // A version of -1, meaning not found, selects every script. Scripts run in ascending
            // version order on the caller's connection and transaction.
            var currentVersion = GetDatabaseVersion(connection, transaction);
            var scriptsToRun = VersionScripts
                .Where(kvp => kvp.Key > currentVersion)
                .OrderBy(kvp => kvp.Key)
                .ToList();
            var totalProgress = 0d;

            using (var progressDialog = new Progress(100))
            {
                progressDialog.UpdateProgress(0);
                foreach (var script in scriptsToRun)
                {
                    // Each script's progress is scaled into its share of the total. For example,
                    // with 4 scripts, a report of 100 from the second script gives 25 + 100/4 =
                    // 50.
                    var progress = 0d;
                    // ReSharper disable once AccessToDisposedClosure
                    var progressCallback = new Action<double>(p =>
                    {
                        progress = totalProgress + (p/scriptsToRun.Count);
                        progressDialog.UpdateProgress(progress);
                    });
                    RunScript(script.Value, connection, transaction, progressCallback);
                    // The running total becomes the last value reported by this script, or 0 if
                    // the script never reported progress.
                    totalProgress = progress;
                }
            }
            // After the scripts run, the cached versions are stale, so the cache is cleared and
            // the next GetDatabaseVersion queries again.
            _databaseVersionCache.Clear();
        }

        /// <summary>
        /// Keyed by connection string. Failed lookups (-1) are cached too, and only
        /// RunMissingDatabaseVersionScripts clears the cache.
        /// </summary>
        private readonly Dictionary<string, decimal> _databaseVersionCache = new Dictionary<string, decimal>();
        public decimal GetDatabaseVersion(IDbConnection connection, IDbTransaction transaction)
        {
            // Caching the version is a bit of a hack to somehting that should be fast,
            // but parsing the version does not happen all at the same time in the client.
            if (_databaseVersionCache.TryGetValue(connection.ConnectionString, out var version))
            {
                _logger.Verbose("Using the cached database {Version} for {DatabaseTypeId}", version, ID);
                return version;
            }
            using (var command = CreateDbCommand(VersionCheckSQL, connection, transaction))
            {
                try
                {
                    var result = command.ExecuteScalar();
                    // The cast unboxes, so it only works when the provider returns a boxed
                    // decimal. Any other type throws InvalidCastException, which the catch below
                    // turns into -1.
                    if(result != null && result != DBNull.Value)
                        version = (decimal)result;
                    else
                    {
                        version = -1;
                        _logger.Error("Attempted to get the database version for {DatabaseTypeId}, but the table was empty. This could mean a database upgrade failed.", ID);
                    }
                }
                catch (Exception e)
                {
                    version = -1;
                    _logger.Information(e, "Unable to get the database version for {DatabaseTypeId}, this is expected behaviour on an MMS database or a database not populated by ez2update.", ID);
                }
            }
            // Add throws if another call cached the same connection string in the meantime; the
            // cache itself takes no lock.
            _databaseVersionCache.Add(connection.ConnectionString, version);
            return version;
        }

        /// <summary>
        /// Loaded from the data source row. Raising it raises ExpectedDatabaseVersion even when no
        /// script has that version.
        /// </summary>
        public decimal MinimumVersionRequired { get; set; }

        public decimal ExpectedDatabaseVersion()
        {
            // For example, script keys 1.0, 1.1 and 2.0 with a minimum of 1.5 give 2.0; with no
            // scripts, the result is the minimum, or 0 if the minimum is lower.
            decimal latestVersion = VersionScripts.Any() ? VersionScripts.Keys.Max() : 0;
            return Math.Max(latestVersion, MinimumVersionRequired);
        }

        public bool IsCorrectVersion(IDbConnection connection, IDbTransaction transaction)
        {
            var expectedVersion = ExpectedDatabaseVersion();
            var currentVersion = GetDatabaseVersion(connection, transaction);

            if (currentVersion == -1) //No Version Table, MMS or Not Installed.
            {
                return true;
            }

            // An older version fails the check. A newer version than expected passes.
            return expectedVersion <= currentVersion;
        }

        /// <summary>
        /// Helper method for checking database version and updating if necessary.
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="requireUserConfirmation"></param>
        public virtual void EnsureDatabaseVersionIsCurrent(string connectionString, bool requireUserConfirmation = true)
        {
            // All the scripts run in one transaction, committed only if the inner method reports
            // no failed script. Script errors are caught inside and shown to the user, and the
            // transaction is then disposed without a commit, which rolls it back.
            using (var conn = GetConnection(connectionString))
            {
                conn.Open();
                using (var transaction = conn.BeginTransaction())
                {
                    if (EnsureDatabaseVersionIsCurrent(conn, transaction, requireUserConfirmation))
                        transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Any negative version is treated as not installed and goes through a full install. A
        /// version higher than expected is only reported, never downgraded. Returns false when a
        /// script failed.
        /// </summary>
        protected bool EnsureDatabaseVersionIsCurrent(IDbConnection connection, IDbTransaction transaction, bool requireUserConfirmation = true)
        {
            // currentVersion < 0 covers the -1 returned for a missing or unreadable version. After
            // a decline the method still returns true, and the caller commits an unchanged
            // transaction.
            var currentVersion = GetDatabaseVersion(connection, transaction);
            var expectedVersion = ExpectedDatabaseVersion();
            if (currentVersion < 0)
            {
                var message = $@"Are sure you want to install the tables for the {ID} database to the selected database?";
                if (!requireUserConfirmation || DialogResult.Yes == _userInterface.Show(message, "Install database", MessageBoxButtons.YesNo, MessageBoxIcon.Information))
                {
                    try
                    {
                        _logger.Information("Installing database {ExpectedVersion}", expectedVersion);
                        RunMissingDatabaseVersionScripts(connection, transaction);
                        _userInterface.Show("Tables Successfully Installed", "Install Successful", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e, "Unexpected error");
                        _userInterface.Show($"The following error occurred during the install. No changes were made.\n\nError:\n{e.ToString()}", "Database Install Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }
            }
            else if (currentVersion < expectedVersion)
            {
                // Application.ProductName names the running WinForms application in the upgrade
                // prompt.
                var message = $@"{Application.ProductName} has detected an old version of the {ID} database. Do you want to upgrade this database.";
                if (!requireUserConfirmation || DialogResult.Yes == _userInterface.Show(message, "Upgrade database", MessageBoxButtons.YesNo, MessageBoxIcon.Information))
                {
                    try
                    {
                        _logger.Information("Upgrading database from version {CurrentVersion} to {ExpectedVersion}", currentVersion, expectedVersion);
                        RunMissingDatabaseVersionScripts(connection, transaction);
                        _userInterface.Show("Database Successfully upgraded", "Upgrade Successful", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e, "Unexpected error");
                        _userInterface.Show($"The following error occurred during the upgrade. No changes were made.\n\nError:\n{e.ToString()}", "Database Install Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }
            }
            else if (currentVersion > expectedVersion)
            {
                _logger.Error("Database {CurrentVersion} is greater than the {ExpectedVersion}", currentVersion, expectedVersion);
                _userInterface.Show("You have a version of the database that is newer than the version in the configuration file. Please contact lornelix.", "Logic Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                _logger.Information("Database {CurrentVersion} matches {ExpectedVersion}", currentVersion, expectedVersion);
                _userInterface.Show("Database up to date.", "", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            // True covers success, a declined prompt, a newer database and an up-to-date database.
            // Only a failing script returns false.
            return true;
        }        
        #endregion

        /// <summary>
        /// Ties one adapter to one open connection and an optional transaction for one read or
        /// update. While the operation lives, it holds a Monitor lock on the adapter and keeps the
        /// adapter's batching settings changed. Dispose undoes all of that; Complete commits first
        /// and then disposes.
        /// </summary>
        public class DataOperation : IDisposable
        {

            public string DataAdapterId { get; }
            public DbDataAdapter DataAdapter { get; private set; }

            public CancellationRegistration CancellationRegistration { get; private set; }
            public CancellationToken CancellationToken { get; }
            private DbTransaction Transaction;

            private DbConnection Connection;

            /// <summary>
            /// Guards Dispose(bool) so a second call, such as a using-block dispose after Complete,
            /// does nothing.
            /// </summary>
            bool disposed;
            /// <summary>
            /// The original UpdatedRowSource and CommandTimeout of each command, or null when
            /// batching was not enabled.
            /// </summary>
            Dictionary<DbCommand, (UpdateRowSource source, int timeout)> rowSourcesToRollback;
            internal DataOperation(
                string dataAdapterId,
                DbDataAdapter dataAdapter,
                DbConnection connection,
                CancellationRegistration cancellationRegistration,
                CancellationToken cancellationToken)
            {
                DataAdapterId = dataAdapterId;

                DataAdapter = dataAdapter;

                try
                {
                    // Another thread using the same adapter blocks here until this operation is
                    // disposed. Monitor is re-entrant, so the same thread can take the lock again.
                    Monitor.Enter(DataAdapter);
                    // Batching changes the shared commands, so it is set up under the adapter
                    // lock. If the constructor throws after this, the settings are not restored,
                    // because DisposeManagedResources never runs for a half-built operation.
                    rowSourcesToRollback = EnableBatching(dataAdapter);

                    CancellationRegistration = cancellationRegistration;
                    CancellationToken = cancellationToken;

                    Connection = connection;
                    CancellationRegistration = cancellationRegistration;
                    // Statistics are only enabled for SqlConnection, and only when the manager
                    // asks for them. They are read back during disposal.
                    if (DataAccessManager.ReportSqlConnectionStatistics)
                    {
                        if (Connection is System.Data.SqlClient.SqlConnection sqlConnection) 
                        {
                            sqlConnection.StatisticsEnabled = true;
                        }
                    }
                    Connection.Open();

                    // When a transaction cannot begin, the operation goes on with Transaction
                    // null. PrepareDataAdapter then binds null, and Complete has nothing to
                    // commit.
                    try
                    {
                        Transaction = connection.BeginTransaction();
                    }
                    catch (Exception ex)
                    {
                        DatabaseType._logger.Warning(ex, "Unable to begin transaction.  Update will continue without a transaction");
                        Transaction = null; //no transaction - continue
                    }
                    
                    PrepareDataAdapter();
                }
                catch (Exception)
                {
                    // Releases the adapter lock taken above so a failed construction does not
                    // block other operations. The exception is then rethrown.
                    Monitor.Exit(DataAdapter);
                    throw;
                }
            }

            public void PrepareDataAdapter()
            {
                // Each command that exists is pointed at this operation's connection and
                // transaction. ReadData and UpdateData call this again just before use.
                if (DataAdapter.SelectCommand != null)
                {
                    DataAdapter.SelectCommand.Connection = Connection;
                    DataAdapter.SelectCommand.Transaction = Transaction;
                }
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

            public void Complete()
            {
                // If Commit throws, the operation is still disposed and the exception propagates.
                // A later Dispose call does nothing.
                try
                {
                    if (Transaction != null)
                        Transaction.Commit();
                }
                finally
                {
                    Dispose();
                }
            }

            void Dispose(bool disposing)
            {
                // Repeat calls do nothing. The disposed flag is set only after both cleanup steps
                // finish.
                if (disposed) return;

                if (disposing)
                {
                    DisposeManagedResources();
                }

                DisposeUnmanagedResources();
                disposed = true;
            }

            protected virtual void DisposeManagedResources()
            {
                // The transaction goes first, which ends it without a commit if Complete never
                // ran. Then the connection is closed and disposed, then the cancellation
                // registration. The finally block always restores the adapter and releases its
                // lock, even if an earlier step throws.
                try
                {
                    if (Transaction != null)
                    {
                        Transaction.Dispose();
                        Transaction = null;
                    }

                    if (Connection != null)
                    {
                        if (DataAccessManager.ReportSqlConnectionStatistics)
                        {
                            if (Connection is System.Data.SqlClient.SqlConnection sqlConnection && sqlConnection.StatisticsEnabled)
                            {
                                try 
                                {
                                    // RetrieveStatistics returns a key-value dictionary. Each pair
                                    // is logged as key:value, and a failure here is only logged as
                                    // a warning.
                                    var connectionDictionary = sqlConnection.RetrieveStatistics();
                                    var dictEnumerator = connectionDictionary.GetEnumerator();
                                    List<string> statistics = new List<string>(connectionDictionary.Count);
                                    while (dictEnumerator.MoveNext()) 
                                    {
                                        statistics.Add($"{dictEnumerator.Key}:{dictEnumerator.Value}");
                                    }
                                    DatabaseType._logger.Debug("Connection statistics for data operation on {DataAdapterId}: {Statisitcs}", DataAdapterId, string.Join(", ", statistics));
                                }
                                catch (Exception e) 
                                {
                                    DatabaseType._logger.Warning(e, "Unable to Log connection statistics");
                                }
                            }
                        }
                        // Close is only called on an open connection, while Dispose is always
                        // called.
                        if (Connection.State == ConnectionState.Open)
                            Connection.Close();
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
                    // The batching settings are restored before the lock is released, so the next
                    // holder of the adapter sees its original settings.
                    if (DataAdapter != null)
                    {
                        DisableBatching(DataAdapter, rowSourcesToRollback);
                        Monitor.Exit(DataAdapter);
                        DataAdapter = null;
                    }
                }
            }

            protected virtual void DisposeUnmanagedResources()
            {
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            private Dictionary<DbCommand, (UpdateRowSource, int)> EnableBatching(DbDataAdapter adapter)
            {
                // Oracle batching is only used when EnableOracleUpdateBatching is explicitly true.
                // An unset value counts as false.
                var oracleBatchingWorks = DataAccessManager.EnableOracleUpdateBatching.HasValue && DataAccessManager.EnableOracleUpdateBatching.Value;
                var isOracle = adapter is OracleDataAdapter;
                // A batch size of 1 means no batching: nothing is changed, and null is returned.
                // That covers Oracle without the flag, and any provider when UpdateBatchSize is 1.
                var batchingSize = isOracle && !oracleBatchingWorks
                    ? 1
                    : DataAccessManager.UpdateBatchSize;
                // Enabling batching breaks Oracle update events and means if errors occur in the middle of a batch
                // the data can be partially inserted. The events are too important to disable, and a partially
                // inserted final batch is ignored and updated again by ez2update after it has finished.
                if (batchingSize != 1)
                {
                    DatabaseType._logger.Verbose("Enabling update batching of {BatchSize} rows on {DataAdapter}", batchingSize, DataAdapterId);
                    var originalUpdateRowSources = new Dictionary<DbCommand, (UpdateRowSource,int)>();
                    adapter.UpdateBatchSize = batchingSize;
                    // CommandTimeout is in seconds, so each command gets 60 seconds while batching
                    // is on. The original timeouts are saved first so DisableBatching can put them
                    // back.
                    var updateTimeout = 60;
                    if (adapter.SelectCommand != null)
                    {
                        originalUpdateRowSources.Add(adapter.SelectCommand, (adapter.SelectCommand.UpdatedRowSource, adapter.SelectCommand.CommandTimeout));
                        adapter.SelectCommand.UpdatedRowSource = UpdateRowSource.None;
                        adapter.SelectCommand.CommandTimeout = updateTimeout;
                    }
                    if (adapter.InsertCommand != null)
                    {
                        originalUpdateRowSources.Add(adapter.InsertCommand, (adapter.InsertCommand.UpdatedRowSource, adapter.InsertCommand.CommandTimeout));
                        adapter.InsertCommand.UpdatedRowSource = UpdateRowSource.None;
                        adapter.InsertCommand.CommandTimeout = updateTimeout;
                    }
                    if (adapter.UpdateCommand != null)
                    {
                        originalUpdateRowSources.Add(adapter.UpdateCommand, (adapter.UpdateCommand.UpdatedRowSource, adapter.UpdateCommand.CommandTimeout));
                        adapter.UpdateCommand.UpdatedRowSource = UpdateRowSource.None;
                        adapter.UpdateCommand.CommandTimeout = updateTimeout;
                    }
                    if (adapter.DeleteCommand != null)
                    {
                        originalUpdateRowSources.Add(adapter.DeleteCommand, (adapter.DeleteCommand.UpdatedRowSource, adapter.DeleteCommand.CommandTimeout));
                        adapter.DeleteCommand.UpdatedRowSource = UpdateRowSource.None;
                        adapter.DeleteCommand.CommandTimeout = updateTimeout;
                    }
                    return originalUpdateRowSources;
                }
                return null;
            }

            private void DisableBatching(
                DbDataAdapter adapter,
                Dictionary<DbCommand, (UpdateRowSource, int)> originalUpdateRowSources)
            {
                if (originalUpdateRowSources == null) return;
                DatabaseType._logger.Verbose("Disabling update batching on {DataAdapter}.", DataAdapterId);
                // The batch size goes back to 1 rather than a saved value, while row sources and
                // timeouts come back from the dictionary.
                adapter.UpdateBatchSize = 1;
                if (adapter.SelectCommand != null && originalUpdateRowSources.TryGetValue(adapter.SelectCommand, out var selectSettings))
                {
                    adapter.SelectCommand.UpdatedRowSource = selectSettings.Item1;
                    adapter.SelectCommand.CommandTimeout = selectSettings.Item2;
                }
                if (adapter.InsertCommand != null && originalUpdateRowSources.TryGetValue(adapter.InsertCommand, out var insertSetting))
                {
                    adapter.InsertCommand.UpdatedRowSource = insertSetting.Item1;
                    adapter.InsertCommand.CommandTimeout = insertSetting.Item2;
                }
                if (adapter.UpdateCommand != null && originalUpdateRowSources.TryGetValue(adapter.UpdateCommand, out var updateSetting))
                {
                    adapter.UpdateCommand.UpdatedRowSource = updateSetting.Item1;
                    adapter.UpdateCommand.CommandTimeout = updateSetting.Item2;
                }
                if (adapter.DeleteCommand != null && originalUpdateRowSources.TryGetValue(adapter.DeleteCommand, out var deleteSetting))
                {
                    adapter.DeleteCommand.UpdatedRowSource = deleteSetting.Item1;
                    adapter.DeleteCommand.CommandTimeout = deleteSetting.Item2;
                }
            }

        }

        /// <summary>
        /// Used by GetDatabaseVersion to run VersionCheckSQL on the caller's connection and
        /// transaction.
        /// </summary>
        public abstract DbCommand CreateDbCommand(string sql, IDbConnection connection, IDbTransaction transaction);

        public IUserInterface UserInterface
        {
            get { return _userInterface; }
            set
            {
                _userInterface = value;
                // A null assignment falls back to NullUserInterface.Instance, so _userInterface is
                // never null and the Show calls need no null check.
                if (_userInterface == null)
                    _userInterface = NullUserInterface.Instance;
            }
        }

        private IUserInterface _userInterface = NullUserInterface.Instance;

        /// <summary>
        /// Callers here read the string's Status and ErrorMessage after the call, so
        /// implementations are expected to record the outcome on the object as well as return it.
        /// </summary>
        public abstract bool TestConnectionString(DatabaseTypeConnString connString);
        /// <summary>
        /// BeginDataOperation hands the returned connection to a DataOperation, which disposes it.
        /// DeleteData and LogActiveConnectionDatabaseInfo open the connection themselves.
        /// </summary>
        public abstract IDbConnection GetActiveConnection();
        /// <summary>
        /// FindBestConnString creates this type through its public parameterless constructor and
        /// casts the result to IDbConnection, so the type must have both.
        /// </summary>
        public abstract Type GetConnectionType();
        /// <summary>
        /// Receives a CLR type name such as "Int32" from
        /// FindAndSychronizeParameterTypeWithColumnType.
        /// </summary>
        public abstract DbType GetDBType(string typeName);

        /// <summary>
        /// Called by ReadData just before Fill to copy the dictionary values into the select
        /// command.
        /// </summary>
        public abstract void SetSelectParameters(IDbDataAdapter dataAdapter,
            IDictionary<string, object> parameters);

        /// <summary>
        /// Called by DeleteData after the delete command is bound to its connection and before it
        /// runs.
        /// </summary>
        public abstract void SetDeleteParameters(IDbDataAdapter dataAdapter, IDictionary<string, object> parameters);
        /// <summary>
        /// Causing dataadapter execution to stop when the token is cancelled. May be implemented by just ignoring for ODBC 
        /// since those don't permit cancellations 
        /// </summary>
        /// <param name="dataAdapter"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public abstract CancellationRegistration RegisterForCancellation(IDbDataAdapter dataAdapter,
            CancellationToken cancellationToken);
        /// <summary>
        /// Used by the install and upgrade paths, which open the connection and own it for the
        /// length of the scripts.
        /// </summary>
        public abstract IDbConnection GetConnection(string connectionString);
        /// <summary>
        /// Progress is reported through the callback. RunMissingDatabaseVersionScripts scales each
        /// script's reports into that script's share of the dialog.
        /// </summary>
        public abstract void RunScript(string script, IDbConnection connection, IDbTransaction transaction, Action<double> progressCallback);

        /// <summary>
        /// Called once for each configured adapter row while the constructor runs.
        /// </summary>
        public abstract DbDataAdapter CreateDataAdapter(DataAccessManagerConfig.DataAdapterRow dataAdapterRow);
    }

}
