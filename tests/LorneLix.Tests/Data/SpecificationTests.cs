/*
 * Tests the specification rules. String rules combine with And, Or and Not, decimal rules pick a
 * property by its name, and a date range rule reads a selected date. Text rules are parsed against
 * a dictionary of named terms and written back by a deconstructing visitor. Matches applies a rule
 * to the shared Names and sorts the result ordinally, so expected arrays are stable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorneLix.Data.Specifications;
using LorneLix.Data.Specifications.Visitors;
using Xunit;

namespace LorneLix.Tests.Data
{
    public class SpecificationTests
    {
        /// <summary>
        /// The mixed case ("Alto") shows that string rules ignore case: "a" StartsWith matches
        /// "Alto", and "Z" EndsWith matches "abz" and "xyz".
        /// </summary>
        private static readonly string[] Names = { "abc", "abz", "xyz", "Alto", "zed" };

        /// <summary>
        /// Each call builds a fresh dictionary. The keys are the term names used in text rules and
        /// match each rule's own key. "c" (contains "L") matches only "Alto".
        /// </summary>
        private static IDictionary<string, ISpecification<string>> Terms() => new Dictionary<string, ISpecification<string>>
        {
            { "a", new StringSpecification("a", StringComparisonOperator.StartsWith, "a") },
            { "b", new StringSpecification("z", StringComparisonOperator.EndsWith, "b") },
            { "c", new StringSpecification("L", StringComparisonOperator.Contains, "c") }
        };

        /// <summary>
        /// Ordinal order puts uppercase first, so "Alto" sorts before "abc".
        /// </summary>
        private static string[] Matches(ISpecification<string> specification) => specification.Apply(Names).OrderBy(s => s, StringComparer.Ordinal).ToArray();

        [Fact]
        public void ConnectivesCombineStringRules()
        {
            var startsA = new StringSpecification("a", StringComparisonOperator.StartsWith, "startsA");
            var endsZ = new StringSpecification("Z", StringComparisonOperator.EndsWith, "endsZ");

            Assert.Equal(new[] { "Alto", "abc", "abz" }, Matches(startsA));
            Assert.Equal(new[] { "abz" }, Matches(startsA.And(endsZ)));
            Assert.Equal(new[] { "Alto", "abc", "abz", "xyz" }, Matches(startsA.Or(endsZ)));
            Assert.Equal(new[] { "xyz", "zed" }, Matches(startsA.Not()));
            // Predicate is an expression tree, so the combined rule also runs as an IQueryable
            // filter.
            Assert.Equal(new[] { "abz" }, Names.AsQueryable().Where(startsA.And(endsZ).Predicate).ToArray());
            // EqualTo ignores case: "ZED" matches "zed".
            Assert.Equal(new[] { "zed" }, Matches(new StringSpecification("ZED", StringComparisonOperator.EqualTo, "zed")));
            // NotEqualTo drops exactly the one equal name.
            Assert.Equal(Names.Length - 1, Matches(new StringSpecification("zed", StringComparisonOperator.NotEqualTo, "notZed")).Length);
            Assert.Equal(Names, Names.Where(TrueSpecification<string>.Instance.Predicate.Compile()));
            Assert.Empty(Matches(FalseSpecification<string>.Instance.Or(FalseSpecification<string>.Instance)));

            // Combined rules compare by structure and operand order, while leaf rules compare by
            // value and operator but not by key.
            Assert.Equal(startsA.And(endsZ), new AndSpecification<string>(startsA, endsZ));
            Assert.NotEqual(startsA.And(endsZ), endsZ.And(startsA));
            Assert.Equal(startsA, new StringSpecification("a", StringComparisonOperator.StartsWith, "other key"));
            Assert.NotEqual<ISpecification<string>>(startsA, new StringSpecification("a", StringComparisonOperator.Contains, "startsA"));
        }

        [Fact]
        public void DecimalAndDateRangeRulesFilterByProperty()
        {
            // may.AddDays(30) is May 31, which lies inside inMay's inclusive end. may.AddMonths(1)
            // is June 1, which lies outside it.
            var may = new DateTimeOffset(2020, 5, 1, 0, 0, 0, TimeSpan.Zero);
            var offers = new[]
            {
                new Offer(5m, may), new Offer(15m, may), new Offer(20m, may.AddDays(30)),
                new Offer(25m, may), new Offer(null, may), new Offer(15m, may.AddMonths(1))
            };
            // The last argument names the property to compare, so one rule class serves any
            // decimal member.
            var overTen = new ParameterisedDecimalPropertySpecification<Offer>(10m, DecimalComparisonOperator.GreaterThan, "over", "Price");
            var upToTwenty = new ParameterisedDecimalPropertySpecification<Offer>(20m, DecimalComparisonOperator.LessThanOrEqual, "upTo", "Price");
            var inMay = new DateRangeSpecification<Offer>("may", may, may.AddDays(30), o => o.At);

            // Prices over 10 and up to 20 give 15, 20 and 15. The 5, the 25 and the null price all
            // fail.
            Assert.Equal(new[] { 15m, 20m, 15m }, offers.Where(overTen.And(upToTwenty).Predicate.Compile()).Select(o => o.Price.Value));
            // Adding inMay removes the June 1 offer, leaving 15 and 20.
            Assert.Equal(new[] { 15m, 20m }, offers.Where(overTen.And(upToTwenty).And(inMay).Predicate.Compile()).Select(o => o.Price.Value));
            Assert.Equal(new[] { 15m, 15m }, offers.Where(new ParameterisedDecimalPropertySpecification<Offer>(15m, DecimalComparisonOperator.EqualTo, "is15", "Price").Predicate.Compile()).Select(o => o.Price.Value));
            Assert.Equal(new[] { 5m }, offers.Where(new ParameterisedDecimalPropertySpecification<Offer>(10m, DecimalComparisonOperator.LessThan, "under", "Price").Predicate.Compile()).Select(o => o.Price.Value));
            // Only 20 and 25 are at least 20, and the null price is not counted.
            Assert.Equal(2, offers.Count(new ParameterisedDecimalPropertySpecification<Offer>(20m, DecimalComparisonOperator.GreaterThanOrEqual, "atLeast", "Price").Predicate.Compile()));
            // Five offers fall in May; only the June 1 offer is out.
            Assert.Equal(5, inMay.Apply(offers).Count());
            // Quantity is Price or else 100, so 5, 15 and 15 are under 20, while the null-priced
            // offer counts as 100.
            Assert.Equal(3, offers.Count(new ParameterisedDecimalPropertySpecification<Offer>(20m, DecimalComparisonOperator.LessThan, "cheap", "Quantity").Predicate.Compile()));
            Assert.True(new DecimalGreaterThanOperator().Equals(DecimalComparisonOperator.GreaterThan));
        }

        [Fact]
        public void BuilderParsesATextRuleAndDeconstructorWritesItBack()
        {
            var terms = Terms();
            // Extra spaces and "AND(" with no gap are accepted. NOT binds tightest, so the rule is
            // a AND (b OR NOT c), which gives "abc" and "abz".
            var rule = SpecificationBuilder.Build("a  AND(b OR NOT c)", terms);

            Assert.Equal(new[] { "abc", "abz" }, Matches(rule));

            var deconstructor = new SpecificationDeconstructor<string>();
            rule.Accept(deconstructor);
            // The deconstructor normalises spacing and writes parentheses only where precedence
            // needs them.
            Assert.Equal("a AND (b OR NOT c)", deconstructor.Expression);
            // Leaf rules are collected left to right.
            Assert.Equal(new[] { "a", "b", "c" }, deconstructor.LeafSpecifications.Select(s => s.Key));

            var grouped = SpecificationBuilder.Build("(a OR b) AND NOT c", Terms());
            var second = new SpecificationDeconstructor<string>();
            grouped.Accept(second);
            Assert.Equal("(a OR b) AND NOT c", second.Expression);
            // (a OR b) gives Alto, abc, abz and xyz, and NOT c removes "Alto".
            Assert.Equal(new[] { "abc", "abz", "xyz" }, Matches(grouped));
            // AND binds tighter than OR, so this reads b OR (c AND (a OR c)), giving abz, xyz and
            // Alto. Grouping as (b OR c) AND (a OR c) would lose "xyz".
            Assert.Equal(new[] { "Alto", "abz", "xyz" }, Matches(SpecificationBuilder.Build("b OR c AND (a OR c)", Terms())));

            var named = new Dictionary<string, ISpecification<string>> { { "alpha", Terms()["a"] }, { "notes", Terms()["c"] } };
            // Term names can be whole words, and redundant parentheses around a single term are
            // accepted.
            Assert.Equal(new[] { "Alto" }, Matches(SpecificationBuilder.Build("(alpha) AND notes", named)));
            Assert.Equal(new[] { "abc", "abz", "xyz", "zed" }, Matches(SpecificationBuilder.Build("NOT notes", named)));

            // Removing a term also drops its connective, and only whole words match, so removing
            // "rice" leaves "price" untouched.
            Assert.Equal("a OR c", SpecificationBuilder.RemoveTermFromExpresssion("a OR b OR c", "b"));
            Assert.Equal("price", SpecificationBuilder.RemoveTermFromExpresssion("price OR rice", "rice"));
            // Adding a term joins it with OR.
            Assert.Equal("a OR b", SpecificationBuilder.AddTermToExpresssion("a", "b"));
        }

        [Fact]
        public void BuilderRejectsUnknownTermsAndEmptyRules()
        {
            var unknown = Assert.Throws<SpecificationParseException>(() => SpecificationBuilder.Build("a AND d", Terms()));
            // The error message quotes the unknown term.
            Assert.Contains("'d'", unknown.Message);
            Assert.Throws<SpecificationParseException>(() => SpecificationBuilder.Build("NOT e", Terms()));
            // An empty rule is refused, as is a term missing from an empty dictionary.
            Assert.Throws<SpecificationParseException>(() => SpecificationBuilder.Build("", Terms()));
            Assert.Throws<SpecificationParseException>(() => SpecificationBuilder.Build("a", new Dictionary<string, ISpecification<string>>()));
        }

        /// <summary>
        /// Price is nullable so the decimal rules meet a missing value, and Quantity gives a second
        /// decimal property for selection by name.
        /// </summary>
        public sealed class Offer
        {
            public Offer(decimal? price, DateTimeOffset at)
            {
                Price = price;
                At = at;
            }

            public decimal? Price { get; }

            public decimal Quantity => Price ?? 100m;

            public DateTimeOffset At { get; }
        }
    }
}
