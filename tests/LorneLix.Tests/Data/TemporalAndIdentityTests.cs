/*
 * Tests TemporalValue and TemporalValues for timestamped readings and the change between them,
 * TemporalContext windows, DataDateRange lookup and mapping, DateTimeOffset rounding and stepping,
 * and equality, ordering and serialisation of Identity, IdentityWithInterval and StringIdentity.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using LorneLix.Data;
using Xunit;

namespace LorneLix.Tests.Data
{
    public class TemporalAndIdentityTests
    {
        /// <summary>
        /// Day gives midnight UTC on a day in 2020.
        /// </summary>
        private static DateTimeOffset Day(int month, int day) => new DateTimeOffset(2020, month, day, 0, 0, 0, TimeSpan.Zero);

        [Fact]
        public void TemporalValuesKeepTheLastTwoReadingsAndTheirChange()
        {
            var values = new TemporalValues<decimal>();
            Assert.True(values.Current.IsEmpty());

            values = values.Update(new TemporalValue<decimal>(Day(1, 1), 200m));
            // An update with the same time and value returns the same instance.
            Assert.Same(values, values.Update(new TemporalValue<decimal>(Day(1, 1), 200m)));
            values = values.Update(new TemporalValue<decimal>(Day(1, 2), 250m));

            Assert.Equal(200m, values.Previous.Value);
            // 250 - 200 = 50, and 50 / 200 = 0.25.
            Assert.Equal(50m, DecimalTemporalValueHelper.Delta(values.Previous, values.Current));
            Assert.Equal(0.25m, DecimalTemporalValueHelper.DeltaPercentage(values.Previous, values.Current));
            // From an empty previous value the change counts as 1.
            Assert.Equal(1m, DecimalTemporalValueHelper.DeltaPercentage(TemporalValue<decimal>.Empty, values.Current));
            // A null previous value counts as zero, so the change to 5 is 5.
            Assert.Equal(5m, NullableDecimalTemporalValueHelper.Delta(new TemporalValue<decimal?>(Day(1, 1), null), new TemporalValue<decimal?>(Day(1, 2), 5m)));
            // Empty is not the same as a reading at the default time with value zero.
            Assert.NotEqual(TemporalValue<decimal>.Empty, new TemporalValue<decimal>(default(DateTimeOffset), 0m));
            Assert.Equal(new TemporalValue<string>(Day(1, 1), null), new TemporalValue<string>(Day(1, 1), null));
            // Empty can be found as a hash set member.
            Assert.Contains(TemporalValue<string>.Empty, new HashSet<TemporalValue<string>> { TemporalValue<string>.Empty });

            // The comparer puts later dates first and Empty last.
            var sorted = new[] { values.Previous, TemporalValue<decimal>.Empty, values.Current }
                .OrderBy(v => v, new TemporalValueDateDescendingComparer<decimal>()).ToList();
            Assert.Equal(new[] { values.Current, values.Previous, TemporalValue<decimal>.Empty }, sorted);

            // A point of 10 January with 9 days back and 1 day forward spans 1 to 11 January.
            var context = new TemporalContext(Day(1, 10), TimeSpan.FromDays(9), TimeSpan.FromDays(1));
            Assert.Equal(Day(1, 1), context.Start);
            Assert.Equal(Day(1, 11), context.End);
            // A context made from one date is contained when that date is inside the window.
            Assert.True(context.Contains(new TemporalContext(Day(1, 5))));
            Assert.False(context.Contains(new TemporalContext(Day(1, 12))));
            // Construction throws when the first date lies outside the other two.
            Assert.Throws<ArgumentOutOfRangeException>(() => new TemporalContext(Day(2, 1), Day(1, 1), Day(1, 31)));
        }

        [Fact]
        public void DateRangesFindTheRangeHoldingAnInstantAndMapItemsIntoThem()
        {
            // Each range ends where the next one starts.
            var january = new DataDateRange<string>("jan", Day(1, 1), Day(2, 1));
            var february = new DataDateRange<string>("feb", Day(2, 1), Day(3, 1));
            var februaryRevised = new DataDateRange<string>("feb2", Day(2, 1), Day(3, 1));
            var ranges = new[] { february, january, februaryRevised };

            Assert.Equal(0, january.CompareTo(Day(1, 15)));
            // At its end date January compares as -1, so the end is not included; February
            // compares as 1 to a date before it.
            Assert.Equal(-1, january.CompareTo(Day(2, 1)));
            Assert.Equal(1, february.CompareTo(Day(1, 31)));
            // Both February ranges hold 10 February, and februaryRevised, the later of the two in
            // the array, is returned.
            Assert.Same(februaryRevised, ranges.WhereStartAndEndEncompass(Day(2, 10)));
            Assert.Null(ranges.WhereStartAndEndEncompass(Day(4, 1)));
            // One range is returned for each distinct Data value that holds the date.
            Assert.Equal(new[] { february, februaryRevised },
                         ranges.WhereStartAndEndEncompassPartitioned(Day(2, 10), r => r.Data).OrderBy(r => r.Data));

            var items = new[] { Day(1, 20), Day(2, 10), Day(1, 3), Day(5, 1) };
            var midJanuary = new DataDateRange<string>("mid", Day(1, 15), Day(3, 1));
            // Each item goes into every range that holds it: 20 January lands in january and
            // midJanuary, 1 May in none, so the map has three keys and each list comes out in date
            // order.
            var map = new[] { february, january, midJanuary }.Map(items, d => d);
            Assert.Equal(new[] { Day(1, 3), Day(1, 20) }, map[january]);
            Assert.Equal(new[] { Day(2, 10) }, map[february]);
            Assert.Equal(new[] { Day(1, 20), Day(2, 10) }, map[midJanuary]);
            Assert.Equal(3, map.Count);

            var at = new DateTimeOffset(2020, 1, 1, 10, 7, 0, TimeSpan.Zero);
            // 10:07 rounds up to 10:10 and to 10:30.
            Assert.Equal(at.AddMinutes(3), at.RoundUpToNearest5Minute());
            Assert.Equal(at.AddMinutes(23), at.RoundUpToNearest30Minute());
            // Steps of one hour from 10:07 stop before 12:37, giving three instants.
            var range = at.Range(TimeSpan.FromHours(1), at.AddHours(2.5));
            Assert.Equal(new[] { at, at.AddHours(1), at.AddHours(2) }, range);
            Assert.All(range.Zip(range, (a, b) => b - a), gap => Assert.Equal(TimeSpan.Zero, gap));
        }

        [Fact]
        public void IdentitiesCompareByIdAndStringIdentitiesCarryNamesAndAliases()
        {
            Assert.Equal(new Identity<int>(5), new Identity<int>(5));
            Assert.NotEqual(new Identity<int>(5), new Identity<int>(6));
            // An Identity converts implicitly to its id.
            int raw = new Identity<int>(7);
            Assert.Equal(7, raw);

            // The slot is the five-minute interval holding the date, and Next is the following
            // one.
            var slot = FiveMinuteInterval.Get(Day(1, 1));
            Assert.Equal(new UnitSlot(1, slot), new UnitSlot(1, slot));
            Assert.Equal(new UnitSlot(1, slot).GetHashCode(), new UnitSlot(1, slot).GetHashCode());
            Assert.NotEqual(new UnitSlot(1, slot), new UnitSlot(1, slot.Next()));
            Assert.NotEqual(new UnitSlot(1, slot), new UnitSlot(2, slot));
            // Equality through the identity interface also takes the interval into account.
            Assert.True(new UnitSlot(1, slot).Equals((IIdentity<int>)new UnitSlot(1, slot)));
            Assert.False(new UnitSlot(1, slot).Equals((IIdentity<int>)new UnitSlot(1, slot.Next())));

            var south = new Region("SA1", "South Australia", new[] { "SA", "South" });
            var regions = new List<Region> { new Region("VIC1", "Victoria"), south, new Region("NSW1", "New South Wales", new[] { "NSW" }) };
            Assert.Same(south, regions.Single(r => r.Aliases.Contains("South")));
            // StringIdentity equality goes by id only, so a different name still matches.
            Assert.Equal(south, new Region("SA1", "renamed"));
            Assert.True(south.Equals((IIdentity<string>)new Region("SA1", "renamed")));
            // Ids are compared case-sensitively.
            Assert.NotEqual(south, new Region("sa1", "South Australia"));
            // Ordering is by id, and the string cast gives the id.
            Assert.Equal(new[] { "NSW1", "SA1", "VIC1" }, regions.OrderBy(r => r).Select(r => (string)r));
            // A region made without aliases has an empty list, not null.
            Assert.Empty(regions[0].Aliases);
            // A null name is rejected.
            Assert.Throws<ArgumentNullException>(() => new Region("QLD1", null));

            // The hash code survives a DataContract round trip.
            var serializer = new DataContractSerializer(typeof(Region));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, south);
            stream.Position = 0;
            Assert.Equal(south.GetHashCode(), serializer.ReadObject(stream).GetHashCode());
        }

        /// <summary>
        /// UnitSlot pairs an int id with a five-minute interval.
        /// </summary>
        private sealed class UnitSlot : IdentityWithInterval<int, FiveMinuteInterval>
        {
            public UnitSlot(int id, FiveMinuteInterval interval) : base(id, interval)
            {
            }
        }

        /// <summary>
        /// Region adds constructors with and without aliases to StringIdentity.
        /// </summary>
        [DataContract]
        private sealed class Region : StringIdentity
        {
            public Region(string id, string name) : base(id, name)
            {
            }

            public Region(string id, string name, IEnumerable<string> aliases) : base(id, name, aliases)
            {
            }
        }
    }
}
