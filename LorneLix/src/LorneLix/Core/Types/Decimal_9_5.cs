/*
 * Stores a signed fixed-point number with up to 9 significant digits and exactly 5 after the point
 * as one int holding the number times 100000, so 1234.56789 is kept as 123456789. Values come in
 * through the decimal constructor or the implicit int conversion, which both check range and
 * scale, or through FromBits and Deserialize, which take the raw int as given. Equality, ordering
 * and addition or subtraction work directly on the raw ints, which is valid because every instance
 * shares one scale. Going out, values pass through the implicit decimal conversion, which ToString
 * and the decimal overloads of Equals and CompareTo all reuse.
 */
using System;
using System.Buffers.Binary;
using System.Diagnostics;

namespace LorneLix.Core.Types
{
    [DebuggerDisplay("{ToString(),nq}")]
    public readonly struct Decimal_9_5 : IEquatable<Decimal_9_5>, IEquatable<decimal>, IComparable, IComparable<Decimal_9_5>, IComparable<decimal>, IFormattable
    {
        private const int MaxPrecision = 9;
        private const int MaxScale = 5;
        /// <summary>
        /// 10^5 = 100000, the factor between a number and its stored int.
        /// </summary>
        private static readonly decimal _scale = (decimal)Math.Pow(10, MaxScale);
        /// <summary>
        /// (1000000000 - 1) / 100000 = 9999.99999, the largest number whose raw form, 999999999,
        /// still has nine digits; _minValue mirrors it, so the range is symmetric.
        /// </summary>
        private static readonly decimal _maxValue = ((decimal)Math.Pow(10, MaxPrecision) - 1) / _scale;
        private static readonly decimal _minValue = -_maxValue;

        /// <summary>
        /// These must stay below the private statics: static initializers run in textual order, and
        /// the decimal constructor reads _scale and _maxValue.
        /// </summary>
        public static Decimal_9_5 MaxValue = new Decimal_9_5(_maxValue);
        public static Decimal_9_5 MinValue = new Decimal_9_5(_minValue);

        /// <summary>
        /// Raw value, the number times 100000; the constructors keep it within ±999999999.
        /// </summary>
        private readonly int _value;

        private Decimal_9_5(int value)
        {
            _value = value;
        }
        public Decimal_9_5(decimal value)
        {
            // GetBits returns the 96-bit mantissa as lo, mid and hi, then a flags word; mid and hi
            // being zero means the unscaled digits fit in 32 bits.
            var bits = decimal.GetBits(value);
            if (bits[2] != 0)
                throw new ArgumentOutOfRangeException(nameof(value), $"value must have precission of {MaxPrecision} or less");
            if (bits[1] != 0)
                throw new ArgumentOutOfRangeException(nameof(value), $"value must have precission of {MaxPrecision} or less");

            var exponent = (byte)((bits[3] >> 16) & 0x7F); // 4th int stores exponent in bits 16 - 23
            // Scale is read from the decimal's stored exponent, not from its numeric value, so
            // 1.000000m (scale 6) is rejected even though it equals 1; with scale 5 or less the
            // multiply below always gives a whole number.
            if (exponent > MaxScale)
                throw new ArgumentOutOfRangeException(nameof(value), $"{nameof(Decimal_9_5)} does not support scale greater than {MaxScale}");
            if (value > _maxValue)
                throw new ArgumentOutOfRangeException(nameof(value), $"Value must be less than or equal to {_maxValue}");
            if (value < _minValue)
                throw new ArgumentOutOfRangeException(nameof(value), $"Value must be greater than or equal to {_minValue}");

            // Example: 12.5m times 100000 gives 1250000; the range checks above keep the product
            // within int.
            _value = (int)(value * _scale);
        }

        /// <summary>
        /// Rebuilds a decimal from the raw int with scale 5, so raw 150000 becomes 1.50000 and
        /// keeps its trailing zeros; this decimal constructor takes an unsigned magnitude plus a
        /// sign flag, hence the negate-and-flag branch.
        /// </summary>
        public static implicit operator decimal(Decimal_9_5 a)
        {
            return a._value >= 0
                ? new decimal(a._value, 0, 0, false, MaxScale)
                : new decimal(a._value * -1, 0, 0, true, MaxScale);
        }
        /// <summary>
        /// Divides in decimal before converting, so raw 12345 becomes the double nearest 0.12345.
        /// </summary>
        public static explicit operator double(Decimal_9_5 a)
        {
            return (double)((decimal)a._value / _scale);
        }

        /// <summary>
        /// The int is checked against the decimal bounds before scaling: 9999 becomes raw
        /// 999900000, while 10000 throws.
        /// </summary>
        public static implicit operator Decimal_9_5(int value)
        {
            if (value > _maxValue)
                throw new ArgumentOutOfRangeException(nameof(value), $"Value must be less than or equal to {_maxValue}");
            if (value < _minValue)
                throw new ArgumentOutOfRangeException(nameof(value), $"Value must be greater than or equal to {_minValue}");

            return new Decimal_9_5((int)(value * _scale));
        }

        /// <summary>
        /// A boxed decimal is never equal here, even when the numbers match.
        /// </summary>
        public override bool Equals(object value) => value is Decimal_9_5 d && Equals(d);
        public bool Equals(Decimal_9_5 other) => _value == other._value;
        /// <summary>
        /// Converts to decimal, whose equality ignores scale, so 1.5m matches raw 150000.
        /// </summary>
        public bool Equals(decimal other) => ((decimal)this).Equals(other);

        /// <summary>
        /// Hashes only the raw int, the same field that Equals(Decimal_9_5) compares.
        /// </summary>
        public override int GetHashCode() => HashCodeHelper.ComputeHashCode(_value);
        public int CompareTo(object value)
        {
            // null sorts before every value.
            if (value == null) return 1;
            // Any other type, a boxed decimal included, throws instead of comparing.
            if (!(value is Decimal_9_5 other))
                throw new ArgumentException($"Argument must be {nameof(Decimal_9_5)}");
            return CompareTo(other);
        }
        /// <summary>
        /// Raw ints order the same way as the numbers, because all instances share the factor
        /// 100000.
        /// </summary>
        public int CompareTo(Decimal_9_5 other) => _value.CompareTo(other._value);
        public int CompareTo(decimal other) => ((decimal)this).CompareTo(other);

        public static bool operator ==(Decimal_9_5 first, Decimal_9_5 second) => first._value == second._value;
        public static bool operator !=(Decimal_9_5 first, Decimal_9_5 second) => first._value != second._value;
        public static bool operator <(Decimal_9_5 first, Decimal_9_5 second) => first._value < second._value;
        public static bool operator <=(Decimal_9_5 first, Decimal_9_5 second) => first._value <= second._value;
        public static bool operator >(Decimal_9_5 first, Decimal_9_5 second) => first._value > second._value;
        public static bool operator >=(Decimal_9_5 first, Decimal_9_5 second) => first._value >= second._value;
        /// <summary>
        /// checked throws OverflowException on int overflow instead of wrapping, and results outside
        /// the documented range throw OverflowException too.
        /// </summary>
        public static Decimal_9_5 operator +(Decimal_9_5 first, Decimal_9_5 second) => CheckRange(checked(first._value + second._value));
        /// <summary>
        /// Subtraction gets the same int-overflow and range checks as addition.
        /// </summary>
        public static Decimal_9_5 operator -(Decimal_9_5 first, Decimal_9_5 second) => CheckRange(checked(first._value - second._value));

        /// <summary>
        /// The bound is raw ±999999999: 9999.99999 + 0.00001 gives raw 1000000000, which fits in an
        /// int but throws here.
        /// </summary>
        private static Decimal_9_5 CheckRange(int value)
        {
            if (value > _maxValue * _scale || value < _minValue * _scale)
                throw new OverflowException($"Value must be between {_minValue} and {_maxValue}");
            return new Decimal_9_5(value);
        }
        /// <summary>
        /// The range is symmetric, so negating a value inside it stays inside it.
        /// </summary>
        public static Decimal_9_5 operator -(Decimal_9_5 value) => new Decimal_9_5(-value._value);

        /// <summary>
        /// Formats through the decimal conversion, so 1 prints as 1.00000 in the current culture.
        /// </summary>
        public override string ToString() => ((decimal)this).ToString();
        public string ToString(string format, IFormatProvider formatProvider) => ((decimal)this).ToString(format, formatProvider);

        /// <summary>
        /// Raw scaled int, for example 0.12345 gives 12345; FromBits is the inverse.
        /// </summary>
        public static int GetBits(Decimal_9_5 value) => value._value;

        public static Decimal_9_5 FromBits(int value) => new Decimal_9_5(value);

        public static int SerializedSize() => 4;
        /// <summary>
        /// Writes the raw int as four little-endian bytes, the count SerializedSize reports, so the
        /// byte order is the same on every platform; buffer must hold at least four bytes.
        /// </summary>
        public static int Serialize(Decimal_9_5 d, Span<byte> buffer)
        {
            BinaryPrimitives.WriteInt32LittleEndian(buffer, GetBits(d));
            return 4;
        }
        /// <summary>
        /// Reads the first four bytes little-endian, reversing Serialize.
        /// </summary>
        public static Decimal_9_5 Deserialize(ReadOnlySpan<byte> buffer) => new Decimal_9_5(BinaryPrimitives.ReadInt32LittleEndian(buffer));
    }
}
