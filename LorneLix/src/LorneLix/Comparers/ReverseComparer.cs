/*
 * Inverts another comparer's ordering by calling it with the arguments swapped, so sorting with it
 * gives descending order.
 */
#region Usings

using System;
using System.Collections.Generic;

#endregion

namespace LorneLix.Comparers
{
    public class ReverseComparer<T> : Comparer<T>
    {
        #region Fields

        private readonly IComparer<T> BaseComparer;        

        #endregion

        #region Constructor

        public ReverseComparer(IComparer<T> comparer)
        {
            if (comparer == null)
            {
                throw new ArgumentNullException("comparer");
            }

            BaseComparer = comparer;
        }

        #endregion

        #region Methods

        public override int Compare(T left, T right)
        {
            // When both arguments are the same reference, this returns 0 without calling the base
            // comparer.
            if (ReferenceEquals(left, right))
            {
                return 0;
            }

            // Swapping the arguments avoids negating the result, which would overflow on
            // int.MinValue. If base Compare(1,2) is negative, this call evaluates base
            // Compare(2,1) instead.
            return BaseComparer.Compare(right, left);
        }

        #endregion
    }
}
