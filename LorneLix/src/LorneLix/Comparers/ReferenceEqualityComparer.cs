/*
 * Treats values as equal only when they are the same reference. Hashing uses object identity
 * through RuntimeHelpers, so any overridden Equals or GetHashCode is ignored.
 */
#region Usings

using System.Collections.Generic;
using System.Runtime.CompilerServices;

#endregion

namespace LorneLix.Comparers
{
    public class ReferenceEqualityComparer<T> : EqualityComparer<T>
    {
        #region Methods

        public override bool Equals(T x, T y)
        {
            return ReferenceEquals(x, y);
        }

        public override int GetHashCode(T obj)
        {
            return obj.IsNull() ? 0 : RuntimeHelpers.GetHashCode(obj);
        }

        #endregion
    }
}
