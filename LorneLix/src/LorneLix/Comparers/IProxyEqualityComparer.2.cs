/*
 * Compares and hashes a proxy against T values, letting InternCache find an existing T before
 * building one.
 */
namespace lornelix.Comparers
{
    using System.Collections.Generic;

    public interface IProxyEqualityComparer<in T, in TProxy> : IEqualityComparer<T>
    {
        bool Equals(T obj, TProxy proxy);
        int GetProxyHashCode(TProxy proxy);

    }
}
