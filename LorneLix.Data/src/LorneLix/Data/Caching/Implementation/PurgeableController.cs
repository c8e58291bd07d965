/*
 * Keeps weak references to registered purgeable caches, so registering a cache does not keep it
 * alive. Each purge copies the list under the lock and then runs the operation outside it on every
 * cache that is still alive. An exception from one cache is logged and counted and does not stop
 * the others. References whose targets were collected are removed as they are found, and one
 * summary line with the counts is logged.
 */
using System;
using System.Collections.Generic;
using Serilog;

namespace LorneLix.Data.Caching.Implementation
{
  public class PurgeableController : IPurgeableController
  {
    private readonly List<WeakReference> _caches;
    private readonly ILogger _logger = Log.ForContext<PurgeableController>();

    public PurgeableController()
    {
      _caches = new List<WeakReference>();
    }

    public void AddCache(IPurgeable cache)
    {
      lock (_caches)
      {
        _caches.Add(new WeakReference(cache));
      }
    }

    public void PurgeOld(DateTimeOffset currentPointInTime)
    {
      PurgeWrapper(a => a.PurgeOld(currentPointInTime), "PurgeOld");
    }

    public void PurgeUnused(DateTimeOffset currentPointInTime)
    {
      PurgeWrapper(a => a.PurgeUnused(currentPointInTime), "PurgeUnused");
    }

    public void PurgeAll()
    {
      PurgeWrapper(a => a.PurgeAll(), "PurgeAll");
    }

    private void PurgeWrapper(Action<IPurgeable> purgeOperation, string operationName)
    {
      WeakReference[] copy;
      lock (_caches)
      {
        copy = _caches.ToArray();
      }

      int success = 0;
      int removed = 0;
      int error = 0;
      foreach (WeakReference reference in copy)
      {
        // A target can be collected between the IsAlive check and the Target read. The null check
        // covers that case; such a reference is neither counted nor removed on this pass.
        if (reference.IsAlive)
        {
          var cache = (IPurgeable)reference.Target;
          if (cache != null)
          {
            try
            {
              purgeOperation(cache);
              success++;
            }
            catch (Exception ex)
            {
              _logger.Warning(ex, "Error occurred while attempting to [{Method}] on [{Type}].", purgeOperation.Method.Name, cache.GetType().Name);
              error++;
            }
          }
        }
        else
        {
          // The lock is taken again because other threads may be adding caches while this loop
          // runs over the copy.
          lock (_caches)
          {
            _caches.Remove(reference);
          }
          removed++;
        }
      }

      _logger.Information("[{OperationName}] successfully performed on [{PurgeCount}] caches. [{ErrorCount}] caches threw errors during purge. [{RemoveCount}] caches removed because they have been garbage collected.", operationName, success, error, removed);
    }
  }
}
