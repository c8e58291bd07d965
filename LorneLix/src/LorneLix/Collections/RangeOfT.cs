using System;
using System.Collections.Generic;

namespace LorneLix.Collections
{
    /// <summary>
    /// A range of items from Start to End, both inclusive, ordered by a comparer.
    /// </summary>
    public class Range<T> : IRange<T>
    {
        protected readonly T startBackingField;
        protected readonly T endBackingField;

        public Range(T start, T end) : this(start, end, Comparer<T>.Default)
        {
        }

        public Range(T start, T end, Comparer<T> comparer)
        {
            startBackingField = start;
            endBackingField = end;
            Comparer = comparer;
        }

        public Comparer<T> Comparer { get; }

        public T Start => startBackingField;

        public T End => endBackingField;

        public bool Contains(T other) => Comparer.Compare(startBackingField, other) <= 0 && Comparer.Compare(other, endBackingField) <= 0;

        public bool Contains(IRange<T> other) => Contains(other.Start) && Contains(other.End);

        public bool Overlaps(IRange<T> other) => Comparer.Compare(startBackingField, other.End) <= 0 && Comparer.Compare(other.Start, endBackingField) <= 0;

        /// <summary>
        /// Orders by Start, then by End; a null other sorts first.
        /// </summary>
        public int CompareTo(IRange<T> other)
        {
            if (other is null)
                return 1;
            var i = Comparer.Compare(startBackingField, other.Start);
            return i != 0 ? i : Comparer.Compare(endBackingField, other.End);
        }

        /// <summary>
        /// 0 when the range contains the item, less than 0 when the item lies after it, more than 0
        /// when it lies before it.
        /// </summary>
        public int CompareTo(T other)
        {
            if (Comparer.Compare(other, startBackingField) < 0)
                return 1;
            return Comparer.Compare(other, endBackingField) > 0 ? -1 : 0;
        }

        public bool Equals(IRange<T> other) => other != null && Comparer.Compare(startBackingField, other.Start) == 0 && Comparer.Compare(endBackingField, other.End) == 0;

        public override bool Equals(object obj) => obj is IRange<T> other && Equals(other);

        public override int GetHashCode() => HashCodeHelper.ComputeHashCode(startBackingField, endBackingField);

    }

    public static partial class Range
    {
        /// <summary>
        /// Joins two ranges, the first not starting after the second, when the second starts
        /// inside the first; otherwise empty.
        /// </summary>
        public static Maybe<IRange<T>> MergeUnchecked<T>(IRange<T> first, IRange<T> second, IComparer<IRange<T>> comparer)
        {
            if (!first.Contains(second.Start))
                return Maybe.Empty;

            return Maybe.Create(first.Contains(second.End) ? first : Create(first.Start, second.End));
        }
    }
}
