/*
 * Compares sequences element by element in order, using a supplied or default item comparer, and
 * hashes them by combining every item in enumeration order.
 */
namespace LorneLix.Comparers;

using System;
using System.Collections.Generic;
using System.Linq;

public class EnumerableEqualityComparer<T> : EqualityComparer<IEnumerable<T>>
{
    /// <summary>
    /// Shared instance, created on the first access to Default and reused afterwards.
    /// </summary>
    private static EnumerableEqualityComparer<T> _default;

    public static EnumerableEqualityComparer<T> Default
    {
        get
        {
            if (_default == null)
            {
                _default = new EnumerableEqualityComparer<T>();
            }

            return _default;
        }
    }

    public EnumerableEqualityComparer()
        : this(null)
    {
    }

    private readonly IEqualityComparer<T> _itemComparer;

    public EnumerableEqualityComparer(IEqualityComparer<T> itemComparer)
    {
        _itemComparer = itemComparer ?? EqualityComparer<T>.Default;
    }

    public override bool Equals(IEnumerable<T> x, IEnumerable<T> y)
    {
        if (ReferenceEquals(x, y))
        {
            return true;
        }

        if (x == null || y == null)
        {
            return false;
        }

        // Equal only when both sequences have the same length and pairwise equal items in the same
        // positions, so [1,2] differs from [2,1].
        return x.SequenceEqual(y, _itemComparer);
    }

    public override int GetHashCode(IEnumerable<T> obj)
    {
        if (obj == null)
        {
            return 0;
        }

        var hashCode = new HashCode();
        // The whole sequence is enumerated on each hash call.
        foreach (var i in obj)
        {
            hashCode.Add(i, _itemComparer);
        }

        return hashCode.ToHashCode();
    }
}
