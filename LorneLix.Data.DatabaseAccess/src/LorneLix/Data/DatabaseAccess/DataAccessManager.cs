/*
 * Loads database settings and routes data calls to the right database. LoadSettings reads a
 * required XML config file, an optional user settings file whose connection strings are decrypted,
 * and optional web default settings. From these it builds DataSource objects with MSSQL or Oracle
 * database types, picks their active connection strings, and maps every data adapter ID to the one
 * data source that owns it. ReadData, UpdateData and DeleteData look up that mapping and pass the
 * work to the data source's active database type. Status and connection changes from the sources
 * are relayed as static events, and the resolved settings are encrypted and saved back when the
 * load ends.
 */
#define TRACE
using LorneLix.Data.DatabaseAccess.EventArgs;
using LorneLix.Data.DatabaseAccess.Exceptions;
using LorneLix.Data.DatabaseAccess.Interfaces;
using LorneLix.Net.Http;
using Serilog;
using Serilog.Filters;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using static LorneLix.Data.DatabaseAccess.DatabaseType;

namespace LorneLix.Data.DatabaseAccess
{
    public static class DataAccessManager
    {
        private static readonly ILogger _logger = Log.ForContext(typeof(DataAccessManager));

        public static bool? EnableOracleUpdateBatching = null;
        public static int UpdateBatchSize = 10;
        public static bool ReportSqlConnectionStatistics = false;

        #region properties


        /// <summary>
        /// ClearSettings, LoadSettings, SaveSettings, ReadData, UpdateData and DeleteData all lock
        /// on this object, so these calls run one at a time across threads. Because the object is
        /// public, outside code can lock on it too and join the same order.
        /// </summary>
        public static object TheBigLock = new object();

        /// <summary>
        /// When true, Interface returns null, so ProductImage only stores the file and SetupForm
        /// gets a null interface.
        /// </summary>
        public static bool UseWebDatabase = false;

        /// <summary>
        /// Stored by each LoadSettings call and reused by ReloadSettings. SetSessionInfo forwards
        /// to whatever callback the latest load supplied.
        /// </summary>
        private static Action<string, string> _recordSessionInformation;

        /// <summary>
        /// Passes the key and value straight to the callback captured by LoadSettings, so it
        /// depends on a load having stored one.
        /// </summary>
        internal static void SetSessionInfo(string key, string value)
        {
            _recordSessionInformation(key, value);
        }

        /// <summary>
        /// Keyed by DataSourceID from the config file. ClearSettings replaces it with a new empty
        /// dictionary, and LoadSettings refills it.
        /// </summary>
        public static  IDictionary<string, DataSource> DataSources { get; private set; }
        /// <summary>
        /// Set at the start of each LoadSettings. Mode.Single makes the load remove every
        /// connection string except the active one.
        /// </summary>
        public static Mode Mode { get; private set; }

        /// <summary>
        /// Builds a new wrapper over the current DataSources and Mode on every get, unless
        /// UseWebDatabase is set.
        /// </summary>
        public static DataAccessManagerInterface Interface
        {
            get
            {
                if (UseWebDatabase)
                    return null;
                else
                    return new DataAccessManagerInterface(DataSources, Mode);
            }
        }

        /// <summary>
        /// Maps each data adapter ID to the single DataSource whose database types define it.
        /// LoadSettings rejects an ID that two different sources share, and every read, update and
        /// delete resolves its adapter here. The map is filled only by a load.
        /// </summary>
        private static Dictionary<string, DataSource> _DataAdapterMappings;

        private static FileInfo _ProductImage = null;

        public static FileInfo ProductImage
        {
            get { return _ProductImage; }
            set
            {
                _ProductImage = value;
                // The logo load goes through Interface, which is null when UseWebDatabase is true,
                // so in that mode only the field is assigned.
                Interface?.LoadLogoFromFile(_ProductImage);
            }
        }

        /// <summary>
        /// SettingsFile and ConfigFile are recorded by LoadSettings, and ReloadSettings reuses
        /// them.
        /// </summary>
        public static FileInfo SettingsFile { get; private set; }
        public static FileInfo ConfigFile { get; private set; }
        /// <summary>
        /// Set only when a load is given a non-null web database file. The shorter LoadSettings
        /// overloads pass this value back in as that file.
        /// </summary>
        public static FileInfo DefaultSettingsFile { get; private set; }

        /// <summary>
        /// Used to open the configuration form during a LoadSettings call, if necessary.
        /// </summary>
        public static IWin32Window DialogOwner { get; set; }

        /// <summary>
        /// When true, connection validation runs with NullUserInterface. A load that ends with a
        /// data source needing setup then throws InvalidConfigurationException instead of showing
        /// SetupForm.
        /// </summary>
        public static bool SuppressSetupDuringLoad { get; set; }

        #endregion

        #region public methods

        /// <summary>
        /// Detaches this class's handlers from the old data sources before it replaces the
        /// collections, so discarded sources no longer raise the static events. It also empties the
        /// adapter map, so lookups fail until the next load.
        /// </summary>
        public static void ClearSettings()
        {
            lock (TheBigLock)
            {
                if (DataSources != null)
                {
                    foreach (var entry in DataSources)
                    {
                        entry.Value.StatusChanged -= new DataSource.StatusChangedHandler(dataSource_StatusChanged);
                        entry.Value.ActiveDBTypeConnStringChanged -= ds_ActiveDBTypeConnStringChanged;
                    }
                }

                DataSources = new Dictionary<string, DataSource>();
                _DataAdapterMappings = new Dictionary<string, DataSource>();
            }
        }

        /// <summary>
        /// Reuses the web defaults file from the previous load, which is null if none was ever
        /// given.
        /// </summary>
        public static void LoadSettings(FileInfo configFile, FileInfo settingsFile, Mode mode, Action<string, string> recordSessionInformation)
        {
            LoadSettings(configFile, settingsFile, DefaultSettingsFile, mode, recordSessionInformation);
        }

        /// <summary>
        /// Runs a full load with data source validation turned on.
        /// </summary>
        public static void LoadSettings(FileInfo configFile, FileInfo settingsFile, FileInfo webDatabaseFile, Mode mode, Action<string, string> recordSessionInformation)
        {
            LoadSettings(configFile, settingsFile, webDatabaseFile, mode, false, recordSessionInformation);
        }

        /// <summary>
        /// Tries to set the active connection string of a database type based upon the four options we have here:
        /// 1) The connection string id from the settings file exists in the config file and is valid.
        /// 2) The connection string id from the settings file exists in the config file and is invalid.
        /// 3) The connection string id from the settings file does NOT exist in the config file.
        /// 4) There is no connection string specified in the settings file.
        /// Failing all these tests an error will be logged and the Active Connection will remain null.
        /// </summary>
        /// <param name="databaseType">The database type on which to set active connection strings.</param>
        /// <param name="activeConnectionStringID">The id of the connection string to attempt to use as active.</param>
        private static void TryToLoadActiveConnectionString(DatabaseType databaseType, string activeConnectionStringID)
        {
            // Empty-ID path: the first listed string is tried as the active one. If the type has
            // no strings at all, nothing is changed.
            if (string.IsNullOrEmpty(activeConnectionStringID))
            {
                if (databaseType.ConnectionStrings.Count > 0)
                {
                    _logger.Information("There was no Active Connection String in the Settings. Setting Active Connection String to first in list.");
                    var conn = databaseType.ConnectionStrings[0];
                    try
                    {
                        _logger.Information("Setting Active Connection String for {DatabaseType} to {ConnectionStringId}", databaseType.ID, conn.ID);
                        databaseType.SetActiveConnString(conn);
                    }
                    catch (Exception ex)
                    {
                        // Only the not-found and invalid exceptions are absorbed, by clearing the
                        // active string. Any other exception leaves LoadSettings.
                        if (ex is DatabaseTypeConnStringNotFoundException || ex is DatabaseTypeConnStringInvalidException)
                        {
                            _logger.Warning(ex, "Could not set active connection string for {DatabaseType} to {ConnectionStringId} ({ConnectionString})", databaseType.ID, conn.ID, conn.GetSafeConnectionString());
                            databaseType.SetActiveConnString(null);
                        }
                        else
                            throw;
                    }
                }
            }
            else
            {
                //Get this Connection String in the settings file
                try
                {
                    //The connection string might be in the config file, so we need to look it up.
                    var activeConnString = databaseType.GetConnStringByID(activeConnectionStringID);
                    _logger.Information("Setting Active Connection String for {DatabaseTypeId} to {ConnectionStringId}", databaseType.ID, activeConnString.ID);
                    databaseType.SetActiveConnString(activeConnString);
                }
                catch (Exception ex)
                {
                    // Fallback path. If the ID is absent or invalid, the first string in list
                    // order with Ok status that can be set becomes active. Example: A is Error, B
                    // is Ok but throws invalid, C is Ok. B is tried and fails, then C becomes
                    // active. If no string has Ok status, the active string stays as it was before
                    // this call.
                    if (ex is DatabaseTypeConnStringNotFoundException || ex is DatabaseTypeConnStringInvalidException)
                    {
                        _logger.Warning(ex, "Could not set Active Connection String with {ActiveConnectionStringId}", activeConnectionStringID);

                        //The connection string is either 1) not in the config file or 2) not valid. Get a default.
                        _logger.Information("Attempting to set Active Connection String to first VALID connection string in list.");
                        foreach (var connString in databaseType.ConnectionStrings)
                        {
                            if (connString.Status == DatabaseTypeConnStringStatus.Ok)
                            {
                                try
                                {
                                    databaseType.SetActiveConnString(connString);
                                    break; //Don't try any more.
                                }
                                catch (Exception ex2)
                                {
                                    if (ex2 is DatabaseTypeConnStringNotFoundException || ex2 is DatabaseTypeConnStringInvalidException)
                                    {
                                        _logger.Information(ex2, "Could not set Active Connection to {ConnectionStringId} : {ConnectionString}", connString.ID, connString.GetSafeConnectionString());
                                    }
                                    else
                                        throw;
                                }
                                // Reached only when SetActiveConnString threw one of the two known
                                // exceptions, because success breaks out of the loop. The active
                                // string is reset to null before the next candidate is tried, so
                                // it ends null if every candidate fails.
                                databaseType.SetActiveConnString(null);
                            }
                        }
                    }
                    else
                        throw;
                }
            }
        }

        /// <summary>
        /// This method simply reloads the settings on file; 
        /// The same settings file, same mode and settings function will be used. 
        /// </summary>
        public static void ReloadSettings()
        {
            // Uses the four-argument overload, so the previous web defaults file is reused and
            // data source validation runs again.
            LoadSettings(ConfigFile, SettingsFile, Mode, _recordSessionInformation);
        }

        /// <summary>
        /// Full load. It clears the old state, parses the files, and builds every data source with
        /// its database types, connection strings, status and active type. It then checks adapter
        /// IDs, wires events, shows setup if needed, and saves the result. Each data source from
        /// the config file is added in config order.
        /// </summary>
        public static void LoadSettings(FileInfo configFile, FileInfo settingsFile, FileInfo webDatabaseFile, Mode mode, bool skipDataSourceValidation, Action<string, string> recordSessionInformation)
        {
            // ClearSettings takes the lock on its own, before this method takes it.
            ClearSettings();
            _recordSessionInformation = recordSessionInformation;

            lock (TheBigLock)
            {
                _logger.Information("Loading DAM config from {ConfigurationFile}, settings from {SettingsFile} ", configFile, settingsFile);
                //If the web db select is null, don't load it.

                DataAccessManagerSettings webDb = null;


                // This interface is used only while ValidateConnections runs, and only for types
                // that have user settings. Message boxes are shown only when setup during load is
                // allowed.
                IUserInterface interf = NullUserInterface.Instance;

                if (!SuppressSetupDuringLoad)
                {
                    interf = new MessageBoxUserInterface(DialogOwner);
                }

                // Set before the data sources are built, because the Single-mode trimming below
                // reads this property.
                Mode = mode;


                #region Get the Configuration FIle

                // The config file is required. Any failure to open or parse it becomes a
                // DataAccessManagerConfigException and ends the load. It fails before any data
                // source is created, but after the old state has been cleared.
                DataAccessManagerConfig config = new DataAccessManagerConfig() { Locale = CultureInfo.InvariantCulture };
                FileStream fStream = null;
                configFile.Refresh();
                try
                {
                    fStream = configFile.OpenRead();
                    config.ReadXml(fStream);
                }
                catch (Exception ex)
                {
                    throw new DataAccessManagerConfigException("The DataAccessManager configuration file at [" + configFile.FullName + "] could not be parsed.", ex);
                }
                finally
                {
                    if (fStream != null)
                        fStream.Close();
                }
                // Recorded only after a successful parse.
                ConfigFile = configFile;


                #endregion

                #region Get the Settings FIle

                // The settings file is optional. If it is absent, an empty settings set is used,
                // and every data source then takes its values from the web defaults or falls into
                // Error.
                DataAccessManagerSettings settings = new DataAccessManagerSettings() { Locale = System.Globalization.CultureInfo.InvariantCulture };
                settingsFile.Refresh();
                if (settingsFile.Exists)
                {
                    FileStream fsStream = null;

                    try
                    {
                        fsStream = settingsFile.OpenRead();
                        settings.ReadXml(fsStream);
                        foreach (var connString in settings.ConnectionStrings)
                        {
                            // Strings are stored encrypted by SaveSettings by default, so each one
                            // is decrypted here. A failure while reading or decrypting discards
                            // the whole settings set and continues with an empty one.
                            connString.ConnectionString = Encryption.Decrypt(connString.ConnectionString);
                        }
                    }
                    catch (Exception ex)
                    {
                        settings = new DataAccessManagerSettings();
                        _logger.Warning(ex, "Could not load Settings {File}", settingsFile.FullName);
                    }
                    finally
                    {
                        if (fsStream != null)
                            fsStream.Close();
                    }
                }
                // Recorded even when the file does not exist, so the save at the end of the load
                // creates it.
                SettingsFile = settingsFile;

                #endregion

                // Web defaults are optional. Unlike the settings file, their connection strings
                // are not passed through Decrypt.
                if (webDatabaseFile != null)
                {
                    #region Get the web DB FIle

                    webDb = new DataAccessManagerSettings() { Locale = System.Globalization.CultureInfo.InvariantCulture };
                    webDatabaseFile.Refresh();
                    if (webDatabaseFile.Exists)
                    {
                        FileStream webStream = null;
                        try
                        {
                            webStream = webDatabaseFile.OpenRead();
                            webDb.ReadXml(webStream);
                        }
                        catch (Exception ex)
                        {
                            webDb = new DataAccessManagerSettings();
                            _logger.Warning(ex, "Could not load DAM Web Settings {File}", webDatabaseFile.FullName);
                        }
                        finally
                        {
                            if (webStream != null)
                                webStream.Close();
                        }
                    }
                    // Assigned even if the file does not exist, so later reloads look for it
                    // again.
                    DefaultSettingsFile = webDatabaseFile;

                    #endregion 
                }

                #region Check for new DataSources

                // For each configured data source, its user settings row and web defaults row are
                // found by the same DataSourceID. Either row may be missing.
                foreach (DataAccessManagerConfig.DataSourcesRow dsRow in config.DataSources)
                {
                    DataAccessManagerSettings.DataSourceSettingsRow dsSettingRow = settings.DataSourceSettings.FindByDataSourceID(dsRow.DataSourceID);
                    DataAccessManagerSettings.DataSourceSettingsRow webDSSettingRow = null;
                    if (webDb != null)
                    {
                        webDSSettingRow = webDb.DataSourceSettings.FindByDataSourceID(dsRow.DataSourceID);
                    }

                    Dictionary<string, DatabaseType> dbTypes = new Dictionary<string, DatabaseType>();
                    foreach (DataAccessManagerConfig.DatabaseTypesRow dbTypeRow in dsRow.GetDatabaseTypesRows())
                    {
                        DatabaseType dbType = null;
                        // The type name is matched without regard to case. Any value other than
                        // mssql or oracle leaves dbType null, so that type is skipped and never
                        // added to the source.
                        switch (dbTypeRow.DBType.ToLower())
                        {
                            case "mssql":
                                dbType = new MSSQLDatabase(dbTypeRow);
                                break;
                            case "oracle":
                                dbType = new OracleDatabase(dbTypeRow);
                                break;
                        }

                        // Web defaults are applied first. Their strings are added before the
                        // user's strings, and one may become active before the user settings are
                        // looked at.
                        if (webDSSettingRow != null && dbType != null)
                        {
                            DataAccessManagerSettings.DatabaseTypeSettingsRow webDBSettingsRow = null;
                            foreach (DataAccessManagerSettings.DatabaseTypeSettingsRow dbTypeSettingRow in webDSSettingRow.GetDatabaseTypeSettingsRows())
                            {
                                if (dbTypeSettingRow.DatabaseTypeID == dbTypeRow.DatabaseTypeID)
                                {
                                    webDBSettingsRow = dbTypeSettingRow;
                                    break;
                                }
                            }
                            if (webDBSettingsRow != null)
                            {
                                DatabaseTypeConnString webActiveConn = null;
                                foreach (DataAccessManagerSettings.ConnectionStringsRow connStringRow in webDBSettingsRow.GetConnectionStringsRows())
                                {
                                    DatabaseTypeConnString connString = new DatabaseTypeConnString(connStringRow.ConnectionStringID, connStringRow.ConnectionString, true);
                                    try
                                    {
                                        dbType.AddConnString(connString);
                                        // The first web string that is added without an error
                                        // becomes the candidate. A string that fails to add is
                                        // only logged and dropped.
                                        if (webActiveConn == null)
                                        {
                                            webActiveConn = connString;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        _logger.Error(ex, "Unexpected Error");
                                        // Simply discard the connection; if the active connection can't be set, then it doesn't matter.
                                    }
                                }

                                // The web candidate becomes active only if nothing is active yet
                                // and a live connection test passes.
                                if (dbType.GetActiveConnection() == null && webActiveConn != null && dbType.TestConnectionString(webActiveConn))
                                {
                                    dbType.SetActiveConnString(webActiveConn);
                                }
                            }
                        }

                        // User settings are applied next. Each stored string is added, and an add
                        // failure or an Error status is logged without stopping the load.
                        if (dsSettingRow != null && dbType != null)
                        {
                            DataAccessManagerSettings.DatabaseTypeSettingsRow dbSettingsRow = null;
                            foreach (DataAccessManagerSettings.DatabaseTypeSettingsRow dbTypeSettingRow in dsSettingRow.GetDatabaseTypeSettingsRows())
                            {
                                if (dbTypeSettingRow.DatabaseTypeID == dbTypeRow.DatabaseTypeID)
                                {
                                    dbSettingsRow = dbTypeSettingRow;
                                    break;
                                }
                            }
                            if (dbSettingsRow != null)
                            {

                                foreach (DataAccessManagerSettings.ConnectionStringsRow connStringRow in dbSettingsRow.GetConnectionStringsRows())
                                {
                                    DatabaseTypeConnString connString = new DatabaseTypeConnString(connStringRow.ConnectionStringID, connStringRow.ConnectionString);
                                    _logger.Information("Adding Connection String {ConnectionStringId} to {DatabaseType} with value {ConnectionString}", connString.ID, dbType.ID, connString.GetSafeConnectionString());
                                    try
                                    {
                                        dbType.AddConnString(connString);
                                    }
                                    catch (Exception ex)
                                    {
                                        _logger.Warning(ex, "Error Adding Connection String {ConnectionStringId} to {DatabaseType} with value {ConnectionString}", connString.ID, dbType.ID, connString.GetSafeConnectionString());
                                    }

                                    if (connString.Status == DatabaseTypeConnStringStatus.Error)
                                    {
                                        _logger.Warning("Connection string {ConnectionStringId} is in error. Error is {ErrorMessage}. {ConnectionString}", connString.ID, connString.ErrorMessage, connString.GetSafeConnectionString());
                                    }
                                }

                                // The type's interface is swapped only for validation. The finally
                                // block restores it even if ValidateConnections throws.
                                var oldUI = dbType.UserInterface;
                                try
                                {
                                    dbType.UserInterface = interf;
                                    dbType.ValidateConnections();
                                }
                                finally
                                {
                                    dbType.UserInterface = oldUI;
                                }

                                // A null column value sends TryToLoadActiveConnectionString down
                                // its first-string path.
                                string activeConnectionStringID = dbSettingsRow.IsActiveConnectionStringIDNull() ? null : dbSettingsRow.ActiveConnectionStringID;
                                TryToLoadActiveConnectionString(dbType, activeConnectionStringID);
                                // In Single mode, only the active string is kept. If no string
                                // became active, none is removed.
                                if (Mode == Mode.Single)
                                {
                                    //If this is not the active connection string, just delete it.
                                    if (dbType.ConnectionStrings.Count > 1 && dbType.ActiveConnString != null)
                                    {
                                        // Strings to drop are collected first and removed
                                        // afterward, so the collection is not changed while it is
                                        // being enumerated. Example: A is Active, B and C are not,
                                        // so B and C are removed.
                                        List<DatabaseTypeConnString> connStringsToDelete = new List<DatabaseTypeConnString>();
                                        foreach (DatabaseTypeConnString connString in dbType.ConnectionStrings)
                                        {
                                            if (connString.Status != DatabaseTypeConnStringStatus.Active)
                                            {
                                                connStringsToDelete.Add(connString);
                                            }
                                        }
                                        foreach (DatabaseTypeConnString connString in connStringsToDelete)
                                        {
                                            dbType.RemoveConnString(connString);
                                        }
                                    }
                                }
                            }
                        }
                        // Only recognized types are kept, so a source can end up with fewer types
                        // than its config lists.
                        if (dbType != null)
                            dbTypes.Add(dbTypeRow.DatabaseTypeID, dbType);
                    }
                    DataSource newDs = new DataSource(dsRow.DataSourceID, dsRow.Name, dsRow.Description, dbTypes);
                    // Status comes from the user settings row first, then from the web row, and
                    // otherwise is Error. Enum.Parse ignores case. Status text that matches no
                    // DataSourceStatus value throws ArgumentException out of the load.
                    if (dsSettingRow != null)
                    {
                        newDs.Status = (DataSourceStatus)Enum.Parse(typeof(DataSourceStatus), dsSettingRow.DataSourceStatus, true);
                    }
                    else if (webDSSettingRow != null)
                    {
                        newDs.Status = (DataSourceStatus)Enum.Parse(typeof(DataSourceStatus), webDSSettingRow.DataSourceStatus, true);
                    }
                    else
                    {
                        newDs.Status = DataSourceStatus.Error;
                        newDs.ErrorMessage = "This Data Source has not yet been configured. Please configure this Data Source with appropriate settings.";
                    }

                    //Now we can assert the active database
                    if (newDs.Status != DataSourceStatus.Ignored && newDs.Status != DataSourceStatus.Error)
                    {
                        try
                        {
                            // The row that supplied the status also supplies the active type ID.
                            // The web row is non-null here, because when both rows are missing the
                            // status is Error and this block is skipped.
                            var dbTypeID = dsSettingRow != null
                                ?
                                    dsSettingRow.ActiveDatabaseTypeID
                                :
                                webDSSettingRow.ActiveDatabaseTypeID;

                            newDs.SetDatabaseTypeAsActive(dbTypeID, skipDataSourceValidation);
                        }
                        catch (DatabaseTypeNotFoundException)
                        {
                            newDs.Status = DataSourceStatus.Error;
                            newDs.ErrorMessage = "The ActiveDatabaseTypeID in the settings file is not in the collection.";
                        }
                    }

                    if (newDs.Status == DataSourceStatus.Ignored)
                    {
                        _logger.Warning("The {DataSource} is ignored. Ignored data sources do not function for either read or write operations.", newDs.ID);
                    }

                    // Gathers the adapter IDs from every database type, so an ID repeats once per
                    // type. Example: types MSSQL and Oracle each defining X and Y give X, Y, X, Y.
                    List<string> myDataAdapters = new List<string>();
                    foreach (var dbType in newDs.DatabaseTypes)
                    {
                        DatabaseType databaseType = dbType.Value;
                        foreach (KeyValuePair<string, DbDataAdapter> entry in databaseType.DataAdapters)
                        {
                            try
                            {
                                myDataAdapters.Add(entry.Key);
                            }
                            catch
                            {
                            }
                        }
                    }


                    // Every type of the source must define every gathered ID with a non-null
                    // adapter. Otherwise the load ends with a config exception, so any type can be
                    // made active without losing adapters.
                    foreach (var dbType in newDs.DatabaseTypes)
                    {
                        DatabaseType dbType1 = dbType.Value;
                        #region Ensure the identity of the Data Adapters is the same

                        foreach (string dataAdapterId in myDataAdapters)
                        {
                            DbDataAdapter adapter;
                            if (!dbType1.DataAdapters.TryGetValue(dataAdapterId, out adapter) || adapter == null)
                            {
                                throw new DataAccessManagerConfigException("The DatabaseTypes under DataSource [" + newDs.ID + "] do not all have the same DataAdapters. DatabaseType [" + dbType1.ID + "] was missing DataAdapterID [" + dataAdapterId + "].");
                            }
                        }

                        #endregion
                    }

                    #region Check to see if any new data adapters aren't already used by something else


                    // A repeated ID that already maps to this same source is accepted, as with the
                    // second X in the example above. The same ID under a different source ends the
                    // load.
                    foreach (string dataAdapterId in myDataAdapters)
                    {
                        DataSource existing;
                        if (!_DataAdapterMappings.TryGetValue(dataAdapterId, out existing))
                        {
                            _DataAdapterMappings.Add(dataAdapterId, newDs);
                        }
                        else
                        {
                            if (existing.ID != newDs.ID)
                            {
                                throw new DataAccessManagerConfigException("The DataSources [" + newDs.ID + "] and [" + existing.ID + "] have DataAdapters with the same ID [" + dataAdapterId + "].");
                            }
                        }
                    }


                    #endregion


                    // Dictionary.Add throws if the config lists one DataSourceID twice.
                    DataSources.Add(dsRow.DataSourceID, newDs);

                    //Now we've added this data source to the list, let's register for changes
                    //but we need to do it through a method that allows us to handle all the events.
                    newDs.StatusChanged += new DataSource.StatusChangedHandler(dataSource_StatusChanged);
                    // Raised once right away, so listeners learn the initial status of each new
                    // source.
                    doDataSourceStatusChanged(newDs);
                }

                #endregion

                // Setup is needed if any source ends in a status other than Ok, Ignored or
                // Incomplete. This includes the Error given to sources without settings.
                bool needToSetup = false;
                foreach (DataSource ds in DataSources.Values)
                {
                    if (ds.Status != DataSourceStatus.Ok && ds.Status != DataSourceStatus.Ignored && ds.Status != DataSourceStatus.Incomplete)
                    {
                        needToSetup = true;
                    }
                }

                //Finally, after all data sources are gathered, register for connection changes.
                foreach (DataSource ds in DataSources.Values)
                {
                    ds.ActiveDBTypeConnStringChanged += ds_ActiveDBTypeConnStringChanged;
                    // Active strings chosen during the load were set before this handler was
                    // attached. This explicit event reports them to listeners.
                    if (ds.ActiveDatabaseType?.ActiveConnString != null)
                    {
                        doActiveConnectionStringChanged(ds, ds.ActiveDatabaseType.ActiveConnString);
                    }
                }

                // Raised once per load, after every source is built and wired.
                OnDataSourcesChanged(DataSources);

                if (needToSetup)
                {
                    if (SuppressSetupDuringLoad)
                    {
                        throw new InvalidConfigurationException("The DataAccessManager requires configuration, but SupressSetupDuringLoad was set to true.");
                    }
                    // The form is given Interface, which is null when UseWebDatabase is true.
                    // Cancelling throws, so the save below is skipped and the settings file is
                    // left as it was.
                    using (SetupForm f = new SetupForm(Interface))
                    {
                        if (f.ShowDialog(DialogOwner) == DialogResult.Cancel)
                        {
                            throw new InvalidConfigurationException("The DataAccessManager configuration was canceled.");
                        }
                    }
                }

                // Writes the resolved state back to the same file. This keeps any fallback active
                // strings and any Single-mode removals made during the load.
                SaveSettings(settingsFile);
            }
        }

        /// <summary>
        /// Rebuilds a fresh settings set from the current DataSources and writes it over the file.
        /// Only sources that are Ignored, or that have an active type with Ok or Incomplete status,
        /// are written. A source in Error is dropped and falls back to web defaults or Error on the
        /// next load.
        /// </summary>
        public static void SaveSettings(FileInfo settingsFile, bool encryptConnectionStrings = true)
        {
            lock (TheBigLock)
            {
                DataAccessManagerSettings settings = new DataAccessManagerSettings();

                foreach (var dataSource in DataSources)
                {
                    DataSource ds = dataSource.Value;
                    if (ds != null && ((ds.ActiveDatabaseType != null && (ds.Status == DataSourceStatus.Incomplete || ds.Status == DataSourceStatus.Ok)) || ds.Status == DataSourceStatus.Ignored))
                    {
                        DataAccessManagerSettings.DataSourceSettingsRow dsRow =
                            settings.DataSourceSettings.NewDataSourceSettingsRow();
                        // An Ignored source without an active type is written with the text NULL
                        // as its type ID.
                        dsRow.ActiveDatabaseTypeID = ds.ActiveDatabaseType != null ? ds.ActiveDatabaseType.ID : "NULL";
                        dsRow.DataSourceID = ds.ID;
                        dsRow.DataSourceStatus = ds.Status.ToString();

                        settings.DataSourceSettings.AddDataSourceSettingsRow(dsRow);

                        foreach (var databaseType in ds.DatabaseTypes)
                        {
                            DatabaseType databaseTypeValue = databaseType.Value;
                            // A type with no active string is written with a null active ID. The
                            // next load then takes its first-string path.
                            DataAccessManagerSettings.DatabaseTypeSettingsRow dbRow = settings.DatabaseTypeSettings.AddDatabaseTypeSettingsRow(
                                databaseTypeValue.ID, databaseTypeValue.ActiveConnString?.ID, dsRow);

                            foreach (DatabaseTypeConnString connString in databaseTypeValue.ConnectionStrings)
                            {
                                // Strings marked as default connection strings are not written, so
                                // only the user's own strings end up in the file.
                                if (!connString.DefaultConnectionString)
                                {
                                    settings.ConnectionStrings.AddConnectionStringsRow(connString.ID, connString.ConnectionString, dbRow);
                                }
                            }
                        }
                    }
                }

                // Encryption runs after the rows are built, so only the file gets cipher text.
                // LoadSettings always passes stored strings through Decrypt, so a file saved with
                // false is read back through that same step.
                if (encryptConnectionStrings)
                {
                    foreach (DataAccessManagerSettings.ConnectionStringsRow connStringRow in settings.ConnectionStrings)
                    {
                        connStringRow.ConnectionString = Encryption.Encrypt(connStringRow.ConnectionString);
                    }
                }

                // A write failure is logged and shown in a message box but not thrown, so callers,
                // including LoadSettings, continue as if the save had worked.
                try
                {
                    if (!settingsFile.Directory.Exists)
                    {
                        settingsFile.Directory.Create();
                    }
                    settings.WriteXml(settingsFile.FullName, XmlWriteMode.IgnoreSchema);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Failed to save settings to {File}", settingsFile.FullName);
                    MessageBox.Show(ex.Message);
                }
            }
        }

        #region ReadData

        /// <summary>
        /// Executes the query (either custom sql or a stored procedure) that was passed in.
        /// </summary> 
        public static void ReadData(DataTable dataTable, IDictionary<string, object> parameters, DataOperation existingOperation)
        {
            lock (TheBigLock)
            {
                string dataAdapterId = existingOperation.DataAdapterId;

                existingOperation.CancellationToken.ThrowIfCancellationRequested();

                DataSource ds;
                if (!_DataAdapterMappings.TryGetValue(dataAdapterId, out ds))
                {
                    throw new DataAdapterNotFoundException("The DataAdapter with ID [" + dataAdapterId + "] does not have a mapping to a DataSource.", dataAdapterId);
                }

                try
                {
                    // An Ignored source or a missing active type returns without filling the table
                    // and without an error, so the table stays unchanged.
                    if (ds.Status == DataSourceStatus.Ignored)
                    {
                        _logger.Information("The {DataSource} is Ignored. Execution of the DataAdapter '{DataAdapterId}' was aborted.", ds.ID, dataAdapterId);
                    }
                    else
                    {
                        if (ds.ActiveDatabaseType != null)
                        {
                            ds.ActiveDatabaseType.ReadData(ds.ID, dataTable, parameters, existingOperation);
                        }
                        else
                        {
                            _logger.Warning("The ActiveDatabaseType is null");
                        }
                    }
                }
                catch (OperationCanceledException oce)
                {
                    // Cancellation is logged at verbose level and rethrown unchanged, so it never
                    // reaches the general handler below.
                    _logger.Verbose(oce, "Operation was cancelled while attempting to read DataAdapter '{DataAdapterId}'", dataAdapterId);
                    throw;
                }
                catch (Exception e)
                {
                    // A failure is logged and rethrown, so the caller of the operation does not
                    // take a failed read for an empty one.
                    string connString = ds.ActiveDatabaseType?.ActiveConnString?.GetSafeConnectionString();
                    _logger.Error(e, "Error attempting to read DataAdapter '{DataAdapterId}' from {ConnectionString}", dataAdapterId, connString);
                    throw;
                }
            }
        }

        /// <summary>
        /// Executes the query (either custom sql or a stored procedure) that was passed in.
        /// </summary>
        public static void ReadData(string dataAdapterId, DataTable dataTable)
        {
            // The cast picks the dictionary overload for the null argument. Rows are accepted
            // during fill by default.
            ReadData(dataAdapterId, dataTable, (IDictionary<string, object>)null, true);
        }

        /// <summary>
        /// Executes the query (either custom sql or a stored procedure) that was passed in.
        /// </summary>
        public static void ReadData(string dataAdapterId, DataTable dataTable, IDictionary<string, object> parameters)
        {
            ReadData(dataAdapterId, dataTable, parameters, true);
        }

        /// <summary>
        /// Executes the query (either custom sql or a stored procedure) that was passed in.
        /// </summary>
        public static void ReadData(string dataAdapterId, DataTable dataTable, IDictionary<string, object> parameters, bool acceptChangesDuringFill)
        {
            // Errors from this overload are logged and swallowed, because rethrowExceptions is
            // false.
            ReadData(dataAdapterId, dataTable, parameters, acceptChangesDuringFill, false, CancellationToken.None);
        }

        /// <summary>
        /// Executes the query (either custom sql or a stored procedure) that was passed in.
        /// </summary>
        public static void ReadData(string dataAdapterId, DataTable dataTable, IDictionary<string, object> parameters, bool acceptChangesDuringFill, bool rethrowExceptions)
        {
            ReadData(dataAdapterId, dataTable, parameters, acceptChangesDuringFill, rethrowExceptions, CancellationToken.None);
        }

        /// <summary>
        /// Executes the query (either custom sql or a stored procedure) that was passed in.
        /// </summary>
        public static void ReadData(string dataAdapterId, DataTable dataTable, IDictionary<string, object> parameters, bool acceptChangesDuringFill, bool rethrowExceptions, CancellationToken cancellationToken)
        {
            lock (TheBigLock)
            {
                cancellationToken.ThrowIfCancellationRequested();

                DataSource ds;
                if (!_DataAdapterMappings.TryGetValue(dataAdapterId, out ds))
                {
                    throw new DataAdapterNotFoundException("The DataAdapter with ID [" + dataAdapterId + "] does not have a mapping to a DataSource.", dataAdapterId);
                }

                try
                {
                    if (ds.Status == DataSourceStatus.Ignored)
                    {
                        _logger.Information("The DataSource [{0}] is Ignored. Execution of the DataAdapter with ID [{1}] was aborted.", ds.ID, dataAdapterId);
                    }
                    else
                    {
                        if (ds.ActiveDatabaseType != null)
                        {
                            ds.ActiveDatabaseType.ReadData(ds.ID, dataAdapterId, dataTable, parameters, acceptChangesDuringFill, cancellationToken);
                        }
                        else
                        {
                            _logger.Warning("The ActiveDatabaseType is null");
                        }
                    }
                }
                catch (OperationCanceledException oce)
                {
                    _logger.Verbose(oce, "Operation was cancelled while attempting to read DataAdapter with ID [{0}]", dataAdapterId);
                    throw;
                }
                catch (Exception e)
                {
                    string connString = ds.ActiveDatabaseType?.ActiveConnString?.GetSafeConnectionString();
                    _logger.Error(e, "Error attempting to read DataAdapter with ID [{0}] from Connection [{1}].", dataAdapterId, connString);
                    if (rethrowExceptions)
                    {
                        throw new Exception("Error Processing " + dataAdapterId, e);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Doesn't do any good to call this unless there's something like a 3 phase DAO Load.
        /// </summary>
        public static DataOperation PrepareUpdate(string dataAdapterId, CancellationToken cancellationToken)
        {
            DataSource ds;
            if (!_DataAdapterMappings.TryGetValue(dataAdapterId, out ds))
            {
                throw new DataAdapterNotFoundException("The DataAdapter with ID [" + dataAdapterId + "] does not have a mapping to a DataSource.", dataAdapterId);
            }

            if (ds.Status == DataSourceStatus.Ignored)
                throw new DataSourceIgnoredException("The " + ds.Name + " Data Source is marked as Ignored.");

            if (ds.ActiveDatabaseType != null)
            {
                return ds.ActiveDatabaseType.BeginDataOperation(dataAdapterId, true, cancellationToken);
            }
            else
            {
                throw new Exception("The " + ds.Name + " Data Source does not have an Active Database Type.");
            }
        }


        /// <summary>
        /// Returns the inserted, updated and deleted counts reported by the active database type
        /// for the given operation. An Ignored source or a missing active type throws instead of
        /// returning zero counts.
        /// </summary>
        public static (int insertedCount, int updatedCount, int deletedCount) UpdateData(DataTable dataTable, DataOperation existingUpdate)
        {
            lock (TheBigLock)
            {
                string dataAdapterId = existingUpdate.DataAdapterId;

                DataSource ds;
                if (!_DataAdapterMappings.TryGetValue(dataAdapterId, out ds))
                {
                    throw new DataAdapterNotFoundException("The DataAdapter with ID [" + dataAdapterId + "] does not have a mapping to a DataSource.", dataAdapterId);
                }

                if (ds.Status == DataSourceStatus.Ignored)
                    throw new DataSourceIgnoredException("The " + ds.Name + " Data Source is marked as Ignored.");

                if (ds.ActiveDatabaseType != null)
                {
                    return ds.ActiveDatabaseType.UpdateData(dataTable, existingUpdate);
                }
                throw new Exception("The " + ds.Name + " Data Source does not have an Active Database Type.");
            }
        }

        public static (int insertedCount, int updatedCount, int deletedCount) UpdateData(DataTable dataTable, string dataAdapterId)
        {
            // Runs without any way to cancel.
            return UpdateData(dataTable, dataAdapterId, CancellationToken.None);
        }

        /// <summary>
        /// Same checks as the operation-based update. The active type receives the adapter ID with
        /// a null third argument and the caller's token.
        /// </summary>
        public static (int insertedCount, int updatedCount, int deletedCount) UpdateData(DataTable dataTable, string dataAdapterId, CancellationToken cancellationToken)
        {
            lock (TheBigLock)
            {
                DataSource ds;
                if (!_DataAdapterMappings.TryGetValue(dataAdapterId, out ds))
                {
                    throw new DataAdapterNotFoundException("The DataAdapter with ID [" + dataAdapterId + "] does not have a mapping to a DataSource.", dataAdapterId);
                }

                if (ds.Status == DataSourceStatus.Ignored)
                    throw new DataSourceIgnoredException("The " + ds.Name + " Data Source is marked as Ignored.");

                if (ds.ActiveDatabaseType != null)
                {
                    return ds.ActiveDatabaseType.UpdateData(dataTable, dataAdapterId, null, cancellationToken);
                }
                throw new Exception("The " + ds.Name + " Data Source does not have an Active Database Type.");
            }
        }

        #region DeleteData

        /// <summary>
        /// Executes the query (either custom sql or a stored procedure) that was passed in.
        /// </summary>
        public static void DeleteData(string dataAdapterId, IDictionary<string, object> parameters)
        {
            lock (TheBigLock)
            {
                DataSource ds;
                if (!_DataAdapterMappings.TryGetValue(dataAdapterId, out ds))
                {
                    throw new DataAdapterNotFoundException("The DataAdapter with ID [" + dataAdapterId + "] does not have a mapping to a DataSource.", dataAdapterId);
                }

                try
                {
                    // Deletes do not check for Ignored status, and every failure is logged as a
                    // warning and rethrown.
                    if (ds.ActiveDatabaseType != null)
                    {
                        ds.ActiveDatabaseType.DeleteData(dataAdapterId, parameters);
                    }
                    else
                    {
                        _logger.Warning("The ActiveDatabaseType is null");
                    }
                }
                catch (Exception e)
                {
                    string connString = ds.ActiveDatabaseType?.ActiveConnString?.GetSafeConnectionString();
                    _logger.Warning(e, "Error while deleting {0} from {1}", dataAdapterId, connString);
                    throw;
                }
            }
        }

        #endregion

        #endregion

        #region Events

        /// <summary>
        /// Receives the whole DataSources dictionary as it stands after a load.
        /// </summary>
        public delegate void DataSourcesChangedEventHandler(IDictionary<string, DataSource> e);

        /// <summary>
        /// Raised at the end of each LoadSettings, after all sources are built and their events
        /// wired.
        /// </summary>
        public static event DataSourcesChangedEventHandler DataSourcesChanged;
        private static void OnDataSourcesChanged(IDictionary<string, DataSource> e)
        {
            DataSourcesChanged?.Invoke(e);
        }
        /// <summary>
        /// Removes every subscriber at once, not just the caller's own handler.
        /// </summary>
        public static void ClearDataSourcesChangedEvent()
        {
            DataSourcesChanged = null;
        }

        /// <summary>
        /// Raised with a null sender. The data source and its new active string travel in the event
        /// args.
        /// </summary>
        public static event EventHandler<ActiveConnectionStringChangedEventArgs> ActiveConnectionStringChanged;
        public static void ClearActiveConnectionStringChangedEvent()
        {
            ActiveConnectionStringChanged = null;
        }
        private static void doActiveConnectionStringChanged(DataSource dataSource, DatabaseTypeConnString connString)
        {
            ActiveConnectionStringChanged?.Invoke(
                null,
                new ActiveConnectionStringChangedEventArgs(dataSource, connString));
        }
        /// <summary>
        /// Relays a source's change to the static event. The sender must be the DataSource that
        /// this class subscribed to.
        /// </summary>
        private static void ds_ActiveDBTypeConnStringChanged(object sender, ConnectionStringEventArgs e)
        {
            doActiveConnectionStringChanged((DataSource)sender, e.ConnectionString);
        }

        public static event EventHandler<DataSourceStatusChangedEventArgs> DataSourceStatusChanged;
        public static void ClearDataSourceStatusChangedEvent()
        {
            DataSourceStatusChanged = null;
        }
        /// <summary>
        /// The args capture the source's status at the moment the event is raised.
        /// </summary>
        private static void doDataSourceStatusChanged(DataSource dataSource)
        {
            DataSourceStatusChanged?.Invoke(
                null,
                new DataSourceStatusChangedEventArgs(dataSource, dataSource.Status));
        }
        /// <summary>
        /// Attached to each source during LoadSettings and detached by ClearSettings. It relays
        /// status changes to DataSourceStatusChanged.
        /// </summary>
        private static void dataSource_StatusChanged(object sender, System.EventArgs e)
        {
            doDataSourceStatusChanged((DataSource)sender);
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Throws a plain Exception, not DataAdapterNotFoundException, when the ID has no mapping
        /// from the latest load.
        /// </summary>
        public static void AssertValidDataAdapterId(string dataAdapterId)
        {
            if (!_DataAdapterMappings.ContainsKey(dataAdapterId))
            {
                throw new Exception("Invalid DataAdapter Id: " + dataAdapterId);
            }
        }

        #endregion
    }
}
