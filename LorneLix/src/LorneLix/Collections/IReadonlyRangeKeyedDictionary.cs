/*
 * Read-only range dictionary view: whole-range lookup, first or last key holding a value, and
 * range listing.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace LorneLix.Collections
{
    public interface IReadonlyRangeKeyedDictionary<TKey, TData> : IReadableKeyedCollection<TKey, TData>, IEquatable<IReadonlyRangeKeyedDictionary<TKey, TData>>
    {
        Maybe<(TKey start, TKey end, TData data)> GetRange(in TKey key);
        /// <summary>
        /// Gives the start key of the first range holding the value, or default when there is none.
        /// </summary>
        TKey FirstWithValueOrDefault(in TData value);
        TKey LastWithValueOrDefault(in TData value);
        IEnumerable<(TKey start, TKey end, TData data)> Ranges { get; }
        int RangeCount { get; }
    }
}
