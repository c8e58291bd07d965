/*
 * Base for updater plugins. It supplies dispose handling, raisers for the UpdaterError and
 * UpdaterMessage events, and ordering and equality rules, while subclasses provide the name, the
 * lifecycle calls and the user interface. Each raise calls the current subscribers one at a time
 * and unsubscribes any that throws. It then records the arguments in a time-keyed sorted history
 * under a lock and trims entries past their age limit. The Errors and Messages properties flatten
 * those histories in time order, so a late subscriber can replay what was raised before it joined.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Serilog;

namespace lornelix.UpdateEngine {
    /// <summary>
    /// A Base implementation meeting most of the plumbing requirements for implementing the IUpdater interface.
    /// </summary>
    public abstract class UpdaterBase : MarshalByRefObject, IUpdater {
        /// <summary>
        /// Messages older than 30 minutes are trimmed; errors use a separate three-hour limit set
        /// inside RaiseUpdaterError.
        /// </summary>
        private const int MAX_MESSAGE_AGE_MINUTES = 30;

        private readonly ILogger _logger = Log.ForContext<UpdaterBase>();
        /// <summary>
        /// The keys are the DateTime.Now of each raise, kept in ascending order, and each list
        /// holds every argument recorded at the same timestamp.
        /// </summary>
        private readonly SortedDictionary<DateTime, List<UpdaterErrorEventArgs>> _Errors = new SortedDictionary<DateTime, List<UpdaterErrorEventArgs>>();
        private readonly SortedDictionary<DateTime, List<UpdaterMessageEventArgs>> _Messages = new SortedDictionary<DateTime, List<UpdaterMessageEventArgs>>();

        private bool _IsDisposed = false;

        #region Constructors and Destructors

        protected UpdaterBase() {
        }


        public override object InitializeLifetimeService() {
            return null;
        }

        ~UpdaterBase() {
            Dispose(false);
        }

        #endregion

        #region Required Implementations

        public abstract string Name { get; }

        public abstract void AcquireConfiguration(IWin32Window win32Window);
        public abstract void LoadSettings();
        public abstract void Start();
        public abstract void Stop();

        public abstract UpdaterInterface Interface { get; }

        public abstract Type InterfaceType { get; }

        public abstract string SortKey { get; }


        #endregion

        #region IDisposable

        /// <summary>
        /// Dispose of all managed resources here.
        /// 
        ///	For Each disposable object created and contained in this instance:
        ///		x.dispose();
        /// </summary>
        protected virtual void DisposeManagedResources() {
            // Setting both events to null drops every subscriber, so anything raised after
            // disposal reaches no one; the raisers already return early once disposed.
            UpdaterMessage = null;
            UpdaterError = null;
        }

        /// <summary>
        /// Dispose of all unmanaged resources here.
        /// </summary>
        protected virtual void DisposeUnmanagedResources() {
            //No unmananged resources to dispose of.
        }

        /// <summary>
        /// Indicates if this instance has allready been disposed of.
        /// </summary>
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
                // Name is abstract, so this log line depends on the subclass being able to return
                // its name while being disposed.
                _logger.Verbose("UpdaterBase.Dispose {0}", Name);
                if (disposeManagedResources) {
                    // dispose of any disposable resources you created.
                    DisposeManagedResources();
                }

                DisposeUnmanagedResources();
                _IsDisposed = true;
            }
        }

        /// <summary>
        /// Check if the object is not disposed, and if it is, raise an ObjectDisposedException.
        /// </summary>
        protected void CheckDisposed() {
            if (_IsDisposed) {
                throw new ObjectDisposedException(ToString());
            }
        }

        [Conditional("DEBUG")]
        protected void DebugCheckDisposed() {
        }

        #endregion


        public event UpdaterErrorEventHandler UpdaterError;

        /// <summary>
        /// Has no effect after disposal; otherwise it notifies subscribers first and then adds the
        /// error to the history.
        /// </summary>
        protected void RaiseUpdaterError(UpdaterErrorEventArgs e) {
            if (IsDisposed) {
                return;
            }

            _logger.Verbose("Updater [{0}]. UpdaterError Event. Error was [{1}].", Name, e.Error.GetType().Name);
            // Copying the event into a local means subscribers added or removed during the loop do
            // not change this call's list.
            var evt = UpdaterError;
            if (evt != null) {
                try {
                    var invocationArray = evt.GetInvocationList();

                    var args = new object[2];
                    args[0] = this;
                    args[1] = e;

                    foreach (UpdaterErrorEventHandler eventMethod in invocationArray) {
                        try {
                            // Invoked through reflection, so an exception from a subscriber
                            // arrives wrapped in TargetInvocationException and is handled for that
                            // subscriber alone.
                            eventMethod.Method.Invoke(eventMethod.Target, args);
                        }
                        catch (Exception ex) {
                            // Subscribers that fail are removed from the event.
                            UpdaterError = (UpdaterErrorEventHandler)Delegate.Remove(UpdaterError, eventMethod);
                            _logger.Warning(ex, "Updater [{0}]. [{1}] while attempting to invoke [{2}]", Name, ex.GetType().Name, eventMethod.Method.Name);
                        }
                    }
                }
                catch (Exception ex) {
                    _logger.Warning(ex, "Updater [{0}]. Event invocation exception catch-all. [{1}] caught, logged and otherwise ignored.", Name, ex.GetType().Name);
                }
            }

            _logger.Verbose("Updater [{0}]. Cleaning error list.", Name);
            lock (_Errors) {
                var now = DateTime.Now;
                // Errors are kept for three hours, as opposed to 30 minutes for messages.
                var errLife = new TimeSpan(3, 0, 0);
                // Two raises at the same DateTime.Now tick share one key, so the list is created
                // only on the first of them.
                if (!_Errors.ContainsKey(now)) {
                    _Errors.Add(now, new List<UpdaterErrorEventArgs>());
                }

                _Errors[now].Add(e);

                // Because the keys are sorted oldest first, TakeWhile stops at the first key still
                // in range. For example, at 12:00 the keys 08:30, 09:10 and 11:00 give 08:30+3h =
                // 11:30 < 12:00 (removed) and 09:10+3h = 12:10 (stop), so only 08:30 goes.
                var removeKeys = _Errors.Keys.TakeWhile(date => date.Add(errLife) < now).ToList();
                for (var i = 0; i < removeKeys.Count; i++) {
                    _Errors.Remove(removeKeys[i]);
                }
            }
        }

        /// <summary>
        /// Errors that have been raised recently.
        /// </summary>
        public UpdaterErrorEventArgs[] Errors {
            get {
                lock (_Errors) {
                    // Returns a new array in raise order under the same lock, so callers never
                    // iterate the live dictionary.
                    return _Errors.Values.SelectMany(v => v).ToArray();
                }
            }
        }

        public event UpdaterMessageEventHandler UpdaterMessage;

        /// <summary>
        /// Raise an Updater Message Event to start UpdateEngine processing to
        /// appropriately route this message.
        /// </summary>
        /// <param name="e">
        /// This represents any message to be sent synchronously to the UpdateEngine.
        /// </param>
        protected void RaiseUpdaterMessage(UpdaterMessageEventArgs e) {
            // Mirrors RaiseUpdaterError; UpdaterInterface.AddSubscribtion replays the recorded
            // Messages to a new subscriber, so the history must be written on every raise.
            if (IsDisposed) {
                return;
            }

            _logger.Verbose("Updater [{0}]. UpdaterMessage Event. Message was [{1}].", Name, e.Message);
            var evt = UpdaterMessage;
            if (evt != null) {
                try {
                    var invocationArray = evt.GetInvocationList();

                    var args = new object[2];
                    args[0] = this;
                    args[1] = e;

                    foreach (UpdaterMessageEventHandler eventMethod in invocationArray) {
                        try {
                            eventMethod.Method.Invoke(eventMethod.Target, args);
                        }
                        catch (Exception ex) {
                            // Subscribers that fail are removed from the event.
                            UpdaterMessage = (UpdaterMessageEventHandler)Delegate.Remove(UpdaterMessage, eventMethod);
                            _logger.Warning(ex, "Updater [{0}]. [{1}] while attempting to invoke [{2}]", Name, ex.GetType().Name, eventMethod.Method.Name);
                        }
                    }
                }
                catch (Exception ex) {
                    _logger.Warning(ex, "Updater [{0}]. Event invocation exception catch-all. [{1}] caught, logged and otherwise ignored.", Name, ex.GetType().Name);
                }
            }

            _logger.Verbose("Updater [{0}]. Cleaning message list.", Name);
            lock (_Messages) {
                var now = DateTime.Now;
                if (!_Messages.ContainsKey(now)) {
                    _Messages.Add(now, new List<UpdaterMessageEventArgs>());
                }

                _Messages[now].Add(e);

                // Same trimming as for errors, but a message older than 30 minutes is dropped on
                // the next raise; for example, one raised at 11:20 is removed by a raise at 11:51.
                var msgLife = TimeSpan.FromMinutes(MAX_MESSAGE_AGE_MINUTES);
                var removeKeys = _Messages.Keys.TakeWhile(date => date.Add(msgLife) < now).ToList();
                for (var i = 0; i < removeKeys.Count; i++) {
                    _Messages.Remove(removeKeys[i]);
                }
            }
        }

        public UpdaterMessageEventArgs[] Messages {
            get {
                lock (_Messages) {
                    return _Messages.Values.SelectMany(v => v).ToArray();
                }
            }
        }

        /// <summary>
        /// Orders by SortKey, then Name, then runtime type full name. A null obj throws
        /// NullReferenceException at GetType, and an object with no interface named IUpdater throws
        /// ArgumentException.
        /// </summary>
        public int CompareTo(object obj) {
            if (obj.GetType().GetInterface(typeof(IUpdater).Name) == null) {
                throw new ArgumentException("Incorrect type", "obj");
            }

            var that = (IUpdater)obj;
            if (SortKey != that.SortKey) {
                return SortKey.CompareTo(that.SortKey);
            }

            if (Name != that.Name) {
                return Name.CompareTo(that.Name);
            }

            // The type name is the last tie-breaker, so two different classes that share both
            // SortKey and Name still compare as unequal.
            return GetType().FullName.CompareTo(that.GetType().FullName);
        }

        /// <summary>
        /// Equality needs the same runtime type and a CompareTo result of zero, which makes it
        /// depend on SortKey and Name rather than on reference identity.
        /// </summary>
        public override bool Equals(object obj) {
            // Two different types are NOT equal.
            if (obj == null || obj.GetType() != GetType()) {
                return false;
            }

            return CompareTo(obj) == 0;
        }

        public override int GetHashCode() {
            // Combines the same three values that CompareTo uses, so objects that are equal under
            // Equals also produce equal hash codes.
            return Name.GetHashCode() * SortKey.GetHashCode() * GetType().FullName.GetHashCode();
        }

        public static bool operator ==(UpdaterBase updaterBase1, UpdaterBase updaterBase2) {
            // A null left operand is equal only to another null; otherwise the comparison goes to
            // Equals, which returns false for a null right operand.
            return ReferenceEquals(updaterBase1, null) ? ReferenceEquals(updaterBase2, null) : updaterBase1.Equals(updaterBase2);
        }

        public static bool operator !=(UpdaterBase updaterBase1, UpdaterBase updaterBase2) {
            return !(updaterBase1 == updaterBase2);
        }

        public static bool operator <(UpdaterBase updaterBase1, UpdaterBase updaterBase2) {
            // Unlike ==, there is no null check here, so a null left operand throws
            // NullReferenceException and a null right one fails inside CompareTo.
            return updaterBase1.CompareTo(updaterBase2) < 0;
        }

        public static bool operator >(UpdaterBase updaterBase1, UpdaterBase updaterBase2) {
            return updaterBase1.CompareTo(updaterBase2) > 0;
        }
    }
}
