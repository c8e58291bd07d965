namespace lornelix.Collections
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a range whose bounds are marked by two <see cref="TRangeItem"/> instances and reference a specific <see cref="TValue"/>.
    /// </summary>
    public class RangeValue<TRangeItem, TValue> : Range<TRangeItem>, IRangeValue<TRangeItem, TValue>, IComparable<RangeValue<TRangeItem, TValue>>
    {
        /// <summary>
        /// Set only by the constructors, so the value of a range never changes after construction.
        /// </summary>
        readonly TValue _value; // Cannot ever change

        /// <summary>
        /// Constructs a new <see cref="RangeValue{TRangeItem,TValue}"/>
        /// </summary>
        /// <param name="start">The lower <see cref="TRangeItem"/> bound (inclusive)</param>
        /// <param name="end">The upper <see cref="TRangeItem"/> bound (exclusive)</param>
        /// <param name="data">A <see cref="TValue"/></param>
        public RangeValue(TRangeItem start, TRangeItem end, TValue data)
            : base(start, end)
        {
            this._value = data;
        }

        /// <summary>
        /// Constructs a new <see cref="RangeValue{TRangeItem,TValue}"/>
        /// </summary>
        /// <param name="start">The lower <see cref="TRangeItem"/> bound (inclusive)</param>
        /// <param name="end">The upper <see cref="TRangeItem"/> bound (exclusive)</param>
        /// <param name="data">A <see cref="TValue"/></param>
        /// <param name="comparer">A comparer to use</param>
        public RangeValue(TRangeItem start, TRangeItem end, TValue data, Comparer<TRangeItem> comparer)
            : base(start, end, comparer)
        {
            this._value = data;
        }

        /// <summary>
        /// Provides access to the value of the range
        /// </summary>
        public TValue Value
        {
            get { return this._value; }
        }

        /// <summary>
        /// Orders by start bound, then by end bound; Value takes no part, so equal bounds with
        /// different values compare as 0. A null other sorts first.
        /// </summary>
        public int CompareTo(RangeValue<TRangeItem, TValue> other)
        {
            if (ReferenceEquals(this, other))
            {
                return 0;
            }
            if (other == null)
            {
                return 1;
            }

            // Both bounds go through Comparer, e.g. [1,5) sorts before [1,7) and after [0,9).
            var startComparison = Comparer.Compare(this.startBackingField, other.startBackingField);
            if (startComparison != 0)
            {
                return startComparison;
            }

            return Comparer.Compare(this.endBackingField, other.endBackingField);
        }
    }
}
