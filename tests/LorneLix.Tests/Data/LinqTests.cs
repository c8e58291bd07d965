/*
 * Tests the Lookup and Grouping helpers, nullable decimal sums, and an expression that tests
 * membership in a set of ranges and reports how many parameters it uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorneLix.Collections;
using LorneLix.Data.Expressions;
using LorneLix.Data.Extensions;
using Xunit;

#pragma warning disable CS0618 // Lookup and Grouping are marked obsolete but are the library's own helpers.
namespace LorneLix.Tests.Data
{
    using LorneLix.Data.Linq;

    public class LinqTests
    {
        [Fact]
        public void LookupGroupsAddsAndCombines()
        {
            // Items are grouped under "even" or "odd" by the key selector.
            var lookup = new Lookup<string, int>(new[] { 1, 2, 3, 4 }, i => i % 2 == 0 ? "even" : "odd");
            Assert.Equal(new[] { 2, 4 }, lookup["even"]);
            // A missing key gives an empty sequence, not an exception.
            Assert.Empty(lookup["none"]);
            lookup.AddEmpty("zero");
            Assert.True(lookup.Contains("zero"));
            // Count is in keys: even, odd and the empty zero.
            Assert.Equal(3, lookup.Count);

            var other = new Lookup<string, int>(new Dictionary<string, IEnumerable<int>> { { "odd", new[] { 5 } }, { "big", new int[0] } });
            // Combine appends to keys that already exist (odd gets 5) and adds new keys, even ones
            // with no items.
            lookup.Combine(other);
            Assert.Equal(new[] { 1, 3, 5 }, lookup["odd"]);
            Assert.True(lookup.Contains("big"));

            Assert.Equal(new[] { "big", "even", "odd", "zero" }, lookup.Select(g => g.Key).OrderBy(k => k));
            // Adding to an existing key is expected to throw here.
            Assert.Throws<InvalidOperationException>(() => lookup.Add("odd", 7));

            // Two groupings with the same key are rejected, and the message gives the count and
            // the key.
            var duplicate = Assert.Throws<Exception>(() => new Lookup<string, int>(new[] { new Grouping<string, int>("a", new[] { 1 }), new Grouping<string, int>("a", new[] { 2 }) }));
            Assert.Contains("2 instances of a", duplicate.Message);
        }

        [Fact]
        public void SumsAndRangeExpressionsOverSequences()
        {
            // All nulls sum to null; otherwise nulls are skipped, so null + 2 + 3 gives 5.
            Assert.Null(new decimal?[] { null, null }.SumNullable());
            Assert.Equal(5m, new decimal?[] { null, 2m, 3m }.SumNullable());
            // The selector overload sums the selected values, giving zero rather than null here.
            Assert.Equal(0m, new[] { "a" }.SumNullable(s => (decimal?)0m));

            // Both ends of each range are included, giving 1 to 3 and 7 to 9; two ranges with two
            // bounds each make 4 parameters.
            var (expression, parameterCount) = ExpressionHelper.GetInRangesExpression(new[] { new Range<int>(1, 3), new Range<int>(7, 9) }, (int i) => i);
            Assert.Equal(new[] { 1, 2, 3, 7, 8, 9 }, Enumerable.Range(0, 11).Where(expression.Compile()));
            Assert.Equal(4, parameterCount);
        }
    }
}
