namespace LorneLix.Core.Types;

using System;
using System.Buffers.Binary;
using System.Runtime.CompilerServices;
using System.Diagnostics;

/// <summary>
/// A decimal value with precission of 18 and scale of 15. This type can be used instead of the decimal type in inter-process communications.
/// </summary>
/// <remarks>
/// <para>
/// Decimal precision:
/// </para>
/// <para>
/// The maximum precision of a Decimal_18_15 value is 18 digits. A Decimal_18_15 value can represent numbers in the range from negative 999.999999999999999 to positive 999.999999999999999.
/// However, the maximum number of decimal places is 15.
/// </para>
/// </remarks>
[DebuggerDisplay("{ToString(),nq}")]
public readonly struct Decimal_18_15
    : IEquatable<Decimal_18_15>
    , IEquatable<decimal>
    , IComparable
    , IComparable<Decimal_18_15>
    , IComparable<decimal>
    , IFormattable
{
    /// <summary>
    /// Every stored value is the number times 10^15. All instances share one scale, so the raw
    /// longs can be compared and added directly.
    /// </summary>
    private const int MaxScale = 15;

    private const int MaxPrecision = 18;

    //
    // 8-byte representation of the value, expected to be an integer.
    // For example a decimal value 123.45678910111213 will be represented as a 123456789101112130 integer
    // 
    private readonly long _value;

    /// <summary>
    /// Stores the raw scaled long with no range or scale check. FromBits, Deserialize and the
    /// arithmetic operators all go through here.
    /// </summary>
    private Decimal_18_15(long value)
    {
        _value = value;
    }

    /// <summary>
    /// Accepts a decimal only when its stored scale is at most 15 and its value lies within
    /// ±999.999999999999999. Otherwise it throws ArgumentOutOfRangeException.
    /// </summary>
    public Decimal_18_15(decimal value)
    {
        /*
        For value 123.45678910111213 the value Bits are:
        lo 1576189421
        mid 2874452
        hi 0
        flags 917504

        lo, mid and hi are 32 bit integers that the decimal constructor requires to assemble a 96-bit value (12 bytes)
        .Net Decimal uses a 12 byte (128 bit value 96 + 32 bits allocated for sign, scale and empty data)
        The flags contain the sattered bits for sign, scale and empty data
        The format of flags is as follows
        0-15 Unused
        16-23 Scale
        24-30 Unused
        31 Sign bit
        This is an example of the value 123.45678910111213 which has a sign of 0 (positive) and a scale of 14

        0000000000000000 00001110 0000000 0
        ^padding^        ^scale^  unused?
        ^padding^

        Our structure will only store a single 64 bit long number and assume that the value is not huge
        */

        var bits = Decimal.GetBits(value);

        // A non-zero high word means the mantissa needs more than 64 bits. The check reads the
        // representation, so a small value written with many trailing zeros can fail here.
        if (bits[2] != 0)
        {
            throw new ArgumentOutOfRangeException(nameof(value), $"value must have precission of {MaxPrecision} or less");
        }

        // Extract the scale from the flags next to sign, 
        var scale = (byte)((bits[3] >> 16) & 0x7F);
        // This is the stored scale, not the count of significant digits: 1.0000000000000000m
        // (scale 16) is rejected while 1.0m passes. Keeping the scale at 15 or less makes value *
        // 10^15 a whole number.
        if (scale > MaxScale)
        {
            throw new ArgumentOutOfRangeException($"{nameof(Decimal_18_15)} does not support scale greater than {MaxScale}");
        }

        // These two bounds keep the scaled result within 18 digits, far inside long's range of
        // about 9.22 * 10^18.
        if (value > _maxDecimalValue)
        {
            throw new ArgumentOutOfRangeException(nameof(value), $"Value must be less than or equal to {_maxDecimalValue}");
        }

        if (value < _minDecimalValue)
        {
            throw new ArgumentOutOfRangeException(nameof(value), $"Value must be greater than or equal to {_minDecimalValue}");
        }

        // Example: 123.45678910111213m * 10^15 = 123456789101112130. The cast drops nothing
        // because the scale check made the product integral.
        _value = (long)(value * _scale);
    }

    /// <summary>
    /// Convert implicitly to decimal
    /// </summary>
    public static implicit operator decimal(Decimal_18_15 a)
    {
        /* Convert a 64-bit long (positive or negative) to a decimal. 
         * Since our Decimal_18_15 is a scaled down integer we can multiple it by a decimal scale to obtain a decimal number
         * This operation is essentially an opposite of a constructor that takes a decimal as an input.
         * Since the argument is a 64-bit scaled down integer it can easily fit in a long without the need of multiple longs (e.g. Decimal(Int32[]))
         */

        return a._value >= 0
            ? new decimal((int)a._value, (int)(a._value >> 32), 0, false, MaxScale)
            : new decimal((int)(a._value * -1), (int)((a._value * -1) >> 32), 0, true, MaxScale);
    }

    /// <summary>
    /// Convert explicitly to double
    /// </summary>
    public static explicit operator double(Decimal_18_15 a)
    {
        // A double holds about 16 significant digits, so an 18-digit value comes back rounded.
        return (double)a._value / _scale;
    }


    /// <summary>
    /// Convert from integer number implicitly.
    /// </summary>
    public static implicit operator Decimal_18_15(int value)
    {
        // The whole-number limit is 10^3 - 1 = 999, so -999 to 999 convert. Failures throw
        // InvalidCastException.
        if (value > _maxLongValue)
        {
            throw new InvalidCastException($"Value must be less than or equal to {_maxDecimalValue}");
        }

        if (value < _minLongValue)
        {
            throw new InvalidCastException($"Value must be greater than or equal to {_minDecimalValue}");
        }

        // The product is computed in long: 999 * 10^15 = 999000000000000000.
        return new Decimal_18_15(value * _scale);
    }

    /// <summary>
    /// Convert from integer number implicitly.
    /// </summary>
    public static implicit operator Decimal_18_15(long value)
    {
        if (value > _maxLongValue)
        {
            throw new InvalidCastException($"Value must be less than or equal to {_maxDecimalValue}");
        }

        if (value < _minLongValue)
        {
            throw new InvalidCastException($"Value must be greater than or equal to {_minDecimalValue}");
        }

        return new Decimal_18_15(value * _scale);
    }


    #region IEquatable implementation

    /// <summary>
    /// Determines whether this instance and another specified object have the same value.
    /// </summary>
    /// <param name="value">The decimal value to compare to this instance.</param>
    /// <returns>true if the value parameter equals the value of this instance; otherwise, false.</returns>
    public override bool Equals(object? value)
    {
        // A boxed decimal of the same value returns false here, unlike Equals(decimal).
        if (value is Decimal_18_15)
        {
            var number = (Decimal_18_15)value;
            return Equals(number);
        }

        return false;
    }

    /// <summary>
    /// Returns a value indicating whether the current instance is equal to the specified scaled integer.
    /// </summary>
    /// <param name="other">An object to compare with this object.</param>
    /// <returns>true if the current instance is equal to the other parameter; otherwise, false.</returns>
    public bool Equals(Decimal_18_15 other)
    {
        return _value == other._value;
    }

    public bool Equals(decimal other)
    {
        // decimal equality ignores scale, so 1.5m equals the 1.500000000000000 this converts to.
        return ((decimal)this).Equals(other);
    }

    /// <summary>
    /// Returns the hash code for this instance.
    /// </summary>
    /// <returns>A 32-bit signed integer that is the hash code for this instance.</returns>
    public override int GetHashCode()
    {
        return HashCodeHelper.ComputeHashCode(_value);
    }

    #endregion

    #region IComparable implementation

    /// <summary>
    /// Compares this instance to a specified integer scaled encoded in object and returns an integer that indicates whether the value of this instance is less than, equal to, or greater than the value of the specified object.
    /// </summary>
    /// <param name="value">A boxed Decimal_18_15 value to compare, or null.</param>
    /// <returns>A signed number indicating the relative values of this instance and the value parameter.
    /// Less than zero: This instance is less than value.
    /// Zero: This instance is equal to value.
    /// Greater than zero: This instance is greater than value, or value is null.
    /// </returns>
    /// <exception cref="ArgumentException">value is not a Decimal_18_15.</exception>
    public int CompareTo(object? value)
    {
        // null is less than everything.
        if (value is null)
        {
            // Any instance sorts after null, per the IComparable convention.
            return 1;
        }
        if (value is not Decimal_18_15)
        {
            throw new ArgumentException($"Argument must be {nameof(Decimal_18_15)}");
        }

        var number = (Decimal_18_15)value;

        return CompareTo(number);
    }

    public int CompareTo(Decimal_18_15 other)
    {
        return _value.CompareTo(other._value);
    }

    public int CompareTo(decimal other)
    {
        return ((decimal)this).CompareTo(other);
    }

    #endregion

    #region Comparison operators

    /// <summary>
    /// The operators compare raw longs, which is exact only because the scale is fixed at 15.
    /// </summary>
    public static bool operator ==(Decimal_18_15 first, Decimal_18_15 second)
    {
        return first._value == second._value;
    }

    public static bool operator !=(Decimal_18_15 first, Decimal_18_15 second)
    {
        return !(first._value == second._value);
    }

    public static bool operator <(Decimal_18_15 first, Decimal_18_15 second)
    {
        return first._value < second._value;
    }

    public static bool operator <=(Decimal_18_15 first, Decimal_18_15 second)
    {
        return first._value <= second._value;
    }

    public static bool operator >(Decimal_18_15 first, Decimal_18_15 second)
    {
        return first._value > second._value;
    }

    public static bool operator >=(Decimal_18_15 first, Decimal_18_15 second)
    {
        return first._value >= second._value;
    }


    /// <remarks>
    /// DEVNOTE: We do not anticipate this function will ever be called.
    /// </remarks>
    public static Decimal_18_15 operator +(Decimal_18_15 first, Decimal_18_15 second)
    {
        // checked throws OverflowException on long overflow, and CheckRange throws it for a result
        // outside MinValue to MaxValue.
        return CheckRange(checked(first._value + second._value));
    }

    /// <remarks>
    /// DEVNOTE: We do not anticipate this function will ever be called.
    /// </remarks>
    public static Decimal_18_15 operator -(Decimal_18_15 first, Decimal_18_15 second)
    {
        return CheckRange(checked(first._value - second._value));
    }

    private static Decimal_18_15 CheckRange(long value)
    {
        if (value > _maxDecimalValue * _scale || value < _minDecimalValue * _scale)
        {
            throw new OverflowException($"Value must be between {_minDecimalValue} and {_maxDecimalValue}");
        }

        return new Decimal_18_15(value);
    }

    /// <remarks>
    /// DEVNOTE: We do not anticipate this function will ever be called.
    /// </remarks>
    public static Decimal_18_15 operator -(Decimal_18_15 value)
    {
        return new Decimal_18_15(-value._value);
    }

    #endregion

    #region IFormattable interface

    public override string ToString()
    {
        // The decimal carries scale 15, so 1 prints as "1.000000000000000".
        return ((decimal)this).ToString();
    }

    public string ToString(string? format, IFormatProvider? formatProvider)
    {
        return ((decimal)this).ToString(format, formatProvider);
    }

    #endregion
    /// <summary>
    /// Gets the binary representation of this decimal-embedded int64
    /// </summary>
    public static long GetBits(Decimal_18_15 value)
    {
        return value._value;
    }

    /// <summary>
    /// Creates an instance of Decimal_18_15 from raw int64 value.
    /// </summary>
    /// <param name="value">Raw int64 value to load.</param>
    public static Decimal_18_15 FromBits(long value)
    {
        // Any long is accepted, including values outside MinValue..MaxValue.
        return new Decimal_18_15(value);
    }

    public static int SerializedSize()
    {
        // Must match the byte count that Serialize writes and Deserialize reads.
        return 8;
    }

    public static int Serialize(Decimal_18_15 d, Span<byte> buffer)
    {
        var x = d._value;
        // Little-endian on every host, so both processes agree. BinaryPrimitives throws
        // ArgumentOutOfRangeException if the buffer is shorter than 8 bytes.
        BinaryPrimitives.WriteInt64LittleEndian(buffer, x);
        return 8;
    }

    public static Decimal_18_15 Deserialize(ReadOnlySpan<byte> buffer)
    {
        return new Decimal_18_15(BinaryPrimitives.ReadInt64LittleEndian(buffer));
    }

    /// <summary>
    /// Static fields initialize in declaration order. These limits must stay above MaxValue and
    /// MinValue, which run the checking constructor.
    /// </summary>
    private static readonly long _scale = (long)Math.Pow(10, MaxScale);
    private static readonly long _maxLongValue = ((long)Math.Pow(10, MaxPrecision - MaxScale)) - 1;
    private static readonly long _minLongValue = -_maxLongValue;
    /// <summary>
    /// (10^18 - 1) / 10^15 = 999.999999999999999. The powers of ten involved are exact in double,
    /// so Math.Pow loses no digit.
    /// </summary>
    private static readonly decimal _maxDecimalValue = (((decimal)Math.Pow(10, MaxPrecision)) - 1) / _scale;
    private static readonly decimal _minDecimalValue = -_maxDecimalValue;

    public static Decimal_18_15 MaxValue = new Decimal_18_15(_maxDecimalValue);

    public static Decimal_18_15 MinValue = new Decimal_18_15(_minDecimalValue);
}
