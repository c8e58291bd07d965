/*
 * Tests the interval types, which snap a moment to a fixed-length time slot, step between slots,
 * count slots, convert between slot lengths and compare them. They also test the extension that
 * groups slots into contiguous runs. Every test starts from the fixed instant At and checks slot
 * boundaries against whole minutes built by Time on the same UTC day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorneLix.Data;
using Xunit;

namespace LorneLix.Tests.Data
{
    public class IntervalTests
    {
        /// <summary>
        /// At is 10:07:43 UTC, inside a slot of every length, so each factory has to round: the
        /// five-minute slot ends 10:10, the one-minute slot ends 10:08, and the day slot ends at
        /// the next midnight.
        /// </summary>
        private static readonly DateTimeOffset At = new DateTimeOffset(2014, 5, 15, 10, 7, 43, TimeSpan.Zero);

        private static DateTimeOffset Time(int hour, int minute) => new DateTimeOffset(2014, 5, 15, hour, minute, 0, TimeSpan.Zero);

        [Fact]
        public void FactoriesSnapTimesToSlotsAndStepBetweenThem()
        {
            // A slot is named by its end. 10:07:43 falls in 10:05–10:10, so a time exactly on
            // 10:10 maps to the same slot, and Assert.Same shows the factories hand back one
            // shared instance.
            var five = FiveMinuteInterval.Get(At);
            Assert.Equal(Time(10, 10), five.IntervalEnd);
            Assert.Equal(Time(10, 5), five.IntervalStart);
            Assert.Same(five, FiveMinuteInterval.Get(Time(10, 10)));
            Assert.Same(five, FiveMinuteInterval.FactoryInstance.Create(At.AddMinutes(1)));
            Assert.Equal(Time(10, 15), five.Next().IntervalEnd);
            Assert.Equal(Time(10, 5), five.Previous().IntervalEnd);
            Assert.Same(five, five.Next().Previous());
            Assert.Equal(Time(10, 25), five.OffsetBy(3).IntervalEnd);
            Assert.Equal(Time(9, 55), five.OffsetBy(-3).IntervalEnd);
            // From 10:10 to 11:10 is 60 / 5 = 12 steps.
            Assert.Equal(12, FiveMinuteInterval.FactoryInstance.GetCountBetween(five, FiveMinuteInterval.Get(At.AddHours(1))));
            Assert.Equal(3, five.ItterationCountTo(five.OffsetBy(3)));
            // Range(1, 2) gives one slot before, the slot itself and two after, in order: ends
            // 10:05 to 10:20.
            Assert.Equal(new[] { Time(10, 5), Time(10, 10), Time(10, 15), Time(10, 20) }, five.Range(1, 2).Select(i => i.IntervalEnd));
            // Both end slots are included, so 10:10 to 10:20 gives three slots.
            Assert.Equal(new[] { Time(10, 10), Time(10, 15), Time(10, 20) },
                         Interval<FiveMinuteInterval>.GetAllIntervalsBetween(five, five.OffsetBy(2)).Select(i => i.IntervalEnd));

            var one = OneMinuteInterval.Get(At);
            Assert.Equal(Time(10, 8), one.IntervalEnd);
            Assert.Equal(TimeSpan.FromMinutes(1), OneMinuteInterval.FactoryInstance.Period);
            Assert.Equal(Time(10, 9), OneMinuteInterval.FactoryInstance.GetNext(one).IntervalEnd);
            Assert.Equal(Time(10, 7), one.Previous().IntervalEnd);
            // The factory counts steps (5 here), while IntervalIterator below counts slots
            // inclusively: 6 for the same pair, 1 for a slot with itself, and still 6 when the
            // arguments are reversed.
            Assert.Equal(5, OneMinuteInterval.FactoryInstance.GetCountBetween(one, one.OffsetBy(5)));
            var iterator = new IntervalIterator<OneMinuteInterval>(EqualityComparer<OneMinuteInterval>.Default);
            Assert.Equal(new[] { 6, 1, 6 }, new[] { iterator.GetCountBetween(one, one.OffsetBy(5)), iterator.GetCountBetween(one, one), iterator.GetCountBetween(one.OffsetBy(5), one) });
            // The one-minute slot ending 10:08 converts to the five-minute slot that contains it,
            // which ends at 10:10.
            Assert.Equal(five, new FiveMinuteInterval(one));

            var day = DayInterval.Get(At);
            Assert.Equal(new DateTimeOffset(2014, 5, 16, 0, 0, 0, TimeSpan.Zero), day.IntervalEnd);
            Assert.Equal(new DateTimeOffset(2014, 5, 17, 0, 0, 0, TimeSpan.Zero), day.Next().IntervalEnd);
            // At plus five hours is 15:07 on the same day, so it is the same day slot.
            Assert.Same(day, DayInterval.Get(At.AddHours(5)));
            Assert.Equal(day, new DayInterval(five));

            // Slots of one length order by end and are equal only to the same slot.
            Assert.True(five < five.Next());
            // Slots of different lengths are not equal, even when one lies inside the other.
            Assert.NotEqual<Interval>(five, new DayInterval(At));
            Assert.True(five.CompareTo(five.Previous()) > 0);
        }

        [Fact]
        public void PartitioningGroupsSlotsIntoContiguousRuns()
        {
            var first = FiveMinuteInterval.Get(At);
            // The input is unordered and repeats first.Next(). Offsets {5, 1, 0, 4, 1} must sort
            // into runs 0–1 and 4–5, and the repeat neither splits a run nor adds one.
            var slots = new[] { first.OffsetBy(5), first.Next(), first, first.OffsetBy(4), first.Next() };

            var runs = slots.PartitionIntervalsSequential().ToList();

            Assert.Equal(2, runs.Count);
            Assert.Same(first, runs[0].Start);
            Assert.Same(first.Next(), runs[0].End);
            Assert.Same(first.OffsetBy(4), runs[1].Start);
            Assert.Same(first.OffsetBy(5), runs[1].End);
            // A lone slot forms one run, and no slots form no runs.
            Assert.Single(new[] { first }.PartitionIntervalsSequential());
            Assert.Empty(new FiveMinuteInterval[0].PartitionIntervalsSequential());
        }
    }
}
