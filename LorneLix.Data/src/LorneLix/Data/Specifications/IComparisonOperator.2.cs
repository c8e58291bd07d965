using System;
using System.Linq.Expressions;

namespace LorneLix.Data.Specifications
{
  /// <summary>
  ///   <para>
  ///     Interface for the Strategy pattern, this (<a href="http://en.wikipedia.org/wiki/Strategy_pattern">Strategy
  ///     pattern</a>) is a design pattern in which a family of algorithms are encapsulated into classes which abide the
  ///     a single interface, <see cref="IComparisonOperator{T}" />.
  ///   </para>
  /// </summary>
  /// <typeparam name="T">The type whose members will be compared.</typeparam>
  public interface IComparisonOperator<T> : IComparisonOperator
  {
    /// <value>Gets the comparison expression (<see cref="Expression{TDelegate}" />) to be injected into other expressions.</value>
    Expression<Func<T, T, bool>> ComparisonExpression { get; }

    /// <summary>
    ///   Gets the expression produced by this comparison using the given two input quantities.
    /// </summary>
    /// <param name="left">
    ///   The left quantity to be injected into the <see cref="ComparisonExpression" />, like the "a" in
    ///   "a &lt; b", assuming the comparison operator's symbol is "&lt;".
    /// </param>
    /// <param name="right">
    ///   The right quantity to be injected into the <see cref="ComparisonExpression" />, like the "b" in
    ///   "a &lt; b", assuming the comparison operator's symbol is "&lt;"
    /// </param>
    /// <returns>
    ///   An <see cref="Expression" /> built from the passed in quantities and <see cref="ComparisonExpression" />.
    /// </returns>
    Expression GetExpression(Expression left, Expression right);
  }
}
