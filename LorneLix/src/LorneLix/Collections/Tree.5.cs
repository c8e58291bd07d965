/*
 * Stores values under a two-part key as a dictionary from the first key part to a leaf collection
 * keyed by the second part. A leaf is created by the constructor's factory the first time a value
 * is added under a new first-part key, and Remove and RemoveAllMatchingKey2 drop a leaf once a
 * removal leaves it empty. Count, enumeration, Keys and Values walk every leaf in turn, pairing
 * each first-part key with that leaf's own entries. Each tuple overload forwards to its
 * two-argument method.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace lornelix.Collections
{
    public class Tree<TKeyPart1, TKeyPart2, TData, TLeafCollection> : IEnumerable<(
        (TKeyPart1 key1, TKeyPart2 key2) key,
        TData value)>, IKeys<(TKeyPart1 key1, TKeyPart2 key2)>
        where TLeafCollection : IKeyedCollection<TKeyPart2, TData>
    {
        /// <summary>
        /// Each leaf this returns is stored as-is under its first-part key, so one instance
        /// returned twice would make two keys share entries.
        /// </summary>
        protected readonly Func<TLeafCollection> LeafCollectionFactory;
        protected readonly Dictionary<TKeyPart1, TLeafCollection> node1;

        public Tree(Func<TLeafCollection> leafCollectionFactory)
        {
            LeafCollectionFactory = leafCollectionFactory;
            node1 = new Dictionary<TKeyPart1, TLeafCollection>();
        }

        #region Public properties

        public int Count
        {
            get
            {
                // Sums entry counts leaf by leaf, so the cost grows with the number of first-part
                // keys; an empty tree gives 0.
                var count = 0;
                foreach (var nodeItem1 in node1)
                {
                    count += nodeItem1.Value.Count();
                }
                return count;
            }
        }

        public virtual IEnumerable<TData> Values
        {
            get
            {
                // For example, if (a, x) and (b, y) hold the same value v, v is yielded once,
                // judged by TData's default equality.
                var processed = new HashSet<TData>(); // to prevent returning the item that was overwritten with another key
                foreach (var nodeItem1 in node1)
                {
                    foreach (var nodeItem2 in nodeItem1.Value)
                    {
                        if (processed.Add(nodeItem2.Value))
                            yield return nodeItem2.Value;
                    }
                }
            }
        }

        public IEnumerable<(TKeyPart1 key1, TKeyPart2 key2)> Keys
        {
            get
            {
                foreach (var nodeItem1 in node1)
                {
                    foreach (var nodeItem2 in nodeItem1.Value)
                    {
                        // Keys come out grouped by first part, in the dictionary's enumeration
                        // order.
                        yield return (nodeItem1.Key, nodeItem2.Key);
                    }
                }
            }
        }
        #endregion


        public IEnumerator<((TKeyPart1 key1, TKeyPart2 key2) key, TData value)> GetEnumerator()
        {
            foreach (var nodeItem1 in node1)
            {
                foreach (var nodeItem2 in nodeItem1.Value)
                {
                    yield return ((nodeItem1.Key, nodeItem2.Key), nodeItem2.Value);
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public bool TryGetValue(TKeyPart1 key1, TKeyPart2 key2, out TData item)
        {
            if (!TryFindLeaf(key1, out var node2))
            {
                item = default;
                return false;
            }
            return node2.TryGetValue(key2, out item);
        }

        public bool TryGetValue((TKeyPart1 key1, TKeyPart2 key2) key, out TData item)
            => TryGetValue(key.key1, key.key2, out item);

        /// <summary>
        /// Only looks a leaf up and never creates one, unlike TryAdd.
        /// </summary>
        protected bool TryFindLeaf(TKeyPart1 key1, out TLeafCollection node2)
        {
            if (!node1.TryGetValue(key1, out node2))
            {
                node2 = default;
                return false;
            }
            return true;
        }

        public bool TryAdd(TKeyPart1 key1, TKeyPart2 key2, TData item)
        {
            // The leaf is created on first use of key1; the result is the leaf's own TryAdd, so a
            // second-part key the leaf already holds follows that leaf's rules.
            if (!node1.TryGetValue(key1, out var node2))
            {
                node2 = LeafCollectionFactory();
                node1.Add(key1, node2);
                return node2.TryAdd(key2, item);
            }
            return node2.TryAdd(key2, item);
        }

        public bool TryAdd((TKeyPart1 key1, TKeyPart2 key2) key, TData item)
            => TryAdd(key.key1, key.key2, item);


        /// <summary>
        /// Removes the value with the specified key.
        /// </summary>
        /// <param name="key1"></param>
        /// <param name="key2"></param>
        /// <returns>True if item is found in the tree and removed, otherwise false</returns>
        public bool Remove(TKeyPart1 key1, TKeyPart2 key2)
        {
            if (!node1.TryGetValue(key1, out var node2))
            {
                return false; 
            }
            var removed = node2.Remove(key2);
            // The leaf is pruned only after a successful removal that leaves it empty, so no empty
            // leaf lingers after its last key is removed.
            if (removed && !node2.Keys.Any())
            {
                node1.Remove(key1);
            }
            return removed;
        }

        public bool Remove((TKeyPart1 key1, TKeyPart2 key2) key) => Remove(key.key1, key.key2);

        protected void CleanEmptyNodes()
        {
            // ToList takes a snapshot because removing from a Dictionary while enumerating it
            // throws InvalidOperationException.
            foreach (var nodeItem1 in node1.ToList())
            {
                if (!nodeItem1.Value.Keys.Any())
                {
                    node1.Remove(nodeItem1.Key);
                }
            }
        }


        public void Clear()
        {
            // Only the tree's references to its leaves are dropped; the leaf objects themselves
            // are not emptied.
            node1.Clear();
        }

        public bool ContainsKey(TKeyPart1 key1, TKeyPart2 key2)
        {
            if (!TryFindLeaf(key1, out var node2))
            {
                return false;
            }
            return node2.ContainsKey(key2);
        }

        public bool ContainsKey((TKeyPart1 key1, TKeyPart2 key2) key) => ContainsKey(key.key1, key.key2);

        public TData Get(TKeyPart1 key1, TKeyPart2 key2)
        {
            if (!TryGetValue(key1, key2, out var item))
            {
                // Unlike TryGetValue, a miss on either key part throws here.
                throw new KeyNotFoundException("Key was not found in collection");
            }
            return item;
        }

        public TData Get((TKeyPart1 key1, TKeyPart2 key2) key) => Get(key.key1, key.key2);

        public bool RemoveAllMatchingKey1(TKeyPart1 key)
        {
            // Drops the whole leaf in one step; returns false when key1 has no leaf.
            return node1.Remove(key);
        }
        public void RemoveAllMatchingKey2(TKeyPart2 key)
        {
            // Emptied leaves are collected and removed after the loop for the same enumeration
            // reason. For example, with a→{x} and b→{x, y}, removing x empties a, so a is dropped
            // and b keeps y.
            var removeKeys = new List<TKeyPart1>();
            foreach (var nodeItem1 in node1)
            {
                var node2 = nodeItem1.Value;
                node2.Remove(key);
                if (!node2.Any())
                {
                    removeKeys.Add(nodeItem1.Key);
                }
            }
            foreach (var removeKey in removeKeys)
            {
                node1.Remove(removeKey);
            }
        }
    }
}
