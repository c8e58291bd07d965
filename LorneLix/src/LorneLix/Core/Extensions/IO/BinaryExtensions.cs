/*
 * Extension methods that write and read a compact binary format through BinaryWriter and
 * BinaryReader. Collections are written as a variable-length count followed by each item through a
 * caller-supplied delegate, optionally grouped into runs of repeated values, and are read back
 * through matching reader delegates. Integers are stored seven bits per byte with a continuation
 * flag: signed ones after zig-zag mapping, nullable ones with a null flag in the first byte. The
 * stream carries no type tags, so every value must be read with the Read method that pairs with
 * its Write, in the same order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using LorneLix.Core.Enumerable;
using LorneLix.Core.Extensions;

namespace LorneLix.Core.Extensions.IO
{
    public static class BinaryExtensions
    {
        #region NULLABLE CONSTANTS
        /// <summary>
        /// Bit 6 of the first byte of a nullable integer marks null; a null value is written as
        /// this single byte, 0x40.
        /// </summary>
        private const byte _isNullBit = 1 << 6;
        /// <summary>
        /// The mask 0xBF clears the null flag from the first byte of a non-null value while keeping
        /// the continuation bit and the six low data bits.
        /// </summary>
        private const byte _isNullDataMask7BitInt = 0xFF ^ _isNullBit;
        #endregion


        /// <summary>
        /// Set on every byte of an encoded integer except the last.
        /// </summary>
        private const byte _moreBytesBit = 1 << 7;
        private const byte _dataMask7BitInt = (1 << 7) - 1;
        /// <summary>
        /// A nullable integer's first byte holds only six data bits because bit 6 is the null flag;
        /// later bytes carry seven.
        /// </summary>
        private const byte _nullableDataMask = (1 << 6) - 1;


        #region PRIMITIVE TYPES


        /// <summary>
        /// Collection lengths use the unsigned seven-bit form, so counts up to 127 take one byte.
        /// </summary>
        private static void WriteCollectionLength(this BinaryWriter binaryWriter, uint value) => binaryWriter.WriteVariableLengthEncoded(in value);
        private static uint ReadCollectionLength(this BinaryReader binaryReader) => binaryReader.ReadVariableLengthEncodedUInt();
        

        public static void WriteStrings(this BinaryWriter binaryWriter, IEnumerable<string> items, int count) => binaryWriter.WriteEnumerable(items, count, _writeString);
        public static void WriteStrings(this BinaryWriter binaryWriter, ICollection<string> items) => binaryWriter.WriteCollection(items, _writeString);
        public static void WriteStrings(this BinaryWriter binaryWriter, ReadOnlySpan<string> items) => binaryWriter.WriteSpan(items, _writeString);
        /// <summary>
        /// Uses BinaryWriter's own length-prefixed string encoding, which ReadString reverses.
        /// </summary>
        public static Action<BinaryWriter, string> _writeString = (bw, s) => bw.Write(s);

        public static void WriteUInts(this BinaryWriter binaryWriter ,ICollection<uint> items) => binaryWriter.WriteCollection(items, _writeUInt);
        public static void WriteUInts(this BinaryWriter binaryWriter, ReadOnlySpan<uint> items) => binaryWriter.WriteSpan(items, _writeUInt);
        public static Action<BinaryWriter, uint> _writeUInt = (bw, i) => bw.Write(i);

        /// <summary>
        /// Writes the count first and then each item in enumeration order; the stored count matches
        /// the items written only if the collection does not change during the call.
        /// </summary>
        public static void WriteCollection<T>(this BinaryWriter binaryWriter, ICollection<T> items, Action<BinaryWriter, T> writeSingleItem)
        {
            binaryWriter.WriteCollectionLength((uint)items.Count());

            foreach (T item in items)
            {
                writeSingleItem(binaryWriter, item);
            }
        }

        public static void WriteSpan<T>(this BinaryWriter binaryWriter, ReadOnlySpan<T> items, Action<BinaryWriter, T> writeSingleItem)
        {
            binaryWriter.WriteCollectionLength((uint)items.Length);

            for (int i = 0; i < items.Length; i++)
            {
                writeSingleItem(binaryWriter, items[i]);
            }
        }

        /// <summary>
        /// Run-length variant: after the total item count, each run of adjacent items the comparer
        /// treats as equal is written as its run length followed by one copy of the value. For
        /// example, [5, 5, 5, 7] becomes 4, then 3 and 5, then 1 and 7. Non-adjacent equal items
        /// start separate runs, and an empty span writes only the count 0.
        /// </summary>
        public static void WriteSpanWithRepeatValueEncoding<T>(this BinaryWriter binaryWriter, ReadOnlySpan<T> items, Action<BinaryWriter, T> writeSingleItem, IEqualityComparer<T> equalityComparer)
        {
            binaryWriter.WriteCollectionLength((uint)items.Length);

            void write(T value, uint repeats)
            {
                binaryWriter.WriteCollectionLength(repeats);
                writeSingleItem(binaryWriter, value);
            }

            if (items.Length > 0) 
            {
                T last = items[0];
                uint repeatCount = 1;

                for (int i = 1; i < items.Length; i++)
                {
                    T item = items[i];
                    
                    // Each item is compared with the first item of the current run, since last is
                    // only reassigned when a new run starts.
                    if (equalityComparer.Equals(item, last))
                    {
                        repeatCount++;
                        continue;
                    }

                    write(last, repeatCount);

                    last = item;
                    repeatCount = 1;
                }
                
                // The loop writes a run only when a different item appears, so the final run is
                // written here.
                write(last, repeatCount);
            }
        }


        public static void WriteUIntEnumerable(this BinaryWriter binaryWriter, IEnumerable<uint> items, int count) => binaryWriter.WriteEnumerable(items, count, _writeUInt);

        /// <summary>
        /// The count is written before anything is enumerated, and enumeration stops once count
        /// items are written, so a longer or endless sequence is cut off without being pulled
        /// further. A shorter sequence throws InvalidOperationException after the count and its
        /// items are already on the stream.
        /// </summary>
        public static void WriteEnumerable<T>(this BinaryWriter binaryWriter, IEnumerable<T> items, int count, Action<BinaryWriter, T> writeSingleItem)
        {
            binaryWriter.WriteCollectionLength((uint)count);

            int itemsRemaining = count;

            // With count 0 the sequence is never enumerated.
            if (count == 0)
            {
                return;
            }

            foreach (T item in items)
            {
                writeSingleItem(binaryWriter, item);
                itemsRemaining--;

                if (itemsRemaining == 0)
                {
                    break;
                }
            }

            if (itemsRemaining > 0)
            {
                throw new InvalidOperationException($"Expected to write {count} items but only found {count - itemsRemaining}");
            }
        }


        public static IEnumerable<string> ReadStringEnumerable(this BinaryReader binaryReader) => binaryReader.ReadEnumerable(_readString);
        /// <summary>
        /// ReadArray returns an array, which converts implicitly to the returned span.
        /// </summary>
        public static Span<string> ReadStrings(this BinaryReader binaryReader) => binaryReader.ReadArray(_readString);
        private static readonly Func<BinaryReader, string> _readString = br => br.ReadString();

        public static IEnumerable<uint> ReadUIntEnumerable(this BinaryReader binaryReader) => binaryReader.ReadEnumerable(_readUint);
        public static Span<uint> ReadUInts(this BinaryReader binaryReader) => binaryReader.ReadArray(_readUint);
        private static readonly Func<BinaryReader, uint> _readUint = bw => bw.ReadUInt32();

        /// <summary>
        /// Iterator method: nothing, not even the count, is read until enumeration begins, and
        /// enumerating again reads further from the stream. Reading anything else from the same
        /// reader before the sequence is fully enumerated misaligns both.
        /// </summary>
        public static IEnumerable<T> ReadEnumerable<T>(this BinaryReader binaryReader, Func<BinaryReader, T> readSingleItem)
        {
            uint count = binaryReader.ReadCollectionLength();

            for (int i = 0; i < count; i++)
            {
                yield return readSingleItem(binaryReader);
            }
        }

        /// <summary>
        /// Reads count items in order; storage grows as items arrive rather than being reserved
        /// from the stored count.
        /// </summary>
        public static T[] ReadArray<T>(this BinaryReader binaryReader, Func<BinaryReader, T> readSingleItem)
        {
            uint count = binaryReader.ReadCollectionLength();
            var items = new List<T>();

            for (int i = 0; i < count; i++)
            {
                items.Add(readSingleItem(binaryReader));
            }

            return items.ToArray();
        }

        /// <summary>
        /// preProcess receives the count before any item is read and may be null.
        /// </summary>
        public static T[] ReadArray<T>(this BinaryReader binaryReader, Action<uint> preProcess, Func<BinaryReader, T> readSingleItem)
        {
            uint count = binaryReader.ReadCollectionLength();

            preProcess?.Invoke(count);
            var items = new List<T>();

            for (int i = 0; i < count; i++)
            {
                items.Add(readSingleItem(binaryReader));
            }

            return items.ToArray();
        }

        /// <summary>
        /// Reverses WriteSpanWithRepeatValueEncoding: reads the total count, then run length and
        /// value pairs until that many items exist, so 4, 3, 5, 1, 7 yields [5, 5, 5, 7]. Each run
        /// repeats the one value read, so for reference types the items of a run share an instance.
        /// </summary>
        public static T[] ReadArrayWithRepeatValueEncoding<T>(this BinaryReader binaryReader, Func<BinaryReader, T> readSingleItem)
        {
            uint count = binaryReader.ReadCollectionLength();

            var items = new List<T>();

            var i = 0;

            while (i < count)
            {
                uint repeatValues = binaryReader.ReadCollectionLength();
                T value = readSingleItem(binaryReader);

                // Computed as long so a huge run length cannot wrap around; a run that would pass
                // the total count raises FormatException. A run length of 0 adds nothing, and the
                // next pair is read.
                long repeat = i + repeatValues;

                if (repeat > count)
                {
                    throw new FormatException("Repeat count exceeds collection length");
                }

                while (i < repeat)
                {
                    items.Add(value);
                    i++;
                }
            }

            return items.ToArray();
        }
        /// <summary>
        /// processSingleItem is called count times and must consume exactly one item from the
        /// reader each time.
        /// </summary>
        public static void ProcessCollection(this BinaryReader binaryReader, Action<BinaryReader> processSingleItem)
        {
            uint count = binaryReader.ReadCollectionLength();

            for (int i = 0; i < count; i++)
            {
                processSingleItem(binaryReader);
            }
        }

        /// <summary>
        /// preProcess gets the count before any item and postProcess runs after the last one;
        /// either may be null.
        /// </summary>
        public static void ProcessCollection(this BinaryReader binaryReader, Action<uint> preProcess, Action<BinaryReader> processSingleItem, Action postProcess = null)
        {
            uint count = binaryReader.ReadCollectionLength();

            preProcess?.Invoke(count);

            for (int i = 0; i < count; i++)
            {
                processSingleItem(binaryReader);
            }

            postProcess?.Invoke();
        }

        #endregion



        #region INTEGERS & NULLABLE INTEGERS

        #region Write

        /// <summary>
        /// The value is zig-zag mapped to an unsigned one first, so small negative numbers still
        /// take one byte.
        /// </summary>
        public static void WriteVariableLengthEncoded(this BinaryWriter binaryWriter, in short value)
        {
            ushort zigzagValue = ZigZagEncode(in value);
            binaryWriter.WriteVariableLengthEncoded(in zigzagValue);
        }

        /// <summary>
        /// Emits seven bits per byte, least significant group first, setting bit 7 while more bits
        /// remain; the byte cast drops the higher bits still to be written. For example, 300 is
        /// written as 0xAC then 0x02. A ushort takes at most three bytes.
        /// </summary>
        public static void WriteVariableLengthEncoded(this BinaryWriter binaryWriter, in ushort value)
        {
            uint writeValue = value;

            while (writeValue >= _moreBytesBit)
            {
                binaryWriter.Write((byte)(writeValue | _moreBytesBit));
                writeValue >>= 7;
            }

            binaryWriter.Write((byte)writeValue);
        }

        public static void WriteVariableLengthEncoded(this BinaryWriter binaryWriter, in int value)
        {
            uint zigzagValue = ZigZagEncode(in value);
            binaryWriter.WriteVariableLengthEncoded(in zigzagValue);
        }

        /// <summary>
        /// Same scheme as the ushort overload; a uint takes at most five bytes, and every
        /// collection count prefix uses it.
        /// </summary>
        public static void WriteVariableLengthEncoded(this BinaryWriter binaryWriter, in uint value)
        {
            uint writeValue = value;

            while (writeValue >= _moreBytesBit)
            {
                binaryWriter.Write((byte)(writeValue | _moreBytesBit));
                writeValue >>= 7;
            }

            binaryWriter.Write((byte)writeValue);
        }

        public static void WriteVariableLengthEncoded(this BinaryWriter binaryWriter, in long value)
        {
            ulong zigzagValue = ZigZagEncode(in value);
            binaryWriter.WriteVariableLengthEncoded(in zigzagValue);
        }

        /// <summary>
        /// Same scheme; a ulong takes at most ten bytes.
        /// </summary>
        public static void WriteVariableLengthEncoded(this BinaryWriter binaryWriter, in ulong value)
        {
            ulong writeValue = value;

            while (writeValue >= _moreBytesBit)
            {
                binaryWriter.Write((byte)(writeValue | _moreBytesBit));
                writeValue >>= 7;
            }

            binaryWriter.Write((byte)writeValue);
        }

        /// <summary>
        /// A null value is the single byte 0x40; otherwise the zig-zag mapped value is written in
        /// the nullable layout.
        /// </summary>
        public static void WriteVariableLengthEncoded(this BinaryWriter binaryWriter, in short? value)
        {
            if (value == null)
            {
                binaryWriter.Write(_isNullBit);
                return;
            }

            ushort zigzagValue = ZigZagEncode(value.Value);
            WriteVariableLengthEncodedNullableValue(binaryWriter, ref zigzagValue);
        }

        public static void WriteVariableLengthEncoded(this BinaryWriter binaryWriter, in ushort? value)
        {
            if (value == null)
            {
                binaryWriter.Write(_isNullBit);
                return;
            }
            ushort writeValue = value.Value;
            WriteVariableLengthEncodedNullableValue(binaryWriter, ref writeValue);
        }

        public static void WriteVariableLengthEncoded(this BinaryWriter binaryWriter, in int? value)
        {
            if (value == null)
            {
                binaryWriter.Write(_isNullBit);
                return;
            }
            uint zigzagValue = ZigZagEncode(value.Value);
            WriteVariableLengthEncodedNullableValue(binaryWriter, ref zigzagValue);
        }

        public static void WriteVariableLengthEncoded(this BinaryWriter binaryWriter, in uint? value)
        {
            if (value == null)
            {
                binaryWriter.Write(_isNullBit);
                return;
            }
            uint writeValue = value.Value;
            WriteVariableLengthEncodedNullableValue(binaryWriter, ref writeValue);
        }

        public static void WriteVariableLengthEncoded(this BinaryWriter binaryWriter, in long? value)
        {
            if (value == null)
            {
                binaryWriter.Write(_isNullBit);
                return;
            }

            ulong zigzagValue = ZigZagEncode(value.Value);
            WriteVariableLengthEncodedNullableValue(binaryWriter, ref zigzagValue);
        }

        public static void WriteVariableLengthEncoded(this BinaryWriter binaryWriter, in ulong? value)
        {
            if (value == null)
            {
                binaryWriter.Write(_isNullBit);
                return;
            }
            ulong writeValue = value.Value;
            WriteVariableLengthEncodedNullableValue(binaryWriter, ref writeValue);
        }

        /// <summary>
        /// Nullable layout: values below 64 fit in one byte with bits 6 and 7 clear. A larger value
        /// puts its low six bits in the first byte, with bit 7 set and bit 6 cleared by the mask,
        /// then continues in plain seven-bit groups. For example, 100 is written as 0xA4 then 0x01.
        /// </summary>
        private static void WriteVariableLengthEncodedNullableValue(BinaryWriter binaryWriter, ref ushort v)
        {
            if (v < _isNullBit)
            {
                binaryWriter.Write((byte)v);
                return;
            }

            binaryWriter.Write((byte)((v | _moreBytesBit) & _isNullDataMask7BitInt));

            // Shifts by six because the first byte held only six data bits.
            v = (ushort)(v >> 6);

            while (v >= _moreBytesBit)
            {
                binaryWriter.Write((byte)(v | _moreBytesBit));
                v >>= 7;
            }

            binaryWriter.Write((byte)v);
        }

        /// <summary>
        /// Same layout for 32-bit values.
        /// </summary>
        private static void WriteVariableLengthEncodedNullableValue(BinaryWriter binaryWriter, ref uint v)
        {
            if (v < _isNullBit)
            {
                binaryWriter.Write((byte)v);
                return;
            }

            binaryWriter.Write((byte)((v | _moreBytesBit) & _isNullDataMask7BitInt));

            v >>= 6;

            while (v >= _moreBytesBit)
            {
                binaryWriter.Write((byte)(v | _moreBytesBit));
                v >>= 7;
            }

            binaryWriter.Write((byte)v);
        }

        /// <summary>
        /// Same layout for 64-bit values.
        /// </summary>
        private static void WriteVariableLengthEncodedNullableValue(BinaryWriter binaryWriter, ref ulong v)
        {
            if (v < _isNullBit)
            {
                binaryWriter.Write((byte)(v & _nullableDataMask));
                return;
            }

            binaryWriter.Write((byte)((v | _moreBytesBit) & _isNullDataMask7BitInt));

            v >>= 6;

            while (v >= _moreBytesBit)
            {
                binaryWriter.Write((byte)(v | _moreBytesBit));
                v >>= 7;
            }

            binaryWriter.Write((byte)v);
        }
        #endregion

        #region Read

        #region INT16s

        #region NON NULLABLE VALUES
        public static short ReadVariableLengthEncodedShort(this BinaryReader binaryReader)
        {
            ushort zigZagEncoded = binaryReader.ReadVariableLengthEncodedUShort();
            return ZigZagDecode(in zigZagEncoded);
        }

        /// <summary>
        /// Inverse of the ushort writer: each byte's low seven bits go in at shifts 0, 7 and 14,
        /// stopping at the first byte with bit 7 clear, so 0xAC 0x02 gives 300. Bits beyond 16 in
        /// the third group are dropped by the cast, and a third byte that still has bit 7 set
        /// raises FormatException.
        /// </summary>
        public static ushort ReadVariableLengthEncodedUShort(this BinaryReader binaryReader)
        {
            byte readValue = binaryReader.ReadByte();

            ushort actualValue = (ushort)(readValue & _dataMask7BitInt);

            if ((readValue & _moreBytesBit) == 0)
            {
                return actualValue;
            }

            readValue = binaryReader.ReadByte();

            actualValue |= (ushort)((readValue & _dataMask7BitInt) << 7);

            if ((readValue & _moreBytesBit) == 0)
            {
                return actualValue;
            }

            readValue = binaryReader.ReadByte();

            actualValue |= (ushort)((readValue & _dataMask7BitInt) << 14);

            if ((readValue & _moreBytesBit) == 0)
            {
                return actualValue;
            }

            throw new FormatException("Bad 7 Bit Int16");
        }
        #endregion NON NULLABLE VALUES

        #region NULLABLE VALUES
        /// <summary>
        /// A null read stays null; any other value is zig-zag decoded.
        /// </summary>
        public static short? ReadVariableLengthEncodedNullableShort(this BinaryReader binaryReader) =>
            binaryReader.ReadVariableLengthEncodedNullableUShort() is ushort zigZagEncoded ? ZigZagDecode(in zigZagEncoded) : (short?)null;

        /// <summary>
        /// Any first byte with bit 6 set reads as null, and no further bytes are consumed.
        /// Otherwise the first byte contributes six bits and later groups go in at shifts 6 and 13,
        /// so 0xA4 0x01 gives 36 + 64 = 100.
        /// </summary>
        public static ushort? ReadVariableLengthEncodedNullableUShort(this BinaryReader binaryReader)
        {
            byte readValue = binaryReader.ReadByte();

            if ((readValue & _isNullBit) != 0)
            {
                return null;
            }

            ushort actualValue = (ushort)(readValue & _nullableDataMask);

            if ((readValue & _moreBytesBit) == 0)
            {
                return actualValue;
            }

            readValue = binaryReader.ReadByte();

            actualValue |= (ushort)((readValue & _dataMask7BitInt) << 6);

            if ((readValue & _moreBytesBit) == 0)
            {
                return actualValue;
            }

            readValue = binaryReader.ReadByte();

            actualValue |= (ushort)((readValue & _dataMask7BitInt) << 13);

            if ((readValue & _moreBytesBit) == 0)
            {
                return actualValue;
            }

            throw new FormatException("Bad 7 Bit Int16");
        }
        #endregion NULLABLE VALUES

        #endregion 

        #region INT32s

        #region NON NULLABLE VALUES
        public static int ReadVariableLengthEncodedInt(this BinaryReader binaryReader)
        {
            uint zigZagEncoded = binaryReader.ReadVariableLengthEncodedUInt();
            return ZigZagDecode(in zigZagEncoded);
        }

        /// <summary>
        /// Up to five groups at shifts 0 to 28; only the low four bits of the fifth group fit in a
        /// uint, and the rest are shifted out. A fifth byte with bit 7 set raises FormatException.
        /// </summary>
        public static uint ReadVariableLengthEncodedUInt(this BinaryReader binaryReader)
        {
            byte readValue = binaryReader.ReadByte();

            uint actualValue = (uint)(readValue & _dataMask7BitInt);

            if ((readValue & _moreBytesBit) == 0)
            {
                return actualValue;
            }

            readValue = binaryReader.ReadByte();

            actualValue |= (uint)(readValue & _dataMask7BitInt) << 7;

            if ((readValue & _moreBytesBit) == 0)
            {
                return actualValue;
            }

            readValue = binaryReader.ReadByte();

            actualValue |= (uint)(readValue & _dataMask7BitInt) << 14;

            if ((readValue & _moreBytesBit) == 0)
            {
                return actualValue;
            }

            readValue = binaryReader.ReadByte();

            actualValue |= (uint)(readValue & _dataMask7BitInt) << 21;

            if ((readValue & _moreBytesBit) == 0)
            {
                return actualValue;
            }

            readValue = binaryReader.ReadByte();

            actualValue |= (uint)(readValue & _dataMask7BitInt) << 28;

            if ((readValue & _moreBytesBit) == 0)
            {
                return actualValue;
            }

            throw new FormatException("Bad 7 Bit Int32");
        }
        #endregion NON NULLABLE VALUES

        #region NULLABLE VALUES
        public static int? ReadVariableLengthEncodedNullableInt(this BinaryReader binaryReader) =>
            binaryReader.ReadVariableLengthEncodedNullableUInt() is uint zigZagEncoded ? ZigZagDecode(in zigZagEncoded) : (int?)null;

        /// <summary>
        /// Nullable 32-bit form: after the six-bit first byte, groups go in at shifts 6, 13, 20 and
        /// 27, for at most five bytes.
        /// </summary>
        public static uint? ReadVariableLengthEncodedNullableUInt(this BinaryReader binaryReader)
        {
            byte readValue = binaryReader.ReadByte();

            if ((readValue & _isNullBit) != 0)
            {
                return null;
            }

            uint actualValue = (uint)(readValue & _nullableDataMask);

            if ((readValue & _moreBytesBit) == 0)
            {
                return actualValue;
            }

            readValue = binaryReader.ReadByte();

            actualValue |= (uint)(readValue & _dataMask7BitInt) << 6;

            if ((readValue & _moreBytesBit) == 0)
            {
                return actualValue;
            }

            readValue = binaryReader.ReadByte();

            actualValue |= (uint)(readValue & _dataMask7BitInt) << 13;

            if ((readValue & _moreBytesBit) == 0)
            {
                return actualValue;
            }

            readValue = binaryReader.ReadByte();

            actualValue |= (uint)(readValue & _dataMask7BitInt) << 20;

            if ((readValue & _moreBytesBit) == 0)
            {
                return actualValue;
            }

            readValue = binaryReader.ReadByte();

            actualValue |= (uint)(readValue & _dataMask7BitInt) << 27;

            if ((readValue & _moreBytesBit) == 0)
            {
                return actualValue;
            }

            throw new FormatException("Bad 7 Bit Int32");
        }
        #endregion NULLABLE VALUES

        #endregion

        #region INT64s

        #region NON NULLABLE VALUES
        public static long ReadVariableLengthEncodedLong(this BinaryReader binaryReader)
        {
            ulong zigZagEncoded = binaryReader.ReadVariableLengthEncodedULong();
            return ZigZagDecode(in zigZagEncoded);
        }

        /// <summary>
        /// Up to ten groups; the tenth, at shift 63, contributes only its lowest bit.
        /// </summary>
        public static ulong ReadVariableLengthEncodedULong(this BinaryReader binaryReader)
        {
            byte readValue = binaryReader.ReadByte();

            ulong actualValue = (ulong)(readValue & _dataMask7BitInt);

            if ((readValue & _moreBytesBit) == 0)
            {
                return actualValue;
            }

            readValue = binaryReader.ReadByte();

            actualValue |= (ulong)(readValue & _dataMask7BitInt) << 7;

            if ((readValue & _moreBytesBit) == 0)
            {
                return actualValue;
            }

            readValue = binaryReader.ReadByte();

            actualValue |= (ulong)(readValue & _dataMask7BitInt) << 14;

            if ((readValue & _moreBytesBit) == 0)
            {
                return actualValue;
            }

            readValue = binaryReader.ReadByte();

            actualValue |= (ulong)(readValue & _dataMask7BitInt) << 21;

            if ((readValue & _moreBytesBit) == 0)
            {
                return actualValue;
            }

            readValue = binaryReader.ReadByte();

            actualValue |= (ulong)(readValue & _dataMask7BitInt) << 28;

            if ((readValue & _moreBytesBit) == 0)
            {
                return actualValue;
            }

            readValue = binaryReader.ReadByte();

            actualValue |= (ulong)(readValue & _dataMask7BitInt) << 35;

            if ((readValue & _moreBytesBit) == 0)
            {
                return actualValue;
            }

            readValue = binaryReader.ReadByte();

            actualValue |= (ulong)(readValue & _dataMask7BitInt) << 42;

            if ((readValue & _moreBytesBit) == 0)
            {
                return actualValue;
            }

            readValue = binaryReader.ReadByte();

            actualValue |= (ulong)(readValue & _dataMask7BitInt) << 49;

            if ((readValue & _moreBytesBit) == 0)
            {
                return actualValue;
            }

            readValue = binaryReader.ReadByte();

            actualValue |= (ulong)(readValue & _dataMask7BitInt) << 56;

            if ((readValue & _moreBytesBit) == 0)
            {
                return actualValue;
            }

            readValue = binaryReader.ReadByte();

            actualValue |= (ulong)(readValue & _dataMask7BitInt) << 63;

            if ((readValue & _moreBytesBit) == 0)
            {
                return actualValue;
            }

            throw new FormatException("Bad 7 Bit Int64");
        }
        #endregion NON NULLABLE VALUES

        #region NULLABLE VALUES
        public static long? ReadVariableLengthEncodedNullableLong(this BinaryReader binaryReader) =>
            binaryReader.ReadVariableLengthEncodedNullableULong() is ulong zigZagEncoded ? ZigZagDecode(in zigZagEncoded) : (long?)null;

        /// <summary>
        /// Nullable 64-bit form: after the six-bit first byte, groups go in at shifts 6 to 62 in
        /// steps of seven, so the tenth byte contributes two bits, and a tenth byte with bit 7 set
        /// raises FormatException.
        /// </summary>
        public static ulong? ReadVariableLengthEncodedNullableULong(this BinaryReader binaryReader)
        {
            byte readValue = binaryReader.ReadByte();

            if ((readValue & _isNullBit) != 0)
            {
                return null;
            }

            ulong actualValue = (ulong)(readValue & _nullableDataMask);

            if ((readValue & _moreBytesBit) == 0)
            {
                return actualValue;
            }

            readValue = binaryReader.ReadByte();

            actualValue |= (ulong)(readValue & _dataMask7BitInt) << 6;

            if ((readValue & _moreBytesBit) == 0)
            {
                return actualValue;
            }

            readValue = binaryReader.ReadByte();

            actualValue |= (ulong)(readValue & _dataMask7BitInt) << 13;

            if ((readValue & _moreBytesBit) == 0)
            {
                return actualValue;
            }

            readValue = binaryReader.ReadByte();

            actualValue |= (ulong)(readValue & _dataMask7BitInt) << 20;

            if ((readValue & _moreBytesBit) == 0)
            {
                return actualValue;
            }

            readValue = binaryReader.ReadByte();

            actualValue |= (ulong)(readValue & _dataMask7BitInt) << 27;

            if ((readValue & _moreBytesBit) == 0)
            {
                return actualValue;
            }

            readValue = binaryReader.ReadByte();

            actualValue |= (ulong)(readValue & _dataMask7BitInt) << 34;

            if ((readValue & _moreBytesBit) == 0)
            {
                return actualValue;
            }

            readValue = binaryReader.ReadByte();

            actualValue |= (ulong)(readValue & _dataMask7BitInt) << 41;

            if ((readValue & _moreBytesBit) == 0)
            {
                return actualValue;
            }

            readValue = binaryReader.ReadByte();

            actualValue |= (ulong)(readValue & _dataMask7BitInt) << 48;

            if ((readValue & _moreBytesBit) == 0)
            {
                return actualValue;
            }

            readValue = binaryReader.ReadByte();

            actualValue |= (ulong)(readValue & _dataMask7BitInt) << 55;

            if ((readValue & _moreBytesBit) == 0)
            {
                return actualValue;
            }

            readValue = binaryReader.ReadByte();

            actualValue |= (ulong)(readValue & _dataMask7BitInt) << 62;

            if ((readValue & _moreBytesBit) == 0)
            {
                return actualValue;
            }

            throw new FormatException("Bad 7 Bit Int64");
        }

        #endregion NULLABLE VALUES

        #endregion

        #endregion 

        #region Zig Zag Encoding
        /// <summary>
        /// Zig-zag mapping interleaves signs so small magnitudes give small codes: 0, -1, 1 and -2
        /// become 0, 1, 2 and 3. The arithmetic right shift yields all ones for negative input and
        /// zero otherwise, which flips the bits of the doubled value for negatives: -1 gives -2 XOR
        /// -1 = 1.
        /// </summary>
        public static ushort ZigZagEncode(in short value) => (ushort)((value << 1) ^ (value >> 15));
        /// <summary>
        /// Halves the code and flips all bits when its low bit is set: 3 gives 1 XOR -1 = -2.
        /// </summary>
        public static short ZigZagDecode(in ushort value) => (short)((short)(value >> 1) ^ (-(short)(value & 1)));

        public static uint ZigZagEncode(in int value) => (uint)((value << 1) ^ (value >> 31));
        /// <summary>
        /// The unsigned half and the int sign mask combine as long, and the cast keeps the low 32
        /// bits.
        /// </summary>
        public static int ZigZagDecode(in uint value) => (int)((value >> 1) ^ (-(int)(value & 1)));

        /// <summary>
        /// Same mapping on 64 bits; long.MinValue maps to ulong.MaxValue.
        /// </summary>
        public static ulong ZigZagEncode(in long value) => (ulong)((value << 1) ^ (value >> 63));
        public static long ZigZagDecode(in ulong value) => (long)(value >> 1) ^ (-(long)(value & 1));
        #endregion

        #endregion

        #region STRINGS
        /// <summary>
        /// Writes a boolean that is true when a string follows, then writes the string only when
        /// the value is non-null.
        /// </summary>
        public static void WriteNullableString(this BinaryWriter binaryWriter, string value)
        {
            binaryWriter.Write(value != null);

            if (value == null)
            {
                return;
            }

            binaryWriter.Write(value);
        }

        public static string ReadNullableString(this BinaryReader binaryReader)
        {
            // The flag is true when a string follows, as written by WriteNullableString, so true
            // reads the string and false yields null.
            bool isNull = binaryReader.ReadBoolean();

            if (isNull)
            {
                return binaryReader.ReadString();
            }

            return null;
        }
        #endregion STRINGS
    }
}
