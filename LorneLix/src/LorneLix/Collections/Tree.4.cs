/*
 * Stores data under a five-part key as four levels of nested dictionaries, keyed in turn by the
 * first four key parts, ending in a leaf collection keyed by the fifth part. Insertion builds any
 * missing levels top-down and creates each new leaf from the supplied factory. Removal and the
 * bulk-removal methods prune every level left empty from the bottom up. Lookups walk the levels in
 * order and stop at the first missing key. Enumeration flattens all five levels back into full key
 * tuples.
 */
using LorneLix;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace LorneLix.Collections
{
    /// <summary>
    /// A key (k1,k2,k3,k4,k5) maps to data in the leaf found at node1[k1][k2][k3][k4], under k5.
    /// Two entries share intermediate dictionaries exactly as far as their leading key parts agree.
    /// </summary>
    public class Tree<TKeyPart1, TKeyPart2, TKeyPart3, TKeyPart4, TKeyPart5, TData, TLeafCollection> : IEnumerable<((TKeyPart1, TKeyPart2, TKeyPart3, TKeyPart4, TKeyPart5), TData)>, IKeys<(TKeyPart1, TKeyPart2, TKeyPart3, TKeyPart4, TKeyPart5)>
        where TLeafCollection : IKeyedCollection<TKeyPart5, TData>
    {
        /// <summary>
        /// Root level, keyed by the first key part. Every method reaches the deeper levels only
        /// through this field.
        /// </summary>
        protected readonly Dictionary<TKeyPart1, Dictionary<TKeyPart2, Dictionary<TKeyPart3, Dictionary<TKeyPart4, TLeafCollection>>>> node1;
        /// <summary>
        /// Called once for each new (k1,k2,k3,k4) path created by TryAdd, so each path gets its own
        /// leaf instance.
        /// </summary>
        protected readonly Func<TLeafCollection> LeafCollectionFactory;

        public Tree(Func<TLeafCollection> leafCollectionFactory)
        {
            LeafCollectionFactory = leafCollectionFactory;
            node1 = new Dictionary<TKeyPart1, Dictionary<TKeyPart2, Dictionary<TKeyPart3, Dictionary<TKeyPart4, TLeafCollection>>>>();
        }

        /// <summary>
        /// Recomputed on every call by visiting every leaf, so the cost grows with the number of
        /// leaves and entries. Each leaf entry counts once, even when the same data value is stored
        /// under several keys.
        /// </summary>
        public int Count
        {
            get
            {
                var count = 0;

                foreach (var c in node1)
                {
                    foreach (var b in c.Value)
                    {
                        foreach (var a in b.Value)
                        {
                            foreach (var x in a.Value)
                            {
                                // Count() here is the LINQ extension over the leaf's enumeration,
                                // not a stored counter.
                                count += x.Value.Count();
                            }
                        }
                    }
                }

                return count;
            }
        }

        /// <summary>
        /// Yields each distinct data value once, using the default equality of TData. For example,
        /// one object stored under two keys adds 2 to Count but is yielded only once here.
        /// </summary>
        public virtual IEnumerable<TData> Values
        {
            get
            {
                HashSet<TData> yielded = new HashSet<TData>();

                foreach (var c in node1)
                    foreach (var b in c.Value)
                        foreach (var a in b.Value)
                            foreach (var x in a.Value)
                                foreach (var item in x.Value)
                                {
                                    // HashSet.Add returns false for a value already seen, so later
                                    // copies are skipped.
                                    if (!yielded.Add(item.Value))
                                        continue;

                                    yield return item.Value;
                                }
            }
        }

        /// <summary>
        /// Builds each full key tuple from the dictionary keys met along the path down to the leaf
        /// entry.
        /// </summary>
        public IEnumerable<(TKeyPart1, TKeyPart2, TKeyPart3, TKeyPart4, TKeyPart5)> Keys
        {
            get
            {
                foreach (var c in node1)
                    foreach (var b in c.Value)
                        foreach (var a in b.Value)
                            foreach (var x in a.Value)
                                foreach (var item in x.Value)
                                {
                                    yield return (c.Key, b.Key, a.Key, x.Key, item.Key);
                                }
            }
        }

        /// <summary>
        /// Visits entries in dictionary enumeration order at each level and pairs each rebuilt
        /// five-part key with its stored data.
        /// </summary>
        public IEnumerator<((TKeyPart1, TKeyPart2, TKeyPart3, TKeyPart4, TKeyPart5), TData)> GetEnumerator()
        {
            foreach (var nodeItem1 in node1)
            {
                foreach (var nodeItem2 in nodeItem1.Value)
                {
                    foreach (var nodeItem3 in nodeItem2.Value)
                    {
                        foreach (var nodeItem4 in nodeItem3.Value)
                        {
                            foreach (var item in nodeItem4.Value)
                            {
                                yield return ((nodeItem1.Key, nodeItem2.Key, nodeItem3.Key, nodeItem4.Key, item.Key), item.Value);
                            }
                        }
                    }
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
            => GetEnumerator();

        /// <summary>
        /// Returns an empty Maybe as soon as any of the first four levels lacks its key. Otherwise
        /// the leaf decides the result for the fifth key part.
        /// </summary>
        public Maybe<TData> Get(TKeyPart1 key1, TKeyPart2 key2, TKeyPart3 key3, TKeyPart4 key4, TKeyPart5 key5)
        {
            // The local named node1 here is the leaf collection found by TryFindLeaf, not the root
            // field.
            if (!TryFindLeaf(key1, key2, key3, key4, out var node1))
                return Maybe<TData>.Empty;

            return node1.Get(in key5);
        }

        public Maybe<TData> Get(
            (TKeyPart1 key1, TKeyPart2 key2, TKeyPart3 key3, TKeyPart4 key4, TKeyPart5 key5) key)
            => Get(key.key1, key.key2, key.key3, key.key4, key.key5);


        /// <summary>
        /// Walks the four dictionary levels in key order. On any miss it sets the out parameter to
        /// default and returns false, so callers read the leaf only after a true result.
        /// </summary>
        protected bool TryFindLeaf(TKeyPart1 key1, TKeyPart2 key2, TKeyPart3 key3, TKeyPart4 key4, out TLeafCollection node5)
        {
            if (!node1.TryGetValue(key1, out var node2))
            {
                node5 = default;
                return false;
            }

            if (!node2.TryGetValue(key2, out var node3))
            {
                node5 = default;
                return false;
            }

            if (!node3.TryGetValue(key3, out var node4))
            {
                node5 = default;
                return false;
            }

            // On a miss, TryGetValue already writes default to node5. The assignment below only
            // makes that explicit.
            if (!node4.TryGetValue(key4, out node5))
            {
                node5 = default;
                return false;
            }

            return true;
        }


        /// <summary>
        /// The first missing level decides which branch runs, and every level below it is created
        /// fresh. For example, if k1 and k2 exist but k3 does not, one level-4 dictionary and one
        /// new leaf are created under k3. Whether the item is stored, or a duplicate k5 is refused,
        /// is left to the leaf's TryAdd.
        /// </summary>
        public bool TryAdd(
            TKeyPart1 key1, TKeyPart2 key2, TKeyPart3 key3, TKeyPart4 key4, TKeyPart5 key5, TData item)
        {
            Dictionary<TKeyPart2, Dictionary<TKeyPart3, Dictionary<TKeyPart4, TLeafCollection>>> node2;
            Dictionary<TKeyPart3, Dictionary<TKeyPart4, TLeafCollection>> node3;
            Dictionary<TKeyPart4, TLeafCollection> node4;
            TLeafCollection node5;

            if (!node1.TryGetValue(key1, out node2))
            {
                node1.Add(key1,
                    node2 = new Dictionary<TKeyPart2, Dictionary<TKeyPart3, Dictionary<TKeyPart4, TLeafCollection>>>());
                node2.Add(key2, node3 = new Dictionary<TKeyPart3, Dictionary<TKeyPart4, TLeafCollection>>());
                node3.Add(key3, node4 = new Dictionary<TKeyPart4, TLeafCollection>());
                node4.Add(key4, node5 = LeafCollectionFactory());
                // The new leaf is already attached to the tree before TryAdd runs. It stays
                // attached even if the leaf refuses the item.
                return node5.TryAdd(key5, item);
            }
            else if (!node2.TryGetValue(key2, out node3))
            {
                node2.Add(key2, node3 = new Dictionary<TKeyPart3, Dictionary<TKeyPart4, TLeafCollection>>());
                node3.Add(key3, node4 = new Dictionary<TKeyPart4, TLeafCollection>());
                node4.Add(key4, node5 = LeafCollectionFactory());
                return node5.TryAdd(key5, item);
            }
            else if (!node3.TryGetValue(key3, out node4))
            {
                node3.Add(key3, node4 = new Dictionary<TKeyPart4, TLeafCollection>());
                node4.Add(key4, node5 = LeafCollectionFactory());
                return node5.TryAdd(key5, item);
            }
            else if (!node4.TryGetValue(key4, out node5))
            {
                node4.Add(key4, node5 = LeafCollectionFactory());
                return node5.TryAdd(key5, item);
            }
            else
                return node5.TryAdd(key5, item);
        }

        /// <summary>
        /// Tuple overload that forwards the five parts in order.
        /// </summary>
        public bool TryAdd(
            (TKeyPart1, TKeyPart2, TKeyPart3, TKeyPart4, TKeyPart5) key, TData item)
            => TryAdd(key.Item1, key.Item2, key.Item3, key.Item4, key.Item5, item);

        /// <summary>
        /// Returns false, changing nothing, as soon as any level is missing. Otherwise the result
        /// is whatever the leaf's TryRemove returns.
        /// </summary>
        public bool Remove(TKeyPart1 key1, TKeyPart2 key2, TKeyPart3 key3, TKeyPart4 key4, TKeyPart5 key5)
        {
            if (!node1.TryGetValue(key1, out var node2))
                return false;

            if (!node2.TryGetValue(key2, out var node3))
                return false;

            if (!node3.TryGetValue(key3, out var node4))
                return false;

            if (!node4.TryGetValue(key4, out var node5))
                return false;

            var removed = node5.TryRemove(key5);

            // Prunes only after an actual removal that leaves the leaf with no keys. For example,
            // removing the only entry under k1 empties the leaf. Then k4, k3, k2 and k1 are
            // removed in turn, because each parent becomes empty once its child is gone.
            if (removed && !node5.Keys.Any())
            {
                node4.Remove(key4);

                if (node4.Count == 0)
                {
                    node3.Remove(key3);

                    if (node3.Count == 0)
                    {
                        node2.Remove(key2);

                        if (node2.Count == 0)
                        {
                            node1.Remove(key1);
                        }
                    }
                }
            }

            return removed;
        }

        public bool Remove(
            (TKeyPart1, TKeyPart2, TKeyPart3, TKeyPart4, TKeyPart5) key)
            => Remove(key.Item1, key.Item2, key.Item3, key.Item4, key.Item5);

        /// <summary>
        /// Walks the whole tree and drops every empty leaf, then every intermediate dictionary left
        /// empty, finishing at the root. This also handles branches that Remove's path-limited
        /// pruning did not reach.
        /// </summary>
        protected void CleanEmptyNodes()
        {
            // ToList takes a snapshot, so entries can be removed from the live dictionary inside
            // the loop.
            foreach (var item1 in node1.ToList())
            {
                var node2 = item1.Value;

                foreach (var item2 in node2.ToList())
                {
                    var node3 = item2.Value;

                    foreach (var item3 in node3.ToList())
                    {
                        var node4 = item3.Value;

                        foreach (var item4 in node4.ToList())
                        {
                            var node5 = item4.Value;

                            // A child is pruned before its parent is checked, so a parent that
                            // becomes empty through this pass is removed in the same pass.
                            if (!node5.Keys.Any())
                            {
                                node4.Remove(item4.Key);
                            }
                        }

                        if (!node4.Keys.Any())
                        {
                            node3.Remove(item3.Key);
                        }
                    }

                    if (!node3.Keys.Any())
                    {
                        node2.Remove(item2.Key);
                    }
                }

                if (!node2.Keys.Any())
                {
                    node1.Remove(item1.Key);
                }
            }
        }

        /// <summary>
        /// Drops the whole tree in one step. The deeper levels are released only through the root.
        /// </summary>
        public void Clear()
        {
            node1.Clear();
        }

        /// <summary>
        /// Same walk as Get, but answers with the leaf's own ContainsKey for the fifth part.
        /// </summary>
        public bool ContainsKey(TKeyPart1 key1, TKeyPart2 key2, TKeyPart3 key3, TKeyPart4 key4, TKeyPart5 key5)
        {
            if (!TryFindLeaf(key1, key2, key3, key4, out var node1))
                return false;

            return node1.ContainsKey(key5);
        }

        public bool ContainsKey(
            (TKeyPart1 key1, TKeyPart2 key2, TKeyPart3 key3, TKeyPart4 key4, TKeyPart5 key5) key)
            => ContainsKey(key.key1, key.key2, key.key3, key.key4, key.key5);

        /// <summary>
        /// Checks only the root level, so it is a single dictionary lookup.
        /// </summary>
        public bool ContainsKey1(TKeyPart1 key1)
        {
            return node1.ContainsKey(key1);
        }

        /// <summary>
        /// Drops the whole subtree under this first key part. Returns true only if that key was
        /// present.
        /// </summary>
        public bool RemoveAllMatchingKey1(TKeyPart1 key)
        {
            return node1.Remove(key);
        }

        /// <summary>
        /// Removes the key from every level-2 dictionary and records the first-level keys left
        /// empty. Those keys are removed after the loop, so the root is not changed while it is
        /// being enumerated.
        /// </summary>
        public void RemoveAllMatchingKey2(TKeyPart2 key)
        {
            List<TKeyPart1> emptyLevel1 = new List<TKeyPart1>();

            foreach (var item1 in node1)
            {
                var node2 = item1.Value;

                node2.Remove(key);

                if (node2.Keys.Count == 0)
                    emptyLevel1.Add(item1.Key);
            }

            // Deferred removal of the root entries emptied above.
            foreach (var key1 in emptyLevel1)
            {
                node1.Remove(key1);
            }
        }

        /// <summary>
        /// The same pattern one level deeper. Each dictionary collects its own emptied keys and
        /// removes them after its inner loop. Then it reports to its parent whether it is now
        /// empty.
        /// </summary>
        public void RemoveAllMatchingKey3(TKeyPart3 key)
        {
            List<TKeyPart1> emptyLevel1 = new List<TKeyPart1>();

            foreach (var item1 in node1)
            {
                var node2 = item1.Value;

                List<TKeyPart2> emptyLevel2 = new List<TKeyPart2>();

                foreach (var item2 in node2)
                {
                    var node3 = item2.Value;

                    // Removing a key that is absent is a no-op, so only the matching branches
                    // change.
                    node3.Remove(key);

                    if (node3.Keys.Count == 0)
                        emptyLevel2.Add(item2.Key);
                }

                foreach (var key2 in emptyLevel2)
                {
                    node2.Remove(key2);
                }

                if (node2.Keys.Count == 0)
                    emptyLevel1.Add(item1.Key);
            }

            foreach (var key1 in emptyLevel1)
            {
                node1.Remove(key1);
            }
        }

        /// <summary>
        /// Removes the fourth key part from every level-4 dictionary, pruning emptied levels
        /// bottom-up with deferred removal at each level.
        /// </summary>
        public void RemoveAllMatchingKey4(TKeyPart4 key)
        {
            List<TKeyPart1> emptyLevel1 = new List<TKeyPart1>();

            foreach (var item1 in node1)
            {
                var node2 = item1.Value;

                List<TKeyPart2> emptyLevel2 = new List<TKeyPart2>();

                foreach (var item2 in node2)
                {
                    var node3 = item2.Value;

                    List<TKeyPart3> emptyLevel3 = new List<TKeyPart3>();

                    foreach (var item3 in node3)
                    {
                        var node4 = item3.Value;

                        node4.Remove(key);

                        if (node4.Count == 0)
                            emptyLevel3.Add(item3.Key);
                    }

                    foreach (var key3 in emptyLevel3)
                    {
                        node3.Remove(key3);
                    }

                    if (node3.Keys.Count == 0)
                        emptyLevel2.Add(item2.Key);
                }

                foreach (var key2 in emptyLevel2)
                {
                    node2.Remove(key2);
                }

                if (node2.Keys.Count == 0)
                    emptyLevel1.Add(item1.Key);
            }

            foreach (var key1 in emptyLevel1)
            {
                node1.Remove(key1);
            }
        }

        /// <summary>
        /// Visits every leaf, so the cost is proportional to the whole tree, even when few entries
        /// match.
        /// </summary>
        public void RemoveAllMatchingKey5(TKeyPart5 key)
        {
            List<TKeyPart1> emptyLevel1 = new List<TKeyPart1>();

            foreach (var item1 in node1)
            {
                var node2 = item1.Value;

                List<TKeyPart2> emptyLevel2 = new List<TKeyPart2>();

                foreach (var item2 in node2)
                {
                    var node3 = item2.Value;

                    List<TKeyPart3> emptyLevel3 = new List<TKeyPart3>();

                    foreach (var item3 in node3)
                    {
                        var node4 = item3.Value;

                        List<TKeyPart4> emptyLevel4 = new List<TKeyPart4>();

                        foreach (var item4 in node4)
                        {
                            var node5 = item4.Value;

                            // Any result from the leaf is ignored, so a leaf without the key is
                            // still checked for emptiness below.
                            node5.TryRemove(key);

                            // Emptiness is tested by enumerating the leaf, whereas Remove and
                            // CleanEmptyNodes test the leaf's Keys.
                            if (!node5.Any())
                                emptyLevel4.Add(item4.Key);
                        }

                        foreach (var key4 in emptyLevel4)
                        {
                            node4.Remove(key4);
                        }

                        if (node4.Count == 0)
                            emptyLevel3.Add(item3.Key);

                    }

                    foreach (var key3 in emptyLevel3)
                    {
                        node3.Remove(key3);
                    }

                    if (node3.Keys.Count == 0)
                        emptyLevel2.Add(item2.Key);
                }

                foreach (var key2 in emptyLevel2)
                {
                    node2.Remove(key2);
                }

                if (node2.Keys.Count == 0)
                    emptyLevel1.Add(item1.Key);
            }

            foreach (var key1 in emptyLevel1)
            {
                node1.Remove(key1);
            }
        }
    }
}
