namespace LorneLix.Data
{
  /// <summary>
  ///   Types that implement this interface are objects that represent dated data and have a date range.
  /// </summary>
  /// <typeparam name="T">The type of data represented.</typeparam>
  public interface IDataDateRange<out T> : IDateRange
  {
    /// <summary>
    ///   Gets the data.
    /// </summary>
    /// <value>The data.</value>
    T Data { get; }
  }
}
