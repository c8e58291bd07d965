/*
 * Builds date-based filters as expression trees over a DateTimeOffset that a caller-supplied
 * selector expression picks from each item. DateRangeSpecification tests a single range with both
 * bounds inclusive. IntervalsSpecification turns a set of intervals into ranges through
 * PartitionSequential and ORs together one range test per range, with a strict lower bound. Both
 * keep their inputs in readonly fields and build the predicate only when the base class asks for
 * it through BuildPredicate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using lornelix.Collections;

namespace lornelix.Data.Specifications
{
    [DataContract(Namespace = "LorneLix.DataContracts")]
    public class DateRangeSpecification<T> : Specification<T>
    {
        private readonly Expression<Func<T, DateTimeOffset>> _dateFieldSelector;
        private readonly DateTimeOffset _start;
        private readonly DateTimeOffset _end;

        public DateRangeSpecification(string key, DateTimeOffset start, DateTimeOffset end, Expression<Func<T, DateTimeOffset>> dateFieldSelector)
            : base(key)
        {
            _start = start;
            _end = end;
            _dateFieldSelector = dateFieldSelector;
        }

        protected override Expression<Func<T, bool>> BuildPredicate()
        {
            return DateRangeSpecification<T>.GetBetweenDatesExpression(_start, _end, _dateFieldSelector);
        }

        /// <summary>
        /// The selector is applied twice through Invoke on one fresh parameter, giving t =&gt;
        /// sel(t) &gt;= start &amp;&amp; sel(t) &lt;= end, so a value exactly equal to start or to
        /// end passes.
        /// </summary>
        private static Expression<Func<T, bool>> GetBetweenDatesExpression(DateTimeOffset start, DateTimeOffset end, Expression<Func<T, DateTimeOffset>> dateSelector)
        {
            var parameterExpression = Expression.Parameter(typeof(T), "t");
            var start2 = Expression.GreaterThanOrEqual(Expression.Invoke(dateSelector, parameterExpression), Expression.Constant(start));
            var end2 = Expression.LessThanOrEqual(Expression.Invoke(dateSelector, new Expression[] { parameterExpression }), Expression.Constant(end));
            return Expression.Lambda<Func<T, bool>>(Expression.AndAlso(start2, end2), new ParameterExpression[] { parameterExpression });
        }
    }

    [DataContract(Namespace = "LorneLix.DataContracts")]
    public class IntervalsSpecification<T> : Specification<T>
    {
        private readonly Expression<Func<T, DateTimeOffset>> _dateFieldSelector;
        private readonly IEnumerable<IInterval> _intervals;

        /// <summary>
        /// Shorter form that uses an empty key.
        /// </summary>
        public IntervalsSpecification(
            IEnumerable<IInterval> intervals,
            Expression<Func<T, DateTimeOffset>> dateFieldSelector) : this(string.Empty, intervals, dateFieldSelector)
        {
        }

        public IntervalsSpecification(string key, IEnumerable<IInterval> intervals, Expression<Func<T, DateTimeOffset>> dateFieldSelector)
            : base(key)
        {
            _intervals = intervals;
            _dateFieldSelector = dateFieldSelector;
        }

        protected override Expression<Func<T, bool>> BuildPredicate()
        {

            // Materialised once because the result is then read by Any, First and Skip.
            var intervalRanges = _intervals.PartitionSequential().ToList();
            if (!intervalRanges.Any())
            {
                // With no ranges no item can match, so a constant-false predicate is returned
                // instead of an empty OR chain.
                return t => false;
            }

            // The first range seeds the chain and each later range is ORed on, each spanning from
            // its Start interval's IntervalStart to its End interval's IntervalEnd; three ranges
            // give (r1 || r2) || r3.
            Expression<Func<T, bool>> final = GetBetweenDatesExpression(intervalRanges.First().Start.IntervalStart, intervalRanges.First().End.IntervalEnd, _dateFieldSelector);
            foreach (Range<IInterval> intervalRange in intervalRanges.Skip(1))
            {
                final = OrSpecification<T>.Or(final, GetBetweenDatesExpression(intervalRange.Start.IntervalStart, intervalRange.End.IntervalEnd, _dateFieldSelector));
            }

            return final;
        }

        private static Expression<Func<T, bool>> GetBetweenDatesExpression(DateTimeOffset start, DateTimeOffset end, Expression<Func<T, DateTimeOffset>> dateSelector)
        {
            var parameterExpression = Expression.Parameter(typeof(T), "t");
            // Unlike DateRangeSpecification, the lower bound is strict here: a value exactly at a
            // range's start does not match, while one exactly at its end does.
            var start2 = Expression.GreaterThan(Expression.Invoke(dateSelector, parameterExpression), Expression.Constant(start));
            var end2 = Expression.LessThanOrEqual(Expression.Invoke(dateSelector, new Expression[] { parameterExpression }), Expression.Constant(end));
            return Expression.Lambda<Func<T, bool>>(Expression.AndAlso(start2, end2), new ParameterExpression[] { parameterExpression });
        }
    }
}
