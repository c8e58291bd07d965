/*
 * Builds one predicate that is true when the selected value lies in any of the given ranges. It
 * does this by OR-ing a between test for each range, and also returns the number of constants a
 * visitor counts in the resulting expression.
 */
using LorneLix.Collections;
using LorneLix.Linq.Expressions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using LorneLix.Expressions;

namespace LorneLix.Data.Expressions
{
	public static class ExpressionHelper
	{
		public static (Expression<Func<TObject, Boolean>> expression, int ParameterCount) GetInRangesExpression<TObject, TProperty>(IEnumerable<Range<TProperty>> ranges, Expression<Func<TObject, TProperty>> valueSelector)
		{
			// First throws InvalidOperationException on an empty ranges sequence. ranges is
			// enumerated again by Skip.
			var firstRange = ranges.First();
			Expression<Func<TObject, Boolean>> expression = ExpressionBuilder.GetBetweenValuesExpression(firstRange.Start, firstRange.End, valueSelector);
			foreach (var range in ranges.Skip(1))
			{
				// For ranges [1..5] and [10..20] this gives between(1, 5) OR between(10, 20).
				expression = expression.Or(ExpressionBuilder.GetBetweenValuesExpression(range.Start, range.End, valueSelector));
			}
			var constantCounter = new ConstantCountExpressionVisitor();
			constantCounter.Visit(expression);
			return (expression, constantCounter.Count);
		}
	}
}
