/*
 * Keyed collection adding single-key insert and removal to lookups.
 */
namespace LorneLix.Collections
{
    public interface IKeyedCollection<TKey, TData> : IReadableKeyedCollection<TKey, TData>
    {
        bool TryRemove(in TKey key);
        bool TryAdd(in TKey key, in TData value);
    }
}
