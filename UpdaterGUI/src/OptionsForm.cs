/*
 * Hosts the data access manager's settings control in a modal dialog and lets the user keep or
 * undo changes to the database connection settings. Display first checks that data sources are
 * loaded, writes a snapshot of the current settings to a temporary file and docks the manager's
 * interface control in the panel; the dialog opens only if all of that worked. OK checks the
 * sources, saves them, and asks about a restart if the settings file differs from the snapshot.
 * Cancel copies the snapshot back over the settings file and reloads it, but only when the two
 * files differ.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LorneLix.Data.DatabaseAccess;
using Serilog;

namespace lornelix.Services.UpdateEngine
{
	public class OptionsForm : Form
	{
		#region Private Variables

		readonly ILogger _logger = Log.ForContext<OptionsForm>();
		private FileInfo _tempFile;
		/// <summary>
		/// Passed on to DataAccessManager.LoadSettings when Cancel reloads the restored settings.
		/// </summary>
		private readonly Action<string, string> _applicationSessionLogger;

		#endregion

		#region Constructor

		public OptionsForm(Action<string, string> applicationSessionLogger)
		{
			_applicationSessionLogger = applicationSessionLogger;
			InitializeComponent();
			Application.EnableVisualStyles();
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// The dialog is shown modally only if the snapshot and interface setup succeeded;
		/// otherwise the user has already seen a message and nothing opens.
		/// </summary>
		public void Display()
		{
			if (AddDataAccessManagerInterface())
			{
				ShowDialog();
			}
		}

		#endregion

		#region Private Methods - Data Actions

		/// <summary>
		/// Returns false after showing a message when data sources are not loaded, when the
		/// interface is null, or when any step throws; returns true only once the control fills the
		/// panel.
		/// </summary>
		private bool AddDataAccessManagerInterface()
		{
			try
			{
				if (DataAccessManager.DataSources == null)
				{
					MessageBox.Show("Please start the application from File > Application > Start before editing these settings");
					return false;
				}

				// The snapshot goes in a Temporary folder beside the per-user application data
				// folder; an old copy is deleted first so the save writes a fresh file.
				_tempFile = new FileInfo($@"{Directory.GetParent(Application.UserAppDataPath).FullName}/Temporary/TEMP_DataAccessManagerSettings.xml");
				if (_tempFile.Exists)
					_tempFile.Delete();
				DataAccessManager.SaveSettings(_tempFile, true);
				var usrControl = DataAccessManager.Interface;
				if (usrControl == null)
				{
					// If we failed to load the interface, then we need to show a useful message.
					MessageBox.Show(GetSupportMessage);
					return false;
				}
				else
				{
					pnlDataAccessManager.Controls.Clear();
					pnlDataAccessManager.Controls.Add(usrControl);
					usrControl.Dock = DockStyle.Fill;
					return true;
				}
			}
			catch (Exception ex)
			{
				_logger.Information(ex, "Tried to open data access manager interface from menu");
				// If it's failing right at the start, then clearly we can't update the settings.
				MessageBox.Show(GetSupportMessage);
				return false;
			}
		}

		private static string GetSupportMessage
		{
			get
			{
				return "Something has gone wrong and we can't show the database connection settings at this moment. See Help > Contact Support if you need further support.";
			}
		}

		private void SaveDataAccessManagerSettings()
		{
			// This is computed before SaveSettings rewrites SettingsFile, so it compares the
			// snapshot with the file as it was on disk before this save.
			var dataSourcesDifferent = HasDataAccessManagerSettingsChanged();

			var interfaceValid = DataAccessManager.Interface.CheckDataSources();

			if (interfaceValid)
			{
				//Only save the settings if the interface is valid.
				DataAccessManager.SaveSettings(DataAccessManager.SettingsFile, true);

				// If the sources haven't changed in the dialog, then close the dialog after we save the settings.
				if (!dataSourcesDifferent)
				{
					Close();
					return;
				}
			}
			else
			{
				MessageBox.Show(this, "All Data Sources must be configured to either Valid or Ignored status before you can continue.", "Data Sources Not Setu Correctly", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
				return;
			}

			//If we changed existing sources, then a restart is in order. 
			var result = MessageBox.Show(this, $"We need to restart the application in order apply your database connection settings.{Environment.NewLine}{Environment.NewLine}" +
				"Would you like to restart now? If you select no, the changes will not be applied until after you restart.", "Restart Needed", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button3);

			// Cancel, the default button, matches neither case, so the form stays open even though
			// the settings are already saved.
			switch (result)
			{
				case DialogResult.Yes:
					IsRestartRequested = true;
					Close();
					break;

				case DialogResult.No:
					Close();
					break;
			}
		}

		/// <summary>
		/// Set only when the user answers Yes to the restart prompt; callers read it after the
		/// dialog closes.
		/// </summary>
		public bool IsRestartRequested { get; set; }

		#endregion

		#region Form Events

		private void BtnOK_Click(object sender, EventArgs e)
		{
			SaveDataAccessManagerSettings();
		}

		private void BtnCancel_Click(object sender, EventArgs e)
		{
			var oldCursor = Cursor.Current;
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				//Reset the settings back to what we had before we entered, if we have changed settings in the meantime.
				if (HasDataAccessManagerSettingsChanged())
				{
					// Replacing the settings, we don't need to show a bunch of dialogs.
					var currentSetupSuppression = DataAccessManager.SuppressSetupDuringLoad;
					DataAccessManager.SuppressSetupDuringLoad = true;
					// The snapshot overwrites the live settings file, which is then reloaded with
					// setup dialogs suppressed and the previous suppression flag restored.
					_tempFile.CopyTo(DataAccessManager.SettingsFile.FullName, true);
					DataAccessManager.LoadSettings(DataAccessManager.ConfigFile, DataAccessManager.SettingsFile, Mode.Normal, _applicationSessionLogger);
					DataAccessManager.SuppressSetupDuringLoad = currentSetupSuppression;
				}

				Close();
			}
			finally
			{
				Cursor.Current = oldCursor;
			}
		}

		/// <summary>
		/// Any exception, including a missing snapshot or a null _tempFile, is treated as a change.
		/// </summary>
		private bool HasDataAccessManagerSettingsChanged()
		{
			try
			{
				//Compare the old file and the new file using the FileCompare routine.
				//Return the result.
				return !FilesAreEqual(_tempFile.FullName, DataAccessManager.SettingsFile.FullName);
			}
			catch (Exception)
			{
				return true;
			}
		}

		/// <summary>
		/// Unequal lengths return false without opening the files, for example 10 bytes against 12.
		/// Otherwise the loop reads exactly Length bytes from each file and stops at the first byte
		/// that differs.
		/// </summary>
		private static bool FilesAreEqual(string f1, string f2)
		{
			// Get the length of both files.
			var first = new FileInfo(f1).Length;
			var second = new FileInfo(f2).Length;
			// If files are not the same length, return false.
			if (first != second)
			{
				return false;
			}

			// Open both files and compare them byte-by-byte.
			using (var fs1 = File.OpenRead(f1))
			{
				using (var fs2 = File.OpenRead(f2))
				{
					while (first-- > 0)
					{
						var byte1 = fs1.ReadByte();
						var byte2 = fs2.ReadByte();
						if (byte1 != byte2)
						{
							return false;
						}
					}
				}
			}

			//if we reach here, then files are equal
			return true;
		}

		#endregion

		#region Windows Form Designer generated code

		private System.Data.DataSet DataConnections;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Panel pnlDataAccessManager;
		private System.Windows.Forms.Button btnCancel;

		private void InitializeComponent()
		{
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.DataConnections = new System.Data.DataSet();
			this.pnlDataAccessManager = new System.Windows.Forms.Panel();
			((System.ComponentModel.ISupportInitialize)(this.DataConnections)).BeginInit();
			this.SuspendLayout();
			// 
			// btnOk
			// 
			this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOk.Location = new System.Drawing.Point(790, 494);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(88, 24);
			this.btnOk.TabIndex = 5;
			this.btnOk.Text = "OK";
			this.btnOk.Click += new System.EventHandler(this.BtnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.Location = new System.Drawing.Point(884, 494);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(80, 24);
			this.btnCancel.TabIndex = 6;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.BtnCancel_Click);
			// 
			// DataConnections
			// 
			this.DataConnections.DataSetName = "NewDataSet";
			this.DataConnections.Locale = new System.Globalization.CultureInfo("en-AU");
			// 
			// pnlDataAccessManager
			// 
			this.pnlDataAccessManager.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
			this.pnlDataAccessManager.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.pnlDataAccessManager.Location = new System.Drawing.Point(12, 13);
			this.pnlDataAccessManager.Name = "pnlDataAccessManager";
			this.pnlDataAccessManager.Size = new System.Drawing.Size(952, 469);
			this.pnlDataAccessManager.TabIndex = 7;
			// 
			// OptionsForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(978, 530);
			this.ControlBox = false;
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.pnlDataAccessManager);
			this.Controls.Add(this.btnCancel);
			this.Name = "OptionsForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Options";
			((System.ComponentModel.ISupportInitialize)(this.DataConnections)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion
	}
}
