/*
 * Runs the update engine as a Windows service, or in a console when given the /Console argument.
 * The constructor publishes an UpdateEngineController over a local .NET Remoting TCP channel, so
 * clients can reach it before the service has started. OnStart loads and checks the licence
 * synchronously, then hands the rest of startup to CoreStartup on a background task, which sets up
 * HTTP, starts the licence and finally starts the controller. OnStop and the failure path in
 * CoreStartup share a cancellation token source and the controller. Dispose tears down Remoting
 * and the logger.
 */
using lornelix.UpdateEngine;
using LorneLix;
using LorneLix.Data.DatabaseAccess;
using LorneLix.Licence;
using Serilog;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using LorneLix.Licence.Persistance;
namespace lornelix.Services.UpdateEngine
{

    public class UpdaterService : ServiceBase
    {
        #region UnsafeNativeMethods
        [DllImport("kernel32.dll")]
        private static extern bool AllocConsole();
        #endregion

        /// <summary>
        /// Set as ExitCode whenever startup fails, either in OnStart or in CoreStartup.
        /// </summary>
        private static readonly int EXITCODE_INTERNAL_ERROR = 1359;

        /// <summary>
        /// Prompt launches a debugger; Wait polls until one attaches, with an optional timeout.
        /// </summary>
        private enum ServiceDebugModes { Prompt, Wait };

        private ServiceDebugModes _serviceDebugMode = ServiceDebugModes.Prompt;
        private ServiceDebugModes ServiceDebugMode
        {
            get { return _serviceDebugMode; }
            set { _serviceDebugMode = value; }
        }

        /// <summary>
        /// In seconds; 0 or less means Wait mode waits without limit.
        /// </summary>
        private int _serviceDebugPassiveTimeout = 0;
        private int ServiceDebugPassiveTimeout
        {
            get { return _serviceDebugPassiveTimeout; }
            set { _serviceDebugPassiveTimeout = value; }
        }

        /// <summary>
        /// Guards only the lazy creation of the logger.
        /// </summary>
        private static object _lock = new object();

        private static ILogger _logger;

        public static ILogger Logger
        {
            get
            {
                // Double-checked locking: logging is configured once, on the first access from any
                // thread, using the product name, the version and the CompressLogFiles setting.
                if (_logger == null)
                {
                    lock (_lock)
                    {
                        if (_logger == null)
                        {
                            LorneLix.Desktop.Logging.SetupLogging(Application.ProductName, Application.ProductVersion, LorneLix.Services.UpdateEngine.Properties.Settings.Default.CompressLogFiles);
                            _logger = Serilog.Log.Logger;
                        }
                    }
                }

                return _logger;
            }
        }

        /// <summary>
        /// Set by OnStart; StartServiceConsole waits on it.
        /// </summary>
        private Task startupTask;

        public static void Main()
        {
            Logger.Information("Main Entry Point. Creating and Running Service.");

            // Constructing the service already opens the Remoting channel, in both modes.
            UpdaterService service = new UpdaterService();

            var args = Environment.GetCommandLineArgs();
            // Matched case-insensitively, so /console also selects the interactive run instead of
            // the service control manager.
            if (args.Any(x => x.Equals("/Console", StringComparison.OrdinalIgnoreCase)))
            {
                service.StartServiceConsole();
            }
            else
            {
                ServiceBase[] ServicesToRun = new ServiceBase[] { service };
                Run(ServicesToRun);
            }
        }

        #region Service management

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public UpdaterService()
        {
            Logger.Information("Creating new instance of UpdaterService");

            // AutoLog makes ServiceBase write start, stop and failure entries to the Application
            // event log.
            AutoLog = true;
            base.ServiceName = LorneLix.Services.UpdateEngine.Properties.Settings.Default.ServiceName;

            //this is required to get messages from the client app
            SetupRemoting();
        }

        /// <summary>
        /// Recreated on each OnStart; OnStop and the next OnStart cancel the current one.
        /// </summary>
        private System.Threading.CancellationTokenSource cancelProcessingTokenSource;
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Logger.Information("Disposing UpdaterService");

                if (components != null)
                {
                    components.Dispose();
                }

                try
                {
                    // Errors here are logged so that the rest of Dispose still runs.
                    DisconnectRemoting();
                }
                catch (Exception ex)
                {
                    Logger.Fatal(ex, "Failed to disconnect Remoting");
                }

                // Dispose logger
                (_logger as IDisposable)?.Dispose();
                // Cleared so that a later Logger access sets logging up again instead of returning
                // the disposed logger.
                _logger = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Set things in motion so your service can do its work.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            Logger.Information("Starting UpdaterService");
            try
            {
                // Asks for 2 minutes (120000 ms); a failure to get the extra time is logged and
                // startup carries on.
                RequestAdditionalTime(Convert.ToInt32(TimeSpan.FromMinutes(2).TotalMilliseconds));
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, "Unable to request additional time. [{0}] occurred during request.", ex.GetType().Name);
            }

            try
            {
                // The licence is checked before OnStart returns, so an invalid licence fails the
                // start itself rather than the background task.
                SetupLicence();
                _LicenceManager.AssertHasValidLocalLicence();

                // Cancels the earlier startup's token before replacing it, so a startup that has
                // not yet reached its cancellation check returns without starting the engine.
                cancelProcessingTokenSource?.Cancel();
                cancelProcessingTokenSource = new System.Threading.CancellationTokenSource();
                var cancelToken = cancelProcessingTokenSource.Token;

                // Passing the token to StartNew also means the task never runs if it is cancelled
                // before it is scheduled.
                startupTask = Task.Factory.StartNew(() => CoreStartup(cancelToken), cancelToken);
            }
            catch (Exception ex)
            {
                Logger.Fatal(ex, "Service could not be started. Error occurred during startup.");
                (_logger as IDisposable)?.Dispose();
                ExitCode = EXITCODE_INTERNAL_ERROR;
                // Rethrown so that the service control manager sees the start fail.
                throw;
            }

        }

        /// <summary>
        /// Stop this service.
        /// </summary>
        protected override void OnStop()
        {
            // Cancelled first, so a CoreStartup still starting the licence returns at its check
            // instead of starting the engine.
            cancelProcessingTokenSource?.Cancel();

            Logger.Information("Stopping UpdaterService");
            try
            {
                _UpdateEngine?.Stop();
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, "Error stopping service");
            }
        }

        /// <summary>
        /// Background part of startup: HTTP engine setup, licence start, then the controller
        /// started with a data service updater bound to the licence. Cancellation is checked only
        /// once, after the licence starts. Any exception sets the exit code and calls Stop, which
        /// runs OnStop on the same token source.
        /// </summary>
        private void CoreStartup(CancellationToken cancellationToken)
        {
            try
            {
                Logger.Information("CoreStartup");

                DataAccessManager.SuppressSetupDuringLoad = true;
                // Do not pass in the UI through because this startup is not being run in the UI thread.
                Startup.InitialiseHttpEngine(null);

                if (!StartLicence())
                {
                    throw new LicenceException("Could not start licence.");
                }

                if (cancellationToken.IsCancellationRequested)
                {
                    Logger.Warning("Startup was cancelled");
                    return;
                }

                if (_UpdateEngine != null)
                {
                    var updater = new lornelix.UpdateEngine.DataService.DataServiceUpdater(_LicenceManager.Licence, LorneLix.Desktop.Logging.SessionLogger.AddLogFileHeader);
                    // The program name here comes from the licence, not from
                    // GetProgramInfoForService.
                    _UpdateEngine.Start(updater, _LicenceManager.Licence.ProgramName, null);
                }
            }
            catch (Exception e)
            {
                Logger.Fatal(e, "Service could not be started. Error occurred during startup.");
                ExitCode = EXITCODE_INTERNAL_ERROR;
                Stop();
            }
        }

        #endregion Service management

        #region licence

        protected ILicenceManager _LicenceManager;
        protected UpdateEngineController _UpdateEngine;

        /// <summary>
        /// Returns the licence manager's Startup result unchanged; both callers treat false as
        /// fatal.
        /// </summary>
        protected bool StartLicence()
        {
            Logger.Information("Starting Licence");
            if (!_LicenceManager.Startup())
            {
                // fatal error.
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Called when the main licence has failed and we cannot license the application.
        /// We therefore try to restart it,
        /// </summary>
        protected void LicenceManager_LicenceFailure(object sender, EventArgs e)
        {
            // Subscribed in SetupLicence. The licence is retried once, and a second failure stops
            // the whole service.
            Logger.Error("Licence has failed for some reason. Attempting to restart Licence.");
            if (!StartLicence())
            {
                Logger.Fatal("Licence could not be restarted after licence failure. Stopping Service.");
                Stop();
            }
        }

        public static ProgramInfo GetProgramInfoForService()
        {
            var assembly = typeof(UpdaterService).Assembly;
            string version = null;
            if (assembly != null)
            {
                version = assembly.GetCustomAttribute<AssemblyVersionAttribute>()?.Version
                                      ?? assembly.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version;
            }

            if (string.IsNullOrEmpty(version))
            {
                // Retrieve the version from properties originally, but this stopped working.
                version = System.Diagnostics.FileVersionInfo.GetVersionInfo(assembly.Location).ProductVersion.Trim();
            }

            if (string.IsNullOrEmpty(version))
            {
                version = "1.0.0.0";
            }

            var prog = new ProgramInfo() { Name = Application.ProductName, Version = version };
            return prog;
        }

        protected virtual void SetupLicence()
        {
            var program = GetProgramInfoForService();

            // Load a new licence manager.
            string path = System.IO.Directory.GetParent(Application.CommonAppDataPath).FullName + System.IO.Path.DirectorySeparatorChar;

            // The path is the parent of Application.CommonAppDataPath, whose last segment is the
            // product version, so the licence store stays the same across versions.
            var persister = new FilePersistanceProvider(path, program.Name);
            var input = new NullInputProvider();
            // This runs on every OnStart, so each start creates a fresh manager and subscribes to
            // its failure event.
            _LicenceManager = new LicenceManager(program, persister, input);
            _LicenceManager.LicenceFailure += LicenceManager_LicenceFailure;

        }

        #endregion licence

        #region remoting

        private System.Runtime.Remoting.ObjRef _controllerobjrefWellKnown;
        private TcpChannel tcpChannel;

        /// <summary>
        /// Runs from the constructor, so any failure here is rethrown and the service object is
        /// never created.
        /// </summary>
        protected virtual void SetupRemoting()
        {
            try
            {
                Logger.Information("Configuring Remoting");

                var binaryProvider = new BinaryServerFormatterSinkProvider();
                // Full lets clients send any serializable type through the binary formatter, not
                // only the Low filter set.
                binaryProvider.TypeFilterLevel = TypeFilterLevel.Full;

                var props = new System.Collections.Hashtable();
                // Port 9001 from settings; rejectRemoteRequests limits the channel to callers on
                // the same machine.
                props["port"] = LorneLix.Services.UpdateEngine.Properties.Settings.Default.ServiceRemotingPort;
                props["rejectRemoteRequests"] = true;

                // Create a TCP channel.
                tcpChannel = new TcpChannel(props, null, binaryProvider);

                System.Runtime.Remoting.Channels.ChannelServices.RegisterChannel(tcpChannel, false);

                RemotingConfiguration.ApplicationName = LorneLix.Services.UpdateEngine.Properties.Settings.Default.ServiceName;

                _UpdateEngine = new UpdateEngineController();
                Logger.Information("UpdateEngineController Created");

                // Published under UpdateEngineController.rem, the same object URI as in the
                // ServiceRemotingLocation setting, so every client reaches this single controller
                // instance.
                _controllerobjrefWellKnown = RemotingServices.Marshal(_UpdateEngine, "UpdateEngineController.rem");
            }
            catch (Exception e)
            {
                Logger.Fatal(e, "Failed to intialise Remoting");
                throw;
            }
        }

        /// <summary>
        /// The object is disconnected first, then the channel is unregistered; each step is skipped
        /// if its field was never set.
        /// </summary>
        protected virtual void DisconnectRemoting()
        {
            if (_UpdateEngine != null)
            {
                RemotingServices.Disconnect(_UpdateEngine);
            }

            if (tcpChannel != null)
            {
                System.Runtime.Remoting.Channels.ChannelServices.UnregisterChannel(tcpChannel);
            }
        }

        #endregion remoting

        #region Debug Service Start

        /// <summary>
        /// Debug run started from Main. It allocates a console, waits for Enter, runs OnStart and
        /// blocks until the startup task has finished, then waits for Enter again and runs OnStop.
        /// </summary>
        internal void StartServiceConsole()
        {
            AllocConsole();

            UpdaterService self = this;

            Console.WriteLine("Running Windows Service in Debug Console");
            Console.WriteLine("Press ENTER to simulate start of service (OnStart)");
            Console.ReadLine();

            self.OnStart(Environment.GetCommandLineArgs());
            Console.WriteLine("Starting Service.....");
            Console.WriteLine();

            // Wait blocks on the continuation, which runs once CoreStartup has returned, whether
            // it succeeded, failed or was cancelled.
            self.startupTask.ContinueWith((task) =>
            {
                Console.WriteLine("Service started. Press Enter to stop.");
                Console.WriteLine();
            }).Wait(); // force it to be asynchronous properly while still waiting for it to run.

            Console.ReadLine();
            Console.WriteLine("Stopping Service.....");

            self.OnStop();
            // Two half-second pauses follow the stop before the method returns and Main exits.
            System.Threading.Thread.Sleep(500);
            Console.WriteLine("Bye!");
            System.Threading.Thread.Sleep(500);
        }

        /// <summary>
        /// Calls to this method are dropped unless the build defines DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        private void DebugInit(string[] args)
        {
            if (Debugger.IsAttached) return;

            switch (ServiceDebugMode)
            {
                case ServiceDebugModes.Prompt: Debugger.Launch();
                    break;
                case ServiceDebugModes.Wait:
                    var sw = new Stopwatch();
                    // The stopwatch runs only with a positive timeout. With a timeout of 30, the
                    // loop polls every 200 ms and throws after about 30 seconds.
                    if (ServiceDebugPassiveTimeout > 0) sw.Start();
                    while (!Debugger.IsAttached)
                    {
                        Thread.Sleep(200);
                        if (ServiceDebugPassiveTimeout > 0 && sw.Elapsed.TotalSeconds > ServiceDebugPassiveTimeout)
                        {
                            throw new System.TimeoutException("No debugger attached to this process within the allotted time of " + ServiceDebugPassiveTimeout + " seconds");
                        }
                    }
                    break;
            }
        }

        [Conditional("DEBUG")]
        private void CheckForServiceDebugArgs(string[] args)
        {
            // Defaults are reset first, so settings from an earlier call do not linger.
            ServiceDebugMode = ServiceDebugModes.Prompt;
            ServiceDebugPassiveTimeout = 0;

            // Set debug mode
            var debugModeArg = args.FirstOrDefault(x => x.StartsWith("/DebugMode=", StringComparison.OrdinalIgnoreCase));
            if (debugModeArg == null) return;

            // Substring(11) skips the 11 characters of /DebugMode=, so /DebugMode=Wait gives wait.
            // Any other value leaves Prompt mode.
            var debugMode = debugModeArg.Substring(11).ToLower().Trim();
            if (debugMode.Equals("wait", StringComparison.OrdinalIgnoreCase)) ServiceDebugMode = ServiceDebugModes.Wait;

            // set passive timeout
            var waitTimeoutArg = args.FirstOrDefault(x => x.StartsWith("/DebugWaitTimeout=", StringComparison.OrdinalIgnoreCase));
            // The timeout is read only when a /DebugMode argument is present, because of the early
            // return above.
            if (waitTimeoutArg == null) return;

            var waitTimeoutValue = waitTimeoutArg.Substring(18);
            // Substring(18) skips /DebugWaitTimeout=, so /DebugWaitTimeout=45 sets 45 seconds.
            // int.Parse throws on a non-numeric value.
            if (!string.IsNullOrEmpty(waitTimeoutValue)) ServiceDebugPassiveTimeout = int.Parse(waitTimeoutValue);
        }

        #endregion Debug Service Start
    }
}
