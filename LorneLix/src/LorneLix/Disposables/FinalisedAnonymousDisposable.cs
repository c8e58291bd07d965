using System;
using System.Threading;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using lornelix.Diagnostics;

namespace LorneLix.Disposables
{
  /// <summary>
  /// Provides a generic <see cref="IDisposable"/> implementation that executes a user defined
  /// <see cref="Action"/> on disposal. This version adds a finaliser to check to ensure
  /// the disposed was disposed correctly.
  /// </summary>
  internal sealed class FinalisedAnonymousDisposable : IDisposalInfo
  {
    #region Fields    
    private volatile Action _dispose;
    private readonly string _constructorStackTrace;
    private volatile bool _disposed;
    private const string _finalisedLogMessage = "Disposable was not not disposed correctly and had to be cleaned up in finaliser instead.";
    #endregion

    #region Construction
    /// <summary>
    /// Initialises a new instance of the <see cref="FinalisedAnonymousDisposable"/> class.
    /// </summary>
    /// <param name="dispose">The <see cref="Action"/> to execute
    /// on the first call to <see cref="Dispose"/>.</param>
    public FinalisedAnonymousDisposable(Action dispose)
    {
      _dispose = dispose;
      if (Development.TracingEnabled)
      {
        // Captured only under tracing because it is costly; the finaliser reports it to show where
        // the leaked instance was created.
        _constructorStackTrace = Environment.StackTrace;
      }
    }

    /// <summary>
    /// Destructor that validates this instance was disposed before it was garbage collected.
    /// </summary>
    [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "lornelix.Diagnostics.Development.Fail(System.String,System.String)")]
    [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "lornelix.Diagnostics.Development.Fail(System.String)")]
    ~FinalisedAnonymousDisposable()
    {
      // Reaching here means Dispose was never called, because Dispose suppresses finalisation;
      // cleanup still runs, then the miss is reported.
      Dispose(false);
      if (!string.IsNullOrEmpty(_constructorStackTrace))
      {
        Development.Fail(_finalisedLogMessage, _constructorStackTrace);
      }
      else
      {
        Development.Fail(_finalisedLogMessage);
      }
    }
    #endregion

    #region Properties

    /// <summary>
    /// Gets a value indicating whether this instance is disposed.
    /// </summary>
    public bool IsDisposed
    {
      // This turns true as soon as the action is taken, before it has finished running.
      get { return _dispose == null; }
    }

    #endregion

    #region Methods
    [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "disposing")]
    private void Dispose(bool disposing)
    {
      if (_disposed)
        return;
      // Exchange hands the action to exactly one caller, so it runs at most once even if Dispose
      // races with another thread or the finaliser; later callers get null.
      var dispose = Interlocked.Exchange(ref _dispose, null);
      if (dispose != null) dispose();
      _disposed = true;
    }

    /// <summary>
    /// Performs the disposal defined when this instance was constructed.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      //Added to express the fact that Dispose should of been used rather than this finaliser being called.
      GC.SuppressFinalize(this);
    }
    #endregion

  }

}
