#nullable disable warnings

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace LorneLix.Collections
{
    /// <summary>
    /// Stores inclusive key ranges as one flat, ascending list of extents. _keys[2i] is the lower
    /// key of range i, _keys[2i+1] is its upper key, and _data[i] is its value. The index
    /// arithmetic below depends on ranges not overlapping, so that an even key index is a lower
    /// extent and an odd one is an upper extent. Reads take the read lock. Writers locate positions
    /// under the upgradeable read lock and change the lists under the write lock.
    /// </summary>
    public sealed class ConcurrentRangeKeyedDictionary<TKey, TData> : IRangeKeyedDictionary<TKey, TData>
    {
        private readonly IComparer<TKey> _keyComparer;
        private readonly IEqualityComparer<TData> _dataComparer;
        /// <summary>
        /// Steps one key up or down. Splitting and merging use GetNext/GetPrevious to find the key
        /// next to an extent.
        /// </summary>
        private readonly IIterator<TKey> _iterator;
        private readonly List<TKey> _keys;
        private readonly List<TData> _data;
        /// <summary>
        /// Scratch buffers reused by InsertRange and the three-way split so those inserts don't
        /// allocate. Their contents matter only during a single insert.
        /// </summary>
        private readonly List<TKey> _twoKeyList = new List<TKey>(2) { default(TKey), default(TKey) };
        private readonly List<TData> _twoDataList = new List<TData>(2) { default(TData), default(TData) };
        private readonly List<TKey> _fourKeyList = new List<TKey>(4) { default(TKey), default(TKey), default(TKey), default(TKey) };

        /// <summary>
        /// The parameterless ReaderWriterLockSlim uses the no-recursion policy. That is why the
        /// private overloads take lockHeld/hasWriteLock flags instead of entering the lock again.
        /// </summary>
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();
        /// <summary>
        /// Bumped by every change. Enumerators capture it at start and throw when it moves. It is
        /// volatile so the checks made outside the lock see the latest value.
        /// </summary>
        private volatile int _version;

        /// <summary>
        /// Squash first merges neighbours that touch or overlap and hold equal values. The readonly
        /// type is then picked by key count: 0, 2 and 4 keys get dedicated types, and anything
        /// larger is copied to arrays.
        /// </summary>
        public IReadonlyRangeKeyedDictionary<TKey, TData> AsReadonly()
        {
            _lock.EnterWriteLock();
            try
            {
                Squash();

                if (_keys.Count == 0) return ReadonlyRangeKeyedDictionary<TKey, TData>.Empty;
                if (_keys.Count == 2) return new ReadonlySingleRangeKeyedDictionary<TKey, TData>(_keys[0], _keys[1], _data[0]);
                if (_keys.Count == 4) return new ReadonlyTwoRangeKeyedDictionary<TKey, TData>(_keys[0], _keys[1], _data[0], _keys[2], _keys[3], _data[1]);
                return new ReadonlyRangeKeyedDictionary<TKey, TData>(_keys.ToArray(), _data.ToArray());
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }
        public ConcurrentRangeKeyedDictionary()
            : this(Iterator<TKey>.Default, Comparer<TKey>.Default, EqualityComparer<TData>.Default)
        {
        }

        public ConcurrentRangeKeyedDictionary(IIterator<TKey> iterator)
            : this(iterator, Comparer<TKey>.Default, EqualityComparer<TData>.Default)
        {
        }

        /// <summary>
        /// keyComparer orders the extents for binary search and has to agree with the direction the
        /// iterator steps in.
        /// </summary>
        public ConcurrentRangeKeyedDictionary(IIterator<TKey> iterator,
                                    IComparer<TKey> keyComparer,
                                    IEqualityComparer<TData> dataComparer)
            : this(iterator, keyComparer, dataComparer, new List<TKey>(), new List<TData>())
        {
        }

        /// <summary>
        /// Uses the passed lists directly; Clone hands in fresh copies.
        /// </summary>
        private ConcurrentRangeKeyedDictionary(IIterator<TKey> iterator,
                                    IComparer<TKey> keyComparer,
                                    IEqualityComparer<TData> dataComparer,
                                    List<TKey> keys,
                                    List<TData> data)
        {
            _iterator = iterator;
            _keyComparer = keyComparer;
            _dataComparer = dataComparer;
            _keys = keys;
            _data = data;
        }

        /// <summary>
        /// index must be an even key position (a lower extent) so that index / 2 is the matching
        /// data slot. Example: index 4 puts the keys at 4 and 5 and the value at data slot 2.
        /// </summary>
        private void InsertRange(in int index, in TKey keyStart, in TKey keyEnd, in TData item)
        {
            // Expand the array and insert the new ranges.
            _twoKeyList[0] = keyStart;
            _twoKeyList[1] = keyEnd;

            _keys.InsertRange(index, _twoKeyList);

            var dataIndex = index / 2;

            _data.Insert(dataIndex, item);
        }

        /// <summary>
        /// Merges the range at rangeStartIndex into the previous one when the previous upper key is
        /// directly before this lower key and the values are equal. On a merge the index moves back
        /// by 2 so it still points at the surviving range, and a following SquashRight continues
        /// from there.
        /// </summary>
        private void SquashLeft(ref int rangeStartIndex)
        {
            if ((rangeStartIndex >= _keys.Count)) return;

            var dataIndex = (rangeStartIndex / 2);

            // Index 2 or more means a previous range exists.
            if (rangeStartIndex > 1)
            {
                var currentLower = _keys[rangeStartIndex];
                var previousUpper = _iterator.GetPrevious(currentLower);

                if (_keyComparer.Compare(_keys[rangeStartIndex - 1], previousUpper) == 0 && _dataComparer.Equals(_data[dataIndex], _data[dataIndex - 1]))
                {
                    // The previous range takes over this range's upper key, then this range's two
                    // keys and its value are dropped.
                    _keys[rangeStartIndex - 1] = _keys[rangeStartIndex + 1];
                    _keys.RemoveRange(rangeStartIndex, 2);
                    _data.RemoveAt(dataIndex);
                    rangeStartIndex = rangeStartIndex - 2;
                }
            }
        }

        /// <summary>
        /// Merges the next range into the one at rangeStartIndex when the next lower key directly
        /// follows this upper key and the values are equal. The index is unchanged because the
        /// surviving range stays in place.
        /// </summary>
        private void SquashRight(ref int rangeStartIndex)
        {
            var dataIndex = (rangeStartIndex / 2);
            // True only when keys at rangeStartIndex + 2 and + 3 exist, that is, when a next range
            // exists.
            if (rangeStartIndex < _keys.Count - 3)
            {
                var currentUpper = _keys[rangeStartIndex + 1];
                var nextLower = _iterator.GetNext(currentUpper);

                if (_keyComparer.Compare(_keys[rangeStartIndex + 2], nextLower) == 0 && _dataComparer.Equals(_data[dataIndex], _data[dataIndex + 1]))
                {
                    _keys[rangeStartIndex + 1] = _keys[rangeStartIndex + 3];
                    _keys.RemoveRange(rangeStartIndex + 2, 2);
                    _data.RemoveAt(dataIndex);
                }
            }
        }

        /// <summary>
        /// Merges every neighbouring pair whose ranges touch or overlap and whose values are equal.
        /// Example: [1,3]=A and [4,6]=A become [1,6]=A.
        /// </summary>
        private void Squash()
        {
            for (int i = 0; i < _keys.Count - 2; i += 2)
            {
                // We need to roll back to the previous index if one exceeds the next index.

                var currentUpper = _keys[i + 1];
                var nextLower = _keys[i + 2];
                var prevLower = _iterator.GetPrevious(nextLower);

                // ">= 0" catches overlap as well as plain adjacency.
                if (_keyComparer.Compare(currentUpper, prevLower) >= 0 && _dataComparer.Equals(_data[i / 2], _data[(i / 2) + 1]))
                {
                    _keys[i + 1] = _keys[i + 3];
                    _keys.RemoveAt(i + 2); // the upper range of the current range
                    _keys.RemoveAt(i + 2); // the lower range of the next range
                    _data.RemoveAt((i / 2) + 1);  // Data of the newly combined range

                    // Combined with the loop's += 2, this re-examines the same index against its
                    // new neighbour, so chains of three or more ranges merge in one pass.
                    i = i - 2;
                    continue;
                    // start over since the compare value used on the next iteration has changed
                }
            }
        }

        /// <summary>
        /// BinarySearch may land on either copy of a duplicated key. For a single-key range (lower
        /// == upper) this prefers the lower index. Negative results pass through unchanged as the
        /// complement of the insertion point.
        /// </summary>
        private static int GetFirstIndexOf(in TKey key, List<TKey> keys, IComparer<TKey> comparer)
        {
            int result = keys.BinarySearch(key, comparer);

            // Are we matching an upper extent?

            bool foundUpperBound = (result >= 0 && (result % 2) == 1);

            if (foundUpperBound && comparer.Compare(key, keys[result - 1]) == 0)
            {
                // Greedy find the previous extent.
                return result = result - 1;
            }

            return result;
        }

        /// <summary>
        /// Mirror of GetFirstIndexOf: for a single-key range it prefers the upper index. SetRange
        /// uses it for the end key, so a single-key range at the end counts as fully covered.
        /// </summary>
        private static int GetLastIndexOf(in TKey key, List<TKey> keys, IComparer<TKey> comparer)
        {
            var result = keys.BinarySearch(key, comparer);

            // An even index here means a lower extent was hit.
            bool foundUpperBound = (result >= 0 && (result % 2) == 0);

            if (foundUpperBound && comparer.Compare(key, keys[result + 1]) == 0)
            {
                return result = result + 1;
            }

            return result;
        }

        public bool TryAdd(in TKey key, in TData item)
        {
            // The upgradeable lock keeps other writers out between the ContainsKey check and the
            // insert, while readers can still proceed.
            _lock.EnterUpgradeableReadLock();

            try
            {
                // lockHeld and upgradeableReadLockHeld stop the callee from entering a lock this
                // thread already holds.
                if (ContainsKey(key, lockHeld: true)) return false;
                // Adding the key as a one-key range lets SetRange merge it with an adjacent range
                // holding an equal value.
                SetRange(key, key, item, upgradeableReadLockHeld: true);
                return true;
            }
            finally
            {
                _lock.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// Removing a key at an extent shrinks or deletes that range. Removing a key strictly
        /// inside a range splits it in two, both keeping the same value. Returns false when no
        /// range holds the key.
        /// </summary>
        public bool TryRemove(in TKey key)
        {
            _lock.EnterUpgradeableReadLock();

            try
            {
                if (_keys.Count == 0) return false;
                // Non-negative means the key equals an extent; for a single-key range this is the
                // lower index.
                var firstIndex = GetFirstIndexOf(key, _keys, _keyComparer);

                if (firstIndex >= 0)
                {
                    _lock.EnterWriteLock();
                    try
                    {
                        if (firstIndex % 2 == 0)
                        {
                            // Lower extent.
                            if (_keyComparer.Compare(key, _keys[firstIndex + 1]) == 0)
                            {
                                _keys.RemoveRange(firstIndex, 2);   // remove the extent
                                _data.RemoveAt(firstIndex / 2);     // remove the data;
                                Interlocked.Increment(ref _version);
                                return true;
                            }
                            else
                            {
                                // The range now starts one key later.
                                _keys[firstIndex] = _iterator.GetNext(key);
                                Interlocked.Increment(ref _version);
                                return true;
                            }
                        }
                        else
                        {
                            // Upper extent.
                            if (_keyComparer.Compare(key, _keys[firstIndex - 1]) == 0)
                            {
                                _keys.RemoveRange(firstIndex - 1, 2);   // remove the extent
                                // firstIndex is odd here, and integer division maps it to the same
                                // range's slot. Example: index 5 gives slot 2.
                                _data.RemoveAt(firstIndex / 2);     // remove the data;
                                Interlocked.Increment(ref _version);
                                return true;
                            }
                            else
                            {
                                // The range now ends one key earlier.
                                _keys[firstIndex] = _iterator.GetPrevious(key);
                                Interlocked.Increment(ref _version);
                                return true;
                            }
                        }
                    }
                    finally
                    {
                        _lock.ExitWriteLock();
                    }
                }
                else
                {
                    // No exact match found.

                    // .NET's binary search returns the next larger index when not found,
                    // We want the next lower index, so we invert the value.
                    firstIndex = ~firstIndex;

                    // This would mean the item is outside the range
                    if (firstIndex >= _keys.Count) return false;

                    // The item is in two parts of the ranges, handle the split case
                    var foundIndex = firstIndex / 2;
                    // An odd insertion point means lower < key < upper for the range at firstIndex
                    // - 1, so the key is strictly inside it. Example: [1,10]=A minus 4 gives
                    // [1,3]=A and [5,10]=A.
                    if (firstIndex % 2 > 0)
                    {
                        _lock.EnterWriteLock();
                        try
                        {
                            // The item in between the indexes, need to split the ranges
                            var oldUpper = _keys[firstIndex];

                            // Adjust the current range
                            _keys[firstIndex] = _iterator.GetPrevious(key);

                            // Add a new range starting after the found match
                            InsertRange(firstIndex + 1, _iterator.GetNext(key), oldUpper, _data[foundIndex]);
                            Interlocked.Increment(ref _version);
                            return true;
                        }
                        finally
                        {
                            _lock.ExitWriteLock();
                        }
                    }
                    // An even insertion point means the key sits in a gap between ranges.
                    return false;
                }
            }
            finally
            {
                _lock.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// The version bump makes any running enumerator throw on its next check.
        /// </summary>
        public void Clear()
        {
            _lock.EnterWriteLock();
            try
            {
                // Signal a list change may occur.
                Interlocked.Increment(ref _version);

                // snapshot clears.
                _keys.Clear();
                _data.Clear();
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Expands each range into its individual keys in ascending order. The body runs on the
        /// first MoveNext, so the version and count are captured then. The lock is held only while
        /// reading a range's extents and never across a yield, so the caller's loop body runs
        /// unlocked. A write in between makes the next step throw.
        /// </summary>
        public IEnumerable<TKey> Keys
        {
            get
            {
                var enumerationStartVersion = _version;
                var keyCount = _keys.Count;

                for (var i = 0; i < keyCount; i += 2)
                {
                    TKey current;
                    TKey end;

                    _lock.EnterReadLock();
                    try
                    {
                        if (enumerationStartVersion != _version || keyCount != _keys.Count)
                        {
                            throw new InvalidOperationException("Collection was modified.  Enumeration cannot continue. Try Clone first if you need a snapshot.");
                        }
                        current = _keys[i];
                        end = _keys[i + 1];
                    }
                    finally
                    {
                        _lock.ExitReadLock();
                    }

                    yield return current;

                    // Inclusive: the upper key itself is yielded, because the loop stops only once
                    // current reaches end.
                    while (_keyComparer.Compare(current, end) < 0)
                    {
                        current = _iterator.GetNext(current);
                        if (enumerationStartVersion != _version)
                        {
                            throw new InvalidOperationException("Collection was modified.  Enumeration cannot continue. Try Clone first if you need a snapshot.");
                        }
                        yield return current;
                    }
                }
            }
        }

        /// <summary>
        /// Yields the value once per key, not once per range, so it lines up item for item with
        /// Keys.
        /// </summary>
        public IEnumerable<TData> Values
        {
            get
            {
                var enumerationStartVersion = _version;
                var keyCount = _keys.Count;

                for (var i = 0; i < keyCount; i += 2)
                {
                    TKey current;
                    TKey end;
                    TData data;

                    _lock.EnterReadLock();
                    try
                    {
                        if (enumerationStartVersion != _version || keyCount != _keys.Count)
                        {
                            throw new InvalidOperationException("Collection was modified.  Enumeration cannot continue. Try Clone first if you need a snapshot.");
                        }

                        current = _keys[i];
                        end = _keys[i + 1];
                        data = _data[i / 2];
                    }
                    finally
                    {
                        _lock.ExitReadLock();
                    }

                    yield return data;

                    while (_keyComparer.Compare(current, end) < 0)
                    {
                        current = _iterator.GetNext(current);
                        if (enumerationStartVersion != _version)
                        {
                            throw new InvalidOperationException("Collection was modified.  Enumeration cannot continue. Try Clone first if you need a snapshot.");
                        }
                        yield return data;
                    }
                }
            }
        }

        /// <summary>
        /// Yields each value once, in order of first appearance, with equality decided by
        /// _dataComparer.
        /// </summary>
        public IEnumerable<TData> DistinctValues
        {
            get
            {
                var enumerationStartVersion = _version;
                var valuesEnumerated = new HashSet<TData>(_dataComparer);

                var dataCount = _data.Count;

                for (var i = 0; i < dataCount; i++)
                {
                    TData value;

                    _lock.EnterReadLock();
                    try
                    {
                        if (enumerationStartVersion != _version || dataCount != _data.Count)
                        {
                            throw new InvalidOperationException("Collection was modified.  Enumeration cannot continue. Try Clone first if you need a snapshot.");
                        }

                        value = _data[i];
                    }
                    finally
                    {
                        _lock.ExitReadLock();
                    }

                    if (enumerationStartVersion != _version)
                    {
                        throw new InvalidOperationException("Collection was modified.  Enumeration cannot continue. Try Clone first if you need a snapshot.");
                    }

                    if (!valuesEnumerated.Add(value))
                    {
                        continue;
                    }

                    yield return value;
                }
            }
        }

        public bool ContainsKey(in TKey key)
        {
            return ContainsKey(key, lockHeld: false);
        }

        /// <summary>
        /// lockHeld is true when the caller already holds the upgradeable lock, as TryAdd does.
        /// </summary>
        private bool ContainsKey(in TKey key, bool lockHeld)
        {
            if (!lockHeld) _lock.EnterReadLock();
            try
            {
                return GetRangeStartIndex(key) != null;
            }
            finally
            {
                if (!lockHeld) _lock.ExitReadLock();
            }
        }

        public Maybe<TData> Get(in TKey key)
        {
            if (!TryGetValue(key, out var value))
            {
                return Maybe<TData>.Empty;
            }

            return Maybe.Create(value);
        }

        /// <summary>
        /// Returns the whole range containing the key, not just its value.
        /// </summary>
        public Maybe<(TKey start, TKey end, TData data)> GetRange(in TKey key)
        {
            _lock.EnterReadLock();
            try
            {
                var rangeStart = GetRangeStartIndex(key);
                if (rangeStart == null)
                {
                    return Maybe<(TKey start, TKey end, TData data)>.Empty;
                }
                var dataIndex = (rangeStart.Value / 2);
                return Maybe.Create(
                    (start: _keys[rangeStart.Value],
                    end: _keys[rangeStart.Value + 1],
                    data: _data[dataIndex]));
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        public bool TryGetValue(in TKey key, out TData value)
        {
            _lock.EnterReadLock();
            try
            {
                var rangeStart = GetRangeStartIndex(key);
                if (rangeStart == null)
                {
                    value = default;
                    return false;
                }
                var dataIndex = (rangeStart.Value / 2);
                value = _data[dataIndex];
                return true;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns the key index of the lower extent of the range containing key. Returns null when
        /// the key is in a gap, before the first range or after the last.
        /// </summary>
        private int? GetRangeStartIndex(in TKey key)
        {
            int binarySearchResult = GetFirstIndexOf(key, _keys, _keyComparer);

            if (binarySearchResult < 0)
            {
                // key not found directly, do a second search if this value is in any of the ranges

                binarySearchResult = ~binarySearchResult;

                // An odd insertion point lies between a range's lower and upper key, so the key is
                // inside that range.
                bool mightBeWithinExistingRange = (binarySearchResult % 2 > 0) && (binarySearchResult < _keys.Count);

                if (!mightBeWithinExistingRange)
                {
                    return null;
                }

                // adjust binary search result from theoretical midpoint to lower extent.
                return binarySearchResult - 1;
            }

            // we need the lower extent index, not the exact match
            var madeExactMatch = (binarySearchResult % 2 > 0);

            // An exact hit on an upper extent maps back one position to its lower extent.
            return madeExactMatch ? binarySearchResult - 1 : binarySearchResult;
        }

        /// <summary>
        /// Returns the lower-extent index of the first range sharing any key with [start, end], or
        /// null when none does.
        /// </summary>
        private int? GetFirstOverlappingRangeIndex(in TKey start, in TKey end)
        {
            if (!_keys.Any())
            {
                return null;
            }

            int startComparison = GetFirstIndexOf(start, _keys, _keyComparer);
            if (startComparison < 0)
            {
                // No exact match for extent.  Could be inside a range.
                startComparison = ~startComparison;         // .NET's binary search returns the next larger index when not found, we want lower.

                // start is past the last upper key, so no range can follow it.
                if (startComparison == _keys.Count)
                {
                    // Not within a range.
                    return null;
                }

                if (startComparison % 2 > 0)
                {
                    // Inside a range.
                    return startComparison - 1;
                }

                // Within a range if the lower extent is before the range ends.
                if (_keyComparer.Compare(_keys[startComparison], end) <= 0)
                {
                    return startComparison;
                }

                return null;
            }

            // Exact match, but was it upper or lower extent?
            var madeExactMatch = (startComparison % 2 > 0);

            return madeExactMatch ? startComparison - 1 : startComparison;
        }

        /// <summary>
        /// Returns the lower-extent index of the last range overlapping [start, end], located from
        /// the end key. Except and Intersect call it only after GetFirstOverlappingRangeIndex found
        /// an overlap, so some range starts at or before end.
        /// </summary>
        private int? GetLastOverlappingRangeIndex(in TKey start, in TKey end)
        {
            if (!_keys.Any())
            {
                return null;
            }

            int endComparison = GetFirstIndexOf(end, _keys, _keyComparer);
            if (endComparison < 0)
            {
                // No exact match for extent.  Could be inside a range.
                endComparison = ~endComparison;         // .NET's binary search returns the next larger index when not found, we want lower.

                if (endComparison == _keys.Count)
                {
                    // Greater than the upper bounds of the dictionary.  Could still be within the last range.

                    // Within a range if the upper extent is after the region begins.
                    if (_keyComparer.Compare(_keys[endComparison - 1], start) >= 0)
                    {
                        // Count - 2 is the lower extent of the last range.
                        return endComparison - 2;
                    }
                    return null;
                }

                if (endComparison % 2 > 0)
                {
                    // Inside a range.
                    return endComparison - 1;
                }

                // Within the previous range if its upper extent is after the region begins.
                if (_keyComparer.Compare(_keys[endComparison - 1], start) >= 0)
                {
                    // endComparison - 2 is the lower extent of the range just before the gap that
                    // holds end.
                    return endComparison - 2;
                }

                return null;
            }

            // Exact match, but was it upper or lower extent?
            var madeExactMatch = (endComparison % 2 > 0);

            return madeExactMatch ? endComparison - 1 : endComparison;
        }

        /// <summary>
        /// One pair per key, expanding ranges through the iterator. The version is checked only
        /// while stepping inside a range.
        /// </summary>
        public IEnumerator<KeyValuePair<TKey, TData>> GetEnumerator()
        {
            int enumerationStartVersion = _version;

            for (var i = 0; i < _keys.Count; i += 2)
            {
                var current = _keys[i];
                var end = _keys[i + 1];
                TData value = _data[i / 2];

                yield return new KeyValuePair<TKey, TData>(current, value);

                while (_keyComparer.Compare(current, end) < 0)
                {
                    current = _iterator.GetNext(current);
                    if (enumerationStartVersion != _version)
                    {
                        throw new InvalidOperationException("Collection was modified.  Enumeration cannot continue. Try Clone first if you need a snapshot.");
                    }
                    yield return new KeyValuePair<TKey, TData>(current, value);
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// The getter throws when no range contains the key. The setter writes a one-key range
        /// through SetRange, splitting or merging neighbours as needed.
        /// </summary>
        public TData this[in TKey rangeElement]
        {
            get
            {
                var result = Get(rangeElement);
                if (result.HasValue) return result.Value;
                throw new KeyNotFoundException("Key not found in collection");
            }
            set => SetRange(rangeElement, rangeElement, value);
        }

        void IRangeKeyedDictionary<TKey, TData>.SetRange(in TKey start, in TKey end, in TData item)
        {
            SetRange(start, end, item);
        }

        public void SetRange(in TKey start, in TKey end, in TData item)
        {
            SetRange(start, end, item, upgradeableReadLockHeld: false);
        }

        /// <summary>
        /// The upgradeable lock is held while both ends are located, so no other writer can shift
        /// indexes before SetRangeInternal takes the write lock.
        /// </summary>
        private void SetRange(in TKey start, in TKey end, in TData item, bool upgradeableReadLockHeld)
        {
            if (!upgradeableReadLockHeld) _lock.EnterUpgradeableReadLock();

            try
            {
                // With no data, _keys is empty too, and index 0 is a valid lower position.
                if (_data.Count == 0)
                {
                    _lock.EnterWriteLock();
                    try
                    {
                        InsertRange(0, start, end, item);
                    }
                    finally
                    {
                        _lock.ExitWriteLock();
                    }
                    return;
                }

                // binarySearchResult is positive when the key is found directly and is the "upper" extent of a range
                var startBinarySearchIndex = GetFirstIndexOf(start, _keys, _keyComparer);

                // binarySearchResult is positive when the key is found directly and is the "upper" extent of a range
                var endBinarySearchIndex = GetLastIndexOf(end, _keys, _keyComparer);

                // SetRangeInternal takes the write lock itself, after its no-op check.
                SetRangeInternal(startBinarySearchIndex, endBinarySearchIndex, start, end, item, hasWriteLock: false);
            }
            finally
            {
                if (!upgradeableReadLockHeld) _lock.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// Overwrites [start, end] with item, trimming, splitting, removing or merging existing
        /// ranges. Both search arguments are raw BinarySearch results: non-negative is an exact
        /// extent hit, and negative is the complement of the insertion point. Recursive calls pass
        /// hasWriteLock true because the lock does not allow re-entry.
        /// </summary>
        private void SetRangeInternal(int startBinarySearchIndex, int endBinarySearchIndex, in TKey start, in TKey end, in TData item, in bool hasWriteLock)
        {
            // convert binary search result to index of found range regardless of position
            var startIndex = startBinarySearchIndex < 0 ? ~startBinarySearchIndex : startBinarySearchIndex;
            var endIndex = endBinarySearchIndex < 0 ? ~endBinarySearchIndex : endBinarySearchIndex;

            // Check the existing data for any equal values
            if (startBinarySearchIndex == endBinarySearchIndex &&
                        startBinarySearchIndex >= 0 &&
                        _dataComparer.Equals(_data[startIndex / 2], item))
            {
                // The update is on the same range and not changing the value, don't do anything.
                return;
            }

            // Bumped before any change so enumerators notice the modification.
            Interlocked.Increment(ref _version);

            if (!hasWriteLock) _lock.EnterWriteLock();
            try
            {
                if (startBinarySearchIndex == endBinarySearchIndex)
                {
                    // Both ends hit the same extent exactly, so start and end both equal that key.
                    // Its range has more than one key, because a single-key range yields different
                    // indexes from GetFirstIndexOf and GetLastIndexOf.
                    if (startBinarySearchIndex >= 0)
                    {
                        // Setting the first key of a range: the key moves into its own range or
                        // joins the previous one. Example: [5,9]=A with 5 set to B gives [5,5]=B
                        // and [6,9]=A.
                        if (startIndex % 2 == 0)
                        {
                            // This is the lower bounds of an existing range. (range[other] {[new]    })

                            // Push the current range lower bound up, it's been split.
                            _keys[startIndex] = _iterator.GetNext(end);

                            if (startIndex > 0 && _keyComparer.Compare(_keys[startIndex - 1], _iterator.GetPrevious(start)) == 0
                                && _dataComparer.Equals(_data[(startIndex - 1) / 2], item))
                            {
                                // The ranges can be merged.
                                _keys[startIndex - 1] = end;
                            }
                            else
                            {
                                // add a new range
                                InsertRange(startIndex, start, end, item);
                            }

                            return;
                        }
                        else
                        {
                            // This is the upper bounds if an existing range.  ({(other range]  [new])

                            // Push the current upper extent down, it's been split.
                            _keys[startIndex] = _iterator.GetPrevious(start);

                            // startIndex < Count - 2 ensures a next range exists, with its lower
                            // key at startIndex + 1.
                            if (startIndex < _keys.Count - 2 && _keyComparer.Compare(_keys[startIndex + 1], _iterator.GetNext(end)) == 0
                                && _dataComparer.Equals(_data[(startIndex + 1) / 2], item))
                            {
                                // The ranges can be merged.
                                _keys[startIndex + 1] = start;
                            }
                            else
                            {
                                // add a new range
                                InsertRange(startIndex + 1, start, end, item);
                            }

                            return;
                        }
                    }
                    else
                    {
                        // This is adding new range at an existing index: either a premerge or a split operation.

                        // Case: This is the lower extent of an existing range. (new_range[before_range])
                        if (startIndex % 2 == 0)
                        {
                            // Both ends lie in the same gap. Join the next range when it starts
                            // right after end with the same value, then SquashLeft so a touching
                            // previous range with the same value joins as well.
                            if (startIndex < _keys.Count && _keyComparer.Compare(_keys[startIndex], _iterator.GetNext(end)) == 0 && _dataComparer.Equals(_data[startIndex / 2], item))
                            {
                                // Merge as the values are next to each other and the same value.
                                _keys[startIndex] = start;
                                SquashLeft(ref startIndex); // Will merge with the next range
                            }
                            else if (startIndex > 0 && _keyComparer.Compare(_keys[startIndex - 1], _iterator.GetPrevious(start)) == 0 && _dataComparer.Equals(_data[(startIndex - 1) / 2], item))
                            {
                                // Merge as the values are next to each other and the same value.
                                _keys[startIndex - 1] = end;
                            }
                            else
                            {
                                // insert new range
                                InsertRange(startIndex, start, end, item);
                            }
                        }
                        else
                        {
                            // Case: This is the upper extent of an existing range. ([other_range[new_range])

                            // This section doesn't apply to an update as such, so first check to see
                            // if the item already exists in the ranges.
                            if (!_dataComparer.Equals(_data[startIndex / 2], item))
                            {
                                // The start and end range is within an existing range but the value differs,
                                // we need to split the existing range into multiple sections around our new range.
                                _fourKeyList[0] = _iterator.GetPrevious(start);
                                _fourKeyList[1] = start;
                                _fourKeyList[2] = end;
                                _fourKeyList[3] = _iterator.GetNext(end);

                                // Inserted at the upper extent's position, giving lower, start-1,
                                // start, end, end+1, upper. Example: [1,10]=A with 3..5 set to B
                                // gives [1,2]=A, [3,5]=B and [6,10]=A.
                                _keys.InsertRange(startIndex, _fourKeyList);

                                _twoDataList[0] = _data[startIndex / 2];
                                _twoDataList[1] = item;

                                // startIndex is odd, so startIndex / 2 is the split range's slot.
                                // Inserting its old value and item there leaves old, item, old.
                                _data.InsertRange(startIndex / 2, _twoDataList);
                            }
                        }

                        // Inside a range that already holds item, nothing changes.
                        return; // return merging or no-op
                    }
                }
                else
                {

                    // One end hit an extent exactly and the other's insertion point is that same
                    // index. This happens only when end equals the extent key and start lies just
                    // before it.
                    if (startIndex == endIndex)
                    {
                        // muliple checks revolve around this scenario, so it has been refactored out of the code block.
                        // case: we're inside the same range, but we're not inside the range value itself 

                        // are we changing the range item on a boundary extent
                        if (_dataComparer.Equals(_data[startIndex / 2], item))
                        {
                            // Even: end is a range's lower key and start is in the gap before it,
                            // so the range extends down to start. Odd: start is inside the range
                            // and end is its upper key, so the keys are already covered.
                            if (startIndex % 2 == 0)
                            {
                                // Case: We're on the lower bounds and we're changing extents to be lower
                                _keys[startIndex] = start;
                            }

                            // nothing to change by changining the extents:  no shifts or increase in number of ranges.
                            return;
                        }
                        // Case: Not the same as the existing data, so we need to check for an overlap at one of the extents.
                        else if (startIndex % 2 == 0)
                        {
                            // Case: we have a lower extent and new data

                            // split the upper range
                            _keys[startIndex] = _iterator.GetNext(end);

                            // include a split at the lower end
                            var newStartBinarySearchIndex = startBinarySearchIndex;
                            // Both are start's negative result, the gap before the trimmed range,
                            // so the recursive call takes the same-gap path and inserts or merges
                            // there.
                            var newEndBinarySearchIndex = startBinarySearchIndex; // ignore the end bounds, endIndex has changed.

                            // recall with new settings, since the startBinarySearchIndex is adjacent, 
                            // insertion will occur at that point
                            SetRangeInternal(newStartBinarySearchIndex, newEndBinarySearchIndex, start, end, item, true);

                            return;
                        }
                        else
                        {
                            // case: we have an upper extent and new data.

                            // split the lower range
                            _keys[startIndex] = _iterator.GetPrevious(start);

                            // include split at upper bounds
                            var newStartBinarySearchIndex = ~(startIndex + 1);
                            // ~(startIndex + 1) is the gap right after the trimmed range, so the
                            // recursive call takes the same-gap path.
                            var newEndBinarySearchIndex = ~(startIndex + 1); // ignore the end bounds, endIndex has changed.

                            // recall with new settings, since the startBinarySearchIndex will be the new insertion point.
                            SetRangeInternal(newStartBinarySearchIndex, newEndBinarySearchIndex, start, end, item, true);

                            return;

                        }
                    }

                    // The next step is to determine what tour indexes are adjacent, the ~ lower bits of the 
                    // binary search result are the nearest indexes.

                    if (endIndex - startIndex == 1)
                    {
                        // This is a combination overlap of the specified range and possibly a
                        // third operation:  pre-merge existing ranges.

                        // The lower end of the range is within the bounds of an existing range.
                        // The upper end of the range is between the end bounds of the previous range and the start of the next.

                        // since there's an even/end index difference, we're in an upper or lower extent.
                        if (startIndex % 2 == 0)
                        {
                            // Case: We have a lower extent.

                            // Check special case first: data is the same and the end extent is before the next existing range.

                            if (_dataComparer.Equals(_data[startIndex / 2], item))
                            {
                                // Start could be pre-existing, but the end may not be, either way, there's nothing to do with the end/upper bounds
                                // except to to use to adjust the lower range and check if the ranges combine.
                                _keys[startIndex] = start;
                                // The range now starts at start. SquashLeft joins it to a previous
                                // range that ends right before start with the same value.
                                SquashLeft(ref startIndex);
                                return;
                            }
                            else if (endBinarySearchIndex >= 0)
                            {
                                // Case: data is different, but we have an exact existing range for the end bounds.  
                                //       The end range absorbs the start range

                                _keys[startIndex] = start;
                                // end is this range's upper key, so the new range covers it
                                // completely and replaces its lower key and value in place.
                                _data[startIndex / 2] = item;

                                // There could be an upper range on the after the upper extent that needs to be merged if the item is the same
                                SquashLeft(ref startIndex);
                                // SquashLeft runs first and may move startIndex back two to the
                                // merged range, which is where SquashRight then has to look.
                                SquashRight(ref startIndex);
                                return;
                            }
                            else if (startIndex > 0 && _keyComparer.Compare(_keys[startIndex - 1], _iterator.GetPrevious(start)) == 0 && _dataComparer.Equals(_data[(startIndex - 1) / 2], item))
                            {
                                // Merge with the lower bounds extent
                                _keys[startIndex - 1] = end; // end is greater than the upper extent we're merging with.
                                _keys[startIndex] = _iterator.GetNext(end); // push the lower extent to it's new position.
                                return;
                            }
                            else
                            {
                                // pre-split the boundaries
                                _keys[startIndex] = _iterator.GetNext(end);
                                // The existing range was pushed past end above. The new range
                                // takes its index and the old range shifts up by two.
                                InsertRange(startIndex, start, end, item);
                                return;
                            }
                        }
                        else
                        {
                            // Case: We have an upper extent

                            // Handle special case:  start is same value as the upper extenet, and end is before the next extent.
                            if (_dataComparer.Equals(_data[startIndex / 2], item))
                            {
                                // end did not hit an extent, so it lies in the gap after the
                                // current range or past every range.
                                if (endBinarySearchIndex < 0)
                                {
                                    // Case: start is same value as the upper extent, and end is before the next extent.
                                    // change the upper extent
                                    _keys[startIndex] = end;

                                    // shift the start index so SquashRight merges the ranges if needed.
                                    startIndex = startIndex - 1;

                                    // merge in the lower extent of the adjacent range if it's the same value.
                                    SquashRight(ref startIndex);
                                    return;
                                }
                                else
                                {
                                    // Case: start is same value as the upper extent, and end is after the end extent 
                                    _keys[endBinarySearchIndex] = _iterator.GetNext(end);  // upper extent
                                    _keys[startIndex] = end;    // lower extent

                                    // shift the start index so SquashRight merges the ranges if needed.
                                    startIndex = startIndex - 1;

                                    // merge in the lower extent of the adjacent range if it's the same value.
                                    SquashRight(ref startIndex);
                                    return;
                                }
                            }
                            else if (endIndex < _keys.Count && _dataComparer.Equals(_data[endIndex / 2], item) && endBinarySearchIndex > 0)
                            {
                                // end is exactly the next range's lower key, and that range holds
                                // the same value, so it extends down to start instead of a new
                                // range being inserted.
                                _keys[startIndex] = _iterator.GetPrevious(start); // upper extent
                                _keys[endIndex] = start;  // lower extent
                                return;
                            }
                            else
                            {
                                // Case: Start key is a boundary extent; the next range is trimmed only where end reaches it.
                                _keys[startIndex] = _iterator.GetPrevious(start);

                                if (endIndex < _keys.Count && endBinarySearchIndex >= 0)
                                {
                                    _keys[endIndex] = _iterator.GetNext(end);
                                }
                                // endIndex is even, the gap position after the trimmed range, so
                                // the new range lands right after it.
                                InsertRange(endIndex, start, end, item);
                                return;
                            }
                        }
                    }
                    else
                    {
                        // We've already checked if it's the same range, if it's a merge, and if it's an adjacent range.

                        // Check for a lower bounds index.
                        // We need to do special neighbor squashing here because we're changing a lot around.
                        if (startIndex % 2 == 0)
                        {
                            // Set the lower bounds to the minimum, and the upper extent to the maximum, and change the value.
                            _keys[startIndex] = start;
                            _keys[startIndex + 1] = end;
                            _data[startIndex / 2] = item;

                            // With end past every range, point at the last upper key and mark it
                            // as an exact hit, so every later range is removed. Worked example:
                            // keys [1,3,5,7,9,12] holding A,B,C with SetRange(0,10,X). startIndex
                            // is 0 and endIndex is 5, inside [9,12]. Range 0 becomes [0,10]=X, key
                            // 4 becomes 11, and keys 5,7 are removed with B, leaving [0,10]=X and
                            // [11,12]=C.
                            if (endIndex == _keys.Count)
                            {
                                endBinarySearchIndex = endIndex = endIndex - 1; // set before equals checks
                            }

                            if (endIndex % 2 != 0)
                            {
                                // End is in the middle of a range, it will be replaced with the new range.

                                int removeAmount;

                                // An exact hit on an upper key covers keys startIndex + 2 through
                                // endIndex. Example: startIndex 0 and endIndex 5 remove keys 2 to
                                // 5, four keys in all.
                                if (endBinarySearchIndex >= 0)
                                {
                                    // Existing range will consume the upper bounds, so we remove the new overlapping range only (amount is exclusive)
                                    removeAmount = endIndex - startIndex - 1;
                                }
                                else
                                {
                                    // max bounds is inside a range, remove partial and change the end extent
                                    _keys[(endIndex - 1)] = _iterator.GetNext(end);
                                    // end is inside the range at endIndex - 1. That range keeps
                                    // its part after end, so only keys startIndex + 2 through
                                    // endIndex - 2 go.
                                    removeAmount = endIndex - startIndex - 3;
                                }

                                if (removeAmount > 0)
                                {
                                    _keys.RemoveRange(startIndex + 2, removeAmount);
                                    // Keys go in pairs, so removeAmount is even. removeAmount / 2
                                    // values are removed, starting at the slot after the reused
                                    // range.
                                    _data.RemoveRange((startIndex / 2) + 1, (removeAmount / 2));
                                }
                            }
                            else
                            {
                                // end is after range and lower bounds is before the next range.

                                // maximum falls outside of a range, just remove any overlapping values, and set 
                                // the end extent if it can't be merged with an existing range.
                                if (endBinarySearchIndex >= 0)
                                {
                                    // end equals the lower key at endIndex, so that range now
                                    // starts after end.
                                    _keys[(endIndex)] = _iterator.GetNext(end);
                                }

                                // remove any overlapping ranges 
                                var removeAmount = endIndex - startIndex - 2;

                                if (removeAmount > 0)
                                {
                                    _keys.RemoveRange(startIndex + 2, removeAmount);
                                    _data.RemoveRange((startIndex / 2) + 1, (removeAmount / 2));
                                }
                            }

                            // Postmerge the extents with an adjacent range if possible.
                            SquashLeft(ref startIndex);
                            SquashRight(ref startIndex);

                            return;
                        }
                        else
                        {
                            // Case: the start input falls between a boundary extent.
                            // Preprocess this to fall into the lower extent only.

                            // Case: We have an upper extent
                            // Handle special case:  start is same value as the upper extenet.
                            if (_dataComparer.Equals(_data[startIndex / 2], item))
                            {
                                // The range start is inside already holds item. Widen the request
                                // back to that range's lower key and pass it as a negative result,
                                // so the recursive call takes the even-start path and rewrites
                                // this range in place.
                                startIndex = startIndex - 1;
                                startBinarySearchIndex = ~(startIndex);
                                var lowerStartKey = _keys[startIndex];

                                SetRangeInternal(startBinarySearchIndex, endBinarySearchIndex, lowerStartKey, end, item, hasWriteLock: true);

                                // just change the range on the lower extent, do not consider it a boundary change.
                                return;
                            }
                            else
                            {
                                // A different value: trim the current range to end before start,
                                // then recurse with the gap after it as the start position.
                                _keys[startIndex] = _iterator.GetPrevious(start);  // upper extent

                                startBinarySearchIndex = ~(startIndex + 1);
                                SetRangeInternal(startBinarySearchIndex, endBinarySearchIndex, start, end, item, hasWriteLock: true);

                                // premerge if we're adjacent.
                                return;
                            }
                        }
                    }
                }
            }
            finally
            {
                if (!hasWriteLock) _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Returns the lower key of the first range, in key order, holding value, or default(TKey)
        /// when none does.
        /// </summary>
        public TKey FirstWithValueOrDefault(in TData value)
        {
            _lock.EnterReadLock();
            try
            {
                var dataCount = _data.Count;
                for (int i = 0; i < dataCount; i++)
                {
                    var entry = _data[i];
                    if (_dataComparer.Equals(value, entry))
                    {
                        return _keys[i * 2];
                    }
                }

                return default(TKey);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns the upper key of the last range holding value, or default(TKey) when none does.
        /// </summary>
        public TKey LastWithValueOrDefault(in TData value)
        {
            _lock.EnterReadLock();
            try
            {
                var dataCount = _data.Count;
                for (int i = dataCount - 1; i >= 0; i--)
                {
                    var entry = _data[i];
                    if (_dataComparer.Equals(value, entry))
                    {
                        return _keys[i * 2 + 1];
                    }
                }

                return default(TKey);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// All lookups run under one read lock, so they see a single state. Dictionary.Add throws
        /// on a repeated key in keys. missingKeys keeps input order.
        /// </summary>
        public IDictionary<TKey, TData> GetMany(IEnumerable<TKey> keys, out IEnumerable<TKey> missingKeys)
        {
            var result = new Dictionary<TKey, TData>();
            var missing = new List<TKey>();

            _lock.EnterReadLock();
            try
            {
                foreach (var key in keys)
                {
                    var rangeStart = GetRangeStartIndex(key);
                    if (rangeStart != null)
                    {
                        result.Add(key, _data[rangeStart.Value / 2]);
                    }
                    else
                    {
                        missing.Add(key);
                    }
                }

                missingKeys = missing;

                return result;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Removes the span one key at a time through TryRemove, each call taking and releasing the
        /// lock. Other threads can therefore see the span partly removed. Cost grows with the
        /// number of keys, not ranges. When end is before start, only start is removed.
        /// </summary>
        public void RemoveRange(in TKey start, in TKey end)
        {
            // Modify the ranges to exclude the entries specified.

            TryRemove(start);

            var current = _iterator.GetNext(start);
            while (_keyComparer.Compare(current, end) <= 0)
            {
                TryRemove(current);
                current = _iterator.GetNext(current);
            }
        }

        /// <summary>
        /// Copies both lists under the read lock; the iterator and comparers are shared with the
        /// clone.
        /// </summary>
        public IRangeKeyedDictionary<TKey, TData> Clone()
        {
            _lock.EnterReadLock();
            try
            {
                var clone = new ConcurrentRangeKeyedDictionary<TKey, TData>(this._iterator, this._keyComparer, this._dataComparer, this._keys.ToList(), this._data.ToList());
                return clone;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        void IRangeKeyedDictionary<TKey, TData>.RemoveRange(in TKey start, in TKey end)
        {
            this.RemoveRange(start, end);
        }

        Maybe<(TKey Start, TKey End, TData Data)> IReadonlyRangeKeyedDictionary<TKey, TData>.GetRange(in TKey key)
        {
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

        bool IKeyedCollection<TKey, TData>.TryRemove(in TKey key)
        {
            return TryRemove(key);
        }

        bool IKeyedCollection<TKey, TData>.TryAdd(in TKey key, in TData value)
        {
            return TryAdd(key, value);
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
        /// The read lock stays held from the first MoveNext until the loop ends or the enumerator
        /// is disposed, so writers wait for the whole enumeration.
        /// </summary>
        public IEnumerable<(TKey Start, TKey End, TData Data)> Ranges
        {
            get
            {
                _lock.EnterReadLock();

                try
                {
                    for (var i = 0; i < this._keys.Count; i += 2)
                    {
                        var start = this._keys[i];
                        var end = this._keys[i + 1];
                        yield return (start: start, end: end, data: this._data[i / 2]);
                    }
                }
                finally
                {
                    _lock.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// The stored ranges that overlap range, each clipped to it.
        /// </summary>
        public IEnumerable<(TKey Start, TKey End, TData Data)> GetRanges(IRange<TKey> range)
        {
            foreach (var stored in Ranges)
            {
                if (_keyComparer.Compare(stored.Start, range.End) > 0)
                    yield break;
                if (_keyComparer.Compare(stored.End, range.Start) < 0)
                    continue;
                yield return (_keyComparer.Compare(stored.Start, range.Start) < 0 ? range.Start : stored.Start,
                              _keyComparer.Compare(stored.End, range.End) > 0 ? range.End : stored.End,
                              stored.Data);
            }
        }


        /// <summary>
        /// Number of ranges; there is one value per range.
        /// </summary>
        public int RangeCount
        {
            get
            {
                _lock.EnterReadLock();
                try
                {
                    return _data.Count;
                }
                finally
                {
                    _lock.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Number of keys across all ranges, summed range by range through the iterator.
        /// </summary>
        public int Count
        {
            get
            {
                _lock.EnterReadLock();
                try
                {
                    int count = 0;

                    for (var i = 0; i < _keys.Count; i += 2)
                    {
                        var start = _keys[i];
                        var end = _keys[i + 1];
                        count += _iterator.GetCountBetween(start, end);
                    }

                    return count;
                }
                finally
                {
                    _lock.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Keeps entries whose keys are not in other. Another ConcurrentRangeKeyedDictionary goes
        /// through the range-based overload; any other implementation is checked key by key.
        /// </summary>
        public IRangeKeyedDictionary<TKey, TData> Except(IRangeKeyedDictionary<TKey, TData> other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            if (!other.Any())
            {
                return this.Clone();
            }

            var asOther = other as ConcurrentRangeKeyedDictionary<TKey, TData>;
            if (asOther != null)
            {
                return this.Except(asOther);
            }
            else
            {
                var result = new ConcurrentRangeKeyedDictionary<TKey, TData>();

                _lock.EnterReadLock();
                try
                {
                    // One TryAdd per surviving key. TryAdd goes through SetRange, so neighbouring
                    // keys with equal values join back into ranges.
                    foreach (var item in this)
                    {
                        if (!other.ContainsKey(item.Key))
                        {
                            result.TryAdd(item.Key, item.Value);
                        }
                    }
                    return result;
                }
                finally
                {
                    _lock.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Subtracts other's ranges from each of this dictionary's ranges, keeping this
        /// dictionary's values and ignoring other's. Pieces are appended in key order without
        /// merging, so adjacent pieces with equal values stay separate. Example: this [1,10]=A and
        /// other [3,4], [7,8] give [1,2], [5,6] and [9,10], all A.
        /// </summary>
        public ConcurrentRangeKeyedDictionary<TKey, TData> Except(ConcurrentRangeKeyedDictionary<TKey, TData> other)
        {
            if (!other.Any())
            {
                return this.Clone() as ConcurrentRangeKeyedDictionary<TKey, TData>;
            }
            var result = new ConcurrentRangeKeyedDictionary<TKey, TData>();

            _lock.EnterReadLock();
            try
            {
                for (int thisExtentIndex = 0; thisExtentIndex < _keys.Count; thisExtentIndex += 2)
                {
                    var thisStart = _keys[thisExtentIndex];
                    var thisEnd = _keys[thisExtentIndex + 1];

                    var otherFirstOverlappingIndex = other.GetFirstOverlappingRangeIndex(thisStart, thisEnd);
                    if (otherFirstOverlappingIndex == null)
                    {
                        // Writing straight into result's lists skips its locks and SetRange;
                        // result is not yet visible to other threads.
                        result._data.Add(this._data[thisExtentIndex / 2]);
                        result._keys.Add(this._keys[thisExtentIndex]);
                        result._keys.Add(this._keys[thisExtentIndex + 1]);

                        continue;
                    }

                    var otherLastOverlappingIndex = other.GetLastOverlappingRangeIndex(thisStart, thisEnd);

                    // There's an overlapping range on the left side.
                    if (_keyComparer.Compare(thisStart, other._keys[otherFirstOverlappingIndex.Value]) < 0)
                    {
                        result._data.Add(this._data[thisExtentIndex / 2]);
                        result._keys.Add(this._keys[thisExtentIndex]);
                        result._keys.Add(other._iterator.GetPrevious(other._keys[otherFirstOverlappingIndex.Value]));
                    }

                    while (otherFirstOverlappingIndex < otherLastOverlappingIndex)
                    {
                        // There's a gap between two overlapping ranges.
                        if (other._keyComparer.Compare(other._iterator.GetNext(other._keys[otherFirstOverlappingIndex.Value + 1]), other._keys[otherFirstOverlappingIndex.Value + 2]) < 0)
                        {
                            // A gap exists only when the next overlapping range of other does not
                            // start right after this one ends.
                            result._data.Add(this._data[thisExtentIndex / 2]);
                            result._keys.Add(other._iterator.GetNext(other._keys[otherFirstOverlappingIndex.Value + 1]));
                            result._keys.Add(other._iterator.GetPrevious(other._keys[otherFirstOverlappingIndex.Value + 2]));
                        }
                        otherFirstOverlappingIndex = otherFirstOverlappingIndex == null ? null : otherFirstOverlappingIndex + 2;
                    }

                    // There's an overlapping range on the right side.
                    if (_keyComparer.Compare(thisEnd, other._keys[otherLastOverlappingIndex.Value + 1]) > 0)
                    {
                        result._data.Add(this._data[thisExtentIndex / 2]);
                        result._keys.Add(other._iterator.GetNext(other._keys[otherLastOverlappingIndex.Value + 1]));
                        result._keys.Add(this._keys[thisExtentIndex + 1]);
                    }
                }

                return result;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Keeps entries whose keys are also in other, with this dictionary's values.
        /// </summary>
        public IRangeKeyedDictionary<TKey, TData> Intersect(IRangeKeyedDictionary<TKey, TData> other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            var result = new ConcurrentRangeKeyedDictionary<TKey, TData>();

            if (!other.Any())
            {
                return result;
            }

            var asOther = other as ConcurrentRangeKeyedDictionary<TKey, TData>;
            if (asOther != null)
            {
                return this.Intersect(asOther);
            }
            else
            {
                _lock.EnterReadLock();
                try
                {
                    foreach (var item in this)
                    {
                        if (other.ContainsKey(item.Key))
                        {
                            result.TryAdd(item.Key, item.Value);
                        }
                    }

                    return result;
                }
                finally
                {
                    _lock.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Clips each of this dictionary's ranges to every overlapping range of other, keeping this
        /// dictionary's value. Example: this [1,10]=A and other [3,4], [8,12] give [3,4]=A and
        /// [8,10]=A.
        /// </summary>
        public ConcurrentRangeKeyedDictionary<TKey, TData> Intersect(ConcurrentRangeKeyedDictionary<TKey, TData> other)
        {
            var result = new ConcurrentRangeKeyedDictionary<TKey, TData>();

            if (!other.Any())
            {
                return result;
            }

            _lock.EnterReadLock();
            try
            {
                for (int currentIndex = 0; currentIndex < _keys.Count; currentIndex += 2)
                {
                    var start = _keys[currentIndex];
                    var end = _keys[currentIndex + 1];

                    var otherFirstOverlappingIndex = other.GetFirstOverlappingRangeIndex(start, end);
                    if (otherFirstOverlappingIndex != null)
                    {
                        var otherLastOverlappingIndex = other.GetLastOverlappingRangeIndex(start, end);

                        while (otherFirstOverlappingIndex <= otherLastOverlappingIndex)
                        {
                            result._data.Add(this._data[currentIndex / 2]);

                            // The piece starts at the later of the two lower keys and ends at the
                            // earlier of the two upper keys.
                            if (_keyComparer.Compare(start, other._keys[otherFirstOverlappingIndex.Value]) >= 0)
                            {
                                result._keys.Add(start);
                            }
                            else
                            {
                                result._keys.Add(other._keys[otherFirstOverlappingIndex.Value]);
                            }

                            if (_keyComparer.Compare(end, other._keys[otherFirstOverlappingIndex.Value + 1]) <= 0)
                            {
                                result._keys.Add(end);
                            }
                            else
                            {
                                result._keys.Add(other._keys[otherFirstOverlappingIndex.Value + 1]);
                            }

                            otherFirstOverlappingIndex = otherFirstOverlappingIndex == null ? null : otherFirstOverlappingIndex + 2;
                        }
                    }
                }

                return result;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Checks the layout rules: an even key count, one value per key pair, and lower &lt;=
        /// upper in every range. Calls to it are compiled in only when DEBUG is defined.
        /// </summary>
        [Conditional("DEBUG")]
        private void AssertValidDataStructures()
        {
            if (_keys.Count % 2 != 0)
            {
                throw new Exception("Uneven number of keys");
            }

            if (_data.Count != (_keys.Count / 2))
            {
                throw new Exception($"Incorrect number of data slots {_data.Count} found but {_keys.Count / 2} expected");
            }

            for (int i = 0; i < _keys.Count; i += 2)
            {
                if (_keyComparer.Compare(_keys[i], _keys[i + 1]) > 0)
                {
                    throw new Exception($"Key ranges are corrupt at index [{i}]. {{{_keys[i]}, {_keys[i + 1]}}}");
                }
            }
        }

        /// <summary>
        /// Other implementations are compared through their Ranges sequences. Tuple equality there
        /// uses default equality for TData, not _dataComparer.
        /// </summary>
        public bool Equals(IReadonlyRangeKeyedDictionary<TKey, TData> other)
        {
            if (other == null) return false;

            if (other is ConcurrentRangeKeyedDictionary<TKey, TData> asThis)
            {
                return this.Equals(asThis);
            }

            return this.Ranges.SequenceEqual(other.Ranges);
        }

        /// <summary>
        /// SequenceEqual uses default equality for both lists, not _keyComparer or _dataComparer.
        /// </summary>
        public bool Equals(ConcurrentRangeKeyedDictionary<TKey, TData> other)
        {
            if (other == null) return false;

            // data equality is not the same as range equality.

            if (!this._data.SequenceEqual(other._data)) return false;
            if (!this._keys.SequenceEqual(other._keys)) return false;

            return true;
        }
    }
}
