using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Linq;

namespace lornelix.Comparers
{
  public class DictionaryEqualityComparer<TKey, TValue> : EqualityComparer<IDictionary<TKey, TValue>>
  {
    #region Singleton
    private static DictionaryEqualityComparer<TKey, TValue> _default;
    public static DictionaryEqualityComparer<TKey, TValue> Default
    {
      // The lazy creation takes no lock, so concurrent first calls may build separate instances,
      // each with default comparers.
      get { return _default ?? (_default = new DictionaryEqualityComparer<TKey, TValue>()); }
    }
    #endregion

    #region Fields
    private readonly IEqualityComparer<TKey> _hashCodeKeyComparer;
    private readonly IEqualityComparer<TValue> _valueComparer;
    private const int c_seed = 378551;
    #endregion

    #region Constructor
    public DictionaryEqualityComparer() : this(null, null) { }
    public DictionaryEqualityComparer(IEqualityComparer<TValue> valueComparer) : this(null, valueComparer) { }
    public DictionaryEqualityComparer(IEqualityComparer<TKey> hashCodeKeyComparer, IEqualityComparer<TValue> valueComparer)
    {
      _hashCodeKeyComparer = hashCodeKeyComparer ?? EqualityComparer<TKey>.Default;
      _valueComparer = valueComparer ?? EqualityComparer<TValue>.Default;
    }
    #endregion

    #region Methods
    public override bool Equals(IDictionary<TKey, TValue> x, IDictionary<TKey, TValue> y)
    {
      // reference same object
      if (ReferenceEquals(x,y))
      {
        return true;
      }

      // check null
      if (x == null || y == null)
      {
        return false;
      }

      // check for same count
      if (x.Count != y.Count)
      {
        // Equal counts plus every key of x found in y means both hold the same key set.
        return false;
      }

      // use values comparer on each pair found by key
      foreach(var kvp in x)
      {
        TValue localValue;
        if (!y.TryGetValue(kvp.Key, out localValue))
        {
          return false;
        }
        // Keys are matched by y's own lookup; the key comparer given here is used only for
        // hashing.
        if (!_valueComparer.Equals(kvp.Value, localValue))
        {
          return false;
        }
      }

      return true;
    }

    public override int GetHashCode(IDictionary<TKey, TValue> obj)
    {
      // check for null obj
      if (obj == null)
      {
        return 0;
      }

      // seed with a constant so equal dictionaries of different types still match
      int workingHashCode = c_seed;

      // NOTE: The problem with just building the hash from the underlying ToArray on the dictionary is once you serialise it via the standard
      // .Net binary serialiser the order the keys can change even though they still match on a pairwise basis. Therefore we have to sort by key

      // build a hashcode using key and value hashcodes combining them with a seed each time as order is important within a dictionary
      obj.OrderBy(kvp => kvp.Key).ToList().ForEach(kvp =>
      {
        // Pairs are sorted by key first, so dictionaries with the same pairs hash alike whatever
        // their enumeration order. The sort uses the default ordering of TKey, not the key
        // comparer, so keys must be orderable. Each step multiplies by the seed and adds the pair
        // hash, e.g. h becomes h * 378551 + c, wrapping on overflow.
        workingHashCode = (workingHashCode * c_seed) + HashCodeHelper.CombineHashCodes(
          _hashCodeKeyComparer.GetHashCode(kvp.Key),
          _valueComparer.GetHashCode(kvp.Value));
      });

      return workingHashCode;
    }
    #endregion
  }
}
