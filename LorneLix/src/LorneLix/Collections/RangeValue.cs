/*
 * Pairs a range with a value and orders such pairs by start, then by end, using the range's own
 * comparer; the value plays no part in the ordering.
 */
using LorneLix.Collections;
using System;
using System.Collections.Generic;

namespace LorneLix.Collections
{
    public class RangeValue<TRangeItem, TValue> : Range<TRangeItem>, IRangeValue<TRangeItem, TValue>, IComparable<RangeValue<TRangeItem, TValue>>
    {
        private readonly TValue _value;

        public RangeValue(TRangeItem start, TRangeItem end, TValue data) : base(start, end) => _value = data;

        public RangeValue(TRangeItem start, TRangeItem end, TValue data, Comparer<TRangeItem> comparer) : base(start, end, comparer) => _value = data;

        public TValue Value => _value;

        /// <summary>
        /// The same instance compares as 0 and a null other sorts first; the end only breaks ties
        /// between equal starts.
        /// </summary>
        public int CompareTo(RangeValue<TRangeItem, TValue> other)
        {
            if (ReferenceEquals(this, other))
                return 0;
            if (other is null)
                return 1;
            var i = this.Comparer.Compare(this.startBackingField, other.startBackingField);
            if (i != 0)
                return i;
            return this.Comparer.Compare(this.endBackingField, other.endBackingField);
        }
    }
}
