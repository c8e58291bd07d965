/*
 * Base for purgeable query strategies that registers itself with the given controller when it is
 * constructed. With a null controller it logs a message with the current stack trace, is never
 * registered, and PurgeController stays null.
 */
using Serilog;

using System;
using System.Diagnostics;
using LorneLix.Extensions;

namespace LorneLix.Data.Caching.Implementation
{
	public abstract class QueryStrategyBase : IPurgeable
	{
		private readonly ILogger _logger = Log.ForContext<QueryStrategyBase>();

		public QueryStrategyBase(IPurgeableController group)
		{
			if (group == null)
			{
				_logger.Information(
					"IPurgeableController not set for [{0}]. Potential memory leak if occurring in production code. Stack: [{1}].",
					GetType().GetFriendlyName(),
					new StackTrace());
			}
			else
			{
				PurgeController = group;
				PurgeController.AddCache(this);
			}
		}

		protected IPurgeableController PurgeController { get; }

		public abstract void PurgeOld(DateTimeOffset currentPointInTime);
		public abstract void PurgeUnused(DateTimeOffset currentPointInTime);
		public abstract void PurgeAll();
	}
}
