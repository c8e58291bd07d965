/*
 * Runs asynchronous operations so that the latest one wins. Each ExecuteAsync call creates a fresh
 * CancellationTokenSource, swaps it into the shared _currentCancellationTokenSource field and
 * cancels the source it replaced, so starting a new operation cancels the one still running. Every
 * overload funnels into the generic ExecuteAsync<T>. When that method finishes, it clears the
 * field only if its own source is still current, and only then cancels, disposes and runs the
 * completion callback. Dispose cancels whatever is current and makes later calls throw
 * ObjectDisposedException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace LorneLix.Core.Async
{
    public class CancellableAction : IDisposable
    {
        private static readonly Action No_Operation = () => { };
        private static readonly CancellationTokenSource Empty = new CancellationTokenSource();
        /// <summary>
        /// Holds the source of the latest operation; it starts as the shared Empty source and
        /// becomes null once the latest operation finishes.
        /// </summary>
        private CancellationTokenSource _currentCancellationTokenSource = Empty;
        private bool _isDisposed;
        private int ExecutionCount;

       
        /// <summary>
        /// May be null after the latest operation has finished, and a source obtained here may
        /// already be cancelled or disposed by the time it is used.
        /// </summary>
        public CancellationTokenSource CurrentCancellationTokenSource => _currentCancellationTokenSource;

        /// <summary>
        /// A linked source is created when the caller's token can be cancelled, so cancelling that
        /// token also cancels the operation; CancellationToken.None gets a plain source.
        /// </summary>
        private CancellationTokenSource CancelCurrentUpdate(CancellationToken cancellationToken)
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException(nameof(CancellableAction));
            }

            Interlocked.Increment(ref ExecutionCount);
            var newCancellationTokenSource = cancellationToken.CanBeCanceled
                                        ? CancellationTokenSource.CreateLinkedTokenSource(cancellationToken)
                                        : new CancellationTokenSource();

            // Exchange hands back the prior source atomically, so when calls race, each replaced
            // source is cancelled by exactly one caller.
            var oldCancellationTokenSource = Interlocked.Exchange(ref _currentCancellationTokenSource, newCancellationTokenSource);

            if (oldCancellationTokenSource != null)
            {
                oldCancellationTokenSource.Cancel();
            }

            return newCancellationTokenSource;
        }

        public Task ExecuteAsync(Func<CancellationToken, Task> action)
        {
            return ExecuteAsync(action, No_Operation, CancellationToken.None);
        }

        public Task ExecuteAsync(Func<CancellationToken, Task> action, CancellationToken inputCancellationToken)
        {
            return ExecuteAsync(action, No_Operation, inputCancellationToken);
        }

        public Task ExecuteAsync(Func<CancellationToken, Task> action, Action onComplete, CancellationToken inputCancellationToken)
        {
            return ExecuteAsync((CancellationTokenSource cts) => action(cts.Token), onComplete, inputCancellationToken, true);
        }

        public Task ExecuteAsync(Func<CancellationTokenSource, Task> action, CancellationToken inputCancellationToken, bool cancelOnComplete = true)
        {
            return ExecuteAsync(action, No_Operation, inputCancellationToken, cancelOnComplete);
        }

        public Task ExecuteAsync(Func<CancellationTokenSource, Task> action, Action onComplete, CancellationToken inputCancellationToken, bool cancelOnComplete = true)
        {
            // Wraps the untyped action in a Task<bool> so it can share the generic overload; the
            // true result is discarded.
            return ExecuteAsync(async c => { await action(c); return true;}, onComplete, inputCancellationToken, cancelOnComplete);
        }

        public Task<T> ExecuteAsync<T>(Func<CancellationTokenSource, Task<T>> action)
        {
            return ExecuteAsync(action, No_Operation, CancellationToken.None, true);
        }

        public Task<T> ExecuteAsync<T>(Func<CancellationTokenSource, Task<T>> action, CancellationToken inputCancellationToken)
        {
            return ExecuteAsync(action, No_Operation, inputCancellationToken, true);
        }

        public async Task<T> ExecuteAsync<T>(Func<CancellationTokenSource, Task<T>> action, Action @finally, CancellationToken inputCancellationToken, bool cancelOnComplete = true)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // Checking before CancelCurrentUpdate means an already-cancelled request throws
            // without cancelling the operation that is currently running.
            inputCancellationToken.ThrowIfCancellationRequested();

            CancellationTokenSource cancellationTokenSource = null;

            try
            {
                cancellationTokenSource = CancelCurrentUpdate(inputCancellationToken);

                var result = await action(cancellationTokenSource);
                return result;
            }
            catch (OperationCanceledException ex)
            {
                // The action sees the linked token, so its exception carries that token; when the
                // caller's own token caused it, the exception is rewrapped with that token so
                // callers can match the token they passed.
                if (inputCancellationToken.IsCancellationRequested && ex.CancellationToken != inputCancellationToken)
                {
                    throw new OperationCanceledException(ex.Message, ex, inputCancellationToken);
                }
                else
                {
                    throw;
                }
            }
            finally
            {
                // Only the operation whose source is still current enters this branch, so a
                // superseded operation does not run its callback. If CancelCurrentUpdate threw,
                // the source is null and the branch runs only when the field is already null.
                if (Interlocked.CompareExchange(ref _currentCancellationTokenSource, null, cancellationTokenSource) == cancellationTokenSource)
                {
                    if (cancelOnComplete) cancellationTokenSource?.Cancel();
                    cancellationTokenSource?.Dispose();
                    @finally();
                }
            }
        }
        
        /// <summary>
        /// Later ExecuteAsync calls throw, and whatever source is current is cancelled.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;
            _currentCancellationTokenSource?.Cancel();
        }
    }
}
