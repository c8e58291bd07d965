/*
 * Adds each item of a sequence to a collection one Add call at a time, in enumeration order. An
 * empty sequence adds nothing.
 */
#region Usings

using System.Collections.Generic;

#endregion

namespace LorneLix.Extensions
{
    public static class ICollectionExtensions
    {
        #region Methods

        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> collectionToAdd)
        {
            foreach (T item in collectionToAdd)
            {
                collection.Add(item);
            }
        }

        #endregion
    }
}
