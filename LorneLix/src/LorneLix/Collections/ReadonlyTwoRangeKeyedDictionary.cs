/*
 * Maps every key in two inclusive key ranges to one value per range, and answers lookups by
 * comparing a key against the range bounds instead of storing each key. Get, GetRange, ContainsKey
 * and TryGetValue test the first range before the second, so a key inside both gets the first
 * range's value. Keys, Values and the enumerator instead walk each range from start to end with
 * the shared key iterator, yielding one entry per step, while Count asks that iterator for counts.
 * Key order comes from Comparer<TKey>.Default and value matching from
 * EqualityComparer<TData>.Default; all state is set once in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using LorneLix.Annotations.CodeQuality;

namespace LorneLix.Collections
{
    [Pure]
    public sealed class ReadonlyTwoRangeKeyedDictionary<TKey, TData>
        : IReadonlyRangeKeyedDictionary<TKey, TData>
    {
        /// <summary>
        /// Keys are checked for null in parameter order, so the first null key is the one named in
        /// the exception; the data values may be null. Start and end are not compared with each
        /// other, and both ends count as inside the range.
        /// </summary>
        public ReadonlyTwoRangeKeyedDictionary(
            [NotNull]
            TKey startKey,
            [NotNull]
            TKey endKey,
            [CanBeNull]
            TData data,
            [NotNull]
            TKey startKey2,
            [NotNull]
            TKey endKey2,
            [CanBeNull]
            TData data2)
        {
            if (startKey == null)
            {
                throw new ArgumentNullException(nameof(startKey));
            }
            _startKey = startKey;

            if (endKey == null)
            {
                throw new ArgumentNullException(nameof(endKey));
            }
            _endKey = endKey;
            _data = data;

            if (startKey2 == null)
            {
                throw new ArgumentNullException(nameof(startKey2));
            }
            _startKey2 = startKey2;

            if (endKey2 == null)
            {
                throw new ArgumentNullException(nameof(endKey2));
            }
            _endKey2 = endKey2;
            _data2 = data2;
        }

        /// <summary>
        /// Yields the stored bounds and data as they are, first range then second, with no clipping
        /// or merging.
        /// </summary>
        [NotNull]
        [ItemNotNull]
        public IEnumerable<(TKey Start, TKey End, TData Data)> Ranges
        {
            get
            {
                yield return (_startKey, _endKey, _data);
                yield return (_startKey2, _endKey2, _data2);
            }
        }

        /// <summary>
        /// Each range yields its start key, then steps with GetNext while the current key compares
        /// below the end, yielding each new key; if GetNext steps an int by one, start 1 and end 3
        /// yield 1, 2, 3.
        /// </summary>
        [NotNull]
        [ItemNotNull]
        public IEnumerable<TKey> Keys
        {
            get
            {
                var comparer = KeyComparer;
                var iterator = Iterator;
                Debug.Assert(iterator != null, nameof(iterator) + " != null");

                {
                    var curKey = _startKey;
                    var endKey = _endKey;
                    yield return curKey;
                    while (comparer.Compare(curKey, endKey) < 0)
                    {
                        curKey = iterator.GetNext(curKey);
                        yield return curKey;
                    }
                }
                {
                    var curKey2 = _startKey2;
                    var endKey2 = _endKey2;
                    yield return curKey2;
                    while (comparer.Compare(curKey2, endKey2) < 0)
                    {
                        curKey2 = iterator.GetNext(curKey2);
                        yield return curKey2;
                    }
                }
            }
        }

        /// <summary>
        /// Walks the keys exactly as Keys does but yields the range's data at each step, so the nth
        /// value belongs to the nth key.
        /// </summary>
        [NotNull]
        [ItemCanBeNull]
        public IEnumerable<TData> Values
        {
            get
            {
                var comparer = KeyComparer;
                var iterator = Iterator;
                Debug.Assert(iterator != null, nameof(iterator) + " != null");

                {
                    var curKey = _startKey;
                    var endKey = _endKey;
                    var value = _data;
                    yield return value;
                    while (comparer.Compare(curKey, endKey) < 0)
                    {
                        curKey = iterator.GetNext(curKey);
                        yield return value;
                    }
                }
                {
                    var curKey2 = _startKey2;
                    var endKey2 = _endKey2;
                    var value2 = _data2;
                    yield return value2;
                    while (comparer.Compare(curKey2, endKey2) < 0)
                    {
                        curKey2 = iterator.GetNext(curKey2);
                        yield return value2;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the iterator's count for each range instead of walking the keys; the two counts are
        /// summed as they are.
        /// </summary>
        public int Count
        {
            get
            {
                var iterator = Iterator;
                return iterator.GetCountBetween(_startKey, _endKey)
                    + iterator.GetCountBetween(_startKey2, _endKey2);
            }
        }

        public int RangeCount
        {
            get { return 2; }
        }

        /// <summary>
        /// Ordering used for every bound test, so TKey must be orderable by the default comparer.
        /// </summary>
        private IComparer<TKey> KeyComparer
        {
            get { return Comparer<TKey>.Default; }
        }

        /// <summary>
        /// Used for value matching in FirstWithValueOrDefault, LastWithValueOrDefault and Equals;
        /// two null data values compare equal.
        /// </summary>
        private IEqualityComparer<TData> DataComparer
        {
            get { return EqualityComparer<TData>.Default; }
        }

        /// <summary>
        /// Shared stepping and counting helper for TKey, used by Keys, Values, Count and the
        /// enumerator.
        /// </summary>
        private IIterator<TKey> Iterator
        {
            get { return LorneLix.Iterator<TKey>.Default; }
        }

        /// <summary>
        /// The second range is tested only when the key misses the first.
        /// </summary>
        public bool ContainsKey(in TKey key)
        {
            var comparer = KeyComparer;

            return ContainsKeyInFirstRange(key, comparer)
                || ContainsKeyInSecondRange(key, comparer);
        }

        /// <summary>
        /// Inclusive test: with bounds 10 and 20, keys 10 and 20 match while 9 and 21 do not.
        /// </summary>
        private bool ContainsKeyInFirstRange(
            in TKey key,
            [NotNull]
            IComparer<TKey> keyComparer)
        {
            return keyComparer.Compare(key, _startKey) >= 0 && keyComparer.Compare(key, _endKey) <= 0;
        }

        private bool ContainsKeyInSecondRange(
            in TKey key,
            [NotNull]
            IComparer<TKey> keyComparer)
        {
            return keyComparer.Compare(key, _startKey2) >= 0 && keyComparer.Compare(key, _endKey2) <= 0;
        }

        /// <summary>
        /// A key in both ranges gets the first range's data; a key in neither gives
        /// Maybe&lt;TData&gt;.Empty instead of throwing.
        /// </summary>
        public Maybe<TData> Get(in TKey key)
        {
            var comparer = KeyComparer;

            if (ContainsKeyInFirstRange(key, comparer))
            {
                return Maybe.Create(_data);
            }
            if (ContainsKeyInSecondRange(key, comparer))
            {
                return Maybe.Create(_data2);
            }
            return Maybe<TData>.Empty;
        }

        /// <summary>
        /// Same order as Get, but returns the whole matching range with its full, unclipped bounds.
        /// </summary>
        public Maybe<(TKey Start, TKey End, TData Data)> GetRange(in TKey key)
        {
            var comparer = KeyComparer;

            if (ContainsKeyInFirstRange(key, comparer))
            {
                return Maybe.Create((_startKey, _endKey, _data));
            }
            if (ContainsKeyInSecondRange(key, comparer))
            {
                return Maybe.Create((_startKey2, _endKey2, _data2));
            }
            return Maybe<(TKey, TKey, TData)>.Empty;
        }

        /// <summary>
        /// Clips each stored range to the given range with range.Intersection and yields only the
        /// overlaps that exist, each with its own range's data, first range before second.
        /// </summary>
        [NotNull]
        [ItemNotNull]
        public IEnumerable<(TKey Start, TKey End, TData Data)> GetRanges(
            [NotNull]
            IRange<TKey> range)
        {
            var intersection = range.Intersection(_startKey, _endKey, KeyComparer);
            if (intersection.HasValue)
            {
                yield return (intersection.Value.Start, intersection.Value.End, _data);
            }

            intersection = range.Intersection(_startKey2, _endKey2, KeyComparer);
            if (intersection.HasValue)
            {
                yield return (intersection.Value.Start, intersection.Value.End, _data2);
            }
        }

        /// <summary>
        /// Built on Get, so range precedence is the same; on a miss value is set to default(TData)
        /// and false is returned.
        /// </summary>
        public bool TryGetValue(in TKey key, out TData value)
        {
            var maybe = Get(key);
            if (!maybe.HasValue)
            {
                value = default(TData);
                return false;
            }
            value = maybe.Value;
            return true;
        }

        /// <summary>
        /// Pairs each key with its range's value, using the same walk as Keys.
        /// </summary>
        [NotNull]
        [ItemNotNull]
        public IEnumerator<KeyValuePair<TKey, TData>> GetEnumerator()
        {
            var keyComparer = KeyComparer;
            var iterator = Iterator;
            var current = _startKey;
            var end = _endKey;
            var value = _data;
            yield return new KeyValuePair<TKey, TData>(current, value);
            while (keyComparer.Compare(current, end) < 0)
            {
                current = iterator.GetNext(current);
                yield return new KeyValuePair<TKey, TData>(current, value);
            }
            // Reuses the loop variables, so the second walk starts fresh from _startKey2 with the
            // second range's value.
            current = _startKey2;
            end = _endKey2;
            value = _data2;
            yield return new KeyValuePair<TKey, TData>(current, value);
            while (keyComparer.Compare(current, end) < 0)
            {
                current = iterator.GetNext(current);
                yield return new KeyValuePair<TKey, TData>(current, value);
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Unlike TryGetValue, a key outside both ranges throws KeyNotFoundException.
        /// </summary>
        public TData this[in TKey rangeElement]
        {
            get
            {
                var maybe = Get(rangeElement);
                if (!maybe.HasValue)
                {
                    throw new KeyNotFoundException("Key not found in collection");
                }
                return maybe.Value;
            }
        }

        /// <summary>
        /// Splits the given keys into found pairs and missing keys, looking each one up through
        /// Get.
        /// </summary>
        [NotNull]
        [ItemNotNull]
        public IDictionary<TKey, TData> GetMany(
            [NotNull]
            [ItemNotNull]
            IEnumerable<TKey> keys,
            [NotNull]
            out IEnumerable<TKey> missingKeys)
        {
            var result = new Dictionary<TKey, TData>();
            var missingKeysList = new List<TKey>();
            foreach (var key in keys)
            {
                var maybe = Get(key);
                if (maybe.HasValue)
                {
                    // Dictionary.Add throws ArgumentException if a found key appears twice in the
                    // input, while a repeated missing key is listed once per occurrence.
                    result.Add(key, maybe.Value);
                }
                else
                {
                    missingKeysList.Add(key);
                }
            }
            missingKeys = missingKeysList;
            return result;
        }
        /// <summary>
        /// Checks the first range's data before the second's and returns the matching range's start
        /// key, or default(TKey) when neither matches.
        /// </summary>
        [PureAttribute]
        [NotNull]
        public TKey FirstWithValueOrDefault(in TData value)
        {
            var comparer = DataComparer;
            if (comparer.Equals(value, _data))
            {
                return _startKey;
            }
            if (comparer.Equals(value, _data2))
            {
                return _startKey2;
            }
            return default(TKey);
        }

        /// <summary>
        /// Search order is the reverse of FirstWithValueOrDefault: the second range is checked
        /// first and its end key returned, so equal data in both ranges yields _endKey2.
        /// </summary>
        [PureAttribute]
        [NotNull]
        public TKey LastWithValueOrDefault(in TData value)
        {
            var comparer = DataComparer;
            if (comparer.Equals(value, _data2))
            {
                return _endKey2;
            }
            if (comparer.Equals(value, _data))
            {
                return _endKey;
            }
            return default(TKey);
        }

        /// <summary>
        /// Null gives false; another two-range instance goes to the field-by-field overload, and
        /// any other implementation is compared by its Ranges sequence in order.
        /// </summary>
        public bool Equals(IReadonlyRangeKeyedDictionary<TKey, TData> other)
        {
            if (other == null)
            {
                return false;
            }
            if (other is ReadonlyTwoRangeKeyedDictionary<TKey, TData> two)
            {
                return Equals(two);
            }
            return Ranges.SequenceEqual(other.Ranges);
        }

        /// <summary>
        /// Compares the data values with DataComparer and the keys with their own Equals, returning
        /// false at the first difference.
        /// </summary>
        public bool Equals(ReadonlyTwoRangeKeyedDictionary<TKey, TData> other)
        {
            if (other == null)
            {
                return false;
            }
            if (!DataComparer.Equals(_data, other._data))
            {
                return false;
            }
            if (!_startKey.Equals(other._startKey))
            {
                return false;
            }
            if (!_endKey.Equals(other._endKey))
            {
                return false;
            }
            if (!DataComparer.Equals(_data2, other._data2))
            {
                return false;
            }
            if (!_startKey2.Equals(other._startKey2))
            {
                return false;
            }
            if (!_endKey2.Equals(other._endKey2))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Combines all six fields that the typed Equals compares.
        /// </summary>
        [PureAttribute]
        public override int GetHashCode()
        {
            return HashCode.Combine(_startKey, _endKey, _startKey2, _endKey2, _data, _data2);
        }

        /// <summary>
        /// The explicit interface members from here on forward to the public methods of the same
        /// name.
        /// </summary>
        [CanBeNull]
        Maybe<(TKey Start, TKey End, TData Data)> IReadonlyRangeKeyedDictionary<TKey, TData>.GetRange(
            in TKey key)
        {
            return GetRange(key);
        }

        [CanBeNull]
        TKey IReadonlyRangeKeyedDictionary<TKey, TData>.FirstWithValueOrDefault(
            [CanBeNull]
            in TData value)
        {
            return FirstWithValueOrDefault(value);
        }

        [CanBeNull]
        TKey IReadonlyRangeKeyedDictionary<TKey, TData>.LastWithValueOrDefault(
            [CanBeNull]
            in TData value)
        {
            return LastWithValueOrDefault(value);
        }

        bool IReadableKeyedCollection<TKey, TData>.ContainsKey(in TKey key)
        {
            return ContainsKey(key);
        }

        Maybe<TData> IReadableKeyedCollection<TKey, TData>.Get(in TKey key)
        {
            return Get(key);
        }

        /// <summary>
        /// Inclusive bounds of the first and second ranges, set once in the constructor.
        /// </summary>
        private readonly TKey _startKey;
        private readonly TKey _endKey;
        private readonly TKey _startKey2;
        private readonly TKey _endKey2;
        /// <summary>
        /// Values returned for any key in the first or second range; either may be null.
        /// </summary>
        [CanBeNull]
        private readonly TData _data;
        [CanBeNull]
        private readonly TData _data2;
    }
}
