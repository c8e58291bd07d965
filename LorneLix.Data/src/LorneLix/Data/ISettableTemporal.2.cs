/*
 * Lets callers assign a TemporalContext without being able to read it.
 */
namespace lornelix.Data
{
	public interface ISettableTemporal
	{
		TemporalContext Context { set; }
	}
}
