/*
 * Shared fixtures for the data access tests. A collection definition keeps them from running in
 * parallel, a base class gives each test its own folder, settings file and database files, and a
 * fixed-answer IUserInterface records prompt texts. A test usually calls Database to make
 * connection strings, WriteSettings to store them in the settings file, then Load to read the
 * config and settings into the static manager. Dispose clears the manager and deletes the folder,
 * so the next test starts empty.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LorneLix.Data.DatabaseAccess;
using LorneLix.Net.Http;
using Oracle.ManagedDataAccess.Client;
using Xunit;

namespace LorneLix.Tests.DataAccess
{
    /// <summary>
    /// DataAccessManager is static, so its tests run one at a time.
    /// </summary>
    [CollectionDefinition("DataAccessManager", DisableParallelization = true)]
    public class DataAccessManagerCollection
    {
    }

    /// <summary>
    /// A folder of SQLite files behind the Oracle stand-in, the shipped configuration, and a
    /// settings file written as SaveSettings writes it.
    /// </summary>
    public abstract class DataAccessTestBase : IDisposable
    {
        protected const string SourceId = "UpdateEngineData";
        /// <summary>
        /// A new GUID per instance keeps each test's files apart from the files of any other test.
        /// </summary>
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "dam-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Collects the key and value pairs the manager passes to the callback given in Load.
        /// </summary>
        protected readonly Dictionary<string, string> Session = new Dictionary<string, string>();
        protected static readonly FileInfo Config = new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DataAccessManagerConfig.xml"));

        protected DataAccessTestBase()
        {
            Directory.CreateDirectory(Folder);
            // Turns off the setup form during loads, so a load never blocks on a dialog; a test
            // that wants the form sets this back to false.
            DataAccessManager.SuppressSetupDuringLoad = true;
            // A window left by another test (the programs set it) would own the dialogs here.
            DataAccessManager.DialogOwner = null;
        }

        protected FileInfo SettingsFile => new FileInfo(Path.Combine(Folder, "DataAccessManager.settings.xml"));

        protected static DataSource Source => DataAccessManager.DataSources[SourceId];

        protected static DatabaseType Oracle => Source.DatabaseTypes["oracle"];

        /// <summary>
        /// An Oracle connection string on a new SQLite file: empty, or with the configured version
        /// scripts up to the given version run through the database type's own install path.
        /// </summary>
        protected string Database(string name, decimal installedVersion = 0)
        {
            var path = Path.Combine(Folder, name + ".db");
            // The file is created empty before any connection is opened on it.
            File.WriteAllBytes(path, new byte[0]);
            // Each string gets the password "pw-" plus its name, so tests can tell from the text
            // which string was exported.
            var connectionString = $"Data Source={path};User Id=engine;Password=pw-{name};";
            if (installedVersion > 0)
            {
                var config = new DataAccessManagerConfig();
                config.ReadXml(Config.FullName);
                // Deletes the install scripts newer than installedVersion before the type is
                // built. With 2, only the scripts of versions 2 and below are run.
                foreach (DataAccessManagerConfig.InstallScriptRow script in config.InstallScript.Where(s => s.Version > installedVersion).ToList())
                    script.Delete();
                var type = new OracleDatabase(config.DatabaseTypes.Single(t => t.DBType == "oracle"));
                type.EnsureDatabaseVersionIsCurrent(connectionString, false);
            }
            return connectionString;
        }

        /// <summary>
        /// Opens a new connection for each call and returns the first column of the first row of
        /// the query.
        /// </summary>
        protected static object Scalar(string connectionString, string sql, params OracleParameter[] parameters)
        {
            using (var connection = new OracleConnection(connectionString))
            {
                connection.Open();
                var command = new OracleCommand(sql, connection);
                foreach (var parameter in parameters)
                    command.Parameters.Add(parameter);
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Writes one source row, one oracle type row naming activeId as active, and one row per
        /// connection string, each stored through Encryption.Encrypt.
        /// </summary>
        protected void WriteSettings(string status, string activeId, params (string id, string connectionString)[] connectionStrings)
        {
            var settings = new DataAccessManagerSettings();
            var source = settings.DataSourceSettings.NewDataSourceSettingsRow();
            source.DataSourceID = SourceId;
            source.ActiveDatabaseTypeID = "oracle";
            source.DataSourceStatus = status;
            settings.DataSourceSettings.AddDataSourceSettingsRow(source);
            var type = settings.DatabaseTypeSettings.AddDatabaseTypeSettingsRow("oracle", activeId, source);
            foreach (var (id, connectionString) in connectionStrings)
                settings.ConnectionStrings.AddConnectionStringsRow(id, Encryption.Encrypt(connectionString), type);
            // IgnoreSchema writes only the data, without the schema.
            settings.WriteXml(SettingsFile.FullName, XmlWriteMode.IgnoreSchema);
        }

        protected void Load(Mode mode = Mode.Normal)
        {
            // Always uses the shipped config and this test's settings file, and routes session
            // values into Session.
            DataAccessManager.LoadSettings(Config, SettingsFile, mode, (key, value) => Session[key] = value);
        }

        public virtual void Dispose()
        {
            // Clears the static manager first, so no loaded source carries over into the next
            // test.
            DataAccessManager.ClearSettings();
            DataAccessManager.SuppressSetupDuringLoad = false;
            // An IOException while deleting is ignored, so a file still held open does not fail
            // the teardown.
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// Answers every prompt with one result and keeps the messages.
    /// </summary>
    public class AnsweringUserInterface : IUserInterface
    {
        /// <summary>
        /// The same answer is returned for every prompt, whatever its buttons are.
        /// </summary>
        private readonly DialogResult _answer;
        public readonly List<string> Messages = new List<string>();

        public AnsweringUserInterface(DialogResult answer)
        {
            _answer = answer;
        }

        public DialogResult Show(string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            Messages.Add(message);
            return _answer;
        }

        public DialogResult Show(IWin32Window owner, string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) =>
            Show(message, caption, buttons, icon);
    }
}
