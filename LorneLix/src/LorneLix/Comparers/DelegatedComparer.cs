#region Usings

using System;
using System.Collections.Generic;

#endregion

namespace LorneLix.Comparers
{
    /// <summary>
    /// Holds the shared null ordering used by DelegatedComparer&lt;T&gt;.
    /// </summary>
    public class DelegatedComparer
    {
        #region Methods

        /// <summary>
        /// Helper method to simplify writing of comparison methods
        /// </summary>
        /// <typeparam name="T">The object to compare</typeparam>
        /// <param name="x">Item x</param>
        /// <param name="y">Item y</param>
        /// <param name="comparerFunc">The function handling comparison</param>
        /// <returns></returns>
        public static int Compare<T>(T x, T y, Func<T, T, int> comparerFunc)
        {
            if (ReferenceEquals(x, y)) return 0;
            // Null sorts before any non-null value, so comparerFunc only ever receives two
            // non-null arguments.
            if (x == null) return -1;
            if (y == null) return 1;
            return comparerFunc.Invoke(x, y);
        }

        #endregion
    }

    /// <summary>
    /// Adapts a Func to Comparer&lt;T&gt;. The class constraint keeps the null checks meaningful.
    /// </summary>
    public class DelegatedComparer<T> : Comparer<T>
        where T : class
    {
        #region Fields

        private readonly Func<T, T, int> CompareFunc;

        #endregion

        #region Constructor

        public DelegatedComparer(Func<T, T, int> comparerFunc)
        {
            CompareFunc = comparerFunc;
        }

        #endregion

        #region Methods

        public override int Compare(T x, T y)
        {
            return DelegatedComparer.Compare(x, y, CompareFunc);
        }

        #endregion
    }
}
