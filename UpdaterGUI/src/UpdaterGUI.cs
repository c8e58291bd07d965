/*
 * Provides a Windows Forms window that watches a Windows service through a ServiceController. It
 * lets the user start or stop that service, or run the update engine inside this process instead,
 * and shows one tab per updater plugin of whichever engine it is attached to. On first activation,
 * Initialise binds the controller and arms a one-shot timer. Each tick marshals CheckStatus onto
 * the UI thread, which connects to the remoted UpdateEngineController when the service turns
 * Running, disconnects when it turns Stopped, then re-arms the timer with a back-off that grows
 * with consecutive failures. Service actions run on worker threads under a lock on the shared
 * controller, while application mode builds a local engine after a licence check.
 */
using System;

using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using lornelix.UpdateEngine;
using LorneLix.Data.DatabaseAccess;
using LorneLix.Desktop;
using LorneLix.Licence;
using LorneLix.Licence.WinForms;
using LorneLix.Net.Http;
using LorneLix.Services.UpdateEngine.Properties;
using lornelix.UpdateEngine.DataService;
using Serilog;
using Exception = System.Exception;
using Timer = System.Timers.Timer;

namespace lornelix.Services.UpdateEngine
{
    /// <summary>
    /// GUI for the service updater
    /// </summary>
    public class UpdaterGUI : Form, IUpdateEngineControllerHandler, IServiceManager
    {
        #region Static Fields

        /// <summary>
        /// One logger shared by every instance; entries are tagged with this type as their source
        /// context.
        /// </summary>
        private static readonly ILogger _logger = Log.ForContext<UpdaterGUI>();

        #endregion

        #region GUI Stuff
        /// <summary>
        /// Menu layout built in InitializeComponent: File holds Application and Service submenus
        /// (each with Start and Stop), a separator and Exit; Tools holds the settings and licence
        /// items; Help holds About, Contact Support, Logs and Documentation.
        /// </summary>
        private MainMenu mainMenu1;
        private MenuItem menuItem1;
        private MenuItem menuItem_Service_Start;
        private MenuItem menuItem_Service_Stop;

        private TabControl tabControl1;
        private Panel panel1;
        private MenuItem menuItem3;
        private MenuItem menuItem_Exit;
        private MenuItem menuItem4;
        private MenuItem menuItem_InternetSettings;
        private MenuItem menuItem_Application;
        private MenuItem menuItem_Application_Start;
        private MenuItem menuItem_Service;
        private MenuItem menuItem_Application_Stop;
        private MenuItem menuItemLicenceInformation;
        private MenuItem menuItem5;
        private MenuItem menuItem6;
        private Label statusLabel;
        private MenuItem menuAbout;
        private MenuItem menuContactSupport;
        private MenuItem menuLogs;
        private MenuItem menuDocumentation;
        private MenuItem menuDatabaseConnectionSettings;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Session logger received from the caller and handed on unchanged to DataServiceUpdater in
        /// application mode and to OptionsForm.
        /// </summary>
        private readonly Action<string, string> _applicationSessionLogger;

        #endregion GUI Stuff

        /// <summary>
        /// Backing field for Connected; Connect sets it true on success and Disconnect sets it
        /// false.
        /// </summary>
        private bool _connected;
        /// <summary>
        /// Null when no service could be bound, either because Initialise has not run or because
        /// the user chose Ignore. Besides talking to the service, this object is the lock that
        /// serialises the status checks, service actions and application start and stop.
        /// </summary>
        private ServiceController _UpdateServiceController;
        /// <summary>
        /// Either a remoting proxy obtained in Connect or a local instance created in
        /// StartApplication; AsApplication tells which.
        /// </summary>
        private UpdateEngineController _UpdateEngine;
        /// <summary>
        /// Base polling delay between status checks while no errors have occurred.
        /// </summary>
        private readonly TimeSpan _statusCheckInterval = TimeSpan.FromSeconds(2);
        /// <summary>
        /// One-shot timer (AutoReset false) that CheckStatus re-arms at the end of each run, so
        /// checks never overlap and each wait can take a new length.
        /// </summary>
        private Timer _serviceStatusMonitor;
        /// <summary>
        /// Upper bound for the back-off delay computed in GetStatusCheckSleepInterval.
        /// </summary>
        private readonly TimeSpan _maxStatusCheckInterval = TimeSpan.FromMinutes(5);
        /// <summary>
        /// Count of consecutive failed status checks; any check that completes resets it to zero.
        /// </summary>
        private int _errorCount = 0;
        /// <summary>
        /// Total time the start and stop loops keep polling for the service to leave its pending
        /// state.
        /// </summary>
        private readonly TimeSpan _ServiceStatusWaitTimeout = TimeSpan.FromSeconds(60);
        /// <summary>
        /// Status seen by the previous check. CheckStatus compares against it so that Connect and
        /// Disconnect run only on a change. The start/stop methods and the engine callbacks also
        /// write it, so a change they already handled is not acted on again.
        /// </summary>
        private ServiceControllerStatus _lastCheckedStatus;

        /// <summary>
        /// True while the engine runs inside this process rather than in the service; it switches
        /// the menu layout and makes CheckStatus skip polling.
        /// </summary>
        internal bool AsApplication = false;

        /// <summary>
        /// Only stores the logger and builds the controls; the service binding waits for the first
        /// Activated event.
        /// </summary>
        public UpdaterGUI(Action<string, string> applicationSessionLogger)
        {
            _applicationSessionLogger = applicationSessionLogger;
            _logger.Information("Creating an instance of the UpdaterGUI");
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // Replaces the designer-set icon with the one from application settings.
            Icon = Settings.Default.ApplicationIcon;
        }

        /// <summary>
        /// Returning null gives this object an unlimited remoting lease. That matters because the
        /// form is passed to the remote engine as a subscriber, and an expired lease would cut the
        /// engine's callbacks to it.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            //Leave this here or the Remoting stuff always disconnects after 5 minutes
            return null;
        }

        public bool Connected
        {
            get { return _connected; }
            set { _connected = value; }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The timer is created in Initialise rather than the designer, so it is not in
            // components and must be disposed here separately.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }

                if (_serviceStatusMonitor != null)
                {
                    _serviceStatusMonitor.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.mainMenu1 = new System.Windows.Forms.MainMenu(this.components);
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItem_Application = new System.Windows.Forms.MenuItem();
            this.menuItem_Application_Start = new System.Windows.Forms.MenuItem();
            this.menuItem_Application_Stop = new System.Windows.Forms.MenuItem();
            this.menuItem_Service = new System.Windows.Forms.MenuItem();
            this.menuItem_Service_Start = new System.Windows.Forms.MenuItem();
            this.menuItem_Service_Stop = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.menuItem_Exit = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.menuItem_InternetSettings = new System.Windows.Forms.MenuItem();
            this.menuDatabaseConnectionSettings = new System.Windows.Forms.MenuItem();
            this.menuItemLicenceInformation = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.menuAbout = new System.Windows.Forms.MenuItem();
            this.menuContactSupport = new System.Windows.Forms.MenuItem();
            this.menuLogs = new System.Windows.Forms.MenuItem();
            this.menuDocumentation = new System.Windows.Forms.MenuItem();
            this.menuItem6 = new System.Windows.Forms.MenuItem();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.panel1 = new System.Windows.Forms.Panel();
            this.statusLabel = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem1,
            this.menuItem4,
            this.menuItem5});
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 0;
            this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem_Application,
            this.menuItem_Service,
            this.menuItem3,
            this.menuItem_Exit});
            this.menuItem1.Text = "File";
            // 
            // menuItem_Application
            // 
            this.menuItem_Application.Index = 0;
            this.menuItem_Application.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem_Application_Start,
            this.menuItem_Application_Stop});
            this.menuItem_Application.Text = "Application";
            // 
            // menuItem_Application_Start
            // 
            this.menuItem_Application_Start.Index = 0;
            this.menuItem_Application_Start.Text = "Start";
            this.menuItem_Application_Start.Click += new System.EventHandler(this.MenuItem_Application_Start_Click);
            // 
            // menuItem_Application_Stop
            // 
            this.menuItem_Application_Stop.Index = 1;
            this.menuItem_Application_Stop.Text = "Stop";
            this.menuItem_Application_Stop.Click += new System.EventHandler(this.MenuItem_Application_Stop_Click);
            // 
            // menuItem_Service
            // 
            this.menuItem_Service.Index = 1;
            this.menuItem_Service.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem_Service_Start,
            this.menuItem_Service_Stop});
            this.menuItem_Service.Text = "Service";
            // 
            // menuItem_Service_Start
            // 
            this.menuItem_Service_Start.Index = 0;
            this.menuItem_Service_Start.Text = "Start";
            this.menuItem_Service_Start.Click += new System.EventHandler(this.MenuItem_Service_Start_Click);
            // 
            // menuItem_Service_Stop
            // 
            this.menuItem_Service_Stop.Index = 1;
            this.menuItem_Service_Stop.Text = "Stop";
            this.menuItem_Service_Stop.Click += new System.EventHandler(this.MenuItem_Service_Stop_Click);
            // 
            // menuItem3
            // 
            this.menuItem3.Index = 2;
            this.menuItem3.Text = "-";
            // 
            // menuItem_Exit
            // 
            this.menuItem_Exit.Index = 3;
            this.menuItem_Exit.Text = "Exit";
            this.menuItem_Exit.Click += new System.EventHandler(this.MenuItem_Exit_Click);
            // 
            // menuItem4
            // 
            this.menuItem4.Index = 1;
            this.menuItem4.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem_InternetSettings,
            this.menuDatabaseConnectionSettings,
            this.menuItemLicenceInformation});
            this.menuItem4.Text = "Tools";
            // 
            // menuItem_InternetSettings
            // 
            this.menuItem_InternetSettings.Index = 0;
            this.menuItem_InternetSettings.Text = "Internet Settings";
            this.menuItem_InternetSettings.Click += new System.EventHandler(this.MenuItem_InternetSettings_Click);
            // 
            // menuDatabaseConnectionSettings
            // 
            this.menuDatabaseConnectionSettings.Index = 1;
            this.menuDatabaseConnectionSettings.Text = "Database Connection Settings";
            this.menuDatabaseConnectionSettings.Click += new System.EventHandler(this.MenuDatabaseConnectionSettings_Click);
            // 
            // menuItemLicenceInformation
            // 
            this.menuItemLicenceInformation.Index = 2;
            this.menuItemLicenceInformation.Text = "License Information";
            this.menuItemLicenceInformation.Click += new System.EventHandler(this.MenuItemLicenceInformation_Click);
            // 
            // menuItem5
            // 
            this.menuItem5.Index = 2;
            this.menuItem5.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuAbout,
            this.menuContactSupport,
            this.menuLogs,
            this.menuDocumentation});
            this.menuItem5.Text = "Help";
            // 
            // menuAbout
            // 
            this.menuAbout.Index = 0;
            this.menuAbout.Text = "About";
            this.menuAbout.Click += new System.EventHandler(this.MenuAbout_Click);
            // 
            // menuContactSupport
            // 
            this.menuContactSupport.Index = 1;
            this.menuContactSupport.Text = "Contact Support";
            this.menuContactSupport.Click += new System.EventHandler(this.MenuContactSupport_Click);
            // 
            // menuLogs
            // 
            this.menuLogs.Index = 2;
            this.menuLogs.Text = "Logs";
            this.menuLogs.Click += new System.EventHandler(this.MenuLogs_Click);
            // 
            // menuDocumentation
            // 
            this.menuDocumentation.Index = 3;
            this.menuDocumentation.Text = "Documentation";
            this.menuDocumentation.Click += new System.EventHandler(this.MenuDocumentation_Click);
            // 
            // menuItem6
            // 
            this.menuItem6.Index = -1;
            this.menuItem6.Text = "";
            // 
            // tabControl1
            // 
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 34);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(1016, 679);
            this.tabControl1.TabIndex = 0;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.statusLabel);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1016, 34);
            this.panel1.TabIndex = 1;
            // 
            // statusLabel
            // 
            this.statusLabel.BackColor = System.Drawing.SystemColors.Info;
            this.statusLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.statusLabel.Location = new System.Drawing.Point(0, 0);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(1016, 24);
            this.statusLabel.TabIndex = 0;
            this.statusLabel.Text = "Please wait...";
            this.statusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // UpdaterGUI
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(1016, 713);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.panel1);
            this.Menu = this.mainMenu1;
            this.Name = "UpdaterGUI";
            this.Text = "{Program Name}";
            this.Activated += new System.EventHandler(this.UpdaterGUI_Activated);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.UpdaterGUI_Closing);
            this.Load += new System.EventHandler(this.UpdaterGUI_Load);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        public void CheckStatus()
        {
            // Computed after both try blocks so that the timer is re-armed whether the check
            // succeeded or failed.
            TimeSpan sleepInterval;
            try
            {
                // Local copy so that the null test and the lock act on the same instance, even if
                // the field is swapped meanwhile.
                ServiceController controller = _UpdateServiceController;
                if (controller != null)
                {
                    // Stays Stopped if the lock could not be taken or the refresh threw, and is
                    // still stored into _lastCheckedStatus below.
                    var statusOnLastCheck = ServiceControllerStatus.Stopped;
                    try
                    {
                        // TryEnter instead of lock: while a worker thread holds the controller
                        // during a start or stop, this check is skipped instead of blocking the UI
                        // thread.
                        if (Monitor.TryEnter(controller))
                        {
                            try
                            {
                                // Returning from inside the try still runs the finally, so the
                                // lock is released.
                                if(AsApplication) return; //We don't want to check the status of a service that we aren't using
                                  
                                // Refresh is needed because ServiceController caches Status until
                                // it is refreshed.
                                controller.Refresh();
                                statusOnLastCheck = controller.Status;
                            }
                            finally
                            {
                                Monitor.Exit(controller);
                            }

                            switch (statusOnLastCheck)
                            {
                                case ServiceControllerStatus.ContinuePending:
                                case ServiceControllerStatus.PausePending:
                                case ServiceControllerStatus.Paused:
                                case ServiceControllerStatus.StartPending:
                                    // NOOP: Transition states do not need further management. 
                                    break;

                                case ServiceControllerStatus.Running:
                                    // Edge detection: for example, last check Stopped and now
                                    // Running calls Connect once; the next Running check finds no
                                    // change and does nothing.
                                    if (statusOnLastCheck != _lastCheckedStatus) Connect();
                                    break;

                                case ServiceControllerStatus.Stopped:
                                case ServiceControllerStatus.StopPending:
                                    // StopPending is treated like Stopped, so the proxy is dropped
                                    // as soon as the service begins shutting down.
                                    if (statusOnLastCheck != _lastCheckedStatus) Disconnect();
                                    break;
                            }
                        }

                        // Only reached when no exception was thrown, which is what ends a run of
                        // back-off.
                        _errorCount = 0;
                    }
                    catch (Exception ex)
                    {
                        _logger.Warning(ex, "Failed to get service status");
                        _errorCount++;
                    }

                    _lastCheckedStatus = statusOnLastCheck;
                    // Updates the label and menu items from the controller's cached status on
                    // every pass, changed or not.
                    SetInterfaceStatus();
                }
            }
            catch (Exception ex)
            {
                _logger.Warning(ex, "Failed to get service status");
                _errorCount++;
            }

            sleepInterval = GetStatusCheckSleepInterval(_errorCount);
            // Worked example: two failed checks in a row give 2 s × 2² = 8 s before the next
            // check.
            _serviceStatusMonitor.Interval = sleepInterval.TotalMilliseconds;
            _serviceStatusMonitor.Start();
        }

        /// <summary>
        /// Calculates the interval between status checks.  Time taken by a check is not included in the interval.
        /// </summary>
        /// <param name="errorCount">If errorCount is 0, returns _statusCheckInterval, otherwise a higher value, up to _maxStatusCheckInterval</param>
        private TimeSpan GetStatusCheckSleepInterval(int errorCount)
        {
            // Doubles the base delay per consecutive error: 0 errors gives 2 s, 3 gives 16 s, 7
            // gives 256 s, and 8 would give 512 s, which is above 300 s and so is capped.
            double newIntervalValue = _statusCheckInterval.TotalMilliseconds * Math.Pow(2, errorCount);
            if ((newIntervalValue) > _maxStatusCheckInterval.TotalMilliseconds)
            {
                return _maxStatusCheckInterval;
            }
            else
                return TimeSpan.FromMilliseconds(newIntervalValue);
        }

        private void Initialise()
        {
            // Set before anything that can show a dialog, because closing a modal box re-activates
            // the form and would otherwise re-enter this method.
            HasInitialised = true;

            string serviceName = Settings.Default.ServiceName;
            // Loops only for Retry; every other outcome reaches one of the breaks.
            for (; ; )
            {
                try
                {
                    _UpdateServiceController = new ServiceController(serviceName);
                    _serviceStatusMonitor = new Timer(_statusCheckInterval.TotalMilliseconds) { AutoReset = false };
                    _serviceStatusMonitor.Elapsed += ServiceStatusMonitor_Elapsed;
                    _serviceStatusMonitor.Start();
                    // Reading Status forces contact with the service control manager, so a missing
                    // service throws here and leads to the dialog instead of failing later.
                    var status = _UpdateServiceController.Status;
                    break;
                }
                catch (Exception)
                {
                    // The box is owned by the form, so it stays modal to this window.
                    var dr = MessageBox.Show(this,
                        @"Unable to connect to service '" + serviceName + "' on Local Computer", @"Failed to connect",
                        MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Warning);
                    switch (dr)
                    {
                        case DialogResult.Abort:
                            // Application.Exit only posts the shutdown; execution falls through to
                            // the break below and on to Referesh.
                            Application.Exit();
                            break;
                        case DialogResult.Retry: continue;
                        case DialogResult.Ignore:
                            // Ignore leaves the GUI usable without a service; SetInterfaceStatus
                            // then shows "Service not detected" and enables only application mode.
                            _UpdateServiceController = null;
                            break;
                    }
                }
                // Ends the loop after the Abort or Ignore paths, which leave the switch with a
                // plain break.
                break;
            }
            // Sets the initial menu state and connects straight away if the service is already
            // running.
            Referesh();
        }

        /// <summary>
        /// Raised on a thread-pool thread; Invoke runs CheckStatus synchronously on the UI thread,
        /// so this handler returns only after the check is done.
        /// </summary>
        private void ServiceStatusMonitor_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Any exception from Invoke itself, such as one raised when the form is being torn
                // down, ends in the empty catch below.
                Invoke((MethodInvoker)(() => CheckStatus()));
            }
            catch (Exception)
            {
                //We have nothing because all exceptions like this are being caught in the code
                
            }
        }

        /// <summary>
        /// Guards the one-time call to Initialise from the Activated handler.
        /// </summary>
        bool HasInitialised = false;

        private void UpdaterGUI_Activated(object sender, EventArgs e)
        {
            if (!HasInitialised)
            {
                Initialise();
            }
        }

        private void UpdaterGUI_Load(object sender, EventArgs e)
        {
            // Title is built at load time from the product name, the company name and the URL in
            // settings.
            Text = Application.ProductName + @" by " + CompanyName + @" - " + Settings.Default.Url;
        }

        private void UpdaterGUI_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // In service mode the service keeps running after the window closes; only a local
                // engine is stopped. Errors are logged and the close is not cancelled.
                if (AsApplication)
                {
                    if (_UpdateEngine != null)
                    {
                        _UpdateEngine.Stop();
                        _UpdateEngine.Dispose();
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Error during close");
            }
        }

        /// <summary>
        /// Updates the menus first, then reconnects if the service is running. It is called after
        /// every start, stop and application change.
        /// </summary>
        private void Referesh()
        {
            SetInterfaceStatus();

            ServiceController controller = _UpdateServiceController;
            if (controller != null)
            {
                // Same lock as CheckStatus and the service actions. Monitor locks are re-entrant,
                // so a thread that already holds it (as Startservice does) can enter again.
                lock (controller)
                {
                    controller.Refresh();
                    
                    if (controller != null && controller.Status == ServiceControllerStatus.Running)
                    {
                        Connect();
                    }
                }
            }

        }

        /// <summary>
        /// Maps the current mode and service status to which Application and Service menu items are
        /// enabled, so only valid actions can be chosen.
        /// </summary>
        private void SetInterfaceStatus()
        {

            if (AsApplication)
            {
                statusLabel.Text = "Running as application";
                menuItem_Application.Enabled = true;
                menuItem_Application_Start.Enabled = false;
                menuItem_Application_Stop.Enabled = true;

                menuItem_Service.Enabled = false;
                menuItem_Service_Start.Enabled = false;
                menuItem_Service_Stop.Enabled = false;
            }
            else
            {
                var controller = _UpdateServiceController;
                if (controller != null)
                {
                    // Reads the cached status; it reflects the last Refresh done by CheckStatus,
                    // Referesh or the start/stop loops.
                    statusLabel.Text = $@"Service status: {controller.Status}";
                    switch (controller.Status)
                    {
                        case ServiceControllerStatus.StartPending:
                        case ServiceControllerStatus.Running:
                        case ServiceControllerStatus.ContinuePending:
                        case ServiceControllerStatus.PausePending:
                        case ServiceControllerStatus.Paused:
                            // While the service is up or in transition, application mode is
                            // blocked and only Service > Stop is offered.
                            menuItem_Application.Enabled = false;
                            menuItem_Application_Start.Enabled = false;
                            menuItem_Application_Stop.Enabled = false;

                            menuItem_Service.Enabled = true;
                            menuItem_Service_Start.Enabled = false;
                            menuItem_Service_Stop.Enabled = true;
                            break;

                        case ServiceControllerStatus.Stopped:
                        case ServiceControllerStatus.StopPending:
                            //status as at last check was stopped, so all start/stop buttons should work
                            menuItem_Application.Enabled = true;
                            menuItem_Application_Start.Enabled = true;
                            menuItem_Application_Stop.Enabled = false;

                            menuItem_Service.Enabled = true;
                            menuItem_Service_Start.Enabled = true;
                            menuItem_Service_Stop.Enabled = false;
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    //No status to check / no service - all lhs buttons should be enabled
                    statusLabel.Text = @"Service not detected";
                    menuItem_Application.Enabled = true;
                    menuItem_Application_Start.Enabled = true;
                    menuItem_Application_Stop.Enabled = false;

                    menuItem_Service.Enabled = false;
                    menuItem_Service_Start.Enabled = false;
                    menuItem_Service_Stop.Enabled = false;
                }
            }
        }




        /// <summary>
        /// Declared but not referenced; CreateInterfaces marshals itself through MethodInvoker.
        /// </summary>
        private delegate void CreateInterfacesDelegate();

        /// <summary>
        /// Create user interfaces for each plugin
        /// </summary>
        private void CreateInterfaces()
        {
            // Can be called from remoting or worker threads, so it re-queues itself asynchronously
            // on the UI thread and returns.
            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)CreateInterfaces);
                return;
            }
            // Clears the old tabs first, so a repeated call rebuilds the set rather than adding
            // duplicates.
            DestroyInterfaces();
            if (_UpdateEngine == null)
            {
                return;
            }

            var plugins = _UpdateEngine.updaterPlugins;
            if (plugins != null)
            {
                // A plugin whose interface cannot be built or cast is logged and skipped, and the
                // rest still get tabs.
                for (int i = 0; i < plugins.Count; i++)
                {
                    try
                    {
                        var plugin = (IUpdater)plugins[i];
                        Type type = plugin.InterfaceType;
                        // The interface type is created by full name from the assembly that
                        // defines it; Assembly.CreateInstance returns null when the name is not
                        // found, so that plugin gets no tab.
                        Assembly asm = Assembly.GetAssembly(type);
                        var pluginInterface = (UpdaterInterface)asm.CreateInstance(type.FullName);
                        if (pluginInterface != null)
                        {
                            var page = new TabPage(plugin.Name);
                            tabControl1.TabPages.Add(page);

                            // Attaches the control to its plugin before it is shown.
                            pluginInterface.AddSubscribtion(plugin);
                            pluginInterface.Dock = DockStyle.Fill;
                            page.Controls.Add(pluginInterface);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, "Error in CreateInterfaces");
                    }
                }
            }
        }
        private void DestroyInterfaces()
        {
            // Same marshalling pattern as CreateInterfaces; tabControl1 may only be touched on the
            // UI thread.
            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)DestroyInterfaces);
                return;
            }
            tabControl1.TabPages.Clear();
               
        }

        /// <summary>
        /// Runs on a worker thread started by StartserviceThread. The cursor goes through
        /// ThreadSafeSetCursor, and the caller is not blocked while waiting for the service.
        /// </summary>
        private void Startservice()
        {
            _logger.Information("[{ProductName}]. Starting the service.", Application.ProductName);
            ThreadSafeSetCursor(Cursors.WaitCursor);

            try
            {
                ServiceController controller = _UpdateServiceController;
                // Holding the lock for the whole wait makes CheckStatus skip its polls until the
                // start is settled.
                lock (controller)
                {
                    controller.Start();

                    // Polls in 1-second waits for up to 60 s. It leaves as soon as the status is
                    // anything other than StartPending, so a service that fails straight to
                    // Stopped ends the loop early.
                    DateTime maxWaitTimeEnd = DateTime.Now + _ServiceStatusWaitTimeout;
                    while (maxWaitTimeEnd > DateTime.Now)
                    {
                        try
                        {
                            // WaitForStatus throws its TimeoutException after each 1-second slice
                            // that ends without Running; that is the normal way of looping here.
                            controller.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(1));
                        }
                        catch (System.ServiceProcess.TimeoutException)
                        {
                            //No need for handling this exception.  It will occur sometimes if the service
                            //isn't immediately ready.
                        }
                        controller.Refresh();
                        if (controller.Status != ServiceControllerStatus.StartPending)
                            break;
                    }

                    controller.Refresh();
                    var endStatus = controller.Status;
                    switch (endStatus)
                    {
                        case ServiceControllerStatus.Running:
                            //Good, service ran
                            break;
                        case ServiceControllerStatus.StartPending:
                            //Not good, service timeout breached.
                            _logger.Warning("Service did not start in the expected time. Service status was {0}", endStatus);
                            MessageBox.Show("Service did not start in the expected time.  This might happen because depenant services are not yet running or the service is having trouble connecting to the database or internet. Check logs and try starting the  updater in application mode for more information.");
                            break;
                        case ServiceControllerStatus.Stopped:
                        case ServiceControllerStatus.StopPending:
                            //Not good, service did not start.
                            _logger.Warning("Service stopped unexpectedly. Service status was {0}", endStatus);
                            MessageBox.Show("Service stopped unexpectedly, check logs for more information.");
                            break;
                        default:
                            // Any other state is reported through the outer catch, which logs it
                            // and shows it with DisplayException.
                            throw new ApplicationException("Service entered an unexpected state, check logs for more information.");

                    }
                    // Recorded so that the next CheckStatus does not treat this known change as
                    // new.
                    _lastCheckedStatus = endStatus;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error Starting Service");
                DisplayException(ex);
            }
            // Runs even after a failed start, so the menus and connection always match the final
            // state.
            try
            {
                Referesh();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error");
                DisplayException(ex);
            }
            ThreadSafeSetCursor(Cursors.Default);
        }

        /// <summary>
        /// Shows the exception and each inner exception on its own line, with an arrow one dash
        /// longer per level: an outer message, then "-&gt; inner", then "--&gt; innermost".
        /// </summary>
        private void DisplayException(Exception ex)
        {
            if (InvokeRequired)
            {
                // Invoke, not BeginInvoke, so the calling worker thread waits until the user
                // dismisses the box.
                Invoke((MethodInvoker)(() => DisplayException(ex)));
                return;
            }
            StringBuilder message = new StringBuilder();

            message.AppendLine(ex.Message);
            Exception innerException = ex.InnerException;
            var tabDepth = 0;
            while (innerException != null)
            {
                tabDepth++;
                for(int i = 0; i < tabDepth;i++)
                { message.Append("-"); }
                message.Append("> ");
                message.AppendLine(innerException.Message);
                innerException = innerException.InnerException;
            }
            message.AppendLine();
            message.AppendLine("Check logs for more information.");
            MessageBox.Show(this, message.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Disconnects first, so the tabs and the subscription are removed before the service and
        /// its remoted engine go away.
        /// </summary>
        private void Stopservice()
        {
            _logger.Information("Stopping the service");
            ThreadSafeSetCursor(Cursors.WaitCursor);
            try
            {
                Disconnect();

                ServiceController controller = _UpdateServiceController;
                if (controller != null)
                {
                    lock (controller)
                    {
                        // Same loop shape as Startservice: 1-second waits for Stopped for up to 60
                        // s, leaving once the status is no longer StopPending.
                        controller.Stop();

                        DateTime maxWaitTimeEnd = DateTime.Now + _ServiceStatusWaitTimeout;
                        while (maxWaitTimeEnd > DateTime.Now)
                        {
                            try
                            {
                                controller.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(1));
                            }
                            catch (System.ServiceProcess.TimeoutException)
                            {
                                //No need for handling this exception.  It will occur sometimes if the service
                                //isn't immediately ready.
                            }
                            controller.Refresh();
                            if (controller.Status != ServiceControllerStatus.StopPending)
                                break;
                        }

                        controller.Refresh();
                        var endStatus = controller.Status;
                        switch (endStatus)
                        {
                            case ServiceControllerStatus.Stopped:
                                //Well done, service stopped as instructed.
                                break;
                            case ServiceControllerStatus.StopPending:
                                //Not good: Service was unable to stop in expected time.  This can occur if the service
                                //is waiting on a response from a web service or DB connection.  Most actions by a service
                                //should have a timeout set, so if we're hitting the status timeout means we have
                                //no timeout set or it has a huge timeout, something strange, or the site maybe has
                                //lost connectivity and has no timeout specified.  Either way, if we've hit this 
                                //timeout something needs to be investigated, however it is still valid... however hopefully
                                //the service will stop eventually and not cause trouble if it is restarted before you get 
                                //a chance to investigate in the future.
                                _logger.Warning("Service did not stop in the expected time. Service status was {0}", endStatus);
                                MessageBox.Show("Service did not stop in the expected time.  This might happen because the service is having trouble connecting to the database or internet. Check logs for more information.");
                                break;
                            case ServiceControllerStatus.StartPending:
                            case ServiceControllerStatus.Running:
                                //Very bad, service has been restarted!  This means that something responded to the service
                                //state changing to stop pending, considered the service to be ready to stop and then restarted it
                                //again.  This 2 edge cases mean one of three things, either there is a service manager at the client
                                //site that automatically restarts the service, or this check is obscenely slow and the way services react 
                                //is not understood.  Hopefully now that this method returned it will be seen, and the first two edge cases
                                //will be obvious when they next occur.
                                _logger.Warning("Service did not respond to the stop request as expected. Service status was {0}", endStatus);
                                MessageBox.Show("Service did not respond to the stop request as expected. It may have been restarted by an external process.  Check logs for more information.");
                                //If this occurs, we need to not stop the UI
                                break;
                            default:
                                // Reaches the outer catch, which logs it and shows it to the user.
                                throw new ApplicationException(string.Format("Service entered an unexpected state. Service status was {0}", endStatus));

                        }
                        _lastCheckedStatus = endStatus;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error");

                DisplayException(ex);
            }
            try
            {
                Referesh();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error");
                DisplayException(ex);
            }
            ThreadSafeSetCursor(Cursors.Default);
        }

        /// <summary>
        /// Stopservice and Startservice run back to back on this worker thread under one lock. Each
        /// takes the same lock again, which is allowed because Monitor locks are re-entrant.
        /// CheckStatus skips its polls throughout.
        /// </summary>
        private void Restartservice()
        {
            _logger.Information("Restarting the service");
            ThreadSafeSetCursor(Cursors.WaitCursor);
            try
            {
                Disconnect();

                ServiceController controller = _UpdateServiceController;
                if (controller != null)
                {
                    lock (controller)
                    {
                        Stopservice();
                        Startservice();
                    }

                }
                else
                {
                    // Without a controller there is nothing to restart, so only the interface is
                    // refreshed.
                    Referesh();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error");
                DisplayException(ex);
            }
            ThreadSafeSetCursor(Cursors.Default);
        }

        /// <summary>
        /// Threads created with new Thread are foreground threads, so a start still in progress
        /// keeps the process alive until it finishes.
        /// </summary>
        private void StartserviceThread()
        {
            _logger.Information("Creating thread to start service");
            var thread = new Thread(Startservice);
            _logger.Information("Starting start service thread");
            thread.Start();
        }

        private void StopserviceThread()
        {
            _logger.Information("Creating thread to stop service");
            var thread = new Thread(Stopservice);
            _logger.Information("Starting stop service thread");
            thread.Start();
        }

        /// <summary>
        /// Public entry point for a restart; it returns at once and does the work on a new thread.
        /// </summary>
        public void RestartserviceThread()
        {
            _logger.Information("Creating thread to restart service");
            var thread = new Thread(Restartservice);
            _logger.Information("Starting restart service thread");
            thread.Start();
        }

        private delegate void ThreadSafeSetCursorDelegate(Cursor toSet);

        /// <summary>
        /// Posts the change asynchronously when called off the UI thread, so a worker never blocks
        /// on the UI.
        /// </summary>
        private void ThreadSafeSetCursor(Cursor toSet)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new ThreadSafeSetCursorDelegate(ThreadSafeSetCursor), new object[] { toSet });
            }
            else
            {
                Cursor = toSet;
            }
        }

        /// <summary>
        /// Engine callback: setting the status to Running stops the next CheckStatus from running
        /// Connect again for a start that is already handled here.
        /// </summary>
        public void updateEngine_UpdateEngineControllerStarted(object sender, EventArgs e)
        {
            _lastCheckedStatus = ServiceControllerStatus.Running;
            CreateInterfaces();
        }

        /// <summary>
        /// Counterpart to the started callback; it prevents a second Disconnect on the next poll.
        /// </summary>
        public void updateEngine_UpdateEngineControllerStopped(object sender, EventArgs e)
        {
            _lastCheckedStatus = ServiceControllerStatus.Stopped;
            DestroyInterfaces();
        }

        private void Connect()
        {
            _logger.Information("Connecting to remoted UpdateEngine");
            // Remoting URL of the service-hosted engine, read from settings.
            var url = Settings.Default.ServiceRemotingLocation;
            try
            {
                // Activator.GetObject only builds a proxy without contacting the server, so
                // AddSubscribtion is the first call that can fail when the service is unreachable.
                _UpdateEngine = (UpdateEngineController)Activator.GetObject(typeof(UpdateEngineController), url);
                // Switching to the remote engine clears application mode, so the menus follow the
                // service again.
                AsApplication = false;
                _UpdateEngine.AddSubscribtion(this);
                CreateInterfaces();
                Connected = true;
            }
            catch (Exception er)
            {
                _logger.Error(er, "Error");
                MessageBox.Show(er.ToString());
                Connected = false;
            }
        }

        /// <summary>
        /// Safe to call when not connected: the tabs are cleared, the null check skips
        /// unsubscribing, and Connected ends false either way.
        /// </summary>
        private void Disconnect()
        {
            _logger.Information("Disconnecting from remoted UpdateEngine");
            DestroyInterfaces();
            if (_UpdateEngine != null)
            {
                _UpdateEngine.RemoveSubscribtion(this);
                _UpdateEngine = null;
            }
            Connected = false;
        }

        private void MenuItem_Service_Start_Click(object sender, EventArgs e)
        {
            StartserviceThread();
        }

        private void MenuItem_Service_Stop_Click(object sender, EventArgs e)
        {
            StopserviceThread();
        }

        private void MenuItem_Exit_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void MenuItem_InternetSettings_Click(object sender, EventArgs e)
        {
            // If the file cannot be read or parsed, the warning is logged and the dialog opens
            // with the HttpEngine defaults.
            string pathAndFilename = Startup.ProxyConfigurationFile;
            try
            {
                _logger.Information("Loading HTTPEngine Settings");
                var xml = HttpEngine.ReadSettingsFromFile(pathAndFilename);
                HttpEngine.DeserializeSettings(xml);
            }
            catch (Exception ex)
            {
                _logger.Warning(ex, "Failed to read HttpSettings, using defaults.");
            }
            HttpEngine.ShowSettingsDialog(this);
        }

        /// <summary>
        /// Set only by StartApplication and cleared by StopApplication. The licence, about and
        /// support menus read it with null-conditional access, so it may be null.
        /// </summary>
        internal static LicenceRunner LicenceRunner { get; private set; }

        #region Applicationmode
        private void StartApplication()
        {
            try
            {
                // Uses the service controller as the lock when one exists, so application start
                // cannot overlap a service action; otherwise a new object is locked.
                object controller = _UpdateServiceController ?? new object();
                lock (controller)
                {
                    
                    Cursor = Cursors.WaitCursor;

                    // Lets the data access layer show its dialogs owned by this window.
                    DataAccessManager.DialogOwner = this;

                    _logger.Information("Starting License");
                    var programInfo = UpdaterService.GetProgramInfoForService();
                    LicenceRunner = new LicenceRunner(this, programInfo);

                    // Returning inside the try still runs the finally, so the wait cursor is
                    // reset.
                    if (!LicenceRunner.Running)
                    {
                        return; // User message for this outcome is shown by the `licenceRunner` indirectly - i.e. we don't need to say anything more here.
                    }

                    ILicence licence = LicenceRunner.LicenceManager.Licence;

                    if (licence is null)
                    {
                        _logger.Warning("Could not start application; no Licence available but LicenceRunner.Running was true.");
                        return;
                    }

                    _logger.Information("Creating UpdateEngineController");
                    _UpdateEngine = new UpdateEngineController();
                    // Set before Start, so that SetInterfaceStatus and CheckStatus already see
                    // application mode during engine startup.
                    AsApplication = true;

                    _logger.Information("Starting UpdateEngineController");
                    // The form is passed as the engine's service manager.
                    _UpdateEngine.Start(new DataServiceUpdater(licence, _applicationSessionLogger), licence.ProgramName,
                        this);

                    _logger.Information("Adding subscription to UpdateEngineController");
                    _UpdateEngine.AddSubscribtion(this);

                    _logger.Information("Creating Interfaces");
                    CreateInterfaces();
                    Referesh();
                }

            }
            catch (Exception ex)
            {
                // Null-conditional because the failure may come before the engine is created.
                _UpdateEngine?.Dispose();

                _logger.Error(ex, "Error while doing something related to starting the application.");

                MessageBox.Show(this, ex.Message, "An error occurred.");
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Does nothing unless AsApplication is set, so it cannot tear down a remote engine that
        /// belongs to the service.
        /// </summary>
        private void StopApplication()
        {
            try
            {
                object controller = _UpdateServiceController ?? new object();
                lock (controller)
                {

                    Cursor = Cursors.WaitCursor;

                    if (AsApplication)
                    {
                        _logger.Information("UpdateEngine.RemoveSubscribtion");
                        // Unsubscribes and removes the tabs before stopping, so no plugin control
                        // outlives its engine.
                        _UpdateEngine.RemoveSubscribtion(this);
                        DestroyInterfaces();

                        _logger.Information("Stopping UpdateEngine");
                        _UpdateEngine.Stop();

                        _logger.Information("Disposing UpdateEngine");
                        _UpdateEngine.Dispose();

                        _logger.Information("Stopping License");
                        // The licence runner is disposed and cleared after the engine, so the
                        // licence menus fall back to their no-licence paths.
                        LicenceRunner?.Dispose();
                        LicenceRunner = null;

                        AsApplication = false;

                        // Refreshes the menus back to service mode and reconnects if the service
                        // happens to be running.
                        Referesh();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error");
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        #endregion


        private void MenuItem_Application_Start_Click(object sender, EventArgs e)
        {
            StartApplication();
        }

        private void MenuItem_Application_Stop_Click(object sender, EventArgs e)
        {
            StopApplication();
        }

        private void MenuItemLicenceInformation_Click(object sender, EventArgs e)
        {
            try
            {
                // Returns quietly when no licence is loaded; the message in the catch is shown
                // only if building or showing the form throws.
                var licence = LicenceRunner?.LicenceManager?.Licence;
                if (licence is null)
                {
                    return;
                }

                var licenseForm = new LicenseForm(Application.ProductName, licence.Product,
                                            licence.ProgramVersion,
                                            licence.RegisteredTo,
                                            licence.ExpiryDate.ToLongDateString(),
                                            licence.LicenceName);
                licenseForm.Show();
            }
            catch (Exception)
            {
                MessageBox.Show("The ez2UpdateAustralia Updater is not currently running, or has been started as a service and cannot access your licence information. Please start the updater by navigating to 'File > Application > Start' and try again.", "Cannot access licence information unless running as an application", MessageBoxButtons.OK);
            }
        }

        private void MenuAbout_Click(object sender, EventArgs e)
        {
            _logger.Information("User Action: About box");
            // A null licence is passed on when the engine was not started in application mode.
            var licence = LicenceRunner?.LicenceManager?.Licence;
            AboutBox aboutBox = new AboutBox(licence);
            aboutBox.ShowDialog();
        }

        private void MenuLogs_Click(object sender, EventArgs e)
        {
            try
            {
                _logger.Information("User Action: Logs");
                var logs = LorneLix.Desktop.Logging.GetLogsDirectory();
                // Hands the directory path to the shell, which opens it in the file browser.
                Process.Start(logs);
            }
            catch (Exception exception)
            {
                LogAndNotify(exception, "Unable to open logs folder.");
            }
        }

        private void MenuDocumentation_Click(object sender, EventArgs e)
        {
            try
            {
                _logger.Information("User Action: Documentation");
                Process.Start("http://install.vendor.example/downloads/");
            }
            catch (Exception exception)
            {
                LogAndNotify(exception, "Unable to launch documentation URL.");
            }
        }

        private void MenuContactSupport_Click(object sender, EventArgs e)
        {
            try
            {
                _logger.Information("User Action: Contact support");

                string mailTo = GetMailTo();

                // UseShellExecute makes the shell pass the mailto URI to the default mail program.
                ProcessStartInfo startInfo = new ProcessStartInfo(mailTo)
                {
                    UseShellExecute = true
                };

                Process.Start(startInfo);
            }
            catch (Exception exception)
            {
                LogAndNotify(exception, "Unable to launch email program.");
            }
        }

        private void MenuDatabaseConnectionSettings_Click(object sender, EventArgs e)
        {
            OptionsForm optionsForm = new OptionsForm(_applicationSessionLogger);
            optionsForm.Display();
            // A restart relaunches the entry assembly with the current command line joined by
            // spaces, then closes this window so the new process takes over.
            if (optionsForm.IsRestartRequested)
            {
                Process.Start(Assembly.GetEntryAssembly().Location, string.Join(" ", Environment.GetCommandLineArgs()));
                Close();
            }
        }

        private string GetMailTo()
        {
            // Without a licence the subject holds only the product name and version; with one it
            // also carries the program name and licence ID.
            var licence = LicenceRunner?.LicenceManager?.Licence;
            if (licence is null)
            {
                return "mailto:support@vendor.example"
                                + "?subject="
                                + Application.ProductName
                                + " Support Request - Version "
                                + Application.ProductVersion
                                + "&body=Please provide more details about the problem you are experiencing, and your contact details.";
            }

            return $"mailto:{"support@vendor.example"}?subject={licence.ProgramName} Support Request from Licence ID {licence.LicenceId} - Version {licence.ProgramVersion}&body=Please provide more details about the problem you are experiencing, and your contact details.";
        }

        private static void LogAndNotify(Exception exception, string message)
        {
            // Logged at Information level with the exception attached before the user sees the
            // short message.
            _logger.Information(exception, "{Message}", message);
            MessageBox.Show(message);
        }
    }
}
