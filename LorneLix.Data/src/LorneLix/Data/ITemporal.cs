namespace LorneLix.Data
{
  /// <summary>
  ///   Implementers of this interface implement the <see cref="IGettableTemporal" /> (getter) and <see cref="ISettableTemporal" /> (setter), declaring themselves to be in a <see cref="TemporalContext">temporal context</see>.
  /// </summary>
  public interface ITemporal : IGettableTemporal, ISettableTemporal
  {
    /// <value>The context of this instance.</value>
    new TemporalContext Context { get; set; }
  }
}
