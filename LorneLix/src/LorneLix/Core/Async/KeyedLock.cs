/*
 * Gives callers a per-key lock that admits up to a set number of holders at once, returned as an
 * IDisposable that frees the slot. Keys map to reference-counted semaphores in one dictionary,
 * which is also the lock object guarding it; a caller is counted in before waiting and counted out
 * on disposal, and the entry is dropped when its count reaches zero.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace LorneLix.Core.Async
{
    public sealed class KeyedLock<TKey>
    {
        /// <summary>
        /// A limit of one makes each key mutually exclusive.
        /// </summary>
        public KeyedLock() : this(1) { }

        private readonly int _concurrencyLimit;
        /// <summary>
        /// The count covers callers holding or waiting on the value, starting at 1 for the one that
        /// creates it.
        /// </summary>
        private sealed class RefCounted<T>
        {
            public RefCounted(T value)
            {
                RefCount = 1;
                Value = value;
            }

            public int RefCount { get; set; }
            public T Value { get; private set; }
        }

        private sealed class Releaser : IDisposable
        {
            private readonly Dictionary<TKey, RefCounted<SemaphoreSlim>> _semaphores;

            public Releaser(TKey key, Dictionary<TKey, RefCounted<SemaphoreSlim>> semaphores)
            {
                _semaphores = semaphores;
                Key = key;
            }

            public TKey Key { get; }

            /// <summary>
            /// Example, limit 1: a holder plus a waiter make RefCount 2; the holder's Dispose
            /// leaves 1 and releases the waiter, whose Dispose leaves 0 and removes the entry.
            /// </summary>
            public void Dispose()
            {
                RefCounted<SemaphoreSlim> refCounted;

                lock (_semaphores)
                {
                    refCounted = _semaphores[Key];
                    refCounted.RefCount--;
                    if (refCounted.RefCount == 0) _semaphores.Remove(Key);
                }

                refCounted.Value.Release();
            }
        }

        private readonly Dictionary<TKey, RefCounted<SemaphoreSlim>> Semaphores = new Dictionary<TKey, RefCounted<SemaphoreSlim>>();

        public KeyedLock(int concurrencyLimit)
        {
            _concurrencyLimit = concurrencyLimit;
        }

        public IDisposable Lock(TKey key)
        {
            var semaphore = GetOrCreate(key);
            var releaser = new Releaser(key, Semaphores);
            try
            {
                semaphore.Wait();
                return releaser;
            }
            catch
            {
                releaser.Dispose();
                throw;
            }
        }
        public async Task<IDisposable> LockAsync(TKey key, CancellationToken cancellationToken)
        {
            var semaphore = GetOrCreate(key);
            var releaser = new Releaser(key, Semaphores);
            try
            {
                await semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
                return releaser;
            }
            catch
            {
                // On cancellation this undoes the count only: no slot was taken, so none is
                // released.
                lock (Semaphores)
                {
                    if (--Semaphores[key].RefCount == 0) Semaphores.Remove(key);
                }
                throw;
            }
        }

        private SemaphoreSlim GetOrCreate(TKey key)
        {
            RefCounted<SemaphoreSlim> item;
            lock (Semaphores)
            {
                if (Semaphores.TryGetValue(key, out item))
                {
                    // Incrementing here, before the caller waits, keeps Dispose from removing an
                    // entry that still has waiters.
                    ++item.RefCount;
                }
                else
                {
                    // The limit is the semaphore's initial count; SemaphoreSlim rejects a negative
                    // one.
                    item = new RefCounted<SemaphoreSlim>(new SemaphoreSlim(_concurrencyLimit));
                    Semaphores[key] = item;
                }
            }
            return item.Value;
        }
    }
}
