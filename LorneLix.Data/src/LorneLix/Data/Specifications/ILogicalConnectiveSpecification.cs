using System.Linq.Expressions;

namespace LorneLix.Data.Specifications
{
  /// <summary>
  ///   A specification that logically connects other specifications.
  /// </summary>
  public interface ILogicalConnectiveSpecification
  {
    /// <value>
    ///   Used when describing the specification in natural language, for example "and" or "or".
    /// </value>
    string NaturalLanguageConnective { get; }

    /// <summary>
    ///   True if and only if the passed in logical connective specification (<paramref name="other" />) should be
    ///   applied before this one.
    /// </summary>
    /// <param name="other">
    ///   The specification whose precedence will be analyzed against the specification running this method.
    /// </param>
    bool HasLogicalPrecedence(ILogicalConnectiveSpecification other);
  }
}
