/*
 * Lets debug failures be reported only on request: Fail and Assert call Trace.Fail only while the
 * process-wide TracingEnabled flag is set, and FailInternal calls it unconditionally. The flag is
 * volatile, so a change made on one thread is read by the others without a lock.
 */
using System.Diagnostics;

namespace lornelix.Diagnostics {
    public static class Development{
        private static volatile bool _tracingEnabled;

        public static bool TracingEnabled {
            get { return _tracingEnabled; }
            set { _tracingEnabled = value; }
        }

        public static void Fail(string message, string detailedMessage) {
            if (_tracingEnabled)
                FailInternal(message, detailedMessage);
        }
        public static void Fail(string message) {
            if (_tracingEnabled)
                FailInternal(message);
        }
        public static void Assert(bool condition, string message) {
            // Reports only when tracing is on and the condition is false; with tracing on,
            // Assert(false, "x") fails with "x", while Assert(true, "x") does nothing.
            if (_tracingEnabled & !condition)
                FailInternal(message);
        }
        public static void Assert(bool condition, string message, string detailedMessage) {
            if (_tracingEnabled & !condition)
                FailInternal(message, detailedMessage);
        }

        public static void FailInternal(string message) {
            Trace.Fail(message);
        }

        public static void FailInternal(string message, string detailedMessage) {
            Trace.Fail(message, detailedMessage);
        }
    }
}
