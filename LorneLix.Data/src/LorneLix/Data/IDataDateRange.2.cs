/*
 * A date range that also carries a covariant payload of type T.
 */
using lornelix.Extensions;

namespace lornelix.Data
{
	public interface IDataDateRange<out T> : IDateRange
	{
		T Data { get; }
	}
}
