#region Usings

using System;
using System.Collections;
using System.Collections.Generic;

#endregion

namespace LorneLix.Comparers
{
    /// <summary>
    /// Wraps an IEqualityComparer&lt;T&gt; so it can be used where an IProxyEqualityComparer&lt;T,
    /// T&gt; is needed, with the proxy having the same type as the object. Every interface member
    /// is implemented explicitly and forwards unchanged to the wrapped comparer. As a result, the
    /// generic, non-generic and proxy views all agree on equality and hashing.
    /// </summary>
    public class ProxyEqualityComparer<T> : IProxyEqualityComparer<T, T>
    {
        #region Fields

        private readonly IEqualityComparer<T> _comparer;

        #endregion

        #region Constructor

        public ProxyEqualityComparer(IEqualityComparer<T> comparer)
        {
            _comparer = comparer;
        }       

        #endregion

        #region IProxyEqualityComparer<T, T> Members

        /// <summary>
        /// The proxy is passed as the second argument to the wrapped comparer's Equals.
        /// </summary>
        bool IProxyEqualityComparer<T, T>.Equals(T obj, T proxy)
        {
            return _comparer.Equals(obj, proxy);
        }

        int IProxyEqualityComparer<T, T>.GetProxyHashCode(T proxy)
        {
            return _comparer.GetHashCode(proxy);
        }

        #endregion

        #region IEqualityComparer<T> Members

        bool IEqualityComparer<T>.Equals(T x, T y)
        {
            return _comparer.Equals(x, y);
        }

        int IEqualityComparer<T>.GetHashCode(T obj)
        {
            return _comparer.GetHashCode(obj);
        }

        #endregion

        #region IEqualityComparer Members

        /// <summary>
        /// The non-generic members cast their arguments to T, so an argument of any other type
        /// throws on the cast.
        /// </summary>
        bool IEqualityComparer.Equals(object x, object y)
        {
            return _comparer.Equals((T)x, (T)y);
        }

        int IEqualityComparer.GetHashCode(object obj)
        {
            return _comparer.GetHashCode((T)obj);
        }

        #endregion
    }
}
