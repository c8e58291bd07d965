/*
 * A purgeable that also collects other purgeables registered through AddCache.
 */
namespace lornelix.Data.Caching
{
	public interface IPurgeableController : IPurgeable
	{
		void AddCache(IPurgeable cache);
	}
}
