using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace LorneLix.Collections
{
    /// <summary>
    /// Provides a tree data structure.
    /// It have a strongly-typed, three-tiered dictionary hierarchy where the leaves
    /// are customizable for different indexing requirements (unique vs. multi-indexed).
    /// </summary>
    /// <typeparam name="TKeyPart1">The type of the first key part.</typeparam>
    /// <typeparam name="TKeyPart2">The type of the second key part.</typeparam>
    /// <typeparam name="TKeyPart3">The type of the third key part.</typeparam>
    /// <typeparam name="TData">The type of the data stored in the leaves.</typeparam>
    /// <typeparam name="TLeafCollection">The specific type of leaf collection.</typeparam>
    public class Tree<TKeyPart1, TKeyPart2, TKeyPart3, TData, TLeafCollection> : IEnumerable<((TKeyPart1, TKeyPart2, TKeyPart3), TData)>, IKeys<(TKeyPart1, TKeyPart2, TKeyPart3)>
        where TLeafCollection : IKeyedCollection<TKeyPart3, TData>
    {
        // Delegate to construct the specific TLeafCollection instance.
        protected readonly Func<TLeafCollection> LeafCollectionFactory;

        // Dictionary as a tree approach has narrower factor of branches on each level:
        // Allows strongly typed batch removals, and for keys lists
        protected readonly Dictionary<TKeyPart1,
            Dictionary<TKeyPart2, TLeafCollection>> node1;

        /// <summary>
        /// Initializes a new instance of the <see cref="Tree{TKeyPart1, TKeyPart2, TKeyPart3, TData, TLeafCollection}"/> class.
        /// </summary>
        /// <param name="leafCollectionFactory">A factory to create new leaf collections.</param>
        public Tree(Func<TLeafCollection> leafCollectionFactory)
        {
            LeafCollectionFactory = leafCollectionFactory;

            node1 = new Dictionary<TKeyPart1,
                Dictionary<TKeyPart2, TLeafCollection>>();
        }

        /// <summary>
        /// Gets the total number of items in the tree.
        /// </summary>
        public int Count => node1.Sum(
            kv1 => kv1.Value.Sum(
                kv2 => kv2.Value.Count()));

        /// <summary>
        /// Gets the values of the tree.
        /// </summary>
        public virtual IEnumerable<TData> Values
        {
            get
            {
                // Duplicates are dropped using TData's default equality, so a value filed under
                // several keys is yielded once. This sequence can therefore be shorter than Count.
                var uniqueValues = new HashSet<TData>();
                // The sequence is lazy. Adding or removing entries while it is being enumerated
                // makes the dictionary enumerators throw InvalidOperationException.
                foreach (var kv1 in node1) 
                foreach (var kv2 in kv1.Value) 
                foreach (var kv3 in kv2.Value)
                if (uniqueValues.Add(kv3.Value))
                    yield return kv3.Value;
            }
        }

        /// <summary>
        /// Gets a collection of all keys in the tree.
        /// </summary>
        public IEnumerable<(TKeyPart1, TKeyPart2, TKeyPart3)> Keys
        {
            get =>
                from kv1 in node1 
                from kv2 in kv1.Value 
                from kv3 in kv2.Value
                select (kv1.Key, kv2.Key, kv3.Key);
        }


        /// <inheritdoc />
        public IEnumerator<((TKeyPart1, TKeyPart2, TKeyPart3), TData)>
            GetEnumerator()
        {
            // The sequence is lazy and walks the live dictionaries, so the tree must not be
            // changed until enumeration ends.
            foreach (var nodeItem1 in node1)
            foreach (var nodeItem2 in nodeItem1.Value)
                using (var enumerator = nodeItem2.Value.GetEnumerator())
                {
                    // The leaf enumerator is driven by hand inside using, so it is disposed even
                    // if the caller stops early.
                    while (enumerator.MoveNext())
                    {
                        var leaf = enumerator.Current;
                        yield return ((nodeItem1.Key,
                            nodeItem2.Key,
                            leaf.Key),
                            leaf.Value);
                    }
                }
        }

        /// <inheritdoc />
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Gets the value associated with the specified keys.
        /// </summary>
        public Maybe<TData> Get(
            TKeyPart1 key1,
            TKeyPart2 key2,
            TKeyPart3 key3)
        {
            if (!TryFindLeaf(key1, 
                    key2, 
                    out var node3))
                return Maybe<TData>.Empty;

            return node3.Get(key3);
        }

        /// <inheritdoc />
        public Maybe<TData> Get((TKeyPart1, TKeyPart2, TKeyPart3) key)
        {
            return Get(key.Item1, key.Item2, key.Item3);
        }

        protected bool TryFindLeaf(TKeyPart1 key1,
            TKeyPart2 key2,
            out TLeafCollection node3)
        {
            // On a miss, node3 is set to default so the out parameter is always assigned. Callers
            // must check the result before using node3.
            if (!node1.TryGetValue(key1,
                    out var node2))
            {
                node3 = default;
                return false;
            }

            if (!node2.TryGetValue(key2,
                    out node3))
            {
                node3 = default;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Attempts to add an item to the tree. Returns false if the key already exists.
        /// </summary>
        public bool TryAdd(
            TKeyPart1 key1,
            TKeyPart2 key2,
            TKeyPart3 key3,
            TData item)
        {
            // Missing branches are created before the leaf insert runs. The empty-branch pruning
            // elsewhere relies on this happening only when an item is being added.
            if (!node1.TryGetValue(key1,
                    out var node2))
            {
                node2 = new Dictionary<TKeyPart2, TLeafCollection>();
                node1.Add(key1, node2);
                var newNode3 = LeafCollectionFactory();
                node2.Add(key2, newNode3);
                // The leaf decides whether key3 is a duplicate. This method never overwrites an
                // existing value.
                return newNode3.TryAdd(key3, item);
            }

            if (!node2.TryGetValue(key2, out var node3))
            {
                node3 = LeafCollectionFactory();
                node2.Add(key2, node3);
                return node3.TryAdd(key3, item);
            }

            return node3.TryAdd(key3, item);
        }

        /// <inheritdoc />
        public bool TryAdd(
            (TKeyPart1, TKeyPart2, TKeyPart3) key,
            TData item)
        {
            return TryAdd(key.Item1,
                key.Item2,
                key.Item3,
                item);
        }

        /// <summary>
        /// Removes an item from the tree.
        /// </summary>
        public bool Remove(TKeyPart1 key1,
            TKeyPart2 key2,
            TKeyPart3 key3)
        {
            if (!node1.TryGetValue(key1,
                    out var node2))
                return false;

            if (!node2.TryGetValue(key2,
                    out var node3))
                return false;

            // Pruning runs only after a successful removal. This keeps the rule that no empty leaf
            // or second-level dictionary stays in the tree, which ContainsKey1 relies on.
            var result = node3.TryRemove(key3);
            if (result && !node3.Keys.Any())
            {
                // Branches are pruned bottom-up: the leaf first, then the first-level entry only
                // once its dictionary is empty. For example, removing (a,b,c) as the last entry
                // under a deletes both b and a.
                node2.Remove(key2);

                if (node2.Count == 0)
                    node1.Remove(key1);
            }

            return result;
        }

        /// <inheritdoc />
        public bool Remove((TKeyPart1, TKeyPart2, TKeyPart3) key)
        {
            return Remove(key.Item1,
                key.Item2,
                key.Item3);
        }

        /// <summary>
        /// Removes all empty nodes from the tree. NOT thread-safe.
        /// </summary>
        protected void CleanEmptyNodes()
        {
            // Iterate a snapshot of the first level of the tree.
            foreach (var kv1 in node1
                         .ToList())
            {
                // The snapshot taken with ToList lets entries be removed from node1 and node2
                // inside their own loops without invalidating an enumerator.
                var node2 = kv1.Value;

                // Find and remove empty leaf collections from the second level's dictionary.
                foreach (var kv2 in node2
                             .ToList())
                    if (!kv2.Value.Keys.Any())
                        node2.Remove(kv2.Key);

                // If the second-level dictionary is now empty, remove it from the first level.
                if (!node2.Keys.Any())
                    node1.Remove(kv1.Key);
            }
        }

        /// <summary>
        /// Removes all items from the tree.
        /// </summary>
        public void Clear()
        {
            // Only the top level is cleared. The branch dictionaries and leaves are dropped with
            // it rather than emptied one by one.
            node1.Clear();
        }

        /// <summary>
        /// Checks if an item with the given compound key exists in the tree.
        /// </summary>
        public bool ContainsKey(TKeyPart1 key1,
            TKeyPart2 key2,
            TKeyPart3 key3)
        {
            if (!TryFindLeaf(key1,
                    key2,
                    out var node3))
                return false;

            return node3.ContainsKey(key3);
        }

        /// <inheritdoc />
        public bool ContainsKey((TKeyPart1, TKeyPart2, TKeyPart3) key)
        {
            return ContainsKey(key.Item1,
                key.Item2,
                key.Item3);
        }

        /// <summary>
        /// Checks if any item exists for the given first key segment.
        /// </summary>
        public bool ContainsKey1(TKeyPart1 key1)
        {
            // This is true only while a branch exists. Because removals prune empty branches, that
            // means at least one entry is filed under key1.
            return node1.ContainsKey(key1);
        }

        /// <summary>
        /// Batch-removes all data associated with the first key segment. NOT thread-safe.
        /// </summary>
        public bool RemoveAllMatchingKey1(TKeyPart1 key)
        {
            // The whole branch goes in one step. The result is false when key1 was absent.
            return node1.Remove(key);
        }

        /// <summary>
        /// Batch-removes all data associated with the second key segment across all parents. NOT thread-safe.
        /// </summary>
        public void RemoveAllMatchingKey2(TKeyPart2 key)
        {
            // First-level keys are gathered and removed after the loop, because removing from
            // node1 while enumerating it would throw.
            var keysToRemoveFromLevel1 = new List<TKeyPart1>();

            foreach (var kv1 in node1)
            {
                var node2 = kv1.Value;
                // Removing from the inner dictionary during the outer loop is allowed, since only
                // node1 is being enumerated here. A missing key2 is ignored.
                node2.Remove(key); // Remove the child leaf collection.

                // If this parent node has no more children, mark it for removal.
                if (!node2.Any())
                    keysToRemoveFromLevel1.Add(kv1.Key);
            }

            // Cleanup empty parent nodes.
            foreach (var k1 in keysToRemoveFromLevel1)
                node1.Remove(k1);
        }

        /// <summary>
        /// Batch-removes all data across the entire tree matching the third key segment. NOT thread-safe.
        /// </summary>
        public void RemoveAllMatchingKey3(TKeyPart3 key)
        {
            // Removals are deferred at both levels, because neither dictionary may change while
            // its own foreach is running.
            var keysToRemoveFromLevel1 = new List<TKeyPart1>();
            foreach (var kv1 in node1)
            {
                var node2 = kv1.Value;
                var keysToRemoveFromLevel2 = new List<TKeyPart2>();

                foreach (var kv2 in node2)
                {
                    var node3 = kv2.Value;
                    // A miss is ignored. The emptiness check still runs, so a leaf that was
                    // already empty is pruned too.
                    node3.TryRemove(key); // Remove the data item from the leaf collection.

                    // If the leaf collection is now empty, mark it for removal.
                    if (!node3.Any())
                        keysToRemoveFromLevel2.Add(kv2.Key);
                }

                // Cleanup empty leaf collections.
                foreach (var k2 in keysToRemoveFromLevel2)
                    node2.Remove(k2);

                // If the parent dictionary is now empty, mark it for removal.
                if (!node2.Any())
                    keysToRemoveFromLevel1.Add(kv1.Key);
            }

            // Cleanup empty parent dictionaries.
            foreach (var k1 in keysToRemoveFromLevel1)
                node1.Remove(k1);
        }
    }
}
