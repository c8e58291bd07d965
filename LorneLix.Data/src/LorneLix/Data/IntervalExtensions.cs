/*
 * Helpers that list a window of neighbouring slots around one interval, and that group a set of
 * intervals into runs of back-to-back slots.
 */
namespace LorneLix.Data
{
    using System.Collections.Generic;
    using System.Linq;
    using LorneLix.Collections;
    using LorneLix.Linq;

    public static class IntervalExtensions
    {
        /// <summary>
        /// Returns countBackward earlier slots, the interval itself and countForward later slots,
        /// in time order. For example, (2, 1) on the five-minute slot ending 10:10 gives 10:00,
        /// 10:05, 10:10 and 10:15. Take bounds the endless neighbour sequences.
        /// </summary>
        public static IEnumerable<TInterval> Range<TInterval>(this TInterval interval, int countBackward, int countForward) where TInterval : Interval<TInterval>
        {
            if (interval == null)
            {
                throw new System.ArgumentNullException(nameof(interval));
            }

            IEnumerable<TInterval> slots;
            // A zero or negative count adds nothing on that side.
            if (countBackward > 0)
            {
                // Previous slots arrive nearest first, so Reverse puts them in time order by
                // buffering them.
                slots = interval.PreviousAsEnumerable().Take(countBackward).Reverse();
            }
            else
            {
                slots = Enumerable.Empty<TInterval>();
            }

            slots = slots.Concat(Enumerable.Repeat(interval, 1));

            if (countForward > 0)
            {
                slots = slots.Concat(interval.NextAsEnumerable().Take(countForward));
            }

            return slots;
        }

        public static IEnumerable<Range<TInterval>> PartitionIntervalsSequential<TInterval>(this IEnumerable<TInterval> intervals) where TInterval : IInterval
        {
            // Distinct relies on the interval type's equality, and the order is by end.
            var sortedEnumerable = intervals.Distinct().OrderBy(i => i.IntervalEnd);
            //storeRange is used to note the start interval of the Range
            var sorted = sortedEnumerable.ToList();

            if (sorted.IsEmpty())
            {
                yield break;
            }

            var storeRange = sorted.First();
            var previous = storeRange;

            foreach (var item in sorted.Skip(1))
            {
                // A run continues only while each slot starts exactly where the previous one
                // ended. Five-minute ends 10:05, 10:10 and 10:20 give the runs 10:05 to 10:10 and
                // 10:20 to 10:20.
                if (previous.IntervalEnd != item.IntervalStart)
                {
                    yield return new Range<TInterval>(storeRange, previous);
                    storeRange = item;
                }

                previous = item;
            }

            // Closes the final run, which exists because the list is not empty here.
            yield return new Range<TInterval>(storeRange, sorted.Last());
        }
    }
}
