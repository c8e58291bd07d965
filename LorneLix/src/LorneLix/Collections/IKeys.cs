/*
 * Declares a key-listing interface and a mutable dictionary of values stored against key ranges,
 * adding range removal and assignment, cloning, set-style difference and intersection, and a
 * read-only view to the read-only contract it extends.
 */
using System.Collections.Generic;

namespace LorneLix.Collections
{
    /// <summary>
    /// Extracted to its own interface for test purposes
    /// </summary>
    public interface IKeys<TKey>
    {
        IEnumerable<TKey> Keys { get; }
    }

    public interface IRangeKeyedDictionary<TKey, TData> : IReadonlyRangeKeyedDictionary<TKey, TData>, IKeyedCollection<TKey, TData>
    {
        void RemoveRange(in TKey start, in TKey end);
        void SetRange(in TKey start, in TKey end, in TData item);
        IRangeKeyedDictionary<TKey, TData> Clone();
        IRangeKeyedDictionary<TKey, TData> Except(IRangeKeyedDictionary<TKey, TData> other);
        IRangeKeyedDictionary<TKey, TData> Intersect(IRangeKeyedDictionary<TKey, TData> other);
        IReadonlyRangeKeyedDictionary<TKey, TData> AsReadonly();
    }
}
