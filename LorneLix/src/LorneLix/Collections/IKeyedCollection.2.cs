/*
 * Adds key-based removal, a bool-returning add and clearing to the read-only keyed collection.
 */
namespace lornelix.Collections
{
    public interface IKeyedCollection<TKey, TValue> : IReadableKeyedCollection<TKey, TValue>
    {
        bool Remove(TKey key);
        bool TryAdd(TKey key, TValue value);
        void Clear();
    }
}
