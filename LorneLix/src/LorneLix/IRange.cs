namespace lornelix
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    /// <summary>
    /// Represents a range with the same <see cref="TRangeItem"/> item marking the <see cref="Start"/> and <see cref="End"/> of the range with a specific <see cref="TValue"/>.
    /// </summary>
    public interface IRangeValue<TRangeItem, out TValue> : IRange<TRangeItem>, IComparable<IRange<TRangeItem>>, IComparable<TRangeItem>
    {
        /// <summary>
        /// The data carried by the whole range, not by single items.
        /// </summary>
        TValue Value { get; }
    }

    /// <summary>
    /// Bounds form a half-open interval [Start, End): e.g. [2,5) contains 2, 3 and 4 but not 5.
    /// Comparable both to other ranges and to single items.
    /// </summary>
    public interface IRange<T> : IComparable<IRange<T>>, IComparable<T>
    {
        /// <summary>
        /// The lower bound value of the range.  The lower bound is inclusive.
        /// </summary>
        T Start { get; }

        /// <summary>
        /// The upper bound value of the range.  The upper bound is exclusive.
        /// </summary>
        T End { get; }

        /// <summary>
        /// Determines if <paramref name="other"/> is contained within this range
        /// </summary>
        bool Contains(T other);

        /// <summary>
        /// Determines if <paramref name="other"/> is completely contained withing this range.
        /// Returns false if the <paramref name="other"/> overlaps any part of this range
        /// </summary>
        bool Contains(IRange<T> other);

        /// <summary>
        /// Determines if <see cref="other"/> overlaps any part of this range.
        /// Will always return false if <see cref="other"/> is completely contained withing this range.
        /// </summary>
        bool Overlaps(IRange<T> other);
    }
}
