/*
 * Steps values of T forward and backward and counts the values between two of them, inclusive.
 * Default picks an implementation from T: a settable override first, then T's own IIterableCount
 * or IIterable members, then one of the private singletons for the eight integer primitives. Any
 * other T is rejected with NotSupportedException. The base class delegates each step to T's Next
 * and Previous methods and counts by walking. CountingIterator keeps that stepping but counts
 * through IterationCountTo.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;

namespace LorneLix
{
    public class Iterator<T> : IIterator<T>
    {
        /// <summary>
        /// Static fields of a generic class are separate for each closed T, so an override set for
        /// Iterator&lt;int&gt; does not affect Iterator&lt;long&gt;.
        /// </summary>
        private static IIterator<T> _defaultIterator = null;
        public static IIterator<T> Default
        {
            get
            {
                // Without an override, each read selects again; for IIterable types this builds a
                // new Iterator<T> every time.
                if (_defaultIterator != null)
                    return _defaultIterator;
                // This is checked before IIterable. CountingIterator derives from Iterator<T>, so
                // building it also runs the base constructor, which requires IIterable<T> too.
                if (typeof(IIterableCount<T>).IsAssignableFrom(typeof(T)))
                    return CountingIterator.Instance;
                if (typeof(IIterable<T>).IsAssignableFrom(typeof(T)))
                    return new Iterator<T>();
                if (typeof(T) == typeof(byte))
                    return (IIterator<T>)ByteIterator.Instance;
                if (typeof(T) == typeof(sbyte))
                    return (IIterator<T>)SignedByteIterator.Instance;
                if (typeof(T) == typeof(short))
                    return (IIterator<T>)ShortIterator.Instance;
                if (typeof(T) == typeof(ushort))
                    return (IIterator<T>)UshortIterator.Instance;
                if (typeof(T) == typeof(int))
                    return (IIterator<T>)IntIterator.Instance;
                if (typeof(T) == typeof(uint))
                    return (IIterator<T>)UIntIterator.Instance;
                if (typeof(T) == typeof(long))
                    return (IIterator<T>)LongIterator.Instance;
                if (typeof(T) == typeof(ulong))
                    return (IIterator<T>)ULongIterator.Instance;

                throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "Type does not implement {0}", typeof(IIterable<T>).Name));
            }
            set { _defaultIterator = value; }
        }

        /// <summary>
        /// Private, so instances come only from Default and from the nested CountingIterator. The
        /// check rejects any T that cannot be cast to IIterable&lt;T&gt; in GetNext.
        /// </summary>
        private Iterator()
        {
            if (!typeof(IIterable<T>).IsAssignableFrom(typeof(T)))
                throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "Type does not implement {0}", typeof(IIterable<T>).Name));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public T GetNext(T current) => ((IIterable<T>)current).Next();

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public T GetPrevious(T current) => ((IIterable<T>)current).Previous();

        /// <summary>
        /// Counts inclusively and walks in whichever direction reaches end. For example, start 2
        /// and end 5 yields 3 and 4 before reaching 5, which gives 2 + 2 = 4 values: 2, 3, 4 and 5.
        /// Equal bounds give 1. The walk stops only on a value that compares not less than end (or
        /// not greater, going down). Ordering comes from Comparer&lt;T&gt;.Default, not from the
        /// iterator.
        /// </summary>
        public virtual int GetCountBetween(T start, T end)
        {
            var comparer = Comparer<T>.Default;

            var compareResult = comparer.Compare(start, end);
            if (compareResult == 0)
                return 1;

            //Direction is move in a positive direction toward end
            if (compareResult < 0)
                return this
                    .NextAsEnumerable(start)
                    .TakeWhile(i => comparer.Compare(i, end) < 0) //Take while current is less than end
                    .Count() + 2; //Add 2 to count since we start two off

            //Direction is move in a negative direction toward end
            return this
                .PreviousAsEnumerable(start)
                .TakeWhile(i => comparer.Compare(i, end) > 0)
                .Count() + 2;
        }

        /// <summary>
        /// The integer iterators below count with arithmetic instead of walking. Math.Abs makes the
        /// order of start and end irrelevant; for example, 7 and 3 give 4 + 1 = 5.
        /// </summary>
        private class ByteIterator : IIterator<byte>
        {
            private ByteIterator()
            {
            }

            /// <summary>
            /// The byte operands are promoted to int, so end below start gives a negative
            /// difference that Abs then flips.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public int GetCountBetween(byte start, byte end) => Math.Abs(end - start) + 1;

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public byte GetNext(byte current) => current = (byte)(current + 1);

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public byte GetPrevious(byte current) => current = (byte)(current - 1);

            public static ByteIterator Instance = new ByteIterator();
        }

        private class SignedByteIterator : IIterator<sbyte>
        {
            private SignedByteIterator()
            {
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public int GetCountBetween(sbyte start, sbyte end) => Math.Abs(end - start) + 1;

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public sbyte GetNext(sbyte current) => current = (sbyte)(current + 1);

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public sbyte GetPrevious(sbyte current) => current = (sbyte)(current - 1);

            public static SignedByteIterator Instance = new SignedByteIterator();
        }

        private class ShortIterator : IIterator<short>
        {
            private ShortIterator()
            {
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public int GetCountBetween(short start, short end) => Math.Abs(end - start) + 1;

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public short GetNext(short current) => current = (short)(current + 1);

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public short GetPrevious(short current) => current = (short)(current - 1);

            public static ShortIterator Instance = new ShortIterator();
        }

        private class UshortIterator : IIterator<ushort>
        {
            private UshortIterator()
            {
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public int GetCountBetween(ushort start, ushort end) => Math.Abs(end - start) + 1;

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public ushort GetNext(ushort current) => current = (ushort)(current + 1);

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public ushort GetPrevious(ushort current) => current = (ushort)(current - 1);

            public static UshortIterator Instance = new UshortIterator();
        }

        private class IntIterator : IIterator<int>
        {
            private IntIterator()
            {
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public int GetCountBetween(int start, int end) => Math.Abs(end - start) + 1;

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public int GetNext(int current) => current = (current + 1);

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public int GetPrevious(int current) => current = (current - 1);

            public static IntIterator Instance = new IntIterator();
        }

        private class UIntIterator : IIterator<uint>
        {
            private UIntIterator()
            {
            }

            /// <summary>
            /// Both values are widened to long before subtracting, so end below start stays
            /// negative instead of wrapping as a uint. For example, 5 and 2 give -3, and the result
            /// is 4.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public int GetCountBetween(uint start, uint end) => (int)Math.Abs((long)end - (long)start) + 1;

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public uint GetNext(uint current) => current = (current + 1);

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public uint GetPrevious(uint current) => current = (current - 1);

            public static UIntIterator Instance = new UIntIterator();
        }

        private class LongIterator : IIterator<long>
        {
            private LongIterator()
            {
            }

            /// <summary>
            /// The difference is taken in long, then made positive and cast to int.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public int GetCountBetween(long start, long end) => (int)Math.Abs(end - start) + 1;

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public long GetNext(long current) => current = (current + 1);

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public long GetPrevious(long current) => current = (current - 1);

            public static LongIterator Instance = new LongIterator();
        }

        private class ULongIterator : IIterator<ulong>
        {
            private ULongIterator()
            {
            }

            /// <summary>
            /// Subtracting as double lets end below start go negative, which ulong arithmetic
            /// cannot.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public int GetCountBetween(ulong start, ulong end) => (int)Math.Abs((double)end - (double)start) + 1;

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public ulong GetNext(ulong current) => current = (current + 1);

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public ulong GetPrevious(ulong current) => current = (current - 1);

            public static ULongIterator Instance = new ULongIterator();
        }

        /// <summary>
        /// Keeps the base class's stepping through IIterable and replaces only the count, which T
        /// computes itself instead of walking.
        /// </summary>
        private class CountingIterator : Iterator<T>
        {
            private CountingIterator()
            {
                if (!typeof(IIterableCount<T>).IsAssignableFrom(typeof(T)))
                    throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "Type does not implement {0}", typeof(IIterableCount<T>).Name));
            }

            /// <summary>
            /// IterationCountTo may return a signed step count; Abs plus 1 turns it into an
            /// inclusive count in either direction.
            /// </summary>
            public override int GetCountBetween(T start, T end) => Math.Abs(((IIterableCount<T>)start).IterationCountTo(end)) + 1;

            // Without a static constructor the runtime may build Instance before first use, for a T
            // that is no IIterableCount, where the constructor above throws.
            static CountingIterator() { }

            /// <summary>
            /// Built on first use of the class, which happens only through Default's IIterableCount
            /// branch.
            /// </summary>
            public static CountingIterator Instance = new CountingIterator();
        }
    }
}
