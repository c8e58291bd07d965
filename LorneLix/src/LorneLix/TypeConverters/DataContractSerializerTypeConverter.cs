/*
 * Converts between a T and the XML text of DataContractSerializer, using one serializer shared by
 * every instance for that T; any input it does not handle goes to TypeConverter's default methods.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace LorneLix.TypeConverters
{
    /// <summary>
    /// Converts a T to and from the XML text that the DataContractSerializer writes for it.
    /// </summary>
    public class DataContractSerializerTypeConverter<T> : TypeConverter
    {
        private static readonly DataContractSerializer Serializer = new DataContractSerializer(typeof(T));

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (!(value is string text))
            {
                return base.ConvertFrom(context, culture, value);
            }

            using (var reader = XmlReader.Create(new StringReader(text)))
            {
                return Serializer.ReadObject(reader);
            }
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Handles only a T converted to string; a null value fails the type test and goes to
            // the base.
            if (destinationType != typeof(string) || !(value is T))
            {
                return base.ConvertTo(context, culture, value, destinationType);
            }

            var text = new StringBuilder();
            // No XML declaration is written, and the writer is disposed, which flushes it, before
            // the text is read.
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                Serializer.WriteObject(writer, value);
            }

            return text.ToString();
        }
    }
}
