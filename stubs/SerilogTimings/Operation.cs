// Stand-in for the SerilogTimings package (not served by NuGet): a timed operation that logs its
// message template with the elapsed time when it is disposed.
using System;
using System.Diagnostics;
using System.Linq;
using Serilog;

namespace SerilogTimings
{
    public class Operation : IDisposable
    {
        private readonly ILogger _logger;
        private readonly string _messageTemplate;
        private readonly object[] _args;
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();
        private bool _completed;

        internal Operation(ILogger logger, string messageTemplate, object[] args)
        {
            _logger = logger;
            _messageTemplate = messageTemplate;
            _args = args ?? new object[0];
        }

        public void Dispose()
        {
            if (_completed)
                return;
            _completed = true;
            _stopwatch.Stop();
            _logger.Information(_messageTemplate + " {Outcome} in {Elapsed:0.0} ms",
                _args.Concat(new object[] { "completed", _stopwatch.Elapsed.TotalMilliseconds }).ToArray());
        }
    }
}

namespace SerilogTimings.Extensions
{
    public static class LoggerOperationExtensions
    {
        /// <summary>
        /// Starts timing; disposing the result writes the message and how long it took.
        /// </summary>
        public static Operation TimeOperation(this ILogger logger, string messageTemplate, params object[] args)
        {
            return new Operation(logger, messageTemplate, args);
        }
    }
}
