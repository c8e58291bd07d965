/*
 * Tests Tree, a nested map that keys on each part in turn and keeps its values in range-keyed
 * dictionary leaves created by a factory, in a two-key and a five-key form. Removing the last
 * entry under a key drops that branch.
 */
using System.Linq;
using LorneLix.Collections;
using Xunit;

namespace LorneLix.Tests.Core
{
    public class TreeTests
    {
        /// <summary>
        /// Leaf is the factory each tree calls to create a new leaf dictionary.
        /// </summary>
        private static ConcurrentRangeKeyedDictionary<int, string> Leaf() => new ConcurrentRangeKeyedDictionary<int, string>();

        [Fact]
        public void TreesKeyOnEachPartAndDropEmptyBranches()
        {
            var tree = new Tree<string, int, string, ConcurrentRangeKeyedDictionary<int, string>>(Leaf);
            // The selectors take the first character as the first key and the digit character
            // minus '0' as the int key, so "x1a" goes to ("x", 1).
            Assert.True(tree.TryAddRange(new[] { "x1a", "x2a", "y1c" }, s => s.Substring(0, 1), s => s[1] - '0'));
            // ("x", 1) already holds "x1a", so the add is refused.
            Assert.False(tree.TryAdd("x", 1, "other"));
            Assert.Equal("x2a", tree.Get("x", 2).Value);
            Assert.False(tree.Get("z", 1).HasValue);
            Assert.Equal(3, tree.Count);
            Assert.Equal(new[] { ("x", 1), ("x", 2), ("y", 1) }, tree.Keys.OrderBy(k => k));

            // Removes "x1a" and "y1c"; "y" is left empty and its branch goes, while "x" keeps key
            // 2 until the removal below.
            tree.RemoveAllMatchingKey2(1);
            Assert.False(tree.ContainsKey1("y"));
            Assert.True(tree.Remove("x", 2));
            Assert.False(tree.ContainsKey1("x"));

            // The five-key form is keyed by four strings and an int, with a leaf for the final
            // key.
            var five = new Tree<string, string, string, string, int, string, ConcurrentRangeKeyedDictionary<int, string>>(Leaf);
            Assert.True(five.TryAdd("a", "b", "c", "d", 1, "first"));
            Assert.True(five.TryAdd("a", "b", "x", "d", 1, "second"));
            Assert.Equal("second", five.Get(("a", "b", "x", "d", 1)).Value);
            // Only the entry whose third key is "c" goes, leaving "second".
            five.RemoveAllMatchingKey3("c");
            Assert.Equal(new[] { "second" }, five.Values);
            Assert.True(five.Remove("a", "b", "x", "d", 1));
            Assert.False(five.ContainsKey1("a"));
        }
    }
}
