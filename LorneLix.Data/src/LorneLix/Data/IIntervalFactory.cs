using System;

namespace LorneLix.Data
{
  /// <summary>
  ///   Types that implement this interface are <see cref="IIterator{T}" /> instances that also allow users to obtain new
  ///   <see cref="IInterval" /> instances based on a <see cref="DateTimeOffset" /> instance.
  /// </summary>
  public interface IIntervalFactory<TInterval> : IIterator<TInterval> where TInterval : IInterval
  {
    /// <summary>
    ///   Creates and returns a new <typeparamref name="TInterval" /> instance.
    /// </summary>
    /// <param name="date">
    ///   The date contained in the returned <typeparamref name="TInterval" />.
    /// </param>
    /// <returns>
    ///   A new <typeparamref name="TInterval" /> instance that represents the passed in date (<paramref name="date" />) and
    ///   its containing time block or interval.
    /// </returns>
    TInterval Create(DateTimeOffset date);

    /// <value>Gets the period of intervals produced by this factory.</value>
    TimeSpan Period { get; }
  }
}
