namespace LorneLix.Data.Caching
{
  /// <summary>
  ///   A controller that wraps <see cref="IPurgeable" /> instances.
  /// </summary>
  public interface IPurgeableController : IPurgeable
  {
    /// <summary>
    ///   Adds the <paramref name="cache"> <see cref="IPurgeable" /> instance</paramref> to be controlled by this
    ///   <see cref="IPurgeableController" /> instance.
    /// </summary>
    void AddCache(IPurgeable cache);
  }
}
