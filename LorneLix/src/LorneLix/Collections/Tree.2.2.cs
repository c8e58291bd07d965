/*
 * A three-level map from a (part1, part2, part3) key to data: two nested dictionaries lead to a
 * leaf collection, built by a supplied factory, that maps part3 to the data. Lookups walk the
 * first two levels through TryFindLeaf and ask the leaf for the last part. TryAdd creates missing
 * levels on the way down, while Remove and the RemoveAllMatching methods prune levels that become
 * empty. Enumeration, Keys and Count all walk every level, so their cost grows with the whole
 * tree.
 */
namespace lornelix.Collections
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;

	public class Tree<TKeyPart1, TKeyPart2, TKeyPart3, TData, TLeafCollection>
		: IEnumerable<((TKeyPart1, TKeyPart2, TKeyPart3) Key, TData)>, IKeys<(TKeyPart1, TKeyPart2, TKeyPart3)>
		where TLeafCollection : IKeyedCollection<TKeyPart3, TData>
	{
		/// <summary>
		/// Called once for each new (part1, part2) pair in TryAdd, so each pair owns its own leaf.
		/// </summary>
		protected readonly Func<TLeafCollection> LeafCollectionFactory;
		protected readonly Dictionary<TKeyPart1, Dictionary<TKeyPart2, TLeafCollection>> node1;

		public Tree(Func<TLeafCollection> leafCollectionFactory)
		{
			this.LeafCollectionFactory = leafCollectionFactory;
			this.node1 = new Dictionary<TKeyPart1, Dictionary<TKeyPart2, TLeafCollection>>();
		}

		public int Count
		{
			get
			{
				int count = 0;
				foreach (var node1Item in node1)
				{
					foreach (var node2Item in node1Item.Value)
					{
						// Sums leaf sizes, e.g. two leaves holding 3 and 2 entries give 5.
						count += node2Item.Value.Count();
					}
				}

				return count;
			}
		}

		public virtual IEnumerable<TData> Values
		{
			get
			{
				// The same data stored under several keys is yielded once, judged by TData's
				// default equality, so Values can yield fewer items than Count.
				var values = new HashSet<TData>();
				foreach (var node1Item in node1)
				{
					foreach (var node2Item in node1Item.Value)
					{
						foreach (var valuePair in node2Item.Value)
						{
							if (values.Add(valuePair.Value))
							{
								yield return valuePair.Value;
							}
						}
					}
				}
			}
		}

		public IEnumerable<(TKeyPart1, TKeyPart2, TKeyPart3)> Keys
		{
			get
			{
				foreach (var node1Item in node1)
				{
					foreach (var node2Item in node1Item.Value)
					{
						foreach (var valuePair in node2Item.Value)
						{
							yield return (node1Item.Key, node2Item.Key, valuePair.Key);
						}
					}
				}
			}
		}

		public IEnumerator<((TKeyPart1, TKeyPart2, TKeyPart3) Key, TData)> GetEnumerator()
		{
			foreach (var nodeItem1 in node1)
			{
				foreach (var nodeItem2 in nodeItem1.Value)
				{
					foreach (var valuePair in nodeItem2.Value)
					{
						yield return (
							(nodeItem1.Key, nodeItem2.Key, valuePair.Key),
							valuePair.Value
						);
					}
				}
			}
		}

		IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

		public bool TryGetValue(TKeyPart1 key1, TKeyPart2 key2, TKeyPart3 key3, out TData item)
		{
			// A missing part1 or part2 yields false and a default item without touching any leaf.
			if (!this.TryFindLeaf(key1, key2, out var node3))
			{
				item = default;
				return false;
			}

			return node3.TryGetValue(key3, out item);
		}

		public bool TryGetValue((TKeyPart1, TKeyPart2, TKeyPart3) key, out TData item)
		{
			return this.TryGetValue(key.Item1, key.Item2, key.Item3, out item);
		}

		protected bool TryFindLeaf(TKeyPart1 key1, TKeyPart2 key2, out TLeafCollection node3)
		{
			if (!this.node1.TryGetValue(key1, out var node2))
			{
				node3 = default;
				return false;
			}

			if (!node2.TryGetValue(key2, out node3))
			{
				node3 = default;
				return false;
			}

			return true;
		}

		public bool TryAdd(TKeyPart1 key1, TKeyPart2 key2, TKeyPart3 key3, TData item)
		{
			// A new part1 needs both a new inner dictionary and a fresh leaf before the item can
			// go in.
			if (!this.node1.TryGetValue(key1, out var node2))
			{
				node2 = new Dictionary<TKeyPart2, TLeafCollection>();
				this.node1.Add(key1, node2);

				var node3 = this.LeafCollectionFactory();
				node2.Add(key2, node3);

				return node3.TryAdd(key3, item);
			}

			if (!node2.TryGetValue(key2, out var node))
			{
				node = this.LeafCollectionFactory();
				node2.Add(key2, node);
				return node.TryAdd(key3, item);
			}

			// Whether a duplicate part3 is refused is decided by the leaf's own TryAdd; levels
			// created above stay even if the leaf refuses.
			return node.TryAdd(key3, item);
		}

		public bool TryAdd((TKeyPart1, TKeyPart2, TKeyPart3) key, TData item)
		{
			return this.TryAdd(key.Item1, key.Item2, key.Item3, item);
		}

		public bool Remove(TKeyPart1 key1, TKeyPart2 key2, TKeyPart3 key3)
		{
			if (!this.node1.TryGetValue(key1, out var node2))
			{
				return false;
			}

			if (!node2.TryGetValue(key2, out var node3))
			{
				return false;
			}

			var result = node3.Remove(key3);

			// Pruning happens only after a successful removal that empties the leaf; then the leaf
			// goes, and the part1 branch goes too if that leaves it with no part2 entries.
			if (result && !node3.Keys.Any())
			{
				node2.Remove(key2);

				if (node2.Count == 0)
				{
					this.node1.Remove(key1);
				}
			}

			return result;
		}

		public bool Remove((TKeyPart1, TKeyPart2, TKeyPart3) key)
		{
			return this.Remove(key.Item1, key.Item2, key.Item3);
		}

		protected void CleanEmptyNodes()
		{
			// ToList snapshots both levels so entries can be removed while looping; it drops
			// keyless leaves, then part1 branches left empty.
			foreach (var node1Item in this.node1.ToList())
			{
				var node2 = node1Item.Value;
				foreach (var node2Item in node2.ToList())
				{
					if (!node2Item.Value.Keys.Any())
					{
						node2.Remove(node2Item.Key);
					}
				}

				if (!node2.Keys.Any())
				{
					this.node1.Remove(node1Item.Key);
				}
			}
		}

		public void Clear()
		{
			// Drops every branch at once; the leaves themselves are not cleared and are simply no
			// longer referenced by the tree.
			this.node1.Clear();
		}

		public bool ContainsKey(TKeyPart1 key1, TKeyPart2 key2, TKeyPart3 key3)
		{
			if (!this.TryFindLeaf(key1, key2, out var node3))
			{
				return false;
			}

			return node3.ContainsKey(key3);
		}

		public bool ContainsKey((TKeyPart1, TKeyPart2, TKeyPart3) key)
		{
			return this.ContainsKey(key.Item1, key.Item2, key.Item3);
		}

		public TData Get(TKeyPart1 key1, TKeyPart2 key2, TKeyPart3 key3)
		{
			if (this.TryGetValue(key1, key2, key3, out var data))
				return data;

			// Unlike TryGetValue, a missing key at any level throws.
			throw new KeyNotFoundException("Key was not found in collection");
		}

		public TData Get((TKeyPart1, TKeyPart2, TKeyPart3) key)
		{
			return this.Get(key.Item1, key.Item2, key.Item3);
		}

		public bool RemoveAllMatchingKey1(TKeyPart1 key)
		{
			// Removes a whole part1 branch in one step; false when part1 was absent.
			var removed = this.node1.Remove(key);

			return removed;
		}

		public void RemoveAllMatchingKey2(TKeyPart2 key)
		{
			// Emptied part1 keys are gathered and removed after the loop, since removing from
			// node1 while enumerating it would throw.
			var emptyNodes = new List<TKeyPart1>();

			foreach (var nodeItem1 in this.node1)
			{
				var node = nodeItem1.Value;

				node.Remove(key);

				if (!node.Any())
				{
					emptyNodes.Add(nodeItem1.Key);
				}
			}

			foreach (var emptyNode in emptyNodes)
			{
				this.node1.Remove(emptyNode);
			}
		}

		public void RemoveAllMatchingKey3(TKeyPart3 key)
		{
			var emptyNodes = new List<TKeyPart1>();

			foreach (var nodeItem1 in this.node1)
			{
				var node = nodeItem1.Value;
				// The same two-phase removal is applied at the part2 level, collecting keys of
				// leaves that the removal left empty.
				var node2EmptyItems = new List<TKeyPart2>();
				foreach (var node2Item in node)
				{
					var node3 = node2Item.Value;
					// The leaf's result is ignored; a leaf without this part3 is left unchanged.
					node3.Remove(key);

					if (!node3.Any())
					{
						node2EmptyItems.Add(node2Item.Key);
					}
				}

				foreach (var node2EmptyNode in node2EmptyItems)
				{
					node.Remove(node2EmptyNode);
				}

				if (!node.Any())
				{
					emptyNodes.Add(nodeItem1.Key);
				}
			}

			foreach (var emptyNode in emptyNodes)
			{
				this.node1.Remove(emptyNode);
			}
		}
	}
}
