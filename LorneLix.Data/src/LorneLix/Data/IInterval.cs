using System;

namespace LorneLix.Data
{
  /// <summary>
  ///   Instances of this interface represent a temporal interval with a start, an end and a period.
  /// </summary>
  public interface IInterval : IComparable<IInterval>, IComparable
  {
    /// <value>Gets the starting value of this interval.</value>
    DateTimeOffset IntervalStart { get; }

    /// <value>Gets the ending value of this interval.</value>
    DateTimeOffset IntervalEnd { get; }

    /// <value>Gets the period of the interval.</value>
    TimeSpan Period { get; }
  }
}
