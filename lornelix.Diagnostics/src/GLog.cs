/*
 * Sends formatted log messages at each severity through one shared TraceSource to the listeners
 * registered here. A copy of those listeners is kept, so SetTraceSourceName can build a new source
 * and reattach them. Every level method goes through SafeTrace, which folds an exception into the
 * message, swallows failures from tracing unless RethrowTracingExceptions is set, and flushes
 * after Error and Critical. Notify adds a caller-supplied action to a log entry. Session info is a
 * locked key/value map that logs a value only when it is new or has changed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Globalization;

namespace lornelix.Diagnostics {
    public static class GLog {
        internal const int DefaultMessageID = 0;
        private const TraceEventType DebugFailLevel = TraceEventType.Error;

        /// <summary>
        /// Mirrors every listener added through AddTraceListener, so it survives SetTraceSourceName
        /// replacing the source.
        /// </summary>
        private static readonly List<TraceListener> _listeners = new List<TraceListener>();

        /// <summary>
        /// Passes all levels; SetTraceSourceName replaces this field.
        /// </summary>
        private static TraceSource _ApplicationSource = new TraceSource("Application", SourceLevels.All);

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
        public static void SetTraceSourceName(string name) {
            // The new source takes nothing from the old one, so each remembered listener is added
            // to it again.
            _ApplicationSource = new TraceSource(name, SourceLevels.All);
            foreach (var l in _listeners)
                _ApplicationSource.Listeners.Add(l);
        }

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
        public static void AddTraceListener(TraceListener listener) {
            // Both lists accept the same listener more than once, so adding it twice gives two
            // entries.
            _listeners.Add(listener);
            _ApplicationSource.Listeners.Add(listener);
        }

        [SuppressMessage("Microsoft.Security", "CA2122")]
        public static void RemoveTraceListener(TraceListener listener) {
            // List.Remove drops only the first match and returns false without throwing if the
            // listener is absent.
            _listeners.Remove(listener);
            _ApplicationSource.Listeners.Remove(listener);
        }

        /// <summary>
        /// Set Action delegate to handle notifications.
        /// </summary>
        /// <value>The notification message action.</value>
        public static Action<string> NotificationMessageAction { get; set; }


        public static void Notify(string format, params object[] args) {
            if (NotificationMessageAction != null) {
                // The formatted text is passed as an argument, not as the format, so braces in it
                // are not read as placeholders; Notify("Saved {0}", 3) logs "Notification: [Saved
                // 3]." and then calls the action with "Saved 3".
                Info("Notification: [{0}].", String.Format(CultureInfo.InvariantCulture, format, args));
                NotificationMessageAction(String.Format(CultureInfo.InvariantCulture, format, args));
            } else {
                Info("Notification Failed (no notification action specified): [{0}].", String.Format(CultureInfo.InvariantCulture, format, args));
            }
        }

        public static void UserAction(string format, params object[] args) {
            // Only prefixes the format; "clicked {0}" becomes "UserAction: clicked {0}", and args
            // are filled in later by the trace source.
            SafeTrace(TraceEventType.Information, null, String.Format(CultureInfo.InvariantCulture, "{0} {1}", "UserAction:", format), args);
        }

        public static void Critical(string format, params object[] args) {
            SafeTrace(TraceEventType.Critical, null, format, args);
        }
        public static void Critical(Exception ex, string format, params object[] args) {
            SafeTrace(TraceEventType.Critical, ex, format, args);
        }

        public static void Error(string format, params object[] args) {
            SafeTrace(TraceEventType.Error, null, format, args);
        }

        public static void Error(Exception ex, string format, params object[] args) {
            SafeTrace(TraceEventType.Error, ex, format, args);
        }

        public static void Error(Exception ex) {
            // With an empty format the entry is just a newline followed by the exception.
            SafeTrace(TraceEventType.Error, ex, String.Empty);
        }

        public static void Warning(Exception ex, string format, params object[] args) {
            SafeTrace(TraceEventType.Warning, ex, format, args);
        }

        public static void Warning(string format, params object[] args) {
            SafeTrace(TraceEventType.Warning, null, format, args);
        }

        public static void Warning(Exception ex) {
            SafeTrace(TraceEventType.Warning, ex, String.Empty);
        }

        public static void WarningIf(bool condition, string format, params object[] args) {
            if (condition)
                Warning(format, args);
        }
        public static void Info(string format, params object[] args) {
            SafeTrace(TraceEventType.Information, null, format, args);
        }

        public static void Info(Exception ex, string format, params object[] args) {
            SafeTrace(TraceEventType.Information, ex, format, args);
        }

        public static void Verbose(string format, params object[] args) {
            SafeTrace(TraceEventType.Verbose, null, format, args);
        }

        public static void Verbose(Exception ex, string format, params object[] args) {
            SafeTrace(TraceEventType.Verbose, ex, format, args);
        }

        public static void VerboseIf(bool condition, string format, params object[] args) {
            if (condition)
                Verbose(format, args);
        }

        [SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "An Exception generated while tracing should not be considered critical and should not escape the trace.")]
        private static void SafeTrace(TraceEventType type, Exception ex, string format, params object[] args) {
            // Unless an exception is given, the format and args go to the source as they are.
            var safeFormat = format;
            var safeArgs = args;

            try {
                if (ex != null) {
                    // Formats now and strips braces so the text can't be taken as placeholders,
                    // then leaves one slot for the exception; "Load {0} failed" with "a{b}"
                    // becomes "Load ab failed", a newline and "{0}". A bad format throws here and
                    // is handled by the catch below.
                    safeFormat = String.Format(CultureInfo.InvariantCulture, format, args)
                                    .Replace("{", string.Empty)
                                    .Replace("}", string.Empty) +
                                Environment.NewLine + "{0}";
                    safeArgs = new object[] { ex };
                }
                _ApplicationSource.TraceEvent(type, DefaultMessageID, safeFormat, safeArgs);
            } catch (Exception tracingException) {
                // A bare throw keeps the original stack trace, and FlushForLevel is then skipped.
                if (RethrowTracingExceptions)
                    throw;
                // ErrorWhileTracing swallows all of its own errors, so the inner catch is reached
                // only when building its message argument throws. The retry uses a fixed format
                // and the type name, so its own formatting succeeds.
                try {
                    ErrorWhileTracing(type.ToString(), tracingException, String.Format(CultureInfo.InvariantCulture, safeFormat, safeArgs));
                } catch (Exception tracingMostException) {
                    var genericException = new Exception("Generic error while tracing exception.", tracingMostException);
                    SafeTrace(type, genericException, "[{0}] occured while attempting to call the error while tracing function.", genericException.GetType().Name);
                }
            }
            // Runs both after a successful trace and after a swallowed tracing failure.
            FlushForLevel(type);
        }

        /// <summary>
        /// Defaults to false, so tracing failures stay inside SafeTrace.
        /// </summary>
        public static bool RethrowTracingExceptions { get; set; }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "An Exception generated while tracing should not be considered critical and should not escape the trace.")]
        private static void ErrorWhileTracing(string typeOfTrace, Exception tracingException, string format) {
            try {
                // Writes one Error data entry that names the level and the message that failed,
                // with the exception attached, then flushes.
                _ApplicationSource.TraceData(TraceEventType.Error, DefaultMessageID,
                    String.Format(CultureInfo.InvariantCulture, "While tracing {0} with [{1}].",
                        typeOfTrace, format), tracingException);
                Flush();
            } catch {
            }
        }

        public static IDisposable TraceActivity(string format, params object[] args) {
            // Uses the source that is current at this call.
            return new CorrelatedActivity(_ApplicationSource, format, args);
        }

        public static IDisposable TraceActivity(Guid activityId, string format, params object[] args) {
            return new CorrelatedActivity(_ApplicationSource, activityId, format, args);
        }

        public static void Flush() {
            _ApplicationSource.Flush();
        }

        private static void FlushForLevel(TraceEventType traceLevel) {
            // only flush for critical and error, anything less doesn't matter
            if (traceLevel == TraceEventType.Critical ||
                traceLevel == TraceEventType.Error) {
                Flush();
            }
        }

        public static void ReportThreadPoolStatistics() {
            // Reports how many threads are still free, not how many are in use.
            int available, completion;
            ThreadPool.GetAvailableThreads(out available, out completion);
            Verbose("Threadpool statistics: Available WorkerThreads: {0}, Available CompletionPortThreads: {1}",
                available, completion);
        }

        /// <summary>
        /// Also serves as the lock object for every session-info access.
        /// </summary>
        private static readonly Dictionary<string, string> _sessionInfo = new Dictionary<string, string>();
        public static void SetSessionInfo(string key, string format, params object[] args) {
            lock (_sessionInfo) {
                var formatted = String.Format(CultureInfo.InvariantCulture, format, args);
                // Logs only new or changed values: SetSessionInfo("user", "id {0}", 5) twice logs
                // once, and then with 6 logs again. A null key throws from the dictionary, and
                // Info runs while the lock is held.
                if (_sessionInfo.ContainsKey(key)) {
                    if (_sessionInfo[key] != formatted) {
                        _sessionInfo[key] = formatted;
                        Info("{0}", formatted);
                    }
                } else {
                    _sessionInfo.Add(key, formatted);
                    Info("{0}", formatted);
                }
            }
        }

        public static void ClearSessionInfo() {
            // After clearing, the next SetSessionInfo for any key logs again.
            lock (_sessionInfo)
                _sessionInfo.Clear();
        }

        public static IEnumerable<string> SessionInfo {
            get {
                lock (_sessionInfo) {
                    // Returns a copy taken under the lock, so callers enumerate it without holding
                    // the lock. Order follows the dictionary's values, which is not guaranteed to
                    // be insertion order.
                    string[] info = new string[_sessionInfo.Count];
                    _sessionInfo.Values.CopyTo(info, 0);
                    return info;
                }
            }
        }
    }
}
