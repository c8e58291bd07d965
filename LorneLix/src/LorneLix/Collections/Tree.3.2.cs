/*
 * Stores items under four-part keys as a tree: three nested Dictionary levels keyed by the first
 * three key parts, ending in a leaf collection keyed by the fourth part. Every path from the root
 * to a leaf is created on demand by TryAdd. Remove and the RemoveAllMatching methods prune levels
 * that become empty as they go; CleanEmptyNodes does the same pruning over the whole tree. Lookups
 * share TryFindLeaf to walk the first three levels. Keys, Values and enumeration flatten the tree
 * by nesting one loop per level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace lornelix.Collections
{
    public class Tree<TKeyPart1, TKeyPart2, TKeyPart3, TKeyPart4, TData, TLeafCollection>
        : IEnumerable<((TKeyPart1, TKeyPart2, TKeyPart3, TKeyPart4) key, TData item)>, IKeys<(TKeyPart1,TKeyPart2,TKeyPart3,TKeyPart4)>
        where TLeafCollection: IKeyedCollection<TKeyPart4,TData>
    {
        /// <summary>
        /// Called once for each new (key1, key2, key3) path, so each path gets its own leaf
        /// instance.
        /// </summary>
        protected readonly Func<TLeafCollection> LeafCollectionFactory;

        /// <summary>
        /// Root of the tree; its values are the second and third levels, and the leaves hang off
        /// the third.
        /// </summary>
        protected readonly Dictionary<TKeyPart1, Dictionary<TKeyPart2, Dictionary<TKeyPart3, TLeafCollection>>> node1;

        public Tree(Func<TLeafCollection> leafCollectionFactory)
        {
            LeafCollectionFactory = leafCollectionFactory;
            node1 = new Dictionary<TKeyPart1, Dictionary<TKeyPart2, Dictionary<TKeyPart3, TLeafCollection>>>();
        }

        /// <summary>
        /// Walks the tree on every read and adds up each leaf's count, so the cost grows with the
        /// number of nodes. It counts stored entries, not distinct items.
        /// </summary>
        public int Count
        {
            get { 
                    int count = 0;

                    foreach (var i in node1)
                        foreach (var j in i.Value)
                            foreach (var k in j.Value)
                                count += k.Value.Count();

                    return count;
                }
        }

        /// <summary>
        /// Lazy; the same item stored under several keys is yielded once, because the HashSet
        /// (default equality for TData) skips repeats. Keys and GetEnumerator do not skip repeats.
        /// </summary>
        public virtual IEnumerable<TData> Values
        {
            get {
                var values = new HashSet<TData>();

                foreach (var i in node1)
                    foreach (var j in i.Value)
                        foreach (var k in j.Value)
                            foreach (var l in k.Value)
                                if (values.Add(l.Value))
                                    yield return l.Value;
            }
        }

        /// <summary>
        /// Lazy and built from the live dictionaries, so the order follows their enumeration order,
        /// one level after another.
        /// </summary>
        public IEnumerable<(TKeyPart1,TKeyPart2,TKeyPart3, TKeyPart4)> Keys
        {
            get
            {
                foreach (var i in node1)
                    foreach (var j in i.Value)
                        foreach (var k in j.Value)
                            foreach (var l in k.Value) 
                                 yield return (i.Key, j.Key, k.Key, l.Key);
            }
        }

        public IEnumerator<((TKeyPart1, TKeyPart2, TKeyPart3, TKeyPart4) key, TData item)> GetEnumerator()
        {
            foreach (var i in node1)
                foreach (var j in i.Value)
                    foreach (var k in j.Value)
                        foreach (var l in k.Value)
                            yield return ((i.Key, j.Key, k.Key, l.Key), l.Value);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Fails with a default item if any of the first three levels is missing; otherwise the
        /// leaf decides the result.
        /// </summary>
        public bool TryGetValue(TKeyPart1 key1, TKeyPart2 key2, TKeyPart3 key3, TKeyPart4 key4, out TData item)
        {
            if (!TryFindLeaf(key1, key2, key3, out var node4))
            {
                item = default;
                return false;
            }

            return node4.TryGetValue(key4, out item);
        }

        public bool TryGetValue((TKeyPart1, TKeyPart2, TKeyPart3, TKeyPart4) key, out TData item)
        {
            return this.TryGetValue(key.Item1, key.Item2, key.Item3, key.Item4, out item);
        }

        /// <summary>
        /// Shared by TryGetValue and ContainsKey; on every failure path node4 is set to default, so
        /// callers must test the return value before using it.
        /// </summary>
        protected bool TryFindLeaf(TKeyPart1 key1, TKeyPart2 key2, TKeyPart3 key3, out TLeafCollection node4)
        {
            if (!node1.TryGetValue(key1, out var node2))
            {
                node4 = default;
                return false;
            }

            if (!node2.TryGetValue(key2, out var node3))
            {
                node4 = default;

                return false;
            }

            if (!node3.TryGetValue(key3, out node4))
            {
                node4 = default;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates any missing levels, then lets the leaf decide whether key4 can be added. For
        /// example, on an empty tree TryAdd("a", 1, 'x', 5, item) builds the "a" and 1 dictionaries
        /// and a new 'x' leaf, then adds 5 to that leaf.
        /// </summary>
        public bool TryAdd(TKeyPart1 key1, TKeyPart2 key2, TKeyPart3 key3, TKeyPart4 key4, TData item)
        {
            // key1 is new, so none of the lower levels can exist yet and the whole path is built
            // at once.
            if (!node1.TryGetValue(key1, out var node2))
            {
                node2 = new Dictionary<TKeyPart2, Dictionary<TKeyPart3, TLeafCollection>>();
                node1.Add(key1, node2);

                var node3 = new Dictionary<TKeyPart3, TLeafCollection>();
                node2.Add(key2, node3);

                var node4 = this.LeafCollectionFactory();
                node3.Add(key3, node4);

                return node4.TryAdd(key4, item);
            }

            // key1 exists but key2 does not, so only the third level and the leaf are created.
            if (!node2.TryGetValue(key2, out var node3a))
            {
                node3a = new Dictionary<TKeyPart3, TLeafCollection>();
                node2.Add(key2, node3a);

                var node4 = this.LeafCollectionFactory();
                node3a.Add(key3, node4);

                return node4.TryAdd(key4, item);
            }

            if (!node3a.TryGetValue(key3, out var node4a))
            {
                node4a = this.LeafCollectionFactory();
                node3a.Add(key3, node4a);
                return node4a.TryAdd(key4, item);
            }

            // The full path already exists; a duplicate key4 is handled by the leaf's TryAdd.
            return node4a.TryAdd(key4, item);
        }

        public bool TryAdd((TKeyPart1, TKeyPart2, TKeyPart3, TKeyPart4) key, TData item)
        {
            return this.TryAdd(key.Item1, key.Item2, key.Item3, key.Item4, item);
        }

        /// <summary>
        /// Removes one entry, then prunes from the bottom up each level that the removal left
        /// empty. Continuing the TryAdd example, removing ("a", 1, 'x', 5) empties the leaf, which
        /// drops 'x', then 1, then "a", leaving the tree empty again.
        /// </summary>
        public bool Remove(TKeyPart1 key1, TKeyPart2 key2, TKeyPart3 key3, TKeyPart4 key4)
        {
            if (!node1.TryGetValue(key1, out var node2))
            {
                return false;
            }

            if (!node2.TryGetValue(key2, out var node3))
            {
                return false;
            }

            if (!node3.TryGetValue(key3, out var node4))
            {
                return false;
            }

            var removed = node4.Remove(key4);

            // Pruning runs only after a successful removal, and each higher level is checked only
            // if the level below it was removed.
            if (removed && !node4.Keys.Any())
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

            return removed;
        }

        public bool Remove((TKeyPart1, TKeyPart2, TKeyPart3, TKeyPart4) key)
        {
            return this.Remove(key.Item1, key.Item2, key.Item3, key.Item4);
        }

        /// <summary>
        /// Removes empty leaves and the empty dictionaries above them. The parent is checked only
        /// after its children are processed, so one pass collapses a whole empty branch.
        /// </summary>
        protected void CleanEmptyNodes()
        {
            // ToList takes a snapshot of each level, so entries can be removed from the dictionary
            // while the loop runs over the copy.
            foreach (var i in node1.ToList()) {
                var innerNode = i.Value;
                foreach (var j in innerNode.ToList())
                {
                    var node3 = j.Value;
                    foreach (var k in node3.ToList())
                    {
                        var node4 = k.Value;
                        if (!node4.Keys.Any())
                        {
                            node3.Remove(k.Key);
                        }
                    }

                    if (!node3.Keys.Any())
                    {
                        innerNode.Remove(j.Key);
                    }
                }

                if (!innerNode.Keys.Any())
                {
                    node1.Remove(i.Key);
                }
           }
        }

        /// <summary>
        /// Drops every level at once; the leaf collections are not cleared one by one.
        /// </summary>
        public void Clear()
        {
            node1.Clear(); 
        }

        public bool ContainsKey(TKeyPart1 key1, TKeyPart2 key2, TKeyPart3 key3, TKeyPart4 key4)
        {
            if (!TryFindLeaf(key1, key2, key3, out var node4))
            {
                return false;
            }

            return node4.ContainsKey(key4);
        }

        public bool ContainsKey((TKeyPart1, TKeyPart2, TKeyPart3, TKeyPart4) key)
        {
            return this.ContainsKey(key.Item1, key.Item2, key.Item3, key.Item4);
        }

        /// <summary>
        /// Throwing counterpart of TryGetValue, for callers that treat a missing key as an error.
        /// </summary>
        public TData Get(TKeyPart1 key1, TKeyPart2 key2, TKeyPart3 key3, TKeyPart4 key4)
        {
            if (!TryGetValue(key1, key2, key3, key4, out var item))
            {
                throw new KeyNotFoundException("Key was not found in collection");
            }

            return item;
        }

        public TData Get((TKeyPart1, TKeyPart2, TKeyPart3, TKeyPart4) key)
        {
            return this.Get(key.Item1, key.Item2, key.Item3, key.Item4);
        }

        /// <summary>
        /// Drops the whole subtree under key; returns false when key1 was not present.
        /// </summary>
        public bool RemoveAllMatchingKey1(TKeyPart1 key)
        {
            return node1.Remove(key);
        }

        /// <summary>
        /// Removes key2 under every key1 and drops any key1 left with no children.
        /// </summary>
        public void RemoveAllMatchingKey2(TKeyPart2 key)
        {
            // key1 entries cannot be removed from node1 while it is being enumerated, so they are
            // collected here and removed after the loop.
            var removed = new List<TKeyPart1>();

            foreach (KeyValuePair<TKeyPart1, Dictionary<TKeyPart2, Dictionary<TKeyPart3, TLeafCollection>>> item in node1)
            {
                var node2 = item.Value;
                // Changes only the inner dictionary, not node1, which the loop is enumerating.
                node2.Remove(key);

                if (!node2.Any())
                {
                    removed.Add(item.Key);
                }
            }

            foreach (var i in removed)
                node1.Remove(i);
        }

        /// <summary>
        /// Same pattern one level deeper: key3 is removed from every third-level dictionary, then
        /// emptied second- and first-level entries are removed after their own loops finish.
        /// </summary>
        public void RemoveAllMatchingKey3(TKeyPart3 key)
        {
            var removed = new List<TKeyPart1>();

            foreach (KeyValuePair<TKeyPart1, Dictionary<TKeyPart2, Dictionary<TKeyPart3, TLeafCollection>>> item in node1)
            {
                var node2 = item.Value;
                var removed2 = new List<TKeyPart2>();

                foreach (KeyValuePair<TKeyPart2, Dictionary<TKeyPart3, TLeafCollection
                        >> item2 in node2)
                {
                    var node3 = item2.Value;

                    node3.Remove(key);

                    if (!node3.Any())
                    {
                        removed2.Add(item2.Key);
                    }
                }

                // Runs after the loop over node2 ends, so node2 is not changed while it is
                // enumerated.
                foreach (var r2 in removed2)
                    node2.Remove(r2);

                if (!node2.Any())
                {
                    removed.Add(item.Key);
                }
            }

            foreach (var i in removed)
                node1.Remove(i);                
        }

        /// <summary>
        /// Removes key4 from every leaf, then prunes emptied leaves, third-level and second-level
        /// dictionaries, and finally first-level entries. The removal lists are built up in that
        /// order, from the bottom up.
        /// </summary>
        public void RemoveAllMatchingKey4(TKeyPart4 key)
        {
            var removed = new List<TKeyPart1>();

            foreach (KeyValuePair<TKeyPart1, Dictionary<TKeyPart2, Dictionary<TKeyPart3, TLeafCollection>>> item in node1)
            {
                var node2 = item.Value;
                var removed2 = new List<TKeyPart2>();

                foreach (KeyValuePair<TKeyPart2, Dictionary<TKeyPart3, TLeafCollection
                >> item2 in node2)
                {
                    var node3 = item2.Value;
                    var removed3 = new List<TKeyPart3>();

                    foreach (KeyValuePair<TKeyPart3, TLeafCollection> item3 in node3)
                    {
                        var node4 = item3.Value;

                        // The leaf is not the collection being enumerated here, so it can be
                        // changed in place; only node3, node2 and node1 entries need removal
                        // lists.
                        node4.Remove(key);

                        if (!node4.Any())
                        {
                            removed3.Add(item3.Key);
                        }
                    }

                    foreach (var r3 in removed3)
                        node3.Remove(r3);

                    if (!node3.Any())
                    {
                        removed2.Add(item2.Key);
                    }
                }

                foreach (var r2 in removed2)
                    node2.Remove(r2);

                if (!node2.Any())
                {
                    removed.Add(item.Key);
                }
            }

            // The root is pruned last, after every subtree has been cleaned.
            foreach (var i in removed)
                node1.Remove(i);
        }
    }
}
