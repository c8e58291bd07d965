namespace LorneLix.Data
{
  /// <summary>
  ///   Types that implement this interface are instances whose <see cref="Context" /> can be set.
  /// </summary>
  public interface ISettableTemporal
  {
    /// <value>The context of this instance.</value>
    TemporalContext Context { set; }
  }
}
