/*
 * Connects a LicenceManager to WinForms. It builds program information from the assembly when none
 * is given, stores licence data in files under the common application data directory, and uses a
 * LicenceUI to show dialogs. Startup runs immediately unless delayed. The manager and the Running
 * flag are static, so they are shared by all instances and by Deactivate. A failed startup, a
 * deactivation or an unhandled licence failure ends the application through Close. Dispose shuts
 * down a started manager and clears the shared field.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Serilog;

using LorneLix.Licence.Persistance;


namespace LorneLix.Licence.WinForms
{
    public class LicenceRunner : IDisposable
    {
        private readonly ProgramInfo ProgramInfo;

        private LicenceUI LicenceUI;
        /// <summary>
        /// Static: constructing another runner replaces the manager for every instance, and
        /// disposing any instance clears it.
        /// </summary>
        private static LicenceManager _LicenceManager = null;
        private bool disposed = false;

        public LicenceRunner(IWin32Window owner)
            : this(owner, false, null)
        {
            // Nothing
        }

        public LicenceRunner(IWin32Window owner, ProgramInfo programInfo)
            : this(owner, false, programInfo)
        {
            // Nothing
        }

        public LicenceRunner(IWin32Window owner, bool delayStart)
            : this(owner, delayStart, null)
        {
            // Nothing
        }

        public LicenceRunner(IWin32Window owner, bool delayStart, ProgramInfo programInfo)
        {
            this.ProgramInfo = programInfo;
            // Must come before StartLicence, which uses _LicenceManager directly.
            this.InitialiseLicenceManager(owner);

            // Stat the licence process
            if (!delayStart)
            {
                this.StartLicence();
            }
        }

        public LicenceManager LicenceManager
        {
            get
            {
                return _LicenceManager;
            }
        }

        void InitialiseLicenceManager(IWin32Window parentWindow)
        {
            ProgramInfo programInfo = this.ProgramInfo ?? new ProgramInfo()
            {
                Name = AssemblyHelpers.GetProduct(),
                Version = AssemblyHelpers.GetVersion()
            };

            // Create the licence Manager
            string persistDirectory = AssemblyHelpers.GetCommonApplicationDataDirectory();
            // Stored data is kept apart per program name inside the shared directory.
            IPersistanceProvider storageProvider = new FilePersistanceProvider(persistDirectory, programInfo.Name);

            this.LicenceUI = new LicenceUI(parentWindow);
            _LicenceManager = new LicenceManager(programInfo, storageProvider, this.LicenceUI);
            _LicenceManager.LicenceFailure += LicenceManager_LicenceFailure;
        }

        /// <summary>
        /// Forwards to LicenceUI, so dialogs can be parented to a window that is chosen after
        /// construction.
        /// </summary>
        public IWin32Window Owner
        {
            get
            {
                return this.LicenceUI.Owner;
            }
            set
            {
                this.LicenceUI.Owner = value;
            }
        }

        public static bool Running
        {
            get;
            private set;
        }

        public void StartLicence()
        {
            // If Startup returns false the application is shut down and Running stays false.
            if (!_LicenceManager.Startup())
            {
                Close();
                return;
            }

            LicenceRunner.Running = true;
        }

        public event EventHandler LicenceFailure;

        void LicenceManager_LicenceFailure(object sender, EventArgs e)
        {
            // The delegate is copied to a local so the null check and the call see the same
            // subscribers. With subscribers, the choice is left to them and Running is cleared
            // first. With none, the application closes.
            EventHandler licenceFailure = this.LicenceFailure;
            if (licenceFailure != null)
            {
                Running = false;
                licenceFailure(this, e);
            }
            else
            {
                Close();
            }
        }

        #region IDisposable Members

        protected void AssertNotDisposed()
        {
            if (this.disposed) throw new ObjectDisposedException(typeof(LicenceManager).Name);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                // If disposing equals true, dispose all managed 
                // and unmanaged resources. 
                if (disposing)
                {
                    // Dispose managed resources.
                    this.DisposeManagedResources();
                }

                // Call the appropriate methods to clean up 
                // unmanaged resources here.
                // If disposing is false, 
                // only the following code is executed.
                this.DisposeUnmanagedResources();
            }
            // Set outside the check, so any later Dispose call does nothing.
            this.disposed = true;
        }

        protected virtual void DisposeManagedResources()
        {
            try
            {
                var mgr = LicenceRunner._LicenceManager;
                // Shutdown runs only on a started manager. The empty catch keeps Dispose from
                // throwing.
                if (mgr != null && mgr.IsStarted)
                {
                    mgr.Shutdown();
                    Running = false;
                }
                LicenceRunner._LicenceManager = null;
            }
            catch { }
        }

        protected virtual void DisposeUnmanagedResources()
        {
            // Do nothing...
        }

        #endregion

        /// <summary>
        /// Static and a no-op when no manager exists. After a deactivation the application is
        /// always closed.
        /// </summary>
        public static void Deactivate()
        {
            if (_LicenceManager != null)
            {
                _LicenceManager.Deactivate();
                LicenceRunner.Close();
            }
        }

        private static void Close()
        {
            var logger = Log.ForContext<LicenceRunner>();
            logger.Information("LicenceRunner is closing");

            LicenceRunner.Running = false;

            var cancelArgs = new CancelEventArgs();
            // The CancelEventArgs overload lets open forms veto the exit. If any of them does,
            // Environment.Exit(1) ends the process anyway with exit code 1.
            Application.Exit(cancelArgs);

            if (cancelArgs.Cancel)
            {
                Environment.Exit(1);
            }
        }
    }
}
