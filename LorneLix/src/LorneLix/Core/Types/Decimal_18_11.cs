/*
 * Wraps a signed fixed-point number with 18 significant digits, 11 of them fractional, stored as a
 * single long scaled by 10^11. Values arrive through range-checked conversions from decimal, int
 * or long, or unchecked through FromBits and Deserialize. Comparison, equality, addition and
 * subtraction act on the raw longs, which is correct only because the scale never varies between
 * instances. Going back to decimal yields a scale-11 System.Decimal, and ToString and the decimal
 * overloads of Equals and CompareTo all use that conversion.
 */
using System;
using System.Buffers.Binary;

namespace LorneLix.Core.Types
{
    [System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
    public readonly struct Decimal_18_11 : IEquatable<Decimal_18_11>, IEquatable<decimal>, IComparable, IComparable<Decimal_18_11>, IComparable<decimal>, IFormattable
    {
        private const int MaxScale=11;
        private const int MaxPrecision=18;
        /// <summary>
        /// Holds the value times 10^11; 2.25 becomes 225000000000.
        /// </summary>
        private readonly long _value;

        private static readonly long _scale = (long) Math.Pow(10, MaxScale);

        /// <summary>
        /// Largest whole part for int and long input: 10^7 − 1 = 9999999.
        /// </summary>
        private static readonly long _maxLongValue = (long)(Math.Pow(10, MaxPrecision - MaxScale) - 1);
        private static readonly long _minLongValue = -_maxLongValue;
        /// <summary>
        /// Gives (10^18 − 1) / 10^11 = 9999999.99999999999; the double 10^18 is exact, so the long
        /// cast loses nothing.
        /// </summary>
        private static readonly decimal _maxDecimalValue = (decimal) ((long) Math.Pow(10, MaxPrecision)-1) / _scale;
        private static readonly decimal _minDecimalValue = -_maxDecimalValue;

        /// <summary>
        /// Must stay below _scale and the decimal bounds, since static initializers run top to
        /// bottom and would otherwise read zeros.
        /// </summary>
        public static Decimal_18_11 MaxValue = new Decimal_18_11(_maxDecimalValue);
        public static Decimal_18_11 MinValue = new Decimal_18_11(_minDecimalValue);

        /// <summary>
        /// Takes an already scaled long as is, with no range check.
        /// </summary>
        private Decimal_18_11(long value)
        {
            _value = value;
        }

        public Decimal_18_11(decimal value)
        {
            var bits = decimal.GetBits(value);

            if (bits[2] != 0)
            {
                throw new ArgumentOutOfRangeException(nameof(value), $"value must have precission of {MaxPrecision} or less");
            }

            // The scale sits in bits 16 to 23 of the flags word; the mask keeps its low seven
            // bits.
            byte scale = (byte) ((bits[3] >> 16) & 0x7F);

            // Trailing zeros raise the stored scale, so a decimal carrying scale 12 is rejected
            // even when its value is 2.25.
            if (scale > MaxScale)
            {
                throw new ArgumentOutOfRangeException($"{nameof(Decimal_18_11)} does not support scale greater than {MaxScale}");
            }

            if (value > _maxDecimalValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value), $"Value must be less than or equal to {_maxDecimalValue}");
            }

            if (value < _minDecimalValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value), $"Value must be greater than or equal to {_minDecimalValue}");
            }

            // Scale at most 11 makes the product a whole number, e.g. 2.25 × 10^11 = 225000000000,
            // so the long cast is exact.
            _value = (long) (value * _scale);
        }

        public static implicit operator decimal(Decimal_18_11 a)
        {
            if (a._value >= 0)
            {
                return new decimal((int)a._value, (int)(a._value >> 32), 0, false, MaxScale);
            }

            // Decimal keeps sign and magnitude apart, so a negative raw value is negated and the
            // sign flag set.
            return new decimal((int)(a._value * -1), (int)((a._value * -1) >> 32), 0, true, MaxScale);
        }

        /// <summary>
        /// Double holds about 15 to 17 significant digits and the raw value can have 18, so the
        /// result may be rounded.
        /// </summary>
        public static explicit operator double(Decimal_18_11 a)
        {
            return (double)a._value / _scale;
        }

        /// <summary>
        /// Rejects ints beyond ±9999999 with InvalidCastException; past the check, 9999999 × 10^11
        /// still fits in long.
        /// </summary>
        public static implicit operator Decimal_18_11(int value)
        {
            if (value > _maxLongValue)
            {
                throw new InvalidCastException($"Value must be less than or equal to {_maxDecimalValue}");
            }

            if (value < _minLongValue)
            {
                throw new InvalidCastException($"Value must be greater than or equal to {_minDecimalValue}");
            }

            return new Decimal_18_11(value * _scale);
        }

        public static implicit operator Decimal_18_11(long value)
        {
            if (value > _maxLongValue)
            {
                throw new InvalidCastException($"Value must be less than or equal to {_maxDecimalValue}");
            }

            if (value < _minLongValue)
            {
                throw new InvalidCastException($"Value must be greater than or equal to {_minDecimalValue}");
            }

            return new Decimal_18_11(value * _scale);

        }

        /// <summary>
        /// Only a boxed Decimal_18_11 can match; a boxed decimal of equal value returns false.
        /// </summary>
        public override bool Equals(object value)
        {
            if (value is Decimal_18_11 value1)
            {
                return Equals(value1);
            }

            return false;
        }

        public bool Equals(Decimal_18_11 other)
        {
            return _value == other._value;
        }

        public bool Equals(decimal other)
        {

            return ((decimal) this).Equals(other);
        }
        /// <summary>
        /// Hashes the same raw long that Equals(Decimal_18_11) compares, so equal instances hash
        /// alike.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCodeHelper.ComputeHashCode(_value);
        }

        public int CompareTo(object value)
        {
            if (value == null)
            {
                return 1;
            }

            if (!(value is Decimal_18_11 value1))
            {
                throw new ArgumentException("Argument must be " + nameof(Decimal_18_11));
            }

            return CompareTo(value1);
        }

        public int CompareTo(Decimal_18_11 other)
        {
            return _value.CompareTo(other._value);
        }

        public int CompareTo(decimal other)
        {
            return ((decimal) this).CompareTo(other);
        }

        public static bool operator ==(Decimal_18_11 first, Decimal_18_11 second)
        {
            return first._value == second._value;
        }

        public static bool operator !=(Decimal_18_11 first, Decimal_18_11 second)
        {
            return first._value != second._value;
        }

        /// <summary>
        /// Comparing raw longs orders the numbers correctly because all instances share one scale.
        /// </summary>
        public static bool operator <(Decimal_18_11 first, Decimal_18_11 second)
        {
            return first._value < second._value;
        }

        public static bool operator <=(Decimal_18_11 first, Decimal_18_11 second)
        {
            return first._value <= second._value;
        }

        public static bool operator >(Decimal_18_11 first, Decimal_18_11 second)
        {
            return first._value > second._value;
        }

        public static bool operator >=(Decimal_18_11 first, Decimal_18_11 second)
        {
            return first._value >= second._value;
        }

        public static Decimal_18_11 operator +(Decimal_18_11 first, Decimal_18_11 second)
        {
            return CheckRange(checked(first._value + second._value));
        }

        public static Decimal_18_11 operator -(Decimal_18_11 first, Decimal_18_11 second)
        {
            return CheckRange(checked(first._value - second._value));
        }

        private static Decimal_18_11 CheckRange(long value)
        {
            // MinValue minus FromBits(1) reaches raw −10^18, below the bound, and throws
            // OverflowException.
            if (value > _maxDecimalValue * _scale || value < _minDecimalValue * _scale)
            {
                throw new OverflowException($"Value must be between {_minDecimalValue} and {_maxDecimalValue}");
            }

            return new Decimal_18_11(value);
        }

        /// <summary>
        /// The bounds are symmetric, so negating an in-range value stays in range.
        /// </summary>
        public static Decimal_18_11 operator -(Decimal_18_11 value)
        {
            return new Decimal_18_11(-value._value);
        }
        /// <summary>
        /// Prints all eleven fractional digits in the current culture, e.g. 2.25000000000.
        /// </summary>
        public override string ToString()
        {
            return ((decimal) this).ToString();
        }
        
        public string ToString(string format, IFormatProvider formatProvider)
        {
            return ((decimal) this).ToString(format, formatProvider);
        }

        public static long GetBits(Decimal_18_11 value)
        {
            return value._value;
        }

        public static Decimal_18_11 FromBits(long value)
        {
            return new Decimal_18_11(value);
        }

        public static int SerializedSize()
            => 8;
        public static int Serialize(Decimal_18_11 d, Span<byte> buffer)
        {
            var value = d._value;
            BinaryPrimitives.WriteInt64LittleEndian(buffer, value);
            return 8;
        }

        /// <summary>
        /// Reads the first 8 bytes little-endian into the raw long; like FromBits, no range check
        /// applies.
        /// </summary>
        public static Decimal_18_11 Deserialize(ReadOnlySpan<byte> buffer)
        {
            long value = BinaryPrimitives.ReadInt64LittleEndian(buffer);

            return new Decimal_18_11(value);
        }
    }
}
