/*
 * Maps keys, held strongly, to values held only through WeakReference, so the dictionary alone
 * never keeps a value alive. Members that read or change entries lock on the map itself, and
 * nested locks are fine because Monitor is reentrant. Dead entries are dropped when TryGetValue
 * finds them, by an optional sweep before snapshots of keys, values, pairs or count, and by
 * RemoveDead after the collector has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using lornelix.Extensions.WeakReference;

namespace lornelix.Caching
{
    /// <summary>
    /// A Dictionary which holds weak references on the values in the dictionary (only)
    /// </summary>
    public sealed class WeakValueDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        /// <summary>
        /// When false, only RemoveDead and per-key lookups prune dead entries, so snapshots may
        /// still list keys whose values are gone.
        /// </summary>
        readonly bool _autoRemoveDead;
        readonly Dictionary<TKey, WeakReference> _map;
        /// <summary>
        /// Generation-0 collection count seen at the last sweep; it starts at 0, so the first
        /// RemoveDead sweeps once any collection has happened.
        /// </summary>
        int _gcCollections;

        public WeakValueDictionary(IDictionary<TKey, TValue> dictionary, IEqualityComparer<TKey> comparer = null, bool autoRemoveDead = true)
        {
            comparer = comparer ?? EqualityComparer<TKey>.Default;
            // A null source dictionary throws from ToDictionary, and keys that the given comparer
            // treats as equal make the map constructor throw.
            var dict = dictionary.ToDictionary(i => i.Key, i => new WeakReference(i.Value));
            _map = new Dictionary<TKey, WeakReference>(dict, comparer);
            _autoRemoveDead = autoRemoveDead;
        }

        public WeakValueDictionary(IEqualityComparer<TKey> comparer = null, bool autoRemoveDead = true)
        {
            comparer = comparer ?? EqualityComparer<TKey>.Default;
            _map = new Dictionary<TKey, WeakReference>(comparer);
            _autoRemoveDead = autoRemoveDead;
        }

        void AutoRemoveDead()
        {
            if (this._autoRemoveDead)
            {
                this.RemoveDead();
            }
        }

        public void RemoveDead()
        {
            lock (this._map)
            {
                // Weak targets are cleared only by a collection, and every collection counts in
                // generation 0, so an unchanged count means nothing new can have died. Example:
                // stored 3, now 5, so sweep and store 5; a later call at 5 returns at once.
                var collectionCount = GC.CollectionCount(0);
                if (collectionCount <= this._gcCollections)
                {
                    return;
                }

                this._gcCollections = collectionCount;
                this.ForceRemoveDead();
            }
        }

        void ForceRemoveDead()
        {
            lock (this._map)
            {
                // Iterates a copy so entries can be removed during the loop; a value stored as
                // null is not alive and is removed too.
                foreach (var kvp in this._map.ToList())
                {
                    if (!kvp.Value.IsAlive)
                    {
                        this._map.Remove(kvp.Key);
                    }
                }
            }
        }

        List<KeyValuePair<TKey, WeakReference>> GetKeyValuePairs()
        {
            this.AutoRemoveDead();
            lock (this._map)
            {
                return _map.ToList();
            }
        }

        List<TKey> GetKeys()
        {
            this.AutoRemoveDead();
            lock (this._map)
            {
                return new List<TKey>(_map.Keys);
            }
        }

        List<TValue> GetValues()
        {
            this.AutoRemoveDead();
            lock (this._map)
            {
                // Targets collected after the sweep and values stored as null read as null and are
                // filtered out, so Values can hold fewer items than Keys.
                return _map.Values.Select(v => v.Target).Where(v => v != null).Cast<TValue>().ToList();
            }
        }

        #region IDictionary
        #region IEnumerable
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            // The snapshot is taken on the first MoveNext, later map changes do not affect it, and
            // entries whose value is gone by then are skipped.
            foreach (var item in GetKeyValuePairs())
            {
                TValue tvalue;
                if (item.Value.TryGetValue(out tvalue))
                {
                    yield return new KeyValuePair<TKey, TValue>(item.Key, tvalue);
                }
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
        #endregion

        #region ICollection
        void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item)
        {
            throw new NotSupportedException();
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item)
        {
            throw new NotSupportedException();
        }

        void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            throw new NotSupportedException();
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item)
        {
            throw new NotSupportedException();
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.IsReadOnly
        {
            get { return ((ICollection<KeyValuePair<TKey, WeakReference>>)_map).IsReadOnly; }
        }
        #endregion

        public ICollection<TKey> Keys
        {
            get { return GetKeys(); }
        }

        public ICollection<TValue> Values
        {
            get { return GetValues(); }
        }

        public void Clear()
        {
            lock (_map)
            {
                _map.Clear();
            }
        }

        public int Count
        {
            get
            {
                lock (_map)
                {
                    // Can include dead entries when auto-removal is off, and entries stored with a
                    // null value until the next sweep.
                    this.AutoRemoveDead();

                    return _map.Count;
                }
            }
        }

        public bool ContainsKey(TKey key)
        {
            TValue value;
            // Goes through TryGetValue, so a dead entry reports false and is removed.
            return this.TryGetValue(key, out value);
        }

        public void Add(TKey key, TValue value)
        {
            lock (_map)
            {
                // Throws for an existing key whose value is alive; a dead entry counts as absent
                // and is replaced.
                WeakReference existing;
                if (_map.TryGetValue(key, out existing) && !existing.IsAlive)
                {
                    _map.Remove(key);
                }
                _map.Add(key, new WeakReference(value));
            }
        }

        public bool Remove(TKey key)
        {
            lock (_map)
            {
                // Returns true for a present key even if its value was already collected.
                return _map.Remove(key);
            }
        }

        public TValue GetValueOrCreate(TKey key, TValue defaultValue)
        {
            return this.GetValueOrCreate(key, () => defaultValue);
        }

        public TValue GetValueOrCreate(TKey key, Func<TValue> defaultValueFactory)
        {
            // The lock spans lookup, factory call and Add, so no other caller can add the key in
            // between. TryGetValue removes a dead entry first, so Add does not throw for it.
            lock (_map)
            {
                TValue value;
                if (TryGetValue(key, out value))
                {
                    return value;
                }
                TValue newValue = defaultValueFactory();
                Add(key, newValue);
                return newValue;
            }
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (_map)
            {
                WeakReference weakReference;
                if (_map.TryGetValue(key, out weakReference))
                {
                    if (weakReference.TryGetValue(out value))
                    {
                        return true;
                    }

                    _map.Remove(key);
                }
                value = default(TValue);
                return false;
            }
        }

        public TValue this[TKey key]
        {
            // Writes replace any entry, live or dead.
            get { throw new NotSupportedException("Use TryGetValue to guarantee thread saftey"); }
            set
            {
                lock (_map)
                {
                    _map[key] = new WeakReference(value);
                }
            }
        }
        #endregion
    }
}
