/*
 * Lets TypeDescriptor-based code turn an Enumeration into its backing TValue or a string, and back
 * again. Incoming strings are first parsed into a TValue by the converter registered for TValue,
 * then resolved to an instance with ParseFromValue. Outgoing strings go the reverse way, through
 * the same TValue converter when it can handle strings. Other inputs and destinations are handed
 * to the base TypeConverter.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using LorneLix.Enumerations;

namespace LorneLix.TypeConverters
{
    public class EnumerationTypeConverter<TEnum, TValue> : TypeConverter where TEnum : Enumeration<TEnum, TValue>
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || sourceType == typeof(TValue) || base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(TValue) || destinationType == typeof(InstanceDescriptor) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // A raw backing value skips string parsing entirely.
            if (value is TValue val)
            {
                return Enumeration<TEnum, TValue>.ParseFromValue(val);
            }

            if (value is string str)
            {
                var converter = TypeDescriptor.GetConverter(typeof(TValue));

                // If TValue has no converter that accepts strings, the string falls through to the
                // base class, which throws NotSupportedException for it.
                if (converter != null && converter.CanConvertFrom(typeof(string)))
                {
                    var backingValue = converter.ConvertFromString(str);

                    if (backingValue == null)
                    {
                        throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Failed to convert '{0}' to '{1}'.", str, typeof(TEnum)));
                    }
                    else
                    {
                        // With int as TValue, "3" is parsed to 3, and ParseFromValue(3) returns
                        // the instance whose Value is 3.
                        return Enumeration<TEnum, TValue>.ParseFromValue((TValue)backingValue);
                    }
                }
            }

            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (value is Enumeration<TEnum, TValue> enumerationValue)
            {
                if (destinationType == typeof(TValue))
                {
                    return enumerationValue.Value;
                }

                if (destinationType == typeof(string))
                {
                    var converter = TypeDescriptor.GetConverter(typeof(TValue));

                    if (converter != null && converter.CanConvertFrom(typeof(string)))
                    {
                        // Using the TValue converter keeps the text in the same form that
                        // ConvertFrom expects to read back.
                        return converter.ConvertToString(enumerationValue.Value);
                    }

                    // Fallback when TValue has no string-capable converter.
                    return enumerationValue.Value.ToString();
                }
            }

            // Non-enumeration values and other destination types are handled by the base class.
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
