/*
 * Writes log entries as single lines to text files in a per-company, per-executable folder under
 * the common application data directory, and keeps that folder's total size in check. The
 * constructor creates the folder, names the first file and writes its header. Each LogMessage call
 * formats one line and appends it through a single cached, auto-flushing StreamWriter while
 * holding a mutex, then may start a background clean-up thread. Every path lookup through
 * FullPathToLogFile can roll over to a new file with a fresh header when the current file is too
 * large or the date has changed. Size limits and the check interval come from app settings, are
 * read once and cached, and fall back to defaults when missing or unparsable.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using lornelix.Diagnostics;

namespace lornelix.Utilities.Logging
{
    public class TextLogger : InnerLogger, IDisposable
    {
        #region - CONSTANTS -
        
        private const string KEY_MAX_LOGFILE_SIZE_BYTES = "MAX_LOGFILE_SIZE_BYTES";
        private const string LOG_DETAILS_SEPERATOR = " # ";
        private const long DEFAULT_MAX_LOGFILE_SIZE_BYTES = 5242880; //5MB
        private const int MIN_LOGFILE_PARTS = 1;
        /// <summary>
        /// The part counter advances modulo this value, so part 98 is followed by part 0 rather
        /// than 99.
        /// </summary>
        private const int MAX_LOGFILE_PARTS = 99;

        private const string KEY_MAX_DIRECTORY_SIZE_BYTES = "MAX_DIRECTORY_SIZE_BYTES";
        private const long DEFAULT_MAX_DIRECTORY_SIZE_BYTES = 104857600; //100MB
        /// <summary>
        /// With the default 100MB limit, deletion stops once the folder is at or below 70% of it,
        /// which is 73,400,320 bytes.
        /// </summary>
        private const int CLEAN_UP_DIRECTORY_SIZE_PERCENTAGE = 70;

        private const string KEY_INTERVAL_BETWEEN_CLEANUP_CHECKS_MINUTES = "INTERVAL_BETWEEN_CLEANUP_CHECKS_MINUTES";
        private const int DEFAULT_INTERVAL_BETWEEN_CLEANUP_CHECKS_MINUTES = 5;

        private const string SEARCH_PATTERN_ALL_FILES = "*.*";

        #endregion

        #region - VARIABLES -

        /// <summary>
        /// Set when a clean-up thread is started; cleared by that thread's finally block, or by
        /// Threaded_CheckAndCleanUp once the thread has finished or been aborted.
        /// </summary>
        private bool _InCleanUp;
        private DateTime _LastCleanUpStarted = DateTime.MinValue;
        private Thread _CleanUpThread;
        private readonly object _CleanUpThreadLock = new Object();
        private DateTime _NextCleanUpCheck = DateTime.MinValue;
        /// <summary>
        /// TimeSpan.MinValue here, and -1 in the two size fields below, mean the setting has not
        /// been read from configuration yet.
        /// </summary>
        private TimeSpan _IntervalBetweenCleanUpChecks = TimeSpan.MinValue;
        private long _MaxDirectorySizeBytes = -1;
        /// <summary>
        /// Starts at 1 and is reset to 1 whenever the date changes; it appears as two digits in the
        /// file name.
        /// </summary>
        private int _CurrentLogFilePart = 1;
        private long _MaxLogFileSizeBytes = -1;
        private readonly string _ProcessName = string.Empty;
        /// <summary>
        /// The day the current file belongs to, compared with today on every path lookup.
        /// </summary>
        private DateTime _CurrentLogDate = DateTime.Today;
        /// <summary>
        /// Serialises writes and clean-up between threads. An unnamed Mutex is local to this
        /// process, and the owning thread can re-acquire it, which the nested writes from rollover
        /// and clean-up rely on.
        /// </summary>
        private readonly Mutex _FileAccessMutex = new Mutex();
        private readonly int _ProcessID;

        #endregion

        #region - LIFECYLE -

        #region - CONSTRUCTORS -

        /// <summary>
        /// The order matters: the directory and process ID must be set before GenerateLogFileName
        /// runs, and the name must exist before WriteLogFileHeader resolves the path.
        /// writeOutPreLogs is called last, after the header is in place.
        /// </summary>
        public TextLogger()
        {
            LogFileDirectory = LogFolder;
            _ProcessName = Process.GetCurrentProcess().ProcessName;

            Directory.CreateDirectory(LogFileDirectory);
            _ProcessID = Process.GetCurrentProcess().Id;
            LogFileName = GenerateLogFileName();
            WriteLogFileHeader();
            writeOutPreLogs();
        }


        #endregion

        #endregion

        #region - PROPERTIES -

        #region - PUBLIC PROPERTIES -

        /// <summary>
        /// The company name comes from the entry assembly's AssemblyCompanyAttribute, or from the
        /// executing assembly when there is no entry assembly. A fixed default is used when the
        /// attribute is missing or empty. The result has the form
        /// CommonApplicationData\Company\Logs\ProcessName.
        /// </summary>
        public static string LogFolder
        {
            get
            {
                string companyName = null;
                object[] attributes =
                    (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetCustomAttributes(
                        typeof (AssemblyCompanyAttribute), false);
                if (attributes.Length > 0)
                {
                    companyName = ((AssemblyCompanyAttribute) attributes[0]).Company;
                }
                if (string.IsNullOrEmpty(companyName))
                {
                    companyName = "LorneLix";
                }
                var exeName = Process.GetCurrentProcess().ProcessName;
                return string.Format(CultureInfo.InvariantCulture, "{0}\\{1}\\Logs\\{2}",
                                     Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                     companyName, exeName);
            }
        }

        public string LogFileDirectory;
        /// <summary>
        /// This is replaced on every rollover. The path property and GetFileStream both use it, so
        /// changing it from outside only takes effect once the cached writer has been closed.
        /// </summary>
        public string LogFileName;

        #endregion

        #region - PRIVATE PROPERTIES -

        /// <summary>
        /// Reads a whole number of minutes on first access. A value that is not an integer lands in
        /// the catch block and gives the 5-minute default. TimeSpan normalises minutes, so a
        /// setting of 90 gives 1 hour 30 minutes.
        /// </summary>
        TimeSpan IntervalBetweenCleanUpChecks
        {
            get
            {
                if (_IntervalBetweenCleanUpChecks == TimeSpan.MinValue)
                {
                    try
                    {
                        var strIntervalBetweenCleanUpChecksMinutes =
                            ConfigurationManager.AppSettings.Get(KEY_INTERVAL_BETWEEN_CLEANUP_CHECKS_MINUTES);
                        if (!string.IsNullOrEmpty(strIntervalBetweenCleanUpChecksMinutes))
                        {
                            var intervalBetweenCleanUpChecksMinutes = int.Parse(strIntervalBetweenCleanUpChecksMinutes);
                            _IntervalBetweenCleanUpChecks = new TimeSpan(0, intervalBetweenCleanUpChecksMinutes, 0);
                        }
                        else
                        {
                            _IntervalBetweenCleanUpChecks = new TimeSpan(0, DEFAULT_INTERVAL_BETWEEN_CLEANUP_CHECKS_MINUTES, 0);
                        }
                    }
                    catch (Exception)
                    {
                        _IntervalBetweenCleanUpChecks = new TimeSpan(0, DEFAULT_INTERVAL_BETWEEN_CLEANUP_CHECKS_MINUTES, 0);
                    }
                }
                return _IntervalBetweenCleanUpChecks;
            }
        }


        /// <summary>
        /// Parsed with the current culture, unlike the file size limit below. A configured negative
        /// value leaves the field below zero, so the setting is read again on every access.
        /// </summary>
        private long MaxDirectorySizeBytes
        {
            get
            {
                if (_MaxDirectorySizeBytes < 0)
                {
                    try
                    {
                        var strMaxDirectorySizeBytes =
                            ConfigurationManager.AppSettings.Get(KEY_MAX_DIRECTORY_SIZE_BYTES);
                        if (!string.IsNullOrEmpty(strMaxDirectorySizeBytes))
                        {
                            _MaxDirectorySizeBytes = long.Parse(strMaxDirectorySizeBytes);
                        }
                        else
                        {
                            _MaxDirectorySizeBytes = DEFAULT_MAX_DIRECTORY_SIZE_BYTES;
                        }
                    }
                    catch (Exception)
                    {
                        _MaxDirectorySizeBytes = DEFAULT_MAX_DIRECTORY_SIZE_BYTES;
                    }
                }
                return _MaxDirectorySizeBytes;
            }
        }

        /// <summary>
        /// Parsed with the invariant culture; an empty setting or a parse failure gives 5,242,880
        /// bytes.
        /// </summary>
        long MaxLogFileSizeBytes
        {
            get
            {
                if (_MaxLogFileSizeBytes < 0)
                {
                    try
                    {
                        var strMaxLogFileSizeBytes =
                            ConfigurationManager.AppSettings.Get(KEY_MAX_LOGFILE_SIZE_BYTES);
                        if (!string.IsNullOrEmpty(strMaxLogFileSizeBytes))
                        {
                            _MaxLogFileSizeBytes = long.Parse(strMaxLogFileSizeBytes, CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            _MaxLogFileSizeBytes = DEFAULT_MAX_LOGFILE_SIZE_BYTES;
                        }
                    }
                    catch (Exception)
                    {
                        _MaxLogFileSizeBytes = DEFAULT_MAX_LOGFILE_SIZE_BYTES;
                    }
                }
                return _MaxLogFileSizeBytes;
            }
        }

        /// <summary>
        /// The getter has side effects. It checks the size first, then the date, and either check
        /// can generate a new name and write a header. That header write calls WriteLineToLogFile,
        /// which comes back here. The recursion ends because the new file does not exist yet and
        /// the date already matches.
        /// </summary>
        string FullPathToLogFile
        {
            get
            {
                var fullPathToLogFile = string.Format(CultureInfo.InvariantCulture, "{0}\\{1}", LogFileDirectory,
                                                      LogFileName);

                if (File.Exists(fullPathToLogFile) && new FileInfo(fullPathToLogFile).Length > MaxLogFileSizeBytes)
                {
                    // For example, part 1 exceeding the limit becomes part 2. The new name also
                    // carries the current time, so it differs from the old one even after the
                    // counter wraps.
                    _CurrentLogFilePart = (_CurrentLogFilePart + 1)%MAX_LOGFILE_PARTS;
                    LogFileName = GenerateLogFileName();
                    WriteLogFileHeader();
                }

                // On the first lookup after midnight, the part number goes back to 1 and the new
                // file is named with the new date.
                if (_CurrentLogDate != DateTime.Today)
                {
                    _CurrentLogDate = DateTime.Today;
                    _CurrentLogFilePart = 1;
                    LogFileName = GenerateLogFileName();
                    WriteLogFileHeader();
                }
                return string.Format(CultureInfo.InvariantCulture, "{0}\\{1}", LogFileDirectory,
                                     LogFileName);
            }
        }
        
        private static string LogEntryAffix
        {
            get
            {
                // Produces local time to hundredths followed by the separator, for example
                // "14:05:09.37 # ".
                return string.Format("{0:HH:mm:ss.ff} # ", DateTime.Now);
            }
        }

        #endregion

        #endregion

        #region - METHODS -

        #region - PRIVATE METHODS -

        /// <summary>
        /// Sums the file lengths in all subfolders. An overflow in the checked addition, or an
        /// access error, returns long.MaxValue so the caller treats the folder as over its limit. A
        /// missing directory is rethrown instead.
        /// </summary>
        private static long GetDirectorySize(string directory)
        {
            try
            {
                long size = 0;

                var directoryInfo = new DirectoryInfo(directory);
                foreach (var fileInDirectory in directoryInfo.GetFiles(SEARCH_PATTERN_ALL_FILES, SearchOption.AllDirectories))
                {
                    size = checked(size + fileInDirectory.Length);
                }
                return size;
            }
            catch (DirectoryNotFoundException)
            {
                throw;
            }
            catch (Exception)
            {
                //pretend it's too big
                return long.MaxValue;
            }
        }


        /// <summary>
        /// Null entries sort first; otherwise files are ordered by ascending last write time, so
        /// the oldest come first.
        /// </summary>
        private int CompareFileInfoByLastModified(FileInfo a, FileInfo b)
        {
            if (a == null && b == null) return 0;
            if (a == null) return -1;
            if (b == null) return 1;

            return a.LastWriteTime.CompareTo(b.LastWriteTime);
        }

        /// <summary>
        /// A missing folder never needs clean-up. Otherwise the check uses &gt;=, so a folder
        /// exactly at the limit is cleaned.
        /// </summary>
        private static bool IsCleanUpNecessary(string directoryToCheckPath, long maxSize)
        {
            var directoryInfo = new DirectoryInfo(directoryToCheckPath);
            if (directoryInfo.Exists)
            {
                var currentSize = GetDirectorySize(directoryToCheckPath);

                return currentSize >= maxSize;
            }
            return false;
        }

        /// <summary>
        /// Validates its arguments and lists every file in the tree, oldest first. It deletes files
        /// one by one until the running total reaches the target share of maxSize, and returns the
        /// deleted files; the list is empty when the folder is under the limit.
        /// </summary>
        List<FileInfo> CleanUp(string directoryToCleanUp, long maxSize, int targetPercentOfMax)
        {
            if (!Directory.Exists(directoryToCleanUp))
            {
                throw new ArgumentException(string.Format("directoryToCleanUp does not exist. Directory: {0}", directoryToCleanUp), "directoryToCleanUp");
            }

            if (maxSize <= 0)
            {
                throw new ArgumentException(string.Format("targetPercentOfMax must be between > 0. Actual Value: {0}", maxSize), "maxSize");
            }

            if (targetPercentOfMax < 1 || targetPercentOfMax > 100)
            {
                throw new ArgumentException(string.Format("targetPercentOfMax must be between 1 - 100. Actual Value: {0}", targetPercentOfMax), "targetPercentOfMax");
            }

            var directoryInfoOfNamespace = new DirectoryInfo(directoryToCleanUp);

            if (directoryInfoOfNamespace.Exists)
            {
                var deleted = new List<FileInfo>();
                var filesInDirectory = new List<FileInfo>();

                foreach (var fileInDirectoryInfo in directoryInfoOfNamespace.GetFiles(SEARCH_PATTERN_ALL_FILES, SearchOption.AllDirectories))
                {
                    filesInDirectory.Add(fileInDirectoryInfo);
                }

                filesInDirectory.Sort(CompareFileInfoByLastModified);

                // Measured again here because the size may have changed since IsCleanUpNecessary
                // ran.
                var currentSize = GetDirectorySize(directoryToCleanUp);

                if (currentSize >= maxSize)
                {
                    foreach(var file in filesInDirectory)
                    {
                        try
                        {
                            file.Delete();
                            // A file is counted only if it has actually disappeared, so the
                            // running total drops only for real deletions.
                            if (!File.Exists(file.FullName))
                            {
                                deleted.Add(file);
                                currentSize -= file.Length;

                                // With maxSize 104,857,600 and 70 percent, the loop stops once
                                // currentSize is at most 73,400,320.
                                if (currentSize <= targetPercentOfMax/100d*maxSize)
                                {
                                    break;
                                }
                            }
                        }
                        catch(Exception)
                        {
                            //for instance, another process may have the file open.  It's fine if we can't delete.
                        }
                    }


                }
                return deleted;
            }
            throw new ArgumentException(string.Format("directoryToCleanUp does not exist. Directory: {0}", directoryToCleanUp), "directoryToCleanUp");
        }

        /// <summary>
        /// Runs on the background thread and holds the file mutex for the whole run, so no log line
        /// is written while files are being deleted. Its own report line re-enters the mutex on the
        /// same thread.
        /// </summary>
        void CheckAndCleanUp()
        {
            _FileAccessMutex.WaitOne();

            try
            {
                // The interval is checked again here because the thread may start just as another
                // run finishes and moves the next check time.
                if (DateTime.Now > _NextCleanUpCheck)
                {
                    if (IsCleanUpNecessary(LogFileDirectory, MaxDirectorySizeBytes))
                    {
                        var deleted = CleanUp(LogFileDirectory, MaxDirectorySizeBytes, CLEAN_UP_DIRECTORY_SIZE_PERCENTAGE);
                        if (deleted.Count > 0)
                        {
                            WriteLineToLogFile(string.Format("{0} {1} files deleted as part of directory size management.", LogEntryAffix, deleted.Count));
                        }
                    }
                    // The next check is scheduled whether or not anything was deleted.
                    _NextCleanUpCheck = DateTime.Now.Add(IntervalBetweenCleanUpChecks);
                }
            }
            catch (ThreadAbortException)
            {
                WriteLineToLogFile(string.Format("{0} Clean up thread being aborted, probably took too long. Started: {1}.", LogEntryAffix, _LastCleanUpStarted));
            }
            catch (Exception)
            {
                // A failed clean-up must not end the process; the next message starts another check.
            }
            finally
            {
                _InCleanUp = false;
                _FileAccessMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Called after every message, under a lock so only one caller decides at a time. If a run
        /// is flagged, the caller waits up to one second for it. A run that is still going after a
        /// full check interval is aborted. A new thread starts only when no run is active and the
        /// next check time has passed.
        /// </summary>
        void Threaded_CheckAndCleanUp()
        {
            lock (_CleanUpThreadLock)
            {
                if (_InCleanUp)
                {
                    if (_CleanUpThread != null)
                    {
                        // This join can block the logging caller for up to 1000 ms.
                        if (!_CleanUpThread.Join(1000))
                        {
                            if (DateTime.Now.Subtract(_LastCleanUpStarted) >= IntervalBetweenCleanUpChecks)
                            {
                                //clean up has been going on for too long, abort.
                                _CleanUpThread.Abort();
                                _InCleanUp = false;
                            }
                        }
                        else
                        {
                            _InCleanUp = false;
                        }
                    }
                    else
                    {
                        _InCleanUp = false;
                    }
                }
                if (!_InCleanUp && DateTime.Now > _NextCleanUpCheck)
                {
                    _CleanUpThread = new Thread(CheckAndCleanUp);
                    _InCleanUp = true;
                    _LastCleanUpStarted = DateTime.Now;
                    _CleanUpThread.Start();     
                }
            }
        }

        

        /// <summary>
        /// Writes the newline before the text, so each entry starts on its own line and the file
        /// does not end with a newline. The path lookup inside the mutex can roll the file over
        /// before the line is written.
        /// </summary>
        private void WriteLineToLogFile(string line)
        {
            _FileAccessMutex.WaitOne();
            try
            {
                var stream = GetFileStream(FullPathToLogFile);
                stream.Write(Environment.NewLine);
                stream.Write(line);
            }
            catch
            {
                throw;
            }
            finally
            {
                _FileAccessMutex.ReleaseMutex();
            }
        }

        private StreamWriter _logWriter;
        /// <summary>
        /// The location is only used when no writer is cached; WriteLogFileHeader drops the writer
        /// so that the next call opens the new file. With AutoFlush set, every Write is flushed, so
        /// CurrentLog can read entries straight away.
        /// </summary>
        private StreamWriter GetFileStream(string location)
        {
            if (_logWriter == null)
            {
                if (!File.Exists(location))
                {
                    _logWriter = new StreamWriter(location);
                }
                else
                {
                    _logWriter = File.AppendText(location);
                }
                _logWriter.AutoFlush = true;
            }
            return _logWriter;
        }

        private string GenerateLogFileName()
        {
            // The file name has the form yyyyMMdd_HHmmss_PID_PP.txt. For example, process 4321 on
            // part 1 ends with _04321_01.txt. The date comes from _CurrentLogDate and the time
            // from the clock.
            return string.Format(CultureInfo.InvariantCulture, "{0:yyyyMMdd}_{1:HHmmss}_{2:00000}_{3:00}.txt", _CurrentLogDate, DateTime.Now, _ProcessID, _CurrentLogFilePart);
        }

        /// <summary>
        /// Closes the current writer first, so the separator line written next opens a file at the
        /// newly generated name.
        /// </summary>
        private void WriteLogFileHeader()
        {
            if (_logWriter != null)
            {
                _logWriter.Close();
                _logWriter = null;
            }

            const string SEPARATOR = "************************************";
            WriteLineToLogFile(SEPARATOR);
            WriteLineToLogFile("LOG FILE FOR " + _ProcessName);
            WriteLineToLogFile(_CurrentLogDate.ToString("dddd dd MMMM yyyy", CultureInfo.InvariantCulture));

            // Each entry in GLog.SessionInfo becomes its own header line.
            foreach (var info in GLog.SessionInfo)
            {
                WriteLineToLogFile(info);
            }

            WriteLineToLogFile(SEPARATOR);
        }

        /// <summary>
        /// Builds "time # priority # thread # text". Every Environment.NewLine in the text is
        /// replaced with a tab, so one entry stays on one line; for example, thread 12 gives
        /// "14:05:09.37 # &lt;priority&gt; # 12 # text".
        /// </summary>
        protected static string CreateTextToWrite(string s, LogPriority priority, int ThreadName)
        {
            var sToWrite = new StringBuilder(string.Empty);

            sToWrite.Append(LogEntryAffix);
            sToWrite.Append(priority);
            sToWrite.Append(LOG_DETAILS_SEPERATOR);
            sToWrite.Append(ThreadName);
            sToWrite.Append(LOG_DETAILS_SEPERATOR);
            sToWrite.Append(s.Replace(Environment.NewLine, "\t"));

            return sToWrite.ToString();
        }

        /// <summary>
        /// Joins the exception type, message and stack trace with newlines, which the overload
        /// above turns into tabs.
        /// </summary>
        protected static string CreateTextToWrite(Exception ex, LogPriority priority, int threadName)
        {
            var logText = new StringBuilder(string.Empty);

            logText.Append(ex.GetType() + Environment.NewLine);
            logText.Append(ex.Message + Environment.NewLine);
            logText.Append(ex.StackTrace);

            return CreateTextToWrite(logText.ToString(), priority, threadName);
        }

        #endregion

        #region - PUBLIC METHODS -

        #region - IMPLEMENTED -

        /// <summary>
        /// When an exception is attached, it is logged instead of the message text. The clean-up
        /// check runs after the line has been written.
        /// </summary>
        public override void LogMessage(LogMessage message)
        {
            if (message.Exception == null)
            {
                WriteLineToLogFile(CreateTextToWrite(message.Message, message.Priority, message.ThreadID));
            }
            else
            {
                WriteLineToLogFile(CreateTextToWrite(message.Exception, message.Priority, message.ThreadID));
            }
            Threaded_CheckAndCleanUp();
        }

        /// <summary>
        /// Opens the file with FileShare.ReadWrite so it can be read while the cached writer holds
        /// it open. The path lookup can roll the file over first, in which case only the new header
        /// is returned.
        /// </summary>
        public override string CurrentLog()
        {
            if (File.Exists(FullPathToLogFile))
            {
                //Read from one log file
                string log;
                using (var sr = new StreamReader(new FileStream(FullPathToLogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    log = sr.ReadToEnd();
                }
                return log;
            }
            return string.Empty;
        }

        public override string PrintLogAndReturnFile()
        {
            // Resolving the path here can also trigger a rollover and write a new header.
            return FullPathToLogFile;
        }

        #region - IDispose -
        bool disposed;

        /// <summary>
        /// The disposed flag makes repeated calls do nothing; only the cached writer is released
        /// here.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing && (_logWriter != null))
                {
                    _logWriter.Close();
                    _logWriter.Dispose();  
                }
            }
            disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion


        #endregion


        #endregion

        #endregion
    }
}
