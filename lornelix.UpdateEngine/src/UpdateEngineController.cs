/*
 * Hosts the single updater plugin and controls its lifetime. Start claims a machine-wide named
 * mutex, subscribes to the plugin's error event and calls AcquireConfiguration, LoadSettings and
 * Start on it, then raises UpdateEngineControllerStarted. Stop reverses this: it stops and
 * disposes every plugin in the list, drops the list, raises UpdateEngineControllerStopped and
 * disposes the mutex. Start and Stop both lock on the instance and share the _Started flag, so
 * repeated calls do nothing. Subscribers are invoked one by one, and any that throws is removed
 * from its event.
 */
using System;
using System.Collections;
using System.Threading;
using System.Windows.Forms;
using Serilog;

namespace lornelix.UpdateEngine {
    /// <summary>
    /// Deriving from MarshalByRefObject lets callers in another application domain use this object
    /// through a proxy instead of a copy.
    /// </summary>
    public class UpdateEngineController : MarshalByRefObject,
        IDisposable {
        private readonly ILogger _logger = Log.ForContext<UpdateEngineController>();
        /// <summary>
        /// Set only while the controller is started; its existence is what keeps a second Start for
        /// the same application name from succeeding.
        /// </summary>
        private Mutex _singleInstanceMutex;
        private bool _IsDisposed = false;

        public UpdateEngineController() {
            _logger.Verbose("An instance of the UpdateEngineController is being created");
        }

        /// <summary>
        /// Null before Start and after Stop; while started it holds exactly the one plugin passed
        /// to Start.
        /// </summary>
        public ArrayList updaterPlugins;


        /// <summary>
        /// Returning null gives the remoting proxy an infinite lease, so the object is not
        /// collected while remote callers still hold it.
        /// </summary>
        public override object InitializeLifetimeService() {
            return null;
        }

        public void Start(IUpdater theOnlyPlugin, string applicationName, IWin32Window parent) {
            // Locking on the instance serialises Start and Stop, so the _Started check and the
            // state changes after it cannot interleave.
            lock (this) {
                _logger.Information("UpdateEngineController.Start called. Checking to see if already started.");
                if (_Started) {
                    _logger.Verbose("Already started, no action.");
                    return;
                }
                _logger.Information("Checking for Mutex '{ApplicationName}'", applicationName);
                // The Global\ prefix makes the mutex visible across all sessions on the machine,
                // so only one process per applicationName can get createdNew as true.
                _singleInstanceMutex = new Mutex(true, @"Global\" + applicationName, out var createdNew);
                // When another holder already owns the name, the handle just opened is released
                // and an exception is thrown, so no plugin work is done.
                if (!createdNew) {
                    _singleInstanceMutex.Dispose();
                    _singleInstanceMutex = null;
                    throw new Exception(@"There is already an instance of " +
                                        applicationName +
                                        " running.  Only one instnace can run at a time.");
                }

                if (!_Started) {
                    _logger.Verbose("Not started, starting.");
                    _logger.Information("Starting UpdateEngineController");
                    // The order matters: the error handler is attached before the plugin is
                    // configured and started, so errors raised during those calls already reach
                    // the controller.
                    updaterPlugins = new ArrayList();
                    updaterPlugins.Add(theOnlyPlugin);
                    theOnlyPlugin.UpdaterError += plugin_UpdaterError;
                    theOnlyPlugin.AcquireConfiguration(parent);
                    theOnlyPlugin.LoadSettings();
                    _logger.Information("Starting Plugin");
                    theOnlyPlugin.Start();

                    // The flag is set only after the plugin's Start returns; if any plugin call
                    // throws, the controller stays not started and no Started event is raised.
                    _Started = true;

                    OnUpdateEngineControllerStarted(new EventArgs());

                    _logger.Information("UpdateEngineController Started");
                }
                else {
                    _logger.Verbose("Already started, no action.");
                }
            }
        }

        /// <summary>
        /// Does nothing when not started, so calling it twice, or calling it from Dispose after an
        /// explicit Stop, is harmless.
        /// </summary>
        public void Stop() {
            lock (this) {
                _logger.Verbose("UpdateEngineController.Stop called. Checking to see if started.");
                if (_Started) {
                    _logger.Verbose("Started, stopping.");
                    _logger.Information("Stopping UpdateEngineController");
                    // Every plugin is stopped before any is disposed, and both loops log and
                    // swallow per-plugin exceptions so that one failure does not stop the rest.
                    stopPlugins();
                    _logger.Verbose("Disposing Plugins");
                    disposePlugins();
                    updaterPlugins.Clear();
                    updaterPlugins = null;
                    _Started = false;
                    OnUpdateEngineControllerStopped(new EventArgs());

                    // The mutex is given up last, after the Stopped event, so another instance
                    // cannot claim the name until shutdown has finished.
                    _singleInstanceMutex.Dispose();
                    _singleInstanceMutex = null;

                    _logger.Information("UpdateEngineController Stopped");
                }
                else {
                    _logger.Verbose("Not started, no action.");
                }
            }
        }

        private bool _Started;

        /// <summary>
        /// Reads the flag without taking the lock, so the value may change right after it is
        /// returned.
        /// </summary>
        public bool Started {
            get { return _Started; }
        }

        /// <summary>
        /// Raise the StartedEvent event.  Invokes all subscribers one at a time.
        /// If an exception occurs during invociation, the exception is logged and then
        /// ignored.
        /// </summary>
        /// <param name="e"></param>
        protected void OnUpdateEngineControllerStarted(EventArgs e) {
            var evtName = "UpdateEngineControllerStarted";
            _logger.Verbose("Raising {0} Event.", evtName);
            // The invocation list is a snapshot, so removing a failed subscriber inside the loop
            // does not change which handlers this call visits.
            if (UpdateEngineControllerStarted != null) {
                try {
                    _logger.Verbose("Getting list of methods hooked up to the {0} Event.", evtName);
                    var invocationArray = UpdateEngineControllerStarted.GetInvocationList();

                    var args = new object[2];
                    args[0] = this;
                    args[1] = e;

                    foreach (var eventMethod in invocationArray) {
                        try {
                            // Each handler is called through reflection with (this, e); an
                            // exception from a handler comes back wrapped in
                            // TargetInvocationException and is caught per handler.
                            eventMethod.Method.Invoke(eventMethod.Target, args);
                        }
                        catch (Exception ex) {
                            _logger.Warning(ex,
                                "Error occurred while attempting to invoke method attached to {0} Event. Failed method name: [{1}].",
                                evtName, eventMethod.Method.Name);
                            // A handler that throws is unsubscribed permanently, so it will not be
                            // called on later Started events.
                            UpdateEngineControllerStarted =
                                (UpdateEngineControllerStartedEventHandler)Delegate.Remove(
                                    UpdateEngineControllerStarted,
                                    eventMethod);
                            _logger.Information("Failed method [{0}] was removed from the {1} Event",
                                eventMethod.Method.Name, evtName);
                        }
                    }
                }
                catch (Exception ex) {
                    _logger.Warning(ex, "Error occurred while attempting to get an invocation list of methods on the {0} Event",
                        evtName);
                }
            }
            else {
                _logger.Verbose("No methods hooked up to {0} Event.", evtName);
            }
        }

        /// <summary>
        /// Raise the StoppedEvent event.  Invokes all subscribers one at a time.
        /// If an exception occurs during invociation, the exception is logged and then
        /// ignored.
        /// </summary>
        /// <param name="e"></param>
        protected void OnUpdateEngineControllerStopped(EventArgs e) {
            // Same scheme as the Started raiser: snapshot the handlers, call each one, and
            // unsubscribe any that throws.
            var evtName = "UpdateEngineControllerStopped";
            _logger.Verbose("Raising {0} Event.", evtName);
            if (UpdateEngineControllerStopped != null) {
                try {
                    var invocationArray = UpdateEngineControllerStopped.GetInvocationList();

                    var args = new object[2];
                    args[0] = this;
                    args[1] = e;

                    foreach (var eventMethod in invocationArray) {
                        try {
                            eventMethod.Method.Invoke(eventMethod.Target, args);
                        }
                        catch (Exception ex) {
                            _logger.Warning(ex,
                                "Error occurred while attempting to invoke method attached to {0} Event. Failed method name: [{1}].",
                                evtName, eventMethod.Method.Name);
                            UpdateEngineControllerStopped =
                                (UpdateEngineControllerStoppedEventHandler)Delegate.Remove(
                                    UpdateEngineControllerStopped,
                                    eventMethod);
                            _logger.Information("Failed method [{0}] was removed from the {1} Event",
                                eventMethod.Method.Name, evtName);
                        }
                    }
                }
                catch (Exception ex) {
                    _logger.Warning(ex, "Error occurred while attempting to get an invocation list of methods on the {0} Event",
                        evtName);
                }
            }
            else {
                _logger.Verbose("No methods hooked up to {0} Event.", evtName);
            }
        }

        public delegate void UpdateEngineControllerStartedEventHandler(object sender, EventArgs e);

        public delegate void UpdateEngineControllerStoppedEventHandler(object sender, EventArgs e);

        public event UpdateEngineControllerStartedEventHandler UpdateEngineControllerStarted;
        public event UpdateEngineControllerStoppedEventHandler UpdateEngineControllerStopped;

        /// <summary>
        /// Hooks both controller events to the handler's methods; RemoveSubscribtion below unhooks
        /// the same pair, so calls should be balanced to avoid duplicate deliveries.
        /// </summary>
        public void AddSubscribtion(IUpdateEngineControllerHandler iUpdater) {
            UpdateEngineControllerStarted +=
                iUpdater.updateEngine_UpdateEngineControllerStarted;
            UpdateEngineControllerStopped +=
                iUpdater.updateEngine_UpdateEngineControllerStopped;
        }
        public void RemoveSubscribtion(IUpdateEngineControllerHandler iUpdater) {
            UpdateEngineControllerStarted -=
                iUpdater.updateEngine_UpdateEngineControllerStarted;
            UpdateEngineControllerStopped -=
                iUpdater.updateEngine_UpdateEngineControllerStopped;
        }

        /// <summary>
        /// Expects updaterPlugins to be non-null, which Stop guarantees by calling this only while
        /// started.
        /// </summary>
        private void stopPlugins() {
            _logger.Information("Stopping all plugins. {Count} to be stopped.", updaterPlugins.Count);
            foreach (IUpdater updater in updaterPlugins) {
                try {
                    _logger.Information("Stopping Plugin [{0}]", updater.Name);
                    updater.Stop();
                }
                catch (Exception ex) {
                    _logger.Warning(ex, "Error while stopping plugin [{0}]", updater.Name);
                }
            }
        }

        private void disposePlugins() {
            _logger.Information("Disposing all plugins. {Count} to be disposed.", updaterPlugins.Count);
            foreach (IUpdater updater in updaterPlugins) {
                try {
                    _logger.Information("Disposing Plugin [{0}]", updater.Name);
                    updater.Dispose();
                }
                catch (Exception ex) {
                    _logger.Warning(ex, "Error while disposing plugin [{0}]", updater.Name);
                }
            }
        }

        private void plugin_UpdaterError(object sender, UpdaterErrorEventArgs e) {
        }

        #region Disposable Pattern

        /// <summary>
        /// The finalizer passes false, so the Stop in DisposeManagedResources does not run during
        /// garbage collection.
        /// </summary>
        ~UpdateEngineController() {
            Dispose(false);
        }

        public bool IsDisposed {
            get { return _IsDisposed; }
        }

        /// <summary>
        /// Actually do the Dispose without triggering garbage collection.
        /// </summary>
        public void Dispose() {
            Dispose(true);

            //Turn off the Finalizer for Garbage Collection.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// This should be the only Dispose method that actually disposes of resources.
        /// </summary>
        /// <param name="disposeManagedResources"></param>
        protected void Dispose(bool disposeManagedResources) {
            // Process only if mananged and unmanaged resources have 
            // not been disposed of.
            if (!_IsDisposed) {
                // Managed cleanup runs only on the explicit Dispose path; the _IsDisposed guard
                // makes any second Dispose a no-op.
                if (disposeManagedResources) {
                    // dispose of any disposable resources you created.
                    DisposeManagedResources();
                }

                DisposeUnmanagedResources();
                _IsDisposed = true;
            }
        }

        protected void CheckDisposed() {
            if (_IsDisposed) {
                // ToString supplies the object name in the exception; unless it is overridden,
                // that is the type name.
                throw new ObjectDisposedException(ToString());
            }
        }

        /// <summary>
        /// Dispose of all managed resources here.
        /// 
        ///	For Each disposable object created and contained in this instance:
        ///		x.dispose();
        /// </summary>
        protected virtual void DisposeManagedResources() {
            // Stop already clears the plugin list and the mutex when started; the checks below
            // cover a controller that was never started.
            Stop();

            if (updaterPlugins != null) {
                updaterPlugins.Clear();
                updaterPlugins = null;
            }

            if (_singleInstanceMutex != null) {
                _singleInstanceMutex.Dispose();
            }
        }

        /// <summary>
        /// Dispose of all unmanaged resources here.
        /// </summary>
        protected virtual void DisposeUnmanagedResources() {
            //No unmanaged resources to dispose of.
        }

        #endregion
    }
}
