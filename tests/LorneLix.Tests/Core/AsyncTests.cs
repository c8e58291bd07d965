/*
 * Tests two async helpers. KeyedLock must block a second request only for a key that is already
 * held. CancellableAction must cancel the run that is still going when a new one starts, and must
 * run only the latest run's completion callback.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using LorneLix.Core.Async;
using Xunit;

namespace LorneLix.Tests.Core
{
    public class AsyncTests
    {
        [Fact]
        public async Task KeyedLockLetsOneHolderPerKeyIn()
        {
            var locks = new KeyedLock<string>();
            var held = locks.Lock("a");
            // A different key is taken and released while "a" is held, so keys do not block each
            // other.
            using (locks.Lock("b")) { }

            var waiting = locks.LockAsync("a", CancellationToken.None);
            // The 50 ms pause gives the waiter time to finish if it could; it must still be
            // pending.
            await Task.Delay(50);
            Assert.False(waiting.IsCompleted);

            held.Dispose();
            (await waiting).Dispose();

            using (var cancel = new CancellationTokenSource())
            using (locks.Lock("a"))
            {
                var cancelled = locks.LockAsync("a", cancel.Token);
                cancel.Cancel();
                // A cancelled waiter throws and never gets the lock.
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => cancelled);
                waiting = locks.LockAsync("a", CancellationToken.None);
                // The lock is still held inside this using block, so a new waiter has to wait.
                Assert.False(waiting.IsCompleted);
            }
            (await waiting).Dispose();
        }

        [Fact]
        public async Task CancellableActionCancelsTheRunBeforeAndCompletesOnlyTheLatest()
        {
            var completions = 0;
            using (var action = new CancellableAction())
            {
                var first = action.ExecuteAsync(token => Task.Delay(Timeout.Infinite, token), () => completions++, CancellationToken.None);
                // Starting the second run cancels the first, which waits forever until cancelled.
                var second = action.ExecuteAsync(token => Task.FromResult(0), () => completions++, CancellationToken.None);

                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => first);
                await second;
                // Only the second run's callback runs, so the count is 1.
                Assert.Equal(1, completions);
                // With no run in progress, the token source is cleared.
                Assert.Null(action.CurrentCancellationTokenSource);
            }
        }
    }
}
