/*
 * Exposes a sequence of keys for any type that can list them.
 */
namespace LorneLix.Collections
{
    using System.Collections.Generic;

    public interface IKeys<TKey>
    {
        IEnumerable<TKey> Keys { get; }
    }
}
