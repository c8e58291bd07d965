using System;
using System.Collections.Generic;
using System.Linq;

namespace LorneLix.Data
{
    /// <summary>
    /// Extensions to make range checks easier
    /// </summary>
    public static class DateRangedExtensions
    {
        /// <summary>
        /// Returns all <see cref="IDateRange"/> items that encompass the passed <paramref name="instant"/> grouped by the results of <paramref name="partitionFunction"/>
        /// </summary>
        public static IEnumerable<T> WhereStartAndEndEncompassPartitioned<T, TId>(this IEnumerable<T> items, DateTimeOffset instant, Func<T, TId> partitionFunction) where T : IDateRange => 
            items == null
                ? throw new ArgumentNullException(nameof(items))
                : partitionFunction == null 
                    ? throw new ArgumentNullException(nameof(partitionFunction))
                    : items.Where(d => d.CompareTo(instant) == 0)
                         .GroupBy(partitionFunction)
                         .Select(g => g.OrderByDescending(d => d).First());

        /// <summary>
        /// Returns all <see cref="IDateRange"/> items that encompass the passed <paramref name="instant"/> grouped by the <see cref="IIdentifiable{TId}.Id"/> property
        /// </summary>
        public static IEnumerable<T> WhereStartAndEndEncompassPartitioned<T, TId>(this IEnumerable<T> items, DateTimeOffset instant) where T : IDateRange, IIdentifiable<TId> => 
            items == null
                ? throw new ArgumentNullException(nameof(items))
                : items.WhereStartAndEndEncompassPartitioned<T, TId>(instant, i => i.Id);

        /// <summary>
        /// Returns all <see cref="IDateRange"/> items that encompass the passed <paramref name="instant"/> grouped by the <see cref="IIdentifiable{TId}.Id"/> property
        /// </summary>
        public static IEnumerable<T> WhereStartAndEndEncompassPartitioned<T>(this IEnumerable<T> items, DateTimeOffset instant) where T : IDateRange, IIdentifiable<string> =>
            items == null
                ? throw new ArgumentNullException(nameof(items))
                : items.WhereStartAndEndEncompassPartitioned<T, string>(instant);

        /// <summary>
        /// Returns the highest ordered <see cref="IDateRange"/> item that encompasses the passed <paramref name="instant"/>
        /// </summary>
        public static T WhereStartAndEndEncompass<T>(this IEnumerable<T> items, DateTimeOffset instant) where T : IDateRange => 
            items == null
                ? throw new ArgumentNullException(nameof(items))
                : items.Where(d => d.CompareTo(instant) == 0)
                         .OrderByDescending(d => d)
                         .FirstOrDefault();

        /// <summary>
        /// Returns a lookup of <typeparamref name="TItem"/> based on the date found by <paramref name="extractDateFunction"/> being within <typeparamref name="TRange"/>
        /// </summary>
        public static ILookup<TRange, TItem> Map<TRange, TItem>(this IEnumerable<TRange> rangeItems, IEnumerable<TItem> mappedItems, Func<TItem, DateTimeOffset> extractDateFunction) where TRange : IDateRange
        {
            if (rangeItems == null) { throw new ArgumentNullException(nameof(rangeItems)); }

            if (mappedItems == null) { throw new ArgumentNullException(nameof(mappedItems)); }

            if (extractDateFunction == null) { throw new ArgumentNullException(nameof(extractDateFunction)); }

            // Ranges that receive no items are absent from the lookup. An item matched by several
            // overlapping ranges appears under each of them.
            var mappings = new List<Tuple<TRange, TItem>>();
            rangeItems.ApplyMappingAction(mappedItems, extractDateFunction, (key, item) => mappings.Add(new Tuple<TRange, TItem>(key, item)));
            return mappings.ToLookup(t => t.Item1, t => t.Item2);
        }


        /// <summary>
        /// Applies <paramref name="mappingAction"/> to each combination of <paramref name="dates"/> and <paramref name="items"/>
        /// </summary>
        public static void ApplyMappingAction<TRange, TItem>(this IEnumerable<TRange> dates, IEnumerable<TItem> items, Func<TItem, DateTimeOffset> extractDateFunction, Action<TRange, TItem> mappingAction) where TRange : IDateRange
        {
            if (dates == null) { throw new ArgumentNullException(nameof(dates)); }

            if (items == null) { throw new ArgumentNullException(nameof(items)); }

            if (extractDateFunction == null) { throw new ArgumentNullException(nameof(extractDateFunction)); }

            if (mappingAction == null) { throw new ArgumentNullException(nameof(mappingAction)); }

            // Both sequences are sorted so that a single forward pass over the items is enough.
            // extractDateFunction runs again for each item during the scan, so it must return the
            // same value every time.
            var orderedDates = dates.OrderBy(d => d);
            var orderedItems = items.OrderBy(extractDateFunction).ToArray();

            var first = 0;
            foreach (var date in orderedDates)
            {
               // Each range starts at the first item not yet dropped, so overlapping ranges share items.
               var index = first;
               while(index < orderedItems.Length)
                {
                    var item = orderedItems[index];
                    var itemDate = extractDateFunction(item);
                    var comparisonResult = date.CompareTo(itemDate);
                    if (comparisonResult == 0) // found one
                    {
                        mappingAction(date, item);
                        index++; // could be the first of many for this date, also we've exhausted this one
                        continue;
                    }
                    else if (comparisonResult < 0) // date too high, need to inspect the next date
                    {
                        // The item is at or past this range's End, so it is kept for the next
                        // range.
                        break;
                    }
                    else // date too low, move to the next item
                    {
                        // The item lies before this range's Start. Later ranges start no earlier
                        // in this order, so the item is dropped for good.
                        first = ++index;
                        continue;
                    }
                }
            }
        }
    }
}
