/*
 * Mutable range-keyed dictionary: each stored range of keys maps to one value, and whole ranges
 * can be set, removed, copied, subtracted or intersected.
 */
using System;

namespace LorneLix.Collections
{
    public interface IRangeKeyedDictionary<TKey, TData> : IReadonlyRangeKeyedDictionary<TKey, TData>, IKeyedCollection<TKey, TData>, IEquatable<ConcurrentRangeKeyedDictionary<TKey, TData>>
    {
        void RemoveRange(in TKey start, in TKey end);
        void SetRange(in TKey start, in TKey end, in TData item);
        new TData this[in TKey key] { get; set; }
        IRangeKeyedDictionary<TKey, TData> Clone();
        /// <summary>
        /// Counts individual keys across all ranges, unlike RangeCount, which counts ranges.
        /// </summary>
        int Count { get; }
        IRangeKeyedDictionary<TKey, TData> Except(IRangeKeyedDictionary<TKey, TData> other);
        IRangeKeyedDictionary<TKey, TData> Intersect(IRangeKeyedDictionary<TKey, TData> other);

    }
}
