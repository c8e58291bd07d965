/*
 * Downloads data files of one file type from data-service hosts on a single background worker
 * thread. DownloadFiles keeps only rows of this downloader's file type, merges them into the
 * persisted pending-download set and starts the worker. The worker takes the highest
 * OrderIdentifier first, fetches it over HTTP, checks its MD5 and moves it into the download
 * folder. Failed files go into a pending-verification set, which GetVerifyRequest hands back per
 * service URL and a later DownloadFiles call clears. Both sets live in State, are guarded by lock
 * (this) and are saved to the state file after every change.
 */
using LorneLix.IO;
using LorneLix.Net.Http;
using lornelix.UpdateEngine.DataService.DataServiceReference;
using Serilog.Context;
using SerilogTimings.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading;

namespace lornelix.UpdateEngine.DataService.Processes.Downloaders
{

    public class Downloader : IDownloader, IDataServiceUpdaterProcess
    {
        private readonly Serilog.ILogger _logger = Serilog.Log.ForContext<Downloader>();

        /// <summary>
        /// Full path of the XML state file, "{FileType}.xml" in the state directory, which every
        /// SaveState call writes.
        /// </summary>
        private string _StateLocalPath;

        private bool disposed;

        /// <summary>
        /// Upper bound on results asked for in each index request, passed through as ResultLimiter.
        /// </summary>
        readonly int _resultLimiter;

        /// <summary>
        /// Age above which NeedsToCheckNextServer asks for another server; zero or negative turns
        /// that check off.
        /// </summary>
        TimeSpan _checkNextServerTimeSpan;

        /// <summary>
        /// Least time between two index requests to the same URL; zero turns the throttle off.
        /// </summary>
        TimeSpan _minimumCheckDelay;

        /// <summary>
        /// Per-URL time of the last index request made, keyed by URL string; kept in memory only
        /// and not saved with State.
        /// </summary>
        readonly HybridDictionary _lastIndexTimes;

        readonly string downloadFolder;

        /// <summary>
        /// Completed downloads are first written here and then moved into downloadFolder.
        /// </summary>
        readonly string downloadHoldingFolder;

        /// <summary>
        /// Worker run flag; volatile so the worker thread sees Start, Stop and RequestStop changes
        /// between files without taking the lock.
        /// </summary>
        volatile bool canDoWork;
        /// <summary>
        /// Signalled while no worker runs and reset while one does; IsDoingWork and Stop both
        /// depend on it.
        /// </summary>
        readonly ManualResetEvent workerFinishedEvent;

        public Downloader(string fileType, int maxResults, TimeSpan checkNextServer, TimeSpan minimumCheckDelay, string stateFileDirectory, string downloadDirectory)
        {
            // Created signalled so that IsDoingWork starts false and Stop returns at once if no
            // worker was ever started.
            workerFinishedEvent = new ManualResetEvent(true);
            FileType = fileType;
            StateLocalPath = Path.Combine(stateFileDirectory, string.Format(CultureInfo.InvariantCulture, "{0}.xml", FileType));
            // If the state file cannot be read or yields null, a fresh empty state for this file
            // type is used instead.
            if (!LoadState())
            {
                State = new DownloaderState(FileType);
            }
            _resultLimiter = maxResults;
            _checkNextServerTimeSpan = checkNextServer;
            _minimumCheckDelay = minimumCheckDelay;
            _lastIndexTimes = new HybridDictionary();

            downloadFolder = downloadDirectory;
            // The holding folder sits inside the download folder, so the final move stays within
            // one directory tree.
            downloadHoldingFolder = Path.Combine(downloadDirectory, @"Holding");
            if (!Directory.Exists(downloadFolder))
            {
                Directory.CreateDirectory(downloadFolder);
            }
            if (!Directory.Exists(downloadHoldingFolder))
            {
                Directory.CreateDirectory(downloadHoldingFolder);
            }

            if (!Directory.Exists(stateFileDirectory))
            {
                Directory.CreateDirectory(stateFileDirectory);
            }

        }


        #region Overrides of Object

        public override string ToString()
        {
            return $"{FileType} downloader";
        }

        #endregion


        public string FileType
        {
            get; set;
        }

        public string ProcessId { get; set; }


        #region IDownloader Members

        public virtual void Start()
        {
            _logger.Information("Starting {0}", this);
            CheckDisposed();
            lock (this)
            {
                // Only enables work; the worker starts now if files are already pending, otherwise
                // on the next DownloadFiles call.
                canDoWork = true;
            }
            StartWorkerMethod();

        }

        public virtual void Stop()
        {
            _logger.Information("Stopping Process {0}", FileType);
            CheckDisposed();
            if (canDoWork)
            {
                lock (this)
                {
                    canDoWork = false;
                }
            }
            // Blocks until the worker signals it has exited; the flag is checked only between
            // files, so a download in progress finishes first.
            workerFinishedEvent.WaitOne();
        }

        public void RequestStop()
        {
            // Same as Stop but returns without waiting for the worker.
            canDoWork = false;
        }

        protected string StateLocalPath { get => _StateLocalPath; set => _StateLocalPath = value; }

        protected virtual bool LoadState()
        {
            using (_logger.TimeOperation("{TypeName}: {FileType}. Loading state.", FriendlyTypeName, FileType))
            {
                try
                {
                    // Any exception from loading is logged as a warning and reported as false, so
                    // the constructor falls back to a new state.
                    State = DownloaderState.LoadState(StateLocalPath);
                    if (State != null)
                    {
                        return true;
                    }
                    return false;
                }
                catch (Exception e)
                {
                    _logger.Warning(e, "[{0}]: [{1}]. [{2}] occurred while loading state.", FriendlyTypeName, FileType, e.GetType().Name);
                    return false;
                }
            }
        }


        public DownloaderState State { get; set; }

        #endregion


        #region IDisposable Members

        protected void CheckDisposed()
        {
            if (disposed) throw new ObjectDisposedException(ToString());
        }

        private void Dispose(bool disposing)
        {
            // A second Dispose call does nothing; later calls to CheckDisposed guarded methods
            // throw ObjectDisposedException.
            if (disposed) return;

            if (disposing)
            {
                // Free other state (managed objects).
                DiposedManagedResources();

            }
            DiposedUnManagedResources();
            // Indicate that the instance has been disposed.
            disposed = true;

        }

        protected virtual void DiposedManagedResources()
        {
            State = null;
        }

        protected virtual void DiposedUnManagedResources()
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion


        #region Helper Methods

        protected DataFileSet WorkingFileCollection
        {
            get
            {
                return PendingDownloadFileCollection;
            }
        }

        /// <summary>
        /// Returns the row with the highest OrderIdentifier; the set must hold at least one file,
        /// which WorkerMethod checks under the lock first.
        /// </summary>
        protected DataFileSet.FilesRow GetNextWorkingFile(DataFileSet workingDataFileSet)
        {
            var sortedFileRows = (DataFileSet.FilesRow[])workingDataFileSet.Files.Select("", "OrderIdentifier DESC");
            return sortedFileRows[0];
        }

        protected void WorkOnFileFailed(DataFileSet.FilesRow dataFile)
        {
            _logger.Information("Download Failed for {0}", dataFile.Name);
            dataFile.BeginEdit();
            dataFile.EndEdit();
            // The failed file is copied with its host, type and service rows into the
            // pending-verification set, which is then saved.
            AddToList(PendingVerificationFileCollection, dataFile);
        }



        public void UpdateDataServiceUrls(IList<(string Uri, HashSet<string> AltUrls)> dataServiceUrls)
        {
            CheckDisposed();
            // Changes the known service URLs and writes the state file at once.
            State.UpdateDataServiceUrls(dataServiceUrls);
            DownloaderState.SaveState(StateLocalPath, State);
        }

        public event System.EventHandler<DownloadEventArgs> DownloadStarted;

        public event System.EventHandler<DownloadEventArgs> DownloadComplete;

        public event System.EventHandler<DownloadErrorEventArgs> DownloadError;




        public DataFileTypeIndexRequest GetIndexRequest(string dataServiceUrl)
        {
            _logger.Verbose("Downloader: [{0}]. Getting IndexRequest using [{1}].", FileType, dataServiceUrl);
            CheckDisposed();

            DataFileTypeIndexRequest res = null;
            // The first time a URL is seen, DateTime.MinValue is stored so the delay test below
            // always passes.
            if (!LastIndexTimes.Contains(dataServiceUrl))
            {
                LastIndexTimes.Add(dataServiceUrl, DateTime.MinValue);
            }

            // Returns null while the URL is within its delay; e.g. with a 5-minute delay and a
            // request at 10:00, a call at 10:03 gets null and one at 10:06 gets a request.
            if (MinimumCheckDelay == TimeSpan.Zero || (DateTime.UtcNow.Subtract((DateTime)LastIndexTimes[dataServiceUrl]) > MinimumCheckDelay))
            {
                res = new DataFileTypeIndexRequest
                {
                    DataFileTypeId = FileType,
                    LastOrderIdentifier = GetDataServiceState(dataServiceUrl).Value,
                    ResultLimiter = ResultLimiter
                };
                // The time is recorded only when a request is built, so throttled calls do not
                // push the next allowed time back.
                LastIndexTimes[dataServiceUrl] = DateTime.UtcNow;
            }
            return res;
        }

        /// <summary>
        /// Builds a standalone set of pending-verification files for one service: its service row,
        /// its types, their hosts and up to limit files per host, so 3 hosts with limit 10 give at
        /// most 30 files.
        /// </summary>
        public DataFileSet GetVerifyRequest(string dataServiceUrl, int limit)
        {
            _logger.Verbose("Downloader: [{0}]. Getting VerifyRequest using [{1}].", FileType, dataServiceUrl);
            CheckDisposed();
            var result = new DataFileSet();

            lock (this)
            {
                var workerService = PendingVerificationFileCollection.WebService.FindByUrl(dataServiceUrl);

                if (workerService != null)
                {
                    result.Merge(new[] { workerService });

                    var workerTypes = workerService.GetDataFileTypeRows();

                    result.Merge(workerTypes);
                    foreach (var workerType in workerTypes)
                    {
                        var workerHosts = workerType.GetHostRows();
                        result.Merge(workerHosts);
                        foreach (var workerHost in workerHosts)
                        {
                            var workerFiles = workerHost.GetFilesRows().Take(limit).ToArray();
                            result.Merge(workerFiles);
                            foreach (var workerFile in workerFiles)
                            {
                                // Marks the handed-out rows Unchanged, which is what the clean-up
                                // in DownloadFiles uses to drop them on the next call for this
                                // URL.
                                workerFile.AcceptChanges();
                            }
                            workerHost.AcceptChanges();
                        }
                        workerType.AcceptChanges();
                    }
                    workerService.AcceptChanges();
                }
                // The result carries no pending changes, so the caller sees plain rows.
                result.AcceptChanges();
            }
            return result;
        }


        /// <summary>
        /// Returns true only when at least one supplied file matched this file type and was queued;
        /// the verification clean-up below runs in every case.
        /// </summary>
        public bool DownloadFiles(string dataServiceUrl, DataFileSet dataFileCollection)
        {
            _logger.Verbose("Downloader: [{0}]. Download files from [{1}]. {2} files supplied.", FileType, dataServiceUrl, dataFileCollection.Files.Count);
            CheckDisposed();
            var result = false;
            if (dataFileCollection.Files.Rows.Count > 0)
            {
                // Works on a filtered copy, so the caller's set is left as it was.
                var cleanedDataFileSet = CleanDataFileSet(dataFileCollection);
                if (cleanedDataFileSet.Files.Rows.Count > 0)
                {
                    result = true;
                    AddToPendingDownloadList(dataServiceUrl, cleanedDataFileSet);
                    StartWorkerMethod();
                }
                else
                {
                    _logger.Verbose("Downloader: [{0}]. No appropriate files found in list.", FileType);
                }
            }

            lock (this)
            {
                var countBefore = PendingVerificationFileCollection.Files.Count;

                if (countBefore > 0)
                {
                    _logger.Verbose("Downloader: [{0}]. Cleaning out files that have been verified. {1} files currently in pending verification list.", FileType, countBefore);
                    var needsSave = false;
                    // The rows are copied to an array first because removal inside the loop would
                    // change the table being enumerated.
                    foreach (var row in PendingVerificationFileCollection.Files.Cast<DataFileSet.FilesRow>().ToArray())
                    {
                        // Only Unchanged rows of this URL are removed, such as those
                        // GetVerifyRequest has accepted; rows for other URLs stay until their own
                        // service calls.
                        if (row.RowState == DataRowState.Unchanged && row.HostRow.DataFileTypeRow.WebServiceRow.Url == dataServiceUrl)
                        {
                            PendingVerificationFileCollection.Files.RemoveFilesRow(row);
                            needsSave = true;
                        }
                    }
                    if (needsSave)
                    {
                        DownloaderState.SaveState(StateLocalPath, State);
                    }

                    _logger.Verbose("Downloader: [{0}]. Verified files cleaned out. {1} (out of {2}) files remaining in pending verification list.", FileType, PendingVerificationFileCollection.Files.Count, countBefore);
                }
            }
            return result;
        }

        public bool NeedsToCheckNextServer(string dataServiceUrl)
        {
            // Pending verification files always force a check of the next server; otherwise the
            // answer depends on the configured age limit.
            if (!IsConfiguredToCheckSubsequentServers && (PendingVerificationFileCollection.Files.Rows.Count == 0))
            {
                return false;
            }

            if (PendingVerificationFileCollection.Files.Rows.Count > 0)
            {
                return true;
            }

            _logger.Verbose("Downloader: [{0}]. Checking age of files to download.", FileType);
            var fileAge = GetDataServiceState(dataServiceUrl).CalculateAge();
            // E.g. with a 1-hour limit, files 45 minutes old return false and files 90 minutes old
            // return true.
            if (fileAge <= CheckNextServerTimeSpan)
            {
                _logger.Verbose("Downloader: [{0}]. Files fine. File age [{1}] <= age limit [{2}].", FileType, fileAge, CheckNextServerTimeSpan);
                return false;
            }
            else
            {
                _logger.Information("Downloader: [{0}]. Files are out of date. File age [{1}] > age limit [{2}].", FileType, fileAge, CheckNextServerTimeSpan);
                return true;
            }
        }



        protected void OnDownloadStarted(DataFileSet.FilesRow dataFile)
        {
            _logger.Verbose("DownloadStarted Event. Downloader [{0}]. Downloading start [{1}].", FileType, dataFile.Name);
            // The handler is copied to a local first so an unsubscribe on another thread between
            // the null test and the call cannot cause a null call.
            var eh = DownloadStarted;

            if (eh != null)
            {
                // Handlers get a separate copy of the row with its parent rows, which is null if
                // that copy cannot be built; events are raised on the worker thread.
                var record = CreateDataFileSet(dataFile);
                eh(this, new DownloadEventArgs(record));
            }
        }

        protected void OnDownloadComplete(DataFileSet.FilesRow dataFile)
        {
            _logger.Verbose("DownloadComplete Event. Downloader [{0}]. Downloaded [{1}].", FileType, dataFile.Name);

            var eh = DownloadComplete;

            if (eh != null)
            {
                var record = CreateDataFileSet(dataFile);
                eh(this, new DownloadEventArgs(record));
            }
        }

        protected void OnDownloadError(DataFileSet.FilesRow dataFile, Exception ex)
        {
            _logger.Verbose(ex, "DownloadError Event. Downloader [{FileType}]. File [{Name}]", FileType, dataFile.Name);

            var eh = DownloadError;

            if (eh != null)
            {
                var record = CreateDataFileSet(dataFile);
                eh(this, new DownloadErrorEventArgs(record, ex));
            }
        }

        string FriendlyTypeName => GetType().Name;

        #endregion


        #region Properties

        int ResultLimiter
        {
            get
            {
                // Throws once disposed, so GetIndexRequest fails rather than building a request
                // from a disposed downloader.
                CheckDisposed();
                return _resultLimiter;
            }
        }




        bool IsConfiguredToCheckSubsequentServers
        {
            get
            {
                return _checkNextServerTimeSpan > TimeSpan.Zero;
            }
        }

        TimeSpan CheckNextServerTimeSpan
        {
            get
            {
                return _checkNextServerTimeSpan;
            }
        }

        TimeSpan MinimumCheckDelay
        {
            get
            {
                return _minimumCheckDelay;
            }
        }


        DataServiceState GetDataServiceState(string dataServiceUri)
        {
            // Picks the one stored state whose URI matches; Single throws if more than one
            // matches, and the default for an unknown URI is not added to State.
            var result = State
                .LastGoodIdentifiers
                .Where(l => l.MatchesUri(dataServiceUri))
                .DefaultIfEmpty(new DataServiceState(dataServiceUri))
                .Single();
            return result;
        }

        HybridDictionary LastIndexTimes
        {
            get
            {
                return _lastIndexTimes;
            }
        }

        DataFileSet PendingDownloadFileCollection
        {
            get
            {
                return State.PendingDownloadFileCollection;
            }
        }

        DataFileSet PendingVerificationFileCollection
        {
            get
            {
                return State.PendingVerificationFileCollection;
            }
        }

        #endregion


        #region Thread Methods

        protected void AddToPendingDownloadList(string dataServiceUrl, DataFileSet.FilesRow dataFile)
        {
            AddToPendingDownloadList(dataServiceUrl, CreateDataFileSet(dataFile));
        }

        /// <summary>
        /// An empty set is ignored; otherwise the merge, recording of order identifiers and save
        /// all happen under one lock.
        /// </summary>
        protected void AddToPendingDownloadList(string dataServiceUrl, DataFileSet dataFileSet)
        {
            if (dataFileSet.Files.Rows.Count == 0)
            {
                return;
            }
            lock (this)
            {
                try
                {
                    // Renumbers clashing rows before the merge so that rows with the same key but
                    // different content are not merged into one.
                    EnsureImplicitKeysAreSyncronisedWithExplicitKey(PendingDownloadFileCollection, dataFileSet);

                    // Merges with preserveChanges set, so rows already in the pending set keep
                    // their current values and row states.
                    PendingDownloadFileCollection.Merge(dataFileSet, true);
                }
                catch (Exception ex)
                {
                    _logger.Information(ex, "Error while attempting to merge");

                    // On a merge failure both sets are logged as DiffGrams, keeping row states and
                    // original values, and the exception is rethrown.
                    using (StringWriter writer = new StringWriter())
                    {
                        PendingDownloadFileCollection.WriteXml(writer, XmlWriteMode.DiffGram);
                        _logger.Information("pendingDownloadFileCollection: '{0}'", writer.ToString());
                    }
                    using (StringWriter writer = new StringWriter())
                    {
                        dataFileSet.WriteXml(writer, XmlWriteMode.DiffGram);
                        _logger.Information("dataFileSet: '{0}'", writer.ToString());
                    }
                    throw;
                }




                foreach (DataFileSet.FilesRow dataFile in dataFileSet.Files)
                {
                    if (dataFile.RowState == DataRowState.Deleted)
                    {
                        _logger.Warning("Error in worker thread: DataFile.Rowstate was deleted. Process {0}", FileType);
                    }

                    // Records each queued file's OrderIdentifier for this URL; which value is kept
                    // is decided by DownloaderState.
                    State.SetDataserviceState(dataServiceUrl, dataFile.OrderIdentifier);
                }

                DownloaderState.SaveState(StateLocalPath, State);

            }

        }

        /// <summary>
        /// For each incoming type or host row whose id matches a baseline row with different
        /// content, a new id one above the largest in either set is assigned. E.g. baseline type
        /// ids go up to 3, incoming up to 2, and incoming id 1 has another Url than baseline id 1:
        /// it becomes 4.
        /// </summary>
        void EnsureImplicitKeysAreSyncronisedWithExplicitKey(DataFileSet baseline, DataFileSet dataFileSet2)
        {
            foreach (DataFileSet.DataFileTypeRow row in dataFileSet2.DataFileType.Rows)
            {
                var matchedRow = baseline.DataFileType.Cast<DataFileSet.DataFileTypeRow>().Where(r => r.DataFileType_Id == row.DataFileType_Id).SingleOrDefault();
                if (matchedRow != null)
                {
                    if (matchedRow.FileType != row.FileType || matchedRow.Url != row.Url)
                    {
                        row.DataFileType_Id = Math.Max(baseline.DataFileType.Cast<DataFileSet.DataFileTypeRow>().Max(r => r.DataFileType_Id), dataFileSet2.DataFileType.Cast<DataFileSet.DataFileTypeRow>().Max(r => r.DataFileType_Id)) + 1;
                    }
                }
            }

            foreach (DataFileSet.HostRow row in dataFileSet2.Host.Rows)
            {
                var matchedRow = baseline.Host.Cast<DataFileSet.HostRow>().Where(r => r.Host_Id == row.Host_Id).SingleOrDefault();
                if (matchedRow != null)
                {
                    // Hosts are compared by scheme, address and path; port and credentials are not
                    // part of this test.
                    if (matchedRow.Scheme != row.Scheme || matchedRow.Address != row.Address || matchedRow.Path != row.Path)
                    {
                        row.Host_Id = Math.Max(baseline.Host.Cast<DataFileSet.HostRow>().Max(r => r.Host_Id), dataFileSet2.Host.Cast<DataFileSet.HostRow>().Max(r => r.Host_Id)) + 1;
                    }
                }
            }

            // Accepts the renumbering so the changed ids are merged as current values and not as
            // pending edits.
            dataFileSet2.AcceptChanges();
        }

        /// <summary>
        /// Returns true when the file was saved, false on a 404 or any other failure; only failures
        /// other than a 404 raise DownloadError.
        /// </summary>
        protected virtual bool DownloadFile(DataFileSet.FilesRow dataFile)
        {
            var credentialPassword = string.Empty;
            NetworkCredential credentials = null;

            using var operation = _logger.TimeOperation($"HttpDownloader {{FileType}}. Downloaded file {{FileName}}", FileType, dataFile.Name);


            try
            {
                OnDownloadStarted(dataFile);

                // Both paths are checked to stay inside their folders, so a file name such as
                // "..\x" throws and is reported as a download error.
                var localPath = CombineWithinFolder(downloadFolder, dataFile.Name);
                var localHoldingPath = CombineWithinFolder(downloadHoldingFolder, dataFile.Name);

                // Host Path and file name are joined directly, with no separator put between them.
                var downloadTo = new UriBuilder(dataFile.HostRow.Scheme, dataFile.HostRow.Address, dataFile.HostRow.Port, dataFile.HostRow.Path + dataFile.Name);

                // Credentials are sent only when a non-empty user name is set; a null password
                // becomes an empty string.
                if (!dataFile.HostRow.IsUsernameNull() && dataFile.HostRow.Username.Length > 0)
                {
                    var credentialUserName = dataFile.HostRow.Username;
                    if (!dataFile.HostRow.IsPasswordNull())
                    {
                        credentialPassword = dataFile.HostRow.Password;
                    }
                    credentials = new NetworkCredential(credentialUserName, credentialPassword);
                }


                // The whole file is buffered in memory, so a file that fails its hash check is
                // never written to disk.
                using (var outStream = new MemoryStream())
                {
                    try
                    {
                        HttpEngine.GetUri(downloadTo.Uri, outStream, credentials);
                    }
                    catch (WebException ex) when (ex.Response is HttpWebResponse { StatusCode: HttpStatusCode.NotFound })
                    {
                        return false;
                    }

                    // Rewound so the hash is computed over the whole stream.
                    outStream.Position = 0;


                    ValidateFile(outStream, dataFile);


                    using (var copyTo = new FileStream(localHoldingPath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        // Rewound again because hashing read the stream to its end.
                        outStream.Position = 0;
                        outStream.CopyTo(copyTo);
                    }

                    int backoff = 0;
                    // Tries the move up to 51 times, 100 ms apart, about 5 seconds in all; the
                    // 51st failure, at backoff 50, is rethrown to the catch below.
                    while (backoff <= 50)
                    {
                        try
                        {
                            SafeMove(localHoldingPath, localPath);
                            break;
                        }
                        catch (Exception)
                        {
                            if (backoff >= 50)
                            {
                                throw;
                            }
                        }
                        System.Threading.Thread.Sleep(100);
                        backoff++;
                    }

                    lock (this)
                    {
                        // Set under the lock because other threads read these rows through the
                        // shared sets.
                        dataFile.LocalFileName = localPath;
                    }
                }
                OnDownloadComplete(dataFile);
                return true;
            }
            catch (Exception ex)
            {
                // Any other failure, including a hash mismatch or a path outside the folder, is
                // logged, raised as DownloadError and reported as false.
                _logger.Warning(ex, "DownloadFile failed for {0}", dataFile.Name);
                OnDownloadError(dataFile, ex);
                return false;
            }
        }

        void ValidateFile(Stream data, DataFileSet.FilesRow dataFile)
        {
            // Files without a ContentIdentifier are accepted without a check.
            if (dataFile.IsContentIdentifierNull())
            {
                _logger.Verbose("No MD5 Hash available to check for {0}", dataFile.Name);
                return;
            }
            _logger.Verbose("Checking MD5 Hash for {0}. Expecting {1}", dataFile.Name, dataFile.ContentIdentifier);

            // ContentIdentifier holds the Base64 form of the expected MD5 digest; a string that is
            // not valid Base64 throws here.
            byte[] hexHash = Convert.FromBase64String(dataFile.ContentIdentifier);

            var expectedHash = new MD5CryptoServiceProvider();

            // Hashes from the stream's current position, so the caller must rewind it first.
            byte[] actualHash = expectedHash.ComputeHash(data);
            bool hashPassed = actualHash.SequenceEqual(hexHash);
            if (!hashPassed)
            {
                var actualHashString = Convert.ToBase64String(actualHash);

                string message = string.Format("MD5 Hash check failed on file {0}. Expected {1}, Actual {2}", dataFile.Name, dataFile.ContentIdentifier, actualHashString);
                _logger.Verbose("MD5 Hash check failed on file {File}. {ExpectedHash}, {ActualHash}", dataFile.Name, dataFile.ContentIdentifier, actualHashString);
                // The exception reaches DownloadFile's catch, which turns it into a DownloadError
                // event and a false result.
                throw new ApplicationException(message);
            }
            _logger.Verbose("MD5 Hash check successful for {0}", dataFile.ContentIdentifier);
        }



        public bool IsDoingWork
        {
            get
            {
                // A zero timeout test of the event without blocking: an unsignalled event means a
                // worker is running.
                return !workerFinishedEvent.WaitOne(0, false);
            }
        }

        protected void StartWorkerMethod()
        {
            Thread workerThread = null;
            // Under the lock, so two callers cannot both see no worker and start two threads.
            lock (this)
            {
                var canDoWork = this.canDoWork;
                if (canDoWork && !IsDoingWork)
                {
                    // Reset before the thread starts, so IsDoingWork is true at once and a second
                    // call here sees the worker as running.
                    workerFinishedEvent.Reset();
                    _logger.Verbose("[{0}]: [{1}]. Starting worker thread.", FriendlyTypeName, FileType);
                    workerThread = new Thread(WorkerMethod)
                    {
                        Name = @"workerThread_" + Path.GetFileNameWithoutExtension(StateLocalPath),
                        Priority = ThreadPriority.Lowest,
                        IsBackground = true
                    };
                    workerThread.Start();
                }
                else
                {
                    if (canDoWork)
                    {
                        _logger.Verbose("[{0}]: [{1}]. Worker thread already running.", FriendlyTypeName, FileType);
                    }
                    else
                    {
                        _logger.Verbose("[{0}]: [{1}]. Worker thread disabled.", FriendlyTypeName, FileType);
                    }
                }
            }

        }

        /// <summary>
        /// Processes one file per pass until the pending set is empty or work is disabled, then
        /// signals the event and exits.
        /// </summary>
        void WorkerMethod()
        {
            using (LogContext.PushProperty("FileType", FileType))
            {
                while (true)
                {
                    DataFileSet currentSet = null;
                    DataFileSet.FilesRow workingFile = null;
                    try
                    {
                        // Read on every pass, so the loop always sees the current set in State.
                        currentSet = WorkingFileCollection;
                        lock (this)
                        {
                            // The stop check and the choice of the next file share the lock with
                            // the methods that add to the set.
                            if ((currentSet.Files.Count == 0) || !canDoWork)
                            {
                                workerFinishedEvent.Set();
                                return;
                            }
                            workingFile = GetNextWorkingFile(currentSet);
                        }
                        _logger.Verbose("[{0}]: [{1}]. Working on file [{2}].", FriendlyTypeName, FileType, workingFile.IsLocalFileNameNull() ? workingFile.Name : workingFile.LocalFileName);

                        // The download runs outside the lock, so other calls can queue files while
                        // it is in progress.
                        if (!DownloadFile(workingFile))
                        {
                            WorkOnFileFailed(workingFile);
                        }

                        // A file is removed whether it succeeded or failed; failed files have
                        // already been copied to pending verification.
                        RemoveFromList(currentSet, workingFile);
                    }
                    catch (Exception ex)
                    {
                        _logger.Warning(ex, "[{0}]: [{1}]. Error while doing work.", FriendlyTypeName, FileType);
                        // Any exception ends the worker; the file it was on stays in the pending
                        // set until the next StartWorkerMethod.
                        workerFinishedEvent.Set();
                        return;
                    }
                }
            }
        }
        #endregion




        protected virtual DataFileSet CreateDataFileSet(DataFileSet.FilesRow filesRow)
        {
            try
            {
                // Constraints are off while rows are added one at a time and turned back on once
                // parent and child rows are all present.
                var dataFileSet = new DataFileSet()
                {
                    EnforceConstraints = false
                };
                // Parents are merged first, service down to file, so every copied row has its
                // parent in the new set.
                dataFileSet.Merge(new[] { filesRow.HostRow.DataFileTypeRow.WebServiceRow }, true, MissingSchemaAction.Ignore);
                dataFileSet.Merge(new[] { filesRow.HostRow.DataFileTypeRow }, true, MissingSchemaAction.Ignore);
                dataFileSet.Merge(new[] { filesRow.HostRow }, true, MissingSchemaAction.Ignore);
                dataFileSet.Merge(new[] { filesRow }, true, MissingSchemaAction.Ignore);
                // Turning constraints back on checks them; a failure is logged and null is
                // returned instead of a set.
                dataFileSet.EnforceConstraints = true;
                return dataFileSet;
            }
            catch (Exception ex)
            {
                _logger.Warning(ex, "[{0}]: [{1}]. Error while creating data file set.", FriendlyTypeName, FileType);
                return null;
            }
        }

        protected virtual DataFileSet CleanDataFileSet(DataFileSet dataFileSet)
        {
            _logger.Verbose("[{0}]: [{1}]. Filtering list of files supplied.", FriendlyTypeName, FileType);

            // The copy is accepted first so that deleting a row marks it Deleted and the second
            // AcceptChanges removes it.
            var result = (DataFileSet)dataFileSet.Copy();
            result.AcceptChanges();

            foreach (var dataFileType in result.DataFileType)
            {
                if (dataFileType.FileType != FileType)
                {
                    // Only DataFileType rows are deleted here; the count of files left is then
                    // logged and checked by DownloadFiles.
                    dataFileType.Delete();
                }
            }
            result.AcceptChanges();
            _logger.Verbose("[{0}]: [{1}]. Filtered list of files. {2}/{3} to action.", FriendlyTypeName, FileType, result.Files.Count, dataFileSet.Files.Count);
            return result;
        }

        /// <summary>
        /// Removes hosts with no files; the three Clean methods are called hosts, then types, then
        /// services, so a parent left empty by one step is removed by the next.
        /// </summary>
        protected virtual void CleanHosts(DataFileSet dataFileSet)
        {
            foreach (var host in dataFileSet.Host)
            {
                // Delete on an Unchanged row only marks it, so the loop can go on, and
                // RemoveFromList's final AcceptChanges removes it.
                if (host.GetFilesRows().Length == 0)
                {
                    host.Delete();
                }
            }
        }

        protected virtual void CleanDataFileTypes(DataFileSet dataFileSet)
        {
            foreach (var dataFileType in dataFileSet.DataFileType)
            {
                if (dataFileType.GetHostRows().Length == 0)
                {
                    dataFileType.Delete();
                }
            }
        }

        protected virtual void CleanWebServices(DataFileSet dataFileSet)
        {
            foreach (var webService in dataFileSet.WebService)
            {
                if (webService.GetDataFileTypeRows().Length == 0)
                {
                    webService.Delete();
                }
            }
        }

        protected virtual void AddToList(DataFileSet toFileSet, DataFileSet.FilesRow fromFilesRow)
        {
            var fromFileSet = CreateDataFileSet(fromFilesRow);
            AddToList(toFileSet, fromFileSet);
        }

        protected virtual void AddToList(DataFileSet toFileSet, DataFileSet fromFileSet)
        {
            _logger.Verbose("[{0}]: [{1}]. Adding {2} new files to list. List currently {3} files.", FriendlyTypeName, FileType, fromFileSet.Files.Count, toFileSet.Files.Count);
            lock (this)
            {
                // Merges with preserveChanges and saves while still holding the lock.
                toFileSet.Merge(fromFileSet, true);
                DownloaderState.SaveState(StateLocalPath, State);
            }
        }

        protected virtual void RemoveFromList(DataFileSet dataFileSet, DataFileSet.FilesRow dataFile)
        {
            _logger.Verbose("[{0}]: [{1}]. Removing file [{2}] from list.", FriendlyTypeName, FileType, dataFile.IsLocalFileNameNull() ? "Unknown" : dataFile.LocalFileName);
            lock (this)
            {
                // Accepts pending changes first so the Delete calls in the Clean methods mark rows
                // instead of removing them during their loops.
                dataFileSet.AcceptChanges();
                dataFileSet.Files.RemoveFilesRow(dataFile);
                CleanHosts(dataFileSet);
                CleanDataFileTypes(dataFileSet);
                CleanWebServices(dataFileSet);
                dataFileSet.AcceptChanges();

                DownloaderState.SaveState(StateLocalPath, State);
            }
        }



        /// <summary>
        /// Returns the combined path only if it resolves inside the folder, and throws
        /// InvalidDataException otherwise. E.g. folder C:\dl with name "..\a.txt" resolves to
        /// C:\a.txt, which does not start with C:\dl\, so it throws.
        /// </summary>
        static string CombineWithinFolder(string folder, string fileName)
        {
            var combined = Path.Combine(folder, fileName);
            // A single trailing separator is added so that a sibling such as C:\dl2 does not pass
            // as being inside C:\dl; the test ignores case.
            var folderFullPath = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var combinedFullPath = Path.GetFullPath(combined);
            if (!combinedFullPath.StartsWith(folderFullPath, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException(string.Format(CultureInfo.InvariantCulture, "File name {0} resolves outside of folder {1}.", fileName, folder));
            }
            return combined;
        }

        static void SafeMove(string sourceFile, string destinationFile)
        {
            FileInfo info = new FileInfo(sourceFile);
            // Calls the SafeMove extension on FileInfo; whatever it throws is retried by the loop
            // in DownloadFile.
            info.SafeMove(destinationFile);
        }
    }
}
