/*
 * An in-memory dictionary cache of items by key. It also keeps a set of keys flagged for removal
 * on the next unused-items purge. Every read and write in this class runs under a lock on
 * InternalCache. TryAdd inserts items and can flag them; PurgeUnused removes the flagged keys
 * through PurgeKeys; PurgeKeysInternal does the actual removal and calls an overridable hook for
 * each removed key. PurgeOld does nothing here, so any age-based expiry comes from a subclass.
 */
using LorneLix.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Serilog;

namespace LorneLix.Data.Caching.Implementation
{
  public class Cache<TKey, TCacheItem> : IPurgeableCache<TKey, TCacheItem>
  {
    private readonly ILogger _logger = Log.ForContext<Cache<TKey, TCacheItem>>();
    /// <summary>
    /// This dictionary is the store and also the lock object for every method here. Subclasses that
    /// touch it directly should lock it the same way.
    /// </summary>
    protected readonly Dictionary<TKey, TCacheItem> InternalCache = new Dictionary<TKey, TCacheItem>();
    /// <summary>
    /// Keys added with guaranteeEjectionOnNextPurgeUnused set. Each key is dropped from this set
    /// when PurgeKeysInternal removes it, and PurgeAll and PurgeUnused clear the whole set.
    /// </summary>
    private readonly HashSet<TKey> KeysToPurgeNextPurgeUnused = new HashSet<TKey>();
    /// <summary>
    /// Controls only the Verbose summary in PurgeKeys; the Information message about keys that were
    /// not found is always written.
    /// </summary>
    public bool IsPurgeMessageLoggingEnabled { get; set; } = true;

    /// <summary>
    /// With an item type named Order and keyName "Id", Name becomes "[Order] by [Id].".
    /// </summary>
    public Cache(string keyName)
    {
      KeyName = keyName;
      CacheItemName = typeof(TCacheItem).GetFriendlyName();

      Name = $"[{CacheItemName}] by [{KeyName}].";
    }

    public Cache()
      : this(typeof(TKey).GetFriendlyName())
    {
    }

    protected string Name { get; }
    protected string KeyName { get; }
    protected string CacheItemName { get; }

    public virtual bool TryGet(TKey key, out TCacheItem item)
    {
      lock (InternalCache)
      {
        return InternalCache.TryGetValue(key, out item);
      }
    }

    /// <summary>
    /// Duplicate keys are collapsed by Distinct, so each key appears once in either the result or
    /// missingKeys. For example, keys {1, 1, 2} with only 1 cached gives found {1} and missing [2].
    /// </summary>
    public virtual IDictionary<TKey, TCacheItem> GetMany(IEnumerable<TKey> keys, out IEnumerable<TKey> missingKeys)
    {
      lock (InternalCache)
      {
        var missing = new List<TKey>();
        var found = new Dictionary<TKey, TCacheItem>();

        foreach (TKey key in keys.Distinct())
        {
          TCacheItem item;
          if (InternalCache.TryGetValue(key, out item))
          {
            found.Add(key, item);
          }
          else
          {
            missing.Add(key);
          }
        }

        missingKeys = missing;
        return found;
      }
    }

    /// <summary>
    /// An existing key keeps its current item and its current flag, and the call returns false. The
    /// flag is recorded only when the item is actually inserted.
    /// </summary>
    public virtual bool TryAdd(TKey key, TCacheItem item, bool guaranteeEjectionOnNextPurgeUnused)
    {
      lock (InternalCache)
      {
        if (InternalCache.ContainsKey(key))
        {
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
    /// Nothing is expired by age at this level; subclasses override this.
    /// </summary>
    public virtual void PurgeOld(DateTimeOffset currentPointInTime)
    {
    }

    /// <summary>
    /// PurgeKeys takes the same lock again, which a .NET lock allows on the same thread. The Clear
    /// afterwards empties anything still left in the set.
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
    /// The log message counts and lists only keys that were really removed; the first 10 are shown.
    /// </summary>
    public void PurgeKeys(IEnumerable<TKey> keys, string reason)
    {
      lock (InternalCache)
      {
        IEnumerable<TKey> purgeKeys = PurgeKeysInternal(keys);
        if (purgeKeys.Any() && IsPurgeMessageLoggingEnabled)
        {
          _logger.Verbose(
            "[{KeyCount}] keys ({CacheItem}) purged from [{CacheName}] because {KeyName} {Reason}. First 10 Purged Keys: [{Keys}].",
            purgeKeys.Count(),
            CacheItemName,
            Name,
            KeyName,
            reason,
            string.Join(", ", purgeKeys.Take(10).Select(a => $"[{a}]")));
        }
      }
    }

    /// <summary>
    /// These are snapshots taken under the InternalCache lock, so later changes to the cache do not
    /// show in them.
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

    /// <summary>
    /// This method takes no lock itself and relies on the caller holding the InternalCache lock, as
    /// PurgeKeys does.
    /// </summary>
    protected IEnumerable<TKey> PurgeKeysInternal(IEnumerable<TKey> toPurge)
    {
      if (toPurge == null)
      {
        throw new ArgumentNullException("toPurge");
      }

      var purged = new HashSet<TKey>();
      var missing = new HashSet<TKey>();
      // The ToArray copy is needed because PurgeUnused passes KeysToPurgeNextPurgeUnused itself,
      // and the loop removes keys from that set; enumerating it directly would throw.
      foreach (TKey key in toPurge.ToArray())
      {
        if (InternalCache.ContainsKey(key))
        {
          InternalCache.Remove(key);
          KeysToPurgeNextPurgeUnused.Remove(key);
          // The hook runs once for each removed key, still inside the lock.
          AdditionalPurgeKeyActions(key);
          purged.Add(key);
        }
        else
        {
          missing.Add(key);
        }
      }

      if (missing.Count > 0)
      {
        _logger.Information("Attempted to purge items that were not present in the cache. First 10 items were: [{Items}].", string.Join(", ", missing.Take(10)));
      }

      return purged;
    }

    protected virtual void AdditionalPurgeKeyActions(TKey key)
    {
    }

    public override string ToString()
    {
      return $"[Cache: {Name}][Key: {KeyName}][CacheItem: {CacheItemName}]";
    }
  }
}
