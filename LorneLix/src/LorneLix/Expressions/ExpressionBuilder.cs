/*
 * Builds LINQ predicate expression trees over a type T. The range, equality and membership
 * builders apply a caller-supplied selector lambda to the shared parameter through
 * Expression.Invoke. And, Or and Not combine or negate finished predicates. Degenerate inputs fall
 * back to simpler trees: equal bounds become an equality test, a single-item list becomes an
 * equality test, and an empty list becomes the constant false predicate held by Expressions<T>.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;

namespace LorneLix.Expressions
{
	public class ExpressionBuilder
	{
		/// <summary>
		/// Gets a Lambda expression in the form of t => t.Date >= start && t.Date <= end
		/// </summary>
		/// <param name="start"></param>
		/// <param name="end"></param>
		/// <param name="dateSelector"></param>
		/// <returns></returns>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods")]
		public static Expression<Func<T, bool>> GetBetweenDatesExpression<T>(DateTimeOffset start, DateTimeOffset end, Expression<Func<T, DateTimeOffset>> dateSelector)
		{
			// DateTimeOffset defines the >= and <= operators, so the generic range builder can
			// compare it directly.
			return GetBetweenValuesExpression(start, end, dateSelector);
		}

		/// <summary>
		/// Gets a Lambda expression in the form of t => propertySelector(t) >= start && propertySelector(t) <= end
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <typeparam name="TProperty"></typeparam>
		/// <param name="start"></param>
		/// <param name="end"></param>
		/// <param name="propertySelector"></param>
		/// <returns></returns>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods")]
		public static Expression<Func<T, bool>> GetBetweenValuesExpression<T, TProperty>(TProperty start, TProperty end, Expression<Func<T, TProperty>> propertySelector)
		{
			// They're equals, use the equals value selector
			if (start.Equals(end))
			{
				// Equal bounds collapse to one equality test, so start = end = 5 yields t =>
				// selector(t) == 5 rather than two comparisons.
				return GetValueEqualsExpression(start, propertySelector);
			}

			// Both comparisons invoke the selector on this one parameter object, so the final
			// lambda binds a single input.
			ParameterExpression parameter = Expression.Parameter(typeof(T), "t");

			// Expression.GreaterThanOrEqual throws InvalidOperationException while the tree is
			// being built if TProperty has no such operator, so non-comparable types fail here,
			// before any query runs.
			BinaryExpression gte = Expression.GreaterThanOrEqual(Expression.Invoke(propertySelector, parameter), Expression.Constant(start));
			BinaryExpression lte = Expression.LessThanOrEqual(Expression.Invoke(propertySelector, parameter), Expression.Constant(end));
			// The bounds are inclusive at both ends: start 1 and end 10 accept both 1 and 10.
			// AndAlso skips the upper check once the lower one fails.
			BinaryExpression andexpr = Expression.AndAlso(gte, lte);
			return Expression.Lambda<Func<T, bool>>(andexpr, parameter);
		}

		public static Expression<Func<T, bool>> GetDateEqualsExpression<T>(DateTimeOffset date, Expression<Func<T, DateTimeOffset>> dateSelector)
		{
			ParameterExpression parameter = Expression.Parameter(typeof(T), "t");

			var equal = Expression.Equal(Expression.Invoke(dateSelector, parameter), Expression.Constant(date));
			return Expression.Lambda<Func<T, bool>>(equal, parameter);
		}

		public static Expression<Func<T, bool>> GetValueEqualsExpression<T, TProperty>(TProperty value, Expression<Func<T, TProperty>> valueSelector)
		{
			ParameterExpression parameter = Expression.Parameter(typeof(T), "t");

			// Expression.Equal uses the type's == operator where one is defined, so the result
			// follows that operator and not Equals.
			BinaryExpression equal = Expression.Equal(Expression.Invoke(valueSelector, parameter), Expression.Constant(value));
			return Expression.Lambda<Func<T, bool>>(equal, parameter);
		}

		public static Expression<Func<T, bool>> GetValueInListExpression<T, TProperty>(System.Collections.Generic.HashSet<TProperty> value, Expression<Func<T, TProperty>> valueSelector)
		{
			// An empty set can match nothing, so the shared constant-false predicate is returned.
			// It carries its own parameter, not "t".
			if (value.Count == 0)
			{
				return Expressions<T>.FalsePredicate;
			}

			if (value.Count == 1)
			{
				// A one-item set becomes a plain equality test instead of a Contains call.
				return GetValueEqualsExpression(value.Single(), valueSelector);
			}

			ParameterExpression parameter = Expression.Parameter(typeof(T), "t");
			// The tree embeds the set object itself as a constant and calls its own Contains
			// method on the selected value.
			var exp = Expression.Call(Expression.Constant(value), value.GetType().GetMethod("Contains"), Expression.Invoke(valueSelector, parameter));
			return Expression.Lambda<Func<T, bool>>(exp, parameter);
		}

		public static Expression<Func<T, bool>> GetValueInListExpression<T, TProperty>(System.Collections.Generic.List<TProperty> value, Expression<Func<T, TProperty>> valueSelector)
		{
			if (value.Count == 0)
			{
				return Expressions<T>.FalsePredicate;
			}

			if (value.Count == 1)
			{
				// Same single-item shortcut as the HashSet overload, taking the item by index.
				return GetValueEqualsExpression(value[0], valueSelector);
			}

			ParameterExpression parameter = Expression.Parameter(typeof(T), "t");
			var exp = Expression.Call(Expression.Constant(value), value.GetType().GetMethod("Contains"), Expression.Invoke(valueSelector, parameter));
			return Expression.Lambda<Func<T, bool>>(exp, parameter);
		}

		/// <summary>
		/// Combines two lambda expressions into one of the form x => expr(x) || expr1(x)
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="left"></param>
		/// <param name="right"></param>
		/// <returns></returns>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods")]
		public static Expression<Func<T, bool>> Or<T>(Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
		{
			if (left == null)
			{
				throw new ArgumentNullException(nameof(left));
			}

			if (right == null)
			{
				throw new ArgumentNullException(nameof(right));
			}

			Expression<Func<T, bool>> combine;

			// SequenceEqual compares the ParameterExpression objects by reference. Only lambdas
			// built on the very same parameter object can share bodies. Otherwise right is invoked
			// with left's parameters, so x => x.A and y => y.B become x => x.A || Invoke(y => y.B,
			// x).
			if (!left.Parameters.SequenceEqual(right.Parameters))
			{
				var invokedExpr = Expression.Invoke(right, left.Parameters);
				combine = Expression.Lambda<Func<T, bool>>(Expression.OrElse(left.Body, invokedExpr), left.Parameters);
			}
			else
			{
				// Both bodies already refer to left's parameter objects, so they can be joined
				// directly under left's parameter list.
				combine = Expression.Lambda<Func<T, bool>>(Expression.OrElse(left.Body, right.Body), left.Parameters);
			}

			return combine;
		}

		/// <summary>
		/// Combines two lambda expressions into one of the form x => expr(x) && expr1(x)
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="left"></param>
		/// <param name="right"></param>
		/// <returns></returns>
		[SuppressMessage("Design", "CA1062:Validate arguments of public methods")]
		public static Expression<Func<T, bool>> And<T>(Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
		{
			if (left == null)
			{
				throw new ArgumentNullException(nameof(left));
			}

			if (right == null)
			{
				throw new ArgumentNullException(nameof(right));
			}

			Expression<Func<T, bool>> combine;

			// The same parameter-sharing rule as in Or applies, with AndAlso in place of OrElse.
			if (!left.Parameters.SequenceEqual(right.Parameters))
			{
				var invokedExpr = Expression.Invoke(right, left.Parameters);
				combine = Expression.Lambda<Func<T, bool>>(Expression.AndAlso(left.Body, invokedExpr), left.Parameters);
			}
			else
			{
				combine = Expression.Lambda<Func<T, bool>>(Expression.AndAlso(left.Body, right.Body), left.Parameters);
			}

			return combine;
		}

		[SuppressMessage("Design", "CA1062:Validate arguments of public methods")]
		public static Expression<Func<T, bool>> Not<T>(Expression<Func<T, bool>> expression)
		{
			// The original parameters are reused, so the negated body still binds to the same
			// input.
			return Expression.Lambda<Func<T, bool>>(Expression.Not(expression.Body), expression.Parameters);
		}
	}

	/// <summary>
	/// One pair of constant predicates exists for each closed type T. The empty-list fallbacks
	/// above return these same instances.
	/// </summary>
	public class Expressions<T>
	{
		public static Expression<Func<T, bool>> TruePredicate = x => true;

		public static Expression<Func<T, bool>> FalsePredicate = x => false;
	}
}
