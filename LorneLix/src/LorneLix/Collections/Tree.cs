/*
 * Stores data under two-part keys in two levels. A dictionary maps each first key part to a leaf
 * collection built by the factory, and that leaf maps the second part to the data. Lookups, adds
 * and removes first find the leaf by the first part and then hand off to it. Remove and the
 * second-part sweep drop any leaf left empty. Enumeration walks the leaves in dictionary order and
 * pairs the two key parts with the data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace LorneLix.Collections
{
    public class Tree<TKeyPart1, TKeyPart2, TData, TLeafCollection> : IEnumerable<((TKeyPart1, TKeyPart2), TData)>, IKeys<(TKeyPart1, TKeyPart2)>
        where TLeafCollection : IKeyedCollection<TKeyPart2, TData>
    {
        /// <summary>
        /// Called whenever a first key part with no leaf is added; every leaf in node1 comes from
        /// it.
        /// </summary>
        protected readonly Func<TLeafCollection> LeafCollectionFactory;
        /// <summary>
        /// Maps each first key part to the leaf holding all second key parts and data stored under
        /// it.
        /// </summary>
        protected readonly Dictionary<TKeyPart1, TLeafCollection> node1;
        public Tree(Func<TLeafCollection> leafCollectionFactory)
        {
            this.LeafCollectionFactory = leafCollectionFactory;
            node1 = new Dictionary<TKeyPart1, TLeafCollection>();
        }
        /// <summary>
        /// Recomputed on every read by counting each leaf's entries, so the cost grows with total
        /// size; e.g. leaves of 2 and 3 entries give 5.
        /// </summary>
        public int Count
        {
            get
            {
                var count = 0;
                foreach (var nodeItem1 in node1)
                {
                    count += nodeItem1.Value.Count();
                }
                return count;
            }
        }
        /// <summary>
        /// Data stored under two keys, e.g. (a,1) and (b,2) both holding x, is yielded once, at the
        /// first key where it is met; duplicates are judged by TData's default equality.
        /// </summary>
        public virtual IEnumerable<TData> Values
        {
            get
            {
                // Use hashset to quickly remove duplicate values
                var alreadySeen = new HashSet<TData>();
                foreach (var nodeItem1 in node1)
                {
                    foreach (var nodeItem2 in nodeItem1.Value)
                    {
                        if (alreadySeen.Add(nodeItem2.Value))
                        {
                            yield return nodeItem2.Value;
                        }
                    }
                }
            }
        }
        public IEnumerable<(TKeyPart1, TKeyPart2)> Keys
        {
            get
            {
            foreach (var nodeItem1 in node1)
            {
                    foreach (var nodeItem2 in nodeItem1.Value)
                    {
                        yield return (nodeItem1.Key, nodeItem2.Key);
                }
            }
        }
        }
        /// <summary>
        /// Flattens each leaf entry into its combined key and data, leaf by leaf.
        /// </summary>
        public IEnumerator<((TKeyPart1, TKeyPart2), TData)> GetEnumerator()
        {
            foreach (var nodeItem1 in node1)
            {
                foreach (var nodeItem2 in nodeItem1.Value)
                {
                    yield return ((nodeItem1.Key, nodeItem2.Key), nodeItem2.Value);
                }
            }
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        public Maybe<TData> Get(TKeyPart1 key1, TKeyPart2 key2)
        {
            if (!TryFindLeaf(key1, out TLeafCollection node2))
            {
                return Maybe<TData>.Empty;
            }
            return node2.Get(key2);
        }
        public Maybe<TData> Get((TKeyPart1, TKeyPart2) key) => Get(key.Item1, key.Item2);
        /// <summary>
        /// Shared by Get and ContainsKey, so an unknown first key part returns empty or false
        /// without touching any leaf.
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
        /// <summary>
        /// A new leaf is registered for an unknown first key part before the add, so in both
        /// branches the leaf's own TryAdd decides the result.
        /// </summary>
        public bool TryAdd(TKeyPart1 key1, TKeyPart2 key2, TData item)
        {
            if (!node1.TryGetValue(key1, out var node2))
            {
                node2 = LeafCollectionFactory();
                node1.Add(key1, node2);
                return node2.TryAdd(key2, item);
            }
            else
            {
                return node2.TryAdd(key2, item);
            }
        }
        public bool TryAdd((TKeyPart1, TKeyPart2) key, TData item) => TryAdd(key.Item1, key.Item2, item);
        /// <summary>
        /// Returns false for an unknown first part; otherwise it returns the leaf's result and
        /// drops the leaf if that removal emptied it.
        /// </summary>
        public bool Remove(TKeyPart1 key1, TKeyPart2 key2)
        {
            if (!node1.TryGetValue(key1, out var node2))
            {
                return false;
            }
            var success = node2.TryRemove(key2);
            if (success && !node2.Keys.Any())
            {
                // Clean up empty node instances
                node1.Remove(key1);
            }
            return success;
        }
        public bool Remove((TKeyPart1, TKeyPart2) key) => Remove(key.Item1, key.Item2);
        /// <summary>
        /// Iterates over a ToList snapshot, since removing from node1 while enumerating it directly
        /// would throw.
        /// </summary>
        protected void CleanEmptyNodes()
        {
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
            node1.Clear();
        }
        public bool ContainsKey(TKeyPart1 key1, TKeyPart2 key2)
        {
            if (!TryFindLeaf(key1, out TLeafCollection node2))
            {
                return false;
            }
            return node2.ContainsKey(key2);
        }
        public bool ContainsKey((TKeyPart1, TKeyPart2) key) => ContainsKey(key.Item1, key.Item2);
        public bool ContainsKey1(TKeyPart1 key1)
        {
            return node1.ContainsKey(key1);
        }
        /// <summary>
        /// Removing the leaf discards every entry under this first key part at once; returns false
        /// if there was no such leaf.
        /// </summary>
        public bool RemoveAllMatchingKey1(TKeyPart1 key)
        {
            return node1.Remove(key);
        }
        /// <summary>
        /// Tries the removal in every leaf, and queues a leaf for removal whenever it ends up
        /// empty, whether or not it held this key.
        /// </summary>
        public void RemoveAllMatchingKey2(TKeyPart2 key)
        {
            var toRemove = new List<TKeyPart1>();
            foreach (var nodeItem1 in node1)
            {
                var nodeItem2 = nodeItem1.Value;
                nodeItem2.TryRemove(key);
                // If the leaf is now empty, remove it as well
                if (!nodeItem2.Any())
                {
                    toRemove.Add(nodeItem1.Key);
                }
            }
            foreach (var itemToRemove in toRemove)
            { // Can't delete from node1 while enumerating, so we do it in this separate pass
                node1.Remove(itemToRemove);
            }
        }
    }
}
