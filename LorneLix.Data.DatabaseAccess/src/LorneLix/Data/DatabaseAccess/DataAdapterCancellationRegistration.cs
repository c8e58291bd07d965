/*
 * Links a cancellation token to a data adapter so that cancelling the token cancels its select
 * command; subclasses hook any further commands through the register and unregister pair, run at
 * construction and at disposal.
 */
using System.Data;
using System.Threading;

namespace LorneLix.Data.DatabaseAccess
{
    public abstract class DataAdapterCancellationRegistration : CancellationRegistration
    {
        private readonly CancellationTokenRegistration _SelectCommandCancellationRegistration;

        public DataAdapterCancellationRegistration(IDbDataAdapter dataAdapter, CancellationToken cancellationToken)
            : base(cancellationToken)
        {
            DataAdapter = dataAdapter;
            // The lambda reads the DataAdapter property when the token is cancelled, not when it
            // is registered.
            _SelectCommandCancellationRegistration = CancellationToken.Register(() => DataAdapter.SelectCommand.Cancel());
            // This runs before any subclass constructor body does.
            RegisterCancellation();
        }

        protected IDbDataAdapter DataAdapter { get; private set; }

        protected abstract void RegisterCancellation();
        protected abstract void UnregisterCancellation();

        protected override void DisposeManagedResources()
        {
            _SelectCommandCancellationRegistration.Dispose();
            UnregisterCancellation();
            DataAdapter = null;
        }
    }
}
