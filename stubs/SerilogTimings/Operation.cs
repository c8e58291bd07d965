// Stand-in for the SerilogTimings package (not served by NuGet): a timed operation that logs its
// message template with the elapsed time when it is disposed (or completed, for a begun operation).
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
        private readonly bool _autoComplete;
        private bool _completed;

        internal Operation(ILogger logger, string messageTemplate, object[] args, bool autoComplete = true)
        {
            _logger = logger;
            _messageTemplate = messageTemplate;
            _args = args ?? new object[0];
            _autoComplete = autoComplete;
        }

        /// <summary>
        /// Ends the operation as completed and adds the result as a property of the event.
        /// </summary>
        public void Complete(string resultPropertyName, object result)
        {
            Write("completed", _logger.ForContext(resultPropertyName, result));
        }

        public void Dispose()
        {
            Write(_autoComplete ? "completed" : "abandoned", _logger);
        }

        private void Write(string outcome, ILogger logger)
        {
            if (_completed)
                return;
            _completed = true;
            _stopwatch.Stop();
            logger.Information(_messageTemplate + " {Outcome} in {Elapsed:0.0} ms",
                _args.Concat(new object[] { outcome, _stopwatch.Elapsed.TotalMilliseconds }).ToArray());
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

        /// <summary>
        /// Starts timing an operation that counts as abandoned unless Complete is called.
        /// </summary>
        public static Operation BeginOperation(this ILogger logger, string messageTemplate, params object[] args)
        {
            return new Operation(logger, messageTemplate, args, false);
        }
    }
}
