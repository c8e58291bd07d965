/*
 * Read side of a keyed collection: membership test, lookup returning Maybe, and key enumeration.
 */
using System.Collections.Generic;

namespace LorneLix.Collections
{
    public interface IReadableKeyedCollection<TKey, TData> : IEnumerable<KeyValuePair<TKey, TData>>
    {
        bool ContainsKey(in TKey key);
        Maybe<TData> Get(in TKey key);
        IEnumerable<TKey> Keys { get; }
    }
}
