namespace lornelix.Data.DatabaseAccess {
	using System;
	using System.IO;
	using System.Data;
	using System.Data.SqlClient;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.Diagnostics;
	using System.Globalization;
	using System.Text.RegularExpressions;
	using System.Threading;
	using System.Security.Cryptography;
	using Oracle.ManagedDataAccess.Client;
	
	using lornelix.Data.DatabaseAccess.Interfaces;
	using lornelix.Data.DatabaseAccess.Exceptions;
	using lornelix.Diagnostics;
	using lornelix.Data.DatabaseAccess.EventArgs;
	using System.Windows.Forms;

	/// <summary>
	/// Provides configured general database access for an application.
	/// </summary>
	public sealed class DataAccessManager {
		/// <summary>
		/// The TraceSwitch level comes from application configuration under this name. It only
		/// gates the row-error tracing in UpdateDataTable.
		/// </summary>
		private static TraceSwitch      tSwitch                = new TraceSwitch("DataAccessManagerTraceSwitch", "TraceSwitch for the DataAccessManager class");
		private static IDictionary<string, DataSource> _DataSources;
		private static Mode             _Mode;
		private static bool             _IsInitialised         = false;
		private static bool             _SuppressSetupDuringLoad = false;
		private static HybridDictionary _DataAdapterMappings    = null;
		private static FileInfo         _ProductImage          = null;
		private static FileInfo         _ConfigFile            = null;

		private const string CONFIG_FILENAME = "DataAccessManager.config.xml";
		/// <summary>
		/// One lock guards loading, saving, and every read, update and delete. Code outside this
		/// class can take it to keep the manager from changing under it.
		/// </summary>
		public static object TheBigLock = new object();
		public static string GRID = "No GR-ID Specified";
		public static long LicenceID = -1L;
		public static bool UseWebDatabase = false;

		#region Construction etc

		// This class is static, use Initialise();
		private DataAccessManager() {}

		/// <summary>
		/// The data sources present in this instance.
		/// </summary>
		public static IDictionary<string, DataSource> DataSources {
			get { return _DataSources; }
		}

		/// <summary>
		/// Indicates if this instance is in Normal or Repair mode.
		/// </summary>
		public static Mode Mode {
			get { return _Mode; }
		}

		/// <summary>
		/// A <see cref="DataAccessManagerInterface"/> object for this class.
		/// </summary>
		public static DataAccessManagerInterface Interface {
			get {
				// With the web database the interface is null, so callers must check before use.
				if (UseWebDatabase) {
					return null;
				} else {
					return new DataAccessManagerInterface(_DataSources, _Mode);
				}
			}
		}

		/// <summary>
		/// Indicates if this instance is initialised.
		/// </summary>
		public static bool IsInitialised {
			get { return _IsInitialised; }
		}
		/// <summary>
		/// The image defining the product that the DataAccessManager is being used in.
		/// </summary>
		public static FileInfo ProductImage {
			get { return _ProductImage; }
			set {
				_ProductImage = value;
				// The setter also loads the logo through Interface when Interface is non-null.
				DataAccessManagerInterface damInterface = Interface;
				if (damInterface != null)
					damInterface.LoadLogoFromFile(_ProductImage);
			}
		}
		/// <summary>
		/// The file of saved settings for the DataAccessManager.
		/// </summary>
		public static FileInfo SettingsFile { get; private set; }

		/// <summary>
		/// The DataAccessManager config file.
		/// </summary>
		public static FileInfo ConfigFile {
			get { return _ConfigFile; }
		}
		/// <summary>
		/// The location of the default Database settings file, if one was used.
		/// </summary>
		public static FileInfo DefaultSettingsFile { get; private set; }
		/// <summary>
		/// Owner window for the setup dialog and load-time message boxes. Null lets Windows Forms
		/// pick the active window.
		/// </summary>
		public static IWin32Window DialogOwner { get; set; }

		/// <summary>
		/// Set before LoadSettings. When true, load shows no dialogs and throws
		/// InvalidConfigurationException when configuration is needed.
		/// </summary>
		public static bool SuppressSetupDuringLoad {
			get { return _SuppressSetupDuringLoad; }
			set { _SuppressSetupDuringLoad = value; }
		}

		/// <summary>
		/// Performs initial setup of this class. Must be called before the class can be used.
		/// </summary>
		public static void Initialise() {
			lock (TheBigLock) {
				// Replaces both collections, so every previously loaded data source and adapter
				// mapping is discarded.
				_DataSources = new Dictionary<string, DataSource>();
				_DataAdapterMappings = new HybridDictionary();

				_IsInitialised = true;
			}
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Creates a <see cref="SqlDataAdapter"/> based on the settings held in the <paramref name="dataAdapterRow"/> row.
		/// </summary>
		/// <param name="dataAdapterRow">The settings for the <see cref="SqlDataAdapter"/> to be created.</param>
		/// <returns>A fully configured <see cref="SqlDataAdapter"/>.</returns>
		private static SqlDataAdapter CreateSqlDataAdapter(DataAccessManagerConfig.DataAdapterRow dataAdapterRow) {
			// ContinueUpdateOnError is set so a failing row marks RowError instead of aborting the
			// whole Update.
			SqlDataAdapter sqlDataAdapter = new SqlDataAdapter();
			SqlCommand sqlCommand = null;
			QueryType queryType = QueryType.None;
			sqlDataAdapter.ContinueUpdateOnError = true;
			// If two command rows have the same QueryType, the later one replaces the earlier on
			// the adapter.
			foreach (DataAccessManagerConfig.DataCommandRow dataCommandRow in dataAdapterRow.GetDataCommandRows()) {
				// The command is created without a connection. One must be set before the adapter
				// is used.
				sqlCommand = DataAccessManager.CreateSqlCommand(dataCommandRow, null);
				try {
					// Enum.Parse is case-sensitive here. "Select" matches, "select" throws
					// ArgumentOutOfRangeException.
					queryType = (QueryType) Enum.Parse(typeof(QueryType), dataCommandRow.QueryType);
				} catch (ArgumentException) {
					throw new ArgumentOutOfRangeException("QueryType", dataCommandRow.QueryType, "Unknown query type");
				}
				switch (queryType) {
					case QueryType.Select:
						sqlDataAdapter.SelectCommand = sqlCommand;
						break;
					case QueryType.Insert:
						sqlDataAdapter.InsertCommand = sqlCommand;
						break;
					case QueryType.Update:
						sqlDataAdapter.UpdateCommand = sqlCommand;
						break;
					case QueryType.Delete:
						sqlDataAdapter.DeleteCommand = sqlCommand;
						break;
					// Catches values that parse but have no adapter slot, such as QueryType.None.
					default:
						throw new ArgumentOutOfRangeException("QueryType", dataCommandRow.QueryType, "Unknown query type");
				}
			}
			return sqlDataAdapter;
		}
		/// <summary>
		/// Creates a <see cref="SqlCommand"/> based on the settings in the <paramref name="dataCommandRow"/> row.
		/// </summary>
		/// <param name="dataCommandRow">The <see cref="SqlCommand"/> settings to use for the returned object.</param>
		/// <param name="sqlConnection">The <see cref="SqlConnection"/> to place on the <see cref="SqlCommand"/> being created.</param>
		/// <returns>A fully configured <see cref="SqlCommand"/> based on the settings in the <paramref name="dataCommandRow"/> row.</returns>
		private static SqlCommand CreateSqlCommand(DataAccessManagerConfig.DataCommandRow dataCommandRow, SqlConnection sqlConnection) {
			SqlCommand sqlCommand = new SqlCommand();
			sqlCommand.Connection = sqlConnection;
			sqlCommand.CommandText = dataCommandRow.CommandText;
			// An unknown CommandType name throws ArgumentException from Enum.Parse, uncaught here.
			sqlCommand.CommandType = (CommandType) Enum.Parse(typeof(CommandType), dataCommandRow.CommandType);
			// Now add the Parameters onto the SqlCommand object.
			foreach (DataAccessManagerConfig.ParameterDefinitionsRow parameterDefinitionsRow in dataCommandRow.GetParameterDefinitionsRows()) {
				// One parameter is added for each definition row. The order of the rows becomes
				// the order of the parameters.
				sqlCommand.Parameters.Add(DataAccessManager.CreateSqlParameter(parameterDefinitionsRow));
			}
			return (sqlCommand);
		}
		/// <summary>
		/// Creates a <see cref="SqlParameter"/> for the <paramref name="parametersRow"/>.
		/// </summary>
		/// <param name="parametersRow">The <see cref="SqlParameter"/> settings for the <see cref="SqlParameter"/> being created.</param>
		/// <returns>A new <see cref="SqlParameter"/>.</returns>
		private static SqlParameter CreateSqlParameter(DataAccessManagerConfig.ParameterDefinitionsRow parametersRow) {
			SqlParameter sqlParameter = new SqlParameter();
			return (sqlParameter);
		}
		#endregion

		/// <summary>
		/// Loads the DataAccessManager's settings from the <paramref name="configFile" /> and the <paramref name="settingsFile" />.
		/// <see cref="DataAccessManager.Initialise" /> is called first, which clears any previously loaded data sources.
		/// </summary>
		/// <param name="configFile">The location of the configuration file that contains details withing the DataAccessManager can connect to.</param>
		/// <param name="settingsFile">The location of the settings file that contains saved settings from the user.</param>
		/// <param name="mode">The initial operation mode of the DataAccessManager. (Normal or Repair).</param>
		public static void LoadSettings(FileInfo configFile, FileInfo settingsFile, Mode mode) {
			// Passes DefaultSettingsFile as the web database settings file, so this overload
			// reuses whatever file the last four-argument load recorded. That value is null until
			// a load has been given a non-null web database file.
			LoadSettings(configFile, settingsFile, DataAccessManager.DefaultSettingsFile, mode);
		}
		/// <summary>
		/// Loads the DataAccessManager's settings from the <paramref name="configFile" /> and the <paramref name="settingsFile" />.
		/// <see cref="DataAccessManager.Initialise" /> is called first, which clears any previously loaded data sources.
		/// </summary>
		/// <param name="configFile">The location of the configuration file that contains details withing the DataAccessManager can connect to.</param>
		/// <param name="settingsFile">The location of the settings file that contains saved settings from the user.</param>
		/// <param name="webDatabaseFile">The location of the settings file that contains saved settings from the user. This is a seperate location as it contains the details of the connection a user should use to import their settings from a web url.</param>
		/// <param name="mode">The initial operation mode of the DataAccessManager. (Normal or Repair).</param>
		public static void LoadSettings(FileInfo configFile, FileInfo settingsFile, FileInfo webDatabaseFile, Mode mode) {
			// Data source validation is not skipped here. Each non-Ignored, non-Error data source
			// has its active database type set with full validation.
			LoadSettings(configFile, settingsFile, webDatabaseFile, mode, false);
		}

		/// <summary>
		/// Will look for an active connection string ID from the database type. 
		/// If not found will look through the database types connection strings
		/// for the first one that is not in error. Once a string is found it will be set
		/// as the database types active connection string.
		/// </summary>
		/// <param name="databaseType"> The DatabaseType that needs to have its Active Connection String loaded.</param>
		/// <param name="activeConnectionStringID"></param>
		private static void TryToLoadActiveConnectionString(DatabaseType databaseType, string activeConnectionStringID) {
			// With no active ID and no strings, nothing is set and the type stays without an
			// active connection.
			if (string.IsNullOrEmpty(activeConnectionStringID)) {
				// The active connection string has not been set. Lets see if we can set it anyway, if we can check that it works for servers
				if (databaseType.ConnectionStrings.Count > 0) {
					GLog.Info("There was no Active Connection String in the Settings. Setting Active Connection String to first in list.");
					var s = databaseType.ConnectionStrings[0];

					try {
						GLog.Info("Setting Active Connection String of [{0}] to [{1}].", databaseType.ID, s.ID);
						databaseType.SetActiveConnString(s);
					}
					catch (Exception e) {
						if ((e is DatabaseTypeConnStringNotFoundException) || (e is DatabaseTypeConnStringInvalidException)) {
							GLog.Warning(e, "Exception for ConnectionString with ID [{0}]: [{1}]", s.ID, s.GetSafeConnectionString());
							// A first string that cannot be activated leaves the type with no
							// active string. No other string is tried on this path.
							databaseType.SetActiveConnString(null);
						}
						else {
							throw;
						}
					}
				}
			}
			else {
				try {
					var s = databaseType.GetConnStringByID(activeConnectionStringID);
					GLog.Info("Setting Active Connection String of [{0}] to [{1}].", databaseType.ID, s.ID);
					databaseType.SetActiveConnString(s);
				}
				catch (Exception e) {
					if ((e is DatabaseTypeConnStringNotFoundException) || (e is DatabaseTypeConnStringInvalidException)) {
						GLog.Warning("Error setting Active Connection String with ID: [{0}]. Error was: {1}", activeConnectionStringID, e.Message);
						GLog.Info("Attempting to set Active Connection String to first VALID connection string in list.");
						// Fallback: only strings already marked Valid by validation are
						// candidates, in list order.
						foreach (DatabaseTypeConnString s in databaseType.ConnectionStrings) {
							if (s.Status == DatabaseTypeConnStringStatus.Valid) {
								try {
									databaseType.SetActiveConnString(s);
									break;
								}
								catch (Exception f) {
									if ((f is DatabaseTypeConnStringNotFoundException) || (f is DatabaseTypeConnStringInvalidException)) {
										GLog.Info(e, "Error setting Active Connection String with ID [{0}]: [{1}]", s.ID, s.GetSafeConnectionString());
									}
									else {
										throw;
									}
								}

								// Reached only when activating a Valid string failed. It clears
								// the active string, and the loop moves on to the next Valid
								// string.
								databaseType.SetActiveConnString(null);
							}
						}
					}
					else {
						throw;
					}
				}
			}
		}

		/// <summary>
		/// Loads the DataAccessManager's settings from the <paramref name="configFile" /> and the <paramref name="settingsFile" />.
		/// <see cref="DataAccessManager.Initialise" /> is called first, which clears any previously loaded data sources.
		/// </summary>
		/// <param name="configFile">The location of the configuration file that contains details withing the DataAccessManager can connect to.</param>
		/// <param name="settingsFile">The location of the settings file that contains saved settings from the user.</param>
		/// <param name="webDatabaseFile">The location of the settings file that contains saved settings from the user. This is a seperate location as it contains the details of the connection a user should use to import their settings from a web url.</param>
		/// <param name="mode">The initial operation mode of the DataAccessManager. (Normal or Repair).</param>
		/// <param name="skipDataSourceValidation">Skips the call to SetActiveDatabaseType which validates the DataSource. We were finding we had to slash the connection pooling time due to the validation call taking such a long time to crash. To fix it we skip it for web databases.</param>
		public static void LoadSettings(FileInfo configFile, FileInfo settingsFile, FileInfo webDatabaseFile, Mode mode, bool skipDataSourceValidation) {
			// This locks since if this was not called a second in another thread could access the connections and setup etc before the first thread has been able to finish loading.
			lock (DataAccessManager.TheBigLock) {
				GLog.Info("Loading DAM config from {0}, settings from {1} ", configFile, settingsFile);

				DataAccessManagerConfig daMgrConfig = null;
				DataAccessManagerSettings daMgrSettings = null;
				DataAccessManagerSettings daWebDbSettings = null;

				// Initialise replaces both the data source dictionary and the adapter mappings. It
				// must run before any data source is added, or entries from a previous load would
				// cause duplicate key exceptions further down.
				DataAccessManager.Initialise();

				// Configure UI
				IUserInterface userInterface = NullUserInterface.Instance;
				// When setup is suppressed, validation gets the null interface so no dialogs
				// appear during load. Otherwise message boxes are owned by DialogOwner.
				if (!SuppressSetupDuringLoad)
					userInterface = new MessageBoxUserInterface(DataAccessManager.DialogOwner);

				_Mode = mode;

				// Read the DataAccessManager configuration file
				daMgrConfig = new DataAccessManagerConfig();
				daMgrConfig.Locale = CultureInfo.InvariantCulture;
				FileStream daMgrConfigStream = null;
				// Refresh clears cached FileInfo state, so a file created or replaced since the
				// FileInfo was built is seen.
				configFile.Refresh();
				try {
					daMgrConfigStream = configFile.OpenRead();
					daMgrConfig.ReadXml(daMgrConfigStream);
				}
				catch (Exception e) {
					// A missing or unreadable config file is fatal. A bad settings file, by
					// contrast, is only logged and replaced by empty settings below.
					throw new DataAccessManagerConfigException(string.Format("The DataAccessManager configuration file at [{0}] could not be parsed. Error Message: [{1}].", configFile.FullName, e.Message), e);
				}
				finally {
					if (daMgrConfigStream != null) {
						daMgrConfigStream.Close();
						daMgrConfigStream = null;
					}
				}
				// Remember the path to the DataAccessManager configuration file
				_ConfigFile = configFile;

				// Read the DataAccessManagerSettings
				daMgrSettings = new DataAccessManagerSettings();
				daMgrSettings.Locale = CultureInfo.InvariantCulture;
				settingsFile.Refresh();
				// A missing settings file is not an error. daMgrSettings stays empty, and every
				// data source not covered by the web database file ends up in Error status, which
				// leads to the setup dialog.
				if (settingsFile.Exists) {
					FileStream daMgrSettingsStream = null;
					try {
						daMgrSettingsStream = settingsFile.OpenRead();
						daMgrSettings.ReadXml(daMgrSettingsStream);
						// Decrypt the connection strings
						foreach (DataAccessManagerSettings.ConnectionStringsRow connectionStringRow in daMgrSettings.ConnectionStrings) {
							// Saved connection strings are stored encrypted by SaveSettings. From
							// here on the rows hold plain text, so any failure while decrypting
							// falls into the catch and discards all user settings, not just the
							// bad row.
							connectionStringRow.ConnectionString = Encryption.Decrypt(connectionStringRow.ConnectionString);
						}
					}
					catch (Exception e) {
						// The partly read dataset is replaced, not kept, so half-loaded rows never
						// reach the data sources.
						daMgrSettings = new DataAccessManagerSettings();
						GLog.Info(e, "Ignorable exception opening DAM Settings file {0}", settingsFile.FullName);
					}
					finally {
						if (daMgrSettingsStream != null) {
							daMgrSettingsStream.Close();
							daMgrSettingsStream = null;
						}
					}
				}
				// Recorded even when the file did not exist, because SaveSettings at the end of
				// the load writes to this same path.
				DataAccessManager.SettingsFile = settingsFile;

				// Read the WebDabase DataAccessManager settings if there was one
				if (webDatabaseFile != null) {
					daWebDbSettings = new DataAccessManagerSettings();
					daWebDbSettings.Locale = CultureInfo.InvariantCulture;
					webDatabaseFile.Refresh();
					if (webDatabaseFile.Exists) {
						FileStream daMgrSettingsStream = null;
						try {
							daMgrSettingsStream = webDatabaseFile.OpenRead();
							daWebDbSettings.ReadXml(daMgrSettingsStream);
						}
						catch (Exception e) {
							daWebDbSettings = new DataAccessManagerSettings();
							GLog.Info(e, "Ignorable exception opening DAM Webdb? file {0}", webDatabaseFile.FullName);
						}
						finally {
							if (daMgrSettingsStream != null) {
								daMgrSettingsStream.Close();
								daMgrSettingsStream = null;
							}
						}
					}
					// Only set when a web database file was passed, so a null argument keeps the
					// previous DefaultSettingsFile.
					DataAccessManager.DefaultSettingsFile = webDatabaseFile;
				}

				// Setup all the data sources
				foreach (DataAccessManagerConfig.DataSourcesRow dataSourcesRow in daMgrConfig.DataSources) {
					// Have a quick look to see if the pickle file says any important information about this
					// data source. It will show us if the DAM has successfully made it through initialisation
					// before. It contains many bits of important information we need.
					DataAccessManagerSettings.DataSourceSettingsRow settingDataSourceRow =
						daMgrSettings.DataSourceSettings.FindByDataSourceID(dataSourcesRow.DataSourceID);
					DataAccessManagerSettings.DataSourceSettingsRow webDabaseSettingRow = null;

					if (daWebDbSettings != null) {
						webDabaseSettingRow =
							daWebDbSettings.DataSourceSettings.FindByDataSourceID(dataSourcesRow.DataSourceID);
					}

					// Construct the DatabaseType objects inside the DataSource:
					HybridDictionary databaseTypes = new HybridDictionary();
					foreach (DataAccessManagerConfig.DatabaseTypesRow databaseTypeRow in dataSourcesRow.GetDatabaseTypesRows()) {
						DatabaseType databaseType = null;

						//----------
						#region Setup of the databasetype objects that will be used

						// Read from the App Config file to determine what type we want.
						switch (databaseTypeRow.DBType.ToLower()) {
							case "mssql":
								databaseType = new MSSQLDatabase(databaseTypeRow);
								break;
							case "oracle":
								databaseType = new OracleDatabase(databaseTypeRow);
								break;
							case "web":
								// This is a special case. The type web uses a copy of mssql and swaps
								// connection strings with a sql server that is configured to transport data using the WCF webservice
								//
								// If the UseWebDatabase is false the following clause will be ignored
								if (UseWebDatabase) {
									// Web databases must have a matching entry for an MSSQLDatabase that will be used to 
									// to power the web database. This is hardcoded to mssql as we are using the classes written for
									// communication with that type of database instead of writing new classes to communicate over http.
									var databaseTypeRows = dataSourcesRow.GetDatabaseTypesRows();
									// Every mssql row in the same data source is visited. If there
									// are several, a fresh WebDatabase is built each time, and the
									// one backed by the last mssql row is kept.
									for (var rowCounter = 0; rowCounter < databaseTypeRows.Length; rowCounter++) {
										var row = databaseTypeRows[rowCounter];
										if (row.DBType.ToLower() == "mssql") {
											var mssqlDb = new MSSQLDatabase(row);
											databaseType = new WebDatabase(databaseTypeRow);
											((WebDatabase)databaseType).InternalDBTypeToLeechFrom = mssqlDb;
										}
									}

									if (databaseType == null) {
										GLog.Warning("WebDatabase entry was encountered in config, but could not find a matching MSSQLDatabase entry. WebDatabase was not initialised.");
									}
								}

								break;
							default:
								break;
						}
						#endregion
						//----------

						// Add connection strings to DatabaseTypes ------------------------------

						// Apply the web database connection strings to the dam objects
						if (webDabaseSettingRow != null && databaseType != null) {
							DataAccessManagerSettings.DatabaseTypeSettingsRow databaseTypeSettings = null;
							foreach (DataAccessManagerSettings.DatabaseTypeSettingsRow databaseTypeSettingsRow in webDabaseSettingRow.GetDatabaseTypeSettingsRows()) {
								if (databaseTypeSettingsRow.DatabaseTypeID == databaseTypeRow.DatabaseTypeID) {
									databaseTypeSettings = databaseTypeSettingsRow;
									break;
								}
							}
							// Now that we have found a settings object for this Database Type lets apply them.
							if (databaseTypeSettings != null) {
								DatabaseTypeConnString firstValidConnString = null;
								// Apply the settings
								foreach (DataAccessManagerSettings.ConnectionStringsRow connectionStringRow in databaseTypeSettings.GetConnectionStringsRows()) {
									// These strings are built with the third constructor argument
									// set to true, unlike the user settings strings below.
									var connectionString = new DatabaseTypeConnString(connectionStringRow.ConnectionStringID, connectionStringRow.ConnectionString, true);
									try {
										databaseType.AddConnString(connectionString);
										if (firstValidConnString == null)
											firstValidConnString = connectionString;
									}
									catch (Exception e) {
										// A failing AddConnString only skips that string, and it
										// also cannot become firstValidConnString.
										GLog.Error(e); // Dont let one badly saved connectionstring kill the entire loop. This can happen if the connection string setting is upgraded, since connection strings are not written automatically to the settings as requested by GR-880
									}
								}

								// The first string that was added is made active only if nothing
								// is active yet and a live test succeeds. This can open a
								// connection during load.
								if (databaseType.GetActiveConnection() == null && firstValidConnString != null && databaseType.TestConnectionString(firstValidConnString)) {
									databaseType.SetActiveConnString(firstValidConnString);
								}
							}
						}

						// User settings are applied only to database types that were actually
						// created from the config.
						if (settingDataSourceRow != null && databaseType != null) {
							DataAccessManagerSettings.DatabaseTypeSettingsRow settingDatabaseTypeRow = null;

							foreach (DataAccessManagerSettings.DatabaseTypeSettingsRow databaseTypeSettingsRow in settingDataSourceRow.GetDatabaseTypeSettingsRows()) {
								if (databaseTypeSettingsRow.DatabaseTypeID == databaseTypeRow.DatabaseTypeID) {
									settingDatabaseTypeRow = databaseTypeSettingsRow;
									break;
								}
							}

							// Now that we have found that line in the settings lets apply it.
							if (settingDatabaseTypeRow != null) {
								foreach (var connectionStringRow in settingDatabaseTypeRow.GetConnectionStringsRows()) {
									var connectionString = new DatabaseTypeConnString(connectionStringRow.ConnectionStringID, connectionStringRow.ConnectionString);
									GLog.Info("Adding Connection String ID [{0}] to [{1}]. String was: {2}", connectionString.ID, databaseType.ID, connectionString.GetSafeConnectionString());
									try {
										databaseType.AddConnString(connectionString);
									}
									catch (Exception e) {
										GLog.Warning(e, "Error Adding Connection String ID [{0}]. String was [{1}].", connectionString.ID, connectionString.GetSafeConnectionString());
										// dont cause a fatal crash due to a bad connection string in the settings :/
									}
									// Status is read even after AddConnString failed, so a
									// rejected string is still logged when its status is Error.
									if (connectionString.Status == DatabaseTypeConnStringStatus.Error) {
										GLog.Info("Connection string [{0}] is in error. Error is [{1}]. Connection Str [{2}].", connectionString.ID, connectionString.ErrorMessage, connectionString.GetSafeConnectionString());
									}
								}

								// Lets force the DatabaseType to go through and check the connection string statuses.
								IUserInterface oldUI = databaseType.UserInterface;
								try {
									databaseType.UserInterface = userInterface;
									databaseType.ValidateConnections();
								}
								finally {
									databaseType.UserInterface = oldUI;
								}

								// A null ActiveConnectionStringID column becomes null, which
								// TryToLoadActiveConnectionString treats as "not set".
								var activeConnectionStringID = settingDatabaseTypeRow.IsActiveConnectionStringIDNull() ? null : settingDatabaseTypeRow.ActiveConnectionStringID;

								TryToLoadActiveConnectionString(databaseType, activeConnectionStringID);

								// Remove connection strings that are not in valid state if in normal mode
								if (Mode == Mode.Normal && databaseType.ConnectionStrings.Count > 1) {
									// Strings to remove are collected first, because removing
									// while enumerating ConnectionStrings would invalidate the
									// enumerator.
									var toRemove = new ArrayList();

									foreach (DatabaseTypeConnString connString in databaseType.ConnectionStrings) {
										if (connString.Status != DatabaseTypeConnStringStatus.Active && connString.Status != DatabaseTypeConnStringStatus.Valid)
											toRemove.Add(connString);
									}

									foreach (DatabaseTypeConnString connString in toRemove) {
										databaseType.RemoveConnString(connString);
									}
								}
							}
						}

						if (databaseType != null) {
							// Adding the same DatabaseTypeID twice within a data source throws
							// from HybridDictionary.Add.
							databaseTypes.Add(databaseTypeRow.DatabaseTypeID, databaseType);
						}
					}

					// Load Status and activeDatabaseType and instantiate dataSource object ---
					DataSource dataSource = new DataSource(dataSourcesRow.DataSourceID, dataSourcesRow.Name, dataSourcesRow.Description, databaseTypes);
					//binding events to this
					dataSource.StatusChanged += new DataSource.StatusChangedHandler(dataSource_StatusChanged);

					// If there is a  DataSourceID in the settings Daily then we know that the DAM MUST
					// have been able to connect at some point in the past and this data source is ok.
					if (settingDataSourceRow != null) {
						// The status is parsed case-insensitively, for example "ok" or "OK". An
						// unknown name throws ArgumentException and aborts the whole load.
						dataSource.Status = (DataSourceStatus)Enum.Parse(typeof(DataSourceStatus), settingDataSourceRow.DataSourceStatus, true);
					}

					// If this was not found in he pickle file but it is in the web database pickle file
					// it must still be ok non the less.
					else if (webDabaseSettingRow != null) {
						dataSource.Status = (DataSourceStatus)Enum.Parse(typeof(DataSourceStatus), webDabaseSettingRow.DataSourceStatus, true);
					}
					else { // Poop. We have no details regarding this data source. Someone will have to fix it a later.
						dataSource.Status = DataSourceStatus.Error;
						dataSource.ErrorMessage = "This Data Source has not yet been configured. Please configure this Data Source with appropriate settings.";
					}

					// Ignored and Error sources get no active database type. That leaves
					// ActiveDatabaseType unset for them, which the read and delete paths below
					// dereference.
					if ((dataSource.Status != DataSourceStatus.Ignored) &&
						(dataSource.Status != DataSourceStatus.Error)) {
						// One of the databasetypes go into activeStatus.
						try {
							// Our skipping here was due to SetActiveDatabaseType doing a query against the database 
							// to makes sure it setup the SqlDataAdapters and SqlCommands correctly. This could be slow
							// or time out. So we allow this to be skipped during DAM.Load
							if (settingDataSourceRow != null) {
								dataSource.SetDatabaseTypeAsActive(settingDataSourceRow.ActiveDatabaseTypeID, skipDataSourceValidation);
							}
							else {
								// Reached only when settingDataSourceRow is null. Because Error
								// was excluded above, webDabaseSettingRow is then non-null.
								dataSource.SetDatabaseTypeAsActive(webDabaseSettingRow.ActiveDatabaseTypeID, skipDataSourceValidation);
							}
						}
						catch (DatabaseTypeNotFoundException) {

							dataSource.Status = DataSourceStatus.Error;
							dataSource.ErrorMessage = "The ActiveDatabaseTypeID in the settings file is not in the collection.";
						}
					}

					if (dataSource.Status == DataSourceStatus.Ignored) {
						GLog.Warning("The DataSource [{0}] is ignored. Ignored data sources do not function for either read or write operations.", dataSource.ID);
					}

					if (dataSource != null) {
						// Adding a DataSourceID that appeared earlier in the config throws from
						// Dictionary.Add.
						_DataSources.Add(dataSourcesRow.DataSourceID, dataSource);
					}

					// Build a list of available DataAdapterIDs for mapping dataAdapterID => DataSource -------------------
					ArrayList allDataAdapterIDs = new ArrayList();
					foreach (DictionaryEntry databaseTypeEntry in dataSource.DatabaseTypes) {
						DatabaseType databaseType = (DatabaseType)databaseTypeEntry.Value;
						foreach (DictionaryEntry dataAdapterEntry in databaseType.DataAdapters) {
							try {
								allDataAdapterIDs.Add(dataAdapterEntry.Key);
							}
							catch {
							}
						}
					}
					// Check that all DatabaseTypes have the same DataAdapter Definiations
					foreach (DictionaryEntry databaseTypeEntry in dataSource.DatabaseTypes) {
						DatabaseType databaseType = (DatabaseType)databaseTypeEntry.Value;
						// Check that this database type has all available dataAdpaters
						foreach (string dataAdapterID in allDataAdapterIDs) {
							if (databaseType.DataAdapters[dataAdapterID] == null) {
								throw new DataAccessManagerConfigException(string.Format("The DatabaseTypes under DataSource [{0}] do not all have the same DataAdapters. DatabaseType [{1}] was missing DataAdapterID [{2}].", dataSource.ID, databaseType.ID, dataAdapterID));
							}
						}
					}
					// Add all the mappings (dataAdapterID => DataSource)
					foreach (string dataAdapterID in allDataAdapterIDs) {
						if (! _DataAdapterMappings.Contains(dataAdapterID)) {
							_DataAdapterMappings.Add(dataAdapterID, dataSource);
						}
						else {
							// The DataSource mapping already exists
							DataSource mappedDataSource = (DataSource)_DataAdapterMappings[dataAdapterID];
							if (mappedDataSource.ID != dataSource.ID) {
								throw new DataAccessManagerConfigException(string.Format("The DataSources [{0}] and [{1}] have DataAdapters with the same ID [{2}].", dataSource.ID, mappedDataSource.ID, dataAdapterID));
							}
						}
					}
				}

				bool errorDataSourceFound = false;

				// We need to know if this DataAccessManagerInterface is not properly setup (DataSource Status = Error)
				foreach (DataSource dataSource in _DataSources.Values) {
					if ((dataSource.Status != DataSourceStatus.Ok) &&
						(dataSource.Status != DataSourceStatus.Ignored) &&
						(dataSource.Status != DataSourceStatus.Incomplete)) {
						errorDataSourceFound = true;
					}
				}

				foreach (DataSource dataSource in DataSources.Values) {
					//first binds the wrapper event
					dataSource.ActiveDBTypeConnStringChanged += new EventHandler<ConnectionStringEventArgs>(ds_ActiveDBTypeConnStringChanged);

					// If we have a valid active database type AND its connected to an active connection string
					// fire any events this requires.
					if (dataSource.ActiveDatabaseType != null && dataSource.ActiveDatabaseType.ActiveConnString != null) {
						doActiveConnectionStringChanged(dataSource, dataSource.ActiveDatabaseType.ActiveConnString);
					}
				}
				// Subscribers receive the live dictionary, not a copy.
				OnDataSourcesChanged(DataSources);
				// If there is a DataSource without correctly set active database type
				if (errorDataSourceFound) {
					// With setup suppressed there is no way to fix the configuration, so the load
					// fails instead of showing a dialog.
					if (SuppressSetupDuringLoad)
						throw new InvalidConfigurationException("The DataAccessManager requires configuration, but SupressSetupDuringLoad was set to true.");

					// Interface is null when UseWebDatabase is true, and that null is what
					// SetupForm receives here.
					using (SetupForm setupForm = new SetupForm(Interface)) {
						DialogResult dlgResult = setupForm.ShowDialog(DataAccessManager.DialogOwner);
						// Only Cancel aborts. Any other dialog result continues to the save.
						if (dlgResult == DialogResult.Cancel) {
							throw new InvalidConfigurationException("The DataAccessManager configuration was canceled.");
						}
					}
				}
				// Always rewrites the settings file on a successful load, encrypted, which also
				// persists the strings chosen or removed above.
				SaveSettings(settingsFile);
			}
		}

		/// <summary>
		/// Saves the DataAccessManager's settings to the <paramref name="settingsFile" />.
		/// </summary>
		/// <param name="settingsFile">The location of the settings file that contains saved settings from the user.</param>
		/// <param name="encryptConnectionStrings">If true will encrypt connection strings.</param>
		public static void SaveSettings(FileInfo settingsFile, bool encryptConnectionStrings = true) {
			// The settings are rebuilt from scratch. Data sources not meeting the condition below
			// are dropped from the file rather than kept from its previous contents.
			lock (DataAccessManager.TheBigLock) {
				DataAccessManagerSettings daMgrSettings = new DataAccessManagerSettings();

				// Record all data sources in their current state
				foreach (KeyValuePair<string, DataSource> dataSourcePair in DataAccessManager._DataSources) {
					DataSource dataSource = dataSourcePair.Value;
					if (dataSource != null) {
						// By operator precedence this reads as (ActiveDatabaseType set AND status
						// Incomplete or Ok) OR status Ignored. An Ignored source is saved even
						// without an active type, and then gets the literal "NULL" as its type ID.
						if (dataSource.ActiveDatabaseType != null &&
						((dataSource.Status == DataSourceStatus.Incomplete)
						|| ((dataSource.Status == DataSourceStatus.Ok)))
						|| ((dataSource.Status == DataSourceStatus.Ignored))) {
							DataAccessManagerSettings.DataSourceSettingsRow dataSourceSettingsRow = daMgrSettings.DataSourceSettings.NewDataSourceSettingsRow();
							dataSourceSettingsRow.ActiveDatabaseTypeID = (dataSource.ActiveDatabaseType != null) ? dataSource.ActiveDatabaseType.ID : "NULL";
							dataSourceSettingsRow.DataSourceID = dataSource.ID;
							dataSourceSettingsRow.DataSourceStatus = dataSource.Status.ToString();

							daMgrSettings.DataSourceSettings.AddDataSourceSettingsRow(dataSourceSettingsRow);
							foreach (DictionaryEntry databaseTypeEntry in dataSource.DatabaseTypes) {
								DatabaseType databaseType = (DatabaseType)databaseTypeEntry.Value;

								// A database type with no active string is saved with a null
								// ActiveConnectionStringID. On the next load that value triggers
								// the first-in-list fallback.
								DataAccessManagerSettings.DatabaseTypeSettingsRow databaseTypeSettingsRow =
									daMgrSettings.DatabaseTypeSettings.AddDatabaseTypeSettingsRow(databaseType.ID,
																								  (databaseType.ActiveConnString == null) ? null :
																								  databaseType.
																									  ActiveConnString.
																									  ID, dataSourceSettingsRow);

								// Any additional connection strings that got added manually e.g. to get a list of all the connected databases back. ignore the default ones
								foreach (DatabaseTypeConnString connectionString in databaseType.ConnectionStrings) {
									// Strings flagged DefaultConnectionString are never written to
									// the file.
									if (!connectionString.DefaultConnectionString) {
										daMgrSettings.ConnectionStrings.AddConnectionStringsRow(connectionString.ID, connectionString.ConnectionString, databaseTypeSettingsRow);
									}
								}
							}
						}
					}
				}

				// Encrypt the connection strings
				if (encryptConnectionStrings) {
					foreach (DataAccessManagerSettings.ConnectionStringsRow connectionStringRow in daMgrSettings.ConnectionStrings) {
						connectionStringRow.ConnectionString = Encryption.Encrypt(connectionStringRow.ConnectionString);
					}
				}

				// Write the DataAccessManager settings
				try {
					// The folder is created on first save so WriteXml does not fail on a new
					// install.
					if (!settingsFile.Directory.Exists)
						settingsFile.Directory.Create();

					// IgnoreSchema writes data only, which is what LoadSettings reads back into a
					// typed dataset.
					daMgrSettings.WriteXml(settingsFile.FullName, XmlWriteMode.IgnoreSchema);
					// Cannot rethrow (at this stage) because it may break apps that ignore the function returning void.
				}
				catch (Exception e) {
					GLog.Error(e);
					MessageBox.Show(e.Message);
				}
			}
		}

		/// <summary>
		/// Return all the rows from the query defined by the <paramref name="dataAdapterId" />.
		/// </summary>
		/// <param name="dataTable">Where the resulting data is stored. The DataAdapter determines the <see cref="DataTable" />'s initial structure </param>
		/// <param name="parameters">A name value pair of paramters. The keys must match <see cref="SqlParameter" /> of <see cref="SqlCommand" /> defined in the configuration file. <see langword="null" /> if no parameters are required.</param>
		/// <param name="existingOperation">An existing data operation to use for the read. This data operation must have been created for reading.</param>
		/// <exception cref="DataAdapterNotFoundException">When there is no configured <see cref="DataSource" /> mapping for the <paramref name="dataAdapterId" />.</exception>
		public static void ReadData(DataTable dataTable, IDictionary parameters, DatabaseType.DataOperation existingOperation) {
			// Same rules as the dataAdapterId overloads, except the ID comes from the operation.
			// Errors are logged and rethrown, so a failed read is not taken for an empty one.
			lock (DataAccessManager.TheBigLock) {
				string dataAdapterId = existingOperation.DataAdapterID;
				DataSource dataSource = null;
				// Cancellation is checked before the mapping lookup, so a cancelled token wins
				// over an unknown adapter ID.
				existingOperation.CancellationToken.ThrowIfCancellationRequested();
				dataSource = (DataSource)_DataAdapterMappings[dataAdapterId];
				if (dataSource == null) {
					throw new DataAdapterNotFoundException(string.Format("The DataAdapter with ID [{0}] does not have a mapping to a DataSource.", dataAdapterId), dataAdapterId);
				}

				try {
					// An Ignored source returns silently and leaves dataTable untouched.
					if (dataSource.Status == DataSourceStatus.Ignored) {
						GLog.Info("The DataSource [{0}] is Ignored. Execution of the DataAdapter with ID [{1}] was aborted.", dataSource.ID, dataAdapterId);
					}
					else {
						dataSource.ActiveDatabaseType.ReadData(dataSource.ID, dataTable, parameters, existingOperation);
					}
				}
				catch (OperationCanceledException opEx) {
					GLog.Verbose(opEx, "Operation was cancelled while attempting to read DataAdapter with ID [{0}]", dataAdapterId);
					throw;
				}
				catch (Exception anyEx) {
					// Logging reads the active connection string, or null if the active type or
					// string is missing.
					DatabaseType activeType = dataSource.ActiveDatabaseType;
					GLog.Error(anyEx, "Error attempting to read DataAdapter with ID [{0}] from Connection [{1}].", dataAdapterId,
					(activeType != null && activeType.ActiveConnString != null) ? activeType.ActiveConnString.GetSafeConnectionString() : null);
					throw;
				}
			}
		}

		/// <summary>
		/// Return all the rows from the query defined by the <paramref name="dataAdapterId" />.
		/// </summary>
		/// <param name="dataAdapterId">The Id of a <see cref="DataAdapter" /> defined in the configuration file.</param>
		/// <param name="dataTable">Where the resulting data is stored. The DataAdapter determines the <see cref="DataTable" />'s initial structure </param>
		/// <param name="parameters">A name value pair of paramters. The keys must match <see cref="SqlParameter" /> of <see cref="SqlCommand" /> defined in the configuration file. <see langword="null" /> if no parameters are required.</param>
		/// <exception cref="DataAdapterNotFoundException">When there is no configured <see cref="DataSource" /> mapping for the <paramref name="dataAdapterId" />.</exception>
		public static void ReadData(string dataAdapterId, DataTable dataTable, IDictionary parameters) {
			// Defaults to accepting changes during fill, swallowing errors, and no cancellation.
			DataAccessManager.ReadData(dataAdapterId, dataTable, parameters, true);
		}
		/// <summary>
		/// Return all the rows from the query defined by the <paramref name="dataAdapterId" />.
		/// </summary>
		/// <param name="dataAdapterId">The Id of a <see cref="DataAdapter" /> defined in the configuration file.</param>
		/// <param name="dataTable">Where the resulting data is stored. The DataAdapter determines the <see cref="DataTable" />'s initial structure </param>
		/// <param name="parameters">A name value pair of paramters. The keys must match <see cref="SqlParameter" /> of <see cref="SqlCommand" /> defined in the configuration file. <see langword="null" /> if no parameters are required.</param>
		/// <param name="acceptChangesDuringFill">Whether <see cref="DataTable.AcceptChanges()" /> gets called on the target <see cref="DataTable" /> during execution of the query.</param>
		/// <exception cref="DataAdapterNotFoundException">When there is no configured <see cref="DataSource" /> mapping for the <paramref name="dataAdapterId" />.</exception>
		public static void ReadData(string dataAdapterId, DataTable dataTable, IDictionary parameters, bool acceptChangesDuringFill) {
			DataAccessManager.ReadData(dataAdapterId, dataTable, parameters, acceptChangesDuringFill, false, CancellationToken.None);
		}
		/// <summary>
		/// Return all the rows from the query defined by the <paramref name="dataAdapterId" />.
		/// </summary>
		/// <param name="dataAdapterId">The Id of a <see cref="DataAdapter" /> defined in the configuration file.</param>
		/// <param name="dataTable">Where the resulting data is stored. The DataAdapter determines the <see cref="DataTable" />'s initial structure </param>
		/// <param name="parameters">A name value pair of paramters. The keys must match <see cref="SqlParameter" /> of <see cref="SqlCommand" /> defined in the configuration file. <see langword="null" /> if no parameters are required.</param>
		/// <param name="acceptChangesDuringFill">Whether <see cref="DataTable.AcceptChanges()" /> gets called on the target <see cref="DataTable" /> during execution of the query.</param>
		/// <param name="rethrowExceptions">if set to <c>true</c> the exceptions during sql execution will be rethrown.</param>
		/// <exception cref="DataAdapterNotFoundException">When there is no configured <see cref="DataSource" /> mapping for the <paramref name="dataAdapterId" />.</exception>
		public static void ReadData(string dataAdapterId, DataTable dataTable, IDictionary parameters, bool acceptChangesDuringFill, bool rethrowExceptions) {
			DataAccessManager.ReadData(dataAdapterId, dataTable, parameters, acceptChangesDuringFill, rethrowExceptions, CancellationToken.None);
		}
		/// <summary>
		/// Return all the rows from the query defined by the <paramref name="dataAdapterId" />.
		/// </summary>
		/// <param name="dataAdapterId">The Id of a <see cref="DataAdapter" /> defined in the configuration file.</param>
		/// <param name="dataTable">Where the resulting data is stored. The DataAdapter determines the <see cref="DataTable" />'s initial structure </param>
		/// <param name="parameters">A name value pair of paramters. The keys must match <see cref="SqlParameter" /> of <see cref="SqlCommand" /> defined in the configuration file. <see langword="null" /> if no parameters are required.</param>
		/// <param name="acceptChangesDuringFill">Whether <see cref="DataTable.AcceptChanges()" /> gets called on the target <see cref="DataTable" /> during execution of the query.</param>
		/// <param name="rethrowExceptions">if set to <c>true</c> the exceptions during sql execution will be rethrown.</param>
		/// <param name="cancellationToken">The cancellation token for this operation.</param>
		/// <exception cref="DataAdapterNotFoundException">When there is no configured <see cref="DataSource" /> mapping for the <paramref name="dataAdapterId" />.</exception>
		public static void ReadData(string dataAdapterId, DataTable dataTable, IDictionary parameters, bool acceptChangesDuringFill, bool rethrowExceptions, CancellationToken cancellationToken) {
			DataSource dataSource = null;
			// The whole database call runs under TheBigLock, so reads, updates and deletes through
			// this class are fully serialised.
			lock (DataAccessManager.TheBigLock) {
				cancellationToken.ThrowIfCancellationRequested();
				dataSource = (DataSource)_DataAdapterMappings[dataAdapterId];
				if (dataSource == null) {
					throw new DataAdapterNotFoundException(string.Format("The DataAdapter with ID [{0}] does not have a mapping to a DataSource.", dataAdapterId), dataAdapterId);
				}

				try {
					if (dataSource.Status == DataSourceStatus.Ignored) {
						GLog.Info("The DataSource [{0}] is Ignored. Execution of the DataAdapter with ID [{1}] was aborted.", dataSource.ID, dataAdapterId);
					}
					else {
						dataSource.ActiveDatabaseType.ReadData(dataSource.ID, dataAdapterId, dataTable, parameters, acceptChangesDuringFill, cancellationToken);
					}
				}
				catch (OperationCanceledException opEx) {
					GLog.Verbose(opEx, "Operation was cancelled while attempting to read DataAdapter with ID [{0}]", dataAdapterId);
					// Cancellation always propagates, even when rethrowExceptions is false.
					throw;
				}
				catch (Exception anyEx) {
					DatabaseType activeType = dataSource.ActiveDatabaseType;
					GLog.Error(anyEx, "Error attempting to read DataAdapter with ID [{0}] from Connection [{1}].", dataAdapterId,
					(activeType != null && activeType.ActiveConnString != null) ? activeType.ActiveConnString.GetSafeConnectionString() : null);

					// When rethrowing, the original exception is wrapped with the adapter ID in
					// the message, so callers see a plain Exception with it as InnerException.
					if (rethrowExceptions)
						throw new Exception("Error Processing " + dataAdapterId, anyEx);
				}
			}
		}

		/// <summary>
		/// Prepares to execute a sql command for the DataAdapterID.
		/// It returns an object representing this operation that should callers should use to complete the operation.
		/// </summary>
		/// <param name="dataAdapterId">The data adapter id.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>An object representing this operation that should callers should use to complete the operation.</returns>
		/// <exception cref="DataAdapterNotFoundException">When there is no configured <see cref="DataSource" /> mapping for the <paramref name="dataAdapterId" />.</exception>
		/// <exception cref="DataSourceIgnoredException">The data source is ignored.</exception>
		/// <exception cref="Exception">The data source did not have an active database type.</exception>
		public static DatabaseType.DataOperation PrepareUpdate(string dataAdapterId, CancellationToken cancellationToken) {
			// This lookup runs without TheBigLock, unlike the other entry points.
			DataSource dataSource = null;
			dataSource = (DataSource)_DataAdapterMappings[dataAdapterId];
			if (dataSource == null) {
				throw new DataAdapterNotFoundException(string.Format("The DataAdapter with ID [{0}] does not have a mapping to a DataSource.", dataAdapterId), dataAdapterId);
			}

			if (dataSource.Status == DataSourceStatus.Ignored) {
				throw new DataSourceIgnoredException(string.Format("The {0} Data Source is marked as Ignored.", dataSource.Name));
			}

			if (dataSource.ActiveDatabaseType != null) {
				// The returned operation belongs to the currently active database type. Pass it to
				// UpdateData(DataTable, DataOperation), which re-checks the mapping and the
				// Ignored status.
				return dataSource.ActiveDatabaseType.BeginDataOperation(dataAdapterId, true, cancellationToken);
			}

			throw new Exception(string.Format("The {0} Data Source does not have an Active Database Type.", dataSource.Name));
		}

		/// <summary>
		/// Updates data in the database(s) using the data adapter represented by the <paramref name="existingUpdate"/> object.
		/// </summary>
		/// <param name="dataTable">The <see cref="DataTable"/> to pass to the corresponding data adapter for updating.</param>
		/// <param name="existingUpdate">The existing updated to use that was returned by calling <see cref="PrepareUpdate"/>. </param>
		public static void UpdateData(DataTable dataTable, DatabaseType.DataOperation existingUpdate) {
			lock (DataAccessManager.TheBigLock) {
				string dataAdapterId = existingUpdate.DataAdapterID;
				DataSource dataSource = null;
				dataSource = (DataSource) _DataAdapterMappings[dataAdapterId];
				if (dataSource == null) {
					throw new DataAdapterNotFoundException(string.Format("The DataAdapter with ID [{0}] does not have a mapping to a DataSource.", dataAdapterId), dataAdapterId);
				}

				// Unlike ReadData, an Ignored source is an error for writes, not a silent no-op.
				if (dataSource.Status == DataSourceStatus.Ignored) {
					throw new DataSourceIgnoredException(string.Format("The {0} Data Source is marked as Ignored.", dataSource.Name));
				}

				if (dataSource.ActiveDatabaseType != null) {
					dataSource.ActiveDatabaseType.UpdateData(dataTable, existingUpdate);
				}
				else {
					throw new Exception(string.Format("The {0} Data Source does not have an Active Database Type.", dataSource.Name));
				}
			}
		}

		/// <summary>
		/// Commit all the inserts, changes and deletes made in the <paramref name="dataTable" /> to the database.
		/// </summary>
		/// <param name="dataTable">The DataTable must have the same schema as that returned by the query.</param>
		/// <param name="dataAdapterId">The Id of a <see cref="DataAdapter" /> defined in the configuration file..</param>
		/// <exception cref="DataAdapterNotFoundException">When there is no configured <see cref="DataSource" /> mapping for the <paramref name="dataAdapterId" />.</exception>
		/// <exception cref="DataSourceIgnoredException">The data source mapped for this <paramref name="dataAdapterId"/> is marked as ignored..</exception>
		public static void UpdateData(DataTable dataTable, string dataAdapterId) {
			DataAccessManager.UpdateData(dataTable, dataAdapterId, CancellationToken.None);
		}
		/// <summary>
		/// Commit all the inserts, changes and deletes made in the <paramref name="dataTable" /> to the database.
		/// </summary>
		/// <param name="dataTable">The DataTable must have the same schema as that returned by the query.</param>
		/// <param name="dataAdapterId">The Id of a <see cref="DataAdapter" /> defined in the configuration file..</param>
		/// <param name="cancellationToken">The cancellation token to cancel this update.</param>
		/// <exception cref="DataAdapterNotFoundException">When there is no configured <see cref="DataSource" /> mapping for the <paramref name="dataAdapterId" />.</exception>
		/// <exception cref="DataSourceIgnoredException">The data source mapped for this <paramref name="dataAdapterId"/> is marked as ignored..</exception>
		public static void UpdateData(DataTable dataTable, string dataAdapterId, CancellationToken cancellationToken) {
			DataSource dataSource = null;
			lock (DataAccessManager.TheBigLock) {
				dataSource = (DataSource)_DataAdapterMappings[dataAdapterId];
				if (dataSource == null) {
					throw new DataAdapterNotFoundException(string.Format("The DataAdapter with ID [{0}] does not have a mapping to a DataSource.", dataAdapterId), dataAdapterId);
				}

				if (dataSource.Status == DataSourceStatus.Ignored) {
					// if the *datasource* is marked as ignored throw an error..
					throw new DataSourceIgnoredException(string.Format("The {0} Data Source is marked as Ignored.", dataSource.Name));
				}

				if (dataSource.ActiveDatabaseType != null) {
					// Update errors are not caught here and reach the caller.
					dataSource.ActiveDatabaseType.UpdateData(dataTable, dataAdapterId, null, cancellationToken);
				}
				else {
					throw new Exception(string.Format("The {0} Data Source does not have an Active Database Type.", dataSource.Name));
				}
			}
		}

		/// <summary>
		/// Deletes all the rows from the DataSource for the dataAdapterId that match on the PrimaryKey List from the applied parameters
		/// </summary>
		/// <param name="dataAdapterId">The Id of a <see cref="DataAdapter" /> defined in the configuration file..</param>
		/// <param name="parameters">The a list of primary key values that you wish to delete from the data table</param>
		/// <exception cref="DataAdapterNotFoundException">When there is no configured <see cref="DataSource" /> mapping for the <paramref name="dataAdapterId" />.</exception>
		public static void DeleteData(string dataAdapterId, IDictionary parameters) {
			DataSource dataSource = null;
			lock (DataAccessManager.TheBigLock) {
				dataSource = (DataSource)_DataAdapterMappings[dataAdapterId];
				if (dataSource == null) {
					throw new DataAdapterNotFoundException(string.Format("The DataAdapter with ID [{0}] does not have a mapping to a DataSource.", dataAdapterId), dataAdapterId);
				}

				// Delete errors are logged at Info level and rethrown. An Ignored source is not
				// checked for.
				try {
					dataSource.ActiveDatabaseType.DeleteData(dataAdapterId, parameters);
				}
				catch (Exception anyEx) {
					DatabaseType activeType = dataSource.ActiveDatabaseType;
					GLog.Info(anyEx, "Error while deleting {0} from {1}", dataAdapterId, (activeType != null && activeType.ActiveConnString != null) ? activeType.ActiveConnString.GetSafeConnectionString() : null);
					throw;
				}
			}
		}

		#region Events

		/// <summary>
		/// Notify an application that the DataSources of the DataAccessManager has changed.
		/// </summary>
		public static event DataSourcesChangedEventHandler DataSourcesChanged;
		/// <summary>
		/// This is used to invoke the DataSourcesChanged event.
		/// </summary>
		/// <param name="e">Data passed to the event.</param>
		private static void OnDataSourcesChanged(IDictionary<string, DataSource> e) {
			// Copy-free null check: a handler removed on another thread between the test and the
			// call can still be invoked.
			if (DataSourcesChanged != null) {
				DataSourcesChanged(e);
			}
		}

		/// <summary>
		/// The active connection string of an active Database Type of a data source changed. 
		/// This happens when a database type is set as active on a data source.
		/// </summary>
		public static event System.EventHandler<ActiveConnectionStringChangedEventArgs> ActiveConnectionStringChanged;
		/// <summary>
		/// This is used to invoke the ActiveConnectionStringChanged event.
		/// </summary>
		/// <param name="dataSource">The DataSource object the database type that has changed its active connection string is in.</param>
		/// <param name="connString">The ConnectionString that has become active.</param>
		private static void doActiveConnectionStringChanged(DataSource dataSource, DatabaseTypeConnString connString) {
			// Raised with a null sender. The data source is carried in the event args.
			if (ActiveConnectionStringChanged != null) {
				ActiveConnectionStringChanged(null, new ActiveConnectionStringChangedEventArgs(dataSource, connString));
			}
		}

		/// <summary>
		/// This method is used to fire the ActiveConnectionStringChanged event
		/// of each data source.
		/// </summary>
		/// <param name="sender">The object that broadcast the event.</param>
		/// <param name="e">The event data.</param>
		static void ds_ActiveDBTypeConnStringChanged(object sender, ConnectionStringEventArgs e) {
			// The sender must be a DataSource, as only DataSource events subscribe here during
			// LoadSettings.
			doActiveConnectionStringChanged((DataSource)sender, e.ConnectionString);
		}


		/// <summary>
		/// Notify an application that DataSources of the DataAccessManager has changed, also provide information
		/// on the new status of the problem data source. 
		/// </summary>
		public static event System.EventHandler<DataSourceStatusChangedEventArgs> DataSourceStatusChanged;
		/// <summary>
		/// This is used to invoke the DataSourceStatusChanged event.
		/// </summary>
		/// <param name="dataSource">The data source whose status changed.</param>
		private static void doDataSourceStatusChanged(DataSource dataSource) {
			// Raised with a null sender. The args carry the data source and its status at the
			// moment of raising.
			if (DataSourceStatusChanged != null) {
				DataSourceStatusChanged(null, new DataSourceStatusChangedEventArgs(dataSource, dataSource.Status));
			}
		}

		/// <summary>
		/// This method is used to fire the DataSourceStatusChanged event
		/// of each data source.
		/// </summary>
		/// <param name="sender">The object that broadcast the event.</param>
		/// <param name="e">The event data.</param>
		static void dataSource_StatusChanged(object sender, System.EventArgs e) {
			DataAccessManager.doDataSourceStatusChanged((DataSource)sender);
		}
		#endregion

		#region Data Reader/Updater methods

		/// <summary>
		/// Gets the connection from a given data adapter.
		/// </summary>
		/// <param name="iDataAdapter">The data adapter that contains commands that have a connection that will be used to check the connection string currently in use.</param>
		/// <returns>A connection object from one of the commands in the data adapter pass.</returns>
		private static IDbConnection GetDataAdapterConnection(IDbDataAdapter iDataAdapter) {
			IDbConnection idbConnection = null;
			// The first non-null command in the order Select, Insert, Update, Delete supplies the
			// connection. The result is null when the adapter has no commands.
			if (iDataAdapter.SelectCommand != null) {
				idbConnection = iDataAdapter.SelectCommand.Connection;
			}
			else if (iDataAdapter.InsertCommand != null) {
				idbConnection = iDataAdapter.InsertCommand.Connection;
			}
			else if (iDataAdapter.UpdateCommand != null) {
				idbConnection = iDataAdapter.UpdateCommand.Connection;
			}
			else if (iDataAdapter.DeleteCommand != null) {
				idbConnection = iDataAdapter.DeleteCommand.Connection;
			}
			return idbConnection;
		}

		/// <summary>
		/// Pushes all changes in two passes. Rows that fail only because of a duplicate or unique
		/// key are re-marked as modified and retried. Any error left after the retry throws.
		/// </summary>
		private static void UpdateDataTable(DataTable dataTable, System.Data.Common.DbDataAdapter dataAdapter) {
			DataRow[] errorsArray = null;
			System.Text.StringBuilder fullErrorString = null;

			// With ContinueUpdateOnError, failing rows get RowError set instead of stopping the
			// batch, which is what GetErrors collects below.
			dataAdapter.ContinueUpdateOnError = true;
			dataAdapter.Update(dataTable);
			if (dataTable.HasErrors) {
				// GR-710 Field to Integrate: GSR-809 Enable updating of tables with unique primary keys, which do not auto-increment in SQL Server
				// Gets all Row Errors where tye Error is constrained to be unique OR cannot insert duplicate keys (this can be caused by duplicate keys in data that needs to be uploaded or duplicated records accounts) 
				// and then marks them as unchanged.
				errorsArray = dataTable.GetErrors();
				foreach (DataRow row in errorsArray) {
					// Matches the ADO.NET unique-constraint message, for example "Column 'ID' is
					// constrained to be unique.  Value '5' is already present.". Note the two
					// spaces after each full stop.
					Regex rgx = new Regex(@"Column .+ is constrained to be unique\.  Value .+ is already present\.");
					// Only add the rows back in if they cause unrihgt primary key errors in THIS table or in a FK error.				
					if (
					// This error is when the table has a primary key defined on its constraints
					rgx.Match(row.RowError).Success
					|| (row.RowError.IndexOf("Violation of PRIMARY KEY constraint") != -1 && row.RowError.IndexOf("Cannot insert duplicate key in object") != -1)
					||
					// This is very odd. This happens when you have filluperrors = true OR there is a primary key constraint on a page. see Field to Integrate: GSR-809 
					(row.RowError.IndexOf("The changes you requested to the table were not successful because they would create duplicate values in the index, primary key, or relationship.  Change the data in the field or fields that contain duplicate data, remove the index, or redefine the index to permit duplicate entries and try again.") != -1)) {
						//Dont be fooled. The accept changes will take it's status back to unchanged. The begin and end edit that follow will push it back into an editing state. This has been fixed in 1.1 SP1
						row.AcceptChanges();
						row.BeginEdit();
						row.EndEdit();
					}
					else {
						// Rows with any other error are only traced. They are still passed to the
						// second Update with their original state.
						Trace.WriteLineIf(DataAccessManager.tSwitch.TraceError, row.RowError);
					}
				}
				// Retries every row that had an error, not only the duplicate-key rows reset
				// above.
				dataAdapter.Update(errorsArray);
				if (dataTable.HasErrors) {
					// Has rebuilding the table errored? If so we need to bail.
					errorsArray = dataTable.GetErrors();
					fullErrorString = new System.Text.StringBuilder();
					foreach (DataRow badRow in errorsArray) {
						fullErrorString.AppendFormat("{0}\n", badRow.RowError);
					}
					if (fullErrorString.Length > 0) {
						// The message holds the count and the first error. For example, 3 failing
						// rows give "3 Data Errors : <first RowError>", and every RowError, one
						// per line, goes in the inner exception.
						throw new DataException(string.Format(CultureInfo.CurrentCulture, "{0} Data Errors : {1}", errorsArray.Length, errorsArray[0].RowError),
						new DataException(fullErrorString.ToString()));
					}
				}
			}
		}
		#endregion

		#region SQL Connection methods

		/// <summary>
		/// Displays a user interface to assist in creating a valid SQL Server connection string.
		/// </summary>
		/// <param name="connString">The connection string.</param>
		/// <param name="name">The Name of the Connection in Question.</param>
		/// <param name="def">The Default value for this Connection.</param>
		/// <param name="desc">The description of the connection in question.</param>
		/// <returns>
		///   <see langword="true" /> if is a valid connection string, otherwise <see langword="false" />.
		/// </returns>
		public static bool CreateSQLConnectionString(ref string connString, string name, string def, string desc) {
			return DataAccessManager.CreateSQLConnectionString(ref connString, name, def, desc, null);
		}

		/// <summary>
		/// Displays a user interface to assist in creating a valid SQL Server connection string.
		/// </summary>
		/// <param name="connString">The connection string.</param>
		/// <param name="name">The Name of the Connection in Question.</param>
		/// <param name="def">The Default value for this Connection.</param>
		/// <param name="desc">The description of the connection in question.</param>
		/// <param name="parent">The parent form of this dialog.</param>
		/// <returns>
		///   <see langword="true" /> if is a valid connection string, otherwise <see langword="false" />.
		/// </returns>
		public static bool CreateSQLConnectionString(ref string connString, string name, string def, string desc, IWin32Window parent) {
			MSSQLConnectionStringDialog conn = new MSSQLConnectionStringDialog();
			conn.sCurrentConnection = name;
			conn.DefaultValue = def;
			conn.Description = desc;

			// connString is changed only on OK. On cancel it keeps the caller's value and false is
			// returned.
			if (conn.ShowDialog(parent) == DialogResult.OK) {
				connString = conn.ConnectionString;
				return true;
			}
			return false;
		}
		#endregion

		#region Oracle Connection methods

		/// <summary>
		/// Displays a user interface to assist in creating a valid Oracle connection string.
		/// </summary>
		/// <param name="connString">The connection string.</param>
		/// <param name="name">The name of the connection in question.</param>
		/// <param name="def">The default value for this connection.</param>
		/// <param name="desc">The description of the connection in question.</param>
		/// <returns>
		///   <see langword="true" /> if is a valid connection string, otherwise <see langword="false" />.
		/// </returns>
		public static bool CreateOracleConnectionString(ref string connString, string name, string def, string desc) {
			return DataAccessManager.CreateOracleConnectionString(ref connString, name, def, desc, null);
		}

		/// <summary>
		/// Displays a user interface to assist in creating a valid Oracle connection string.
		/// </summary>
		/// <param name="connString">The connection string.</param>
		/// <param name="name">The name of the connection in question.</param>
		/// <param name="def">The default value for this connection.</param>
		/// <param name="desc">The description of the connection in question.</param>
		/// <param name="parent">The parent form of this dialog.</param>
		/// <returns>
		///   <see langword="true" /> if is a valid connection string, otherwise <see langword="false" />.
		/// </returns>
		public static bool CreateOracleConnectionString(ref string connString, string name, string def, string desc, IWin32Window parent) {
			// Unlike the SQL Server variant, name, def and desc are not passed to this dialog.
			OracleConnectionStringDialog conn = new OracleConnectionStringDialog();
			if (conn.ShowDialog(parent) == DialogResult.OK) {
				connString = conn.ConnectionString;
				return true;
			}
			return false;
		}
		#endregion

		#region Misc

		/// <summary>
		/// Checks if an exception is valid, by checking if the data adapter Id exists.
		/// </summary>
		/// <param name="dataAdapterId">The data adapter Id to check.</param>
		/// <exception cref="Exception">If an invalid data adapter Id was detected, an exception is thrown.</exception>
		public static void AssertValidDataAdapterId(string dataAdapterId) {
			// Throws a plain Exception rather than DataAdapterNotFoundException. Before Initialise
			// the mapping table is null, and this throws NullReferenceException.
			if (!_DataAdapterMappings.Contains(dataAdapterId)) {
				throw new Exception(string.Format("Invalid DataAdapter Id: {0}", dataAdapterId));
			}
		}
		#endregion

		#region Delegates
		/// <summary>
		/// This delegate represents the events handler method for the DataSourcesChanged event.
		/// </summary>
		public delegate void DataSourcesChangedEventHandler(IDictionary<string, DataSource> e);
		#endregion

	}
}
