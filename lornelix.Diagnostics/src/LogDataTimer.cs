/*
 * Measures how long a block takes, from construction to Dispose, and writes one log line with the
 * elapsed seconds, the caller's formatted message and an optional post-message. When a maximum
 * time is given and exceeded, the line goes out at the error level and states the limit; otherwise
 * it goes out at the normal level. Levels are limited to Verbose, Information and Warning: the
 * constructor checks them and Log maps them to GLog calls.
 */
using System;
using System.Diagnostics;
using System.Globalization;

namespace lornelix.Diagnostics
{
	public class LogDataTimer : IDisposable
	{
		private string postFmt = "";
		private object[] postPars = new object[0];

		#region constructors

		readonly TraceEventType _normalLevel = TraceEventType.Verbose;
		
		readonly TraceEventType _errorLevel = TraceEventType.Warning;

		/// <summary>
		/// Null disables the limit check, so every run logs at the normal level.
		/// </summary>
		readonly TimeSpan? MaxAllowedTime;
		
		private readonly string _format;

		private readonly object[] _pars;

		private readonly Stopwatch stopwatch;

	
		public LogDataTimer(string format, params object[] pars) :
			this(null, TraceEventType.Verbose, TraceEventType.Warning, format, pars)
		{
		}

		public LogDataTimer(TraceEventType level, string format, params object[] pars) :
			this(null, level, level, format, pars)
		{
		}

		public LogDataTimer(TimeSpan? max, string format, params object[] pars) :
			this(max, TraceEventType.Verbose, TraceEventType.Warning, format, pars)
		{
		}

		/// <summary>
		/// Throws ArgumentException for any level other than Verbose, Information or Warning,
		/// before the stopwatch starts.
		/// </summary>
		public LogDataTimer(TimeSpan? max, TraceEventType normalLevel, TraceEventType errorLevel, string format, params object[] pars)
		{
			MaxAllowedTime = max;
			_format = format;
			_pars = pars;
			AssertLegalTraceEventType(normalLevel);
			_normalLevel = normalLevel;
			AssertLegalTraceEventType(errorLevel);
			_errorLevel = errorLevel;
			stopwatch = Stopwatch.StartNew();
		}

		#endregion

		#region Dispose
		private bool disposed;
		
		private void Dispose(bool disposing)
		{
			// A second Dispose returns here, so the time is logged only once.
			if (disposed)
			{
				return;
			}

			if (disposing)
			{
			// Dispose managed resources
			DisposeManagedResources();
			}

			// Dispose unmanaged resources
			DisposeUnmanagedResources();

			disposed = true;	
		}
		
		protected virtual void DisposeManagedResources()
		{
			LogTime();
		}
		
		protected virtual void DisposeUnmanagedResources()
		{
		}
		
		public void Dispose()
		{
		    Dispose(true);
		    GC.SuppressFinalize(this);
		}
		#endregion

		private void LogTime()
		{
			stopwatch.Stop();
			// For example, with a limit of 2 seconds and 2.5 seconds elapsed, this branch logs at
			// the error level with both values; at exactly 2 seconds the strict comparison keeps
			// the normal branch.
			if (MaxAllowedTime != null && stopwatch.Elapsed > MaxAllowedTime)
			{
				Log(_errorLevel, "{0}",
				    String.Format(CultureInfo.InvariantCulture,
				                  "Allowed Time ([{0:0.00000}] seconds) exceeded. Time Taken: [{1}] seconds. ",
				                  MaxAllowedTime.Value.TotalSeconds, stopwatch.Elapsed.TotalSeconds) +
				    String.Format(CultureInfo.InvariantCulture, _format, _pars) + " " +
				    String.Format(CultureInfo.InvariantCulture, postFmt, postPars));
			}
			else
			{
				Log(_normalLevel, "{0}",
				    String.Format(CultureInfo.InvariantCulture,
				                  "Time Taken: [{0:0.00000}] seconds. ",
				                  stopwatch.Elapsed.TotalSeconds) +
				    String.Format(CultureInfo.InvariantCulture, _format, _pars) + " " +
				    String.Format(CultureInfo.InvariantCulture, postFmt, postPars));
			}
		}

		private static void AssertLegalTraceEventType(TraceEventType level)
		{
			switch(level)
			{
				case TraceEventType.Verbose:
				case TraceEventType.Information:
				case TraceEventType.Warning:
					break;
				default:
					throw new ArgumentException("Invalid trace level");
			} 
		}

		private static void Log(TraceEventType level, string format, params object[] pars)
		{
			switch (level)
			{
				case TraceEventType.Verbose:
					GLog.Verbose(format, pars);
					break;
				case TraceEventType.Information:
					GLog.Info(format, pars);
					break;
				case TraceEventType.Warning:
					GLog.Warning(format, pars);
					break;
				default:
					throw new ArgumentException("Invalid trace level");
			}
		}

		/// <summary>
		/// Can be called any time before Dispose to add detail known only at the end; the text is
		/// formatted only when the time is logged.
		/// </summary>
		public void SetPostMessage(string format, params object[] args)
		{
			postFmt = format;
			postPars = args;
		}
	}
}
