/*
 * Orders IComparable values by their own CompareTo; the same reference compares equal, and x sorts
 * first whenever x.IsNull() holds.
 */
#region Usings

using System;
using System.Collections.Generic;

#endregion

namespace LorneLix.Comparers
{
    public class ComparableComparer<T> : Comparer<T>
        where T : IComparable<T>
    {
        #region Methods

        public override int Compare(T x, T y)
        {
            if (ReferenceEquals(x, y)) return 0;
            if (x.IsNull()) return -1;       

            return x.CompareTo(y);
        }

        #endregion
    }
}
