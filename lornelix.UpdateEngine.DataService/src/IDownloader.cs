/*
 * Contract for downloading data files from a list of data services, each with alternative URLs:
 * building index and verify requests for one service, downloading a file set, and reporting
 * progress through events.
 */
using lornelix.UpdateEngine.DataService.DataServiceReference;
using System.Collections.Generic;
using System;

namespace lornelix.UpdateEngine.DataService;

public interface IDownloader
{
    void UpdateDataServiceUrls(IList<(string Uri, HashSet<string> AltUrls)> dataServiceUrls);
    DataFileTypeIndexRequest GetIndexRequest(string dataServiceUrl);
    DataFileSet GetVerifyRequest(string dataServiceUrl, int limit);
    bool DownloadFiles(string dataServiceUrl, DataFileSet dataFileCollection);
    bool NeedsToCheckNextServer(string dataServiceUrl);

    event EventHandler<DownloadEventArgs> DownloadStarted;
    event EventHandler<DownloadEventArgs> DownloadComplete;
    event EventHandler<DownloadErrorEventArgs> DownloadError;
}
