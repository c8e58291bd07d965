/*
 * Orders temporal values newest first, then Empty values, then null references. For example,
 * values at 10:00 and 11:00 sort as 11:00, 10:00.
 */
using System;
using System.Collections.Generic;

namespace LorneLix.Data
{
    public class TemporalValueDateDescendingComparer<T> : Comparer<TemporalValue<T>>
    {
        public override int Compare(TemporalValue<T> x, TemporalValue<T> y)
        {
            if(x == null && y == null) return 0;
            if(x == null) return 1;
            if(y == null) return -1;

            if(x.IsEmpty() && y.IsEmpty()) return 0;
            if(x.IsEmpty()) return 1;
            if(y.IsEmpty()) return -1;

            // y considered before x for descending
            return y.Time.CompareTo(x.Time);
        }
    }
}
