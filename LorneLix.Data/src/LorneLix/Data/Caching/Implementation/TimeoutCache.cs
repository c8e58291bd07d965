/*
 * Extends a keyed cache so that entries not read or added for a set time are ejected when unused
 * items are purged. Each successful get, batch get or add stamps its key in a last-access map with
 * ReferenceTime rather than the clock. ReferenceTime only changes when PurgeUnused runs, so access
 * times are measured in purge ticks. Every overridden operation locks the base's InternalCache, so
 * stamps and cached items change together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorneLix.Extensions;
using Serilog;

namespace LorneLix.Data.Caching.Implementation
{
  public class TimeoutCache<TKey, TCacheItem> : Cache<TKey, TCacheItem>, IPurgeable
  {
    private readonly ILogger _logger = Log.ForContext<TimeoutCache<TKey, TCacheItem>>();

    /// <summary>
    /// Holds only keys whose get or add succeeded; entries leave through PurgeAll or
    /// AdditionalPurgeKeyActions.
    /// </summary>
    private readonly Dictionary<TKey, DateTimeOffset> _keyLastAccessedMapping = new Dictionary<TKey, DateTimeOffset>();

    public TimeoutCache(string keyName, DateTimeOffset referenceTime, TimeSpan unusedItemEjectionTimeout)
      : base(keyName)
    {
      ReferenceTime = referenceTime;
      UnusedItemEjectionTimeout = unusedItemEjectionTimeout;
    }

    public TimeoutCache(DateTimeOffset referenceTime, TimeSpan unusedItemEjectionTimeout)
      : this(typeof(TKey).GetFriendlyName(), referenceTime, unusedItemEjectionTimeout)
    {
    }

    /// <summary>
    /// Set at construction, then reset to the passed time at the end of each PurgeUnused.
    /// </summary>
    protected DateTimeOffset ReferenceTime { get; private set; }

    private TimeSpan UnusedItemEjectionTimeout { get; }

    public override void PurgeAll()
    {
      lock (InternalCache)
      {
        base.PurgeAll();
        _keyLastAccessedMapping.Clear();
      }
    }

    public override void PurgeUnused(DateTimeOffset currentPointInTime)
    {
      lock (InternalCache)
      {
        base.PurgeUnused(currentPointInTime);

        var referenceTime = currentPointInTime;

        // Distances are absolute seconds. With a key stamped 10:00 and a 5-minute timeout, it is
        // ejected at 10:05 or later, and also at 09:55 or earlier.
        var itemsToBeEjected = _keyLastAccessedMapping
          .Where(a => Math.Abs(referenceTime.Subtract(a.Value).TotalSeconds) >= Math.Abs(UnusedItemEjectionTimeout.TotalSeconds))
          .Select(a => a.Key)
          .ToArray();

        if (itemsToBeEjected.Any())
        {
          PurgeKeys(itemsToBeEjected, $"unused for greater than [Timeout: {UnusedItemEjectionTimeout}]. Reference Time: [{referenceTime}]");
        }
        else
        {
          if(IsPurgeMessageLoggingEnabled)
          {
            _logger.Verbose("No unused item purge necessary for [{0}].", ToString());
          }
        }

        // Set after ejection, so accesses before the next purge carry this purge's time and
        // survive until a purge at least the timeout later.
        ReferenceTime = referenceTime;
      }
    }

    private void UpdateLastAccessTime(IEnumerable<TKey> keysAccessed, DateTimeOffset referenceTime)
    {
      if (keysAccessed == null)
      {
        throw new ArgumentNullException("keysAccessed");
      }

      // An existing key has its stamp overwritten and a new key is added, so a repeated key only
      // rewrites the same value.
      foreach (var key in keysAccessed)
      {
        if (_keyLastAccessedMapping.ContainsKey(key))
        {
          _keyLastAccessedMapping[key] = referenceTime;
        }
        else
        {
          _keyLastAccessedMapping.Add(key, referenceTime);
        }
      }
    }

    protected override void AdditionalPurgeKeyActions(TKey key)
    {
      if (_keyLastAccessedMapping.ContainsKey(key))
      {
        _keyLastAccessedMapping.Remove(key);
      }
    }

    public override bool TryGet(TKey key, out TCacheItem item)
    {
      lock (InternalCache)
      {
        var tryGet = base.TryGet(key, out item);

        if (tryGet)
        {
          UpdateLastAccessTime(new[] { key }, ReferenceTime);
        }

        return tryGet;
      }
    }

    public override IDictionary<TKey, TCacheItem> GetMany(IEnumerable<TKey> keys, out IEnumerable<TKey> missingKeys)
    {
      lock (InternalCache)
      {
        var cachedItemsAndKeysFilteredFromRequested = base.GetMany(keys, out missingKeys);

        // Only the keys that were found are stamped; missing keys get no entry.
        UpdateLastAccessTime(cachedItemsAndKeysFilteredFromRequested.Keys, ReferenceTime);

        return cachedItemsAndKeysFilteredFromRequested;
      }
    }

    public override bool TryAdd(TKey key, TCacheItem item, bool guaranteeEjectionOnNextPurgeUnused)
    {
      lock (InternalCache)
      {
        var tryAdd = base.TryAdd(key, item, guaranteeEjectionOnNextPurgeUnused);

        // A failed add leaves any earlier stamp unchanged.
        if (tryAdd)
        {
          UpdateLastAccessTime(new[] { key }, ReferenceTime);
        }

        return tryAdd;
      }
    }
  }
}
