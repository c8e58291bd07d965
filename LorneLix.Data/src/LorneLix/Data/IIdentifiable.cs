namespace LorneLix.Data
{
  /// <summary>
  ///   Types that implement this interface are objects that have some ID property.
  /// </summary>
  public interface IIdentifiable<out TId>
  {
    /// <summary>
    ///   A unique identifier for this object.
    /// </summary>
    TId Id { get; }
  }
}
