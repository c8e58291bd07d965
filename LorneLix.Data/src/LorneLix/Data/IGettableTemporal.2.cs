/*
 * Exposes a TemporalContext that can be read but not assigned.
 */
namespace lornelix.Data
{
	public interface IGettableTemporal
	{
		TemporalContext Context { get; }
	}
}
