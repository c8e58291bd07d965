/*
 * A read-only map in which every key in one inclusive range, from a start key to an end key, maps
 * to the same data value. Lookups only compare the key against the two bounds with the default
 * comparer, so they never walk the range. Enumerating keys, values or pairs steps from the start
 * key with the shared iterator's GetNext until the end key is reached. Range queries clip a
 * requested range to the stored one. Equality compares the data and both bounds directly against
 * another instance of this type, and compares range sequences against any other implementation.
 */
namespace LorneLix.Collections
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    public sealed class ReadonlySingleRangeKeyedDictionary<TKey, TData> :
        IReadonlyRangeKeyedDictionary<TKey, TData>,
        IEquatable<IReadonlyRangeKeyedDictionary<TKey, TData>>,
        IEquatable<ReadonlySingleRangeKeyedDictionary<TKey, TData>>
    {
        private readonly TKey _startKey;
        private readonly TKey _endKey;
        private readonly TData _data;

        public ReadonlySingleRangeKeyedDictionary(
            TKey startKey,
            TKey endKey,
            TData data)
        {
            // Both bounds must be non-null because every lookup and enumeration compares them; the
            // data is stored as given and may be null.
            _startKey = startKey ?? throw new ArgumentNullException(nameof(startKey));
            _endKey = endKey ?? throw new ArgumentNullException(nameof(endKey));
            _data = data;
        }

        private IComparer<TKey> KeyComparer => Comparer<TKey>.Default;

        private IEqualityComparer<TData> DataComparer => EqualityComparer<TData>.Default;

        /// <summary>
        /// The loops below stop only once GetNext yields a key that compares equal to or above the
        /// end key, so the iterator's successor order has to agree with KeyComparer.
        /// </summary>
        private IIterator<TKey> Iterator => LorneLix.Iterator<TKey>.Default;

        public IEnumerable<(TKey Start, TKey End, TData Data)> Ranges
        {
            get
            {
                // The stored range is yielded exactly once, unclipped.
                yield return (_startKey, _endKey, _data);
            }
        }

        public IEnumerable<(TKey Start, TKey End, TData Data)> GetRanges(IRange<TKey> range)
        {
            // When the requested range does not overlap the stored bounds, nothing is yielded;
            // otherwise the overlap is returned with the one stored value.
            var intersection = range.Intersection(_startKey, _endKey, KeyComparer);
            if (intersection.HasValue)
            {
                yield return (intersection.Value.Start, intersection.Value.End, _data);
            }
        }

        public IEnumerable<TKey> Keys
        {
            get
            {
                var keyComparer = KeyComparer;
                var iterator = Iterator;

                var current = _startKey;
                var end = _endKey;

                // The start key is yielded before any comparison, so a range whose start equals
                // its end yields exactly one key.
                yield return current;

                while (keyComparer.Compare(current, end) < 0)
                {
                    current = iterator.GetNext(current);
                    yield return current;
                }
            }
        }

        public IEnumerable<TData> Values
        {
            get
            {
                var keyComparer = KeyComparer;
                var iterator = Iterator;

                var current = _startKey;
                var end = _endKey;
                var value = _data;

                // Yields one copy of the data per key, so this sequence always has as many items
                // as Keys.
                yield return value;

                while (keyComparer.Compare(current, end) < 0)
                {
                    current = iterator.GetNext(current);
                    value = _data;
                    yield return value;
                }
            }
        }

        public int Count
        {
            get
            {
                var iterator = Iterator;
                // The count comes from the iterator directly, not from enumerating Keys.
                return iterator.GetCountBetween(_startKey, _endKey);
            }
        }

        public int RangeCount => 1;

        public bool ContainsKey(in TKey key)
        {
            var comparer = KeyComparer;
            // Both bounds are inclusive: a key equal to the start or the end key is contained.
            return comparer.Compare(key, _startKey) >= 0 && !(comparer.Compare(key, _endKey) > 0);
        }

        public Maybe<TData> Get(in TKey key)
        {
            if (!ContainsKey(key))
            {
                return Maybe<TData>.Empty;
            }
            else
            {
                return Maybe.Create(_data);
            }
        }

        public Maybe<(TKey Start, TKey End, TData Data)> GetRange(in TKey key)
        {
            if (!ContainsKey(key))
            {
                return Maybe<(TKey, TKey, TData)>.Empty;
            }
            else
            {
                // The whole stored range is returned, not a range narrowed to the key.
                return Maybe.Create((_startKey, _endKey, _data));
            }
        }

        public bool TryGetValue(in TKey key, out TData value)
        {
            if (ContainsKey(key))
            {
                value = _data;
                return true;
            }
            else
            {
                // On a miss the out value is default(TData) and the method returns false.
                value = default;
                return false;
            }
        }

        public IEnumerator<KeyValuePair<TKey, TData>> GetEnumerator()
        {
            var keyComparer = KeyComparer;
            var iterator = Iterator;

            TKey current = _startKey;
            TKey end = _endKey;
            TData value = _data;
            // Every pair carries the same value; only the key advances.
            yield return new KeyValuePair<TKey, TData>(current, value);

            while (keyComparer.Compare(current, end) < 0)
            {
                current = iterator.GetNext(current);
                yield return new KeyValuePair<TKey, TData>(current, value);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public TData this[in TKey rangeElement]
        {
            get
            {
                var value = Get(rangeElement);
                if (!value.HasValue)
                {
                    // Unlike Get, the indexer throws on a key outside the range instead of
                    // returning an empty Maybe.
                    throw new KeyNotFoundException("Key not found in collection");
                }

                return value.Value;
            }
        }

        public IDictionary<TKey, TData> GetMany(IEnumerable<TKey> keys, out IEnumerable<TKey> missingKeys)
        {
            // If the same contained key appears twice in the input, Dictionary.Add throws an
            // ArgumentException; a repeated key outside the range is simply listed twice in
            // missing.
            var found = new Dictionary<TKey, TData>();
            var missing = new List<TKey>();

            foreach (var key in keys)
            {
                var value = Get(key);
                if (value.HasValue)
                {
                    found.Add(key, value.Value);
                }
                else
                {
                    missing.Add(key);
                }
            }

            missingKeys = missing;
            return found;
        }

        public TKey FirstWithValueOrDefault(in TData value)
        {
            var dataComparer = DataComparer;
            if (dataComparer.Equals(value, _data))
            {
                // When the value matches, the start key is the first key that has it; otherwise
                // default(TKey) is returned, for example null for reference keys or 0 for int
                // keys.
                return _startKey;
            }
            else
            {
                return default;
            }
        }

        public TKey LastWithValueOrDefault(in TData value)
        {
            var dataComparer = DataComparer;
            if (dataComparer.Equals(value, _data))
            {
                // When the value matches, the end key is the last key that has it; otherwise
                // default(TKey) is returned.
                return _endKey;
            }
            else
            {
                return default;
            }
        }

        public bool Equals(IReadonlyRangeKeyedDictionary<TKey, TData>? other)
        {
            if (other == null)
            {
                return false;
            }

            // Another single-range instance is compared field by field through the overload below.
            if (other is ReadonlySingleRangeKeyedDictionary<TKey, TData> single)
            {
                return Equals(single);
            }
            else
            {
                // Any other implementation is equal only if its Ranges sequence holds exactly one
                // tuple equal to the stored start, end and data.
                return Ranges.SequenceEqual(other.Ranges);
            }
        }

        public bool Equals(ReadonlySingleRangeKeyedDictionary<TKey, TData>? other)
        {
            if (other == null)
            {
                return false;
            }

            if (!DataComparer.Equals(_data, other._data))
            {
                return false;
            }

            // Bounds are compared with Equals here, not with KeyComparer, so keys that compare as
            // equal but are not Equals make the instances unequal.
            if (!_startKey.Equals(other._startKey))
            {
                return false;
            }

            if (!_endKey.Equals(other._endKey))
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            // The hash combines the same three fields that Equals checks.
            return HashCode.Combine(_startKey, _endKey, _data);
        }

        Maybe<(TKey Start, TKey End, TData Data)> IReadonlyRangeKeyedDictionary<TKey, TData>.GetRange(in TKey key)
        {
            // The explicit interface members below forward to the public methods, so both paths
            // give the same result.
            return GetRange(key);
        }

        TKey IReadonlyRangeKeyedDictionary<TKey, TData>.FirstWithValueOrDefault(in TData value)
        {
            return FirstWithValueOrDefault(value);
        }

        TKey IReadonlyRangeKeyedDictionary<TKey, TData>.LastWithValueOrDefault(in TData value)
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
    }
}
