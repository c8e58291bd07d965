/*
 * Marks a block of work as its own correlated trace activity. Construction saves the current
 * CorrelationManager activity id, switches to a new or given id with a transfer and a Start event,
 * and starts a timer. Dispose writes Stop, transfers back, restores the saved id and disposes the
 * timer, which logs the elapsed time.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace lornelix.Diagnostics
{
	internal class CorrelatedActivity : IDisposable
	{
		private LogDataTimer _activityTimer;

		private readonly string _format;

		private readonly object[] _args;

		private readonly TraceSource _source;

		private readonly Guid _previousActivityId;

		private readonly Guid _activityId;

		internal CorrelatedActivity(TraceSource source, string format, params object[] args) :
			this(source, null, format, args)
		{
		}

		[SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
		internal CorrelatedActivity(TraceSource source, Guid? id, string format, params object[] args)
		{
			_format = format;
			_args = args;
			_source = source;
			// Captured before StartActivity overwrites it, so StopActivity can restore the outer
			// activity.
			_previousActivityId = Trace.CorrelationManager.ActivityId;
			_activityId = id ?? Guid.NewGuid();
			StartActivity();
		}

		[SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
		private void StartActivity()
		{
			// The transfer is traced while the old id is still current, which links the outer
			// activity to the new one; with no outer activity there is nothing to link.
			if (Trace.CorrelationManager.ActivityId != Guid.Empty)
			{
				_source.TraceTransfer(0, null, _activityId);
			}
			Trace.CorrelationManager.ActivityId = _activityId;
			_source.TraceEvent(TraceEventType.Start, 0, _format, _args);
			// With no maximum time, this timer logs its elapsed time at Information level when
			// StopActivity disposes it.
			_activityTimer = new LogDataTimer(null, TraceEventType.Information, TraceEventType.Warning, _format, _args);
		}

		private void StopActivity()
		{
			// Stop is traced before the id is restored, so it is recorded under this activity.
			_source.TraceEvent(TraceEventType.Stop, 0, _format, _args);
			if (_previousActivityId != Guid.Empty)
			{
				_source.TraceTransfer(0, null, _previousActivityId);
			}
			Trace.CorrelationManager.ActivityId = _previousActivityId;
			_activityTimer.Dispose();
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
			DisposeManagedResources();
			}

			// Dispose unmanaged resources
			DisposeUnmanagedResources();

			disposed = true;	
		}
		
		protected virtual void DisposeManagedResources()
		{
			StopActivity();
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

	}
}
