/*
 * Enumerates the two disposal orderings, InOrder and Reverse, as an enumeration.
 */
using System.Diagnostics.CodeAnalysis;

namespace lornelix.Disposables
{
    public enum DisposeOrder
    {
        InOrder, Reverse
    }
}
