/*
 * A dialog that builds or edits a named SQL Server connection string, either field by field on a
 * wizard tab or as raw text on an advanced tab. The wizard controls are copied into a
 * keyword-to-value dictionary, where a missing key means an unset field. GetConnectionString joins
 * the dictionary entries as key=value; pairs. The advanced text goes through MSSQL.HiddenPassword,
 * with the wizard password box holding the password. A UDP broadcast scan fills the server list,
 * and the database list is read from sys.databases once the server and credentials pass the same
 * checks ValidateForm uses. Test, OK and install all run ValidateForm, which opens a real
 * connection, and then TestWithUpgrade on the database type, with its UserInterface swapped for
 * the duration.
 */
using System;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Data;
using Serilog;

namespace LorneLix.Data.DatabaseAccess.Interfaces
{
    using EventArgs = System.EventArgs;

    /// <summary>
    /// Summary description for MSSQLConnStringDialog.
    /// </summary>
    public class MSSQLConnStringDialog : System.Windows.Forms.Form
    {
        /// <summary>
        /// Serilog logger tagged with this class and shared by all instances; handlers log warnings
        /// and errors here before showing a message box.
        /// </summary>
        private static readonly ILogger _logger = Log.ForContext<MSSQLConnStringDialog>();

        #region private classes
        /// <summary>
        /// Outcome of ValidateForm. HasValidationError true with an empty ErrorMessage means the
        /// problem was already marked on a control through errpInputError. ErrorMessage is filled
        /// only when opening the connection fails, and callers show a message box only in that
        /// case.
        /// </summary>
        private class ValidationResult
        {
            public string ErrorMessage { get; set; }

            public bool HasValidationError { get; set; }

            public ValidationResult()
            {
                ErrorMessage = "";
                HasValidationError = false;
            }

            public ValidationResult(string Message, bool Error)
            {
                ErrorMessage = Message;
                HasValidationError = Error;
            }
        }
        #endregion

        private System.Windows.Forms.Button btnTest;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.TabPage tabpConnStringCreate;
        private System.Windows.Forms.Button btnWizInstallDB;
        private System.Windows.Forms.ComboBox cmbWizDatabase;
        private System.Windows.Forms.GroupBox grpAuth;
        private System.Windows.Forms.TextBox txtWizPass;
        private System.Windows.Forms.TextBox txtWizUser;
        private System.Windows.Forms.RadioButton radWizUser;
        private System.Windows.Forms.RadioButton radWizIntegrated;
        private System.Windows.Forms.Label lblWizUser;
        private System.Windows.Forms.Label lblWizPass;
        private System.Windows.Forms.Button btnWizInstallServer;
        private System.Windows.Forms.ComboBox cmbWizServer;
        private System.Windows.Forms.Label lblWizServer;
        private System.Windows.Forms.Label lblWizDatabase;

        private System.Windows.Forms.TabPage tabpConnStringAdvanced;
        private System.Windows.Forms.TextBox txtAdvConnString;
        private System.Windows.Forms.Label lblAdvConnString;
        private System.Windows.Forms.Label lblConnName;
        private System.Windows.Forms.TextBox txtConnName;
        private System.Windows.Forms.Panel pnlBottom;
        private System.Windows.Forms.Panel pnlTop;
        private System.Windows.Forms.ErrorProvider errpInputError;
        private System.Windows.Forms.TabControl tabcMain;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Placeholder put first in the database drop-down while installing is allowed.
        /// SetAllConnectionStringProperties maps it to no Initial Catalog, and
        /// btnWizInstallDB_Click treats it as a request to create a new database.
        /// </summary>
        private const string INSTALL_DATABASE_DROP_DOWN_ITEM = "<Install New Database>";
        private const string BUTTON_INSTALL_DATABASE = "Install Database";
        private const string BUTTON_INSTALL_TABLES = "Install Tables";
        /// <summary>
        /// These keyword names serve both as dictionary keys and as the text written into
        /// connection strings, so they must match the keywords in the regexes below.
        /// </summary>
        private const string DATASOURCE = "Data Source";
        private const string USERID = "User Id";
        private const string PASSWORD = "Password";
        private const string INTEGRATED = "Integrated Security";
        private const string PERSISTSECURITYINFO = "Persist Security Info";
        private const string INITIALCATALOG = "Initial Catalog";

        private MSSQLDatabase _DatabaseType;
        /// <summary>
        /// Catalog-less connection string last used to fill the database list.
        /// cmbWizDatabase_DropDown skips the reload while it is unchanged and resets it to null
        /// after a failure.
        /// </summary>
        private string _lastUsedConnectinStringForDatabaseList;
        /// <summary>
        /// Semicolons are stripped from the server box because one would split the joined Data
        /// Source value into an extra pair.
        /// </summary>
        private Regex regServerNameIllegalChars = new Regex(@"[;]");
        /// <summary>
        /// Each pattern ignores case and captures the value up to the next semicolon, and it needs
        /// that trailing semicolon. In "Data Source=DB1;Initial Catalog=Sales" the catalog is not
        /// found, because nothing follows "Sales". A value containing '=' is not captured either.
        /// </summary>
        private Regex regDataSource = new Regex(@"(?i)Data Source=([^;=]*);");
        private Regex regUserID = new Regex(@"(?i)User Id=([^;=]*);");
        private Regex regPassword = new Regex(@"(?i)Password=([^;=]*);");
        private Regex regInitialCatalog = new Regex(@"(?i)Initial Catalog=([^;=]*);");
        /// <summary>
        /// Matches only the literal SSPI value, so LoadConnectionString does not recognise
        /// "Integrated Security=True;".
        /// </summary>
        private Regex regIntegratedSecurity = new Regex(@"(?i)Integrated Security=SSPI;");
        /// <summary>
        /// Wizard-tab state. SetConnectionStringProperty removes a key when given an empty string,
        /// so a missing key means an unset field, which the validation checks test with
        /// ContainsKey.
        /// </summary>
        private Dictionary<string, string> _ConnectionStringProperties = new Dictionary<string, string>();

        /// <summary>
        /// InitializeComponent must run first because every later step touches controls. Persist
        /// Security Info=True is seeded here and no method removes it, so it appears in every
        /// wizard-built string. The server scan runs synchronously here, so building the dialog can
        /// block for the full scan timeout.
        /// </summary>
        public MSSQLConnStringDialog(MSSQLDatabase dbType)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            _DatabaseType = dbType;

            SetConnectionStringProperty(PERSISTSECURITYINFO, "True");

            cmbWizServer_DropDown(null, null);

            // With a null dbType the install buttons keep their designer states: the server button
            // disabled and the database button enabled.
            if (_DatabaseType != null)
            {
                if (_DatabaseType.CanInstallOrUpdateDatabse)
                {
                    this.btnWizInstallServer.Enabled = true;
                    this.btnWizInstallDB.Enabled = true;
                }
                else
                {
                    this.btnWizInstallServer.Enabled = false;
                    this.btnWizInstallDB.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Fills both tabs from the existing string before setting the name; a null or empty
        /// connection string leaves everything but the name at its defaults.
        /// </summary>
        public MSSQLConnStringDialog(MSSQLDatabase dbType, DatabaseTypeConnString connString)
            : this(dbType)
        {
            if (connString != null)
            {
                if (!String.IsNullOrEmpty(connString.ConnectionString))
                {
                    LoadConnectionString(connString.ConnectionString);
                }
                txtConnName.Text = connString.ID;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Rebuilt on every read from the name box and whichever tab is selected, so switching tabs
        /// changes what is returned.
        /// </summary>
        public DatabaseTypeConnString ConnectionString
        {
            get
            {
                return new DatabaseTypeConnString(txtConnName.Text, GetConnectionString());
            }
        }

        /// <summary>
        /// Treats the reply as alternating key and value items split on semicolons, and returns the
        /// item after the first key equal to field, ignoring case, or null when none matches. For
        /// "ServerName;DB1;InstanceName;SQLEXPRESS" and field "instancename", index 0 fails, index
        /// 2 matches, and "SQLEXPRESS" is returned.
        /// </summary>
        private string GetFieldFromServerInfo(string field, string info)
        {
            String[] vals = info.Split(new char[] { ';' });
            for (int i = 0; i < vals.Length; i += 2)
            {
                if (vals[i].ToLower() == field.ToLower())
                {
                    return vals[i + 1];
                }
            }
            return null;
        }

        /// <summary>
        /// Where the server scan sends its query: the broadcast address, unless the appSettings key
        /// "SqlServerBrowserAddress" names another.
        /// </summary>
        private static IPAddress SqlServerBrowserAddress =>
            IPAddress.TryParse(System.Configuration.ConfigurationManager.AppSettings["SqlServerBrowserAddress"], out var address) ? address : IPAddress.Broadcast;

        /// <summary>
        /// Sends one datagram to SqlServerBrowserAddress and collects one name per reply until a
        /// receive times out. With no replies the scan costs the full 3000 ms wait; after the first
        /// reply each further wait drops to 300 ms.
        /// </summary>
        public string[] GetServers()
        {
            Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // Required for SendTo to accept a broadcast destination, which SqlServerBrowserAddress
            // returns by default.
            s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
            s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 3000);

            StringCollection col = new StringCollection();
            try
            {
                // The request is this single byte. Replies are read into a 1024-byte buffer, one
                // datagram per Receive.
                byte[] buffer = new byte[1];
                buffer[0] = 0x02;

                IPEndPoint endPt = new IPEndPoint(SqlServerBrowserAddress, 1434);
                s.SendTo(buffer, endPt);

                int nBytesRead = 0;
                byte[] resp = new byte[1024];
                do
                {

                    nBytesRead = s.Receive(resp);
                    ///---1- & 2- bytes are for the header "Length of packet"
                    string name = GetFieldFromServerInfo("servername", System.Text.Encoding.ASCII.GetString(resp, 3, nBytesRead));
                    string instance = GetFieldFromServerInfo("instancename", System.Text.Encoding.ASCII.GetString(resp, 3, nBytesRead));
                    // A reply with no instance name, or with MSSQLSERVER, is listed by host alone;
                    // any other instance is listed as host\instance. For example, DB1 and
                    // SQLEXPRESS give "DB1\SQLEXPRESS".
                    col.Add((instance == null || instance == "MSSQLSERVER") ? name : name + @"\" + instance);
                    s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 300);
                }
                while (nBytesRead != 0);
            }
            catch (SocketException e)
            {
                // The loop usually ends through one of these exceptions rather than a zero-byte
                // read, so a timeout here is the normal end of a scan and the names gathered so
                // far are returned. Any other socket error propagates to the caller.
                if ((e.ErrorCode == 10060) || (e.ErrorCode == 10065) || (e.SocketErrorCode == SocketError.WouldBlock))
                {
                    // Connection timed-out (Mono reports a receive timeout as WouldBlock) or Host Unreachable.  Do nothing
                }
                else
                {
                    // Rethrow - We don't know what kind of error this is...
                    throw;
                }
            }
            finally
            {
                s.Close();
            }

            // Names come back in reply order, with no duplicates removed.
            string[] Servers = new string[col.Count];
            col.CopyTo(Servers, 0);

            return Servers;
        }

        /// <summary>
        /// Connects with only the server and credential keys, leaving out Initial Catalog, and
        /// lists every name in sys.databases. Any failure yields an empty array instead of an
        /// exception. Callers that must tell a failure from an empty server have to test the
        /// connection themselves, as cmbWizDatabase_DropDown does.
        /// </summary>
        public string[] GetServerDatabases()
        {
            string connectionString = GenerateConnectionStringFromProperties(new string[] { DATASOURCE, USERID, PASSWORD, INTEGRATED });
            List<string> databases = new List<string>();

            using (SqlConnection sqlConnWizards = new SqlConnection(connectionString))
            {
                try
                {
                    sqlConnWizards.Open();
                    SqlCommand command = sqlConnWizards.CreateCommand();
                    command.CommandText = @"SELECT name FROM sys.databases";
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            databases.Add(reader.GetString(0));
                        }
                    }
                    sqlConnWizards.Close();
                }
                catch (Exception ex)
                {
                    // Compared against the lower-cased exception text; for every other failure no
                    // control is marked.
                    if (ex.Message.ToLower().IndexOf("login failed for user") >= 0)
                    {
                        this.errpInputError.SetError(txtWizPass, "Password Incorrect");
                    }

                    databases.Clear();
                }
            }

            return databases.ToArray();
        }

        private string GetConnectionString()
        {
            // Every dictionary entry, including Persist Security Info, is written as key=value;
            // with no quoting or escaping of values.
            if (tabcMain.SelectedTab == tabpConnStringCreate)
            {
                StringBuilder connString = new StringBuilder();
                foreach (var kvp in _ConnectionStringProperties)
                {
                    connString.AppendFormat("{0}={1};", kvp.Key, kvp.Value);
                }

                return connString.ToString();
            }
            else
            {
                return GetAdvancedConnectionString();
            }
        }

        /// <summary>
        /// The advanced text is passed to MSSQL.HiddenPassword.Unhide together with the wizard
        /// password box, so the result depends on txtWizPass as well as on what was typed on this
        /// tab.
        /// </summary>
        private string GetAdvancedConnectionString()
        {
            string advInputConnString = txtAdvConnString.Text;
            return MSSQL.HiddenPassword.Unhide(advInputConnString, txtWizPass.Text);
        }

        /// <summary>
        /// Hide is given a callback that writes a password into txtWizPass, which is the box
        /// GetAdvancedConnectionString later hands to Unhide.
        /// </summary>
        private void SetAdvancedConnectionString(string value)
        {
            txtAdvConnString.Text = MSSQL.HiddenPassword.Hide(value, password => txtWizPass.Text = password);
        }

        /// <summary>
        /// Copies a stored string into both tabs through the regexes; any keyword that does not
        /// match leaves its control and dictionary entry as they were. User Id and Password are
        /// applied only as a pair. Integrated Security is checked afterwards, so a string carrying
        /// both ends with integrated security selected and the user and password keys removed.
        /// </summary>
        private void LoadConnectionString(string connString)
        {
            Match dataSourceMatch = regDataSource.Match(connString);
            if (dataSourceMatch.Success)
            {
                cmbWizServer.Text = dataSourceMatch.Groups[1].ToString();
                SetConnectionStringProperty(DATASOURCE, dataSourceMatch.Groups[1].ToString());
            }

            Match userIDMatch = regUserID.Match(connString);
            Match passMatch = regPassword.Match(connString);
            if (userIDMatch.Success && passMatch.Success)
            {
                txtWizUser.Text = userIDMatch.Groups[1].ToString();
                txtWizPass.Text = passMatch.Groups[1].ToString();
                SetConnectionStringProperty(USERID, userIDMatch.Groups[1].ToString());
                SetConnectionStringProperty(PASSWORD, passMatch.Groups[1].ToString());
                SetConnectionStringProperty(INTEGRATED, String.Empty);
                radWizUser.Checked = true;
            }

            Match integratedSecurityMatch = regIntegratedSecurity.Match(connString);
            if (integratedSecurityMatch.Success)
            {
                SetConnectionStringProperty(INTEGRATED, "SSPI");
                SetConnectionStringProperty(USERID, String.Empty);
                SetConnectionStringProperty(PASSWORD, String.Empty);
                radWizIntegrated.Checked = true;
            }

            Match dbNameMatch = regInitialCatalog.Match(connString);
            if (dbNameMatch.Success)
            {
                cmbWizDatabase.Text = dbNameMatch.Groups[1].ToString();
                SetConnectionStringProperty(INITIALCATALOG, dbNameMatch.Groups[1].ToString());
            }

            // Done last so the advanced tab holds the whole string, including keywords the wizard
            // does not parse.
            SetAdvancedConnectionString(connString);
        }

        /// <summary>
        /// Copies the wizard controls into the dictionary. It must run before any check of the
        /// dictionary, because editing a control does not update the dictionary by itself. Blank
        /// boxes remove their keys, which is how empty fields are detected.
        /// </summary>
        private void SetAllConnectionStringProperties()
        {
            SetConnectionStringProperty(DATASOURCE, cmbWizServer.Text);
            // With integrated security selected, the user and password keys are dropped even when
            // the boxes still hold text, so the joined string does not carry both login forms.
            if (radWizIntegrated.Checked)
            {
                SetConnectionStringProperty(USERID, String.Empty);
                SetConnectionStringProperty(PASSWORD, String.Empty);
                SetConnectionStringProperty(INTEGRATED, "SSPI");
            }
            else
            {
                SetConnectionStringProperty(USERID, txtWizUser.Text);
                SetConnectionStringProperty(PASSWORD, txtWizPass.Text);
                SetConnectionStringProperty(INTEGRATED, String.Empty);
            }
            // The placeholder is not a database name, so it becomes no Initial Catalog, which
            // ValidateForm then reports as a missing database.
            if (cmbWizDatabase.Text == null || cmbWizDatabase.Text == INSTALL_DATABASE_DROP_DOWN_ITEM)
            {
                SetConnectionStringProperty(INITIALCATALOG, String.Empty);
            }
            else
            {
                SetConnectionStringProperty(INITIALCATALOG, cmbWizDatabase.Text);
            }
        }

        /// <summary>
        /// An empty string removes the key. Any other value, null included, is stored or overwrites
        /// the old one, so each keyword appears at most once.
        /// </summary>
        private void SetConnectionStringProperty(string property, string val)
        {
            if (val == String.Empty)
            {
                _ConnectionStringProperties.Remove(property);
            }
            else
            {
                _ConnectionStringProperties[property] = val;
            }
        }

        /// <summary>
        /// Emits only the listed keys, in the given order, skipping keys that are absent or null.
        /// For example, with DB1 and integrated security set, the four keys give "Data
        /// Source=DB1;Integrated Security=SSPI;".
        /// </summary>
        private string GenerateConnectionStringFromProperties(string[] properties)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string p in properties)
            {
                string val;
                if (_ConnectionStringProperties.TryGetValue(p, out val) && val != null)
                {
                    sb.AppendFormat("{0}={1};", p, val);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Stops at the first problem, in this order: the connection name, then on the wizard tab
        /// the server, the user id and password when user login is selected, and the database. Each
        /// of these marks its control and leaves ErrorMessage empty. Only when all of them pass is
        /// a real connection opened; an open failure is logged and returned together with the
        /// exception text.
        /// </summary>
        private ValidationResult ValidateForm()
        {
            ValidationResult result = new ValidationResult();
            // Checked before the tab test, so a missing name is reported on either tab.
            if (txtConnName.Text == String.Empty)
            {
                string s = "Please Enter a Name for this Connection String";
                this.errpInputError.SetError(this.txtConnName, s);

                result.ErrorMessage = "";
                result.HasValidationError = true;

                return result;
            }

            string entireConnectionString;

            if (tabcMain.SelectedTab == tabpConnStringCreate)
            {
                // Refreshes the dictionary from the controls so the checks below see the current
                // input.
                SetAllConnectionStringProperties();

                if (!_ConnectionStringProperties.ContainsKey(DATASOURCE))
                {
                    string s = "Please Enter or Select a Server";
                    this.errpInputError.SetError(this.cmbWizServer, s);

                    result.ErrorMessage = "";
                    result.HasValidationError = true;

                    return result;
                }

                if ((radWizUser.Checked) && (!_ConnectionStringProperties.ContainsKey(USERID)))
                {
                    string s = "Please Enter a User Id to access the selected server";
                    this.errpInputError.SetError(this.txtWizUser, s);

                    result.ErrorMessage = "";
                    result.HasValidationError = true;

                    return result;
                }

                // A blank password counts as missing, because SetConnectionStringProperty removes
                // empty values, so user login here always needs a non-empty password.
                if ((radWizUser.Checked) && (!_ConnectionStringProperties.ContainsKey(PASSWORD)))
                {
                    string s = "Please Enter the Password for the entered User Id";
                    this.errpInputError.SetError(this.txtWizPass, s);

                    result.ErrorMessage = "";
                    result.HasValidationError = true;

                    return result;
                }

                // The database key exists only when the box names something other than the
                // placeholder.
                if (!_ConnectionStringProperties.ContainsKey(INITIALCATALOG))
                {
                    string s = "Please Enter or Select a Database to use";
                    this.errpInputError.SetError(this.cmbWizDatabase, s);

                    result.ErrorMessage = "";
                    result.HasValidationError = true;

                    return result;
                }

                entireConnectionString = GetConnectionString();
            }
            else if (tabcMain.SelectedTab == tabpConnStringAdvanced)
            {
                entireConnectionString = GetAdvancedConnectionString();
            }
            else
            {
                // Reached when the selected tab is neither page, for instance when no tab is
                // selected.
                throw new InvalidOperationException();
            }

            // Test the connect
            using (SqlConnection conn = new SqlConnection(entireConnectionString))
            {
                try
                {
                    conn.Open();
                }
                catch (Exception ex)
                {
                    _logger.Warning(ex, "An error has occurred while trying to communicate with this database. Please check your connection settings and try again.");
                    string s = "An error has occurred while trying to communicate with this database. Please check your connection settings and try again." + Environment.NewLine + Environment.NewLine + ex.Message;
                    result.ErrorMessage = s;
                    result.HasValidationError = true;
                    return result;
                }
                finally
                {
                    // Closes only a connection that actually opened; the using block disposes it
                    // either way.
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                }
            }

            return result;
        }

        private void FocusCorrectly()
        {
            this.txtConnName.Focus();
        }

        /// <summary>
        /// Rebuilds the list from GetServerDatabases, then chooses the selection: databaseToSelect
        /// if present, else the item selected before the rebuild if it is still there, else the
        /// first item, which is the placeholder when includeInstallOption is true. With no items at
        /// all, indexing the first item throws, and both callers run this inside a try block.
        /// </summary>
        private void FillDatabasesIntoComboBox(ComboBox boxToFill, bool includeInstallOption, string databaseToSelect)
        {
            string currentlySelectedItem = ((boxToFill.SelectedItem != null) ? (string)boxToFill.SelectedItem : null);
            object selectedMatch = null;
            object databaseFromEarlier = null;

            // BeginUpdate and EndUpdate stop the box from redrawing for each added item.
            boxToFill.BeginUpdate();
            boxToFill.Items.Clear();
            string[] dbs = GetServerDatabases();

            if (includeInstallOption == true)
            {
                boxToFill.Items.Add(INSTALL_DATABASE_DROP_DOWN_ITEM);
            }
            foreach (string db in dbs)
            {
                boxToFill.Items.Add(db);
                if (db == databaseToSelect)
                {
                    selectedMatch = db;
                }
                if (db == currentlySelectedItem)
                {
                    databaseFromEarlier = db;
                }
            }
            boxToFill.EndUpdate();

            if (selectedMatch != null)
            {
                boxToFill.SelectedItem = selectedMatch;
            }
            else if (databaseFromEarlier != null)
            {
                boxToFill.SelectedItem = databaseFromEarlier;
            }
            else
            {
                boxToFill.SelectedItem = boxToFill.Items[0];
            }
        }

        /// <summary>
        /// Entering a control clears its error icon, so a validation mark disappears once the user
        /// returns to fix the field.
        /// </summary>
        private void AnyControl_Enter(object sender, System.EventArgs e)
        {
            try
            {
                if (sender is Control)
                {
                    this.errpInputError.SetError((Control)sender, String.Empty);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Unexpected error");
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Assigning the cleaned text raises this handler again, but that pass finds nothing to
        /// remove, so it stops.
        /// </summary>
        private void cmbWizServer_TextChanged(object sender, EventArgs e)
        {
            cmbWizServer.Text = regServerNameIllegalChars.Replace(cmbWizServer.Text, String.Empty);
        }

        /// <summary>
        /// Also called from the constructor with null arguments. The servers are rescanned every
        /// time the list opens, so each drop-down can wait out the scan timeout. A socket error
        /// that GetServers rethrows is logged and shown, and the list stays empty.
        /// </summary>
        private void cmbWizServer_DropDown(object sender, System.EventArgs e)
        {
            Cursor old_cursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                cmbWizServer.Items.Clear();
                string[] myServers = this.GetServers();
                foreach (string myServer in myServers)
                {
                    cmbWizServer.Items.Add(myServer);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Unexpected error");
                MessageBox.Show(ex.Message);
            }

            Cursor.Current = old_cursor;
        }

        /// <summary>
        /// Fills the database list as soon as the box gets focus, after clearing its error icon, so
        /// the list is ready before the user opens it.
        /// </summary>
        private void cmbWizDatabase_Enter(object sender, EventArgs e)
        {
            this.AnyControl_Enter(sender, e);
            cmbWizDatabase_DropDown(sender, e);
        }

        /// <summary>
        /// Repeats ValidateForm's server and credential checks, without the database check. It then
        /// derives the current connection string without Initial Catalog through
        /// PartialSqlConnectionBuilder and reloads the list only when that string differs from the
        /// cached one.
        /// </summary>
        private void cmbWizDatabase_DropDown(object sender, System.EventArgs e)
        {
            Cursor old_cursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                SetAllConnectionStringProperties();

                if (!_ConnectionStringProperties.ContainsKey(DATASOURCE))
                {
                    this.errpInputError.SetError(this.cmbWizServer, "Please Enter or Select a Server");
                    return;
                }

                if ((radWizUser.Checked) && (!_ConnectionStringProperties.ContainsKey(USERID)))
                {
                    this.errpInputError.SetError(this.txtWizUser, "Please Enter a User Id to access the selected server");
                    return;
                }

                if ((radWizUser.Checked) && (!_ConnectionStringProperties.ContainsKey(PASSWORD)))
                {
                    this.errpInputError.SetError(this.txtWizPass, "Please Enter the Password for the entered User Id");
                    return;
                }

                string connectionStringOfAllDBs = new Common.DatabasePasswordChallenge.PartialSqlConnectionBuilder(GetConnectionString()).Without(INITIALCATALOG).Build();
                // Picking a different database leaves this string unchanged, so no reload happens.
                // Changing the server, the user or the password forces a reload.
                if (_lastUsedConnectinStringForDatabaseList == connectionStringOfAllDBs)
                {
                    return;
                }
                _lastUsedConnectinStringForDatabaseList = connectionStringOfAllDBs;
                // Opening once makes a bad server or login raise an exception into the catch
                // below; GetServerDatabases would instead swallow the same failure and return an
                // empty list.
                using (SqlConnection conn = new SqlConnection(_lastUsedConnectinStringForDatabaseList))
                {
                    conn.Open();
                    conn.Close();
                }

                // The placeholder is offered only while the install button is enabled. The
                // database type's default name is preselected when the server has it.
                FillDatabasesIntoComboBox(cmbWizDatabase, btnWizInstallDB.Enabled, _DatabaseType.DefaultDatabaseName);
            }
            catch (Exception ex)
            {
                // Clearing the cache makes the next focus or drop-down try again even if the
                // settings are unchanged.
                cmbWizDatabase.Items.Clear();
                _lastUsedConnectinStringForDatabaseList = null;

                this.btnWizInstallDB.Enabled = false;
                this.btnWizInstallDB.Text = BUTTON_INSTALL_DATABASE;

                string redactedConnectionString = "UNKNOWN";
                try
                {
                    // The log shows what GetSafeConnectionString returns for the current input, or
                    // "UNKNOWN" if building it throws.
                    redactedConnectionString = this.ConnectionString.GetSafeConnectionString();
                }
                catch
                {
                    // They're screwed - do nothing.
                }

                _logger.Warning(ex, @"[{0}] occurred while attempting to connect to [{1}], in order to populate database dropdown.", ex.GetType().Name, redactedConnectionString);
                
                MessageBox.Show("Cannot connect to the selected server.  Please ensure that the server exists, and that you have entered the correct username and password.");
            }

            Cursor.Current = old_cursor;
        }

        /// <summary>
        /// Also wired to TextChanged, so typing a name updates the button just as picking one does.
        /// The placeholder gives it the database label and any other name gives it the tables
        /// label. CanInstallOrUpdateDatabse decides whether it is enabled, and an empty box
        /// disables it.
        /// </summary>
        private void cmbWizDatabase_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (!String.IsNullOrEmpty(cmbWizDatabase.Text))
            {
                string s = cmbWizDatabase.Text;

                if (s == INSTALL_DATABASE_DROP_DOWN_ITEM)
                {
                    this.btnWizInstallDB.Text = BUTTON_INSTALL_DATABASE;
                }
                else
                {
                    this.btnWizInstallDB.Text = BUTTON_INSTALL_TABLES;
                }

                this.btnWizInstallDB.Enabled = _DatabaseType.CanInstallOrUpdateDatabse;
            }
            else
            {
                this.btnWizInstallDB.Text = BUTTON_INSTALL_DATABASE;
                this.btnWizInstallDB.Enabled = false;
            }
        }

        /// <summary>
        /// The two radio handlers set each other's Checked to the opposite value. Each assignment
        /// raises the other handler only when the value actually changes, so the pair settles after
        /// one round. The user and password boxes are enabled only for user login.
        /// </summary>
        private void radWizUser_CheckedChanged(object sender, System.EventArgs e)
        {
            try
            {
                this.radWizIntegrated.Checked = !this.radWizUser.Checked;
                this.txtWizUser.Enabled = this.radWizUser.Checked;
                this.txtWizPass.Enabled = this.radWizUser.Checked;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Unexpected error");
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Also clears the user and password error icons, since those fields no longer apply under
        /// integrated security.
        /// </summary>
        private void radWizIntegrated_CheckedChanged(object sender, System.EventArgs e)
        {
            try
            {
                this.errpInputError.SetError(this.txtWizUser, String.Empty);
                this.errpInputError.SetError(this.txtWizPass, String.Empty);

                this.radWizUser.Checked = !this.radWizIntegrated.Checked;
                this.txtWizUser.Enabled = !this.radWizIntegrated.Checked;
                this.txtWizPass.Enabled = !this.radWizIntegrated.Checked;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Unexpected error");
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Requires a server and credentials, as the database drop-down does. When the placeholder
        /// is selected it first asks for a name and installs that database. Then, for either
        /// choice, it validates the form and runs TestWithUpgrade against the selected database.
        /// </summary>
        private void btnWizInstallDB_Click(object sender, EventArgs e)
        {
            try
            {
                string connStr = String.Empty;
                NameInput installDialog = null;

                SetAllConnectionStringProperties();

                if (!_ConnectionStringProperties.ContainsKey(DATASOURCE))
                {
                    this.errpInputError.SetError(this.cmbWizServer, "Please Enter or Select a Server");
                    return;
                }

                if ((radWizUser.Checked) && (!_ConnectionStringProperties.ContainsKey(USERID)))
                {
                    this.errpInputError.SetError(this.txtWizUser, "Please Enter a User Id to access the selected server");
                    return;
                }

                if ((radWizUser.Checked) && (!_ConnectionStringProperties.ContainsKey(PASSWORD)))
                {
                    this.errpInputError.SetError(this.txtWizPass, "Please Enter the Password for the entered User Id");
                    return;
                }

                if (cmbWizDatabase.Text == INSTALL_DATABASE_DROP_DOWN_ITEM)
                {
                    // The name dialog receives the database names already on the server and starts
                    // from the database type's default name.
                    installDialog = new NameInput(new List<string>(GetServerDatabases()));
                    installDialog.EnteredName = _DatabaseType.DefaultDatabaseName;
                    installDialog.Description = "Please enter a database name.";
                    if (installDialog.ShowDialog() == DialogResult.OK)
                    {
                        string newDBName = installDialog.EnteredName;
                        // Built while the placeholder is selected, so this string has no Initial
                        // Catalog and InstallDatabase receives the new name separately.
                        connStr = GetConnectionString();

                        try
                        {
                            _DatabaseType.InstallDatabase(connStr, newDBName);
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(ex, "Unexpected error");
                            MessageBox.Show(
                                "The following error occurred during the database install. No changes were made.\n\nError:\n" + ex.ToString(),
                                "Database Install Error",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                            return;
                        }
                        // Reloads the list with the new database selected in place of the
                        // placeholder, so the ValidateForm call below finds an Initial Catalog.
                        FillDatabasesIntoComboBox(cmbWizDatabase, btnWizInstallDB.Enabled, newDBName);
                    }
                    else
                    {
                        return; // installDialog was closed (cancelled)
                    }
                }

                ValidationResult valResult = this.ValidateForm();
                if (!valResult.HasValidationError)
                {
                    connStr = GetConnectionString();

                    // The test string gets a fresh GUID as its ID, not the name typed in
                    // txtConnName.
                    DatabaseTypeConnString connectionStringToTest = new DatabaseTypeConnString(Guid.NewGuid().ToString(), connStr);
                    bool success;
                    // The database type's UserInterface is replaced only while the test runs, and
                    // the finally block restores it even when the test throws.
                    IUserInterface originalUserInterface = _DatabaseType.UserInterface;
                    try
                    {
                        _DatabaseType.UserInterface = new MessageBoxUserInterface(null);
                        success = _DatabaseType.TestWithUpgrade(connectionStringToTest);
                    }
                    finally
                    {
                        _DatabaseType.UserInterface = originalUserInterface;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Unexpected error");
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Runs the same validation and test as OK, but only reports the outcome. When validation
        /// fails, a box appears only for a failed connection open; the other problems are already
        /// shown as error icons.
        /// </summary>
        private void btnTest_Click(object sender, EventArgs e)
        {
            try
            {
                ValidationResult valResult = this.ValidateForm();
                if (!valResult.HasValidationError)
                {
                    string connStr = GetConnectionString();

                    DatabaseTypeConnString connectionStringToTest = new DatabaseTypeConnString(Guid.NewGuid().ToString(), connStr);
                    bool success;
                    IUserInterface originalUserInterface = _DatabaseType.UserInterface;
                    try
                    {
                        _DatabaseType.UserInterface = new MessageBoxUserInterface(null);
                        success = _DatabaseType.TestWithUpgrade(connectionStringToTest);
                    }
                    finally
                    {
                        _DatabaseType.UserInterface = originalUserInterface;
                    }
                    if (success)
                    {
                        MessageBox.Show("The Test Connection was successful.", "Test Successful", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    else
                    {
                        MessageBox.Show("The Test Connection was NOT successful.", "Test Unsuccessful", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                }
                else
                {
                    if (valResult.ErrorMessage.Length > 0)
                    {
                        MessageBox.Show(valResult.ErrorMessage, "Database Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Warning(ex, "An error has occurred while trying to communicate with this database. Please check your connection settings and try again.");
                string s = "An error has occurred while trying to communicate with this database. Please check your connection settings and try again." + Environment.NewLine + Environment.NewLine + ex.Message;
                MessageBox.Show(s, "Test unsuccessful", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Runs the upgrade test on the current string without calling ValidateForm, and returns
        /// the GUID-named connection string whatever the outcome.
        /// </summary>
        private DatabaseTypeConnString Test()
        {
            string connStr = GetConnectionString();
            DatabaseTypeConnString connectionStringToTest = new DatabaseTypeConnString(Guid.NewGuid().ToString(), connStr);
            bool success;
            IUserInterface originalUserInterface = _DatabaseType.UserInterface;
            try
            {
                _DatabaseType.UserInterface = new MessageBoxUserInterface(null);
                success = _DatabaseType.TestWithUpgrade(connectionStringToTest);
            }
            finally
            {
                _DatabaseType.UserInterface = originalUserInterface;
            }

            return connectionStringToTest;
        }

        /// <summary>
        /// Closes the dialog with OK only when ValidateForm passes and TestWithUpgrade returns
        /// true; setting DialogResult ends a modal ShowDialog. When the test returns false,
        /// valResult holds no message, so the dialog stays open and this method shows no box.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            try
            {
                ValidationResult valResult = this.ValidateForm();
                if (!valResult.HasValidationError)
                {
                    string connStr = GetConnectionString();

                    DatabaseTypeConnString connectionStringToTest = new DatabaseTypeConnString(Guid.NewGuid().ToString(), connStr);
                    bool success;
                    IUserInterface originalUserInterface = _DatabaseType.UserInterface;
                    try
                    {
                        _DatabaseType.UserInterface = new MessageBoxUserInterface(null);
                        success = _DatabaseType.TestWithUpgrade(connectionStringToTest);
                    }
                    finally
                    {
                        _DatabaseType.UserInterface = originalUserInterface;
                    }
                    if (success)
                    {
                        this.DialogResult = DialogResult.OK;
                        return;
                    }
                }
                if (valResult.ErrorMessage.Length > 0)
                {
                    _logger.Information("{ErrorMessage}", valResult.ErrorMessage);
                    MessageBox.Show(valResult.ErrorMessage, "Database Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An error has occurred while trying to communicate with this database. Please check your connection settings and try again.");
                string s = "An error has occurred while trying to communicate with this database. Please check your connection settings and try again." + Environment.NewLine + Environment.NewLine + ex.Message;
                MessageBox.Show(s, "Connection string creation unsuccessful", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Focus set during Load does not take effect because the form is not yet visible.
        /// BeginInvoke posts the call to run after Load returns, so the name box has focus when the
        /// dialog appears.
        /// </summary>
        private void MSSQLConnStringDialog_Load(object sender, EventArgs e)
        {
            this.BeginInvoke(new MethodInvoker(FocusCorrectly));
        }

        #region Designer Code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.pnlBottom = new System.Windows.Forms.Panel();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnTest = new System.Windows.Forms.Button();
            this.pnlTop = new System.Windows.Forms.Panel();
            this.txtConnName = new System.Windows.Forms.TextBox();
            this.lblConnName = new System.Windows.Forms.Label();
            this.tabcMain = new System.Windows.Forms.TabControl();
            this.tabpConnStringCreate = new System.Windows.Forms.TabPage();
            this.btnWizInstallDB = new System.Windows.Forms.Button();
            this.cmbWizDatabase = new System.Windows.Forms.ComboBox();
            this.grpAuth = new System.Windows.Forms.GroupBox();
            this.txtWizPass = new System.Windows.Forms.TextBox();
            this.txtWizUser = new System.Windows.Forms.TextBox();
            this.radWizUser = new System.Windows.Forms.RadioButton();
            this.radWizIntegrated = new System.Windows.Forms.RadioButton();
            this.lblWizUser = new System.Windows.Forms.Label();
            this.lblWizPass = new System.Windows.Forms.Label();
            this.btnWizInstallServer = new System.Windows.Forms.Button();
            this.cmbWizServer = new System.Windows.Forms.ComboBox();
            this.lblWizServer = new System.Windows.Forms.Label();
            this.lblWizDatabase = new System.Windows.Forms.Label();
            this.tabpConnStringAdvanced = new System.Windows.Forms.TabPage();
            this.txtAdvConnString = new System.Windows.Forms.TextBox();
            this.lblAdvConnString = new System.Windows.Forms.Label();
            this.errpInputError = new System.Windows.Forms.ErrorProvider(this.components);
            this.pnlBottom.SuspendLayout();
            this.pnlTop.SuspendLayout();
            this.tabcMain.SuspendLayout();
            this.tabpConnStringCreate.SuspendLayout();
            this.grpAuth.SuspendLayout();
            this.tabpConnStringAdvanced.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errpInputError)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlBottom
            // 
            this.pnlBottom.Controls.Add(this.btnCancel);
            this.pnlBottom.Controls.Add(this.btnOK);
            this.pnlBottom.Controls.Add(this.btnTest);
            this.pnlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlBottom.Location = new System.Drawing.Point(0, 320);
            this.pnlBottom.Name = "pnlBottom";
            this.pnlBottom.Size = new System.Drawing.Size(306, 80);
            this.pnlBottom.TabIndex = 0;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(224, 48);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 10;
            this.btnCancel.Text = "Cancel";
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(136, 48);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 9;
            this.btnOK.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnTest
            // 
            this.btnTest.Location = new System.Drawing.Point(16, 8);
            this.btnTest.Name = "btnTest";
            this.btnTest.Size = new System.Drawing.Size(272, 23);
            this.btnTest.TabIndex = 8;
            this.btnTest.Text = "Test Connection";
            this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
            // 
            // pnlTop
            // 
            this.pnlTop.Controls.Add(this.txtConnName);
            this.pnlTop.Controls.Add(this.lblConnName);
            this.pnlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTop.Location = new System.Drawing.Point(0, 0);
            this.pnlTop.Name = "pnlTop";
            this.pnlTop.Size = new System.Drawing.Size(306, 48);
            this.pnlTop.TabIndex = 2;
            // 
            // txtConnName
            // 
            this.txtConnName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.errpInputError.SetIconPadding(this.txtConnName, -5);
            this.txtConnName.Location = new System.Drawing.Point(8, 16);
            this.txtConnName.Name = "txtConnName";
            this.txtConnName.Size = new System.Drawing.Size(272, 20);
            this.txtConnName.TabIndex = 0;
            this.txtConnName.Enter += new System.EventHandler(this.AnyControl_Enter);
            // 
            // lblConnName
            // 
            this.lblConnName.Location = new System.Drawing.Point(16, 0);
            this.lblConnName.Name = "lblConnName";
            this.lblConnName.Size = new System.Drawing.Size(100, 23);
            this.lblConnName.TabIndex = 1;
            this.lblConnName.Text = "Connection Name:";
            // 
            // tabcMain
            // 
            this.tabcMain.Controls.Add(this.tabpConnStringCreate);
            this.tabcMain.Controls.Add(this.tabpConnStringAdvanced);
            this.tabcMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabcMain.Location = new System.Drawing.Point(0, 48);
            this.tabcMain.Name = "tabcMain";
            this.tabcMain.SelectedIndex = 0;
            this.tabcMain.Size = new System.Drawing.Size(306, 272);
            this.tabcMain.TabIndex = 60;
            this.tabcMain.TabStop = false;
            // 
            // tabpConnStringCreate
            // 
            this.tabpConnStringCreate.Controls.Add(this.btnWizInstallDB);
            this.tabpConnStringCreate.Controls.Add(this.cmbWizDatabase);
            this.tabpConnStringCreate.Controls.Add(this.grpAuth);
            this.tabpConnStringCreate.Controls.Add(this.btnWizInstallServer);
            this.tabpConnStringCreate.Controls.Add(this.cmbWizServer);
            this.tabpConnStringCreate.Controls.Add(this.lblWizServer);
            this.tabpConnStringCreate.Controls.Add(this.lblWizDatabase);
            this.tabpConnStringCreate.Location = new System.Drawing.Point(4, 22);
            this.tabpConnStringCreate.Name = "tabpConnStringCreate";
            this.tabpConnStringCreate.Size = new System.Drawing.Size(298, 246);
            this.tabpConnStringCreate.TabIndex = 0;
            this.tabpConnStringCreate.Text = "Connection Wizard";
            // 
            // btnWizInstallDB
            // 
            this.btnWizInstallDB.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnWizInstallDB.Location = new System.Drawing.Point(184, 216);
            this.btnWizInstallDB.Name = "btnWizInstallDB";
            this.btnWizInstallDB.Size = new System.Drawing.Size(104, 23);
            this.btnWizInstallDB.TabIndex = 7;
            this.btnWizInstallDB.Text = BUTTON_INSTALL_DATABASE;
            this.btnWizInstallDB.Click += new System.EventHandler(this.btnWizInstallDB_Click);
            // 
            // cmbWizDatabase
            // 
            this.errpInputError.SetIconPadding(this.cmbWizDatabase, -5);
            this.cmbWizDatabase.Location = new System.Drawing.Point(8, 216);
            this.cmbWizDatabase.Name = "cmbWizDatabase";
            this.cmbWizDatabase.Size = new System.Drawing.Size(160, 21);
            this.cmbWizDatabase.TabIndex = 6;
            this.cmbWizDatabase.DropDown += new System.EventHandler(this.cmbWizDatabase_DropDown);
            this.cmbWizDatabase.SelectedIndexChanged += new System.EventHandler(this.cmbWizDatabase_SelectedIndexChanged);
            this.cmbWizDatabase.TextChanged += new System.EventHandler(this.cmbWizDatabase_SelectedIndexChanged);
            this.cmbWizDatabase.Enter += new System.EventHandler(this.cmbWizDatabase_Enter);
            // 
            // grpAuth
            // 
            this.grpAuth.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.grpAuth.Controls.Add(this.txtWizPass);
            this.grpAuth.Controls.Add(this.txtWizUser);
            this.grpAuth.Controls.Add(this.radWizUser);
            this.grpAuth.Controls.Add(this.radWizIntegrated);
            this.grpAuth.Controls.Add(this.lblWizUser);
            this.grpAuth.Controls.Add(this.lblWizPass);
            this.grpAuth.Location = new System.Drawing.Point(8, 56);
            this.grpAuth.Name = "grpAuth";
            this.grpAuth.Size = new System.Drawing.Size(280, 136);
            this.grpAuth.TabIndex = 3;
            this.grpAuth.TabStop = false;
            this.grpAuth.Text = "Authentication:";
            // 
            // txtWizPass
            // 
            this.txtWizPass.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.errpInputError.SetIconPadding(this.txtWizPass, -5);
            this.txtWizPass.Location = new System.Drawing.Point(72, 104);
            this.txtWizPass.Name = "txtWizPass";
            this.txtWizPass.PasswordChar = '*';
            this.txtWizPass.Size = new System.Drawing.Size(184, 20);
            this.txtWizPass.TabIndex = 5;
            this.txtWizPass.Enter += new System.EventHandler(this.AnyControl_Enter);
            // 
            // txtWizUser
            // 
            this.txtWizUser.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.errpInputError.SetIconPadding(this.txtWizUser, -5);
            this.txtWizUser.Location = new System.Drawing.Point(72, 80);
            this.txtWizUser.Name = "txtWizUser";
            this.txtWizUser.Size = new System.Drawing.Size(184, 20);
            this.txtWizUser.TabIndex = 4;
            this.txtWizUser.Enter += new System.EventHandler(this.AnyControl_Enter);
            // 
            // radWizUser
            // 
            this.radWizUser.Checked = true;
            this.radWizUser.Location = new System.Drawing.Point(8, 48);
            this.radWizUser.Name = "radWizUser";
            this.radWizUser.Size = new System.Drawing.Size(256, 24);
            this.radWizUser.TabIndex = 3;
            this.radWizUser.TabStop = true;
            this.radWizUser.Text = "Use a Specific Username and Password";
            this.radWizUser.CheckedChanged += new System.EventHandler(this.radWizUser_CheckedChanged);
            // 
            // radWizIntegrated
            // 
            this.radWizIntegrated.Location = new System.Drawing.Point(8, 16);
            this.radWizIntegrated.Name = "radWizIntegrated";
            this.radWizIntegrated.Size = new System.Drawing.Size(256, 24);
            this.radWizIntegrated.TabIndex = 2;
            this.radWizIntegrated.Text = "Use Windows Integrated Security";
            this.radWizIntegrated.CheckedChanged += new System.EventHandler(this.radWizIntegrated_CheckedChanged);
            // 
            // lblWizUser
            // 
            this.lblWizUser.Location = new System.Drawing.Point(8, 80);
            this.lblWizUser.Name = "lblWizUser";
            this.lblWizUser.Size = new System.Drawing.Size(100, 23);
            this.lblWizUser.TabIndex = 5;
            this.lblWizUser.Text = "Username:";
            // 
            // lblWizPass
            // 
            this.lblWizPass.Location = new System.Drawing.Point(8, 104);
            this.lblWizPass.Name = "lblWizPass";
            this.lblWizPass.Size = new System.Drawing.Size(100, 23);
            this.lblWizPass.TabIndex = 4;
            this.lblWizPass.Text = "Password:";
            // 
            // btnWizInstallServer
            // 
            this.btnWizInstallServer.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnWizInstallServer.Enabled = false;
            this.btnWizInstallServer.Location = new System.Drawing.Point(200, 24);
            this.btnWizInstallServer.Name = "btnWizInstallServer";
            this.btnWizInstallServer.Size = new System.Drawing.Size(88, 23);
            this.btnWizInstallServer.TabIndex = 60;
            this.btnWizInstallServer.TabStop = false;
            this.btnWizInstallServer.Text = "Install Server";
            // 
            // cmbWizServer
            // 
            this.cmbWizServer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.errpInputError.SetIconPadding(this.cmbWizServer, -5);
            this.cmbWizServer.Location = new System.Drawing.Point(8, 24);
            this.cmbWizServer.Name = "cmbWizServer";
            this.cmbWizServer.Size = new System.Drawing.Size(176, 21);
            this.cmbWizServer.TabIndex = 1;
            this.cmbWizServer.DropDown += new System.EventHandler(this.cmbWizServer_DropDown);
            this.cmbWizServer.TextChanged += new System.EventHandler(this.cmbWizServer_TextChanged);
            this.cmbWizServer.Enter += new System.EventHandler(this.AnyControl_Enter);
            // 
            // lblWizServer
            // 
            this.lblWizServer.Location = new System.Drawing.Point(16, 8);
            this.lblWizServer.Name = "lblWizServer";
            this.lblWizServer.Size = new System.Drawing.Size(100, 23);
            this.lblWizServer.TabIndex = 2;
            this.lblWizServer.Text = "Server:";
            // 
            // lblWizDatabase
            // 
            this.lblWizDatabase.Location = new System.Drawing.Point(16, 200);
            this.lblWizDatabase.Name = "lblWizDatabase";
            this.lblWizDatabase.Size = new System.Drawing.Size(112, 23);
            this.lblWizDatabase.TabIndex = 6;
            this.lblWizDatabase.Text = "Database on Server:";
            // 
            // tabpConnStringAdvanced
            // 
            this.tabpConnStringAdvanced.Controls.Add(this.txtAdvConnString);
            this.tabpConnStringAdvanced.Controls.Add(this.lblAdvConnString);
            this.tabpConnStringAdvanced.Location = new System.Drawing.Point(4, 22);
            this.tabpConnStringAdvanced.Name = "tabpConnStringAdvanced";
            this.tabpConnStringAdvanced.Size = new System.Drawing.Size(298, 246);
            this.tabpConnStringAdvanced.TabIndex = 1;
            this.tabpConnStringAdvanced.Text = "Advanced";
            this.tabpConnStringAdvanced.Visible = false;
            // 
            // txtAdvConnString
            // 
            this.txtAdvConnString.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtAdvConnString.Location = new System.Drawing.Point(8, 24);
            this.txtAdvConnString.Multiline = true;
            this.txtAdvConnString.Name = "txtAdvConnString";
            this.txtAdvConnString.Size = new System.Drawing.Size(280, 216);
            this.txtAdvConnString.TabIndex = 0;
            // 
            // lblAdvConnString
            // 
            this.lblAdvConnString.Location = new System.Drawing.Point(16, 8);
            this.lblAdvConnString.Name = "lblAdvConnString";
            this.lblAdvConnString.Size = new System.Drawing.Size(100, 23);
            this.lblAdvConnString.TabIndex = 1;
            this.lblAdvConnString.Text = "Connection String:";
            // 
            // errpInputError
            // 
            this.errpInputError.ContainerControl = this;
            // 
            // MSSQLConnStringDialog
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(306, 400);
            this.ControlBox = false;
            this.Controls.Add(this.tabcMain);
            this.Controls.Add(this.pnlTop);
            this.Controls.Add(this.pnlBottom);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "MSSQLConnStringDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Create MSSQL Connection String";
            this.Load += new System.EventHandler(this.MSSQLConnStringDialog_Load);
            this.pnlBottom.ResumeLayout(false);
            this.pnlTop.ResumeLayout(false);
            this.pnlTop.PerformLayout();
            this.tabcMain.ResumeLayout(false);
            this.tabpConnStringCreate.ResumeLayout(false);
            this.grpAuth.ResumeLayout(false);
            this.grpAuth.PerformLayout();
            this.tabpConnStringAdvanced.ResumeLayout(false);
            this.tabpConnStringAdvanced.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errpInputError)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
