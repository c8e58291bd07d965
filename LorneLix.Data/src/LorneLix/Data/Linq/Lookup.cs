/*
 * A dictionary of key to element list that implements ILookup. It can be built from groupings, a
 * dictionary, elements with a key selector, or empty, and it is filled through Add, AddRange,
 * AddEmpty or Combine. After the first enumeration it becomes read-only: every add method throws
 * from then on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LorneLix.Data.Linq
{
  [Obsolete("Moved to lornelix.core int the lornelix.Linq namespace.")]
  public sealed class Lookup<TKey, TElement> : ILookup<TKey, TElement>
  {
    private readonly Dictionary<TKey, List<TElement>> map;
    /// <summary>
    /// Set by GetEnumerator. Indexing, Contains and Count do not set it.
    /// </summary>
    private bool _HasEnumerated;

    public Lookup(IEnumerable<IGrouping<TKey, TElement>> data)
    {
      if (data == null)
      {
        throw new ArgumentNullException("data");
      }

      try
      {
        // ToDictionary throws ArgumentException on a repeated key. The catch enumerates data again
        // and rethrows with a message that lists each duplicated key, for example "2 instances of
        // 7".
        map = data.ToDictionary(d => d.Key, d => d.ToList());
      }
      catch (ArgumentException ex)
      {
        List<string> dupes = data
          .GroupBy(d => d.Key)
          .Where(g => g.Count() > 1)
          .Select(g => string.Format("{0} instances of {1}", g.Count(), g.Key))
          .ToList();
        if (dupes.Count > 0)
        {
          var sb = new StringBuilder();
          sb.AppendLine("Duplicate keys exist.");
          sb.AppendLine(string.Join(Environment.NewLine, dupes));
          throw new Exception(sb.ToString(), ex);
        }
        // If no duplicate key is found, the ArgumentException came from something else, such as a
        // null key, and is rethrown unchanged.
        throw;
      }
    }

    public Lookup(IDictionary<TKey, IEnumerable<TElement>> data)
    {
      if (data == null)
      {
        throw new ArgumentNullException("data");
      }

      try
      {
        map = data.ToDictionary(d => d.Key, d => d.Value.ToList());
      }
      catch (ArgumentException ex)
      {
        List<string> dupes = data
          .GroupBy(d => d.Key)
          .Where(g => g.Count() > 1)
          .Select(g => string.Format("{0} instances of {1}", g.Count(), g.Key))
          .ToList();
        if (dupes.Count > 0)
        {
          var sb = new StringBuilder();
          sb.AppendLine("Duplicate keys exist.");
          sb.AppendLine(string.Join(Environment.NewLine, dupes));
          throw new Exception(sb.ToString(), ex);
        }
        throw;
      }
    }

    public Lookup(IEnumerable<TElement> data, Func<TElement, TKey> keySelector)
    {
      if (data == null)
      {
        throw new ArgumentNullException("data");
      }

      if (keySelector == null)
      {
        throw new ArgumentNullException("keySelector");
      }

      try
      {
        // ToLookup already groups by key, so ToDictionary receives each key once.
        map = data.ToLookup(keySelector).ToDictionary(i => i.Key, i => i.ToList());
      }
      catch (ArgumentException ex)
      {
        List<string> dupes = data
          .GroupBy(keySelector)
          .Where(g => g.Count() > 1)
          .Select(g => string.Format("{0} instances of {1}", g.Count(), g.Key))
          .ToList();
        if (dupes.Count > 0)
        {
          var sb = new StringBuilder();
          sb.AppendLine("Duplicate keys exist.");
          sb.AppendLine(string.Join(Environment.NewLine, dupes));
          throw new Exception(sb.ToString(), ex);
        }
        throw;
      }
    }

    public Lookup(IEqualityComparer<TKey> comparer)
    {
      if (comparer == null)
      {
        throw new ArgumentNullException("comparer");
      }

      map = new Dictionary<TKey, List<TElement>>(comparer);
    }

    public Lookup()
    {
      map = new Dictionary<TKey, List<TElement>>();
    }

    public void Add(TKey key, TElement element)
    {
      if (key == null)
      {
        throw new ArgumentNullException("key");
      }

      if (element == null)
      {
        throw new ArgumentNullException("element");
      }

      // Items cannot be added after the lookup has been enumerated.
      if (_HasEnumerated)
      {
        throw new InvalidOperationException("Cannot add items after enumeration has occurred");
      }

      List<TElement> list;
      if (!map.TryGetValue(key, out list))
      {
        // A missing key gets a new list, so repeated Adds for the same key append to that one
        // list.
        list = new List<TElement>();
        map[key] = list;
      }
      list.Add(element);
    }

    public void AddRange(TKey key, IEnumerable<TElement> elements)
    {
      if (key == null)
      {
        throw new ArgumentNullException("key");
      }
      if (elements == null)
      {
        throw new ArgumentNullException("elements");
      }

      if (_HasEnumerated)
      {
        throw new InvalidOperationException("Cannot add items after enumeration has occurred");
      }

      List<TElement> list;
      if (!map.TryGetValue(key, out list))
      {
        list = new List<TElement>();
        map[key] = list;
      }
      list.AddRange(elements);
    }

    /// <summary>
    /// Registers the key with an empty list, so Contains returns true and Count includes it even
    /// with no elements. An existing list is left as it is.
    /// </summary>
    public void AddEmpty(TKey key)
    {
      if (key == null)
      {
        throw new ArgumentNullException("key");
      }

      if (_HasEnumerated)
      {
        throw new InvalidOperationException("Cannot add items after enumeration has occurred");
      }

      List<TElement> list;
      if (!map.TryGetValue(key, out list))
      {
        list = new List<TElement>();
        map[key] = list;
      }
    }

    /// <summary>
    /// This is the number of distinct keys, not the number of elements.
    /// </summary>
    public int Count
    {
      get { return map.Count; }
    }

    /// <summary>
    /// A missing key returns an empty sequence and adds nothing. The Select wrapper means the
    /// caller gets a lazy view rather than the internal List itself.
    /// </summary>
    public IEnumerable<TElement> this[TKey key]
    {
      get
      {
        List<TElement> list;
        if (!map.TryGetValue(key, out list))
        {
          return Enumerable.Empty<TElement>();
        }
        return list.Select(x => x);
      }
    }

    public bool Contains(TKey key)
    {
      return map.ContainsKey(key);
    }

    public IEnumerator<IGrouping<TKey, TElement>> GetEnumerator()
    {
      // The flag is set when the enumerator is requested, before any grouping is read.
      _HasEnumerated = true;

      return map.Keys.Select(key => new Grouping<TKey, TElement>(key, map[key])).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    /// <summary>
    /// AddEmpty keeps keys whose groups are empty. Because it relies on Add, calling it after this
    /// lookup has been enumerated throws, and so does a null element in other.
    /// </summary>
    public void Combine(ILookup<TKey, TElement> other)
    {
      if (other == null)
      {
        throw new ArgumentNullException("other");
      }

      foreach (IGrouping<TKey, TElement> group in other)
      {
        TKey key = group.Key;
        AddEmpty(key);
        foreach (TElement item in group)
        {
          Add(key, item);
        }
      }
    }
  }
}
