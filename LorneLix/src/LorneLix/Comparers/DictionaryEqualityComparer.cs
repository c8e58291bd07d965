/*
 * Compares dictionaries by content: two are equal when they hold the same number of entries and
 * every key of the first is found in the second with an equal value. Hash codes are built from the
 * entries sorted by key, so dictionaries with the same content but a different enumeration order
 * hash alike.
 */
namespace LorneLix.Comparers;

using System.Collections.Generic;
using System.Linq;

public class DictionaryEqualityComparer<TKey, TValue> : EqualityComparer<IDictionary<TKey, TValue>>
{
    private static DictionaryEqualityComparer<TKey, TValue> _default;

    public static DictionaryEqualityComparer<TKey, TValue> Default
    {
        get
        {
            if (_default == null)
            {
                _default = new DictionaryEqualityComparer<TKey, TValue>();
            }

            return _default;
        }
    }

    private readonly IEqualityComparer<TKey> _hashCodeKeyComparer;
    private readonly IEqualityComparer<TValue> _valueComparer;

    public DictionaryEqualityComparer()
        : this(null, null)
    {
    }

    public DictionaryEqualityComparer(IEqualityComparer<TValue> valueComparer)
        : this(null, valueComparer)
    {
    }

    public DictionaryEqualityComparer(IEqualityComparer<TKey> hashCodeKeyComparer, IEqualityComparer<TValue> valueComparer)
    {
        // A null comparer falls back to the type's default equality.
        _hashCodeKeyComparer = hashCodeKeyComparer ?? EqualityComparer<TKey>.Default;
        _valueComparer = valueComparer ?? EqualityComparer<TValue>.Default;
    }

    public override bool Equals(IDictionary<TKey, TValue> x, IDictionary<TKey, TValue> y)
    {
        if (ReferenceEquals(x, y))
        {
            return true;
        }

        if (x == null || y == null)
        {
            return false;
        }

        // Equal counts plus every key of x being found in y means both hold the same key set, and
        // y's own key lookup decides what counts as a matching key.
        if (x.Count != y.Count)
        {
            return false;
        }

        foreach (var i in x)
        {
            if (!y.TryGetValue(i.Key, out var yValue))
            {
                return false;
            }

            if (!_valueComparer.Equals(i.Value, yValue))
            {
                return false;
            }
        }

        return true;
    }

    public override int GetHashCode(IDictionary<TKey, TValue> obj)
    {

        if (obj == null)
        {
            return 0;
        }

        var hashCode = new System.HashCode();
        // Sorting uses the default ordering of TKey, so keys must be comparable; for example {b:2,
        // a:1} and {a:1, b:2} both feed a, 1, b, 2.
        foreach (var i in obj.OrderBy(kvp => kvp.Key))
        {
            hashCode.Add(i.Key, _hashCodeKeyComparer);
            hashCode.Add(i.Value, _valueComparer);
        }

        return hashCode.ToHashCode();
    }
}
