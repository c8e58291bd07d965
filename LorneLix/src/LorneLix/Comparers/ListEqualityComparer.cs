/*
 * Compares lists item by item, in order, using either a supplied item comparer or the element
 * type's default one. Equals checks the counts first and then walks both sequences. GetHashCode
 * folds each item's hash into one running value, so lists that are equal always hash alike.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace LorneLix.Comparers
{
    public class ListEqualityComparer<T> : EqualityComparer<IList<T>>
    {
        #region Fields

        private static ListEqualityComparer<T> _default;

        private readonly IEqualityComparer<T> _itemComparer;
        private const int b = 378551;

        #endregion

        #region Methods

        /// <summary>
        /// The shared instance is created lazily on first access and uses the default item
        /// comparer.
        /// </summary>
        public static ListEqualityComparer<T> Default
        {
            get
            {
                if (_default == null) _default = new ListEqualityComparer<T>();
                return _default;
            }

        }

        public ListEqualityComparer()
            : this(null)
        {
        }

        public ListEqualityComparer(IEqualityComparer<T> itemComparer)
        {
            _itemComparer = itemComparer ?? EqualityComparer<T>.Default;
        }

        public override bool Equals(IList<T> x, IList<T> y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;
            // When the counts differ, the method returns early without enumerating any items.
            if (x.Count != y.Count) return false;

            return x.SequenceEqual(y, _itemComparer);
        }

        public override int GetHashCode(IList<T> obj)
        {
            if (obj == null) return 0;

            int hash = 0;

            // This is a rolling polynomial hash, so order matters. Items hashing 1 then 2 give
            // 0*b+1 = 1, then 1*b+2 = 378553. The reversed order, 2 then 1, gives 757103.
            foreach (T item in obj)
                hash = hash * b + _itemComparer.GetHashCode(item);

            return hash;
        }
       
        #endregion
    }
}
