/*
 * A typed comparison operator that supplies a two-argument lambda and a builder combining left and
 * right expression nodes.
 */
using System;
using System.Linq.Expressions;

namespace lornelix.Data.Specifications
{
	public interface IComparisonOperator<T> : IComparisonOperator
	{
		Expression<Func<T, T, bool>> ComparisonExpression { get; }
		Expression GetExpression(Expression left, Expression right);
	}
}
