using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using Serilog;
using LorneLix.Data.DatabaseAccess.Interfaces.Common.DatabasePasswordChallenge;

namespace LorneLix.Data.DatabaseAccess.Interfaces
{
    using EventArgs = System.EventArgs;

    /// <summary>
    /// Provides a user interface (GUI) for the Data Access Manager. This UserControl (Panel) is what
    /// an application will show if a developer chooses to use the GUI to setup their data sources.
    /// </summary>
    public partial class DataAccessManagerInterface : UserControl
    {
        static readonly Serilog.ILogger _logger = Serilog.Log.ForContext<DataAccessManagerInterface>();

        #region Types


        private class DataSourceListViewItem : ListViewItem
        {
            private DataSource _DataSource;

            /// <summary>
            /// Creates a new DataSourceListViewItem object with the provided
            /// DataSource.
            /// </summary>
            /// <param name="dataSource">The DataSource to associate with this item</param>
            public DataSourceListViewItem(DataSource dataSource)
            {
                _DataSource = dataSource;

                // Column 0 shows the name and column 1 shows the status, matching the two column
                // headers of the list view.
                this.Text = dataSource.Name;
                this.SubItems.Add(String.Empty);

                // The back colour set on the item then applies to the status subitem too, so the
                // whole row shows the status colour.
                this.UseItemStyleForSubItems = true;
                // Called once directly so the colour and status column are right before the first
                // StatusChanged event. The subitem added above must exist first, because
                // UpdateStatusColumn writes SubItems[1].
                StatusChanged_Handler(_DataSource, new EventArgs());

                // The item stays subscribed to the DataSource for as long as the source lives.
                // Items removed by LoadDataSources are not unsubscribed and keep being updated.
                _DataSource.StatusChanged += new DataSource.StatusChangedHandler(StatusChanged_Handler);
            }

            /// <summary>
            /// Gets the DataSource that is associated with this list show item.
            /// </summary>
            public DataSource DataSource
            {
                get { return _DataSource; }
            }

            #region Event Handlers
            private void StatusChanged_Handler(object sender, EventArgs e)
            {
                UpdateItem();
            }
            #endregion

            /// <summary>
            /// Updates the display of this ListViewItem to match the current status of it's
            /// Data Source.
            /// </summary>
            public void UpdateItem()
            {
                UpdateBackColor();
                UpdateStatusColumn();
            }

            /// <summary>
            /// Updates the back color of this ListViewItem to match the current status of it's
            /// Data Source.
            /// </summary>
            private void UpdateBackColor()
            {
                switch (_DataSource.Status)
                {
                    case DataSourceStatus.Valid:
                        this.BackColor = Color.Green;
                        break;
                    case DataSourceStatus.Error:
                        this.BackColor = Color.Red;
                        break;
                    case DataSourceStatus.Ignored:
                        this.BackColor = Color.Gray;
                        break;
                    case DataSourceStatus.NotValidated:
                        this.BackColor = Color.Blue;
                        break;
                    case DataSourceStatus.Incomplete:
                        this.BackColor = Color.Yellow;
                        break;
                    // Pink marks any status value not handled above, which makes a new enum member
                    // visible in the list.
                    default:
                        this.BackColor = Color.Pink;
                        break;
                }
            }

            /// <summary>
            /// Updates the status column to be the current status of the Data Source.
            /// </summary>
            public void UpdateStatusColumn()
            {
                this.SubItems[1].Text = _DataSource.Status.ToString();
            }
        }

        public class DataSourceListView : ListView
        {
            /// <summary>
            /// Win32 message number for WM_KILLFOCUS.
            /// </summary>
            private const int WM_KILLFOCUS = 0x0008;

            protected override void DefWndProc(ref Message m)
            {
                // Swallowing WM_KILLFOCUS before the default window procedure keeps the selection
                // drawn in its focused colours after focus moves to another control.
                if (m.Msg == WM_KILLFOCUS)
                {
                    // Prevents the grey selected item highlighting when the form loses focus.
                    // http://support.microsoft.com/default.aspx?scid=KB;en-us;Q811950
                    return;
                }

                base.DefWndProc(ref m);
            }
        }
        #endregion


        #region Member Variables
        /// <summary>
        /// Holds a reference to the DataSources that are available
        /// in the DataAccseeManager object.
        /// </summary>
        private IDictionary<string, DataSource> _DataSources = null;

        /// <summary>
        /// Holds the current mode of the DataAccessManagerInterface object.
        /// </summary>
        private Mode _Mode;
        #endregion


        #region Constructors
        /// <summary>
        /// Creates a new DataAccessManager Control with the 'DataSources' provided.
        /// </summary>
        /// <param name="dataSources">The DataSources that can be set up with using this control</param>
        public DataAccessManagerInterface(IDictionary<string, DataSource> dataSources, Mode runMode)
        {
            // Required for Windows Form Designer support
            InitializeComponent();

            _DataSources = dataSources;
            _Mode = runMode;

            // _DataSources must be assigned before this call, because SetControlsStatus reads it
            // through CheckDataSources.
            LoadDataSources(_DataSources);

            // Set the informational label to display the default text for informational purposes.
            this.lblWelcome.Text = String.Format
            (
                "Welcome to the database setup for {0}." +
                "You can use this form to show {0} how to locate the sources of data that it will need to run " +
                "successfully." +
                "\n\n" +
                "If this is the first time you have seen this screen, you will need to setup each of the " +
                "data sources below with valid settings." +
                "You can do " +
                "this by clicking on the data source, and then clicking on the Configure button." +
                "You can use the form that pops up to setup the settings for the data source you selected." +
                "\n\n" +
                "You can also choose to mark a data source as IGNORED. Keep in mind, that this will prevent that " +
                "data source from working at all." +
                "\n\n" +
                "Once all sources of data have been either setup, or ignored, you may continue.",
                Application.ProductName
            );

            // Set the image banner that is shown at the top of the DAM Interface.
            if (DataAccessManager.ProductImage != null)
            {
                // Image.FromFile holds the file open for as long as the image is used.
                // LoadLogoFromFile below reads from a stream instead.
                this.picLogo.Image = Image.FromFile(DataAccessManager.ProductImage.FullName);
                // Switches away from StretchImage, so a custom image is shown at its own size,
                // centred, rather than stretched to 784x80.
                this.picLogo.SizeMode = PictureBoxSizeMode.CenterImage;
            }
        }
        #endregion


        #region Properties
        /// <summary>
        /// Gets or sets the informational message that is shown at the top of the DataAccessManagerInterface object.
        /// </summary>
        public string Information
        {
            get { return this.lblWelcome.Text; }
            set { this.lblWelcome.Text = value; }
        }
        #endregion


        #region Event Handlers
        private void lstvDataSources_SelectedIndexChanged(object sender, EventArgs e)
        {

            try
            {
                if (this.lstvDataSources.SelectedItems.Count > 0)
                {
                    // The cast holds because LoadDataSources only ever adds DataSourceListViewItem
                    // objects. MultiSelect is false, so index 0 is the only selection.
                    DataSourceListViewItem item = (DataSourceListViewItem)(lstvDataSources.SelectedItems[0]);
                    DisplayDataSource(item.DataSource);
                }
                else
                {
                    // With no selection, the details are cleared and both Configure and Ignore are
                    // disabled.
                    DisplayDataSource(null);
                }
            }
            catch (Exception exc)
            {
                _logger.Error(exc, "Unexpected error");
                MessageBox.Show(exc.Message);
            }
        }

        private void btnConfigure_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.lstvDataSources.SelectedItems.Count > 0)
                {

                    DataSourceListViewItem item = (DataSourceListViewItem)(lstvDataSources.SelectedItems[0]);
                    DataSource source = item.DataSource;

                    // The settings form runs modally, so the status update it causes has already
                    // happened by the time the selection is refreshed below.
                    using (DataSourceSettings settingsForm = new DataSourceSettings(source))
                    {
                        // Show the settings form modally.
                        settingsForm.ShowDialog();
                    }

                    // Store what items the user has 'selected' before we clear the selection.
                    List<int> selectedItems = new List<int>();

                    foreach (ListViewItem itemToSave in lstvDataSources.SelectedItems)
                    {
                        selectedItems.Add(itemToSave.Index);
                    }

                    // Clear the selection so that the list is refreshed.
                    lstvDataSources.SelectedItems.Clear();

                    // Re-'select' the items that were 'selected' before we cleared the selection.
                    foreach (int index in selectedItems)
                    {
                        // Indexes were taken before the clear and the item collection is not
                        // modified in between, so each index is still valid.
                        lstvDataSources.Items[index].Selected = true;
                    }

                    // Tell each control to make it self appear the way it should based on its status
                    SetControlsStatus();
                }
            }
            catch (Exception exc)
            {
                _logger.Error(exc, "Unexpected error");
                MessageBox.Show(exc.Message);
            }
        }

        private void btnIgnore_Click(object sender, EventArgs e)
        {
            try
            {
                if (MessageBox.Show
                    (
                        "Are you sure you want to toggle the Ignored status of the selected data source? Ignoring" +
                        " a data source means that that data source will no longer function, and Unignoring a Data Source" +
                        " means that the Data Source must be valid to continue.",

                        "Ignore Toggle Confirmation",

                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question,
                        MessageBoxDefaultButton.Button1
                    ) == DialogResult.Yes)
                {
                    // The selection is checked after the confirmation, so confirming with nothing
                    // selected changes no status and only refreshes the Export state.
                    if (this.lstvDataSources.SelectedItems.Count > 0)
                    {
                        DataSourceListViewItem item = (DataSourceListViewItem)(lstvDataSources.SelectedItems[0]);

                        // Undoes the Ignore
                        if (item.DataSource.Status == DataSourceStatus.Ignored)
                        {
                            // Validate the ActiveDatabaseType to the possibly new status of the DataSource
                            item.DataSource.ValidateActiveDatabaseType();
                        }
                        else
                        {
                            item.DataSource.Status = DataSourceStatus.Ignored;
                        }

                        // Store what items the user has 'selected' before we clear the selection.
                        List<int> selectedItems = new List<int>();

                        foreach (ListViewItem itemToSave in lstvDataSources.SelectedItems)
                        {
                            selectedItems.Add(itemToSave.Index);
                        }

                        // Clear the selection so that the list is refreshed.
                        lstvDataSources.SelectedItems.Clear();

                        // Re-'select' the items that were 'selected' before we cleared the selection.
                        foreach (int index in selectedItems)
                        {
                            lstvDataSources.Items[index].Selected = true;
                        }
                    }

                    // Tell each control to make it self appear the way it should based on its status
                    SetControlsStatus();
                }
            }
            catch (Exception exc)
            {
                _logger.Error(exc, "Unexpected error");
                MessageBox.Show(exc.Message);
            }
        }
  
        IEnumerable<String> ConnectionStrings 
        {
            get
            {
               // Flattens every connection string of every database type of every data source.
               // Entries in DatabaseTypes.Values that are not DatabaseType are skipped by OfType
               // rather than causing a cast failure.
               return 
                   _DataSources.Values
                       .SelectMany(s => 
                           s.DatabaseTypes.Values
                               .OfType<DatabaseType>()
                               .SelectMany(d =>
                                   d.ConnectionStrings
                                       .Select(c => c.ConnectionString)));
            }
        }
        
        private void btnExport_Click(object sender, EventArgs e)
        {
            try
            {
                // Export writes connection strings unencrypted, so the password challenge runs
                // before any dialog is shown; a false result returns without a message and nothing
                // is written.
                if (!DatabasePasswordChallenger.UserHasPermissionToExportUnecrypted(ConnectionStrings))
                {
                    // User has opted to not share the data at this point, so return silently without exporting.
                    return;
                }

                // AddExtension appends .xml when the user omits it. OverwritePrompt asks before
                // replacing an existing file.
                SaveFileDialog dialog = new SaveFileDialog() {
                    AddExtension = true,
                    Filter = "Settings Files|*.xml",
                    OverwritePrompt = true,
                    FileName = "EXPORTED_DataAccessManager.settings.xml"
                };

                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    FileInfo fileToSave = new FileInfo(dialog.FileName);
                    // The file is written only after the user confirms a path; cancelling the
                    // dialog writes nothing.
                    DataAccessManager.SaveSettings(fileToSave, false);
                }
            }
            catch (Exception exc)
            {
                _logger.Error(exc, "Unexpected error");
                MessageBox.Show(exc.Message);
            }
        }

        private void btnImport_Click(object sender, EventArgs e)
        {

            try
            {
                OpenFileDialog dialog = new OpenFileDialog()
                {
                    Filter = "Settings Files|*.xml",
                    Multiselect = false
                };

                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    FileInfo fileToLoad = new FileInfo(dialog.FileName);
                    // The caller's SuppressSetupDuringLoad value is captured before it is changed,
                    // so the finally block can restore it whether the copy or reload succeeds or
                    // throws.
                    var originalSuppresSetup = DataAccessManager.SuppressSetupDuringLoad;
                    try
                    {
                        // The chosen file overwrites the live settings file before the reload, so
                        // a failed reload still leaves the imported file in place on disk.
                        fileToLoad.CopyTo(DataAccessManager.SettingsFile.FullName, true);
                        // Set only after the copy succeeds, so a failed copy never reloads with
                        // setup suppressed.
                        DataAccessManager.SuppressSetupDuringLoad = true;
                        DataAccessManager.ReloadSettings();
                    }
                    catch (Exception exc)
                    {
                        _logger.Error(exc, "Unexpected error");
                        MessageBox.Show(exc.Message);
                    }
                    finally
                    {
                        DataAccessManager.SuppressSetupDuringLoad = originalSuppresSetup;
                        fileToLoad = null;
                    }
                }

                // The dictionary is fetched again from DataAccessManager because ReloadSettings
                // may replace it. This also runs when the dialog is cancelled or the import fails,
                // so the list always shows the manager's current sources.
                _DataSources = DataAccessManager.DataSources;
                LoadDataSources(_DataSources);
            }
            catch (Exception exc)
            {
                _logger.Error(exc, "Unexpected error");
                MessageBox.Show(exc.Message);
            }
        }
        #endregion


        #region Actions
        /// <summary>
        /// Populates the list view with the information about the provided
        /// Data Sources.
        /// </summary>
        /// <param name="dataSources">The DataSources whose information you want to view</param>
        private void LoadDataSources(IDictionary<string, DataSource> dataSources)
        {
            // Clearing first lets this method be called again after an import without duplicating
            // rows.
            this.lstvDataSources.Items.Clear();

            foreach (KeyValuePair<string, DataSource> item in dataSources)
            {
                DataSource dataSource = item.Value;

                ListViewItem lvItem = new DataSourceListViewItem(dataSource);

                this.lstvDataSources.Items.Add(lvItem);
            }

            // Tell each control to make it self appear the way it should based on its status
            SetControlsStatus();
        }

        private void DisplayDataSource(DataSource dataSource)
        {
            if (dataSource != null)
            {

                this.lblDescription.Text = dataSource.Description;
                this.lblErrors.Text = dataSource.ErrorMessage;

                // An ignored source cannot be configured until it is unignored, so only the toggle
                // stays enabled, relabelled as Unignore.
                if (dataSource.Status == DataSourceStatus.Ignored)
                {
                    this.btnConfigure.Enabled = false;
                    this.btnIgnore.Enabled = true;
                    this.btnIgnore.Text = "Unignore Selected";
                }
                else
                {
                    this.btnConfigure.Enabled = true;
                    this.btnIgnore.Enabled = true;
                    this.btnIgnore.Text = "Ignore Selected";
                }
            }
            else
            {
                this.lblDescription.Text = String.Empty;
                this.lblErrors.Text = String.Empty;

                this.btnConfigure.Enabled = false;
                this.btnIgnore.Enabled = false;
            }
        }

        /// <summary>
        /// Sets the controls status based upon the status of the data sources.
        /// </summary>
        private void SetControlsStatus()
        {
            // Make sure each data source is ready. If each is, allow the user to click on export. If it
            // is not, turn off export.

            if (CheckDataSources())
            {
                // Export is only allowed when CheckDataSources reports every source ready.
                this.btnExport.Enabled = true;
            }
            else
            {
                this.btnExport.Enabled = false;
            }
        }

        /// <summary>
        /// Checks to make sure each data source is ready
        /// </summary>
        /// <returns>True if every data source is Valid, Ignored or Incomplete</returns>
        public bool CheckDataSources()
        {
            // Iterate through each data source, and make sure its status is Valid, Ignored or Incomplete.
            // If it is not, we return false to indicate that the data sources are not ready.

            foreach (KeyValuePair<string, DataSource> item in _DataSources)
            {
                DataSource dataSource = item.Value;

                // Incomplete counts as ready here, so only Error and NotValidated, along with any
                // other status, keep Export disabled. An empty dictionary returns true.
                if (dataSource.Status != DataSourceStatus.Valid
                    && dataSource.Status != DataSourceStatus.Ignored
                    && dataSource.Status != DataSourceStatus.Incomplete)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Sets the status for all Data Sources that are in an Error status to Ignored.
        /// </summary>
        public void IgnoreAllDataSourcesInError()
        {
            // Each status change raises StatusChanged on that source, so its list row recolours
            // without a reload. Export enablement is not recomputed here.
            foreach (KeyValuePair<string, DataSource> item in _DataSources)
            {
                DataSource dataSource = item.Value;

                if (dataSource.Status == DataSourceStatus.Error)
                {
                    dataSource.Status = DataSourceStatus.Ignored;
                }
            }
        }

        /// <summary>
        /// Replaces the in use logo with the one provided.
        /// </summary>
        /// <param name="logoImage">The FileInfo object that represents the image you want to use as the logo</param>
        public void LoadLogoFromFile(FileInfo logoImage)
        {
            // The stream opened by OpenRead is not disposed here, because a Bitmap built from a
            // stream needs that stream kept open for the bitmap's lifetime.
            this.picLogo.Image = new Bitmap(logoImage.OpenRead());
        }
        #endregion

   }
}
