using System;
using LorneLix.Comparers;

namespace LorneLix
{
    /// <summary>
    /// Declares GetHashCode explicitly, so that implementers are expected to provide it.
    /// </summary>
    public interface IHashable<T>
    {
        /// <summary>
        /// Redeclaring it with new forces implementers to provide a hash consistent with their
        /// equality instead of relying on the inherited one.
        /// </summary>
        new int GetHashCode();
    }

    public interface IIterableCount<in T>
    {
        /// <summary>
        /// Number of iteration steps from this value to other.
        /// </summary>
        int IterationCountTo(T other);
    }

    /// <summary>
    /// The base type of iterable object sets, which allows (a) The retrieval of an initial Item, and (b) multiple ways of enumeration of the items
    /// </summary>
    public interface IIterable<out T>
    {
        /// <summary>
        /// The starting item, from which iteration will begin
        /// </summary>
        T Next();
        T Previous();
    }

    public interface IIterator<T>
    {
        /// <summary>
        /// Steps one item forward from current.
        /// </summary>
        T GetNext(T current);
        T GetPrevious(T current);

        /// <summary>
        /// Number of steps from start to end.
        /// </summary>
        int GetCountBetween(T start, T end);

    }
    public interface IRangeValue<TRangeItem, out TValue> : IRange<TRangeItem>
    {
        TValue Value { get; }
    }

    /// <summary>
    /// Compares against whole ranges and single items; Contains and Overlaps take either form.
    /// </summary>
    public interface IRange<T> : IComparable<IRange<T>>, IComparable<T>, IEquatable<IRange<T>>
    {
        T Start { get; }
        T End { get; }
        bool Contains(T other);
        bool Contains(IRange<T> other);
        bool Overlaps(IRange<T> other);
    }


    /// <summary>
    /// Extracted to an interface for Testing
    /// </summary>
    public interface ISystemClock
    {
        /// <summary>
        /// Local time, with its offset.
        /// </summary>
        DateTimeOffset Now { get; }
        DateTimeOffset UtcNow { get; }
    }
}
