/*
 * Declares a keyed cache with single lookup, batch lookup that reports keys not found, and an add
 * that reports success.
 */
using System.Collections.Generic;

namespace LorneLix.Data.Caching
{
  public interface ICache<TKey, TCacheItem>
  {
    IEnumerable<TKey> Keys { get; }

    IEnumerable<TCacheItem> Values { get; }

    bool TryGet(TKey key, out TCacheItem item);

    IDictionary<TKey, TCacheItem> GetMany(IEnumerable<TKey> keys, out IEnumerable<TKey> missingKeys);

    bool TryAdd(TKey key, TCacheItem item);
  }
}
