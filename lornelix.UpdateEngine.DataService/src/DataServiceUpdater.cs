/*
 * Checks a list of data servers for new files of each configured type, downloads what they offer
 * and loads the downloaded files into the database. AcquireConfiguration parses the settings,
 * LoadSettings builds the processor and one downloader per type, and Start puts these to work, so
 * the three must run in that order. A pass thread asks each server through one shared proxy. Each
 * finished download is queued in _files and wakes a processor thread, which loads the queued files
 * one at a time. Both threads watch _stopping, which Stop sets before it cancels, aborts and joins
 * them.
 */
using LorneLix;
using LorneLix.Data.DatabaseAccess;
using LorneLix.Licence;
using LorneLix.Net.Http;
using lornelix.UpdateEngine.DataService.DataServiceReference;
using lornelix.UpdateEngine.DataService.Processes.Downloaders;
using lornelix.UpdateEngine.DataService.Processes.Processors;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DataServiceProxy = lornelix.UpdateEngine.DataService.DataServiceReference.DataService;

namespace lornelix.UpdateEngine.DataService
{
    /// <summary>
    /// The update engine's plugin: per data file type a Downloader asks the data services for new
    /// files (index, then verification of the files that failed), in the order of the configured
    /// servers, moving on to the next server while the current one is unreachable or behind; the
    /// files it downloads are loaded into the database by the DataFileProcessor, newest first. A pass
    /// runs every PassInterval on its own thread; every call carries the licence's LicenceId. It
    /// reports to its tab (DataServiceUpdater_Interface) with StatusMessage and NodeInformationMessage
    /// (a node per file type, and below it a node per file).
    /// </summary>
    public class DataServiceUpdater : UpdaterBase
    {
        /// <summary>
        /// Joins a file type and a file name into a node tag, so file "a.xml" of type "T" gets the
        /// tag "T:a.xml" and appears below the node "T".
        /// </summary>
        private const char TagSeparator = ':';

        private readonly Serilog.ILogger _logger = Serilog.Log.ForContext<DataServiceUpdater>();
        private readonly ILicence _licence;
        /// <summary>
        /// Handed on to DataAccessManager.LoadSettings; it is not checked for null here.
        /// </summary>
        private readonly Action<string, string> _applicationSessionLogger;
        /// <summary>
        /// One downloader per configured file type, in the order of the setting; LoadSettings
        /// disposes and rebuilds the list.
        /// </summary>
        private readonly List<Downloader> _downloaders = new List<Downloader>();
        /// <summary>
        /// Filled by Start with leftover files and by Downloader_DownloadComplete, and drained by
        /// ProcessFiles on the processor thread.
        /// </summary>
        private readonly DataServiceFileConcurrentCollection _files = new DataServiceFileConcurrentCollection();
        /// <summary>
        /// Auto-reset, so a Set made while the processor is busy stays signalled until its next
        /// wait, and a queued file is not missed.
        /// </summary>
        private readonly AutoResetEvent _filesWaiting = new AutoResetEvent(false);
        /// <summary>
        /// Starts signalled, meaning "not running"; Start resets it and Stop sets it, which ends
        /// both the pass thread's sleep and the processor's wait at once.
        /// </summary>
        private readonly ManualResetEvent _stopping = new ManualResetEvent(true);

        /// <summary>
        /// Each server is a primary address plus alternate addresses compared case-insensitively;
        /// only the primary is called here.
        /// </summary>
        private List<(string Uri, HashSet<string> AltUrls)> _dataServiceUrls;
        /// <summary>
        /// MaxResults is 100 when the setting gives no number for a type.
        /// </summary>
        private List<(string FileType, int MaxResults)> _fileTypes;
        private string _stateFolder;
        private string _downloadFolder;
        private string _failedFolder;
        private TimeSpan _passInterval;
        private TimeSpan _indexTimeout;
        private int _verifyLimit;
        private DataFileProcessor _processor;
        /// <summary>
        /// Shared by every index and verify call on the pass thread; Stop aborts it to break off a
        /// call in progress.
        /// </summary>
        private DataServiceProxy _indexService;
        private CancellationTokenSource _cancel;
        private Thread _passThread;
        private Thread _processThread;
        /// <summary>
        /// Path of the file being loaded, kept so that the error handler can find the file's node
        /// even after the processor has moved it.
        /// </summary>
        private string _processing;

        public DataServiceUpdater(ILicence licence, Action<string, string> applicationSessionLogger)
        {
            // A licence is required because every web call sends its LicenceId.
            _licence = licence ?? throw new ArgumentNullException(nameof(licence));
            _applicationSessionLogger = applicationSessionLogger;
        }

        public override string Name => "Data Service";

        public override string SortKey => "DataService";

        /// <summary>
        /// No instance is given; the tab type comes only from InterfaceType.
        /// </summary>
        public override UpdaterInterface Interface => null;

        public override Type InterfaceType => typeof(DataServiceUpdater_Interface);

        /// <summary>
        /// Reads the updater's settings; a parent window (the program's, none in the service) owns
        /// the database setup dialog that LoadSettings may show.
        /// </summary>
        public override void AcquireConfiguration(IWin32Window parent)
        {
            CheckDisposed();
            if (parent != null)
            {
                // Without a parent window the dialog owner stays as it was.
                DataAccessManager.DialogOwner = parent;
            }

            var settings = Properties.Settings.Default;
            // The generated service reference's address is used only when DataServiceUrls yields
            // no server.
            _dataServiceUrls = ParseDataServiceUrls(settings.DataServiceUrls, settings.UpdateEngine_DataService_DataServiceReference_DataService);
            _fileTypes = ParseDataFileTypes(settings.DataFileTypes);
            // With no file types there would be no downloaders and passes would do nothing, so
            // configuration fails at once.
            if (_fileTypes.Count == 0)
            {
                throw new ConfigurationErrorsException("No data file types are configured (setting DataFileTypes).");
            }
            var commonFolder = AssemblyHelpers.GetCommonApplicationDataDirectory();
            // An empty setting falls back to a subfolder of the common application data directory,
            // for example "...\State".
            _stateFolder = FolderOrDefault(settings.StateFolder, commonFolder, "State");
            _downloadFolder = FolderOrDefault(settings.DownloadFolder, commonFolder, "Downloads");
            _failedFolder = FolderOrDefault(settings.FailedFolder, commonFolder, "Failed");
            _passInterval = settings.PassInterval;
            _indexTimeout = settings.IndexTimeout;
            _verifyLimit = settings.VerifyLimit;
            _logger.Information("Data services {Urls}; file types {FileTypes}; state in {StateFolder}, downloads in {DownloadFolder}",
                _dataServiceUrls.Select(u => u.Uri), _fileTypes.Select(t => t.FileType), _stateFolder, _downloadFolder);
        }

        /// <summary>
        /// Loads the data access settings and makes a downloader per file type, which takes up its
        /// saved state (&lt;FileType&gt;.xml in the state folder).
        /// </summary>
        public override void LoadSettings()
        {
            CheckDisposed();
            var settings = Properties.Settings.Default;
            // By default the config file lies next to the executable, while the settings file lies
            // in common application data.
            var configFile = string.IsNullOrEmpty(settings.DataAccessConfigFile)
                ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DataAccessManagerConfig.xml")
                : settings.DataAccessConfigFile;
            var settingsFile = string.IsNullOrEmpty(settings.DataAccessSettingsFile)
                ? Path.Combine(AssemblyHelpers.GetCommonApplicationDataDirectory(), "DataAccessManagerSettings.xml")
                : settings.DataAccessSettingsFile;
            try
            {
                DataAccessManager.LoadSettings(new FileInfo(configFile), new FileInfo(settingsFile), DataAccessManagerMode.Updater, _applicationSessionLogger);
            }
            catch (Exception ex)
            {
                // A failure is logged, shown as status, raised as an updater error and rethrown,
                // so the downloaders are left as they were.
                _logger.Error(ex, "The database settings could not be loaded");
                SetStatus("The database settings could not be loaded: " + ex.Message);
                RaiseUpdaterError(new UpdaterErrorEventArgs(ex));
                throw;
            }

            // Disposes the downloaders of an earlier call so that a second LoadSettings does not
            // leave two sets running.
            DisposeDownloaders();
            _processor = new DataFileProcessor(_failedFolder);
            _processor.XmlSchemaUnknown += Processor_XmlSchemaUnknown;
            _processor.ProcessStarted += (s, e) => SetNode(FileTag(e.File), "Loading", false, false);
            // The last argument removes the file's node once it is loaded, and the message names
            // the processor's RowsWritten count.
            _processor.ProcessComplete += (s, e) => SetNode(FileTag(e.File), $"Loaded {_processor.RowsWritten} rows", false, true);
            _processor.ProcessError += Processor_ProcessError;

            foreach (var (fileType, maxResults) in _fileTypes)
            {
                // Each type downloads into its own subfolder named after the type; FileTag relies
                // on this to read a file's type from its folder.
                var downloader = new Downloader(fileType, maxResults, settings.CheckNextServerAfter, settings.MinimumCheckDelay, _stateFolder, Path.Combine(_downloadFolder, fileType))
                {
                    ProcessId = fileType
                };
                downloader.UpdateDataServiceUrls(_dataServiceUrls);
                downloader.DownloadStarted += (s, e) => SetNode(Tag(fileType, e.Name), "Downloading", false, false);
                downloader.DownloadComplete += Downloader_DownloadComplete;
                downloader.DownloadError += (s, e) =>
                {
                    // The node is marked as an error and kept, unlike a completed load, which
                    // removes its node.
                    SetNode(Tag(fileType, e.Name), "Download failed: " + e.DownloadError.Message, true, false);
                    RaiseUpdaterError(new UpdaterErrorEventArgs(e.DownloadError));
                };
                _downloaders.Add(downloader);
            }
        }

        public override void Start()
        {
            CheckDisposed();
            // A second Start while running does nothing.
            if (_passThread != null)
            {
                return;
            }
            // Must come before the threads start; _stopping begins signalled, and both loops would
            // otherwise exit at once.
            _stopping.Reset();
            _cancel = new CancellationTokenSource();
            _indexService = new DataServiceProxy();

            // Files downloaded before the last stop and not yet loaded.
            foreach (var (fileType, _) in _fileTypes)
            {
                var folder = Path.Combine(_downloadFolder, fileType);
                if (Directory.Exists(folder))
                {
                    foreach (var file in Directory.GetFiles(folder))
                    {
                        // Every file in the type's folder is queued, whatever its name.
                        _files.TryAdd(new DataServiceFile(file));
                    }
                }
            }

            foreach (var downloader in _downloaders)
            {
                downloader.Start();
            }
            // Background threads, so they do not keep the process alive if Stop is never called.
            _processThread = new Thread(ProcessFiles) { Name = "DataService processor", IsBackground = true };
            _processThread.Start();
            _passThread = new Thread(RunPasses) { Name = "DataService passes", IsBackground = true };
            _passThread.Start();
            SetStatus("Started");
        }

        /// <summary>
        /// Ends the passes (aborting a call in progress), lets each downloader finish the file it is
        /// on, and stops loading after the current file; what is left is taken up at the next start.
        /// </summary>
        public override void Stop()
        {
            if (_passThread == null)
            {
                return;
            }
            SetStatus("Stopping");
            _stopping.Set();
            _cancel.Cancel();
            // Waits 200 ms at a time and aborts the proxy on each round, because a pass can still
            // issue its verify call after the index call was aborted.
            while (!_passThread.Join(200))
            {
                _indexService.Abort();
            }
            // Downloaders are stopped only after the pass thread has ended, so no new
            // DownloadFiles call can reach them.
            foreach (var downloader in _downloaders)
            {
                downloader.Stop();
            }
            // Waits without a timeout: the processor ends after its current file, or sooner when
            // ProcessFile honours the cancelled token.
            _processThread.Join();
            _passThread = null;
            _processThread = null;
            _indexService.Dispose();
            _indexService = null;
            // A fresh token source and proxy are made by the next Start.
            _cancel.Dispose();
            SetStatus("Stopped");
        }

        protected override void DisposeManagedResources()
        {
            // Stop returns at once if the updater was never started.
            Stop();
            DisposeDownloaders();
            base.DisposeManagedResources();
        }

        private void DisposeDownloaders()
        {
            foreach (var downloader in _downloaders)
            {
                downloader.Dispose();
            }
            _downloaders.Clear();
        }

        private void RunPasses()
        {
            // The first pass runs at once; WaitOne(_passInterval) serves as the sleep between
            // passes and returns true when Stop sets _stopping, which ends the loop.
            do
            {
                try
                {
                    foreach (var downloader in _downloaders)
                    {
                        CheckServers(downloader);
                    }
                }
                catch (Exception ex)
                {
                    // Errors raised while stopping come from the abort or the cancel, so the
                    // thread just ends.
                    if (_stopping.WaitOne(0))
                    {
                        return;
                    }
                    _logger.Error(ex, "The pass over the data services failed");
                    RaiseUpdaterError(new UpdaterErrorEventArgs(ex));
                }
                // Also set after a failed pass, so the next check time is still shown.
                SetStatus($"Last checked at {DateTime.Now:T}; next check at {DateTime.Now.Add(_passInterval):T}");
            }
            while (!_stopping.WaitOne(_passInterval));
        }

        /// <summary>
        /// Asks the servers in turn, moving on while one fails or NeedsToCheckNextServer says so.
        /// </summary>
        private void CheckServers(Downloader downloader)
        {
            // Servers are asked in their configured order; the alternate addresses are not called
            // here, only handed to the downloaders.
            foreach (var (url, _) in _dataServiceUrls)
            {
                if (_stopping.WaitOne(0))
                {
                    return;
                }
                try
                {
                    SetStatus($"Checking {url} for {downloader.FileType} files");
                    var found = CheckServer(downloader, url);
                    SetNode(downloader.FileType, $"{url} checked at {DateTime.Now:T}: {found} new files", false, false);
                    // The loop goes on to the next server only while the downloader asks for it;
                    // after the last server it simply ends.
                    if (!downloader.NeedsToCheckNextServer(url))
                    {
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // A call aborted by Stop lands here and is not reported.
                    if (_stopping.WaitOne(0))
                    {
                        return;
                    }
                    _logger.Warning(ex, "{FileType}: {Url} could not be checked", downloader.FileType, url);
                    SetNode(downloader.FileType, $"{url} could not be checked: {ex.Message}", true, false);
                    RaiseUpdaterError(new UpdaterErrorEventArgs(ex));
                }
            }
        }

        private int CheckServer(Downloader downloader, string url)
        {
            // The shared proxy is pointed at each server in turn; an IndexTimeout of 30 s becomes
            // 30000 ms.
            _indexService.Url = url;
            _indexService.Timeout = (int)_indexTimeout.TotalMilliseconds;
            var found = 0;
            // A null request skips the index call, but the verify call below still runs.
            var request = downloader.GetIndexRequest(url);
            if (request != null)
            {
                // The request goes as a one-element array, followed by the licence id.
                var index = (DataFileSet)HttpEngine.CallWebService(_indexService, nameof(DataServiceProxy.GetIndexBZip2),
                    new object[] { new[] { request }, _licence.LicenceId }, false);
                // Counts the files the index lists, not the files actually downloaded; verified
                // files are not counted.
                found = index.Files.Count;
                downloader.DownloadFiles(url, index);
            }
            // At most _verifyLimit files go into one verify request.
            var verify = downloader.GetVerifyRequest(url, _verifyLimit);
            if (verify.Files.Count > 0)
            {
                var verified = (DataFileSet)HttpEngine.CallWebService(_indexService, nameof(DataServiceProxy.VerifyFilesBZip2),
                    new object[] { verify, _licence.LicenceId }, false);
                downloader.DownloadFiles(url, verified);
            }
            return found;
        }

        private void Downloader_DownloadComplete(object sender, DownloadEventArgs e)
        {
            var downloader = (Downloader)sender;
            SetNode(Tag(downloader.FileType, e.Name), "Downloaded", false, false);
            // Only the first file's local path of the download is queued.
            _files.TryAdd(new DataServiceFile(e.DownloadFile.Files[0].LocalFileName));
            _filesWaiting.Set();
        }

        private void ProcessFiles()
        {
            // WaitAny wakes on either a stop or a new file; the loop condition then decides
            // whether to end.
            var waitHandles = new WaitHandle[] { _stopping, _filesWaiting };
            while (!_stopping.WaitOne(0))
            {
                // An empty queue puts the thread to sleep until something is queued or Stop is
                // called.
                if (!_files.TryTake(out var file))
                {
                    WaitHandle.WaitAny(waitHandles);
                    continue;
                }
                try
                {
                    // Set before ProcessFile so that the processor's events can refer to the
                    // current file.
                    _processing = file.FilePath;
                    _processor.ProcessFile(file.FilePath, _cancel.Token);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation from Stop ends the thread.
                    return;
                }
                catch (Exception ex)
                {
                    // Any other failure is reported, and the loop moves on to the next queued
                    // file.
                    _logger.Error(ex, "{File} could not be processed", file.FilePath);
                    RaiseUpdaterError(new UpdaterErrorEventArgs(ex));
                }
            }
        }

        /// <summary>
        /// e.File is where the file is now: in the failed-file folder, or still in its download folder.
        /// </summary>
        private void Processor_ProcessError(object sender, ProcessErrorEventArgs e)
        {
            // A path different from _processing means the processor moved the file, so the message
            // names the folder it now lies in.
            var where = e.File == _processing ? string.Empty : $" (moved to {Path.GetDirectoryName(e.File)})";
            // The tag is built from _processing, not e.File, so it matches the node made at
            // ProcessStarted; a moved file's folder would give a different type.
            SetNode(FileTag(_processing), $"Failed to load: {e.ProcessError.Message}{where}", true, false);
            RaiseUpdaterError(new UpdaterErrorEventArgs(e.ProcessError));
        }

        /// <summary>
        /// Asks the servers in turn for the file type's schema and hands the first to the processor.
        /// </summary>
        private void Processor_XmlSchemaUnknown(object sender, XmlSchemaUnknownEventArgs e)
        {
            // Uses its own proxy, so the shared _indexService is not re-pointed under the pass
            // thread.
            using (var service = new DataServiceProxy())
            {
                foreach (var (url, _) in _dataServiceUrls)
                {
                    try
                    {
                        service.Url = url;
                        service.Timeout = (int)_indexTimeout.TotalMilliseconds;
                        var schemas = (string[])HttpEngine.CallWebService(service, nameof(DataServiceProxy.GetSchemaBZip2),
                            new object[] { new[] { e.FileType }, _licence.LicenceId }, false);
                        // A null, empty or blank reply moves on to the next server; if no server
                        // answers, the handler returns without adding a schema.
                        if (schemas != null && schemas.Length > 0 && !string.IsNullOrEmpty(schemas[0]))
                        {
                            _processor.AddSchema(e.FileType, schemas[0]);
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A server that fails is only logged, and the next one is tried.
                        _logger.Warning(ex, "The schema of {FileType} could not be had from {Url}", e.FileType, url);
                    }
                }
            }
        }

        private void SetStatus(string status)
        {
            RaiseUpdaterMessage(new UpdaterMessageEventArgs(new StatusMessage(this, status)));
        }

        private void SetNode(string tag, string information, bool error, bool remove)
        {
            // With remove true the node is taken off the tab once it has shown the message.
            RaiseUpdaterMessage(new UpdaterMessageEventArgs(new NodeInformationMessage(this, tag, information, error, remove)));
        }

        /// <summary>
        /// The node of a file below the node of its type: the parts joined with the tab's separator,
        /// leaving out empty parts so that a tag never ends with it.
        /// </summary>
        private static string Tag(params string[] parts) =>
            string.Join(TagSeparator.ToString(), parts.Where(p => !string.IsNullOrEmpty(p)));

        /// <summary>
        /// A downloaded file's node: its type is the name of the folder it lies in.
        /// </summary>
        private static string FileTag(string filePath) => Tag(DataFileProcessor.FileTypeOf(filePath), Path.GetFileName(filePath));

        /// <summary>
        /// Parses "s1|s1b; s2" into [(s1, {s1b}), (s2, {})]: ';' separates servers, '|' separates a
        /// primary from its alternates, and addresses are trimmed. Entries that are blank become
        /// nothing, and when no server remains the list holds only defaultUrl.
        /// </summary>
        internal static List<(string Uri, HashSet<string> AltUrls)> ParseDataServiceUrls(string urls, string defaultUrl)
        {
            var result = new List<(string Uri, HashSet<string> AltUrls)>();
            foreach (var server in (urls ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var addresses = server.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Select(a => a.Trim()).Where(a => a.Length > 0).ToList();
                if (addresses.Count > 0)
                {
                    result.Add((addresses[0], new HashSet<string>(addresses.Skip(1), StringComparer.OrdinalIgnoreCase)));
                }
            }
            if (result.Count == 0)
            {
                result.Add((defaultUrl, new HashSet<string>(StringComparer.OrdinalIgnoreCase)));
            }
            return result;
        }

        /// <summary>
        /// Parses "A=50; B" into [(A, 50), (B, 100)]. A part after a second '=' is ignored, a
        /// repeated type yields a second entry, and a non-numeric count makes int.Parse throw
        /// FormatException.
        /// </summary>
        internal static List<(string FileType, int MaxResults)> ParseDataFileTypes(string fileTypes)
        {
            var result = new List<(string FileType, int MaxResults)>();
            foreach (var entry in (fileTypes ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = entry.Split('=');
                var fileType = parts[0].Trim();
                if (fileType.Length > 0)
                {
                    // Parsed with the invariant culture, so the result does not depend on the
                    // machine's regional settings.
                    result.Add((fileType, parts.Length > 1 ? int.Parse(parts[1].Trim(), System.Globalization.CultureInfo.InvariantCulture) : 100));
                }
            }
            return result;
        }

        /// <summary>
        /// A null or empty setting gives commonFolder\name; any other value is used as given.
        /// </summary>
        private static string FolderOrDefault(string setting, string commonFolder, string name) =>
            string.IsNullOrEmpty(setting) ? Path.Combine(commonFolder, name) : setting;
    }
}
