using System;
using System.Collections.Generic;
using System.Linq;
using lornelix.Diagnostics;

namespace lornelix.Data.Caching.Implementation
{
	/// <summary>
	/// Holds caches through weak references so that registering a cache does not keep it alive.
	/// Collected entries are pruned during each purge pass.
	/// </summary>
	public class PurgeableController : IPurgeableController
	{
		private readonly List<WeakReference> _caches;

		public PurgeableController()
		{
			_caches = new List<WeakReference>();
		}

		public void AddCache(IPurgeable cache)
		{
			lock(_caches)
			{
				_caches.Add(new WeakReference(cache));
			}
		}

		private void PurgeWrapper(Action<IPurgeable> purgeOperation, string operationName)
		{

            //record the amount of time it takes to perform each purge cycle
			using (new LogDataTimer(System.Diagnostics.TraceEventType.Information, "{0} on all Caches.", operationName))
			{
				// Strategies can add themselves to the controller at any time. By creating a reference copy
				// we minimize the amount of time we are locked up with other strategies
				WeakReference[] references;
				lock(_caches)
				{
					references = _caches.ToArray();
				}

                int successfulCaches = 0, purgedCaches = 0, errorCaches = 0;

                //create a local copy so that we can remove 
                foreach (WeakReference weakReference in references)
                {
                    if (weakReference.IsAlive)
                    {
                        // The cache can be collected after the IsAlive check, in which case Target
                        // is null and the call below fails into the catch branch.
                        IPurgeable item = (IPurgeable)weakReference.Target; //extract object reference from the weakreference before any possible async garbage collection destroys it
                        
                        // One failing cache is logged and counted and does not stop the other
                        // caches from being purged.
                        try
                        {
                            purgeOperation(item);
                            successfulCaches++;
                        }
                        catch (Exception ex)
                        {
                            GLog.Warning(ex, "[{0}] occurred while attempting to [{1}] on [{2}].",
                                ex.GetType().Name,
                                purgeOperation.Method.Name,
                                item == null ? "collected cache" : item.GetType().Name);

                            errorCaches++;
                        }

                    }
                    else 
                    {
                        // Removing entries from the list is safe here because the loop runs over
                        // the snapshot array, not over _caches.
                        lock (_caches)
                        {
                            _caches.Remove(weakReference);
                        }

                        purgedCaches++;
                    }
                }

			    GLog.Info("[{0}] successfully performed on [{1}] caches. [{2}] caches threw errors during purge. [{3}] caches removed because they have been garbage collected.",
                    operationName, successfulCaches, errorCaches, purgedCaches);
			}
		}

        public void PurgeOld(DateTimeOffset currentPointInTime)
        {
			PurgeWrapper((a) => a.PurgeOld(currentPointInTime), "PurgeOld");
        }

        public void PurgeUnused(DateTimeOffset currentPointInTime)
        {
            PurgeWrapper((a) => a.PurgeUnused(currentPointInTime), "PurgeUnused");
        }

		public void PurgeAll()
        {
            PurgeWrapper((a) => a.PurgeAll(), "PurgeAll");
        }
    }
}
