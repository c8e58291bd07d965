using System;
using System.Threading;

namespace LorneLix.Data.DatabaseAccess
{
    /// <summary>
    /// Ties a running data operation to a cancellation token until it is disposed.
    /// </summary>
    public abstract class CancellationRegistration : IDisposable
    {
        private bool _disposed;

        protected CancellationRegistration(CancellationToken cancellationToken)
        {
            CancellationToken = cancellationToken;
        }

        public CancellationToken CancellationToken { get; }

        protected virtual void DisposeManagedResources()
        {
        }

        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            DisposeManagedResources();
            GC.SuppressFinalize(this);
        }
    }
}
