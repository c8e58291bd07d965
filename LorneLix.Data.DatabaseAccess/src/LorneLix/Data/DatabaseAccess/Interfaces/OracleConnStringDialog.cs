/*
 * Dialog that builds an Oracle connection string either from the wizard text boxes or from free
 * text on the Advanced tab. The wizard keeps a name-to-value dictionary that is serialized as
 * "key=value;" pairs. The Advanced tab shows the string with its password masked by
 * HiddenPassword, while the real password lives in txtWizPass. Test, OK and Install first call
 * ValidateForm, which refills the dictionary and opens an OracleConnection. They then call
 * TestWithUpgrade on the database type, with a message-box UI swapped in and the original UI
 * restored afterwards.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Data.Common;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;

namespace LorneLix.Data.DatabaseAccess.Interfaces
{
	public class OracleConnStringDialog : System.Windows.Forms.Form
	{
		private static readonly Serilog.ILogger _logger = Serilog.Log.ForContext<OracleConnStringDialog>();

		private System.Windows.Forms.Button btnTest;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.TabPage tabpConnStringCreate;
		private System.Windows.Forms.Button btnWizInstallDB;
		private System.Windows.Forms.GroupBox grpAuth;
		private System.Windows.Forms.TextBox txtWizPass;
		private System.Windows.Forms.TextBox txtWizUser;
		private System.Windows.Forms.Label lblWizUser;
		private System.Windows.Forms.Label lblWizPass;
		private System.Windows.Forms.Label lblWizServer;
		private System.Windows.Forms.TabPage tabpConnStringAdvanced;
		private System.Windows.Forms.TextBox txtAdvConnString;
		private System.Windows.Forms.Label lblAdvConnString;
		private System.Windows.Forms.Label lblConnName;
		private System.Windows.Forms.TextBox txtConnName;
		private System.Windows.Forms.Panel pnlBottom;
		private System.Windows.Forms.Panel pnlTop;
		private System.Windows.Forms.ErrorProvider errpInputError;
		private System.Windows.Forms.TabControl tabcMain;
		private System.Windows.Forms.TextBox txtWizServer;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components;

		/// <summary>
		/// Keys are written into the connection string exactly as spelled here.
		/// </summary>
		private const string DATASOURCE = "Data Source";
		private const string USERID = "User Id";
		private const string PASSWORD = "Password";
		private const string INTEGRATED = "Integrated Security";
		private const string PERSISTSECURITYINFO = "Persist Security Info";
		private const string INITIALCATALOG = "Initial Catalog";

		Regex regServerNameIllegalChars = new System.Text.RegularExpressions.Regex(@"[;]");
		/// <summary>
		/// Each pattern captures the value up to the next ';' and needs that semicolon to match. In
		/// "Data Source=orcl;User Id=scott", only the Data Source pair is matched.
		/// </summary>
		Regex regDataSource = new Regex(@"(?i)Data Source=([^;=]*);");
		Regex regUserID = new Regex(@"(?i)User Id=([^;=]*);");
		Regex regPassword = new Regex(@"(?i)Password=([^;=]*);");
		Regex regInitialCatalog = new Regex(@"(?i)Initial Catalog=([^;=]*);");
		Regex regIntegratedSecurity = new Regex(@"(?i)Integrated Security=SSPI;");

		/// <summary>
		/// Holds the wizard's connection-string properties. Blank values are removed rather than
		/// stored, so ContainsKey tells whether a field was filled in.
		/// </summary>
		Dictionary<string, string> _ConnectionStringProperties = new Dictionary<string, string>();

		/// <summary>
		/// Supplies CanInstallOrUpdateDatabse, the UserInterface that is swapped during tests, and
		/// TestWithUpgrade.
		/// </summary>
		OracleDatabase _DatabaseType;

        #region Designer Code

		#region InitializeComponent
		private void InitializeComponent()
		{
            this.pnlBottom = new System.Windows.Forms.Panel();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnTest = new System.Windows.Forms.Button();
            this.pnlTop = new System.Windows.Forms.Panel();
            this.txtConnName = new System.Windows.Forms.TextBox();
            this.lblConnName = new System.Windows.Forms.Label();
            this.tabcMain = new System.Windows.Forms.TabControl();
            this.tabpConnStringCreate = new System.Windows.Forms.TabPage();
            this.txtWizServer = new System.Windows.Forms.TextBox();
            this.btnWizInstallDB = new System.Windows.Forms.Button();
            this.grpAuth = new System.Windows.Forms.GroupBox();
            this.txtWizPass = new System.Windows.Forms.TextBox();
            this.txtWizUser = new System.Windows.Forms.TextBox();
            this.lblWizUser = new System.Windows.Forms.Label();
            this.lblWizPass = new System.Windows.Forms.Label();
            this.lblWizServer = new System.Windows.Forms.Label();
            this.tabpConnStringAdvanced = new System.Windows.Forms.TabPage();
            this.txtAdvConnString = new System.Windows.Forms.TextBox();
            this.lblAdvConnString = new System.Windows.Forms.Label();
            this.errpInputError = new System.Windows.Forms.ErrorProvider();
            this.pnlBottom.SuspendLayout();
            this.pnlTop.SuspendLayout();
            this.tabcMain.SuspendLayout();
            this.tabpConnStringCreate.SuspendLayout();
            this.grpAuth.SuspendLayout();
            this.tabpConnStringAdvanced.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlBottom
            // 
            this.pnlBottom.Controls.Add(this.btnCancel);
            this.pnlBottom.Controls.Add(this.btnOK);
            this.pnlBottom.Controls.Add(this.btnTest);
            this.pnlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlBottom.Location = new System.Drawing.Point(0, 248);
            this.pnlBottom.Name = "pnlBottom";
            this.pnlBottom.Size = new System.Drawing.Size(306, 80);
            this.pnlBottom.TabIndex = 0;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(224, 48);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.TabIndex = 10;
            this.btnCancel.Text = "Cancel";
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(136, 48);
            this.btnOK.Name = "btnOK";
            this.btnOK.TabIndex = 9;
            this.btnOK.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnTest
            // 
            this.btnTest.Cursor = System.Windows.Forms.Cursors.Default;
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
            this.txtConnName.Text = "";
            this.txtConnName.Enter += new System.EventHandler(this.AnyControl_Enter);
            // 
            // lblConnName
            // 
            this.lblConnName.Location = new System.Drawing.Point(16, 0);
            this.lblConnName.Name = "lblConnName";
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
            this.tabcMain.Size = new System.Drawing.Size(306, 200);
            this.tabcMain.TabIndex = 60;
            this.tabcMain.TabStop = false;
            // 
            // tabpConnStringCreate
            // 
            this.tabpConnStringCreate.Controls.Add(this.txtWizServer);
            this.tabpConnStringCreate.Controls.Add(this.btnWizInstallDB);
            this.tabpConnStringCreate.Controls.Add(this.grpAuth);
            this.tabpConnStringCreate.Controls.Add(this.lblWizServer);
            this.tabpConnStringCreate.Location = new System.Drawing.Point(4, 22);
            this.tabpConnStringCreate.Name = "tabpConnStringCreate";
            this.tabpConnStringCreate.Size = new System.Drawing.Size(298, 174);
            this.tabpConnStringCreate.TabIndex = 0;
            this.tabpConnStringCreate.Text = "Connection Wizard";
            // 
            // txtWizServer
            // 
            this.txtWizServer.Location = new System.Drawing.Point(8, 24);
            this.txtWizServer.Name = "txtWizServer";
            this.txtWizServer.Size = new System.Drawing.Size(264, 20);
            this.txtWizServer.TabIndex = 1;
            this.txtWizServer.Text = "";
            this.txtWizServer.Enter += new System.EventHandler(this.AnyControl_Enter);
            // 
            // btnWizInstallDB
            // 
            this.btnWizInstallDB.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnWizInstallDB.Location = new System.Drawing.Point(16, 144);
            this.btnWizInstallDB.Name = "btnWizInstallDB";
            this.btnWizInstallDB.Size = new System.Drawing.Size(264, 23);
            this.btnWizInstallDB.TabIndex = 7;
            this.btnWizInstallDB.Text = "Install Database";
            this.btnWizInstallDB.Click += new System.EventHandler(this.btnWizInstallDB_Click);
            // 
            // grpAuth
            // 
            this.grpAuth.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.grpAuth.Controls.Add(this.txtWizPass);
            this.grpAuth.Controls.Add(this.txtWizUser);
            this.grpAuth.Controls.Add(this.lblWizUser);
            this.grpAuth.Controls.Add(this.lblWizPass);
            this.grpAuth.Location = new System.Drawing.Point(8, 56);
            this.grpAuth.Name = "grpAuth";
            this.grpAuth.Size = new System.Drawing.Size(280, 80);
            this.grpAuth.TabIndex = 3;
            this.grpAuth.TabStop = false;
            this.grpAuth.Text = "Authentication:";
            // 
            // txtWizPass
            // 
            this.txtWizPass.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.errpInputError.SetIconPadding(this.txtWizPass, -5);
            this.txtWizPass.Location = new System.Drawing.Point(64, 48);
            this.txtWizPass.Name = "txtWizPass";
            this.txtWizPass.PasswordChar = '*';
            this.txtWizPass.Size = new System.Drawing.Size(184, 20);
            this.txtWizPass.TabIndex = 5;
            this.txtWizPass.Text = "";
            this.txtWizPass.Enter += new System.EventHandler(this.AnyControl_Enter);
            // 
            // txtWizUser
            // 
            this.txtWizUser.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.errpInputError.SetIconPadding(this.txtWizUser, -5);
            this.txtWizUser.Location = new System.Drawing.Point(64, 24);
            this.txtWizUser.Name = "txtWizUser";
            this.txtWizUser.Size = new System.Drawing.Size(184, 20);
            this.txtWizUser.TabIndex = 4;
            this.txtWizUser.Text = "";
            this.txtWizUser.Enter += new System.EventHandler(this.AnyControl_Enter);
            // 
            // lblWizUser
            // 
            this.lblWizUser.Location = new System.Drawing.Point(8, 24);
            this.lblWizUser.Name = "lblWizUser";
            this.lblWizUser.TabIndex = 5;
            this.lblWizUser.Text = "Username:";
            // 
            // lblWizPass
            // 
            this.lblWizPass.Location = new System.Drawing.Point(8, 48);
            this.lblWizPass.Name = "lblWizPass";
            this.lblWizPass.TabIndex = 4;
            this.lblWizPass.Text = "Password:";
            // 
            // lblWizServer
            // 
            this.lblWizServer.Location = new System.Drawing.Point(16, 8);
            this.lblWizServer.Name = "lblWizServer";
            this.lblWizServer.TabIndex = 2;
            this.lblWizServer.Text = "Server:";
            // 
            // tabpConnStringAdvanced
            // 
            this.tabpConnStringAdvanced.Controls.Add(this.txtAdvConnString);
            this.tabpConnStringAdvanced.Controls.Add(this.lblAdvConnString);
            this.tabpConnStringAdvanced.Location = new System.Drawing.Point(4, 22);
            this.tabpConnStringAdvanced.Name = "tabpConnStringAdvanced";
            this.tabpConnStringAdvanced.Size = new System.Drawing.Size(298, 174);
            this.tabpConnStringAdvanced.TabIndex = 1;
            this.tabpConnStringAdvanced.Text = "Advanced";
            this.tabpConnStringAdvanced.Visible = false;
            // 
            // txtAdvConnString
            // 
            this.txtAdvConnString.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right);
            this.txtAdvConnString.Location = new System.Drawing.Point(8, 24);
            this.txtAdvConnString.Multiline = true;
            this.txtAdvConnString.Name = "txtAdvConnString";
            this.txtAdvConnString.Size = new System.Drawing.Size(280, 144);
            this.txtAdvConnString.TabIndex = 0;
            this.txtAdvConnString.Text = "";
            // 
            // lblAdvConnString
            // 
            this.lblAdvConnString.Location = new System.Drawing.Point(16, 8);
            this.lblAdvConnString.Name = "lblAdvConnString";
            this.lblAdvConnString.TabIndex = 1;
            this.lblAdvConnString.Text = "Connection String:";
            // 
            // errpInputError
            // 
            this.errpInputError.ContainerControl = this;
            // 
            // OracleConnStringDialog
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(306, 328);
            this.ControlBox = false;
            this.Controls.Add(this.tabcMain);
            this.Controls.Add(this.pnlTop);
            this.Controls.Add(this.pnlBottom);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "OracleConnStringDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Create Oracle Connection String";
            this.Load += new System.EventHandler(this.OracleConnStringDialog_Load);
            this.pnlBottom.ResumeLayout(false);
            this.pnlTop.ResumeLayout(false);
            this.tabcMain.ResumeLayout(false);
            this.tabpConnStringCreate.ResumeLayout(false);
            this.grpAuth.ResumeLayout(false);
            this.tabpConnStringAdvanced.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

        #endregion

		public OracleConnStringDialog(OracleDatabase dbType)
		{
			//
			// Required for Windows Form Designer support
			//
            InitializeComponent();

			_DatabaseType = dbType;
			// Seeded before any loading, so every wizard-built string includes Persist Security
			// Info=True.
			SetConnectionStringProperty(PERSISTSECURITYINFO, "True");

			// The Install Database button is available only for database types that can install or
			// update.
			if (_DatabaseType.CanInstallOrUpdateDatabse)
				btnWizInstallDB.Enabled = true;
			else
				btnWizInstallDB.Enabled = false;
		}


		public OracleConnStringDialog(OracleDatabase dbType, DatabaseTypeConnString connString)
		{
			//
			// Required for Windows Form Designer support
			//
            InitializeComponent();

			_DatabaseType = dbType;
			SetConnectionStringProperty(PERSISTSECURITYINFO, "True");

			// A null connString leaves the form blank. An empty string skips parsing but still
			// sets the name.
			if(connString != null)
			{
				if(! string.IsNullOrEmpty(connString.ConnectionString))
				{
					LoadConnectionString(connString.ConnectionString);
				}
				txtConnName.Text = connString.ID;
			}
			if (_DatabaseType.CanInstallOrUpdateDatabse)
				btnWizInstallDB.Enabled = true;
			else
				btnWizInstallDB.Enabled = false;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		public DatabaseTypeConnString ConnectionString
		{
			get
			{
				// The ID comes from the name box. The string comes from whichever tab is currently
				// selected.
				return new DatabaseTypeConnString(txtConnName.Text, GetConnectionString());
			}
		}

		private string GetConnectionString()
		{
			// Wizard tab: every dictionary entry is appended as "key=value;", for example "Persist
			// Security Info=True;Data Source=srv;".
			if (tabcMain.SelectedTab == tabpConnStringCreate)
			{
				StringBuilder strConnString = new StringBuilder();
				foreach (KeyValuePair<string, string> pair in _ConnectionStringProperties)
				{
					strConnString.AppendFormat("{0}={1};", pair.Key, pair.Value);
				}
				return strConnString.ToString();
			}
			else
			{
				return GetAdvancedConnectionString();
			}
		}

		private string GetAdvancedConnectionString()
		{
			// If the Advanced text's password is blank or only asterisks, the one held in
			// txtWizPass is put back.
			return MSSQL.HiddenPassword.Unhide(txtAdvConnString.Text, txtWizPass.Text);
		}

		private void SetAdvancedConnectionString(string value)
		{
			// Hide's callback copies a real password into txtWizPass, and the text box shows only
			// the masked string.
			txtAdvConnString.Text = MSSQL.HiddenPassword.Hide(value, (password) => txtWizPass.Text = password);
		}

		private void LoadConnectionString(string connString)
		{
			//get the datasource
			Match mtchDataSource = regDataSource.Match(connString);
			// Without a match, the server box and the Data Source entry keep their previous
			// values.
			if (mtchDataSource.Success)
			{
				txtWizServer.Text = mtchDataSource.Groups[1].ToString();
				SetConnectionStringProperty(DATASOURCE, mtchDataSource.Groups[1].ToString());
			}

			//get the authentication type
			Match mtchUserId = regUserID.Match(connString);
			Match mtchPassword = regPassword.Match(connString);
			// User and password are copied only as a pair. If either is missing, neither box
			// changes.
			if (mtchUserId.Success && mtchPassword.Success)
			{
				txtWizUser.Text = mtchUserId.Groups[1].ToString();
				txtWizPass.Text = mtchPassword.Groups[1].ToString();
				SetConnectionStringProperty(USERID, mtchUserId.Groups[1].ToString());
				SetConnectionStringProperty(PASSWORD, mtchPassword.Groups[1].ToString());
			}

			// Runs last, so a real password found by the builder overwrites txtWizPass even when
			// regPassword did not match.
			SetAdvancedConnectionString(connString);
		}

		private void SetAllConnectionStringProperties()
		{
			SetConnectionStringProperty(DATASOURCE, txtWizServer.Text);
			SetConnectionStringProperty(USERID, txtWizUser.Text);
			SetConnectionStringProperty(PASSWORD, txtWizPass.Text);
		}

		private void SetConnectionStringProperty(string property, string val)
		{
			// An empty value deletes the key, which makes ValidateForm's ContainsKey checks fail
			// for cleared boxes.
			if (val == string.Empty)
				_ConnectionStringProperties.Remove(property);
			else
				_ConnectionStringProperties[property] = val;
		}

		private string GenerateConnectionStringFromProperties(string[] properties)
		{
			StringBuilder strConnString = new StringBuilder();
			foreach (string prop in properties)
			{
				// Every listed key must be present, because the Dictionary indexer throws
				// KeyNotFoundException for an absent key.
				string strProp = _ConnectionStringProperties[prop];
				if (strProp != null)
					strConnString.AppendFormat("{0}={1};", prop, strProp);
			}
			return strConnString.ToString();
		}

		private bool ValidateForm()
		{
			string strConnString;

			// Checks stop at the first failure, and only that control gets an error icon.
			if (txtConnName.Text == string.Empty)
			{
				errpInputError.SetError(txtConnName, "Please Enter a Name for this Connection String");
				return false;
			}

			strConnString = string.Empty;
			if (tabcMain.SelectedTab == tabpConnStringCreate)
			{
				// Refreshes the dictionary from the text boxes so that edits made since loading
				// are validated.
				SetAllConnectionStringProperties();

				if (!_ConnectionStringProperties.ContainsKey(DATASOURCE))
				{
					errpInputError.SetError(txtWizServer, "Please Enter or Select a Server");
					return false;
				}
				if (!_ConnectionStringProperties.ContainsKey(USERID))
				{
					errpInputError.SetError(txtWizUser, "Please Enter a User Id to access the selected server");
					return false;
				}
				if (!_ConnectionStringProperties.ContainsKey(PASSWORD))
				{
					errpInputError.SetError(txtWizPass, "Please Enter the Password for the entered User Id");
					return false;
				}
				strConnString = GetConnectionString();
			}
			else
			{
				// For any other tab, strConnString stays empty.
				if (tabcMain.SelectedTab == tabpConnStringAdvanced)
					strConnString = GetAdvancedConnectionString();
			}

			// The form passes only if a real connection opens. A failure is logged and shown, and
			// false is returned. The finally block closes an opened connection before the using
			// block disposes it.
			using (OracleConnection conn = new OracleConnection(strConnString))
			{
				try
				{
					conn.Open();
				}
				catch (Exception ex)
				{
	                _logger.Error(ex, "Unexpected error");
	                MessageBox.Show(ex.Message);
					return false;
				}
				finally
				{
					if (conn.State == ConnectionState.Open)
						conn.Close();
				}
			}

			return true;
		}

		private void FocusCorrectly()
		{
			txtConnName.Focus();
		}
        
		#region Events
		/// <summary>
		/// Clears the error icon from the control the user has just entered.
		/// </summary>
		private void AnyControl_Enter(object sender, System.EventArgs e)
		{
			try
			{
				Control ctrItem = sender as Control;
				if (ctrItem != null)
					errpInputError.SetError(ctrItem, string.Empty);
			}
			catch (Exception ex)
			{
                _logger.Error(ex, "Unexpected error");
                MessageBox.Show(ex.Message);
			}
		}

		private void btnWizInstallDB_Click(object sender, System.EventArgs e)
		{
			try
			{
				// ValidateForm has already opened a connection. TestWithUpgrade then runs, and its
				// result is not used here.
				if (ValidateForm())
				{
					string strConnString = string.Empty;
					strConnString = this.GetConnectionString();
					// A fresh GUID serves as the ID, so this test string is unrelated to the
					// dialog's name.
					DatabaseTypeConnString connString = new DatabaseTypeConnString(Guid.NewGuid().ToString(), strConnString);

					bool result;
					// Prompts during the test go through message boxes. The finally block restores
					// the caller's UI even if the test throws.
					IUserInterface origUI = _DatabaseType.UserInterface;
					try
					{
						_DatabaseType.UserInterface = new MessageBoxUserInterface(null);
						result = _DatabaseType.TestWithUpgrade(connString);
					}
					finally
					{
						_DatabaseType.UserInterface = origUI;
					}
				}
			}
			catch (Exception ex)
			{
                _logger.Error(ex, "Unexpected error");
                MessageBox.Show(ex.Message);
			}
		}

		private void btnTest_Click(object sender, System.EventArgs e)
		{
			// Every exception is caught below, so the cursor is always restored at the end.
			Cursor curOld = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;

			try
			{
				if (ValidateForm())
				{
					string conn = GetConnectionString();
					DatabaseTypeConnString connString = new DatabaseTypeConnString(Guid.NewGuid().ToString(), conn);

					bool result;
					IUserInterface origUI = _DatabaseType.UserInterface;
					try
					{
						_DatabaseType.UserInterface = new MessageBoxUserInterface(null);
					    result = _DatabaseType.TestWithUpgrade(connString);
					}
					finally
					{
						_DatabaseType.UserInterface = origUI;
					}
					// A false result shows nothing here.
					if (result)
					{
						_logger.Information("The Test Connection was successful");

						MessageBox.Show("The Test Connection was successful.", "Test Successful", MessageBoxButtons.OK, MessageBoxIcon.Information);
					}
				}
			}
			catch (Exception ex)
			{
                _logger.Error(ex, "Error while testing connection");
				// Will raise an exception is connection fails
				MessageBox.Show(ex.Message);
			}

			Cursor.Current = curOld;
        }

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (ValidateForm())
				{
					string conn = GetConnectionString();
					DatabaseTypeConnString connString = new DatabaseTypeConnString(Guid.NewGuid().ToString(), conn);

					bool result;
					IUserInterface origUI = _DatabaseType.UserInterface;
					try
					{
						_DatabaseType.UserInterface = new MessageBoxUserInterface(null);
						result = _DatabaseType.TestWithUpgrade(connString);
					}
					finally
					{
						_DatabaseType.UserInterface = origUI;
					}
					if (result)
					{
						// Setting DialogResult on the modal dialog closes it, which happens only
						// after a successful test.
						DialogResult = DialogResult.OK;
					}
				}
			}
			catch (Exception ex)
			{
                _logger.Error(ex, "Unexpected error");
                MessageBox.Show(ex.Message);
			}
		}

		private void OracleConnStringDialog_Load(object sender, System.EventArgs e)
		{
			// Queued with BeginInvoke so that focus is set after Load finishes and the form is
			// shown.
			this.BeginInvoke(new MethodInvoker(FocusCorrectly));
		}
		#endregion

	}
}
