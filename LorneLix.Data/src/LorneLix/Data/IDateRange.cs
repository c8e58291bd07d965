using System;

namespace LorneLix.Data
{
  /// <summary>
  ///   Instances of this interface represent a range between two temporal values, <see cref="Start" /> and
  ///   <see cref="End" />.
  /// </summary>
  public interface IDateRange : IComparable<DateTimeOffset>, IComparable<IDateRange>
  {
    /// <value>The starting date of this range.</value>
    DateTimeOffset Start { get; }

    /// <value>The ending date of this range.</value>
    DateTimeOffset End { get; }
  }
}
