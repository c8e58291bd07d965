/*
 * Extension methods that round a DateTimeOffset up to a multiple of a tick period, step it by one
 * tick, and build sequences of evenly spaced times. Both Range overloads wrap an endless
 * DateTimeOffsetEnumerator and stop it with TakeWhile or Take.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace lornelix.Data {
    public static class DateTimeHelper {

        private static readonly long FiveMinuteTicks = TimeSpan.FromMinutes(5).Ticks;
        private static readonly long ThirtyMinuteTicks = TimeSpan.FromMinutes(30).Ticks;

        public static DateTimeOffset RoundUpToNearest5Minute(this DateTimeOffset theTime) {
            return RoundUpToNearest(theTime, FiveMinuteTicks);
        }

        /// <summary>
        /// Rounds on the clock-time ticks, so the offset is kept and the result lines up with the
        /// wall clock. With a five minute period, 10:07 leaves a remainder of two minutes, so three
        /// minutes are added to give 10:10, while 10:05 is returned unchanged. A periodTicks of
        /// zero throws DivideByZeroException.
        /// </summary>
        public static DateTimeOffset RoundUpToNearest(this DateTimeOffset dateTimeOffset, long periodTicks) {
            long remainder = dateTimeOffset.Ticks % periodTicks;

            if (remainder == 0) { return dateTimeOffset; }

            return dateTimeOffset.AddTicks(periodTicks - remainder);
        }

        public static DateTimeOffset RoundUpToNearest30Minute(this DateTimeOffset theTime) {
            return RoundUpToNearest(theTime, ThirtyMinuteTicks);
        }

        /// <summary>
        /// The end is inclusive, and a start after end yields nothing.
        /// </summary>
        public static IEnumerable<DateTimeOffset> Range(this DateTimeOffset start, TimeSpan period, DateTimeOffset end) {
            return new DateTimeOffsetEnumerator(start, period).TakeWhile(d => d <= end);
        }


        public static IEnumerable<DateTimeOffset> Range(this DateTimeOffset start, TimeSpan period, Int32 count) {
            return new DateTimeOffsetEnumerator(start, period).Take(count);
        }

        public static DateTimeOffset Previous(this DateTimeOffset theTime) {
            return theTime.AddTicks(-1);
        }

        public static DateTimeOffset Next(this DateTimeOffset theTime) {
            return theTime.AddTicks(1);
        }
    }

    public class DateTimeOffsetEnumerator : IEnumerable<DateTimeOffset> {

        private readonly TimeSpan _Period;
        private readonly DateTimeOffset _Start;
        private DateTimeOffset _Current;

        public DateTimeOffsetEnumerator(DateTimeOffset start, TimeSpan period) {
            _Start = start;
            _Period = period;
        }

        /// <summary>
        /// Restarts from _Start on each enumeration and never ends, so callers must bound it.
        /// </summary>
        public IEnumerator<DateTimeOffset> GetEnumerator() {

            _Current = _Start;
            yield return _Current;
            while (true) {
                _Current = _Current.Add(_Period);
                yield return _Current;
            }
            // ReSharper disable once FunctionNeverReturns
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
    }
}
