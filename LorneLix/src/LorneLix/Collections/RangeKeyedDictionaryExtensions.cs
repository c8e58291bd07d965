/*
 * Combines or trims range-keyed dictionaries into a new ConcurrentRangeKeyedDictionary. Each
 * method first collects every range start and end and adds the keys just before and after each
 * one, using Iterator<TKey>.Default. It sorts the distinct result into candidate keys, the points
 * where values can change. It then walks those keys in order and reads the value at each with Get.
 * For a key that qualifies, it sets a range from that key to an end found by taking the next
 * candidate and stepping back one key at a time until the values there match those at the key.
 * Overlap needs both sides present, Merge either side, and Subset a value inside the given bounds.
 */
using LorneLix.Core.Enumerable;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorneLix.Collections
{
    public static class RangeKeyedDictionaryExtensions
    {
        public static IRangeKeyedDictionary<TKey, TDataMerged> Overlap<TKey, TDataMerged, TDataLeft, TDataRight>(
            this IReadonlyRangeKeyedDictionary<TKey, TDataLeft> left,
            IReadonlyRangeKeyedDictionary<TKey, TDataRight> right,
            System.Func<TDataLeft, TDataRight, TDataMerged> merge)
        {
            var range = new ConcurrentRangeKeyedDictionary<TKey, TDataMerged>();

            // With neither side holding a range there are no boundaries to visit, so the empty
            // result is returned at once; if only one side is empty, the scan still runs.
            if (left.RangeCount == 0 && right.RangeCount == 0)
                return range;

            // Iterator supplies the neighbouring keys; with integer keys and unit steps, the
            // boundaries 1, 5 and 3, 8 expand to the candidates 0 through 9.
            var iterator = Iterator<TKey>.Default;
            var ec = EqualityComparer<TDataLeft>.Default;
            var ecD = EqualityComparer<TDataRight>.Default;

            //unique distinct all ranges, { (L,R) (L,R) } -> { L, R }
            //merge item before and after into unique distinct range, { L, L-1, L+1, R, R-1, R+1 }
            //sort all boundaries, { (L-1, L, L+1), R-1, R, R+1 }
            //merge everything together, { L-1, ..., R+1 }
            var distinctRanges = left.Ranges
                                    .SelectMany(r => EnumerableEx.Two(r.Start, r.End))
                                    .Concat(right.Ranges.SelectMany(r => EnumerableEx.Two(r.Start, r.End)))
                                    .Distinct()
                                    .SelectMany(b => EnumerableEx.Three(iterator.GetPrevious(b), b, iterator.GetNext(b)))
                                    .Distinct()
                                    .OrderBy(k => k, Comparer<TKey>.Default)
                                    .ToList();

            //merge ranges
            for (var i = 0; i < distinctRanges.Count; i++)
            {
                var key = distinctRanges[i];
                var leftValue = left.Get(in key);
                var rightValue = right.Get(in key);
                // Only keys where both dictionaries hold a value produce output, so the result
                // holds just the shared stretches.
                if (leftValue.HasValue && rightValue.HasValue)
                {
                    var newValue = merge(leftValue.Value, rightValue.Value);
                    //extend end
                    var extendedEnd = distinctRanges[i + 1];
                    // The candidate after key is the farthest end this segment can reach, since
                    // values only change at candidate keys; it is moved back until both sides hold
                    // the same values as at key. Example: left [1,5]=a, right [3,8]=b; at key 5
                    // the next candidate 6 has no left value, so the end steps back to 5 and the
                    // segment is 5..5.
                    var leftExtendedValue = left.Get(extendedEnd);
                    var rightExtendedValue = right.Get(extendedEnd);
                    while (!(IsEquals(leftValue, leftExtendedValue, ec) && IsEquals(rightValue, rightExtendedValue, ecD)))
                    {
                        extendedEnd = iterator.GetPrevious(extendedEnd);
                        leftExtendedValue = left.Get(extendedEnd);
                        rightExtendedValue = right.Get(extendedEnd);
                        //end was good
                        if (!leftValue.HasValue && !rightValue.HasValue)
                            break;
                    }
                    // Consecutive candidate keys write segments that share an end point with the
                    // next key's segment, such as 3..4 and then 4..5 in the example above.
                    range.SetRange(key, extendedEnd, newValue);
                }
            }

            return range;

            // Two empty Maybe values count as equal, one empty and one filled count as different,
            // and two filled values are compared with the given comparer.
            bool IsEquals<T>(Maybe<T> a, Maybe<T> b, IEqualityComparer<T> comparer)
            {
                if (!a.HasValue && !b.HasValue)
                    return true;
                if (!a.HasValue)
                    return false;
                if (!b.HasValue)
                    return false;
                return comparer.Equals(a.Value, b.Value);
            }
        }

        public static IRangeKeyedDictionary<TKey, TDataMerged> Merge<TKey, TDataMerged, TDataLeft, TDataRight>(
            this IReadonlyRangeKeyedDictionary<TKey, TDataLeft> left,
            IReadonlyRangeKeyedDictionary<TKey, TDataRight> right,
            System.Func<Maybe<TDataLeft>, Maybe<TDataRight>, TDataMerged> merge)
        {
            var range = new ConcurrentRangeKeyedDictionary<TKey, TDataMerged>();

            if (left.RangeCount == 0 && right.RangeCount == 0)
                return range;

            var iterator = Iterator<TKey>.Default;
            var ec = EqualityComparer<TDataLeft>.Default;
            var ecD = EqualityComparer<TDataRight>.Default;

            //unique distinct all ranges, { (L,R) (L,R) } -> { L, R }
            //merge item before and after into unique distinct range, { L, L-1, L+1, R, R-1, R+1 }
            //sort all boundaries, { (L-1, L, L+1), R-1, R, R+1 }
            //merge everything together, { L-1, ..., R+1 }
            var distinctRanges = left.Ranges
                                    .SelectMany(r => EnumerableEx.Two(r.Start, r.End))
                                    .Concat(right.Ranges.SelectMany(r => EnumerableEx.Two(r.Start, r.End)))
                                    .Distinct()
                                    .SelectMany(b => EnumerableEx.Three(iterator.GetPrevious(b), b, iterator.GetNext(b)))
                                    .Distinct()
                                    .OrderBy(k => k, Comparer<TKey>.Default)
                                    .ToList();

            //merge ranges
            for (var i = 0; i < distinctRanges.Count; i++)
            {
                var key = distinctRanges[i];
                var leftValue = left.Get(in key);
                var rightValue = right.Get(in key);
                // Unlike Overlap, a key qualifies when either side has a value, and merge receives
                // both Maybe values so it can deal with a missing side itself.
                if (leftValue.HasValue || rightValue.HasValue)
                {
                    var newValue = merge(leftValue, rightValue);
                    //extend end
                    var extendedEnd = distinctRanges[i + 1];
                    var leftExtendedValue = left.Get(extendedEnd);
                    var rightExtendedValue = right.Get(extendedEnd);
                    // Equality also compares presence, so a key where one side gains or loses a
                    // value ends the segment even if the other side is unchanged.
                    while (!(IsEquals(leftValue, leftExtendedValue, ec) && IsEquals(rightValue, rightExtendedValue, ecD)))
                    {
                        extendedEnd = iterator.GetPrevious(extendedEnd);
                        leftExtendedValue = left.Get(extendedEnd);
                        rightExtendedValue = right.Get(extendedEnd);
                        //end was good
                        if (!leftValue.HasValue && !rightValue.HasValue)
                            break;
                    }
                    range.SetRange(key, extendedEnd, newValue);
                }
            }

            return range;

            bool IsEquals<T>(Maybe<T> a, Maybe<T> b, IEqualityComparer<T> comparer)
            {
                if (!a.HasValue && !b.HasValue)
                    return true;
                if (!a.HasValue)
                    return false;
                if (!b.HasValue)
                    return false;
                return comparer.Equals(a.Value, b.Value);
            }
        }

        public static IRangeKeyedDictionary<TKey, TData> Subset<TKey, TData>(this IReadonlyRangeKeyedDictionary<TKey, TData> range, TKey start, TKey end)
        {
            var subRange = new ConcurrentRangeKeyedDictionary<TKey, TData>();

            // An empty source gives an empty subset whatever the bounds.
            if (range.RangeCount == 0)
                return subRange;

            var iterator = Iterator<TKey>.Default;
            var ec = EqualityComparer<TData>.Default;
            var comparer = Comparer<TKey>.Default;

            //unique distinct all ranges, { (L,R) (L,R) } -> { L, R }
            //merge item before and after into unique distinct range, { L, L-1, L+1, R, R-1, R+1 }
            //sort all boundaries, { (L-1, L, L+1), R-1, R, R+1 }
            //merge everything together, { L-1, ..., R+1 }
            //add the subset range
            var distinctRanges = range.Ranges
                                    .SelectMany(r => EnumerableEx.Two(r.Start, r.End))
                                    .Concat(EnumerableEx.Two(start, end))
                                    .Distinct()
                                    .SelectMany(b => EnumerableEx.Three(iterator.GetPrevious(b), b, iterator.GetNext(b)))
                                    .Distinct()
                                    .OrderBy(k => k, Comparer<TKey>.Default)
                                    .ToList();

            //merge ranges
            for (var i = 0; i < distinctRanges.Count; i++)
            {
                var key = distinctRanges[i];
                // Only candidate keys within start..end inclusive can begin a segment; adding
                // start and end as boundaries puts the bounds and their neighbours among the
                // candidates.
                if (comparer.Compare(key, start) >= 0 && comparer.Compare(key, end) <= 0)
                {
                    var value = range.Get(key);
                    if (value.HasValue)
                    {
                        //extend end
                        var extendedEnd = distinctRanges[i + 1];
                        var extendedValue = range.Get(extendedEnd);
                        // The end is pulled back while it lies past end or falls on a key with no
                        // value. Example: range [1,10]=v with bounds 3..6; at key 6 the next
                        // candidate is 7, which exceeds 6, so the end steps back to 6.
                        while (comparer.Compare(extendedEnd, end) > 0 || !extendedValue.HasValue)
                        {
                            extendedEnd = iterator.GetPrevious(extendedEnd);
                            extendedValue = range.Get(extendedEnd);
                            //end was good
                            if (!value.HasValue)
                                break;
                        }

                        // The segment is written only when the final end is within the bounds and
                        // holds a value; the value stored is the one read at key.
                        if (comparer.Compare(extendedEnd, start) >= 0 && comparer.Compare(extendedEnd, end) <= 0 && extendedValue.HasValue)
                        {
                            subRange.SetRange(key, extendedEnd, value.Value);
                        }
                    }
                }
            }

            return subRange;
        }
    }
}
