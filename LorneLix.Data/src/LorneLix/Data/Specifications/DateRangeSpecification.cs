/*
 * Matches items whose selected DateTimeOffset lies within an inclusive range. The predicate is
 * built from the stored start, end and selector as t => selector(t) >= start && selector(t) <=
 * end. Equality compares those three values and not the key.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace LorneLix.Data.Specifications
{
    [DataContract(Namespace = "LorneLix.DataContracts")]
    public class DateRangeSpecification<T> : Specification<T>, IEquatable<DateRangeSpecification<T>>
    {
        private readonly Expression<Func<T, DateTimeOffset>> _dateFieldSelector;
        private readonly DateTimeOffset _start;
        private readonly DateTimeOffset _end;

        public DateRangeSpecification(string key, DateTimeOffset start, DateTimeOffset end, Expression<Func<T, DateTimeOffset>> dateFieldSelector)
            : base(key)
        {
            this._start = start;
            this._end = end;
            // The selector is not checked here; a null one throws only when BuildPredicate runs.
            this._dateFieldSelector = dateFieldSelector;
        }

        override protected Expression<Func<T, Boolean>> BuildPredicate()
        {
            var predicate = GetBetweenDatesExpression(this._start, this._end, this._dateFieldSelector);
            return predicate;
        }

        private static Expression<Func<T, Boolean>> GetBetweenDatesExpression(DateTimeOffset start, DateTimeOffset end, Expression<Func<T, DateTimeOffset>> dateSelector)
        {
            if(dateSelector == null) throw new ArgumentNullException("dateSelector");

            ParameterExpression t = Expression.Parameter(typeof(T), "t");
            // Expression.Invoke inlines the selector once per bound, so it appears twice in the
            // tree; a value equal to start or end matches.
            var expr1 = Expression.GreaterThanOrEqual(Expression.Invoke(dateSelector, t), Expression.Constant(start));
            var expr2 = Expression.LessThanOrEqual(Expression.Invoke(dateSelector, t), Expression.Constant(end));

            var body = Expression.AndAlso(expr1, expr2);
            var lambda = Expression.Lambda<Func<T, bool>>(body, t);

            return lambda;
        }

        #region IEquatable<DateRangeSpecification<T>> Members

        public bool Equals(DateRangeSpecification<T> other)
        {
            // The type check keeps a subclass instance from equalling a plain
            // DateRangeSpecification.
            if(other == null || GetType() != other.GetType()) return false;

            // DateTimeOffset.Equals compares instants, so bounds with different offsets but the
            // same moment match. Expression trees don't override Equals, so selectors match only
            // when they are the same instance.
            if(this._start.Equals(other._start)
                && this._end.Equals(other._end)
                && this._dateFieldSelector.Equals(other._dateFieldSelector))
                return true;

            return false;
        }

        #endregion

        public override bool Equals(ISpecification<T> other)
        {
            return this.Equals(other as DateRangeSpecification<T>);
        }

        public override bool Equals(object obj)
        {
            if(obj == null || GetType() != obj.GetType()) return false;

            return this.Equals((DateRangeSpecification<T>)obj);
        }

        public override int GetHashCode()
        {
            return HashCodeHelper.CombineHashCodes(this._start.GetHashCode(), this._end.GetHashCode(), this._dateFieldSelector.GetHashCode());
        }
    }
}
