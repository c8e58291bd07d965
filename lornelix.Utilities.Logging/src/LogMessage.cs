using System;
using System.Threading;

namespace lornelix.Utilities.Logging
{
    /// <summary>
    /// One entry for an InnerLogger: its text or exception, priority and the thread that logged it.
    /// </summary>
    public class LogMessage
    {
        public LogMessage(string message, LogPriority priority, Exception exception = null)
        {
            Message = message;
            Priority = priority;
            Exception = exception;
            ThreadID = Thread.CurrentThread.ManagedThreadId;
        }

        public string Message { get; }

        public LogPriority Priority { get; }

        public Exception Exception { get; }

        public int ThreadID { get; }
    }
}
