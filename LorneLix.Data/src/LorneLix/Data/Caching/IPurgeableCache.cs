/*
 * Joins caching with purging, adding an add that can force ejection on the next unused purge and a
 * purge of named keys.
 */
using System.Collections.Generic;

namespace LorneLix.Data.Caching
{
  public interface IPurgeableCache<TKey, TCacheItem> : IPurgeable, ICache<TKey, TCacheItem>
  {
    bool TryAdd(TKey key, TCacheItem item, bool guaranteeEjectionOnNextPurgeUnused);

    void PurgeKeys(IEnumerable<TKey> keys, string reason);
  }
}
