/*
 * Takes a snapshot of process and runtime counters at construction and another at Dispose. It then
 * logs a table of before, after, delta and percentage change for each counter through a callback
 * that defaults to GLog.Info. An optional callback can add its own named readings to each
 * snapshot.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace lornelix.Diagnostics
{
	public sealed class SystemPerformanceCounter: IDisposable
	{
		private readonly LogResultsCallback _writeToLogCallback;

		private readonly CustomReadingCallback _customReadingCallback;

		private readonly Dictionary<string, long> _initialReadingMap;

		public SystemPerformanceCounter() :
			this(GLog.Info, null)
		{
		}

		public SystemPerformanceCounter(CustomReadingCallback customReadingCallback) :
			this(GLog.Info, customReadingCallback)
		{
		}

		public SystemPerformanceCounter(LogResultsCallback logResultsCallback) :
			this(logResultsCallback, null)
		{
		}

		public SystemPerformanceCounter(LogResultsCallback logResultsCallback, CustomReadingCallback customReadingCallback)
		{
			_customReadingCallback = customReadingCallback;
			_writeToLogCallback = logResultsCallback;
			// The baseline is read here, so the measured span runs from construction to Dispose.
			_initialReadingMap = TakeReadings();
		}

		[SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
		private Dictionary<string, long> TakeReadings()
		{
			Dictionary<string, long> resultMap = new Dictionary<string, long>();
			// The Process object is disposed once its values are read.
			using (Process process = Process.GetCurrentProcess())
			{
				resultMap.Add("Process.PrivateMemorySize", process.PrivateMemorySize64);
				resultMap.Add("Process.PeakVirtualMemorySize", process.PeakVirtualMemorySize64);
				resultMap.Add("Process.PagedSystemMemorySize", process.PagedSystemMemorySize64);
				resultMap.Add("Process.PagedMemorySize", process.PagedMemorySize64);
				resultMap.Add("Process.NonpagedSystemMemorySize", process.NonpagedSystemMemorySize64);
				resultMap.Add("Process.HandleCount", process.HandleCount);
			}
			resultMap.Add("GC.TotalMemory (before collect)", GC.GetTotalMemory(false));
			resultMap.Add("Environment.WorkingSet", Environment.WorkingSet);
			resultMap.Add("Environment.TickCount", Environment.TickCount);
			
			if (_customReadingCallback != null)
			{
				// Custom keys are added with Add, so a key that repeats a built-in name throws
				// ArgumentException; a null result adds nothing.
				Dictionary<string, long> resultMap2 = _customReadingCallback();
				if (resultMap2 != null)
				{
					foreach (KeyValuePair<string, long> reading in resultMap2)
					{
						resultMap.Add(reading.Key, reading.Value);
					}
				}
			}
			return resultMap;
		}

		#region Dispose

		private bool disposed;

		private void Dispose(bool disposing)
		{
			if (disposed)
			{
				return;
			}

			if (disposing)
			{
				// Dispose managed resources
				Dictionary<string, long> resultMap = TakeReadings();
				_writeToLogCallback("{0,-50} {1,15} {2,15} {3,15} {4,10}", "Counter", "Before", "After", "Delta", "Delta %");
                // Iterates the baseline keys and looks each one up in the new snapshot, so the
                // custom callback must return the same keys both times or the lookup throws
                // KeyNotFoundException.
                foreach (string key in _initialReadingMap.Keys)
                {
                    long before = _initialReadingMap[key];
                    long after = resultMap[key];

                    long delta = after - before;
                    // For example, before 200 and after 250 give a delta of 50 and 25.00 percent;
                    // a baseline of zero or below reports 0 percent instead of dividing by it.
                    double deltaPercent = before > 0 ? ((double)delta)/before*100 : 0;

                    // The delta format prints a leading + for growth, - for shrinkage and a bare 0
                    // for no change.
                    _writeToLogCallback("{0,-50} {1,15:#,##0} {2,15:#,##0} {3,15:+#,##0;-#,##0;0} {4,10:0.00}", String.Format(CultureInfo.InvariantCulture, "{0}:", key), before, after, delta, deltaPercent);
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
	}
}
