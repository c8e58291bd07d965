/*
 * Download event data carrying the file set that failed to download together with the exception
 * that caused the failure.
 */
#region Using Directives

using System;

#endregion Using Directives

namespace lornelix.UpdateEngine.DataService
{
    public class DownloadErrorEventArgs : DownloadEventArgs
    {
        #region Constructor

        public DownloadErrorEventArgs(DataServiceReference.DataFileSet downloadFile, Exception ex) : base (downloadFile)
        {
            this.DownloadError = ex;
        }

        #endregion Constructor

        #region Public Properties

        public Exception DownloadError { get; private set; }

        #endregion Public Properties
    }
}
