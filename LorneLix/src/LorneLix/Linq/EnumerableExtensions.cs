using System;
using System.Collections.Generic;
using System.Linq;

namespace LorneLix.Linq
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// True when the sequence holds no item; reads at most one item.
        /// </summary>
        public static bool IsEmpty<T>(this IEnumerable<T> source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            return !source.Any();
        }
    }
}
