/*
 * Stores data under a four-part key as three nested dictionaries keyed by the first three parts,
 * each path ending in a leaf collection keyed by the fourth part. TryAdd creates any missing
 * levels on the way down and asks the leaf to store the item. Remove walks the same path and
 * prunes the leaf and any parent dictionary it leaves empty, and TryFindLeaf is the lookup shared
 * by Get and ContainsKey. The RemoveAllMatchingKey methods delete by one key part, scanning every
 * branch above that level and pruning emptied parents. Keys, Count and the enumerator walk all
 * four levels in dictionary order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace LorneLix.Collections
{

    /// <summary>
    /// The constraint ties the leaf type to the fourth key part and the data type. The code here
    /// uses the leaf's TryAdd, TryRemove, Get, ContainsKey, Keys and its enumeration as key/value
    /// pairs.
    /// </summary>
    public class Tree<TKeyPart1, TKeyPart2, TKeyPart3, TKeyPart4, TData, TLeafCollection>
        : IEnumerable<(
            (
            TKeyPart1 key1,
            TKeyPart2 key2,
            TKeyPart3 key3,
            TKeyPart4 key4
            ) key,
            TData data)>, IKeys<(
                TKeyPart1 key1,
                TKeyPart2 key2,
                TKeyPart3 key3,
                TKeyPart4 key4
            )>
    where TLeafCollection : IKeyedCollection<TKeyPart4, TData>
    {

        /// <summary>
        /// Called once for each new (key1, key2, key3) path in TryAdd, and the instance it returns
        /// is stored directly. If it handed back a shared instance, the same entries would appear
        /// under every path it was stored under.
        /// </summary>
        protected readonly Func<TLeafCollection> LeafCollectionFactory;

        //first level - dictionary on key1;
        //second level - dictionary on key2, w/ first level value in the tuple- what we want
        //third level - dictionary on key3, w/ second level value in the tuple
        //fourth level - dictionary on key4, w/ second level value in the tuple- this is our leaf node
        protected readonly Dictionary<TKeyPart1, Dictionary<TKeyPart2, Dictionary<TKeyPart3, TLeafCollection>>> node1;

        public Tree(Func<TLeafCollection> leafCollectionFactory)
        {
            LeafCollectionFactory = leafCollectionFactory;
            node1 = new Dictionary<TKeyPart1, Dictionary<TKeyPart2, Dictionary<TKeyPart3, TLeafCollection>>>();
        }
        public int Count
        {
            get
            {
                // Costs a walk of every leaf on each call, since nothing is cached. For example,
                // two leaves holding 3 and 2 entries give 5.
                int count = 0;
                foreach (var nodeItem1 in node1)
                {
                    foreach (var nodeItem2 in nodeItem1.Value)
                    {
                        foreach (var nodeItem3 in nodeItem2.Value)
                        {
                            count += nodeItem3.Value.Count();
                        }
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// The same data value stored under several keys is yielded once, so this can yield fewer
        /// items than Count. Repeats are judged by TData's default equality.
        /// </summary>
        public virtual IEnumerable<TData> Values
        {
            get
            {
                //hashset on datum is more runtime efficient, even with memory allocation and gc cost
                var hash = new HashSet<TData>();
                foreach (var nodeItem1 in node1)
                {
                    foreach (var nodeItem2 in nodeItem1.Value)
                    {
                        foreach (var nodeItem3 in nodeItem2.Value)
                        {
                            foreach (var item2 in nodeItem3.Value)
                            {
                                // HashSet.Add returns false for a value already seen, which
                                // filters out the repeat.
                                if (hash.Add(item2.Value))
                                    yield return item2.Value;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Yields one tuple per stored entry, in the same order as GetEnumerator. Nothing is
        /// removed as a repeat here.
        /// </summary>
        public IEnumerable<(TKeyPart1 key1,TKeyPart2 key2, TKeyPart3 key3, TKeyPart4 key4)> Keys
        {
            get
            {
                foreach (KeyValuePair<TKeyPart1, Dictionary<TKeyPart2, Dictionary<TKeyPart3, TLeafCollection>>> nodeItem1 in node1)
                {
                    foreach (KeyValuePair<TKeyPart2, Dictionary<TKeyPart3, TLeafCollection>> nodeItem2 in nodeItem1.Value)
                    {
                        foreach (KeyValuePair<TKeyPart3, TLeafCollection> nodeItem3 in nodeItem2.Value)
                        {
                            foreach (var item2 in nodeItem3.Value)
                            {
                                yield return (nodeItem1.Key, nodeItem2.Key, nodeItem3.Key, item2.Key);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Iterated lazily. Adding or removing through the tree mid-iteration changes the
        /// dictionaries being walked, which makes their enumerators throw
        /// InvalidOperationException.
        /// </summary>
        public IEnumerator<((TKeyPart1 key1, TKeyPart2 key2, TKeyPart3 key3, TKeyPart4 key4) key, TData data)> GetEnumerator()
        {
            foreach (KeyValuePair<TKeyPart1, Dictionary<TKeyPart2, Dictionary<TKeyPart3, TLeafCollection>>> nodeItem1 in node1)
            {
                foreach (KeyValuePair<TKeyPart2, Dictionary<TKeyPart3, TLeafCollection>> nodeItem2 in nodeItem1.Value)
                {
                    foreach (KeyValuePair<TKeyPart3, TLeafCollection> nodeItem3 in nodeItem2.Value)
                    {
                        foreach (KeyValuePair<TKeyPart4, TData> nodeItem4 in nodeItem3.Value)
                        {
                            yield return ((nodeItem1.Key, nodeItem2.Key, nodeItem3.Key, nodeItem4.Key), nodeItem4.Value);
                        }
                    }
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Returns Empty as soon as any of the first three levels is missing. Otherwise the leaf's
        /// own Get decides the result for key4.
        /// </summary>
        public Maybe<TData> Get(TKeyPart1 key1,TKeyPart2 key2, TKeyPart3 key3, TKeyPart4 key4)
        {
            if (!TryFindLeaf(key1, key2, key3, out var leaf))
            {
                return Maybe<TData>.Empty;
            }
            return leaf.Get(key4);
        }

        public Maybe<TData> Get((TKeyPart1, TKeyPart2, TKeyPart3, TKeyPart4) key)
        {
            return Get(key.Item1, key.Item2, key.Item3, key.Item4);
        }

        //from internal nodes for removal
        protected bool TryFindLeaf(TKeyPart1 key1, TKeyPart2 key2,TKeyPart3 key3, out TLeafCollection node4)
        {
            //attempt to move thru the tree while acruing parent nodes 
            if (!node1.TryGetValue(key1, out var nodeItem))
            {
                // An out parameter must be assigned on every return path, so each miss sets it to
                // default before returning false.
                node4 = default;
                return false;
            }
            else
            {
                if (!nodeItem.TryGetValue(key2, out var node3))
                {
                    node4 = default;
                    return false;
                }
                else
                {
                    // TryGetValue writes straight into the out parameter, so on success the caller
                    // receives the stored leaf with no further step.
                    if (!node3.TryGetValue(key3, out node4))
                    {
                        node4 = default;
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
        }

        /// <summary>
        /// The result is whatever the leaf's TryAdd returns. The levels above are created before
        /// that call is made.
        /// </summary>
        public bool TryAdd(TKeyPart1 key1, TKeyPart2 key2, TKeyPart3 key3, TKeyPart4 key4, TData item)
        {
            //attempt to move thru the tree while acruing parent nodes 
            if (!node1.TryGetValue(key1, out var nodeItem))
            {
                //not even 1st node- create 2 and 3rd nodes, and leaf
                nodeItem = new Dictionary<TKeyPart2, Dictionary<TKeyPart3, TLeafCollection>>();
                // Add will not throw here because TryGetValue has just shown that key1 is absent.
                node1.Add(key1, nodeItem);

                var node3 = new Dictionary<TKeyPart3, TLeafCollection>();
                nodeItem.Add(key2, node3);

                // A fresh leaf comes from the factory only when the (key1, key2, key3) path is
                // new.
                var node4 = LeafCollectionFactory();
                node3.Add(key3, node4);

                return node4.TryAdd(key4, item);
            }
            else
            {
                if (!nodeItem.TryGetValue(key2, out var node3))
                {
                    //exist at 1st node but not 2nd node- create 2nd and 3rd nodes.,  and leaf
                    node3 = new Dictionary<TKeyPart3, TLeafCollection>();
                    nodeItem.Add(key2, node3);

                    var node4 = LeafCollectionFactory();
                    node3.Add(key3, node4);

                    return node4.TryAdd(key4, item);
                }
                else
                {
                    if (!node3.TryGetValue(key3, out var node4))
                    {
                        //exist at 1st node and 2nd node but not 3rd node- create the leaf.
                        node4 = LeafCollectionFactory();
                        node3.Add(key3, node4);

                        return node4.TryAdd(key4, item);
                    }
                    else
                    {
                        // The whole path already exists, so nothing is allocated.
                        return node4.TryAdd(key4, item);
                    }
                }
            }
        }

        public bool TryAdd((TKeyPart1, TKeyPart2, TKeyPart3, TKeyPart4) key, TData item)
        {
            return TryAdd(key.Item1, key.Item2, key.Item3, key.Item4, item);
        }

        public bool Remove(TKeyPart1 key1, TKeyPart2 key2, TKeyPart3 key3, TKeyPart4 key4)
        {
            //attempt to move thru the tree while acruing parent nodes 
            if (!node1.TryGetValue(key1, out var nodeItem))
            {
                return false;
            }
            else
            {
                if (!nodeItem.TryGetValue(key2, out var node3))
                {
                    return false;
                }
                else
                {
                    if (!node3.TryGetValue(key3, out var node4))
                    {
                        return false;
                    }
                    else
                    {
                        //exists in node path- try remove it
                        var removed =  node4.TryRemove(key4);
                        // Pruning runs only when an entry was actually removed and the leaf has no
                        // keys left. It then goes bottom-up: the leaf, then the level-3 dictionary
                        // if empty, then the level-2 dictionary. For example, removing the only
                        // entry (a, b, c, d) drops c, then b, then a, leaving the root empty.
                        if (removed && !node4.Keys.Any())
                        {
                            //if success, leaf node empty? cleanup
                            node3.Remove(key3);
                            if (node3.Count == 0)
                            {
                                //node empty?  cleanup
                                nodeItem.Remove(key2);
                                if (nodeItem.Count == 0)
                                {
                                    node1.Remove(key1);
                                }
                            }
                        }
                        // The leaf's result is returned even after its path has been pruned.
                        return removed;
                    }
                }
            }
        }

        public bool Remove((TKeyPart1, TKeyPart2, TKeyPart3, TKeyPart4) key)
        {
            return Remove(key.Item1, key.Item2, key.Item3, key.Item4);
        }

        /// <summary>
        /// Unlike Remove, this checks every path rather than one, so its cost grows with the whole
        /// tree.
        /// </summary>
        protected void CleanEmptyNodes()
        {
            //remove all empty nodes.  a node w/o a leaf and w/o any inner keys is considered empty
            //this is gc optimizing- should not need to call if Remove() is called

            //'for-each' over dictonary requires list building first
            foreach (var nodeItem1 in node1.ToList())
            {
                var nodeDictionary2 = nodeItem1.Value;
                foreach (var nodeItem2 in nodeDictionary2.ToList())
                {
                    var nodeDictionary3 = nodeItem2.Value;
                    foreach (var nodeItem3 in nodeDictionary3.ToList())
                    {
                        if (!nodeItem3.Value.Keys.Any())
                        {
                            nodeDictionary3.Remove(nodeItem3.Key);
                        }
                    }
                    // Inner levels are checked first, so a parent's emptiness reflects the leaves
                    // just removed beneath it.
                    if (!nodeDictionary3.Keys.Any())
                    {
                        nodeDictionary2.Remove(nodeItem2.Key);
                    }
                }
                if (!nodeDictionary2.Keys.Any())
                {
                    node1.Remove(nodeItem1.Key);
                }
            }
        }

        /// <summary>
        /// Drops the root's references to all levels. Leaves are not cleared one by one, so a leaf
        /// still referenced elsewhere keeps its entries.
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
            return ContainsKey(key.Item1, key.Item2, key.Item3, key.Item4);
        }

        /// <summary>
        /// Looks only at the first level, so the cost does not depend on how much lies under key1.
        /// </summary>
        public bool ContainsKey1(TKeyPart1 key1)
        {
            //we can check any derivative tree, fast
            if (node1.ContainsKey(key1))
                return true;

            return false;
        }

        /// <summary>
        /// A whole first-level branch goes in one dictionary removal, with no scan of the levels
        /// below.
        /// </summary>
        public bool RemoveAllMatchingKey1(TKeyPart1 key)
        {
            //true if anything was removed
            return node1.Remove(key);
        }

        /// <summary>
        /// A key2 can sit under any key1, so every first-level branch has to be visited.
        /// </summary>
        public void RemoveAllMatchingKey2(TKeyPart2 key)
        {
            //we must rescan the whole tree to remove the tree 
            var emptyKeys = new List<TKeyPart1>();
            foreach (var nodeItem1 in node1)
            {
                var nodeDictionary2 = nodeItem1.Value;
                // Removing a missing key is a no-op. Only the inner dictionary changes, so
                // enumerating node1 stays valid.
                nodeDictionary2.Remove(key);
                if (!nodeDictionary2.Any())
                {
                    emptyKeys.Add(nodeItem1.Key);
                }

            }

            //clean up top level key
            foreach (var item in emptyKeys)
            {
                // Emptied first-level keys are removed only after the loop, because removing them
                // during the foreach would break the node1 enumerator.
                node1.Remove(item);
            }
        }

        /// <summary>
        /// Same pattern one level deeper: key3 is removed from every level-3 dictionary, then
        /// emptied level-2 and level-1 entries are pruned.
        /// </summary>
        public void RemoveAllMatchingKey3(TKeyPart3 key)
        {
            //we must rescan the whole tree to remove the tree 
            var emptyKeys1 = new List<TKeyPart1>();
            foreach (var nodeItem1 in node1)
            {
                var nodeDictionary2 = nodeItem1.Value;
                // Kept per branch, because these keys only have meaning inside the current
                // nodeDictionary2.
                var emptyKeys2 = new List<TKeyPart2>();
                foreach (var nodeItem2 in nodeDictionary2)
                {
                    var nodeDictionary3 = nodeItem2.Value;
                    nodeDictionary3.Remove(key);
                    if (!nodeDictionary3.Any())
                    {
                        emptyKeys2.Add(nodeItem2.Key);
                    }
                }
                //clean up top level key
                foreach (var item in emptyKeys2)
                {
                    // Done after the inner loop so that nodeDictionary2 is not changed while it is
                    // being enumerated.
                    nodeDictionary2.Remove(item);
                }

                if (!nodeDictionary2.Any())
                {
                    emptyKeys1.Add(nodeItem1.Key);
                }

            }

            //clean up top level key
            foreach (var item in emptyKeys1)
            {
                node1.Remove(item);
            }
        }

        /// <summary>
        /// Visits every leaf and then prunes upward. For example, if the leaf under (a, b, c) holds
        /// only key4 = k, removing k empties it, so c is dropped from b's dictionary. If c was b's
        /// only key3, b goes too, and so on up to a.
        /// </summary>
        public void RemoveAllMatchingKey4(TKeyPart4 key)
        {
            //we must rescan the whole tree to remove the tree 
            var emptyKeys1 = new List<TKeyPart1>();
            foreach (var nodeItem1 in node1)
            {
                var nodeDictionary2 = nodeItem1.Value;
                var emptyKeys2 = new List<TKeyPart2>();
                foreach (var nodeItem2 in nodeDictionary2)
                {
                    var nodeDictionary3 = nodeItem2.Value;
                    var emptyKeys3 = new List<TKeyPart3>();
                    foreach (var nodeItem3 in nodeDictionary3)
                    {
                        var leafDictionary = nodeItem3.Value;
                        // The result is not used. Whether the leaf is now empty is checked
                        // separately by enumerating it.
                        leafDictionary.TryRemove(key);
                        if (!leafDictionary.Any())
                        {
                            emptyKeys3.Add(nodeItem3.Key);
                        }
                    }
                    //clean up 3rd level key
                    foreach (var item in emptyKeys3)
                    {
                        // Level-3 keys are removed after their loop, because the enumerator of
                        // nodeDictionary3 must not see the dictionary change.
                        nodeDictionary3.Remove(item);
                    }

                    if (!nodeDictionary3.Any())
                    {
                        emptyKeys2.Add(nodeItem2.Key);
                    }
                }
                //clean up top level key
                foreach (var item in emptyKeys2)
                {
                    nodeDictionary2.Remove(item);
                }

                if (!nodeDictionary2.Any())
                {
                    emptyKeys1.Add(nodeItem1.Key);
                }
            }

            //clean up top level key
            foreach (var item in emptyKeys1)
            {
                // Last step of the bottom-up cleanup: any first-level branch whose dictionaries
                // have all emptied is dropped.
                node1.Remove(item);
            }
        }
    }
}
