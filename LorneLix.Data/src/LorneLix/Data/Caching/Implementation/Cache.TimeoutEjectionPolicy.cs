/*
 * Adds idle-time eviction to Cache by recording, per key, the time of the last read or add. Each
 * key is stamped with ReferenceTime, which is the time given to the most recent PurgeUnused (or
 * the constructor), not the current clock. Each PurgeUnused first runs the base flagged-key purge,
 * then evicts keys whose stamp is at least the timeout away from the new time, and then moves
 * ReferenceTime forward. Every override takes the InternalCache lock so that the stamp map changes
 * together with the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using lornelix.Extensions;
using lornelix.Diagnostics;

namespace lornelix.Data.Caching.Implementation
{
	public class TimeoutCache<TKey, TCacheItem> : Cache<TKey, TCacheItem>
	{
		/// <summary>
		/// Holds the last-access stamp per cached key. It has no lock of its own and is only
		/// touched under the InternalCache lock.
		/// </summary>
		private readonly Dictionary<TKey, DateTimeOffset> _keyLastAccessedMapping;
		public TimeoutCache(string keyName, DateTimeOffset referenceTime, TimeSpan unusedItemEjectionTimeout) : base(keyName)
		{
			_keyLastAccessedMapping = new Dictionary<TKey, DateTimeOffset>();
			ReferenceTime = referenceTime;
			UnusedItemEjectionTimeout = unusedItemEjectionTimeout;
		}

		public TimeoutCache(DateTimeOffset referenceTime, TimeSpan unusedItemEjectionTimeout) : this(typeof(TKey).GetFriendlyName(), referenceTime, unusedItemEjectionTimeout)
		{}

		/// <summary>
		/// The stamp given to every access until the next PurgeUnused.
		/// </summary>
		protected DateTimeOffset ReferenceTime { get; private set; }
		private TimeSpan UnusedItemEjectionTimeout { get; set; }

		private void UpdateLastAccessTime(IEnumerable<TKey> keysAccessed, DateTimeOffset referenceTime)
		{
			foreach(TKey key in keysAccessed)
			{
				if (_keyLastAccessedMapping.ContainsKey(key))
				{
					_keyLastAccessedMapping[key] = referenceTime;
				}
				else
				{
					_keyLastAccessedMapping.Add(key, referenceTime);
				}
			}
		}

		/// <summary>
		/// Keeps the stamp map in step with removals made through PurgeKeys.
		/// </summary>
		protected override void AdditionalPurgeKeyActions(TKey key)
		{
			if (_keyLastAccessedMapping.ContainsKey(key))
			{
				_keyLastAccessedMapping.Remove(key);
			}
		}

		/// <summary>
		/// Only a hit is stamped, so a miss does not create a stamp entry.
		/// </summary>
		public override bool TryGet(TKey key, out TCacheItem item)
		{
			lock(InternalCache)
			{
				if (base.TryGet(key, out item))
				{
					UpdateLastAccessTime(new[] { key }, ReferenceTime);
					return true;
				}
				return false;
			}
		}

		public override IDictionary<TKey, TCacheItem> GetMany(IEnumerable<TKey> keys, out IEnumerable<TKey> missingKeys)
		{
			lock(InternalCache)
			{
				var results = base.GetMany(keys, out missingKeys);
				// Only the keys that were found are stamped; missing keys get no entry.
				UpdateLastAccessTime(results.Keys, ReferenceTime);
				return results;
			}
		}

		public override bool TryAdd(TKey key, TCacheItem item, bool guaranteeEjectionOnNextPurgeUnused)
		{
			lock(InternalCache)
			{
				// A refused add does not restamp the existing key.
				if (base.TryAdd(key, item, guaranteeEjectionOnNextPurgeUnused))
				{
					UpdateLastAccessTime(new [] { key }, ReferenceTime);
					return true;
				}
				return false;
			}
		}

		public override void PurgeAll()
		{
			lock(InternalCache)
			{
				base.PurgeAll();
				_keyLastAccessedMapping.Clear();
			}
		}

		public override void PurgeUnused(DateTimeOffset currentPointInTime)
		{
			lock(InternalCache)
			{
				base.PurgeUnused(currentPointInTime);
				//remove timed out stuff
				var referenceTime = currentPointInTime; //could break if for some reason we manage to date time jump back to a point in time prior to a previous UsedTime.
				// Example: with a 10-minute timeout, a key stamped at T survives PurgeUnused(T+5
				// min), since 5 is less than 10, but is evicted at T+10 min if it was not read in
				// between. Abs treats a stamp later than the given time, and a negative timeout,
				// by magnitude. A zero timeout evicts every stamped key. ToArray materializes the
				// selection before PurgeKeys removes entries from the map being queried.
				var toPurge = _keyLastAccessedMapping
					.Where(a => Math.Abs(referenceTime.Subtract(a.Value).TotalSeconds) >= Math.Abs(UnusedItemEjectionTimeout.TotalSeconds))
					.Select(a => a.Key).ToArray();

				if (toPurge.Any())
				{
					PurgeKeys(toPurge, String.Format("unused for greater than [Timeout: {0}]. Reference Time: [{1}]", UnusedItemEjectionTimeout, referenceTime));
				}
				else
				{
					GLog.VerboseIf(IsPurgeMessageLoggingEnabled, "No unused item purge necessary for [{0}].", ToString());
				}

				// Accesses made after this call are stamped with the new time.
				ReferenceTime = referenceTime;
			}
		}
	}
}
