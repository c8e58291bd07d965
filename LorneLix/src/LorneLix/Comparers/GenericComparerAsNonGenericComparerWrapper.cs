/*
 * Exposes any IComparer<T> as a Comparer<T>, which also implements the non-generic IComparer, by
 * forwarding every comparison to the wrapped instance; a null comparer is rejected at
 * construction.
 */
namespace LorneLix.Comparers;

using System;
using System.Collections.Generic;

public class GenericComparerAsNonGenericComparerWrapper<T> : Comparer<T>
{
    private readonly IComparer<T> _comparer;

    public GenericComparerAsNonGenericComparerWrapper(IComparer<T> comparer)
    {
        if (comparer == null)
        {
            throw new ArgumentNullException(nameof(comparer));
        }

        _comparer = comparer;
    }

    public override int Compare(T x, T y) => _comparer.Compare(x, y);
}
