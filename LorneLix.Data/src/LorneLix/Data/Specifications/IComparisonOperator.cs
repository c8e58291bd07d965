using System.Linq.Expressions;

namespace LorneLix.Data.Specifications
{
  /// <summary>
  ///   Non-generic version of <see cref="IComparisonOperator{T}" />.
  /// </summary>
  public interface IComparisonOperator
  {
    /// <value>Gets the description.</value>
    string Description { get; }
  }
}
