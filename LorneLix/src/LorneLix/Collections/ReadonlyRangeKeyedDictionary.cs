/*
 * Stores a read-only map from inclusive key ranges to values as two flat arrays: key pairs laid
 * out as start0, end0, start1, end1, and so on, plus one data item per pair. The nested Builder
 * produces these arrays, ordering ranges by start and rejecting overlaps. Lookups binary-search
 * the key array and use the parity of the hit or insertion index to decide whether a key lies
 * inside a range, then halve that index to reach the data. Keys, Values and the enumerator expand
 * each range key by key through the shared iterator, while Ranges and GetRanges work on whole
 * ranges. Build returns the shared Empty instance for no ranges and dedicated types for one or
 * two.
 */
using LorneLix.Comparers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace LorneLix.Collections
{
    public sealed class ReadonlyRangeKeyedDictionary<TKey, TData> : IReadonlyRangeKeyedDictionary<TKey, TData>,
        IEquatable<IReadonlyRangeKeyedDictionary<TKey, TData>>, IEquatable<ReadonlyRangeKeyedDictionary<TKey, TData>>
    {
        /// <summary>
        /// Collects ranges in any order. Call Build after the last AddRange, and call Reset to
        /// reuse the same builder for another dictionary.
        /// </summary>
        public sealed class Builder
        {
            private readonly IComparer<TKey> _keyComparer = Comparer<TKey>.Default;
            /// <summary>
            /// Keyed by range start, so Values come out in start order whatever order AddRange was
            /// called in. The tuple repeats the start so Build can read whole ranges from Values
            /// alone.
            /// </summary>
            private readonly SortedList<TKey, (TKey, TKey, TData)> _ranges;

            public Builder()
            {
                _ranges = new SortedList<TKey, (TKey, TKey, TData)>(_keyComparer);
            }

            public void AddRange(TKey start, TKey end, TData data)
            {
                // SortedList.Add throws ArgumentException if another range already starts at the
                // same key.
                _ranges.Add(start, (start, end, data));
            }

            public IReadonlyRangeKeyedDictionary<TKey, TData> Build()
            {
                var ranges = _ranges.Values;
                var keys = new TKey[ranges.Count * 2];
                var data = new TData[ranges.Count];

                for (var i = 0; i < ranges.Count; i++)
                {
                    var (rangeStart, rangeEnd, rangeData) = ranges[i];
                    var index = i * 2;
                    // Each start must be strictly greater than the previous range's end, so
                    // touching ranges such as [1,3] and [3,5] are rejected as overlapping, because
                    // ends are inclusive.
                    if (index > 0 && _keyComparer.Compare(rangeStart, keys[index - 1]) <= 0)
                        throw new Exception("Cannot build a RangeKeyedDictionary with overlapping ranges");
                    keys[index] = rangeStart;
                    keys[index + 1] = rangeEnd;
                    data[i] = rangeData;
                }

                // No ranges returns the shared Empty instance and one or two ranges get dedicated
                // types, so only three or more ranges reach the array-backed constructor here.
                if (keys.Length == 0)
                    return Empty;
                if (keys.Length == 2)
                    return new ReadonlySingleRangeKeyedDictionary<TKey, TData>(keys[0], keys[1], data[0]);
                if (keys.Length == 4)
                    return new ReadonlyTwoRangeKeyedDictionary<TKey, TData>(keys[0], keys[1], data[0], keys[2],
                        keys[3], data[1]);
                return new ReadonlyRangeKeyedDictionary<TKey, TData>(keys, data);
            }

            public void Reset()
            {
                _ranges.Clear();
            }
        }

        /// <summary>
        /// Shared instance with zero-length arrays: every lookup misses, enumerations yield nothing
        /// and Count is zero.
        /// </summary>
        public static readonly ReadonlyRangeKeyedDictionary<TKey, TData> Empty =
            new ReadonlyRangeKeyedDictionary<TKey, TData>(new TKey[0], new TData[0]);

        private readonly TKey[] _keys;
        private readonly TData[] _data;

        /// <summary>
        /// Stores the arrays as passed. Keys must hold start/end pairs in ascending order, and data
        /// must hold one item per pair, so data.Length is keys.Length / 2.
        /// </summary>
        public ReadonlyRangeKeyedDictionary(TKey[] keys, TData[] data)
        {
            _keys = keys;
            _data = data;
        }

        private IComparer<TKey> KeyComparer => Comparer<TKey>.Default;
        private IEqualityComparer<TData> DataComparer => EqualityComparer<TData>.Default;
        private IIterator<TKey> Iterator => Iterator<TKey>.Default;

        /// <summary>
        /// Yields each stored range once. The data index is the key-pair index halved, e.g. keys
        /// index 4 maps to data index 2.
        /// </summary>
        public IEnumerable<(TKey Start, TKey End, TData Data)> Ranges
        {
            get
            {
                for (var i = 0; i < _keys.Length; i += 2)
                    yield return (_keys[i], _keys[i + 1], _data[i / 2]);
            }
        }

        public int RangeCount => _data.Length;
        /// <summary>
        /// Yields each range's start, then each GetNext result until one is no longer less than the
        /// range end, so both boundaries are included.
        /// </summary>
        public IEnumerable<TKey> Keys
        {
            get
            {
                var keyComparer = KeyComparer;
                var iterator = Iterator;
                for (var i = 0; i < _keys.Length; i += 2)
                {
                    var current = _keys[i];
                    var end = _keys[i + 1];
                    yield return current;
                    while (keyComparer.Compare(current, end) < 0)
                    {
                        current = iterator.GetNext(current);
                        yield return current;
                    }
                }
            }
        }

        /// <summary>
        /// Repeats each range's data once per key in step with Keys, so the two sequences line up
        /// position by position.
        /// </summary>
        public IEnumerable<TData> Values
        {
            get
            {
                var keyComparer = KeyComparer;
                var iterator = Iterator;
                for (var i = 0; i < _keys.Length; i += 2)
                {
                    var current = _keys[i];
                    var end = _keys[i + 1];
                    var value = _data[i / 2];

                    yield return value;
                    while (keyComparer.Compare(current, end) < 0)
                    {
                        current = iterator.GetNext(current);
                        yield return value;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the iterator's count between start and end for each range, without expanding the
        /// range key by key.
        /// </summary>
        public int Count
        {
            get
            {
                var iterator = Iterator;
                var count = 0;
                for (var i = 0; i < _keys.Length; i += 2)
                {
                    var start = _keys[i];
                    var end = _keys[i + 1];
                    count += iterator.GetCountBetween(start, end);
                }

                return count;
            }
        }

        /// <summary>
        /// A key is contained when it lies anywhere inside a range, ends included, not only when it
        /// equals a stored boundary.
        /// </summary>
        public bool ContainsKey(in TKey key)
        {
            var index = GetRangeStartIndex(in key);
            return index != null;
        }

        /// <summary>
        /// Halves the start index of the matched pair to reach its data slot. Returns an empty
        /// Maybe when the key falls in a gap or outside all ranges.
        /// </summary>
        public Maybe<TData> Get(in TKey key)
        {
            var startIndex = GetRangeStartIndex(in key);
            if (startIndex is not {} dataIndex || dataIndex >= _keys.Length)
                return Maybe<TData>.Empty;
            var index = dataIndex / 2;
            return Maybe.Create(_data[index]);
        }

        /// <summary>
        /// Returns the whole stored range holding the key, not clipped to it, e.g. key 2 in [1,3]
        /// gives (1, 3, data).
        /// </summary>
        public Maybe<(TKey start, TKey end, TData data)> GetRange(in TKey key)
        {
            var index = GetRangeStartIndex(in key);
            if (index is not {} startIndex || startIndex >= _keys.Length)
                return Maybe<(TKey, TKey, TData)>.Empty;
            var dataIndex = index.Value / 2;
            return Maybe.Create((_keys[index.Value], _keys[index.Value + 1], _data[dataIndex]));
        }

        /// <summary>
        /// Returns every stored range that overlaps the query range, clipped to it. For keys
        /// [1,3,7,9] with data A and B, the query [2,8] yields (2,3,A) and (7,8,B).
        /// </summary>
        public IEnumerable<(TKey Start, TKey End, TData Data)> GetRanges(IRange<TKey> range)
        {
            var keyComparer = KeyComparer;
            var start = range.Start;
            // After the adjustments below, startIndex is always even: the start key of the first
            // range to report. An exact hit on an odd index matched a range end and is stepped
            // back to that range's start.
            var startIndex = GetFirstIndexOf(in start, _keys, keyComparer);
            var hasStartRange = false;
            // On a miss, an insertion point past the array means start follows every range, so
            // nothing is returned. An odd point means start lies inside a range, so the index
            // steps back to that range's start. An even point means start lies in a gap, so start
            // is moved up to the next range's start.
            if (startIndex < 0)
            {
                startIndex = ~startIndex;
                if (startIndex >= _keys.Length)
                    yield break;
                hasStartRange = startIndex % 2 > 0;
                if (!hasStartRange)
                    start = _keys[startIndex];
                else
                    startIndex--;
            }
            else if (startIndex % 2 > 0)
                startIndex--;

            var end = range.End;
            var endIndex = GetFirstIndexOf(end, _keys, keyComparer);
            // On a miss, an insertion point of zero means end precedes every range. An even point
            // means end lies in a gap: end is pulled back to the previous range's end, and
            // endIndex stays at the next range's start, which the loop excludes. An exact hit on a
            // start key is moved to that range's end index.
            if (endIndex < 0)
            {
                endIndex = ~endIndex;
                if (endIndex <= 0)
                    yield break;
                var isEndInRange = endIndex % 2 > 0;
                if (!isEndInRange)
                    end = _keys[endIndex - 1];
            }
            else if (endIndex % 2 == 0)
                endIndex++;

            // The two indices can only be equal when endIndex is even, so end lies in the gap just
            // before the range at startIndex. With start also in a gap, as for query [4,5] over
            // [1,3] and [7,9], nothing overlaps.
            if (endIndex == startIndex)
            {
                if (!hasStartRange)
                    yield break;
                yield return (start, end, _data[startIndex / 2]);
                yield break;
            }

            // Every range whose start index is below endIndex overlaps the query. Each is clipped
            // to the later of the two starts and the earlier of the two ends.
            for (var i = startIndex; i < endIndex; i += 2)
                yield return (
                    keyComparer.Compare(start, _keys[i]) <= 0
                        ? _keys[i]
                        : start,
                    keyComparer.Compare(end, _keys[i + 1]) <= 0
                        ? end
                        : _keys[i + 1],
                    _data[i / 2]
                );
        }

        /// <summary>
        /// Uses the same lookup as Get. On a miss, value is default(TData) and the method returns
        /// false.
        /// </summary>
        public bool TryGetValue(in TKey key, out TData value)
        {
            var maybeDataIndex = GetRangeStartIndex(in key);
            if (maybeDataIndex is not {} dataIndex || dataIndex >= _keys.Length)
            {
                value = default;
                return false;
            }
            var index = dataIndex / 2;
            value = _data[index];
            return true;
        }

        /// <summary>
        /// Pairs each expanded key with its range's data, walking the ranges in order just as Keys
        /// and Values do.
        /// </summary>
        public IEnumerator<KeyValuePair<TKey, TData>> GetEnumerator()
        {
            var keyComparer = KeyComparer;
            var iterator = Iterator;
            for (var i = 0; i < _keys.Length; i += 2)
            {
                var current = _keys[i];
                var end = _keys[i + 1];
                var value = _data[i / 2];
                yield return new KeyValuePair<TKey, TData>(current, value);
                while (keyComparer.Compare(current, end) < 0)
                {
                    current = iterator.GetNext(current);
                    yield return new KeyValuePair<TKey, TData>(current, value);
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Throws KeyNotFoundException when the key lies outside every range.
        /// </summary>
        public TData this[in TKey rangeElement]
        {
            get
            {
                var maybeValue = Get(rangeElement);
                if (!maybeValue.HasValue)
                    throw new KeyNotFoundException("Key not found in collection");
                return maybeValue.Value;
            }
        }

        /// <summary>
        /// Looks up each key on its own, so keys may come in any order. A key found twice makes
        /// Dictionary.Add throw ArgumentException, while a missing key that repeats is listed once
        /// per occurrence.
        /// </summary>
        public IDictionary<TKey, TData> GetMany(IEnumerable<TKey> keys, out IEnumerable<TKey> missingKeys)
        {
            var found = new Dictionary<TKey, TData>();
            var missing = new List<TKey>();

            foreach (var key in keys)
            {
                var maybeData = Get(in key);
                if (maybeData.HasValue)
                    found.Add(key, maybeData.Value);
                else
                    missing.Add(key);
            }

            missingKeys = missing;
            return found;
        }

        /// <summary>
        /// The binary search relies on the keys array being ascending. When a range has equal start
        /// and end, the search can land on the end copy, so an odd hit equal to its preceding key
        /// is moved back to the start. Misses return the negative complement of the insertion
        /// point, as Array.BinarySearch does.
        /// </summary>
        private static int GetFirstIndexOf(in TKey key, TKey[] keys, IComparer<TKey> comparer)
        {
            var index = Array.BinarySearch(keys, key, comparer);

            if (index >= 0 && index % 2 == 1 && comparer.Compare(key, keys[index - 1]) == 0)
                return index - 1;

            return index;
        }

        /// <summary>
        /// The parity of the insertion point decides membership. For keys [1,3,7,9], key 2 misses
        /// with insertion point 1, which is odd, so it is inside the range at 0. Key 5 gets point
        /// 2, which is even, so it is in a gap and null is returned. An exact hit on an odd index
        /// is a range end, so the pair's even index is returned.
        /// </summary>
        private int? GetRangeStartIndex(in TKey key)
        {
            var keyIndex = GetFirstIndexOf(in key, _keys, KeyComparer);
            if (keyIndex < 0)
            {
                keyIndex = ~keyIndex;
                var isInRange = keyIndex % 2 > 0;
                if (!isInRange)
                    return null;
                return keyIndex - 1;
            }

            var isAtRangeStart = keyIndex % 2 > 0;
            return isAtRangeStart ? keyIndex - 1 : keyIndex;
        }

        /// <summary>
        /// Scans ranges from first to last and returns the start key of the first range whose data
        /// equals value by the default comparer. Returns default(TKey) when none match, which looks
        /// the same as a real default key.
        /// </summary>
        public TKey FirstWithValueOrDefault(in TData value)
        {
            var dataComparer = DataComparer;
            for (var i = 0; i < _data.Length; i++)
            {
                var item = _data[i];
                if (!dataComparer.Equals(value, item)) continue;
                return _keys[i * 2];
            }

            return default;
        }

        /// <summary>
        /// Scans from the last range backwards and returns the end key, at i * 2 + 1, of the last
        /// matching range.
        /// </summary>
        public TKey LastWithValueOrDefault(in TData value)
        {
            var dataComparer = DataComparer;
            for (var i = _data.Length - 1; i >= 0; i--)
            {
                var item = _data[i];
                if (!dataComparer.Equals(value, item)) continue;
                return _keys[i * 2 + 1];
            }

            return default;
        }

        /// <summary>
        /// Another instance of this class is compared array to array. Any other implementation is
        /// compared range by range through Ranges, using tuple equality.
        /// </summary>
        public bool Equals(IReadonlyRangeKeyedDictionary<TKey, TData> other)
        {
            if (other == null)
                return false;
            if (other is ReadonlyRangeKeyedDictionary<TKey, TData> dictOther)
                return Equals(dictOther);

            return Ranges.SequenceEqual(other.Ranges);
        }

        /// <summary>
        /// Equal when both the data and keys arrays hold equal items in the same order.
        /// </summary>
        public bool Equals(ReadonlyRangeKeyedDictionary<TKey, TData> other)
        {
            if (other == null)
                return false;
            // Data should be more likely different
            if (!_data.SequenceEqual(other._data))
                return false;
            if (!_keys.SequenceEqual(other._keys))
                return false;

            return true;
        }

        /// <summary>
        /// Built from the same two arrays that the typed Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(EnumerableEqualityComparer<TKey>.Default.GetHashCode(_keys),
                EnumerableEqualityComparer<TData>.Default.GetHashCode(_data));
        }

        /// <summary>
        /// These explicit interface members forward to the public methods of the same name.
        /// </summary>
        Maybe<(TKey Start, TKey End, TData Data)> IReadonlyRangeKeyedDictionary<TKey, TData>.GetRange(in TKey key) =>
            GetRange(in key);

        TKey IReadonlyRangeKeyedDictionary<TKey, TData>.FirstWithValueOrDefault(in TData value) =>
            FirstWithValueOrDefault(in value);

        TKey IReadonlyRangeKeyedDictionary<TKey, TData>.LastWithValueOrDefault(in TData value) =>
            LastWithValueOrDefault(in value);

        bool IReadableKeyedCollection<TKey, TData>.ContainsKey(in TKey key) => ContainsKey(in key);
        Maybe<TData> IReadableKeyedCollection<TKey, TData>.Get(in TKey key) => Get(in key);
    }
}
