/*
 * A span from Start to End, comparable with an instant and with other ranges.
 */
using System;

namespace lornelix.Data
{
	public interface IDateRange : IComparable<DateTimeOffset>, IComparable<IDateRange>
	{
		DateTimeOffset Start { get; }
		DateTimeOffset End { get; }
	}
}
