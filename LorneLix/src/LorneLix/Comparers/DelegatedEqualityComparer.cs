/*
 * Treats two objects as equal when a selected property of each is equal, so sets and dictionaries
 * can key whole objects by one member. Equals and GetHashCode both run the same selector and then
 * use the default comparer of the property type, so objects that are equal always get equal hash
 * codes.
 */
#region Usings

using System;
using System.Collections.Generic;

#endregion

namespace LorneLix.Comparers
{
    public class DelegatedEqualityComparer<T, TProperty> : EqualityComparer<T>
         where T : class
    {
        #region Fields

        private readonly Func<T, TProperty> Selector;
        private readonly EqualityComparer<TProperty> Comparer;

        #endregion

        #region Constructor

        public DelegatedEqualityComparer(Func<T, TProperty> selector)
        {
            Selector = selector;
            Comparer = EqualityComparer<TProperty>.Default;
        }

        #endregion

        #region Methods

        public override bool Equals(T x, T y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x == null) return false;
            if (y == null) return false;
            TProperty xProperty = Selector(x);
            TProperty yProperty = Selector(y);

            return Comparer.Equals(xProperty, yProperty);
        }

        public override int GetHashCode(T obj)
        {
            // A null object hashes to 0. This matches Equals, where null is equal only to null.
            if (obj == null) return 0;
            TProperty prop = Selector(obj);
            return Comparer.GetHashCode(prop);
        }

        #endregion
    }
}
