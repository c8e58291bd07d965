/*
 * Stores a mapping from keys to values as a sorted list of inclusive key ranges, each range
 * holding one value, so a run of consecutive keys with the same value costs two keys and one data
 * slot. An injected iterator supplies each key's successor and predecessor; the code uses these to
 * test whether ranges touch, to split and shrink ranges, and to walk them key by key. TryAdd and
 * Remove binary-search the flat key list, use the parity of the hit to tell start keys from end
 * keys, and rewrite pairs in place, with TryAdd also merging neighbours that hold equal data. The
 * enumerators expand ranges back into single keys and check a version counter that mutations bump.
 * Except and Intersect work range by range against another instance of this class and fall back to
 * per-key checks for other implementations.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace lornelix.Collections
{
    /// <summary>
    /// Relies on _keys having even length, its pairs sorted and not overlapping, and _data having
    /// one slot per pair; BinarySearch and every parity test below depend on this.
    /// </summary>
    public sealed class RangeKeyedCollection<TKey, TData> : IRangeKeyedCollection<TKey, TData>
    {
        /// <summary>
        /// Orders keys for BinarySearch and range checks; results of GetNext and GetPrevious are
        /// compared with it, so the iterator's stepping is assumed to follow this order.
        /// </summary>
        private readonly IComparer<TKey> _keyComparer;
        /// <summary>
        /// Decides when two values count as the same: this drives merging of neighbouring ranges,
        /// skipping adds that change nothing, and the hashing in DistinctValues.
        /// </summary>
        private readonly IEqualityComparer<TData> _dataComparer;
        /// <summary>
        /// Steps a key to its successor or predecessor and counts keys between two bounds;
        /// adjacency means one range's end is the predecessor of the next range's start.
        /// </summary>
        private readonly IIterator<TKey> _iterator;
        /// <summary>
        /// Flat list of inclusive range bounds, range i at 2i and 2i+1; for example, ranges [3,5]→A
        /// and [9,9]→B are kept as keys [3,5,9,9] and data [A,B].
        /// </summary>
        private readonly List<TKey> _keys;
        private readonly List<TData> _data;
        /// <summary>
        /// Set for the duration of TryAdd so that a second call arriving while one is running
        /// throws.
        /// </summary>
        private bool adding;
        /// <summary>
        /// Bumped on every change so that running enumerators can detect modification.
        /// </summary>
        private int _version;

        public RangeKeyedCollection()
            : this(Iterator<TKey>.Default, Comparer<TKey>.Default, EqualityComparer<TData>.Default)
        { }

        public RangeKeyedCollection(IIterator<TKey> iterator)
            : this(iterator, Comparer<TKey>.Default, EqualityComparer<TData>.Default)
        { }

        public RangeKeyedCollection(IIterator<TKey> iterator, IComparer<TKey> keyComparer, IEqualityComparer<TData> dataComparer)
            : this(iterator, keyComparer, dataComparer, new List<TKey>(), new List<TData>())
        { }

        /// <summary>
        /// The lists are used as given rather than copied; Clone passes fresh copies so the two
        /// instances share no list.
        /// </summary>
        private RangeKeyedCollection(IIterator<TKey> iterator, IComparer<TKey> keyComparer, IEqualityComparer<TData> dataComparer, List<TKey> keys, List<TData> data)
        {
            _iterator = iterator;
            _keyComparer = keyComparer;
            _dataComparer = dataComparer;
            _keys = keys;
            _data = data;
        }

        /// <summary>
        /// Adds a single-key range [key,key]; index must be even so that index/2 is the new range's
        /// data slot, e.g. keys [1,3,7,9] with index 2 become [1,3,5,5,7,9] and the item goes to
        /// slot 1.
        /// </summary>
        private void InsertRange(int index, TKey key, TData item)
        {
            _keys.Insert(index, key);
            _keys.Insert(index + 1, key);
            int dataIndex = index / 2;
            _data.Insert(dataIndex, item);
        }

        /// <summary>
        /// Same as the single-key overload but with distinct bounds; Remove uses it to put back the
        /// upper part of a split range.
        /// </summary>
        private void InsertRange(int index, TKey keyStart, TKey keyEnd, TData item)
        {
            _keys.Insert(index, keyStart);
            _keys.Insert(index + 1, keyEnd);
            int dataIndex = index / 2;
            _data.Insert(dataIndex, item);
        }

        /// <summary>
        /// Merges the range starting at rangeStartIndex into the previous range when the previous
        /// end is the predecessor of this start and the values are equal. For example, keys
        /// [1,3,4,6] with data [A,A] and index 2 become [1,6] and [A], and the index becomes 0.
        /// </summary>
        private void SquashLeft(ref int rangeStartIndex)
        {
            int dataIndex = rangeStartIndex / 2;
            // Start indices are even, so a value above 1 means there is a range before this one.
            if (rangeStartIndex > 1)
            {
                TKey currentKey = _keys[rangeStartIndex];
                TKey previousKey = _iterator.GetPrevious(currentKey);
                if (_keyComparer.Compare(_keys[rangeStartIndex - 1], previousKey) == 0
                    && _dataComparer.Equals(_data[dataIndex], _data[dataIndex - 1]))
                {
                    // The previous range takes over this range's end before this pair and its data
                    // slot are dropped.
                    _keys[rangeStartIndex - 1] = _keys[rangeStartIndex + 1];
                    _keys.RemoveRange(rangeStartIndex, 2);
                    _data.RemoveAt(dataIndex);
                    // Moves the caller's index back to the previous range's start, because the
                    // pair it pointed at is gone.
                    rangeStartIndex = rangeStartIndex - 2;
                }
            }
        }

        /// <summary>
        /// Merges the following range into this one when the next start equals the successor of
        /// this range's start key and the values are equal. That test matches when this range is a
        /// single key sitting directly before the next range.
        /// </summary>
        private void SquashRight(ref int rangeStartIndex)
        {
            int dataIndex = rangeStartIndex / 2;
            // Holds only when keys[rangeStartIndex + 3] exists, i.e. another range follows.
            if (rangeStartIndex < _keys.Count - 3)
            {
                TKey currentKey = _keys[rangeStartIndex];
                TKey nextKey = _iterator.GetNext(currentKey);
                if (_keyComparer.Compare(_keys[rangeStartIndex + 2], nextKey) == 0
                    && _dataComparer.Equals(_data[dataIndex], _data[dataIndex + 1]))
                {
                    // This range takes over the next range's end, then the next pair is removed
                    // along with one of the two equal data slots.
                    _keys[rangeStartIndex + 1] = _keys[rangeStartIndex + 3];
                    _keys.RemoveRange(rangeStartIndex + 2, 2);
                    _data.RemoveAt(dataIndex);
                }
            }
        }

        /// <summary>
        /// Attempt to add an object to the RangeKeyedCollection
        /// </summary>
        /// <returns>True if the key-object pair could be added to the collection, otherwise false.</returns>
        public bool TryAdd(TKey key, TData item)
        {
            // Catches a call that arrives while another TryAdd is still running; the flag is
            // cleared in the finally block so that an exception does not leave it set.
            if (adding)
            {
                throw new NotSupportedException("Multithreaded access not supported");
            }
            adding = true;
            try
            {
                // First entry: a single-key range [key,key] with its value.
                if (_keys.Count == 0)
                {
                    _keys.Add(key);
                    _keys.Add(key);
                    _data.Add(item);
                    _version++;
                    return true;
                }
                // An exact hit at an even index is a range start and at an odd index a range end;
                // a miss returns the complement of the insertion point.
                int rangeStartIndex = _keys.BinarySearch(key, _keyComparer);
                if (rangeStartIndex >= 0)
                {
                    // Start and end indices of the same range map to one slot, e.g. 4 or 5 both
                    // give slot 2.
                    int dataIndex = rangeStartIndex / 2;
                    // The key already maps to an equal value, so nothing changes and the version
                    // is not bumped; every path of TryAdd returns true.
                    if (_dataComparer.Equals(_data[dataIndex], item))
                    {
                        return true;
                    }
                    else
                    {
                        // exact key found
                        if (rangeStartIndex % 2 > 0 && _keyComparer.Compare(_keys[rangeStartIndex - 1], key) == 0)
                        {
                            // hit the end copy of a single-key range, use its start instead
                            rangeStartIndex--;
                        }
                        // For example, with range [3,7]→A, adding 3→B hits index 0 and, if the end
                        // is not 3, takes the multi-key branch.
                        if (rangeStartIndex % 2 == 0)
                        {
                            // the found key is a start key
                            if (_keyComparer.Compare(_keys[rangeStartIndex + 1], key) == 0)
                            {
                                // only one key in range, just replace data
                                _data[dataIndex] = item;
                                // The replaced single key may now match its left neighbour, its
                                // right neighbour, or both; SquashLeft moves the index back when
                                // it merges.
                                SquashLeft(ref rangeStartIndex);
                                SquashRight(ref rangeStartIndex);
                                _version++;
                                return true;
                            }
                            else
                            {
                                // overwriting first key in range, create a new single key range
                                _keys[rangeStartIndex] = _iterator.GetNext(key);
                                // With [3,7]→A and 3→B, the start becomes 4 and [3,3]→B is
                                // inserted before it, giving keys [3,3,4,7] and data [B,A].
                                InsertRange(rangeStartIndex, key, item);
                                // Only the left side can merge, since the right side holds the
                                // old, different value.
                                SquashLeft(ref rangeStartIndex);
                                _version++;
                                return true;
                            }
                        }
                        else
                        {
                            // the found key is an end key
                            _keys[rangeStartIndex] = _iterator.GetPrevious(key);
                            rangeStartIndex++;
                            // rangeStartIndex was the odd end index, so after the increment it is
                            // the even start of the slot after the shortened range.
                            InsertRange(rangeStartIndex, key, item);
                            SquashRight(ref rangeStartIndex);
                            _version++;
                            return true;
                        }
                    }
                }
                else
                {
                    // serach searches for index of first element larger than us - invert the binary search result to get our "real" position
                    rangeStartIndex = ~rangeStartIndex;
                    // An odd insertion point 2k+1 lies between the start and end of range k, so k
                    // is the slot of the range that holds the key.
                    int dataIndex = rangeStartIndex / 2;
                    if (rangeStartIndex % 2 > 0)
                    {
                        // The key lies inside an existing range.
                        // Split the existing range around the key,
                        // then insert a single key range for the new item between the parts.
                        if (_dataComparer.Equals(_data[dataIndex], item))
                        {
                            return true;
                        }
                        else
                        {
                            // Splits the range into three: with [3,7]→A and 5→B, the keys become
                            // [3,4,5,5,6,7] and the data becomes [A,B,A].
                            TKey originalTimeStamp = _keys[rangeStartIndex];
                            _keys[rangeStartIndex] = _iterator.GetPrevious(key);
                            _keys.Insert(rangeStartIndex + 1, key);
                            _keys.Insert(rangeStartIndex + 2, key);
                            _keys.Insert(rangeStartIndex + 3, _iterator.GetNext(key));
                            _keys.Insert(rangeStartIndex + 4, originalTimeStamp);
                            // B goes in first; data[dataIndex] still holds the original value,
                            // which is then copied after it for the upper part.
                            _data.Insert(dataIndex + 1, item);
                            _data.Insert(dataIndex + 2, _data[dataIndex]);
                            _version++;
                            return true;
                        }
                    }
                    else
                    {
                        // The key lies outside any existing range.
                        // first check the key to the left (and all it's neighbor)
                        int previousKeyIndex = rangeStartIndex - 1;
                        // Below zero means the insertion point is before the first range, so there
                        // is no left neighbour.
                        if (previousKeyIndex >= 0)
                        {
                            TKey preceedingKey = _keys[previousKeyIndex];
                            // For example, with [1,4]→A, adding 5→A lands at index 2 and keys[1]=4
                            // is the predecessor of 5, so the range just grows to [1,5].
                            if (_keyComparer.Compare(preceedingKey, _iterator.GetPrevious(key)) == 0)
                            {
                                int previousDataIndex = previousKeyIndex / 2;
                                if (_dataComparer.Equals(_data[previousDataIndex], item))
                                {
                                    // found preceding key with equel data - modify its range and squash with any neighbors
                                    _keys[previousKeyIndex] = key;
                                    SquashRight(ref rangeStartIndex);
                                    _version++;
                                    return true;
                                }
                            }
                        }
                        // no preceeding key - check successive key
                        if (rangeStartIndex < _keys.Count)
                        {
                            TKey nextKey = _keys[rangeStartIndex];
                            // For example, with [6,9]→A, adding 5→A lands at index 0 and 6 is the
                            // successor of 5, so the range grows to [5,9].
                            if (_keyComparer.Compare(nextKey, _iterator.GetNext(key)) == 0)
                            {
                                int nextDataIndex = rangeStartIndex / 2;
                                if (_dataComparer.Equals(_data[nextDataIndex], item))
                                {
                                    // found next key with equel data - modify its range and squash with any neighbors
                                    _keys[rangeStartIndex] = key;
                                    SquashLeft(ref rangeStartIndex);
                                    _version++;
                                    return true;
                                }
                            }
                        }
                        // no preceding or successive key found - insert a new range
                        InsertRange(rangeStartIndex, key, item);
                        _version++;
                        return true;
                    }
                }
            }
            finally
            {
                adding = false;
            }
        }

        /// <summary>
        /// Remove an object from the collection.
        /// 
        /// If the key was contained in a range of more then one item, then the range will be broken into two, with the new ranges not containing the specified key.
        /// If the key was a single key range then the key will be completely removed.
        /// If the key was the first or last key in a range of more then one key, the range will be shrunk by one item to exclude the key.
        /// </summary>
        public bool Remove(TKey key)
        {
            // An empty collection holds no key, so nothing is removed.
            if (_keys.Count == 0)
            {
                return false;
            }

            /*
             * We are looking for a range that contains the key.  (k)
             * If the key is a key of a range, this is very easy.
             * If not, we look for the point the key would be,
             * and get into range if we are not at the start of a range.
             */

            int rangeStartIndex = _keys.BinarySearch(key, _keyComparer);

            // An exact hit means the key is a bound of some range; even means start, odd means
            // end.
            if (rangeStartIndex >= 0)
            {
                if (rangeStartIndex % 2 == 0)
                {
                    // we are at the start of a range
                    if (_keyComparer.Compare(key, _keys[rangeStartIndex + 1]) == 0)
                    {
                        // removing start of single key range, remove range and data
                        _keys.RemoveRange(rangeStartIndex, 2);
                        _data.RemoveAt(rangeStartIndex / 2);
                        _version++;
                        return true;
                    }
                    else
                    {
                        // start of multi key range, replace start key with next
                        _keys[rangeStartIndex] = _iterator.GetNext(key);
                        _version++;
                        return true;
                    }
                }
                else
                {
                    // we are at the end of a range
                    if (_keyComparer.Compare(key, _keys[rangeStartIndex - 1]) == 0)
                    {
                        // removing end of single key range, remove range and data
                        _keys.RemoveRange(rangeStartIndex - 1, 2);
                        // rangeStartIndex is odd here, and integer division still yields the
                        // range's slot, e.g. 3 gives 1.
                        _data.RemoveAt(rangeStartIndex / 2);
                        _version++;
                        return true;
                    }
                    else
                    {
                        // end of multi key range replace range with previous
                        _keys[rangeStartIndex] = _iterator.GetPrevious(key);
                        _version++;
                        return true;
                    }
                }
            }

            // not an exact range key, get closest
            rangeStartIndex = ~rangeStartIndex;
            // The key is beyond the last end, so it is in no range.
            if (rangeStartIndex >= _keys.Count)
            {
                // key does not exist
                return false;
            }

            int dataIndex = rangeStartIndex / 2;

            // An odd insertion point is strictly inside a range. For example, removing 5 from
            // [3,7]→A sets the end to 4, then adds [6,7]→A, giving keys [3,4,6,7] and data [A,A].
            if (rangeStartIndex % 2 > 0)
            {
                // we are directly in range, split it
                TKey originalTimeStamp = _keys[rangeStartIndex];
                _keys[rangeStartIndex] = _iterator.GetPrevious(key);
                // rangeStartIndex + 1 is even, so InsertRange puts the copied value at slot
                // dataIndex + 1, right after the lower part.
                InsertRange(rangeStartIndex + 1, _iterator.GetNext(key), originalTimeStamp, _data[dataIndex]);
                _version++;
                return true;
            }
            else
            {
                // not exist
                return false;
            }
        }

        public void Clear()
        {
            // Bumping the version makes any enumerator that is still running throw at its next
            // version check.
            _keys.Clear();
            _data.Clear();
            _version++;
        }

        public IEnumerable<TKey> Keys
        {
            get
            {
                // The version is read on the first MoveNext, because the iterator body runs
                // lazily.
                int enumerationStartVersion = _version;
                for (int i = 0; i < this._keys.Count; i += 2)
                {
                    TKey currentKey = this._keys[i];
                    TKey endKey = this._keys[i + 1];
                    yield return currentKey;
                    // Steps from start to end inclusive, e.g. [3,5] yields 3, 4, 5; a single-key
                    // range yields its key once.
                    while (_keyComparer.Compare(currentKey, endKey) < 0)
                    {
                        currentKey = _iterator.GetNext(currentKey);
                        // The check runs only before keys after the first one of a range, after
                        // stepping the iterator.
                        if (enumerationStartVersion != this._version)
                        {
                            throw new InvalidOperationException("Collection was modified.  Enumeration cannot continue.");
                        }
                        yield return currentKey;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the flattened data contents of this object
        /// </summary>
        public IEnumerable<TData> Values
        {
            get
            {
                int enumerationStartVersion = _version;
                for (int i = 0; i < this._keys.Count; i += 2)
                {
                    TKey currentKey = this._keys[i];
                    TKey endKey = this._keys[i + 1];
                    // The range's one value is yielded once for each key the range covers.
                    TData value = this._data[i / 2];
                    yield return value;
                    while (_keyComparer.Compare(currentKey, endKey) < 0)
                    {
                        currentKey = _iterator.GetNext(currentKey);
                        if (enumerationStartVersion != this._version)
                        {
                            throw new InvalidOperationException("Collection was modified.  Enumeration cannot continue.");
                        }
                        yield return value;
                    }
                }
            }
        }

        public IEnumerable<TData> DistinctValues
        {
            get
            {
                // Uses the data comparer, so values it treats as equal are yielded once, at the
                // first range holding them in key order.
                HashSet<TData> distinctValues = new HashSet<TData>(_dataComparer);
                for (int i = 0; i < this._keys.Count; i += 2)
                {
                    TKey start = this._keys[i];
                    TKey end = this._keys[i + 1];
                    TData value = this._data[i / 2];
                    if (distinctValues.Add(value))
                    {
                        yield return value;
                    }
                }
            }
        }

        public bool ContainsKey(TKey key)
        {
            // null means the key falls in a gap between ranges or outside all of them.
            return GetRangeStartIndex(key) != null;
        }

        public TData Get(TKey key)
        {
            TData result;
            // Returns the value or throws KeyNotFoundException; TryGetValue is the non-throwing
            // form.
            if (!this.TryGetValue(key, out result))
            {
                throw new KeyNotFoundException("Key not found in collection");
            }
            return result;
        }

        public bool TryGetValue(TKey key, out TData value)
        {
            int? rangeStartIndex = GetRangeStartIndex(key);

            if (rangeStartIndex == null || rangeStartIndex.Value >= this._keys.Count)
            {
                value = default(TData);
                return false;
            }

            // GetRangeStartIndex always gives an even start index, so halving it gives the data
            // slot.
            int dataIndex = rangeStartIndex.Value / 2;
            value = this._data[dataIndex];
            return true;
        }

        /// <summary>
        /// Like TryGetValue, but also returns the bounds of the range that holds the key.
        /// </summary>
        private bool TryGetValueRange(TKey key, out ((TKey Start, TKey End) Range, TData Value) result)
        {
            int? rangeStartIndex = GetRangeStartIndex(key);

            if (rangeStartIndex == null)
            {
                result = default(((TKey, TKey), TData));
                return false;
            }

            int timeStampIndex = rangeStartIndex.Value;
            int dataIndex = timeStampIndex / 2;
            result = ((_keys[timeStampIndex], _keys[timeStampIndex + 1]), this._data[dataIndex]);
            return true;
        }

        /// <summary>
        /// Maps a key to the start index of its range; with keys [3,7,10,12], key 5 misses at
        /// insertion point 1 (odd) and gives 0, while key 8 misses at 2 (even) and gives null.
        /// </summary>
        private int? GetRangeStartIndex(TKey key)
        {
            int rangeStartIndex = _keys.BinarySearch(key, _keyComparer);

            if (rangeStartIndex < 0)
            {
                rangeStartIndex = ~rangeStartIndex;
                if (rangeStartIndex % 2 > 0)
                {
                    return rangeStartIndex - 1;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                // An exact hit on an end key steps back one index to its start.
                return rangeStartIndex % 2 > 0 ? rangeStartIndex - 1 : rangeStartIndex;
            }
        }

        /// <summary>
        /// Finds the first of this collection's ranges that shares a key with [start,end]; with
        /// keys [3,7,10,12] and [8,11], start 8 misses at 2 and keys[2]=10 ≤ 11, so the result is
        /// 2.
        /// </summary>
        private int? GetFirstOverlappingRangeIndex(TKey start, TKey end)
        {
            if (!_keys.Any())
            {
                return null;
            }
            int rangeStartIndex = _keys.BinarySearch(start, _keyComparer);

            if (rangeStartIndex < 0)
            {
                rangeStartIndex = ~rangeStartIndex;
                // start is past every key, so no range can overlap.
                if (rangeStartIndex == _keys.Count)
                {
                    return null;
                }
                // start lies inside the range that begins one index earlier.
                if (rangeStartIndex % 2 > 0)
                {
                    return rangeStartIndex - 1;
                }
                else
                {
                    // start is in a gap; the next range overlaps only if it begins at or before
                    // end.
                    if (_keyComparer.Compare(_keys[rangeStartIndex], end) <= 0)
                    {
                        return rangeStartIndex;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            else
            {
                return rangeStartIndex % 2 > 0 ? rangeStartIndex - 1 : rangeStartIndex;
            }
        }

        /// <summary>
        /// Finds the last of this collection's ranges that shares a key with [start,end]; with keys
        /// [3,7,10,12] and [8,11], end 11 misses at 3 (odd), giving 2.
        /// </summary>
        private int? GetLastOverlappingRangeIndex(TKey start, TKey end)
        {
            if (!_keys.Any())
            {
                return null;
            }
            int rangeStartIndex = _keys.BinarySearch(end, _keyComparer);

            if (rangeStartIndex < 0)
            {
                rangeStartIndex = ~rangeStartIndex;
                // end is past every key; the last range overlaps if its end is at or after start.
                if (rangeStartIndex == _keys.Count)
                {
                    if (_keyComparer.Compare(_keys[rangeStartIndex - 1], start) >= 0)
                    {
                        return rangeStartIndex - 2;
                    }
                    else
                    {
                        return null;
                    }
                }
                if (rangeStartIndex % 2 > 0)
                {
                    return rangeStartIndex - 1;
                }
                else
                {
                    // end is in a gap; the range before it, at index r-2, overlaps if its end
                    // keys[r-1] is at or after start.
                    if (_keyComparer.Compare(_keys[rangeStartIndex - 1], start) >= 0)
                    {
                        return rangeStartIndex - 2;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            else
            {
                return rangeStartIndex % 2 > 0 ? rangeStartIndex - 1 : rangeStartIndex;
            }
        }

        /// <summary>
        /// Returns an enumerator that iterates through all ranges and returns every key in them with its value
        /// </summary>
        public IEnumerator<KeyValuePair<TKey, TData>> GetEnumerator()
        {
            // Yields one pair for each key in each range, in key order, e.g. [3,4]→A gives (3,A)
            // and (4,A).
            int enumerationStartVersion = _version;
            for (int i = 0; i < this._keys.Count; i += 2)
            {
                TKey current = this._keys[i];
                TKey end = this._keys[i + 1];
                TData value = this._data[i / 2];
                yield return new KeyValuePair<TKey, TData>(current, value);
                while (_keyComparer.Compare(current, end) < 0)
                {
                    current = _iterator.GetNext(current);
                    if (enumerationStartVersion != this._version)
                    {
                        throw new InvalidOperationException("Collection was modified.  Enumeration cannot continue.");
                    }
                    yield return new KeyValuePair<TKey, TData>(current, value);
                }
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public TData this[TKey rangeElement]
        {
            get => Get(rangeElement);
            // Goes through TryAdd, so neighbouring equal runs merge, and its result is discarded.
            set => TryAdd(rangeElement, value);
        }

        /// <summary>
        /// Adds each key from start to end inclusive through TryAdd, e.g. (3,5,A) adds 3, 4 and 5.
        /// start is added even when end is before it, and the cost grows with the number of keys,
        /// not ranges.
        /// </summary>
        public void SetRange(TKey start, TKey end, TData value)
        {
            TryAdd(start, value);
            TKey next = _iterator.GetNext(start);
            while (_keyComparer.Compare(next, end) <= 0)
            {
                TryAdd(next, value);
                next = _iterator.GetNext(next);
            }
        }

        public TKey FirstWithValueOrDefault(TData value)
        {
            // Slot i belongs to the range whose start is at 2i, so the first matching slot gives
            // the lowest key holding the value.
            for (int i = 0; i < this._data.Count; i++)
            {
                TData dataObj = this._data[i];
                if (_dataComparer.Equals(value, dataObj))
                {
                    return this._keys[i * 2];
                }
            }
            // A miss returns default(TKey), which cannot be told apart from a real default key
            // that holds the value.
            return default(TKey);
        }

        public TKey LastWithValueOrDefault(TData value)
        {
            // Scans slots from the end and returns the end key 2i+1 of the last range holding the
            // value.
            for (int i = this._data.Count - 1; i >= 0; i--)
            {
                TData dataObj = this._data[i];
                if (_dataComparer.Equals(value, dataObj))
                {
                    return this._keys[(i * 2) + 1];
                }
            }
            return default(TKey);
        }

        /// <summary>
        /// Gets a batch of values, out parameter represents the list of missing keys
        /// </summary>
        public IDictionary<TKey, TData> GetMany(IEnumerable<TKey> keys, out IEnumerable<TKey> missingKeys)
        {
            // Dictionary.Add throws if a key that is found appears twice in the input, while a
            // missing key that repeats is listed once per occurrence.
            Dictionary<TKey, TData> results = new Dictionary<TKey, TData>();
            List<TKey> missingKeysBulk = new List<TKey>();
            foreach (TKey key in keys)
            {
                TData val;
                if (this.TryGetValue(key, out val))
                {
                    results.Add(key, val);
                }
                else
                {
                    missingKeysBulk.Add(key);
                }
            }
            missingKeys = missingKeysBulk;
            return results;
        }

        public IRangeKeyedCollection<TKey, TData> Clone()
        {
            // Copies both lists, so later changes to either instance don't affect the other; the
            // iterator, the comparers and the stored values are shared.
            return new RangeKeyedCollection<TKey, TData>(_iterator, _keyComparer, _dataComparer, this._keys.ToList(), this._data.ToList());
        }

        public IEnumerable<(TKey Start, TKey End)> Ranges
        {
            get
            {
                // Yields each stored pair as it is, one per range, without expanding it into
                // single keys.
                for (int i = 0; i < this._keys.Count; i += 2)
                {
                    TKey start = this._keys[i];
                    TKey end = this._keys[i + 1];
                    yield return (start, end);
                }
            }
        }

        /// <summary>
        /// Returns the number of elements in the collection.  NOTE: this is a potentially expensive operation
        /// </summary>
        public int Count
        {
            get
            {
                int count = 0;
                for (int i = 0; i < this._keys.Count; i += 2)
                {
                    TKey start = this._keys[i];
                    TKey end = this._keys[i + 1];
                    // Sums what the iterator reports between each range's bounds, so the cost is
                    // one iterator call per range plus whatever that call costs.
                    count += _iterator.GetCountBetween(start, end);
                }
                return count;
            }
        }

        public IRangeKeyedCollection<TKey, TData> Except(IRangeKeyedCollection<TKey, TData> other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            // Any enumerates the other collection's key/value pairs; an empty one removes nothing,
            // so a copy of this one is returned.
            if (!other.Any())
            {
                return this.Clone();
            }

            // Another instance of this class can be handled range by range by the typed overload.
            if (other is RangeKeyedCollection<TKey, TData>)
            {
                return this.Except(other as RangeKeyedCollection<TKey, TData>);
            }

            // The fallback result uses the default iterator and comparers, not this instance's.
            RangeKeyedCollection<TKey, TData> result = new RangeKeyedCollection<TKey, TData>();

            // Checks every single key against other; TryAdd merges consecutive kept keys back into
            // ranges.
            foreach (KeyValuePair<TKey, TData> item in this)
            {
                if (!other.ContainsKey(item.Key))
                {
                    result.TryAdd(item.Key, item.Value);
                }
            }

            return result;
        }

        /// <summary>
        /// Subtracts other's ranges from each of this collection's ranges and keeps the remaining
        /// pieces with this collection's values. For example, [1,10]→A minus [3,4] and [7,8] gives
        /// [1,2], [5,6] and [9,10], all mapped to A.
        /// </summary>
        public RangeKeyedCollection<TKey, TData> Except(RangeKeyedCollection<TKey, TData> other)
        {
            if (!other.Any())
            {
                return this.Clone() as RangeKeyedCollection<TKey, TData>;
            }

            RangeKeyedCollection<TKey, TData> result = new RangeKeyedCollection<TKey, TData>();

            for (int i = 0; i < this._keys.Count; i += 2)
            {
                TKey start = this._keys[i];
                TKey end = this._keys[i + 1];
                int? otherRangeStartIndex = other.GetFirstOverlappingRangeIndex(start, end);
                // No overlap keeps the range whole; pairs are appended directly because this
                // collection's ranges arrive in order.
                if (otherRangeStartIndex == null)
                {
                    result._data.Add(this._data[i / 2]);
                    result._keys.Add(this._keys[i]);
                    result._keys.Add(this._keys[i + 1]);
                }
                else
                {
                    int? lastOverlappingRangeIndex = other.GetLastOverlappingRangeIndex(start, end);
                    // The part before the first overlapping range of other survives, ending at the
                    // predecessor of that range's start.
                    if (_keyComparer.Compare(start, other._keys[otherRangeStartIndex.Value]) < 0)
                    {
                        result._data.Add(this._data[i / 2]);
                        result._keys.Add(this._keys[i]);
                        result._keys.Add(other._iterator.GetPrevious(other._keys[otherRangeStartIndex.Value]));
                    }
                    // Each gap between consecutive overlapping ranges of other lies inside this
                    // range and survives.
                    while (otherRangeStartIndex < lastOverlappingRangeIndex)
                    {
                        // A gap exists only when the successor of one end is below the next start,
                        // e.g. ends at 4 and starts at 7 give [5,6], while ends at 5 and starts at
                        // 6 give nothing.
                        if (other._keyComparer.Compare(other._iterator.GetNext(other._keys[otherRangeStartIndex.Value + 1]), other._keys[otherRangeStartIndex.Value + 2]) < 0)
                        {
                            result._data.Add(this._data[i / 2]);
                            result._keys.Add(other._iterator.GetNext(other._keys[otherRangeStartIndex.Value + 1]));
                            result._keys.Add(other._iterator.GetPrevious(other._keys[otherRangeStartIndex.Value + 2]));
                        }
                        otherRangeStartIndex = otherRangeStartIndex == null ? null : otherRangeStartIndex + 2;
                    }
                    // The part after the last overlapping range of other survives, starting at the
                    // successor of that range's end.
                    if (_keyComparer.Compare(end, other._keys[lastOverlappingRangeIndex.Value + 1]) > 0)
                    {
                        result._data.Add(this._data[i / 2]);
                        result._keys.Add(other._iterator.GetNext(other._keys[lastOverlappingRangeIndex.Value + 1]));
                        result._keys.Add(this._keys[i + 1]);
                    }
                }
            }

            return result;
        }

        public IRangeKeyedCollection<TKey, TData> Intersect(IRangeKeyedCollection<TKey, TData> other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }
            RangeKeyedCollection<TKey, TData> result = new RangeKeyedCollection<TKey, TData>();
            if (!other.Any())
            {
                return result;
            }

            if (other is RangeKeyedCollection<TKey, TData>)
            {
                return this.Intersect(other as RangeKeyedCollection<TKey, TData>);
            }

            foreach (KeyValuePair<TKey, TData> item in this)
            {
                if (other.ContainsKey(item.Key))
                {
                    result.TryAdd(item.Key, item.Value);
                }
            }
            return result;
        }

        /// <summary>
        /// Clips each of this collection's ranges to each overlapping range of other and keeps this
        /// collection's value. For example, [1,10]→A with [3,4] and [7,12] gives [3,4]→A and
        /// [7,10]→A.
        /// </summary>
        public RangeKeyedCollection<TKey, TData> Intersect(RangeKeyedCollection<TKey, TData> other)
        {
            RangeKeyedCollection<TKey, TData> result = new RangeKeyedCollection<TKey, TData>();
            if (!other.Any())
            {
                return result;
            }
            for (int i = 0; i < this._keys.Count; i += 2)
            {
                TKey start = this._keys[i];
                TKey end = this._keys[i + 1];
                int? otherRangeStartIndex = other.GetFirstOverlappingRangeIndex(start, end);
                if (otherRangeStartIndex != null)
                {
                    int? lastOverlappingRangeIndex = other.GetLastOverlappingRangeIndex(start, end);
                    while (otherRangeStartIndex <= lastOverlappingRangeIndex)
                    {
                        result._data.Add(this._data[i / 2]);
                        // The piece starts at the later of the two starts.
                        if (_keyComparer.Compare(start, other._keys[otherRangeStartIndex.Value]) >= 0)
                        {
                            result._keys.Add(start);
                        }
                        else
                        {
                            result._keys.Add(other._keys[otherRangeStartIndex.Value]);
                        }
                        // The piece ends at the earlier of the two ends.
                        if (_keyComparer.Compare(end, other._keys[otherRangeStartIndex.Value + 1]) <= 0)
                        {
                            result._keys.Add(end);
                        }
                        else
                        {
                            result._keys.Add(other._keys[otherRangeStartIndex.Value + 1]);
                        }
                        otherRangeStartIndex = otherRangeStartIndex == null ? null : otherRangeStartIndex + 2;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Walks other's key list forward from the given index until a key is not below this
        /// collection's key at currentRangeStartIndex. It returns null past the end and steps an
        /// odd hit back to the start of that range.
        /// </summary>
        private int? GetNextOtherRangeIndex(int currentRangeStartIndex, RangeKeyedCollection<TKey, TData> other, int currentOtherRangeStartIndex)
        {
            while ((currentOtherRangeStartIndex < other._keys.Count) && _keyComparer.Compare(_keys[currentRangeStartIndex], other._keys[currentOtherRangeStartIndex]) > 0)
            {
                currentOtherRangeStartIndex++;
            }

            if (currentOtherRangeStartIndex >= other._keys.Count)
            {
                return null;
            }
            else
            {
                if (currentOtherRangeStartIndex % 2 != 0)
                {
                    currentOtherRangeStartIndex--;
                }
                return currentOtherRangeStartIndex;
            }
        }

        /// <summary>
        /// With Conditional("DEBUG"), calls to this method are dropped unless the DEBUG symbol is
        /// defined.
        /// </summary>
        [Conditional("DEBUG")]
        private void AssertValidDataStructures()
        {
            // Keys must come in start/end pairs.
            if (_keys.Count % 2 != 0)
            {
                throw new Exception("Uneven number of keys");
            }
            // Exactly one data slot per pair.
            if (_data.Count != _keys.Count / 2)
            {
                throw new Exception(string.Format("Incorrect number of data slots {0} found but {1} expected", _data.Count, _keys.Count / 2));
            }
            // Each pair must have its start at or before its end; the order between pairs is not
            // checked here.
            for (int i = 0; i < _keys.Count; i += 2)
            {
                if (_keyComparer.Compare(_keys[i], _keys[i + 1]) > 0)
                {
                    throw new Exception(string.Format("Key ranges are corrupt at index [{0}]. {{{1}, {2}}}", i, _keys[i], _keys[i + 1]));
                }
            }
        }
    }
}
