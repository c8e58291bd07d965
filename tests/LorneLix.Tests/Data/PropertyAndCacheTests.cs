/*
 * Tests ExtractedProperty, which reads a value together with units taken from an attribute and a
 * description taken from Display; the UnitsOfMeasure enumeration; Cache with its add-once rule and
 * purges; TimeoutCache; and PurgeableController, which passes each purge call on to registered
 * caches and strategies. The purge calls are given a fixed instant, so results do not depend on
 * the clock.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using LorneLix.Data;
using LorneLix.Data.Caching;
using LorneLix.Data.Caching.Implementation;
using Xunit;

namespace LorneLix.Tests.Data
{
    public class PropertyAndCacheTests
    {
        /// <summary>
        /// Noon is the fixed instant passed to every purge call.
        /// </summary>
        private static readonly DateTimeOffset Noon = new DateTimeOffset(2020, 1, 1, 12, 0, 0, TimeSpan.Zero);

        [Fact]
        public void ExtractedPropertiesCarryValueUnitsAndDescription()
        {
            var reading = new Reading { Output = 12.5m, Site = "North" };

            // The source object, two strings and a selector make the property; type, units and
            // description come from the selected member.
            var output = ExtractedProperty.CreateForValueType(reading, "output", "Output", (Reading r) => r.Output);
            Assert.Equal(12.5m, output.Value);
            Assert.Equal(typeof(decimal), output.PropertyType);
            // The units come from the attribute on Output, and the instance is the shared static
            // one.
            Assert.Same(UnitsOfMeasure.Megawatt, output.UnitsOfMeasure);
            Assert.Equal("MW", output.UnitsOfMeasure.DisplayName);
            Assert.Equal("Output now", output.Description);
            // A null source gives a property whose Value is null instead of an exception.
            Assert.Null(ExtractedProperty.CreateForValueType<Reading, decimal>(null, "output", "Output", r => r.Output).Value);
            // The optional formatter turns 12.5 into "12.5 MW".
            Assert.Equal("12.5 MW", ExtractedProperty.CreateForValueType(reading, "output", "Output", (Reading r) => r.Output, v => v + " MW").Value);

            var site = ExtractedProperty.CreateForNullable(reading, "site", "Site", (Reading r) => r.Site);
            Assert.Equal("North", site.Value);
            // With no units attribute the units are NotApplicable, and with no Display attribute
            // the description is null.
            Assert.Same(UnitsOfMeasure.NotApplicable, site.UnitsOfMeasure);
            Assert.Null(site.Description);

            // A filter returning false gives no property at all.
            Assert.Null(ExtractedProperty.CreateForNullable(reading, "site", "Site", (Reading r) => r.Site, filter: r => false));
            // A filter that throws also gives null, so its exception does not reach the caller.
            Assert.Null(ExtractedProperty.CreateForNullable(reading, "site", "Site", (Reading r) => r.Site, filter: r => throw new InvalidOperationException()));
            // CreateForNullable on a decimal property is expected to throw.
            Assert.Throws<InvalidOperationException>(() => ExtractedProperty.CreateForNullable(reading, "output", "Output", (Reading r) => r.Output));

            Assert.Equal("CO\u2082e", UnitsOfMeasure.Co2Equivalent.DisplayName);
            // Parsing the int of the enum value returns the same static instance.
            Assert.Same(UnitsOfMeasure.MegawattHour, UnitsOfMeasure.ParseFromValue((int)UnitsOfMeasure.Values.MegawattHour));
        }

        [Fact]
        public void CacheAddsOnceAndPurgesMarkedAndNamedKeys()
        {
            var cache = new Cache<int, string>("id");
            Assert.True(cache.TryAdd(1, "one"));
            Assert.False(cache.TryAdd(1, "uno"));
            // Entries added with true are gone after the next PurgeUnused even though 2 is read by
            // GetMany; 1 and 3, added without it, stay.
            Assert.True(cache.TryAdd(2, "two", true));
            Assert.True(cache.TryAdd(3, "three"));
            Assert.True(cache.TryGet(1, out var one) && one == "one");

            // The repeated 1 appears once in the result; 4 is not cached and is reported as
            // missing.
            var found = cache.GetMany(new[] { 1, 2, 4, 1 }, out var missing);
            Assert.Equal(new[] { 1, 2 }, found.Keys.OrderBy(k => k));
            Assert.Equal(new[] { 4 }, missing);

            cache.PurgeUnused(Noon);
            Assert.False(cache.TryGet(2, out _));
            // A second purge still leaves 1 in place.
            cache.PurgeUnused(Noon);
            Assert.True(cache.TryGet(1, out _));

            Assert.True(cache.TryAdd(4, "four", true));
            // Key 5 is not present and is ignored; 1 and 4 go, marked or not.
            cache.PurgeKeys(new[] { 1, 4, 5 }, "is stale");
            Assert.Equal(new[] { 3 }, cache.Keys);
            // A purged key can be added again, and unmarked it survives the next PurgeUnused.
            Assert.True(cache.TryAdd(4, "four"));
            cache.PurgeUnused(Noon);
            Assert.Equal(new[] { 3, 4 }, cache.Keys.OrderBy(k => k));
            // New keys are added while Keys is being enumerated, and this does not throw; 3 and 4
            // plus 13 and 14 make four values.
            foreach (var key in cache.Keys)
            {
                Assert.True(cache.TryAdd(key + 10, "copy"));
            }
            Assert.Equal(4, cache.Values.Count());
            cache.PurgeAll();
            Assert.Empty(cache.Values);
        }

        [Fact]
        public void TimeoutCacheEjectsItemsUnusedForTheTimeout()
        {
            // The cache learns times only from its constructor and PurgeUnused, starting at Noon
            // with a ten-minute timeout.
            var cache = new TimeoutCache<string, int>(Noon, TimeSpan.FromMinutes(10));
            cache.TryAdd("read", 1);
            cache.TryAdd("idle", 2);

            // At +5 minutes no item has gone ten minutes unused, so both stay.
            cache.PurgeUnused(Noon.AddMinutes(5));
            Assert.True(cache.TryGet("read", out _));
            Assert.Equal(2, cache.Keys.Count());

            // At +10 "idle" has gone exactly ten minutes unread and is ejected, while "read" was
            // read after the +5 purge and stays.
            cache.PurgeUnused(Noon.AddMinutes(10));
            Assert.False(cache.TryGet("idle", out _));
            Assert.True(cache.TryGet("read", out _));

            // At +20 "read" goes too; the assertions fit a read being dated to the latest purge
            // time, +10 here, which makes it ten minutes old.
            cache.PurgeUnused(Noon.AddMinutes(20));
            Assert.Empty(cache.Keys);
        }

        [Fact]
        public void PurgeableControllerPurgesEveryRegisteredCache()
        {
            // Both strategies are given the controller; the failing one throws from every purge,
            // yet the cache is still emptied and the counting strategy still sees all three calls.
            var controller = new PurgeableController();
            var cache = new Cache<int, int>();
            cache.TryAdd(1, 1);
            controller.AddCache(cache);
            var failing = new FailingStrategy(controller);
            var strategy = new CountingStrategy(controller);

            controller.PurgeOld(Noon);
            controller.PurgeUnused(Noon);
            controller.PurgeAll();

            Assert.Empty(cache.Keys);
            // Each call appends a word with a leading space, so Trim leaves the calls in order.
            Assert.Equal("Old Unused All", strategy.Calls.Trim());
            // KeepAlive keeps the failing strategy alive until all three purges have run.
            GC.KeepAlive(failing);
        }

        private sealed class Reading
        {
            [UnitsOfMeasure(UnitsOfMeasure.Values.Megawatt)]
            [Display(Description = "Output now")]
            public decimal Output { get; set; }

            public string Site { get; set; }
        }

        /// <summary>
        /// CountingStrategy records each purge it receives by appending a word to Calls.
        /// </summary>
        private sealed class CountingStrategy : QueryStrategyBase
        {
            public CountingStrategy(IPurgeableController controller) : base(controller)
            {
            }

            public string Calls { get; private set; } = string.Empty;

            public override void PurgeOld(DateTimeOffset currentPointInTime) => Calls += " Old";

            public override void PurgeUnused(DateTimeOffset currentPointInTime) => Calls += " Unused";

            public override void PurgeAll() => Calls += " All";
        }

        /// <summary>
        /// FailingStrategy throws from each purge override.
        /// </summary>
        private sealed class FailingStrategy : QueryStrategyBase
        {
            public FailingStrategy(IPurgeableController controller) : base(controller)
            {
            }

            public override void PurgeOld(DateTimeOffset currentPointInTime) => throw new InvalidOperationException();

            public override void PurgeUnused(DateTimeOffset currentPointInTime) => throw new InvalidOperationException();

            public override void PurgeAll() => throw new InvalidOperationException();
        }
    }
}
