/*
 * Reads a list element by index, returning a fallback instead of throwing when the index is
 * negative or past the end. For a list of 3 items, index 3 returns the fallback.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace LorneLix.Extensions
{
    public static class IListExtensions
    {
        #region Methods

        public static T GetIndexOrDefault<T>(this IList<T> collection, int index)
        {
            return collection.GetIndexOrDefault(index, default(T));
        }

        public static T GetIndexOrDefault<T>(this IList<T> collection, int index, T defaultValue)
        {
            if (index < 0 || index >= collection.Count)
                return defaultValue;

            return collection[index];
        }

        #endregion
    }
}
