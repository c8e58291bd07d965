/*
 * Configures the process-wide Serilog logger to write a compact JSON log and a separate
 * errors-only log, each under the shared Logs directory. SetupLogging must run first: it sets
 * Version, SessionLogger and the per-session file prefix that CurrentLogFile searches by. Header
 * entries are collected in ApplicationSessionLogger, and GetFileHeader builds the header text from
 * them each time a log file is opened. When compression is on, gzip hooks run before the header
 * writer, and smaller size limits give more files under the same total budget.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Serilog;
using Serilog.Formatting.Compact;
using Serilog.Formatting.Json;
using Serilog.Sinks.File.GZip;
using Serilog.Sinks.File.Header;
using Serilog.Sinks.File;
using System.IO.Compression;
using LorneLix.Core;

namespace LorneLix.Desktop
{
    public partial class Logging
    {
        public static string Version { get; set; }

        public static string CurrentLogFile
        {
            get
            {
                try
                {
                    // The prefix embeds this session's product, start time and process id, so only
                    // files created by the current SetupLogging call match. Any IO error,
                    // including a missing directory, returns null.
                    var currentLogFile = Directory.GetFiles(GetLogsDirectory(), LogFilePrefix + "_Log*.*").OrderByDescending(f => f).FirstOrDefault();
                    return currentLogFile;
                }
                catch
                {
                }
                return null;
            }
        }

        public static ApplicationSessionLogger SessionLogger { get; private set; }

        /// <summary>
        /// This stays null until SetupLogging runs. It holds the product name, the UTC start time
        /// as yyyyMMdd_HHmmss and the process id, joined by underscores.
        /// </summary>
        private static string LogFilePrefix;

        public class ApplicationSessionLogger
        {
            private readonly IDictionary<string, string> LogFileHeaders = new Dictionary<string, string>();

            public ApplicationSessionLogger(string productName)
            {
                ProductName = productName;
            }

            public string ProductName { get; }

            /// <summary>
            /// A repeated key overwrites its earlier value, so the header has one line per key.
            /// During SetupLogging the Information call goes to whatever Log.Logger was before the
            /// new logger is assigned.
            /// </summary>
            public void AddLogFileHeader(string key, string value)
            {
                if (LogFileHeaders.ContainsKey(key))
                {
                    LogFileHeaders[key] = value;
                }
                else
                {
                    LogFileHeaders.Add(key, value);
                }

                Log.Information("{Key}: {Value}", key, value);
            }

            /// <summary>
            /// This is called through a delegate by the header writer, so the timestamp and entries
            /// reflect the moment each file is opened. On any exception it returns an empty header
            /// rather than failing the file write.
            /// </summary>
            public string GetFileHeader()
            {
                try
                {
                    var lines = new List<string>();
                    lines.Add("************************************");
                    lines.Add("LOG FILE FOR " + ProductName);
                    lines.Add(DateTimeOffset.Now.ToString());
                    lines.AddRange(LogFileHeaders.Select(l => l.Key + ": " + l.Value));
                    lines.Add("************************************");


                    return string.Join(Environment.NewLine, lines);
                }
                catch (Exception)
                {
                    //swallow
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Takes the product and version from the entry assembly helpers and passes them to the
        /// main overload.
        /// </summary>
        public static IDisposable SetupLogging(bool compressLogs = true, Func<LoggerConfiguration, LoggerConfiguration> customise = null)
        {
            var productName = AssemblyHelpers.GetProduct();
            var version = AssemblyHelpers.GetVersion();

            return SetupLogging(productName, version, compressLogs, customise);
        }

        public static IDisposable SetupLogging(string productName, string version, bool compressLogs, Func<LoggerConfiguration, LoggerConfiguration> customise = null)
        {
            Version = version;

            SessionLogger = new ApplicationSessionLogger(productName);

            LogFilePrefix = string.Format("{0}_{1:yyyyMMdd_HHmmss}_{2}", productName, DateTimeOffset.UtcNow, Process.GetCurrentProcess().Id);

            SessionLogger.AddLogFileHeader("ApplicationVersionInfo", $"Running {productName} v{version}");

            SessionLogger.AddLogFileHeader("CommandLine", Environment.CommandLine ?? "");

            // The doubling happens after serialisation, so both the Information event and the file
            // header carry the JSON with doubled braces.
            var environmentString = Newtonsoft.Json.JsonConvert.SerializeObject(EnvironmentAnalyticsDto.Instance.Value, Newtonsoft.Json.Formatting.Indented, new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.None
            }).Replace("{", "{{").Replace("}", "}}"); // Need to ensure no CurlyBraces end up in the message

            SessionLogger.AddLogFileHeader("Environment", environmentString ?? "");

            SessionLogger.AddLogFileHeader("Process Id", string.Format("{0}", Process.GetCurrentProcess().Id));

            var logFilename = LogFilePrefix + "_Log.txt";
            var errorLogFilename = LogFilePrefix + "_Errors.txt";

            // It is passed as a method group, so each new or rolled file gets a freshly built
            // header.
            var headerWriter = new HeaderWriter(SessionLogger.GetFileHeader, true);

            const int totalLogFileSizeLimit = 500_000_000; //500MB

            var fileSizeLimitBytes = 5_120_000; //5MB

            FileLifecycleHooks hooks = headerWriter;

            if (compressLogs)
            {
                logFilename += ".gz";
                // The gzip hooks are chained with the header writer, so compressed files still get
                // the header. Only the main log is compressed; the error log keeps the plain
                // header writer.
                hooks = new GZipHooks(CompressionLevel.Optimal, 32 * 1024).Then(headerWriter);

                // This limit applies to both sinks. The retained count is 500,000,000 / 512,000 =
                // 976 files here, against 500,000,000 / 5,120,000 = 97 files uncompressed (integer
                // division).
                fileSizeLimitBytes = 512_000; //512KB
            }

            var initialLevel = new LoggerConfiguration()
                .Enrich.FromLogContext()
                .WriteTo.Async(a => 
                    a.File(
                        formatter: new CompactJsonFormatter(),
                        path: Path.Combine(GetLogsDirectory(), logFilename),
                        fileSizeLimitBytes: fileSizeLimitBytes,
                        buffered: true,
                        rollOnFileSizeLimit: true,
                        retainedFileCountLimit: totalLogFileSizeLimit / fileSizeLimitBytes,
                        hooks: hooks,
                        flushToDiskInterval: TimeSpan.FromSeconds(5)), 
                    10000, 
                    blockWhenFull: true)
                .WriteTo.Async(a =>
                        a.File(
                            formatter: new JsonFormatter(),
                            path: Path.Combine(GetLogsDirectory(), errorLogFilename),
                            fileSizeLimitBytes: fileSizeLimitBytes,
                            restrictedToMinimumLevel: Serilog.Events.LogEventLevel.Error,
                            buffered: true,
                            rollOnFileSizeLimit: true,
                            retainedFileCountLimit: totalLogFileSizeLimit / fileSizeLimitBytes,
                            hooks: headerWriter,
                            flushToDiskInterval: TimeSpan.FromSeconds(2)),
                        10000,
                        blockWhenFull: true
                );

            // The hook receives the fully configured pipeline and may add sinks or filters;
            // whatever it returns is what gets built.
            var loggerConfiguration = customise != null ? customise(initialLevel) : initialLevel;

            var logger = loggerConfiguration.CreateLogger();

            Log.Logger = logger;

            // The caller should dispose the returned logger at shutdown so the async queues and
            // buffered files are flushed.
            return logger;
        }

        public static string GetLogsDirectory()
        {
            var directory = Path.Combine(AssemblyHelpers.GetCommonApplicationDataDirectory(), "Logs");

            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            return directory;
        }

        /// <summary>
        /// Calls to this method are removed from builds without the DEBUG symbol.
        /// </summary>
        [Conditional("DEBUG")]
        static void InitialiseSerilogSelfLog()
        {
            var logsDirectory = GetLogsDirectory();

            int? versionNumber = null;
            // Tries "serilog.txt" first, then "serilog_1.txt", "serilog_2.txt" and so on, until a
            // file can be created (for example, when an earlier one is locked by another process).
            while (true)
            {
                string fileName;
                if (versionNumber == null)
                {
                    fileName = "serilog.txt";
                    versionNumber = 1;
                }
                else
                {
                    fileName = string.Format("serilog_{0}.txt", versionNumber++);
                }

                var filePath = Path.Combine(logsDirectory, fileName);

                try
                {
                    var selfLogFile = File.CreateText(filePath);

                    // The writer is synchronised because Serilog may report its internal errors
                    // from several threads.
                    Serilog.Debugging.SelfLog.Enable(TextWriter.Synchronized(selfLogFile));
                    return;
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
