using System.Collections.Generic;

namespace lornelix.Data.Caching
{
	public interface IPurgeableCache<TKey, TCacheItem>
		: IPurgeable, ICache<TKey, TCacheItem>
	{
		/// <summary>
		/// When the flag is true, the key is evicted on the next PurgeUnused regardless of how it
		/// was used.
		/// </summary>
		bool TryAdd(TKey key, TCacheItem item, bool guaranteeEjectionOnNextPurgeUnused);
		void PurgeKeys(IEnumerable<TKey> keys, string reason);	//used to force purging of a bad key in a cache based upon some business rule that renders an item stale. Ideally a cache strategy would handle most cases of "stale" (i.e. clients know longer care) but occasionally this is useful.
	}
}
