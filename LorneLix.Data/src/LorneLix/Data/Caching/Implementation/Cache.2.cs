/*
 * Keeps items in a dictionary that doubles as the lock object, so reads, adds and purges on one
 * instance exclude each other. TryAdd never replaces an existing entry. Items added with the
 * ejection flag are recorded and removed by the next PurgeUnused. PurgeKeys removes arbitrary keys
 * and logs the outcome. Subclasses can extend removal through the AdditionalPurgeKeyActions hook,
 * and can override the virtual read, add and purge members while taking the same lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using lornelix.Extensions;
using lornelix.Diagnostics;

namespace lornelix.Data.Caching.Implementation
{
    public class Cache<TKey, TCacheItem> : IPurgeableCache<TKey, TCacheItem>
    {
        /// <summary>
        /// Name joins the item type's friendly name with keyName and appears in purge log lines and
        /// ToString.
        /// </summary>
        public Cache(string keyName)
        {
            KeyName = keyName;
            CacheItemName = typeof(TCacheItem).GetFriendlyName();
            Name = String.Format("[{0}] by [{1}].", CacheItemName, KeyName);
        }

        /// <summary>
        /// Uses the key type's friendly name as the key label.
        /// </summary>
        public Cache() : this(typeof(TKey).GetFriendlyName())
        {}

        protected string Name { get; private set; }
        protected string KeyName { get; private set; }
        protected string CacheItemName { get; private set; }

        private bool _IsPurgeMessageLoggingEnabled = true;
        /// <summary>
        /// Gates only the verbose purged-keys message; the Info message about keys not found is
        /// written regardless of this flag.
        /// </summary>
        public bool IsPurgeMessageLoggingEnabled 
        {
            get
            {
                return _IsPurgeMessageLoggingEnabled;
            }
            set
            {
                _IsPurgeMessageLoggingEnabled = value;
            }
        }

        /// <summary>
        /// Removes each given key found in InternalCache, runs the hook for it, and returns the
        /// removed keys. It takes no lock itself, so callers must hold the InternalCache lock, as
        /// PurgeKeys does.
        /// </summary>
        protected IEnumerable<TKey> PurgeKeysInternal(IEnumerable<TKey> toPurge)
        {
            var keysStillInCache = new HashSet<TKey>();
            var purgeRequestUnknownToCache = new HashSet<TKey>();

            // Copying the input first means a caller may pass InternalCache.Keys itself without
            // removal breaking the enumeration.
            foreach (TKey key in toPurge.ToArray())
            {
                if (InternalCache.ContainsKey(key))
                {
                    InternalCache.Remove(key);
                    AdditionalPurgeKeyActions(key);
                    keysStillInCache.Add(key);
                }
                else
                {
                    // A key listed twice is removed the first time and then lands here, so it is
                    // also logged as not present.
                    purgeRequestUnknownToCache.Add(key);
                }
            }

            if (purgeRequestUnknownToCache.Count > 0)
            {
                GLog.Info("[{0}]. Attempted to purge items that were not present in the cache. First 10 items were: [{1}].",
                    GetType().GetFriendlyName(),
                    String.Join(", ", purgeRequestUnknownToCache.Take(10)));
            }

            return keysStillInCache;
        }

        /// <summary>
        /// Keys flagged at add time; they are cleared by PurgeUnused or PurgeAll.
        /// </summary>
        private readonly HashSet<TKey> KeysToPurgeNextPurgeUnused = new HashSet<TKey>();
        /// <summary>
        /// Called once per removed key while the lock is held, so overrides can drop per-key side
        /// data consistently.
        /// </summary>
        protected virtual void AdditionalPurgeKeyActions(TKey key)
        {
        }

        /// <summary>
        /// Also serves as the lock object for every member and for subclass overrides.
        /// </summary>
        protected readonly Dictionary<TKey, TCacheItem> InternalCache = new Dictionary<TKey, TCacheItem>();
        public virtual bool TryGet(TKey key, out TCacheItem item)
        {
            lock(InternalCache)
            {
                return InternalCache.TryGetValue(key, out item);
            }
        }

        public virtual IDictionary<TKey, TCacheItem> GetMany(IEnumerable<TKey> keys, out IEnumerable<TKey> missingKeys)
        {
            // This locks on InternalCache, as TryGet and the purge methods do, so these members
            // exclude each other.
            lock(InternalCache)
            {
                var missingKeysList = new List<TKey>();
                var foundItems = new Dictionary<TKey, TCacheItem>();

                // Distinct keeps a repeated key from making foundItems.Add throw; for keys [a, a,
                // b] with only a cached, the result is {a} and missing is [b].
                foreach (var key in keys.Distinct())
                {
                    TCacheItem item;
                    if (InternalCache.TryGetValue(key, out item))
                    {
                        foundItems.Add(key, item);
                    }
                    else  
                    {
                        missingKeysList.Add(key);
                    }
                }

                missingKeys = missingKeysList;
                return foundItems;
            }
        }

        public virtual bool TryAdd(TKey key, TCacheItem item, bool guaranteeEjectionOnNextPurgeUnused)
        {
            lock (InternalCache)
            {
                // An existing entry is left unchanged and the ejection flag is ignored.
                if (InternalCache.ContainsKey(key))
                {
                    //No Add or Update
                    return false;
                }

                InternalCache.Add(key, item);
                if (guaranteeEjectionOnNextPurgeUnused)
                {
                    KeysToPurgeNextPurgeUnused.Add(key);
                }

                return true;
            }
        }

        public bool TryAdd(TKey key, TCacheItem item)
        {
            return TryAdd(key, item, false);
        }

        public virtual void PurgeAll()
        {
            lock (InternalCache)
            {
                InternalCache.Clear();
                KeysToPurgeNextPurgeUnused.Clear();
            }
        }

        /// <summary>
        /// Does nothing here; subclasses may override it.
        /// </summary>
        public virtual void PurgeOld(DateTimeOffset currentPointInTime)
        {
        }

        /// <summary>
        /// Removes only the flagged keys. A flagged key already removed by PurgeKeys stays in the
        /// set until this runs and is then logged as not present. The nested PurgeKeys lock
        /// succeeds because the same thread already holds it.
        /// </summary>
        public virtual void PurgeUnused(DateTimeOffset currentPointInTime)
        {
            lock (InternalCache)
            {
                PurgeKeys(KeysToPurgeNextPurgeUnused, "guaranteed purge");
                KeysToPurgeNextPurgeUnused.Clear();
            }
        }

        /// <summary>
        /// Logs the count and the first ten removed keys only when at least one key was actually
        /// removed.
        /// </summary>
        public void PurgeKeys(IEnumerable<TKey> keys, string reason)
        {
            lock (InternalCache)
            {
                var keysPurged = PurgeKeysInternal(keys);

                if (keysPurged.Any())
                {
                    GLog.VerboseIf(IsPurgeMessageLoggingEnabled, "[{0}] keys ([CacheItem: {1}]) purged from [Cache: {2}] because [Key: {3}] {4}. First 10 Purged Keys: [{5}].",
                        keysPurged.Count(),
                        CacheItemName,
                        Name,
                        KeyName, 
                        reason,
                        string.Join(", ", keysPurged.Take(10).Select((a) => String.Format("[{0}]", a))));
                }
            }
        }

        /// <summary>
        /// Keys and Values are snapshots taken under the InternalCache lock, so later changes to
        /// the cache do not show in them.
        /// </summary>
        public IEnumerable<TKey> Keys
        {
            get
            {
                lock (InternalCache)
                {
                    return InternalCache.Keys.ToArray();
                }
            }
        }

        public IEnumerable<TCacheItem> Values
        {
            get
            {
                lock (InternalCache)
                {
                    return InternalCache.Values.ToArray();
                }
            }
        }

        public override string ToString()
        {
            return String.Format("[Cache: {0}][Key: {1}][CacheItem: {2}]",
                Name,
                KeyName,
                CacheItemName);
        }
    }
}
