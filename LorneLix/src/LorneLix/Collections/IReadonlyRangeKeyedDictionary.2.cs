using System;
using System.Collections.Generic;
using LorneLix.Disposables;

namespace LorneLix.Collections
{
    /// <summary>
    /// A read-only view of a dictionary whose values are stored against ranges of keys.
    /// </summary>
    public interface IReadonlyRangeKeyedDictionary<TKey, TData> : 
        IReadableKeyedCollection<TKey, TData>, 
        IEquatable<IReadonlyRangeKeyedDictionary<TKey, TData>>
    {
        /// <summary>
        /// Each range is returned with inclusive Start and End and its stored value.
        /// </summary>
        IEnumerable<(TKey Start, TKey End, TData Data)> Ranges { get; }
        int RangeCount { get; }

        /// <summary>
        /// returns the containing range (inclusive) for a key.. maybe
        /// </summary>
        Maybe<(TKey Start, TKey End, TData Data)> GetRange(in TKey key);

        /// <summary>
        /// Intersection of the ranges of data within the other range
        /// returns overlapping Ranges only (NOT the ranges overlap + connect)
        /// </summary>
        IEnumerable<(TKey Start, TKey End, TData Data)> GetRanges(IRange<TKey> range);

        /// <summary>
        /// Returns default(TKey) if not found
        /// </summary>
        TKey FirstWithValueOrDefault(in TData value);

        /// <summary>
        /// Returns default(TKey) if not found
        /// </summary>
        TKey LastWithValueOrDefault(in TData value);
    }
}
