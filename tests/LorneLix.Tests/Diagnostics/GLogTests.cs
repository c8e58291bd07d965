/*
 * Checks how GLog formats errors, records session info, times operations, and how
 * Development.Assert reports failures. Each test captures GLog's output in a StringWriter through
 * a TextWriterTraceListener that the constructor adds and Dispose removes. Dispose also clears the
 * session info so the next test starts without any. Written flushes GLog before reading, so all
 * output has reached the writer.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using lornelix.Diagnostics;
using Xunit;

namespace LorneLix.Tests.Diagnostics
{
    /// <summary>
    /// The GLog collection keeps these tests from running in parallel with other tests of that
    /// collection, since they add listeners and session info to GLog.
    /// </summary>
    [Collection("GLog")]
    public class GLogTests : IDisposable
    {
        private readonly StringWriter _output = new StringWriter();
        private readonly TextWriterTraceListener _listener;

        public GLogTests()
        {
            _listener = new TextWriterTraceListener(_output);
            GLog.AddTraceListener(_listener);
        }

        public void Dispose()
        {
            GLog.RemoveTraceListener(_listener);
            // Session info set by one test would otherwise be present in the next test.
            GLog.ClearSessionInfo();
        }

        private string Written()
        {
            GLog.Flush();
            return _output.ToString();
        }

        [Fact]
        public void AnExceptionIsWrittenAfterTheFormattedMessage()
        {
            // The braces in the argument "a{b}" are dropped in the output, which must read
            // "Loading ab", and the exception follows the message.
            GLog.Error(new InvalidOperationException("boom"), "Loading {0}", "a{b}");

            var text = Written();
            Assert.Contains("Loading ab", text);
            Assert.Contains("System.InvalidOperationException: boom", text);
        }

        [Fact]
        public void SessionInfoIsLoggedOnlyWhenItChanges()
        {
            GLog.SetSessionInfo("user", "User {0}", "first");
            GLog.SetSessionInfo("user", "User {0}", "first");
            GLog.SetSessionInfo("user", "User {0}", "second");
            GLog.SetSessionInfo("folder", "Folder {0}", "{data}");

            var text = Written();
            // Splitting on the phrase gives one more piece than it has occurrences, so this checks
            // that "User first" was logged once even though it was set twice.
            Assert.Equal(1, text.Split(new[] { "User first" }, StringSplitOptions.None).Length - 1);
            Assert.Contains("User second", text);
            Assert.Contains("Folder {data}", text);
            // SessionInfo keeps only the latest text for each key, in the order the keys were
            // first set; braces inside an argument stay here.
            Assert.Equal(new[] { "User second", "Folder {data}" }, GLog.SessionInfo);
        }

        [Fact]
        public void DevelopmentAssertFailsOnlyWhenItsConditionIsFalse()
        {
            var failures = new StringWriter();
            // The current Trace listeners are copied so that the asserts below write only to the
            // failures writer, and the listeners are put back in the finally block.
            var listeners = new TraceListener[Trace.Listeners.Count];
            Trace.Listeners.CopyTo(listeners, 0);
            Trace.Listeners.Clear();
            Trace.Listeners.Add(new TextWriterTraceListener(failures));
            // Tracing is switched on for the asserts and switched off again in the finally block.
            Development.TracingEnabled = true;
            try
            {
                Development.Assert(true, "held");
                Development.Assert(true, "held", "detail");
                Development.Assert(false, "first");
                Development.Assert(false, "second", "detail");
            }
            finally
            {
                Development.TracingEnabled = false;
                Trace.Listeners.Clear();
                Trace.Listeners.AddRange(listeners);
            }

            Assert.DoesNotContain("held", failures.ToString());
            Assert.Contains("first", failures.ToString());
            Assert.Contains("second", failures.ToString());
        }

        [Fact]
        public void LogDataTimerWarnsWhenItsTimeIsExceeded()
        {
            // The allowed time is 1 ms and the body sleeps 20 ms, so disposing the timer has to
            // log a warning with the time limit.
            using (var timer = new LogDataTimer(TimeSpan.FromMilliseconds(1), "Reading {0}", "file"))
            {
                // The post message is added after the opening message, which gives "Reading file
                // rows 5".
                timer.SetPostMessage("rows {0}", 5);
                Thread.Sleep(20);
            }
            // A timer with no allowed time just logs the message and the time taken.
            using (new LogDataTimer("Quick {0}", "step"))
            {
            }

            var text = Written();
            Assert.Contains("Warning", text);
            Assert.Contains("Allowed Time ([0.00100] seconds) exceeded.", text);
            Assert.Contains("Reading file rows 5", text);
            Assert.Contains("Time Taken:", text);
            Assert.Contains("Quick step", text);
            // A timer cannot be created with the Error event type.
            Assert.Throws<ArgumentException>(() => new LogDataTimer(TraceEventType.Error, "x"));
        }
    }
}
