/*
 * Event data holding one file name, fixed at construction because the setter is private.
 */
using System;

namespace lornelix.UpdateEngine.DataService
{
    public class ProcessEventArgs : System.EventArgs
    {
        public ProcessEventArgs(string file)
        {
            File = file;
        }

        public string File { get; private set; }
    }
}
