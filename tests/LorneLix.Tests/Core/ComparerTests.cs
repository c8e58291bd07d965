/*
 * Tests the comparers. It checks reversed and delegate-based ordering, and equality by projected
 * key. Dictionaries must compare by content whatever their insertion order or dictionary type.
 * Lists and sequences must compare element by element, in order. A generic comparer must work
 * inside a non-generic Hashtable, and a range that lies inside another must compare as equal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LorneLix.Collections;
using LorneLix.Comparers;
using LorneLix.Extensions;
using Xunit;

namespace LorneLix.Tests.Core
{
    public class ComparerTests
    {
        [Fact]
        public void ComparersOrderReversedAndCompareCollectionsByContent()
        {
            // Reverse turns the default ascending order into descending order.
            Assert.Equal(new long[] { 3, 2, 1 }, new long[] { 2, 3, 1 }.OrderBy(x => x, Comparer<long>.Default.Reverse()));
            Assert.Equal(new[] { "c", "bb", "aaa" }, new[] { "aaa", "c", "bb" }.OrderBy(s => s, new DelegatedComparer<string>((x, y) => x.Length.CompareTo(y.Length))));
            // "ab" and "cd" are equal because both have length 2.
            Assert.True(new DelegatedEqualityComparer<string, int>(s => s.Length).Equals("ab", "cd"));

            var dictionaries = DictionaryEqualityComparer<string, int>.Default;
            var left = new Dictionary<string, int> { { "a", 1 }, { "b", 2 } };
            var right = new Dictionary<string, int> { { "b", 2 }, { "a", 1 } };
            // Insertion order does not matter, and neither does the order the entries are read out
            // in.
            Assert.True(dictionaries.Equals(left, right));
            Assert.Equal(dictionaries.GetHashCode(left), dictionaries.GetHashCode(right));
            // A SortedDictionary with the same entries gets the same hash, so the hash does not
            // depend on the dictionary type.
            Assert.Equal(dictionaries.GetHashCode(left), dictionaries.GetHashCode(new SortedDictionary<string, int>(left)));
            right["a"] = 3;
            // The same keys with a different value make the dictionaries unequal.
            Assert.False(dictionaries.Equals(left, right));

            // A List and an array with the same elements are equal, and have equal hashes.
            Assert.True(ListEqualityComparer<int>.Default.Equals(new List<int> { 1, 2 }, new[] { 1, 2 }));
            Assert.Equal(ListEqualityComparer<int>.Default.GetHashCode(new List<int> { 1, 2 }), ListEqualityComparer<int>.Default.GetHashCode(new[] { 1, 2 }));
            // Order matters: { 1, 2 } and { 2, 1 } are not equal.
            Assert.False(EnumerableEqualityComparer<int>.Default.Equals(new[] { 1, 2 }, new[] { 2, 1 }));
            Assert.True(EnumerableEqualityComparer<int>.Default.Equals(new[] { 1, 2 }, new List<int> { 1, 2 }));
            Assert.Equal(EnumerableEqualityComparer<int>.Default.GetHashCode(new[] { 1, 2 }), EnumerableEqualityComparer<int>.Default.GetHashCode(new List<int> { 1, 2 }));

            // Hashtable takes only a non-generic IEqualityComparer, so the generic
            // case-insensitive comparer is wrapped to fit it.
            var table = new Hashtable(new ProxyEqualityComparer<string>(StringComparer.OrdinalIgnoreCase)) { { "a", 1 } };
            Assert.True(table.ContainsKey("A"));

            var contains = new RangeContainsComparer<int>();
            // 4..5 lies inside 3..7, so it compares as 0; 1..2 lies wholly before it and compares
            // as less.
            Assert.Equal(0, contains.Compare(Range.Create(4, 5), Range.Create(3, 7)));
            Assert.True(contains.Compare(Range.Create(1, 2), Range.Create(3, 7)) < 0);
        }
    }
}
