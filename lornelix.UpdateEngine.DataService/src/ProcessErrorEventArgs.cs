/*
 * Event data pairing a file name with an exception; outside code can read both but never reassign
 * them.
 */
using System;

namespace lornelix.UpdateEngine.DataService
{
    public class ProcessErrorEventArgs : System.EventArgs
    {
        public ProcessErrorEventArgs(string file, Exception ex)
        {
            File = file;
            ProcessError = ex;
        }

        public string File { get; private set; }

        public Exception ProcessError { get; private set; }
    }
}
