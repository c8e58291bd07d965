/*
 * Read-only contract for a keyed collection: enumerates key/value pairs and exposes keys, values,
 * count, key tests and lookup by Get or TryGetValue.
 */
namespace lornelix.Collections
{
    using System.Collections.Generic;

    public interface IReadableKeyedCollection<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        IEnumerable<TKey> Keys { get; }
        IEnumerable<TValue> Values { get; }
        bool ContainsKey(TKey key);
        TValue Get(TKey key);
        bool TryGetValue(TKey key, out TValue value);
        int Count { get; }
    }
}
