/*
 * Adds bulk insertion and multi-key in-place sorting to ObservableCollection. Sort builds a LINQ
 * ordering from the first SortInfo and chains ThenBy or ThenByDescending for each later one. It
 * then rearranges the existing collection with Move calls, so the collection is reordered without
 * being cleared. SortInfo pairs a key selector with a direction.
 */
#region Usings

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LorneLix.Enumerations;

#endregion

namespace LorneLix.Extensions
{
    public static class ObservableCollectionExtensions
    {
        #region Methods

        /// <summary>
        /// Each Add raises its own change notification.
        /// </summary>
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> range)
        {
            foreach (T item in range)
            {
                collection.Add(item);
            }
        }

        public static void Sort<T>(this ObservableCollection<T> collection, params SortInfo<T>[] sortDescriptions) 
        {
            // A null or empty list of sort descriptions leaves the collection untouched.
            if (sortDescriptions == null || sortDescriptions.Length == 0)
                return;

            IOrderedEnumerable<T> ordered = null;
            SortInfo<T> selector = sortDescriptions[0];
            switch (selector.Direction)
            {
                case SortDirection.Ascending:
                    ordered = collection.OrderBy(selector.Selector);
                    break;

                case SortDirection.Descending:
                    ordered = collection.OrderByDescending(selector.Selector);
                    break;
            }

            for (int index = 1; index < sortDescriptions.Length; index++)
            {
                selector = sortDescriptions[index];
                switch (selector.Direction)
                {
                    case SortDirection.Ascending:
                        ordered = ordered.ThenBy(selector.Selector);
                        // Here continue and break behave the same, because the switch is the last
                        // statement in the loop body.
                        continue;

                    case SortDirection.Descending:
                        ordered = ordered.ThenByDescending(selector.Selector);
                        break;
                }
            }

            // The ordering is materialized first so there is a fixed target order to index into
            // while items are being moved.
            List<T> sorted = ordered.ToList();
            if (sorted == null) return;

            // Each pass settles position i, and earlier positions are already final. For [c, a, b]
            // sorted to [a, b, c], a moves from 1 to 0 giving [a, c, b], then b moves from 2 to 1
            // giving [a, b, c], and c is already at 2.
            for (int i = 0; i < sorted.Count; i++)
            {
                if (collection.IndexOf(sorted[i]) != i)
                    collection.Move(collection.IndexOf(sorted[i]), i);
            }

        }

        #endregion
    }

    /// <summary>
    /// Holds a key selector that returns IComparable and a sort direction; both are set once, in
    /// the constructor.
    /// </summary>
    public class SortInfo<T>
    {
        #region Methods

        public SortInfo(Func<T, IComparable> selector, SortDirection direction)
        {
            Selector = selector;
            Direction = direction;
        }

        public Func<T, IComparable> Selector { get; private set; }

        public SortDirection Direction { get; private set; }

        #endregion
    }
}
