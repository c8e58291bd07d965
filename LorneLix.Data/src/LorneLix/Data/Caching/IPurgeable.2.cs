/*
 * Contract for objects that drop entries that are old, unused as of a given time, or all at once.
 */
using System;

namespace lornelix.Data.Caching
{
	public interface IPurgeable
	{
        void PurgeOld(DateTimeOffset currentPointInTime);
		void PurgeUnused(DateTimeOffset currentPointInTime);
		void PurgeAll();
	}
}
