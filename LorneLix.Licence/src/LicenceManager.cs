using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LorneLix.Licence.Properties;
using LorneLix.Licence.InstalledSoftwareLicensing_v2;
using System.Threading;
using Serilog;

namespace LorneLix.Licence
{
    /// <summary>
    /// Lifecycle: Startup loads or selects a licence, CheckLicence opens a licence session, then a
    /// background monitor checks in until Shutdown, Deactivate, Dispose or a failed restart calls
    /// CleanUp. IsStarted means licenceInformation is non-null, and all state changes happen under
    /// LicenceLock.
    /// </summary>
    public class LicenceManager : ILicenceManager, ILicenceActivator, IDisposable
    {
        /// <summary>
        /// Only used to encrypt the password sent to CheckLicences in GetLicences.
        /// </summary>
        private const string grPasswordEncryptionKey = "<password-encryption-key>";

        private readonly ILogger _logger = Log.ForContext<LicenceManager>();

        private readonly string _ProgramName;
        private readonly string _ProgramVersion;

        private readonly ComputerInformation ComputerInformation = new ComputerInformation();

        /// <summary>
        /// C# lock is re-entrant on the same thread. Monitor holds this lock while UpdateSession
        /// and Restart take it again through Shutdown and Startup.
        /// </summary>
        private object LicenceLock = new Object();

        public static string LicenceServiceUrl { get { return Settings.Default.Licence_com_lornelix_www_InstalledSoftwareLicensing_v2; } }

        private bool disposed = false;

        private AutoResetEvent StopMonitorThread = new AutoResetEvent(false);
        private Thread monitorThread;

        /// <summary>
        /// Providers and service may be null here and only fail on first use. The program is logged
        /// before AssertValidProgramInfo, so a null program is logged before the
        /// ArgumentNullException.
        /// </summary>
        internal LicenceManager(ProgramInfo program, IPersistanceProvider persistanceProvider, IInputProvider inputProvider, IInstalledSoftwareLicensingService service)
        {
            string persistanceProviderType = persistanceProvider != null ? persistanceProvider.GetType().Name : "NULL";
            string inputProviderType = inputProvider != null ? inputProvider.GetType().Name : "NULL";
            string serviceType = service != null ? service.GetType().Name : "NULL";

            _logger.Debug("Creating LicenceManager. {Program}, {PersistanceProviderType}, {InputProviderType}, {WebServiceType}", program, persistanceProviderType, inputProviderType, serviceType);

            PersistanceProvider = persistanceProvider;
            InputProvider = inputProvider;
            LicencingService = service;

            AssertValidProgramInfo(program);
            _ProgramName = program.Name;
            _ProgramVersion = program.Version;

            _logger.Debug("Created LicenceManager");
        }

        public LicenceManager(ProgramInfo program, IPersistanceProvider persistanceProvider, IInputProvider inputProvider) : this(program, persistanceProvider, inputProvider, new InstalledSoftwareLicensing_v2_HTTPEngineWrapper())
        {
        }

        public IInstalledSoftwareLicensingService LicencingService { get; protected set; }

        public IPersistanceProvider PersistanceProvider { get; private set; }

        public IInputProvider InputProvider { get; set; }

        /// <summary>
        /// Builds a new instance on every access from the readonly name and version, so callers
        /// cannot alter the stored values.
        /// </summary>
        private ProgramInfo Program => new ProgramInfo { Name = _ProgramName, Version = _ProgramVersion };

        private LicenceInformation licenceInformation { get; set; }

        /// <summary>
        /// LICENCE_SESSION_ID_NOT_SET (0) means no licence session is open; Shutdown then skips
        /// EndSession.
        /// </summary>
        private Int64 licenceSessionId { get; set; }

        /// <summary>
        /// 0 means no web session; AssertValidWebSession fetches one lazily before each service
        /// call.
        /// </summary>
        private Int64 webSessionID { get; set; }

        /// <summary>
        /// Startup the licence. If the user has a licence, this will return true.
        /// Otherwise, if the user wants to select a licence (or trial), this will return true.
        /// If the user cancels the licence startup process, this will return false.
        /// Will also return false if any errors or occur during the startup process.
        /// Refer to \LorneLix Licence\Licence\LicenceException.cs for a mapping of messages to errors.
        /// </summary>
        public bool Startup()
        {
            return Startup(InputProvider);
        }

        private LicenceInformation GetLocalLicence()
        {
            // Load and deserialise failures are logged and rethrown as LicenceException with the
            // original message, so Startup can show that message as the reason for selecting a
            // licence.
            if (PersistanceProvider.HasData)
            {
                try
                {
                    var licenceData = PersistanceProvider.Load();
                    var licence = LicenceInformation.Deserialize(licenceData);
                    return licence;
                }
                catch (Exception ex)
                {
                    _logger.Warning(ex, "Error occured while loading licence from persistence provider {PersistanceProviderType}", PersistanceProvider != null ? PersistanceProvider.GetType().Name : "NULL");
                    throw new LicenceException(ex.Message);
                }
            }
            else
            {
                throw new LicenceException(LicenceException.error_str_NoLicenceFile + Program.Name);
            }
        }// Func GetLocalLicence

        public void AssertHasValidLocalLicence()
        {
            LicenceInformation licenceInfo = GetLocalLicence();
            AssertValidLicence(licenceInfo);
        }

        /// <summary>
        /// Never throws once past AssertNotDisposed: every failure is logged and returns false. A
        /// null inputProvider only fails when a selection is needed, which is also caught and
        /// returns false.
        /// </summary>
        public bool Startup(IInputProvider inputProvider)
        {
            string inputProviderType = inputProvider != null ? inputProvider.GetType().Name : "NULL";

            _logger.Information("Licence Starting. Application is {Program}, using input provider {InputProviderType} for startup.", Program, inputProviderType);

            AssertNotDisposed();

            lock (LicenceLock)
            {
                AssertLicenceNotStarted();
                try
                {
                    string msg = string.Empty;

                    // A bad local licence does not abort startup; its message becomes the reason
                    // handed to SelectLicence.
                    if (PersistanceProvider.HasData)
                    {
                        try
                        {
                            licenceInformation = GetLocalLicence();
                        }
                        catch (Exception ex)
                        {
                            msg = ex.Message;
                        }
                    }
                    else
                    {
                        msg = LicenceException.error_str_NoLicenceFile + Program.Name;
                    }

                    // No licence available, or the licence is invalid
                    // Ask the user to select one
                    if (licenceInformation == null)
                    {
                        _logger.Information("No Licence found. Attempting to select licence from input provider {InputProviderType}", inputProviderType);
                        licenceInformation = inputProvider.SelectLicence(this, msg);
                        // License is null only if user cancels.
                        if (licenceInformation == null)
                        {
                            _logger.Error("Licence Startup Failed. Could not select licence from input provider {InputProviderType}", inputProviderType);
                            return false;
                        }
                    }

                    // CheckLicence may prompt the user again, repeatedly, before returning.
                    if (!CheckLicence(inputProvider))
                    {
                        _logger.Error("Licence Startup Failed. Licence failed check using input provider {InputProviderType}", inputProviderType);
                        return false;
                    }

                    // Runs inside the lock, so the new monitor thread blocks on LicenceLock until
                    // Startup returns.
                    StartMonitor();

                    _logger.Information("Licence Startup Successful");
                    return true;
                }
                catch (Exception excep)
                {
                    _logger.Error(excep, "Licence Startup Failed");
                    return false;
                }
            }
        }// Func Startup

        /// <summary>
        /// EndSession; shutdown the session.  If a session has not been opened previously then nothing will happen.
        /// </summary>
        public void Shutdown()
        {
            _logger.Information("Licence Shutting Down");

            AssertNotDisposed();

            lock (LicenceLock)
            {
                AssertLicenceStarted();

                try
                {
                    // If we never signed a session out there is no point in signing it out now
                    if (licenceSessionId == LICENCE_SESSION_ID_NOT_SET)
                    {
                        return;
                    }

                    // Service errors are logged, not thrown; the manager always ends up not
                    // started.
                    AssertValidWebSession();
                    LicencingService.EndSession(webSessionID, licenceInformation.grID.UserName, licenceSessionId);
                    _logger.Information("Licence Shutdown Successful");
                }
                catch (Exception excep)
                {
                    _logger.Error(excep, "Licence Shutdown Failed");
                }
                finally
                {
                    CleanUp();
                }
            }
        }

        /// <summary>
        /// Deactivate the licence.  That is, remove it from the licence standing data, and remove the local licence file.
        /// </summary>
        public void Deactivate()
        {
            _logger.Information("Licence Deactivating");

            AssertNotDisposed();

            lock (LicenceLock)
            {
                AssertLicenceStarted();
                try
                {
                    AssertValidWebSession();
                    // Local data is deleted only if the service call succeeded; CleanUp runs
                    // either way.
                    LicencingService.DeActivate(webSessionID, licenceInformation.grID.UserName, licenceInformation.Licence.Id);

                    // Remove the licence data
                    PersistanceProvider.Delete();

                    _logger.Information("Licence Deactivation Successful");
                }
                catch (Exception excep)
                {
                    _logger.Error(excep, "Licence Deactivation Failed");
                }
                finally
                {
                    CleanUp();
                }
            }
        }

        public bool IsStarted => licenceInformation != null;

        public string ProgramName => _ProgramName;

        public string ProgramVersion => _ProgramVersion;

        public event EventHandler LicenceFailure;

        public ILicence Licence
        {
            get
            {
                AssertCanAccessLicenceProperties();
                // The wrapper keeps the current LicenceInformation object, so it sees later
                // replacements of its Licence, but not CleanUp clearing this field.
                return new LicenceWrapper(licenceInformation);
            }
        }

        /// <summary>
        /// On LicenceException the licence is discarded and the provider is asked for another,
        /// recursing until a check passes or the provider returns null. Each retry adds a stack
        /// frame.
        /// </summary>
        private bool CheckLicence(IInputProvider inputProvider)
        {
            string inputProviderType = inputProvider != null ? inputProvider.GetType().Name : "NULL";

            _logger.Debug("Checking Licence using input provider {InputProviderType}", inputProviderType);

            try
            {
                if (licenceInformation == null)
                    throw new LicenceException("Licence does not exist");

                AssertValidWebSession();
                var serviceResponse = LicencingService.StartSession(webSessionID, licenceInformation.grID.UserName,
                    Program, licenceInformation.Licence.Id, ComputerInformation.ToString());
                AssertSuccessfulResponseStatus(serviceResponse);

                // The server's licence replaces the local one, and the machine description and
                // program are refreshed before validation, so IsValid judges current server data.
                licenceInformation.Licence = serviceResponse.Licence;
                licenceInformation.Machine.ResetDescription();
                licenceInformation.Machine.Program = Program;

                AssertValidLicence(licenceInformation);

                // The session id is recorded and the licence saved only after validation passes.
                licenceSessionId = serviceResponse.LicenceSessionID;
                PersistanceProvider.Save(LicenceInformation.Serialize(licenceInformation));

                _logger.Debug("Licence Check Successful.");
                return true;
            }
            catch (LicenceException licExcep)
            {
                _logger.Warning(licExcep, "Error occurred while checking licence");
                licenceInformation = null;
                licenceInformation = inputProvider.SelectLicence(this, licExcep.Message);
                if (licenceInformation == null)
                {
                    _logger.Debug("Licence Check Failed. A licence could not be selected from input provider {InputProviderType}", inputProviderType);
                    return false;
                }
                // Rinse and repeat
                return CheckLicence(inputProvider);
            }
            catch (Exception excep)
            {
                // Any other failure, such as the service being unreachable, accepts the held
                // licence without prompting if it still validates locally. Otherwise the
                // LicenceException from AssertValidLicence escapes to Startup. No session id is
                // recorded, so Shutdown skips EndSession.
                _logger.Warning(excep, "Unexpected Exception occurred while checking licence");
                AssertValidLicence(licenceInformation);

                return true;
            }
        }// Func CheckLicence

        private void AssertValidLicence(LicenceInformation licence)
        {
            if (licence == null)
                throw new LicenceException("Licence does not exist");

            var msg = new StringBuilder();
            // IsValid appends every failure reason, so one exception can report several problems.
            if (!licence.IsValid(msg, Program))
            {
                throw new LicenceException(msg.ToString());
            }
        }

        /// <summary>
        /// Activate a licence on the local PC.  The GRID account password is not required, only the username.
        /// </summary>
        /// <param name="userName">The GRID username</param>
        /// <param name="licenceId">the licence ID to activate</param>
        /// <exception cref="LicenceException">If the account details are invalid, or the licence ID is invalid.</exception>
        public LicenceInformation ActivateExistingLicence(string userName, Int64 licenceId)
        {
            AssertNotDisposed();
            AssertLicenceNotStarted();
            AssertValidWebSession();

            // The description sent with the activation request is the key the returned activation
            // code is decrypted with in FromCode.
            var machineInformation = new MachineInfo();
            machineInformation.ResetDescription();
            machineInformation.Program = Program;

            _logger.Information("Activating licenceId: {0} for GRID: {1} on machine: {2}", licenceId, userName, machineInformation.Description);

            var serviceResponse = LicencingService.Activate(webSessionID, userName, licenceId, machineInformation.ToCode());

            AssertSuccessfulResponseStatus(serviceResponse);

            var activation = LicenceActivation.FromCode(serviceResponse.LicenceActivationCode, machineInformation);
            // This local variable shadows the field: the licence is saved, but the manager is not
            // started by this call.
            var licenceInformation = new LicenceInformation
            {
                Licence = activation.Licence,
                Machine = machineInformation,
                grID = new GridInfo { UserName = activation.Username },
                ActivatedOffline = false
            };

            PersistanceProvider.Save(LicenceInformation.Serialize(licenceInformation));
            return licenceInformation;
        }

        /// <summary>
        /// Activate a new licence for the given product
        /// </summary>
        public LicenceInformation ActivateNewLicence(string userName, Int64 productId)
        {
            AssertNotDisposed();
            AssertValidWebSession();

            _logger.Information("Ordering new trial of productOptionId: {0} for GRID: {1}", productId, userName);

            // A failure during the activation below does not undo the order call already made.
            var orderResponse = LicencingService.OrderProductOption(webSessionID, userName, productId);
            AssertSuccessfulResponseStatus(orderResponse);

            var licenceDetail = orderResponse.Licence;
            return this.ActivateExistingLicence(userName, licenceDetail.ID);
        }

        /// <summary>
        /// Get the list of licences for the given GRID account.
        /// Where the user has multiple licences the user must select which one he/she wishes to use.
        /// </summary>
        /// <exception cref="LicenceException">When a service error occurs, or the account details are invalid.</exception>
        public IEnumerable<LicenceInfo> GetLicences(string username, string password)
        {
            AssertNotDisposed();
            AssertValidWebSession();

            _logger.Information("Retrieveing list of licences for {0} for GRID: {1}", Program, username);

            // Only the password is encrypted; the username is sent as given.
            var serviceGRID = new InstalledSoftwareLicensing_v2.GridInfo { Username = username, Password = Encryption.Encrypt(password, grPasswordEncryptionKey) };
            var serviceResponseLicenceInfo = LicencingService.CheckLicences(webSessionID, serviceGRID, Program);

            AssertSuccessfulResponseStatus(serviceResponseLicenceInfo);

            var licences = new List<LicenceInfo>();
            foreach (var licence in serviceResponseLicenceInfo.Licences)
            {
                licences.Add(licence);
            }

            return licences;
        }

        public IEnumerable<ProductOption> GetTrialProductOptions(string username)
        {
            AssertNotDisposed();
            AssertValidWebSession();

            _logger.Information("Retrieveing list of trials available for {0} for GRID: {1}", Program, username);

            var trialProductOptions = LicencingService.GetTrialProductOptions(webSessionID, username, Program);
            AssertSuccessfulResponseStatus(trialProductOptions);

            var result = new List<ProductOption>();
            foreach (var productOption in trialProductOptions.ProductOptions)
            {
                result.Add(productOption);
            }

            return result;
        }

        private void CleanUp()
        {
            // Returns to the not-started state and signals the monitor to stop. Zeroing
            // webSessionID forces a new web session on the next call. Persisted licence data is
            // left in place.
            licenceSessionId = LICENCE_SESSION_ID_NOT_SET;
            webSessionID = 0;
            licenceInformation = null;
            StopMonitorThread.Set();
        }// Func Cleanup

        private const Int64 LICENCE_SESSION_ID_NOT_SET = 0;

        /// <summary>
        /// Make sure we have a valid web session. If not create one and store it for future web service calls.
        /// </summary>
        private void AssertValidWebSession()
        {
            // Do we already have a known session id.
            if (webSessionID == 0)
            {
                // Create a new session
                var serviceResponse = LicencingService.GetNewWebSessionID();
                // Throws LicenceException on a non-success status, leaving webSessionID at 0.
                AssertSuccessfulResponseStatus(serviceResponse);
                webSessionID = serviceResponse.WebSessionID;
            }
        }

        /// <summary>
        /// Check that the licence has been started and is ready to perform validations
        /// </summary>
        /// <exception cref="LicenceException">If the licence hasn't been sucessfully started</exception>
        private void AssertLicenceStarted()
        {
            if (licenceInformation == null)
                throw new LicenceException(LicenceException.error_NotStarted);
        }

        /// <summary>
        /// Check that the licence has not been started
        /// </summary>
        private void AssertLicenceNotStarted()
        {
        }

        /// <summary>
        /// Check for a sucessful response in the given service response
        /// </summary>
        /// <param name="response">The Response to check</param>
        /// <exception cref="LicenceException">If not successful</exception>
        private void AssertSuccessfulResponseStatus(IServiceResponse response)
        {
            if (response.Status != ServiceResponseStatus.Success)
                throw new LicenceException(response);
        }

        /// <summary>
        /// Check the given program info is valid for making web service calls
        /// </summary>
        /// <exception cref="ArgumentNullException">If program info is null</exception>
        /// <exception cref="ArgumentOutOfRangeException">If any of name or version is empty</exception>
        /// <param name="program">The program info to check</param>
        private void AssertValidProgramInfo(ProgramInfo program)
        {
            if (program == null)
            {
                throw new ArgumentNullException(nameof(ProgramInfo));
            }

            if (string.IsNullOrEmpty(program.Name))
            {
                throw new ArgumentOutOfRangeException(nameof(ProgramInfo), "ProgramInfo.Name cannot be Null or Empty");
            }

            if (string.IsNullOrEmpty(program.Version))
            {
                throw new ArgumentOutOfRangeException(nameof(ProgramInfo), "ProgramInfo.Version cannot be Null or Empty");
            }
        }

        /// <summary>
        /// Check that we can check the licence fields - ie the licence has been sucessfully started
        /// </summary>
        /// <exception cref="LicenceException">If the licence hasn't been sccessfully started</exception>
        private void AssertCanAccessLicenceProperties()
        {
            if (licenceInformation == null)
                throw new LicenceException(LicenceException.error_str_PropertyGetFailure);
        }

        protected void AssertNotDisposed()
        {
            if (disposed)
                throw new System.ObjectDisposedException(typeof(LicenceManager).Name);
        }


        /// <summary>
        /// Implement IDisposable
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Free the allocated resources
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeat calls skip the release steps; afterwards AssertNotDisposed makes every public
            // operation throw ObjectDisposedException.
            if (!this.disposed)
            {
                if (disposing)
                {
                    DisposeManagedResources();
                }

                DisposeUnmanagedResources();
            }
            disposed = true;
        }

        /// <summary>
        /// Perform actual disposing of managed resources
        /// </summary>
        protected virtual void DisposeManagedResources()
        {
            CleanUp();
        }

        /// <summary>
        /// Perform actual disposing of unmanaged resources
        /// </summary>
        protected virtual void DisposeUnmanagedResources()
        { }

        private void StartMonitor()
        {
            // Set releases a monitor currently waiting so that it ends. Reset then clears the
            // signal so the new thread's waits last their full period.
            StopMonitorThread.Set();
            monitorThread = new Thread(Monitor);
            monitorThread.IsBackground = true;
            monitorThread.Name = "Licence Monitor";
            StopMonitorThread.Reset();
            monitorThread.Start();
        } //Func StartMonitor

        /// <summary>
        /// Each pass, under the lock: check in, restart if expiry is within 10 hours, then compute
        /// the next wait. The wait runs outside the lock, so Shutdown and other calls can take it.
        /// Exits when not started, when a restart fails, or when the stop event is set.
        /// </summary>
        private void Monitor()
        {
            int sleepMs = 3600000; // 1 hr default but will usually be updated by below logic
            do
            {
                lock (LicenceLock)
                {
                    if (!IsStarted)
                        break;

                    try// if an exception occured inside Lock, "lock" will be released
                    {
                        // UpdateSession may restart or clean up the licence itself, hence the
                        // second IsStarted check.
                        UpdateSession();
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, "Unexpected error");
                    }

                    if (!IsStarted)
                        break;

                    // If the licence hasn't already expired, attempt to restart it 10 hrs before the licence expires
                    // This should purchase a new licence from the server if there are any available.
                    if (licenceInformation.Licence.ExpiryDate <= DateTimeProvider.UtcNow.AddHours(10))
                    {
                        if (!Restart()) //if failure to restart then break to avoid infinite loop
                        {
                            break;
                        }
                    }

                    // update wait period to next checkin just in case it was changed during UpdateSession
                    sleepMs = Convert.ToInt32(GetMonitorSleepPeriod().TotalMilliseconds);
                }
            }
            while (!StopMonitorThread.WaitOne(sleepMs, false)); // returns true if StopMontiorThread.Set called else false after waiting the duration of Timeout (sleepMs)            
        } //Func Monitor

        /// <summary>
        /// Runs on the monitor thread, so Startup may prompt through InputProvider from there. On
        /// failure, subscribers of LicenceFailure are notified.
        /// </summary>
        private bool Restart()
        {
            Shutdown();
            if (!Startup(InputProvider))
            {
                CleanUp();
                OnLicenceFailure();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs while Monitor already holds LicenceLock. Any LicenceException, including a
        /// LicenceSessionLoggedOut on a multi-user licence, triggers a Restart whose result is
        /// ignored. Other exceptions propagate to Monitor, which logs them.
        /// </summary>
        private void UpdateSession()
        {
            AssertNotDisposed();

            lock (LicenceLock)
            {
                AssertLicenceStarted();
                try
                {
                    AssertValidWebSession();

                    _logger.Information("Doing licence checkin");
                    var serviceResponse = LicencingService.UpdateSession(webSessionID, licenceInformation.grID.UserName, licenceSessionId);
                    AssertSuccessfulResponseStatus(serviceResponse);

                    licenceInformation.Licence = serviceResponse.Licence;

                    PersistanceProvider.Save(LicenceInformation.Serialize(licenceInformation));
                }
                catch (LicenceException le)
                {
                    if (licenceInformation.IsMultiUser 
                        && le.ServiceResponseStatus.HasValue
                        && le.ServiceResponseStatus.Value == ServiceResponseStatus.LicenceSessionLoggedOut)
                    {
                        _logger.Information("Server reponded that another user is also using this licence.");
                    }
                    else
                    {
                        _logger.Warning("Failed when doing licence check-in: {0}", le.Message);
                    }

                    Restart();
                }
            }
        }

        /// <summary>
        /// Returns the smaller of CheckinPeriod and the time until 10 hours before expiry, or zero
        /// once inside that window. For example, with a 4 h period, expiry in 30 h gives 4 h, and
        /// expiry in 12 h gives 2 h. Zero makes the monitor loop again immediately.
        /// </summary>
        private TimeSpan GetMonitorSleepPeriod()
        {
            AssertLicenceStarted();

            // How long until the licence expires
            DateTime now = DateTimeProvider.UtcNow.AddHours(10);
            TimeSpan timeTillExpiry = licenceInformation.Licence.ExpiryDate.Subtract(now);

            if (timeTillExpiry.Ticks < 0)
            {
                return new TimeSpan(0);
            }
            else
            {
                TimeSpan checkInPeriod = Settings.Default.CheckinPeriod;
                if (checkInPeriod < timeTillExpiry)
                {
                    return checkInPeriod;
                }
                else
                {
                    return timeTillExpiry;
                }
            }
        }

        protected void OnLicenceFailure()
        {
            // Copying to a local first keeps an unsubscription between the null check and the call
            // from causing a NullReferenceException. The event is raised on the monitor thread.
            var del = LicenceFailure;
            if (del != null)
                del(this, new EventArgs());
        }

    } // Class LicenceManager

    /// <summary>
    /// Wrapper class that provides uniform access to the UTC time, that can be under test control
    /// </summary>
    public static class DateTimeProvider
    {
        internal delegate DateTime GetUtcDateTimeDelegate();

        static DateTimeProvider()
        {
            // Tests can replace GetUtcDateTimeMethod through its internal setter. All expiry
            // calculations in LicenceManager read the time through UtcNow.
            GetUtcDateTimeMethod = () => DateTime.UtcNow;
        }

        /// <summary>
        /// Gets the current utc date and time.
        /// </summary>
        public static DateTime UtcNow => GetUtcDateTimeMethod();

        internal static GetUtcDateTimeDelegate GetUtcDateTimeMethod { get; set; }

    }
} // Namespace LorneLix.Licence
