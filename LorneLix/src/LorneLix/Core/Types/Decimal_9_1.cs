namespace LorneLix.Core.Types;

using System;
using System.Buffers.Binary;
using System.Runtime.CompilerServices;
using System.Diagnostics;

/// <summary>
/// A decimal value with precission of 9 and scale of 1. This type can be used instead of the decimal type in inter-process communications.
/// </summary>
/// <remarks>
/// <para>
/// Decimal precision:
/// </para>
/// <para>
/// The maximum precision of a Decimal_9_1 value is 9 digits. A Decimal_9_1 value can represent numbers in the range from negative 99999999.9 to positive 99999999.9.
/// However, the maximum number of decimal places is 1.
/// </para>
/// </remarks>
[DebuggerDisplay("{ToString(),nq}")]
public readonly struct Decimal_9_1
    : IEquatable<Decimal_9_1>
    , IEquatable<decimal>
    , IComparable
    , IComparable<Decimal_9_1>
    , IComparable<decimal>
    , IFormattable
{
    private const int MaxPrecision = 9;

    /// <summary>
    /// Every stored value is the number times 10, held in an int. All instances share this scale,
    /// so raw ints compare directly.
    /// </summary>
    private const int MaxScale = 1;

    //
    // 4-byte representation of the value, expected to be an integer.
    // For example a decimal value 123.4 will be multiplied by 10 to become an int32 number 1234
    // 
    private readonly int _value;

    /// <summary>
    /// Stores the raw scaled int with no range or scale check. FromBits, Deserialize and the
    /// arithmetic operators all go through here.
    /// </summary>
    private Decimal_9_1(int value)
    {
        _value = value;
    }

    /// <summary>
    /// Accepts a decimal only when its stored scale is at most 1 and its value lies within
    /// ±99999999.9. Otherwise it throws ArgumentOutOfRangeException.
    /// </summary>
    public Decimal_9_1(decimal value)
    {
        /*
        For value 123.4 the value Bits are:
        lo 1234
        mid 0
        hi 0
        flags 65536

        lo, mid and hi are 32 bit integers that the decimal constructor requires to assemble a 96-bit value (12 bytes)
        .Net Decimal uses a 12 byte (128 bit value 96 + 32 bits allocated for sign, scale and empty data)
        The flags contain the sattered bits for sign, scale and empty data
        The format of flags is as follows
        0-15 Unused
        16-23 Scale
        24-30 Unused
        31 Sign bit
        This is an example of the value 1234 which has a sign of 0 (positive) and a scale of 1

        00000000 00000001 0000000 0
        ^pad^    ^scale^  unused?
        ^pad^

        Our structure will only store a single 32 bit int value and assume that the value is not huge
        */

        var bits = Decimal.GetBits(value);

        if (bits[2] != 0)
        {
            throw new ArgumentOutOfRangeException(nameof(value), $"value must have precission of {MaxPrecision} or less");
        }

        // With both upper words zero, the mantissa fits the 32-bit low word. That alone does not
        // bound it to int; the range checks below do.
        if (bits[1] != 0)
        {
            throw new ArgumentOutOfRangeException(nameof(value), $"value must have precission of {MaxPrecision} or less");
        }

        // Extract the scale form the flags next to sign
        var scale = (byte)((bits[3] >> 16) & 0x7F);
        // This is the stored scale, so 1.00m is rejected while 1.0m passes. A scale of at most 1
        // makes value * 10 a whole number.
        if (scale > MaxScale)
        {
            throw new ArgumentOutOfRangeException($"{nameof(Decimal_9_1)} does not support scale greater than {MaxScale}");
        }

        // 99999999.9 * 10 = 999999999, below int.MaxValue (2147483647), so the cast below cannot
        // overflow.
        if (value > _maxValue)
        {
            throw new ArgumentOutOfRangeException(nameof(value), $"Value must be less than or equal to {_maxValue}");
        }

        if (value < _minValue)
        {
            throw new ArgumentOutOfRangeException(nameof(value), $"Value must be greater than or equal to {_minValue}");
        }

        // Example: 123.4m * 10 = 1234.
        _value = (int)(value * _scale);
    }

    /// <summary>
    /// Convert implicitly to decimal
    /// </summary>
    public static implicit operator decimal(Decimal_9_1 a)
    {
        // The magnitude fits the low word, and the result always has scale 1: 1234 gives 123.4 and
        // 5 gives 0.5.
        return a._value >= 0
            ? new decimal(a._value, 0, 0, false, MaxScale)
            : new decimal(a._value * -1, 0, 0, true, MaxScale);
    }

    /// <summary>
    /// Convert explicitly to double
    /// </summary>
    public static explicit operator double(Decimal_9_1 a)
    {
        // Divides in decimal, which is exact for a division by 10, then converts to double once.
        return (double)((decimal)a._value / _scale);
    }


    /// <summary>
    /// Convert from integer number implicitly.
    /// </summary>
    public static implicit operator Decimal_9_1(int value)
    {
        // The int is promoted to decimal here, so whole numbers up to 99999999 convert. Failures
        // throw ArgumentOutOfRangeException, not InvalidCastException.
        if (value > _maxValue)
        {
            throw new ArgumentOutOfRangeException(nameof(value), $"Value must be less than or equal to {_maxValue}");
        }

        if (value < _minValue)
        {
            throw new ArgumentOutOfRangeException(nameof(value), $"Value must be greater than or equal to {_minValue}");
        }

        // The multiplication is done in decimal: 99999999 * 10 = 999999990, which fits in int.
        return new Decimal_9_1((int)(value * _scale));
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
        if (value is Decimal_9_1)
        {
            var number = (Decimal_9_1)value;
            return Equals(number);
        }

        return false;
    }

    /// <summary>
    /// Returns a value indicating whether the current instance is equal to the specified scaled integer.
    /// </summary>
    /// <param name="other">An object to compare with this object.</param>
    /// <returns>true if the current instance is equal to the other parameter; otherwise, false.</returns>
    public bool Equals(Decimal_9_1 other)
    {
        return _value == other._value;
    }

    public bool Equals(decimal other)
    {
        // decimal equality ignores scale, so 12m equals the 12.0 this converts to.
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
    /// <param name="value">A boxed Decimal_9_1 value to compare, or null.</param>
    /// <returns>A signed number indicating the relative values of this instance and the value parameter.
    /// Less than zero: This instance is less than value.
    /// Zero: This instance is equal to value.
    /// Greater than zero: This instance is greater than value, or value is null.
    /// </returns>
    /// <exception cref="ArgumentException">value is not a Decimal_9_1.</exception>
    public int CompareTo(object? value)
    {
        // null is less than everything.
        if (value is null)
        {
            // Any instance sorts after null, per the IComparable convention.
            return 1;
        }
        if (value is not Decimal_9_1)
        {
            throw new ArgumentException($"Argument must be {nameof(Decimal_9_1)}");
        }

        var number = (Decimal_9_1)value;

        return CompareTo(number);
    }

    public int CompareTo(Decimal_9_1 other)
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
    /// The operators compare raw ints, which is exact only because the scale is fixed at 1.
    /// </summary>
    public static bool operator ==(Decimal_9_1 first, Decimal_9_1 second)
    {
        return first._value == second._value;
    }

    public static bool operator !=(Decimal_9_1 first, Decimal_9_1 second)
    {
        return !(first._value == second._value);
    }

    public static bool operator <(Decimal_9_1 first, Decimal_9_1 second)
    {
        return first._value < second._value;
    }

    public static bool operator <=(Decimal_9_1 first, Decimal_9_1 second)
    {
        return first._value <= second._value;
    }

    public static bool operator >(Decimal_9_1 first, Decimal_9_1 second)
    {
        return first._value > second._value;
    }

    public static bool operator >=(Decimal_9_1 first, Decimal_9_1 second)
    {
        return first._value >= second._value;
    }


    /// <remarks>
    /// DEVNOTE: We do not anticipate this function will ever be called.
    /// </remarks>
    public static Decimal_9_1 operator +(Decimal_9_1 first, Decimal_9_1 second)
    {
        // checked throws OverflowException on int overflow, and CheckRange throws it for a result
        // outside MinValue to MaxValue.
        return CheckRange(checked(first._value + second._value));
    }

    /// <remarks>
    /// DEVNOTE: We do not anticipate this function will ever be called.
    /// </remarks>
    public static Decimal_9_1 operator -(Decimal_9_1 first, Decimal_9_1 second)
    {
        return CheckRange(checked(first._value - second._value));
    }

    private static Decimal_9_1 CheckRange(int value)
    {
        if (value > _maxValue * _scale || value < _minValue * _scale)
        {
            throw new OverflowException($"Value must be between {_minValue} and {_maxValue}");
        }

        return new Decimal_9_1(value);
    }

    /// <remarks>
    /// DEVNOTE: We do not anticipate this function will ever be called.
    /// </remarks>
    public static Decimal_9_1 operator -(Decimal_9_1 value)
    {
        return new Decimal_9_1(-value._value);
    }

    #endregion

    #region IFormattable interface

    public override string ToString()
    {
        // The decimal carries scale 1, so 12 prints as "12.0".
        return ((decimal)this).ToString();
    }

    public string ToString(string? format, IFormatProvider? formatProvider)
    {
        return ((decimal)this).ToString(format, formatProvider);
    }

    #endregion
    /// <summary>
    /// Gets the binary representation of this decimal-embedded int32
    /// </summary>
    public static int GetBits(Decimal_9_1 value)
    {
        return value._value;
    }

    /// <summary>
    /// Creates an instance of Decimal_9_1 from raw int32 value.
    /// </summary>
    /// <param name="value">Raw int32 value to load.</param>
    public static Decimal_9_1 FromBits(int value)
    {
        // Any int is accepted, including values outside MinValue..MaxValue.
        return new Decimal_9_1(value);
    }

    public static int SerializedSize()
    {
        // Must match the byte count that Serialize writes and Deserialize reads.
        return sizeof(int);
    }

    public static int Serialize(Decimal_9_1 d, Span<byte> buffer)
    {
        var x = d._value;
        // Little-endian on every host, so both processes agree. BinaryPrimitives throws
        // ArgumentOutOfRangeException if the buffer is shorter than 4 bytes.
        BinaryPrimitives.WriteInt32LittleEndian(buffer, x);
        return sizeof(int);
    }

    public static Decimal_9_1 Deserialize(ReadOnlySpan<byte> buffer)
    {
        return new Decimal_9_1(BinaryPrimitives.ReadInt32LittleEndian(buffer));
    }

    /// <summary>
    /// Static fields initialize in declaration order. These limits must stay above MaxValue and
    /// MinValue, which run the checking constructor.
    /// </summary>
    private static readonly decimal _scale = (decimal)Math.Pow(10, MaxScale);
    /// <summary>
    /// (10^9 - 1) / 10 = 99999999.9.
    /// </summary>
    private static readonly decimal _maxValue = (((decimal)Math.Pow(10, MaxPrecision)) - 1) / _scale;
    private static readonly decimal _minValue = -_maxValue;

    public static Decimal_9_1 MaxValue = new Decimal_9_1(_maxValue);

    public static Decimal_9_1 MinValue = new Decimal_9_1(_minValue);
}
