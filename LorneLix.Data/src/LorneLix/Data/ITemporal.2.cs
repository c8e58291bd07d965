/*
 * Merges the getter and setter contracts into one read-write Context, hiding both inherited
 * declarations.
 */
namespace lornelix.Data
{
	public interface ITemporal : IGettableTemporal, ISettableTemporal
	{
		new TemporalContext Context { get; set; }
	}
}
