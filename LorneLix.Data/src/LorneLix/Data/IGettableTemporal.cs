namespace LorneLix.Data
{
  /// <summary>
  ///   A type that implements this interface represents an instance whose <see cref="Context" /> can be retrieved.
  /// </summary>
  public interface IGettableTemporal
  {
    /// <value>The context of this instance.</value>
    TemporalContext Context { get; }
  }
}
