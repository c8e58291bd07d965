/*
 * Holds a signed fixed-point number with exactly five decimal places as one long that counts units
 * of 0.00001, so 12.345 is stored as 1234500. Values come in through the checked decimal
 * constructor or the int and long conversions. They go out as decimal, double, text or the raw
 * long, and decimal and text output always carry five places. Equality, ordering, addition and
 * subtraction work directly on the raw longs, which is exact because both sides share one scale.
 * The raw long doubles as the 8-byte little-endian wire form.
 */
using System;
using System.Buffers.Binary;
using System.Diagnostics;

namespace LorneLix.Core.Types
{

    [DebuggerDisplay("{ToString(),nq}")]
    public readonly struct Decimal_18_5 :
            IEquatable<Decimal_18_5>, IEquatable<decimal>,
            IComparable, IComparable<Decimal_18_5>, IComparable<decimal>,
            IFormattable
    {
        private const int MaxScale = 5;
        private const int MaxPrecision = 18;

        /// <summary>
        /// Static initializers run in textual order, so these fields must stay above MaxValue and
        /// MinValue, whose construction reads them.
        /// </summary>
        private static readonly long _scale         = (long) Math.Pow(10, MaxScale);
        /// <summary>
        /// Largest whole part, 10^13 - 1 = 9999999999999: thirteen integer digits beside the five
        /// fractional ones.
        /// </summary>
        private static readonly long _maxLongValue  = (long) Math.Pow(10, MaxPrecision - MaxScale) - 1;
        private static readonly long _minLongValue  = -_maxLongValue;
        /// <summary>
        /// (9999999999999 * 100000 + 99999) / 100000 = 9999999999999.99999, whose raw form is
        /// 999999999999999999.
        /// </summary>
        private static readonly decimal _maxDecimalValue = (_maxLongValue * _scale + _scale - 1) / (decimal) _scale;
        private static readonly decimal _minDecimalValue = -_maxDecimalValue;

        /// <summary>
        /// Built through the checked decimal constructor, so MaxValue holds raw 999999999999999999
        /// and MinValue its negation.
        /// </summary>
        public  static Decimal_18_5 MaxValue = new Decimal_18_5(_maxDecimalValue);
        public  static Decimal_18_5 MinValue = new Decimal_18_5(_minDecimalValue);

        private readonly long _value;

        /// <summary>
        /// Wraps an already scaled long without checks; the conversions, CheckRange, negation and
        /// FromBits use it.
        /// </summary>
        private Decimal_18_5(long value)
        {
            this._value = value;
        }

        public Decimal_18_5(decimal value)
        {
            //convert decimal to int64;
            var bits = decimal.GetBits(value);

            // decimal.GetBits returns the 96-bit integer as three ints, low word first, so a
            // nonzero top word means the unscaled integer needs more than 64 bits.
            if (bits[2] != 0) //third int is 0 for <18 digits
            {
                throw new ArgumentOutOfRangeException(nameof(value), $"value must have precission of {MaxPrecision} or less");
            }
            byte scale = (byte) ((bits[3] >> 16) & 0x7F); //fourth int contains sign flag and scale
            // Scale counts stored digits, not significant ones, so 1.000000m (scale 6) is rejected
            // while 1.00000m is accepted.
            if (scale > MaxScale)
            {
                throw new ArgumentOutOfRangeException($"{nameof(Decimal_18_5)} does not support scale greater than {MaxScale}");
            }

            if (value > _maxDecimalValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value), $"Value must be less than or equal to {_maxDecimalValue}");
            }

            if (value < _minDecimalValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value), $"Value must be greater than or equal to {_minDecimalValue}");
            }

            // With scale at most 5 the product is whole, so the cast drops nothing: 12.345m times
            // 100000 gives 1234500.
            _value = (long) (value * _scale);
        }

        public static implicit operator decimal(Decimal_18_5 a)
        {
            // Decimal keeps its sign apart from an unsigned 96-bit magnitude, so the raw long
            // fills the low and middle words with scale 5; raw 1234500 becomes 12.34500.
            if (a._value >= 0)
                return new decimal((int) a._value, (int) (a._value >> 32), 0, false, MaxScale);

            // A negative raw value is negated so the words carry its magnitude, and the sign flag
            // is set instead.
            return new decimal((int) (a._value * -1), (int) ((a._value * -1) >> 32), 0, true, MaxScale);
        }

        public static explicit operator double(Decimal_18_5 a)
        {
            // Division happens in double, so values with more than about 15 significant digits
            // come back rounded.
            return a._value / (double) _scale;
        }

        public static implicit operator Decimal_18_5(int value)
        {
            // Here the limit 9999999999999 exceeds int.MaxValue, so neither int check can throw.
            if (value > _maxLongValue)
            {
                throw new InvalidCastException($"Value must be less than or equal to {_maxDecimalValue}");
            }

            if (value < _minLongValue)
            {
                throw new InvalidCastException($"Value must be greater than or equal to {_minDecimalValue}");
            }

            // Widening to long before multiplying keeps the product out of int range limits: 7
            // becomes raw 700000.
            return new Decimal_18_5((long) value * _scale);
        }

        public static implicit operator Decimal_18_5(long value)
        {
            // Within ±9999999999999 the product with 100000 stays below 10^18 and fits a long.
            if (value > _maxLongValue)
            {
                throw new InvalidCastException($"Value must be less than or equal to {_maxDecimalValue}");
            }

            if (value < _minLongValue)
            {
                throw new InvalidCastException($"Value must be greater than or equal to {_minDecimalValue}");
            }

            return new Decimal_18_5(value * _scale);
        }

        //Comparisons
        public override bool Equals(object value)
        {
            // Only a boxed Decimal_18_5 matches; a boxed decimal of equal value returns false.
            if (value is Decimal_18_5 number)
                return Equals(number);

            return false;
        }
        public bool Equals(Decimal_18_5 other) => _value == other._value;

        /// <summary>
        /// Compares by numeric value through decimal, so 12.345m equals a stored 12.34500 despite
        /// the different scale.
        /// </summary>
        public bool Equals(decimal other) { return ((decimal) this).Equals(other); }

        public override int GetHashCode()
        {
            // The hash comes from the raw long alone, the same field Equals(Decimal_18_5)
            // compares.
            return HashCodeHelper.ComputeHashCode(_value);
        }
        public int CompareTo(object value)
        {
            // Any instance sorts after null, while a boxed decimal or any other type throws
            // ArgumentException.
            if (value == null)
                return 1;
            if (!(value is Decimal_18_5))
                throw new ArgumentException("Argument must be Decimal_18_5");
            Decimal_18_5 num = (Decimal_18_5) value;
            return this.CompareTo(num);
        }

        public int CompareTo(Decimal_18_5 other)
        {
            return _value.CompareTo(other._value);
        }

        public int CompareTo(decimal other) { return ((decimal) this).CompareTo(other); }

        public static bool operator ==(Decimal_18_5 first, Decimal_18_5 second) => first._value == second._value;

        public static bool operator !=(Decimal_18_5 first, Decimal_18_5 second) => first._value != second._value;

        public static bool operator <(Decimal_18_5 first, Decimal_18_5 second) => first._value < second._value;

        public static bool operator <=(Decimal_18_5 first, Decimal_18_5 second) => first._value <= second._value;

        public static bool operator >(Decimal_18_5 first, Decimal_18_5 second) => first._value > second._value;

        public static bool operator >=(Decimal_18_5 first, Decimal_18_5 second) => first._value >= second._value;

        //Arithmetic
        public static Decimal_18_5 operator +(Decimal_18_5 first, Decimal_18_5 second) => CheckRange(checked(first._value + second._value));

        /// <summary>
        /// checked throws OverflowException if the long itself overflows; CheckRange then applies
        /// the narrower ±999999999999999999 limit.
        /// </summary>
        public static Decimal_18_5 operator -(Decimal_18_5 first, Decimal_18_5 second) => CheckRange(checked(first._value - second._value));

        private static Decimal_18_5 CheckRange(long value)
        {
            // The limits are decimals, so the long is compared as decimal; MaxValue plus raw 1
            // gives 10^18 and throws.
            if (value > _maxDecimalValue * _scale || value < _minDecimalValue * _scale)
            {
                throw new OverflowException($"Value must be between {_minDecimalValue} and {_maxDecimalValue}");
            }

            return new Decimal_18_5(value);
        }

        /// <summary>
        /// The range is symmetric, so negating an in-range value stays in range without CheckRange.
        /// </summary>
        public static Decimal_18_5 operator -(Decimal_18_5 value) => new Decimal_18_5(-value._value);

        /// <summary>
        /// Uses the current culture and keeps five places, so one prints as 1.00000.
        /// </summary>
        public override string ToString() { return ((decimal) this).ToString(); }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            return ((decimal) this).ToString(format, formatProvider);
        }

        public static long GetBits(Decimal_18_5 value)
        {
            return value._value;
        }

        /// <summary>
        /// Takes the raw long as is, with no range check, so it should come from GetBits of this
        /// type.
        /// </summary>
        public static Decimal_18_5 FromBits(long value)
        {
            return new Decimal_18_5(value);
        }
        public static int SerializedSize()
        {
            // Fixed wire size, for sizing buffers given to Serialize and Deserialize.
            return 8;
        }

        public static int Serialize(Decimal_18_5 d, Span<byte> buffer)
        {
            long bits = d._value;
            // The span needs at least 8 bytes, or BinaryPrimitives throws; only those 8 are
            // written, and the return value is that count.
            BinaryPrimitives.WriteInt64LittleEndian(buffer, bits);
            return 8; // size of long
        }

        public static Decimal_18_5 Deserialize(ReadOnlySpan<byte> buffer)
        {
            // Reads the first 8 bytes in the layout Serialize writes and restores the raw value
            // unchecked.
            var bits = BinaryPrimitives.ReadInt64LittleEndian(buffer);
            return Decimal_18_5.FromBits(bits);
        }
    }
}
