/*
 * A time interval with start and end instants and a period, comparable with other intervals.
 */
using System;

namespace lornelix.Data
{
	public interface IInterval : IComparable<IInterval>, IComparable
	{
		DateTimeOffset IntervalStart { get; }
		DateTimeOffset IntervalEnd { get; }
		TimeSpan Period { get; }
	}
}
