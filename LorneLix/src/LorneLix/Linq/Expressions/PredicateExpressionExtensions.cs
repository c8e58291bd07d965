/*
 * Lets two predicate expressions be joined with Or as an extension call on the left one, passing
 * both to ExpressionBuilder unchanged.
 */
using System;
using System.Linq.Expressions;
using LorneLix.Expressions;

namespace LorneLix.Linq.Expressions
{
    public static class PredicateExpressionExtensions
    {
        /// <summary>
        /// x => left(x) || right(x), through <see cref="ExpressionBuilder.Or{T}" />.
        /// </summary>
        public static Expression<Func<T, bool>> Or<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
        {
            return ExpressionBuilder.Or(left, right);
        }
    }
}
