/*
 * Dictionary whose values are held by weak references, so an entry disappears once its value has
 * been garbage-collected. Every public member locks the inner map. Members that list contents
 * first prune dead entries, but only when a generation 0 collection has happened since the last
 * prune. TryGetValue removes a dead entry it meets. Keys, Values and enumeration work on
 * snapshots, and the indexer getter throws, which leaves TryGetValue and GetValueOrCreate for
 * reads.
 */
using LorneLix.Extensions.WeakReference;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace LorneLix.Caching;

public sealed class WeakValueDictionary<TKey, TValue> : IDictionary<TKey, TValue>
{
  private readonly Dictionary<TKey, System.WeakReference> _map;
  private readonly bool _autoRemoveDead;
  /// <summary>
  /// Generation 0 collection count seen at the last prune.
  /// </summary>
  private int _gcCollections;

  public WeakValueDictionary(IDictionary<TKey, TValue> dictionary, IEqualityComparer<TKey> comparer = null, bool autoRemoveDead = true)
  {
    comparer = comparer ?? EqualityComparer<TKey>.Default;
    // Values are wrapped using the default key comparer, then copied into a map that uses the
    // given comparer. Keys that are distinct by default but equal under that comparer make the
    // copy throw ArgumentException.
    var converted = dictionary.ToDictionary(i => i.Key, i => new System.WeakReference(i.Value));
    _map = new Dictionary<TKey, System.WeakReference>(converted, comparer);
    _autoRemoveDead = autoRemoveDead;
  }
  public WeakValueDictionary(IEqualityComparer<TKey> comparer = null, bool autoRemoveDead = true)
  {
    comparer = comparer ?? EqualityComparer<TKey>.Default;
    _map = new Dictionary<TKey, System.WeakReference>(comparer);
    _autoRemoveDead = autoRemoveDead;
  }

  private void AutoRemoveDead()
  {
    if (_autoRemoveDead)
      RemoveDead();
  }

  public void RemoveDead()
  {
    lock (_map)
    {
      // Without a new collection, no value can have died, so the scan is skipped. For example,
      // with 5 recorded and the count still 5, nothing runs; at 6 it prunes and records 6.
      var rate = System.GC.CollectionCount(0);
      if (_gcCollections >= rate)
        return;
      _gcCollections = rate;
      ForceRemoveDead();
    }
  }

  private void ForceRemoveDead()
  {
    lock (_map)
    {
      // Iterates a snapshot, so entries can be removed from the map during the loop.
      foreach (var item in _map.ToList())
        if (!item.Value.IsAlive)
          _map.Remove(item.Key);
    }
  }
  private List<KeyValuePair<TKey, System.WeakReference>> GetKeyValuePairs()
  {
    AutoRemoveDead();
    lock (_map)
      return _map.ToList();
  }
  private List<TKey> GetKeys()
  {
    AutoRemoveDead();
    lock (_map)
      return new List<TKey>(_map.Keys);
  }
  private List<TValue> GetValues()
  {
    AutoRemoveDead();
    lock (_map)
      return _map.Values.Select(v => v.Target).Where(v => v is not null).Cast<TValue>().ToList();
  }

  public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
  {
    // Pairs come from a pruned snapshot. An entry whose value died after the snapshot is skipped
    // rather than yielded.
    foreach (var item in GetKeyValuePairs())
      if (item.Value.TryGetValue(out TValue value))
        yield return new KeyValuePair<TKey, TValue>(item.Key, value);
  }

  IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

  /// <summary>
  /// Both return new lists, not live views.
  /// </summary>
  public ICollection<TKey> Keys => GetKeys();
  public ICollection<TValue> Values => GetValues();

  public void Clear()
  {
    lock (_map)
      _map.Clear();
  }

  public int Count
  {
    get
    {
      lock (_map)
      {
        // The count can still include entries whose values died after the last prune.
        AutoRemoveDead();
        return _map.Count;
      }
    }
  }

  public bool ContainsKey(TKey key)
  {
    TValue value;
    return TryGetValue(key, out value);
  }

  public void Add(TKey key, TValue value)
  {
    lock (_map)
    {
      // A dead entry for the key is removed so Add can store the new value. A live one stays, and
      // Dictionary.Add then throws ArgumentException.
      if (_map.TryGetValue(key, out var existing) && !existing.IsAlive)
        _map.Remove(key);
      _map.Add(key, new System.WeakReference(value));
    }
  }

  public bool Remove(TKey key)
  {
    lock (_map)
      return _map.Remove(key);
  }

  public TValue GetValueOrCreate(TKey key, TValue defaultValue)
  {
    return GetValueOrCreate(key, () => defaultValue);
  }

  public TValue GetValueOrCreate(TKey key, System.Func<TValue> defaultValueFactory)
  {
    // The lock is held across the lookup, the factory call and Add, and Monitor lets the nested
    // calls re-enter it. So no other thread can insert the key in between, and the factory runs
    // while the lock is held.
    lock (_map)
    {
      TValue value;
      // First check the dictionary.
      if (TryGetValue(key, out value))
        return value;
      // Failing that, create (atomically) a new instance of the object
      // and add it to the dictionary.
      var newValue = defaultValueFactory();
      // TryGetValue above removes a dead entry for the key, and Add would replace one anyway.
      Add(key, newValue);
      return newValue;
    }
  }

  public TValue this[TKey key]
  {
    get
    {
      throw new System.NotSupportedException("Use TryGetValue to guarantee thread saftey");
    }
    set
    {
      // Setting overwrites any existing entry, live or dead.
      lock (_map)
        _map[key] = new System.WeakReference(value);
    }
  }

  public bool TryGetValue(TKey key, out TValue value)
  {
    lock (_map)
    {
      if (_map.TryGetValue(key, out var reference))
      {
        // A dead reference is removed on the spot and reported as missing.
        if (reference.TryGetValue(out value))
          return true;
        _map.Remove(key);
      }
      value = default(TValue);
      return false;
    }
  }

  void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item) => throw new System.NotSupportedException();
  bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item) => throw new System.NotSupportedException();
  void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => throw new System.NotSupportedException();
  bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item) => throw new System.NotSupportedException();
  /// <summary>
  /// Reports the inner map's read-only state. The pair-based ICollection members above throw
  /// instead.
  /// </summary>
  bool ICollection<KeyValuePair<TKey, TValue>>.IsReadOnly => ((ICollection<KeyValuePair<TKey, System.WeakReference>>)_map).IsReadOnly;
}
