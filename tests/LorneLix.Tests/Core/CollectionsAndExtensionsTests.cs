/*
 * Three tests for the collection helpers, the bit helpers and the extension methods. They cover
 * how SuspendableObservableCollection holds back notices, lookups in DelegatedKeyedCollection,
 * Iterator stepping, BitMask32 and BitHelper.FirstSetBit, DataRow reads, dictionary helpers,
 * friendly type names and decimal trimming.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using LorneLix.Collections;
using LorneLix.Core.BitManipulation;
using LorneLix.Extensions;
using LorneLix.Extensions.DataRow;
using Xunit;

namespace LorneLix.Tests.Core
{
    public class CollectionsAndExtensionsTests
    {
        [Fact]
        public void SuspendedCollectionRaisesOneHeldBackNoticeOnResume()
        {
            var notices = new List<NotifyCollectionChangedAction>();
            using (var collection = new SuspendableObservableCollection<int>())
            {
                collection.CollectionChanged += (s, e) => notices.Add(e.Action);
                // A suspension with one Add comes out here as a single Add notice when it ends.
                using (collection.SuspendCollectionChangedNotifications())
                    collection.Add(1);
                using (collection.SuspendCollectionChangedNotifications())
                {
                    collection.Add(2);
                    collection.Remove(1);
                    // A nested suspender leaves the held-back notice with the outer one.
                    using (collection.SuspendCollectionChangedNotifications())
                        collection.Add(3);
                    // Nothing from the second suspension has been raised yet; the only notice so
                    // far is the Add from the first.
                    Assert.Single(notices);
                }
            }
            // The second suspension held several changes (add, remove, nested add) and came out as
            // one Reset.
            Assert.Equal("Add Reset", string.Join(" ", notices));

            // The key is the string's length, so "a" has key 1 and "bb" has key 2.
            var keyed = new DelegatedKeyedCollection<int, string>(new[] { "a", "bb" }, s => s.Length);
            // "cc" also has key 2, so it replaces "bb" instead of being added.
            keyed.InsertOrReplace("cc");
            Assert.True(keyed.TryGetValue(2, out var replaced) && replaced == "cc");
            // Reading a key that is not there throws ArgumentException.
            Assert.Throws<ArgumentException>(() => keyed[3]);
        }

        [Fact]
        public void IteratorsAndBitHelpersStepAndCount()
        {
            // The count includes both ends: 3, 4, 5, 6 and 7 give 5.
            Assert.Equal(5, Iterator<int>.Default.GetCountBetween(3, 7));
            // The sequence starts after the value given, so from 3 it yields 4, 5, 6.
            Assert.Equal(new[] { 4L, 5L, 6L }, Iterator<long>.Default.NextAsEnumerable(3L).Take(3));
            // There is no Default for string, and asking for it throws NotSupportedException.
            Assert.Throws<NotSupportedException>(() => Iterator<string>.Default);

            for (var position = 0; position < 32; position++)
            {
                var mask = new BitMask32((byte)position);
                var data = 0;
                mask.Set(ref data);
                Assert.True(mask.IsSet(ref data));
                // OR-ing in the next bit up leaves the lowest set bit unchanged. For example,
                // position 4 gives data 16, 16 | 32 = 48, and the lowest set bit is 4. At position
                // 31 the shift moves the bit out of the int.
                Assert.Equal(position, BitHelper.FirstSetBit(data | (data << 1)));
                if (position < 8)
                    Assert.Equal(position, BitHelper.FirstSetBit((byte)data));
                mask.UnSet(ref data);
                Assert.Equal(0, data);
            }
            // When no bit is set, the result is -1.
            Assert.Equal(-1, BitHelper.FirstSetBit(0));
        }

        [Fact]
        public void ExtensionsReadRowsDictionariesTypesAndNumbers()
        {
            var table = new DataTable();
            table.Columns.Add("Id", typeof(int));
            table.Columns.Add("Name", typeof(string));
            var row = table.Rows.Add(DBNull.Value, "name");
            // A DBNull value and a column that does not exist both give default(int), 0.
            Assert.Equal(0, row.GetValueFromRowColumn<int>("Id"));
            Assert.Equal(0, row.GetValueFromRowColumn<int>("Missing"));
            // The string that comes back is the interned instance.
            Assert.Same(string.Intern("name"), row.GetStringValueFromRowColumn("Name"));

            var dictionary = new Dictionary<string, int> { { "a", 1 } };
            Assert.False(dictionary.TryAdd("a", 2));
            // With the third argument true, the existing key is overwritten and TryAdd returns
            // true.
            Assert.True(dictionary.TryAdd("a", 3, true));
            Assert.Equal(3, dictionary["a"]);
            // "b" is missing, so the factory's 4 is added and returned.
            Assert.Equal(4, dictionary.GetValueOrAdd("b", () => 4));

            Assert.Equal("Dictionary<String, List<Int32>>", typeof(Dictionary<string, List<int>>).GetFriendlyName());
            // A nested generic type is named by its own name only, without the outer List.
            Assert.Equal("Enumerator<Int32>", typeof(List<int>.Enumerator).GetFriendlyName());
            // 2.500m loses its trailing zeros and prints as 2.5.
            Assert.Equal("2.5", 2.500m.RemoveTrailingZeros().ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
    }
}
