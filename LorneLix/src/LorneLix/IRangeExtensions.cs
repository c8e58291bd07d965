/*
 * Extensions that relate sorted ranges to the items and ranges around them. MapAction walks
 * ordered ranges and ordered items together, once each, and MapInto collects its pairs into a
 * lookup. Merge folds sorted ranges with Range.MergeUnchecked. The Intersection overloads clip one
 * range to another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorneLix.Collections;

namespace LorneLix
{
    public static class IRangeExtensions
    {
        /// <summary>
        /// Each item appears under at most one range key, because MapAction consumes an item once
        /// it matches. Ranges that receive no item do not appear as keys.
        /// </summary>
        public static ILookup<TRange, TItem> MapInto<TRange, TItem>(
            this IEnumerable<TItem> mappedItems,
            IEnumerable<TRange> rangeItems)
            where TRange : IRange<TItem>
            where TItem : IComparable<TItem>
        {
            var mappings = new List<Tuple<TRange, TItem>>();
            rangeItems.MapAction(mappedItems, (key, item) => mappings.Add(new Tuple<TRange, TItem>(key, item)));
            return mappings.ToLookup(t => t.Item1, t => t.Item2);
        }

        public static void MapAction<TRange, TItem>(
            this IEnumerable<TRange> ranges,
            IEnumerable<TItem> items,
            Action<TRange, TItem> mappingAction)
            where TRange : IRange<TItem>
            where TItem : IComparable<TItem>
        {
            // Both inputs are sorted so that a single forward pass over the items serves every
            // range; itemIndex is never reset between ranges.
            var orderedRanges = ranges.OrderBy(d => d);
            var orderedItems = items
                .OrderBy(item => item)
                .ToArray();

            var itemIndex = 0;
            foreach (var range in orderedRanges)
            {
                while (itemIndex < orderedItems.Length)
                {
                    var item = orderedItems[itemIndex];
                    // Zero pairs the item with this range and consumes it. A negative result moves
                    // on to the next range while keeping the item. A positive result drops the
                    // item for good. With overlapping ranges, an item goes only to the first range
                    // in order that returns zero.
                    var compareResult = range.CompareTo(item);
                    if (compareResult == 0)
                    {
                        mappingAction(range, item);
                        itemIndex++;
                    }
                    else if (compareResult < 0)
                        break;
                    else
                        itemIndex++;
                }
            }
        }

        public static IEnumerable<IRange<TItem>> Merge<TItem>(this IEnumerable<IRange<TItem>> ranges)
            where TItem : IComparable<TItem>
        {
            return ranges.Merge(Comparer<IRange<TItem>>.Default);
        }

        public static IEnumerable<IRange<TItem>> Merge<TItem>(this IEnumerable<IRange<TItem>> ranges, IComparer<IRange<TItem>> comparer)
            where TItem : IComparable<TItem>
        {
            // Holds the range being built up. It stays null only until the first sorted range is
            // read, so empty input yields nothing.
            IRange<TItem> lastMergeRange = null;
            foreach(var r in ranges.OrderBy(range => range, comparer))
            {
                if(lastMergeRange == null)
                {
                    lastMergeRange = r;
                    continue;
                }
                // When the pair cannot be combined, the accumulated range is emitted and r starts
                // the next run. A merged result replaces the accumulator, so it may absorb further
                // ranges.
                var m = Range.MergeUnchecked(lastMergeRange, r, comparer);
                if(m.HasValue)
                {
                    lastMergeRange = m.Value;
                }
                else
                {
                    yield return lastMergeRange;
                    lastMergeRange = r;
                }
            }
            // Emits the final accumulated range, which the loop never reaches for the last run.
            if (lastMergeRange != null)
                yield return lastMergeRange;
        }

        /// <summary>
        /// Takes the later start and the earlier end; for example, 1..5 with 3..8 gives 3..5.
        /// Ranges that only touch, such as 1..3 and 3..5, pass the test and give 3..3.
        /// </summary>
        public static Maybe<IRange<T>> Intersection<T>(this IRange<T> first, IRange<T> second)
            where T : IComparable<T>
        {
            //No intertion if not overlapping
            if (first.Start.CompareTo(second.End) > 0 || first.End.CompareTo(second.Start) < 0)
                return Maybe.Empty;

            return Maybe.Create<IRange<T>>(Range.Create<T>(first.Start.CompareTo(second.Start) >= 0 ? first.Start : second.Start, first.End.CompareTo(second.End) >= 0 ? second.End : first.End));
        }

        public static Maybe<IRange<T>> Intersection<T>(this IRange<T> first, T start, T end)
            where T : IComparable<T>
        {
            //No intertion if not overlapping
            if (first.Start.CompareTo(end) > 0 || first.End.CompareTo(start) < 0)
                return Maybe.Empty;

            return Maybe.Create<IRange<T>>(Range.Create<T>(first.Start.CompareTo(start) >= 0 ? first.Start : start, first.End.CompareTo(end) >= 0 ? end : first.End));
        }

        /// <summary>
        /// Uses the comparer instead of IComparable and skips the overlap test. It clips first and
        /// returns empty only when the clipped start lies after the clipped end; for example, 1..5
        /// with 7..9 gives start 7 and end 5, so the result is empty.
        /// </summary>
        public static Maybe<IRange<T>> Intersection<T>(this IRange<T> first, T start, T end, IComparer<T> comparer)
        {
            var intersectionStart = comparer.Compare(first.Start, start) >= 0 ? first.Start : start;
            var intersectionEnd = comparer.Compare(first.End, end) >= 0 ? end : first.End;
            return comparer.Compare(intersectionStart, intersectionEnd) > 0 ? Maybe.Empty : Maybe.Create<IRange<T>>(Range.Create<T>(intersectionStart, intersectionEnd));
        }
    }
}
