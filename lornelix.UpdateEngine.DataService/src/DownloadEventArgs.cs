/*
 * Event data for a download, holding the file set and a name taken from its first file.
 */
#region Using Directives

using System;

#endregion Using Directives

namespace lornelix.UpdateEngine.DataService
{
    public class DownloadEventArgs : EventArgs
    {
        #region Constructor

        public DownloadEventArgs(DataServiceReference.DataFileSet downloadFile)
        {
            this.DownloadFile = downloadFile;
            // Indexes the first file, so the set must contain at least one file.
            this.Name = downloadFile.Files[0].Name;
        }

        #endregion Constructor

        #region Public Properties

        public DataServiceReference.DataFileSet DownloadFile { get; private set; }

        public string Name { get;  private set; }

        #endregion Public Properties
    }
}
