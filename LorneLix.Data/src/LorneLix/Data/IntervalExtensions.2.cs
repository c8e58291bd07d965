using System;
using System.Collections.Generic;
using System.Linq;
using lornelix.Collections;
using lornelix.Linq;

namespace lornelix.Data
{
	public static class IntervalExtensions
	{
		/// <summary>
		/// Converts the specified interval into a list of specific intervals starting with .
		/// </summary>
		/// <typeparam name="TInterval">The type of the interval.</typeparam>
		/// <param name="interval">The interval to build the range from.</param>
		/// <param name="countBackward">The count backward.</param>
		/// <param name="countForward">The count forward.</param>
		/// <returns></returns>
		public static IEnumerable<TInterval> Range<TInterval>(this TInterval interval, int countBackward, int countForward)
			where TInterval : Interval<TInterval>
		{
			// Previous intervals come nearest-first, so after Take they are reversed to keep the
			// whole result in time order; a count of zero or less adds none.
			var counted = countBackward > 0
				? interval.PreviousAsEnumerable().Take(countBackward).Reverse()
				: Enumerable.Empty<TInterval>();

			// The given interval always sits between the backward and forward parts, so the result
			// holds at least one item.
			counted = counted.Concat(Enumerable.Repeat(interval, 1));

			if (countForward > 0)
			{
				// Example: Range(x, 2, 1) yields x-2, x-1, x, x+1.
				counted = counted.Concat(interval.NextAsEnumerable().Take(countForward));
			}

			return counted;
		}

		/// <summary>
		/// Splits a set of <see cref="IInterval"/> into sequential groups and converts to a (IntervalStart, IntervalEnd) range
		/// </summary>
		/// <typeparam name="TInterval">The type of the t interval.</typeparam>
		/// <param name="intervals">The intervals.</param>
		/// <returns></returns>
		public static IEnumerable<Range<TInterval>> PartitionSequential<TInterval>(this IEnumerable<TInterval> intervals)
			where TInterval : IInterval
		{
			return intervals.PartitionSequential(i => i);
		}

		/// <summary>
		/// Splits a set of <see cref="IInterval"/> into sequential groups based on the end date and converts to a (valueSelector(IntervalStart), valueSelector(IntervalEnd)) range based on the input interval.
		/// </summary>
		/// <typeparam name="TInterval">The type of the t interval.</typeparam>
		/// <typeparam name="TProperty">The type of the property type to be set as val then</typeparam>
		/// <param name="intervals">The intervals.</param>
		/// <param name="valueSelector">The value selector.</param>
		/// <returns></returns>
		public static IEnumerable<Range<TProperty>> PartitionSequential<TInterval, TProperty>(this IEnumerable<TInterval> intervals, Func<TInterval, TProperty> valueSelector)
			where TInterval : IInterval
		{
			// Duplicates are dropped and intervals ordered by end, so a run is only detected when
			// each end meets the next start exactly.
			var sorted = intervals.Distinct().OrderBy(i => i.IntervalEnd).ToList();
			if (sorted.IsEmpty())
			{
				// Empty input yields no ranges at all rather than a single empty range.
				yield break;
			}

			var start = sorted.First();
			var previous = start;

			var toSkip = 1;
			foreach (var current in sorted.Skip(toSkip))
			{
				// A gap, or any overlap, closes the current run; example: ends 10:01,10:02 then
				// 10:05 give two ranges.
				if (previous.IntervalEnd != current.IntervalStart)
				{
					yield return new Range<TProperty>(valueSelector(start), valueSelector(previous));
					start = current;
				}

				previous = current;
			}

			// The last run is never closed inside the loop, so it is emitted here.
			yield return new Range<TProperty>(valueSelector(start), valueSelector(sorted.Last()));			
		}
	}
}
