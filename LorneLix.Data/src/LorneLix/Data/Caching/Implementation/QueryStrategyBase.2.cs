/*
 * Base for purgeable strategies that register themselves with a purge controller when constructed.
 * Subclasses supply the three purge operations. A null controller is allowed: it is logged with a
 * stack trace, the object stays unregistered, and PurgeController remains null.
 */
using System;
using System.Collections.Generic;
using lornelix.Extensions;
using lornelix.Diagnostics;

namespace lornelix.Data.Caching.Implementation
{
	public abstract class QueryStrategyBase : IPurgeable
	{
        public abstract void PurgeOld(DateTimeOffset currentPointInTime);
		public abstract void PurgeUnused(DateTimeOffset currentPointInTime);
		public abstract void PurgeAll();

		public QueryStrategyBase(IPurgeableController group)
		{
			if (group == null)
			{
				GLog.Info("IPurgeableController not set for [{0}]. Potential memory leak if occurring in production code. Stack: [{1}].",
					GetType().GetFriendlyName(),
					new System.Diagnostics.StackTrace());
				return;
			}
			PurgeController = group;
			PurgeController.AddCache(this);
		}

		protected IPurgeableController PurgeController { get; private set; }

	}
}
