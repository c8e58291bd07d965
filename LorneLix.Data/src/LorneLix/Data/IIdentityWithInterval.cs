namespace LorneLix.Data
{
  /// <summary>
  ///   Types that implement this interface are objects that have a temporal interval (<see cref="IInterval"></see>) and an identity (<see cref="IIdentity{T}"></see>).
  /// </summary>
  /// <typeparam name="TInterval">The type of the interval (which must implement <see cref="IInterval"></see>).</typeparam>
  /// <typeparam name="T">The type of the identity.</typeparam>
  public interface IIdentityWithInterval<out T, out TInterval> : IIdentity<T>, IIdentifiable<T> where TInterval : IInterval
  {
    /// <value>Gets the interval of this instance.</value>
    TInterval Interval { get; }
  }
}
