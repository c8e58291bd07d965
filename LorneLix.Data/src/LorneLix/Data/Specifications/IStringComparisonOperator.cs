namespace LorneLix.Data.Specifications
{
  /// <summary>
  ///   Interface for <see cref="string" /> comparison operations.
  /// </summary>
  public interface IStringComparisonOperator : IComparisonOperator<string>
  {
    /// <summary>
    ///   Gets the SQL like format.
    /// </summary>
    string SqlLikeFormat { get; }
  }
}
