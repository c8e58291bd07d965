/*
 * Tests inclusive integer ranges and their merge, intersect and map helpers, then
 * ConcurrentRangeKeyedDictionary, which maps runs of keys to values, joins touching runs that hold
 * equal values and splits runs on overwrite or removal. It also covers read-only copies, the
 * builder for them and the Merge, Overlap and Subset combinators. One test uses two events to hold
 * a reader partway through and shows that writes wait until that reader has finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LorneLix.Collections;
using Xunit;

namespace LorneLix.Tests.Core
{
    public class RangeTests
    {
        [Fact]
        public void RangesAreInclusiveAndMergeIntersectAndMapItems()
        {
            // Both ends are inclusive: 3 and 7 are in the range, 8 is not.
            var range = Range.Create(3, 7);
            Assert.True(range.Contains(3) && range.Contains(7) && !range.Contains(8));
            // Ranges sharing just one end point (7) already overlap.
            Assert.True(range.Overlaps(Range.Create(7, 9)) && !range.Overlaps(Range.Create(8, 9)));
            // CompareTo against a point is positive when the point lies below the range, zero
            // inside it and negative above it.
            Assert.True(range.CompareTo(1) > 0 && range.CompareTo(5) == 0 && range.CompareTo(9) < 0);

            // Merge: (1,3), (2,6) and (5,9) chain together into (1,9), while (12,14) stays apart
            // because 10 and 11 are in neither; input order does not matter.
            var merged = new IRange<int>[] { Range.Create(5, 9), Range.Create(1, 3), Range.Create(2, 6), Range.Create(12, 14) }.Merge();
            Assert.Equal(new[] { (1, 9), (12, 14) }, merged.Select(r => (r.Start, r.End)));

            // 3..7 and 5..12 share 5..7; disjoint ranges give an empty Maybe.
            var intersection = range.Intersection(Range.Create(5, 12)).Value;
            Assert.Equal((5, 7), (intersection.Start, intersection.End));
            Assert.False(range.Intersection(Range.Create(8, 9)).HasValue);

            var later = Range.Create(12, 14);
            // Each item goes to the range that holds it, in input order: 13 to later, 4 and 7 to
            // range; 1 and 8 fit neither and are dropped.
            var mapped = new[] { 13, 1, 4, 7, 8 }.MapInto(new[] { later, range });
            Assert.Equal(new[] { 4, 7 }, mapped[range]);
            Assert.Equal(new[] { 13 }, mapped[later]);
        }

        [Fact]
        public void RangeKeyedDictionaryMergesSplitsAndBuildsReadonlyCopies()
        {
            var dictionary = new ConcurrentRangeKeyedDictionary<int, string>();
            // 1..5 and 6..8 touch (5 + 1 = 6) and hold the same value, so the next assertion finds
            // one run, 1..8.
            dictionary.SetRange(1, 5, "a");
            dictionary.SetRange(6, 8, "a");
            Assert.Equal(new[] { (1, 8, "a") }, dictionary.Ranges);

            // Writing 3..4 inside 1..8 splits it into 1..2 "a", 3..4 "b" and 5..8 "a".
            dictionary.SetRange(3, 4, "b");
            // TryAdd refuses a key that is already covered, whatever the value.
            Assert.False(dictionary.TryAdd(2, "c"));
            // 9 touches 5..8 and carries the same value, so that run grows to 5..9.
            Assert.True(dictionary.TryAdd(9, "a"));
            // Removing 6 splits 5..9 into 5..5 and 7..9.
            Assert.True(dictionary.TryRemove(6));
            Assert.Equal(new[] { (1, 2, "a"), (3, 4, "b"), (5, 5, "a"), (7, 9, "a") }, dictionary.Ranges);
            // Count is in keys, not runs: 1, 2, 3, 4, 5, 7, 8, 9 gives 8.
            Assert.Equal(8, dictionary.Count);
            Assert.Equal("b", dictionary.Get(4).Value);
            Assert.False(dictionary.Get(6).HasValue);
            // GetRange returns the whole run that holds the key.
            Assert.Equal((3, 4, "b"), dictionary.GetRange(3).Value);

            // Trace: 5..6 "c" takes key 5 from 3..5 "b", leaving 3..4; it does not join 8..8
            // because 7 is empty. 13..16 "a" takes 13 and 14 from 12..14, leaving 12..12 "c".
            var gaps = new ConcurrentRangeKeyedDictionary<int, string>();
            gaps.SetRange(3, 5, "b");
            gaps.SetRange(8, 8, "c");
            gaps.SetRange(12, 14, "c");
            gaps.SetRange(21, 25, "c");
            gaps.SetRange(5, 6, "c");
            gaps.SetRange(13, 16, "a");
            Assert.Equal(new[] { (3, 4, "b"), (5, 6, "c"), (8, 8, "c"), (12, 12, "c"), (13, 16, "a"), (21, 25, "c") }, gaps.Ranges);

            // The read-only copy has the same runs and answers lookups the same way.
            var copy = dictionary.AsReadonly();
            Assert.Equal(dictionary.Ranges, copy.Ranges);
            Assert.Equal("a", copy.Get(8).Value);
            Assert.False(copy.Get(6).HasValue);
            foreach (var map in new[] { dictionary, copy })
            {
                // GetRanges clips runs to the query: 3..4 becomes 4..4, 5..5 stays, and the empty
                // key 6 adds nothing.
                Assert.Equal(new[] { (4, 4, "b"), (5, 5, "a") }, map.GetRanges(Range.Create(4, 6)));
                Assert.Equal(new[] { (2, 2, "a"), (3, 3, "b") }, map.GetRanges(Range.Create(2, 3)));
            }

            // The builder rejects overlapping runs; 1..5 and 5..9 share key 5, so Build throws.
            var builder = new ReadonlyRangeKeyedDictionary<int, string>.Builder();
            builder.AddRange(1, 5, "x");
            builder.AddRange(5, 9, "y");
            Assert.Throws<Exception>(() => builder.Build());
            // Reset clears what was added; runs may be added out of order, as the sorted result
            // shows.
            builder.Reset();
            builder.AddRange(10, 12, "x");
            builder.AddRange(1, 2, "y");
            var two = builder.Build();
            // With exactly two runs, Build returns the two-run specialised type.
            Assert.IsType<ReadonlyTwoRangeKeyedDictionary<int, string>>(two);
            Assert.Equal(new[] { (1, 2, "y"), (10, 12, "x") }, two.Ranges);

            var pair = new ConcurrentRangeKeyedDictionary<int, string>();
            pair.SetRange(1, 3, "a");
            pair.SetRange(7, 9, "a");
            // 1..3 and 7..9 share a value but have a gap, so they stay two runs and the copy is
            // again the two-run type.
            var pairCopy = pair.AsReadonly();
            Assert.IsType<ReadonlyTwoRangeKeyedDictionary<int, string>>(pairCopy);
            // The first and last keys holding "a" are 1 and 9, across both runs.
            Assert.Equal((1, 9), (pairCopy.FirstWithValueOrDefault("a"), pairCopy.LastWithValueOrDefault("a")));
        }

        [Fact]
        public void RangeKeyedDictionaryChangesWaitForItsReaders()
        {
            var empty = new ConcurrentRangeKeyedDictionary<int, string>();
            var source = new ConcurrentRangeKeyedDictionary<int, string>();
            source.SetRange(0, 3, "a");
            var cuts = new ConcurrentRangeKeyedDictionary<int, string>();
            cuts.SetRange(0, 1, "x");
            cuts.SetRange(2, 3, "y");
            // Intersect keeps the source's value and cuts it at the other map's run boundaries.
            var pieces = source.Intersect(cuts);
            Assert.Equal(new[] { (0, 1, "a"), (2, 3, "a") }, pieces.Ranges);

            // Each case pairs a map with a write on it: SetRange on an empty map, and AsReadonly
            // on pieces, which is also expected to wait for the reader.
            foreach (var (map, write) in new (ConcurrentRangeKeyedDictionary<int, string>, Action)[] { (empty, () => empty.SetRange(1, 3, "a")), (pieces, () => pieces.AsReadonly()) })
            {
                var reading = new ManualResetEventSlim();
                var resume = new ManualResetEventSlim();
                // The key sequence signals after yielding 1 and then blocks until resume is set,
                // holding GetMany partway through its reading.
                IEnumerable<int> Keys() { yield return 1; reading.Set(); resume.Wait(); yield return 2; }
                var reader = Task.Run(() => map.GetMany(Keys(), out _));
                reading.Wait();
                var writer = Task.Run(write);
                // A writer still running after 200 ms is taken as waiting for the reader; setting
                // resume then lets both finish.
                var waited = !writer.Wait(200);
                resume.Set();
                Task.WaitAll(reader, writer);
                Assert.True(waited);
            }
        }

        [Fact]
        public void MergeOverlapAndSubsetCombineMaps()
        {
            var left = new ConcurrentRangeKeyedDictionary<int, string>();
            left.SetRange(1, 4, "L");
            var right = new ConcurrentRangeKeyedDictionary<int, string>();
            right.SetRange(3, 6, "R");

            // Merge covers every key either map has and passes a Maybe for each side: 1..2 has
            // only left, 3..4 has both, 5..6 has only right.
            var merged = left.Merge(right, (l, r) => (l.HasValue ? l.Value : "-") + (r.HasValue ? r.Value : "-"));
            Assert.Equal(new[] { (1, 2, "L-"), (3, 4, "LR"), (5, 6, "-R") }, merged.Ranges);

            // Overlap keeps only keys both maps hold and passes the plain values.
            var overlap = left.Overlap(right, (l, r) => l + r);
            Assert.Equal(new[] { (3, 4, "LR") }, overlap.Ranges);
            // Subset clips the 1..4 run to 2..3.
            Assert.Equal(new[] { (2, 3, "L") }, left.Subset(2, 3).Ranges);
        }
    }
}
