#define CODE_ANALYSIS

using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Threading;
using lornelix.Diagnostics;

namespace lornelix.Settings
{
    /// <summary>
    /// A token that lifetime-mananges a lock on a specific setting within a transaction on a settings source.
    /// </summary>
    public sealed class SettingLockToken<T>
        : ISettingLockToken<T>
    {
        /// <summary>
        /// The secured setting.
        /// </summary>
        private readonly ISettingKey<T> _key;

        /// <summary>
        /// A value indicating whether or not this instance has been disposed.
        /// </summary>
        private volatile bool _isDisposed;

        /// <summary>
        /// The action that must be invoked when this lock token instance is being disposed.
        /// </summary>
        private volatile Action _disposeAction;

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingLockToken{T}"/> class.
        /// </summary>
        /// <param name="key">A specific configuration setting.</param>
        /// <param name="settingLockInfo">A structure holding lock information about the secured setting.</param>
        /// <param name="dispose">An <see cref="Action"/> delegate for actual disposal behavior.</param>
        public SettingLockToken(ISettingKey<T> key, SettingLockInfo settingLockInfo, Action dispose)
        {
            // No argument is checked; a null dispose delegate means no release ever happens.
            SettingLockInfo = settingLockInfo;
            _key = key;
            _disposeAction = dispose;
        }

        /// <summary>
        /// Gets the specific configuration setting that is locked.
        /// </summary>
        public ISettingKey<T> Key
        {
            get
            {
                AssertNotDisposed();
                return _key;
            }
        }

        /// <summary>
        /// Gets the structure containing information about the locked setting.
        /// </summary>
        public SettingLockInfo SettingLockInfo { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this token has been disposed.
        /// </summary>
        public bool IsDisposed
        {
            get
            {
                 return _isDisposed;
            }
        }

        private void AssertNotDisposed()
        {
            // Key is guarded, but SettingLockInfo stays readable after disposal.
            if (IsDisposed)
            {
                throw new ObjectDisposedException(string.Format(CultureInfo.InvariantCulture, "Cannot access {0} after it has been disposed.", this.GetType().Name));
            }
        }

        /// <summary>
        /// Releases the managed lock held by this object.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            // Interlocked.Exchange lets only one caller take the delegate, so the lock is released
            // at most once even when Dispose races between threads or runs again from the
            // finalizer.
            var dispose = Interlocked.Exchange(ref  _disposeAction, null);
            if (dispose != null)
            {
                try
                {
                    dispose();
                }
                catch (Exception ex)
                {
                    // A failing release is logged and swallowed, so Dispose never throws and the
                    // token still ends up marked disposed.
                    GLog.Error(ex, "Exception while releaseing lock token");
                }
            }

            // The flag is set only after the release attempt, so a concurrent caller can pass the
            // early check and reach the exchange; it then finds null and skips the release.
            _isDisposed = true;
            // The lock has been handled, so the finalizer no longer needs to run.
            GC.SuppressFinalize(this);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        ~SettingLockToken()
        {
            try
            {
                // When reached from the finalizer, the release runs on the finalizer thread, and
                // the delegate may touch objects that have already been finalized.
                Dispose();
            }
            catch (Exception)
            {
                // last-ditch effort
            }
        }
    }
}
