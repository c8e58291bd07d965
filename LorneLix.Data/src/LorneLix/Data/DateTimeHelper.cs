/*
 * Rounds DateTimeOffset values up to fixed tick boundaries and builds evenly spaced sequences of
 * instants. Both Range overloads wrap an endless DateTimeOffsetEnumerator and bound it with
 * TakeWhile or Take.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorneLix.Data
{
    public static class DateTimeHelper
    {
        private static readonly long FiveMinuteTicks = TimeSpan.FromMinutes(5).Ticks;
        private static readonly long ThirtyMinuteTicks =
            TimeSpan.FromMinutes(30).Ticks;

        public static DateTimeOffset RoundUpToNearest5Minute(this DateTimeOffset theTime)
        {
            return RoundUpToNearest(theTime, FiveMinuteTicks);
        }

        public static DateTimeOffset RoundUpToNearest(this DateTimeOffset dateTimeOffset, long periodTicks)
        {
            var ticks = dateTimeOffset.Ticks;
            // DateTimeOffset.Ticks counts the clock time as written, offset included, so rounding
            // follows that wall clock. With a 5-minute period, 10:07 leaves a diff of 2 minutes,
            // and adding 3 minutes gives 10:10. A periodTicks of zero makes the modulo throw.
            var diff = ticks % periodTicks;
            if (diff == 0)
            {
                return dateTimeOffset;
            }

            return dateTimeOffset.AddTicks(periodTicks - diff);
        }

        public static DateTimeOffset RoundUpToNearest30Minute(this DateTimeOffset theTime)
        {
            return RoundUpToNearest(theTime, ThirtyMinuteTicks);
        }

        public static IEnumerable<DateTimeOffset> Range(this DateTimeOffset start, TimeSpan period, DateTimeOffset end)
        {
            // The end is inclusive, and TakeWhile stops at the first value past it. A start later
            // than end yields nothing.
            return new DateTimeOffsetEnumerator(start, period).TakeWhile((d) => d <= end);
        }

        public static IEnumerable<DateTimeOffset> Range(this DateTimeOffset start, TimeSpan period, int count)
        {
            return new DateTimeOffsetEnumerator(start, period).Take(count);

        }

        /// <summary>
        /// Stepping back one tick from a range End gives the last instant that
        /// CompareTo(DateTimeOffset) treats as inside, since End itself counts as outside.
        /// </summary>
        public static DateTimeOffset Previous(this DateTimeOffset theTime)
        {
            return theTime.AddTicks(-1);
        }

        public static DateTimeOffset Next(this DateTimeOffset theTime)
        {
            return theTime.AddTicks(1);
        }

    }
}
