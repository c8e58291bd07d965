namespace lornelix.Collections
{
    using System.Collections.Generic;
    /// <summary>
    /// Represents an object that combines the collection of <see cref="IReadableKeyedCollection{TKey,TValue}"/> 
    /// with the unsorted characteristics of the <see cref="IRangeCollection{TRangeStart,TRangeEnd,TRangeItem,TRangeValue}"/>
    /// </summary>
    public interface IRangeKeyedCollection<TKey, TData> : IKeyedCollection<TKey, TData>
    {
        /// <summary>
        /// Given a collection of keys, it will get the keys and their values that exist in this dictionary
        /// </summary>
        IDictionary<TKey, TData> GetMany(IEnumerable<TKey> keys, out IEnumerable<TKey> missingKeys);

        /// <summary>
        /// Remove an entire range between <paramref name="start"/> and <paramref name="end"/>
        /// </summary>
        /// <param name="start">Lower bound, inclusive</param>
        /// <param name="end">Upper bound, exclusive</param>
        void RemoveRange(TKey start, TKey end);

        /// <summary>
        /// Sets all elements between <paramref name="start"/> and <paramref name="end"/> to the specified <paramref name="item"/>.  
        /// <para>Any existing elements within the range will be overwritten</para>
        /// </summary>
        /// <param name="start">Lower bound, inclusive</param>
        /// <param name="end">Upper bound, exclusive</param>
        /// <param name="item"></param>
        void SetRange(TKey start, TKey end, TData item);

        /// <summary>
        /// Retrieve the data set by the respective range, where the <paramref name="rangeElement"/> is within the range and <para>NOT</para> the start/end of the range.
        /// <para>Gets will throw an exception if this index is not within the collection (or partially within the collection)</para>
        /// <para>Sets will overwrite all values between <paramref name="rangeElement"/> the closest start/end points of the range</para>
        /// </summary>
        TData this[TKey rangeElement] { get; set; }

        /// <summary>
        /// The list of sequential ranges that have been defined
        /// </summary>
        IEnumerable<(TKey, TKey)> Ranges { get; }
        /// <summary>
        /// Returns a separate IRangeKeyedCollection. Bounds are lower inclusive, upper exclusive:
        /// SetRange(10, 20, x) then RemoveRange(15, 20) leaves keys 10 to 14 holding x. Except
        /// keeps only what lies outside the ranges of other; Intersect keeps only what lies inside
        /// them.
        /// </summary>
        IRangeKeyedCollection<TKey, TData> Clone();
        /// <summary>
        /// Opting not to use default({TData}) because it means null within the context of the <see cref="IRangeKeyedCollection{TStart,TData}"/>.
        /// </summary>
        TKey FirstWithValueOrDefault(TData value);
        /// <summary>
        /// Opting not to use default({TData}) because it means null within the context of the <see cref="IRangeKeyedCollection{TStart,TData}"/>.
        /// </summary>
        TKey LastWithValueOrDefault(TData value);
        /// <summary>
        /// Enumerates all of the ranges in <paramref name="other"/> and removes the subset defined by that range
        /// </summary>
        IRangeKeyedCollection<TKey, TData> Except(IRangeKeyedCollection<TKey, TData> other);
        /// <summary>
        /// Enumerates all of the ranges in <paramref name="other"/> and removes all ranges including and excluding (except) the subset defined by that range
        /// </summary>
        IRangeKeyedCollection<TKey, TData> Intersect(IRangeKeyedCollection<TKey, TData> other);
    }
}
