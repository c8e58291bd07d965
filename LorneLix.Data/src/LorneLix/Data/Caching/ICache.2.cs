/*
 * Contract for a keyed cache: single or batch lookup that reports missing keys, adding an item,
 * and listing keys and values.
 */
using System.Collections.Generic;

namespace lornelix.Data.Caching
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
