#region Usings
using System;
using System.Collections.Generic;
using LorneLix.Comparers;

#endregion

namespace LorneLix.Extensions
{
    /// <summary>
    /// Calling Reverse twice wraps the comparer twice rather than returning the original.
    /// </summary>
    public static class ComparerExtensions
    {
        #region Methods

        /// <summary>
        /// Returns a comparer that imposes the reverse ordering of the input comparer.
        /// </summary>
        /// <param name="comparer">An IComparer or other type with an internal comparer.</param>
        /// <returns>Opposite ordering of the input comparer.</returns>
        public static IComparer<T> Reverse<T>(this IComparer<T> comparer)
        {
            // Fails at the extension call with the same exception the ReverseComparer constructor
            // would throw.
            if (comparer == null)
            {
                throw new ArgumentNullException("comparer");
            }

            return new ReverseComparer<T>(comparer);
        }

        #endregion
    }
}
