#region Usings

using System;
using System.Collections;
using System.Collections.Generic;

#endregion

namespace LorneLix.Comparers
{
    /// <summary>
    /// Short-circuits on the same reference before asking the wrapped comparer, through both the
    /// generic and the non-generic interfaces.
    /// </summary>
    public class ReferenceCheckFirstEqualityComparer<T> : IEqualityComparer<T>, IEqualityComparer
    {
        #region Fields

        private readonly IEqualityComparer<T> BaseComparer;

        #endregion

        #region Constructor

        public ReferenceCheckFirstEqualityComparer(IEqualityComparer<T> comparer)
        {
            // Rejecting null here means later calls never need to check the wrapped comparer.
            if (comparer == null)
            {
                throw new ArgumentNullException("comparer");
            }

            BaseComparer = comparer;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Determines whether the specified objects are equal by checking for reference equality first, if no reference
        /// before falling back to the base comparer.
        /// </summary>
        /// <param name="left">The first object of type T to compare.</param>
        /// <param name="right">The second object of type T to compare.</param>
        /// <returns>true if the specified objects are equal; otherwise, false.</returns>
        public bool Equals(T left, T right)
        {
            return ReferenceEquals(left, right) || BaseComparer.Equals(left, right) ? true : false;
        }

        bool IEqualityComparer<T>.Equals(T left, T right)
        {
            // Calls made through IEqualityComparer<T> take the same path as the public method.
            return ReferenceEquals(left,right) ||  BaseComparer.Equals(left, right) ? true : false;
        }

        public int GetHashCode(T obj)
        {
            return BaseComparer.GetHashCode(obj);
        }

        #endregion

        #region IEqualityComparer Methods
        bool IEqualityComparer.Equals(object x, object y)
        {
            // This compares references, so two separate boxes of equal values fall through to the
            // wrapped comparer.
            if( x == y)
                return true;
            return BaseComparer.Equals((T)x, (T)y) ? true : false;
        }

        int IEqualityComparer.GetHashCode(object obj)
        {
            // A non-T argument throws InvalidCastException here.
            return GetHashCode((T)obj);
        }
        #endregion
     
    }
}
