/*
 * Represents a signed fixed-point number with 9 significant digits, 8 of them after the point, as
 * a single int holding the value times 10^8. For example, 1.5 is stored as 150000000. The decimal
 * and int conversions check scale and range on the way in. Comparisons, equality and arithmetic
 * work directly on the raw int, because every instance shares the same scale. Serialization writes
 * that raw int as 4 little-endian bytes, so a stored value round-trips exactly.
 */
using System;
using System.Buffers.Binary;

namespace LorneLix.Core.Types
{
    /// <summary>
    /// The debugger shows the decimal text form without surrounding quotes.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
    public readonly struct Decimal_9_8 : IEquatable<Decimal_9_8>, IEquatable<decimal>, IComparable, IComparable<Decimal_9_8>, IComparable<decimal>, IFormattable
    {
        /// <summary>
        /// Total significant digits allowed, which together with MaxScale gives the range of plus
        /// or minus 9.99999999.
        /// </summary>
        const int MaxPrecision = 9;
        const int MaxScale = 8;

        // A static constant for the scale factor to avoid repeatedly recreating the value
        static readonly decimal _scale = (decimal)Math.Pow(10, MaxScale);
        
        // Calculate max value only once, and allow it to be shared across instances
        static readonly decimal _maxValue = ((decimal)Math.Pow(10, MaxPrecision) - 1) / _scale;
        /// <summary>
        /// The range is symmetric, which lets unary negation skip a range check.
        /// </summary>
        static readonly decimal _minValue = -_maxValue;

        /// <summary>
        /// Raw scaled integer; its extremes are plus or minus 999,999,999, well inside int range.
        /// </summary>
        readonly int _value;

        /// <summary>
        /// Wraps a raw scaled integer as is, with no range check; only callers that already hold a
        /// valid raw value use it.
        /// </summary>
        Decimal_9_8(int value)
        {
            this._value = value;
        }

        public Decimal_9_8(decimal value)
        {
            // GetBits returns lo, mid, hi and flags; nonzero mid or hi means the mantissa needs
            // more than 32 bits.
            int[] bits = decimal.GetBits(value);
            if (bits[2] != 0)
            {
                throw new ArgumentOutOfRangeException(nameof(value), $"value must have precission of {MaxPrecision} or less");
            }
            if (bits[1] != 0)
            {
                throw new ArgumentOutOfRangeException(nameof(value), $"value must have precission of {MaxPrecision} or less");
            }
            // The decimal scale lives in bits 16 and up of the flags word; a scale above 8 would
            // lose digits when multiplied into the int.
            byte scale = (byte)((bits[3] >> 16) & 0x7F);
            if (scale > MaxScale)
            {
                throw new ArgumentOutOfRangeException($"{nameof(Decimal_9_8)} does not support scale greater than {MaxScale}");
            }
            if (value > _maxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value), $"Value must be less than or equal to {_maxValue}");
            }
            if (value < _minValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value), $"Value must be greater than or equal to {_minValue}");
            }
            // Multiplying by 10^8 moves all fractional digits into the integer part, so 1.5
            // becomes 150000000 and -0.00000001 becomes -1.
            this._value = (int)(value * _scale);
        }

        /// <summary>
        /// Convert to a Decimal
        /// </summary>
        /// <param name="a">Amount to convert</param>
        /// <returns>Converted decimal</returns>
        public static implicit operator decimal(Decimal_9_8 a)
        {
            // Builds the decimal from the magnitude plus a sign flag with scale 8, so raw
            // -150000000 yields -1.50000000, keeping all eight fraction digits.
            return a._value >= 0
                ? new decimal(a._value, 0, 0, false, MaxScale)
                : new decimal(a._value * -1, 0, 0, true, MaxScale);
        }

        public static explicit operator double(Decimal_9_8 a)
        {
            // Goes through decimal division before converting, so the result is the nearest double
            // to the exact fixed-point value.
            return (double)(((decimal)a._value) / _scale);
        }

        public static implicit operator Decimal_9_8(int value)
        {
            // Only integers from -9 to 9 pass these checks; for example 9 becomes raw 900000000,
            // while 10 throws.
            if (value > _maxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value), $"Value must be less than or equal to {_maxValue}");
            }
            if (value < _minValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value), $"Value must be greater than or equal to {_minValue}");
            }
            return new Decimal_9_8((int)((decimal)value * _scale));
        }

        #region Comparisons

        public override bool Equals(object value)
        {
            // Only another Decimal_9_8 can be equal here; a boxed decimal returns false even when
            // its numeric value matches.
            if (value is Decimal_9_8 typed)
            {
                return (this.Equals(typed));
            }
            return false;
        }

        public bool Equals(Decimal_9_8 other)
        {
            return (this._value == other._value);
        }

        public bool Equals(decimal other)
        {
            // decimal equality ignores scale, so raw 150000000 equals 1.5m.
            return (((decimal)this).Equals(other));
        }

        public override int GetHashCode()
        {
            // Hashes only the raw integer, the same field that Equals(Decimal_9_8) compares.
            return HashCodeHelper.ComputeHashCode(_value);
        }

        public int CompareTo(object value)
        {
            // Null sorts before every value; any other type, including a boxed decimal, throws.
            if (value == null) return (1);
            if (!(value is Decimal_9_8)) throw new ArgumentException("Argument must be Decimal_9_8");
            return (CompareTo((Decimal_9_8)value));
        }

        public int CompareTo(Decimal_9_8 other)
        {
            // All instances share scale 8, so ordering raw ints gives the same ordering as the
            // numbers themselves.
            return (this._value.CompareTo(other._value));
        }

        public int CompareTo(decimal other)
        {
            return (((decimal)this).CompareTo(other));
        }

        /// <summary>
        /// Equality test
        /// </summary>
        /// <param name="first">First to test</param>
        /// <param name="second">Second to test</param>
        /// <returns>True/False</returns>
        public static bool operator ==(Decimal_9_8 first, Decimal_9_8 second)
        {
            // Raw comparison is exact because there is exactly one raw int for each representable
            // value.
            return first._value == second._value;
        }

        /// <summary>
        /// Non-equality test
        /// </summary>
        /// <param name="first">First to test</param>
        /// <param name="second">Second to test</param>
        /// <returns>True/False</returns>
        public static bool operator !=(Decimal_9_8 first, Decimal_9_8 second)
        {
            return !(first._value == second._value);
        }

        /// <summary>
        /// Less-than test
        /// </summary>
        /// <param name="first">First to test</param>
        /// <param name="second">Second to test</param>
        /// <returns>True/False</returns>
        public static bool operator <(Decimal_9_8 first, Decimal_9_8 second)
        {
            return first._value < second._value;
        }
        /// <summary>
        /// Less-than or equal-to test
        /// </summary>
        /// <param name="first">First to test</param>
        /// <param name="second">Second to test</param>
        /// <returns>True/False</returns>
        public static bool operator <=(Decimal_9_8 first, Decimal_9_8 second)
        {
            return first._value <= second._value;
        }
        /// <summary>
        /// Greater-than test
        /// </summary>
        /// <param name="first">First to test</param>
        /// <param name="second">Second to test</param>
        /// <returns>True/False</returns>
        public static bool operator >(Decimal_9_8 first, Decimal_9_8 second)
        {
            return first._value > second._value;
        }
        /// <summary>
        /// Greater-than or equal-to test
        /// </summary>
        /// <param name="first">First to test</param>
        /// <param name="second">Second to test</param>
        /// <returns>True/False</returns>
        public static bool operator >=(Decimal_9_8 first, Decimal_9_8 second)
        {
            return first._value >= second._value;
        }

        #endregion
        #region Arithmetic


        /// <summary>
        /// Add two values
        /// </summary>
        /// <param name="first">First value</param>
        /// <param name="second">Second value</param>
        /// <returns>their sum</returns>
        public static Decimal_9_8 operator +(Decimal_9_8 first, Decimal_9_8 second)
        {
            // For two in-range operands, the int sum is at most 1,999,999,998, so it cannot
            // overflow, and InRange then rejects sums beyond the limit; for example, 6 + 5 gives
            // raw 1,100,000,000 and throws.
            return InRange(checked(first._value + second._value));
        }

        static Decimal_9_8 InRange(int raw)
        {
            // The bounds evaluate to plus or minus 999,999,999 in raw units.
            if (raw > _maxValue * _scale || raw < _minValue * _scale)
            {
                throw new OverflowException($"Value must be between {_minValue} and {_maxValue}");
            }
            return new Decimal_9_8(raw);
        }


        /// <summary>
        /// Subtract one value from another
        /// </summary>
        /// <param name="first">First value</param>
        /// <param name="second">Second value</param>
        /// <returns>their difference</returns>
        public static Decimal_9_8 operator -(Decimal_9_8 first, Decimal_9_8 second)
        {
            return InRange(checked(first._value - second._value));
        }

        /// <summary>
        /// Negate the value
        /// </summary>
        /// <param name="value">Value to negate</param>
        /// <returns>the negative</returns>
        public static Decimal_9_8 operator -(Decimal_9_8 value)
        {
            // Because the range is symmetric, negating an in-range raw value always stays in
            // range.
            return new Decimal_9_8(-value._value);
        }

        #endregion
        #region Conversions

        public override string ToString()
        {
            // Goes through the scale-8 decimal, so the default format prints eight fraction
            // digits, for example "1.50000000".
            return (((decimal)this).ToString());
        }
        public string ToString(string format, IFormatProvider formatProvider)
        {
            return (((decimal)this).ToString(format, formatProvider));
        }

        #endregion
        #region Types

        /// <summary>
        /// Exposes the raw scaled integer, which is what Serialize writes.
        /// </summary>
        public static int GetBits(Decimal_9_8 value)
        {
            return value._value;
        }

        /// <summary>
        /// Takes the raw integer with no range check, so it should only be given values produced by
        /// GetBits or Deserialize.
        /// </summary>
        public static Decimal_9_8 FromBits(int value)
        {
            return new Decimal_9_8(value);
        }

        public static int SerializedSize()
        {
            // Fixed width: one little-endian int.
            return 4;
        }

        public static int Serialize(Decimal_9_8 d, Span<byte> buffer)
        {
            int bits = GetBits(d);
            // The buffer must hold at least 4 bytes, otherwise BinaryPrimitives throws
            // ArgumentOutOfRangeException.
            BinaryPrimitives.WriteInt32LittleEndian(buffer, bits);
            // Returns the byte count written, so callers can advance their buffer offset.
            return 4;
        }

        public static Decimal_9_8 Deserialize(ReadOnlySpan<byte> buffer)
        {
            // Reads only the first 4 bytes, matching Serialize; like FromBits, it applies no range
            // check.
            int result = BinaryPrimitives.ReadInt32LittleEndian(buffer);
            return new Decimal_9_8(result);
        }

        #endregion

        /// <summary>
        /// Static initializers run in textual order, so these fields must stay below _scale and
        /// _maxValue; moved above them, they would be built while both are still zero.
        /// </summary>
        public static Decimal_9_8 MaxValue = new Decimal_9_8(_maxValue);
        public static Decimal_9_8 MinValue = new Decimal_9_8(_minValue);
    }
}
