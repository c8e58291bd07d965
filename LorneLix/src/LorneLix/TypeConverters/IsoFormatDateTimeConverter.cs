using System;
using System.ComponentModel;
using System.Globalization;

namespace LorneLix.TypeConverters
{
    /// <summary>
    /// Writes a DateTime as round-trip ISO 8601 text ("o", invariant culture) and reads it back
    /// with its kind, so stored settings do not depend on the culture of the machine.
    /// </summary>
    public class IsoFormatDateTimeConverter : DateTimeConverter
    {
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text)
            {
                return DateTime.Parse(text.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }

            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is DateTime dateTime)
            {
                return dateTime.ToString("o", CultureInfo.InvariantCulture);
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
