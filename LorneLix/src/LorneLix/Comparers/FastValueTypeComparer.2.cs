/*
 * Compares structs directly by their generic CompareTo. It does no reference or null checks, since
 * value types need neither.
 */
#region Usings

using System;
using System.Collections.Generic;

#endregion

namespace lornelix.Comparers
{
    public class FastValueTypeComparer<T> : Comparer<T> where T : struct, IComparable<T>
    {
        #region Methods

        public override int Compare(T x, T y)
        {
            return x.CompareTo(y);
        }

        #endregion
    }
}
