using System;
using System.Diagnostics;
using System.Buffers;
using System.Buffers.Binary;

namespace LorneLix.Core.Types
{
	/// <summary>
	/// Represents a SpanDecimal data type with scale of 3. Underlying data is Int64.<br />
	/// Use the natural operators to operate against decimal types. e.g. a + b - c<br />
	/// <paramref name="value"/> must be a decimal having scale specified in method header and a prescission of 18 or less.
	/// </summary>
	[DebuggerDisplay("{ToString(),nq}")]
    public readonly struct Decimal_18_3 : IEquatable<Decimal_18_3>, IEquatable<decimal>, IComparable, 
        IComparable<Decimal_18_3>, IComparable<decimal>, IFormattable
	{
		/// <summary>
		/// Values are stored as a count of thousandths in one long, so 12.345 is held as 12345. All
		/// comparison and arithmetic work on that integer.
		/// </summary>
		private const int MaxScale = 3;
		/// <summary>
		/// Above 18, ten to the power MaxPrecision no longer fits in a long and the limits below
		/// break.
		/// </summary>
		private const int MaxPrecision = 18; // don't set this higher than 28
	
		private static readonly long _scale = (long)Math.Pow(10, Decimal_18_3.MaxScale);
		/// <summary>
		/// This is the largest whole number the int and long conversions accept: 10^15 - 1 =
		/// 999999999999999. Multiplying it by _scale stays within 18 digits.
		/// </summary>
		private static readonly long _maxLongValue = ((long)Math.Pow(10, Decimal_18_3.MaxPrecision - Decimal_18_3.MaxScale) - 1);
		private static readonly long _minLongValue = -_maxLongValue;
		/// <summary>
		/// This is the largest accepted decimal, 999999999999999.999, which is stored as
		/// 999999999999999999.
		/// </summary>
		private static readonly decimal _maxDecimalValue = ((decimal)((long)Math.Pow(10, Decimal_18_3.MaxPrecision) - 1)) / _scale;
		private static readonly decimal _minDecimalValue = -_maxDecimalValue;

        /// <summary>
        /// Static initializers run in text order, so these must stay below the limits they read. If
        /// moved above them, they would be built from limits that are still zero.
        /// </summary>
        public static Decimal_18_3 MaxValue = new Decimal_18_3(_maxDecimalValue);
        public static Decimal_18_3 MinValue = new Decimal_18_3(_minDecimalValue);
	
		private readonly long _value;
	
		/// <summary>
		/// Takes an already scaled count of thousandths with no range check. Arithmetic, FromBits
		/// and Deserialize all come through here.
		/// </summary>
		private Decimal_18_3(long value)
		{
			_value = value;
		}
	
		/// <exception cref="ArgumentOutOfRangeException"/>
		public Decimal_18_3(decimal value)
		{
			var parts = decimal.GetBits(value);

			// parts[2] is the top 32 bits of the 96-bit mantissa. If it is nonzero, the value
			// cannot fit the 64-bit store.
			if (parts[2] != 0)
				throw new ArgumentOutOfRangeException(nameof(value), string.Format("value must have precission of {0} or less", MaxPrecision));

			// Bits 16 to 23 of the flags word hold the scale. A finer scale is refused even when
			// its extra digits are zero, so 1.5000m throws while 1.500m is accepted.
			var decimalScale = (byte)((parts[3] >> 16) & 127);
			if (decimalScale > Decimal_18_3.MaxScale)
				throw new ArgumentOutOfRangeException(string.Format("{0} does not support scale greater than {1}", nameof(Decimal_18_3), MaxScale));

			if (value > _maxDecimalValue)
				throw new ArgumentOutOfRangeException(nameof(value), string.Format("Value must be less than or equal to {0}", _maxDecimalValue));

			if (value < _minDecimalValue)
				throw new ArgumentOutOfRangeException(nameof(value), string.Format("Value must be greater than or equal to {0}", _minDecimalValue));
	
			// The scale is at most 3, so the product is whole and the cast drops nothing: 12.345m
			// becomes 12345, and 7m becomes 7000.
			_value = (long)(value * _scale);
		}
	
		/// <summary>
		/// Implicitly casts to decimal
		/// </summary>
		public static implicit operator decimal(Decimal_18_3 a)
		{
			// The decimal constructor takes a magnitude and a sign, so negative values are made
			// positive before being split into low and middle 32-bit words. With the scale fixed
			// at 3, 12000 becomes 12.000 and keeps its trailing zeros.
			if (a._value >= 0)
				return new decimal((int)a._value, (int)(a._value >> 32), 0, false, Decimal_18_3.MaxScale);

			return new decimal((int)(a._value * -1), (int)((a._value * -1) >> 32), 0, true, Decimal_18_3.MaxScale);
		}
	
		public static explicit operator double(Decimal_18_3 a)
		{
			// A double may not hold the quotient exactly; 12345 gives the nearest double to
			// 12.345.
			return ((double)a._value / _scale);
		}
	
		/// <exception cref="InvalidCastException"/>
		public static implicit operator Decimal_18_3(int value)
		{
			if (value > _maxLongValue)
                throw new InvalidCastException(string.Format("Value must be less than or equal to {0}", _maxDecimalValue));

			if (value < _minLongValue)
                throw new InvalidCastException(string.Format("Value must be greater than or equal to {0}", _minDecimalValue));
		
			// A whole number is scaled to thousandths, so 5 becomes 5000.
			return new Decimal_18_3(value * _scale);
		}
		
		/// <exception cref="InvalidCastException"/>
		public static implicit operator Decimal_18_3(long value)
		{
			if (value > _maxLongValue)
                throw new InvalidCastException(string.Format("Value must be less than or equal to {0}", _maxDecimalValue));

			if (value < _minLongValue)
                throw new InvalidCastException(string.Format("Value must be greater than or equal to {0}", _minDecimalValue));
		
			return new Decimal_18_3(value * _scale);
		}
		
		/// <summary>
		/// Tests equivalence of underlying <see cref="Int64"/>.
		/// </summary>
		public override bool Equals(object value)
		{
			// Only a boxed Decimal_18_3 can match. A boxed decimal of the same amount returns
			// false, unlike Equals(decimal).
			if (value is Decimal_18_3)
			{
				var a = (Decimal_18_3)value;
				return Equals(a);
			}
		
			return false;
		}
	
		/// <summary>
		/// Tests equivalence of underlying <see cref="Int64"/>.
		/// </summary>
		public bool Equals(Decimal_18_3 other)
		{
			return _value == other._value;
		}
	
		/// <summary>
		/// Tests equivalence of underlying <see cref="Int64"/>.
		/// </summary>
		public bool Equals(decimal other)
		{ 
			// Compares numerically through decimal, so 12.3450m equals a stored 12.345.
			return ((decimal)this).Equals(other);
		}
	
		/// <summary>
		/// Returns hashcode of underlying <see cref="Int64"/>.
		/// </summary>
		public override int GetHashCode()
		{
			// Hashes the same _value that equality compares.
			return HashCodeHelper.ComputeHashCode(_value);
		}
	
		/// <exception cref="ArgumentException"/>
		public int CompareTo(object value)
		{
			// Null sorts before every value. Any other type, including a boxed decimal, throws.
			if (value == null) return 1;
			if (!(value is Decimal_18_3)) throw new ArgumentException("Argument must be Decimal_18_3");
		
			var a = (Decimal_18_3)value;
			return CompareTo(a);
		}
	
		/// <summary>
		/// Compares to underlying <see cref="Int64"/>.
		/// </summary>
		public int CompareTo(Decimal_18_3 other)
		{
			return _value.CompareTo(other._value);
		}
	
		/// <summary>
		/// Compares to underlying <see cref="Int64"/>.
		/// </summary>
		public int CompareTo(decimal other)
		{
			return ((decimal)this).CompareTo(other);
		}
	
		/// <summary>
		/// Tests equivalence of underlying <see cref="Int64"/>
		/// </summary>
		public static bool operator ==(Decimal_18_3 first, Decimal_18_3 second)
		{
			return first._value == second._value;
		}
	
		/// <summary>
		/// Tests non equivalence of underlying <see cref="Int64"/>
		/// </summary>
		public static bool operator !=(Decimal_18_3 first, Decimal_18_3 second)
		{
			return first._value != second._value;
		}
	
		/// <summary>
		/// Tests less than of underlying <see cref="Int64"/>
		/// </summary>
		public static bool operator <(Decimal_18_3 first, Decimal_18_3 second)
		{
			return first._value < second._value;
		}
	
		/// <summary>
		/// Tests less than or equal of underlying <see cref="Int64"/>
		/// </summary>
		public static bool operator <=(Decimal_18_3 first, Decimal_18_3 second)
		{
			return first._value <= second._value;
		}
	
		/// <summary>
		/// Tests greater than of underlying <see cref="Int64"/>
		/// </summary>
		public static bool operator >(Decimal_18_3 first, Decimal_18_3 second)
		{
			return first._value > second._value;
		}
	
		/// <summary>
		/// Tests greater than or equal of underlying <see cref="Int64"/>
		/// </summary>
		public static bool operator >=(Decimal_18_3 first, Decimal_18_3 second)
		{
			return first._value >= second._value;
		}
	
		/// <summary>
		/// Adds two decimals together.
		/// </summary>
		/// <exception cref="OverflowException"/>
		public static Decimal_18_3 operator +(Decimal_18_3 first, Decimal_18_3 second)
		{
			// checked raises OverflowException instead of wrapping past the long range.
			return CheckRange(checked(first._value + second._value));
		}
	
		/// <summary>
		/// Subtracts two decimals from one and other
		/// </summary>
		/// <exception cref="OverflowException"/>
		public static Decimal_18_3 operator -(Decimal_18_3 first, Decimal_18_3 second)
		{
            return CheckRange(checked(first._value - second._value));
		}

		private static Decimal_18_3 CheckRange(long value)
		{
			if (value > _maxDecimalValue * _scale || value < _minDecimalValue * _scale)
				throw new OverflowException(string.Format("Value must be between {0} and {1}", _minDecimalValue, _maxDecimalValue));

			return new Decimal_18_3(value);
		}

		/// <summary>
		/// Negates a decimal
		/// </summary>
        /// <exception cref="OverflowException"/>
		public static Decimal_18_3 operator -(Decimal_18_3 value)
		{
			return new Decimal_18_3(-value._value);
		}
	
		public override string ToString()
		{
			// Formatting goes through the decimal conversion, so all three decimal digits always
			// show: 12000 prints as 12.000 in the current culture.
			return ((decimal)this).ToString();
		}
	
		public string ToString(string format, IFormatProvider formatProvider)
		{
			return ((decimal)this).ToString(format, formatProvider);
		}

        #region Static Helper Methods

		/// <summary>
		/// Gets the underlying <see cref="Int64"/> of ths decimal.
		/// </summary>
		public static long GetBits(Decimal_18_3 value)
		{
			return value._value;
		}

		/// <summary>
		/// Creates a decimal from an underlying <see cref="Int64"/> value.
		/// </summary>
		public static Decimal_18_3 FromBits(long value)
		{
			// The argument is a count of thousandths: FromBits(12345) is 12.345.
			return new Decimal_18_3(value);
		}

		/// <summary>
		/// Returns serialized size in bytes.
		/// </summary>
		public static int SerializedSize()
		{
			return 8;
		}

		/// <summary>
		/// Serializes a Decimal_18_3 to bytes.
		/// </summary>
		public static int Serialize(Decimal_18_3 d, Span<byte> buffer)
		{
			var v = d._value;
			// Little-endian is used whatever the machine's byte order. The buffer needs at least 8
			// bytes, or BinaryPrimitives throws ArgumentOutOfRangeException.
			BinaryPrimitives.WriteInt64LittleEndian(buffer, v);

			return 8;
		}

		/// <summary>
		/// Deserialize bytes to a Decimal_18_3.
		/// </summary>
		public static Decimal_18_3 Deserialize(ReadOnlySpan<byte> buffer)
		{
            // The eight bytes hold only the scaled integer, not the scale. Bytes written by
            // Decimal_18_4 for 1.2345 therefore read back here as 12.345.
            return new Decimal_18_3(BinaryPrimitives.ReadInt64LittleEndian(buffer));
		}

		#endregion
	}
}
