/*
 * Orders ranges by their own CompareTo, but returns 0 whenever y contains x, so a contained range
 * compares equal to its container.
 */
#region Usings

using System;
using System.Collections.Generic;

#endregion

namespace LorneLix.Comparers
{
    public class RangeContainsComparer<T> : Comparer<IRange<T>>
        where T : IComparable<T>
    {
        #region Methods
        public override int Compare(IRange<T> x, IRange<T> y)
        {
            if (ReferenceEquals(x, y))
                return 0;

            if (x == null)
                return -1;

            if (y == null)
                return 1;

            // Containment is checked in one direction only: if x contains y, the call still falls
            // through to CompareTo.
            if (!y.Contains(x))
                return x.CompareTo(y);

            return 0;
        }

        #endregion
    }
}
