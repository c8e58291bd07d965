using System.Collections;
using System.Collections.Generic;

namespace LorneLix.Comparers
{
    /// <summary>
    /// Compares two values of different types.
    /// </summary>
    public interface IComparer<T1, T2>
    {
        int Compare(T1 x, T2 y);
    }

    /// <summary>
    /// Why? So you can provide a proxy or modifiable copy of something without subtypings/wrapping,
    /// so two proxy objects can be interchanged in a dictionary.
    /// 
    /// for example, imagine if EqualityComparer.Byte allowed you to wrap types such as string to check equality with different cases
    /// </summary>
    public interface IProxyEqualityComparer<in T, in TProxy> : IEqualityComparer<T>, IEqualityComparer
    {
        /// <summary>
        /// Lets a proxy be looked up against a stored T without converting it.
        /// </summary>
        bool Equals(T obj, TProxy proxy);
        /// <summary>
        /// This must equal GetHashCode of every T that Equals(T, TProxy) matches, or hashed lookups
        /// by proxy will fail.
        /// </summary>
        int GetProxyHashCode(TProxy proxy);
    }
}
