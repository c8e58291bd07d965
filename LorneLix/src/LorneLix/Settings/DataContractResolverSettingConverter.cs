/*
 * Converts setting values to and from indented XML text using DataContractSerializer, with a
 * DataContractResolver supplied by the derived class mapping types during serialisation. Writing
 * stamps the text with the type's current version from GetCurrentVersionOfType. Reading goes
 * through SettingConverter.ConvertFromSerialisedForm, which checks the stored version before
 * ConvertFromSerialisedFormInternal runs. Each call builds a fresh serializer for T.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;

namespace lornelix.Settings
{
    public abstract class DataContractResolverSettingConverter : SettingConverter
    {
        private readonly DataContractResolver _dataContractResolver;

        protected DataContractResolverSettingConverter(DataContractResolver dataContractDataContractResolver)
        {
            _dataContractResolver = dataContractDataContractResolver;
        }

        private DataContractSerializer CreateSerializer<T>()
        {
            var knownTypes = Enumerable.Empty<Type>();
            // No known types are passed, so other types in the graph must be mapped by the
            // resolver. int.MaxValue lifts the object-count limit. The two false flags keep
            // extension data and write shared references as separate copies.
            return new DataContractSerializer(typeof(T), knownTypes, int.MaxValue, false, false, null, _dataContractResolver);
        }

        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
        protected override T ConvertFromSerialisedFormInternal<T>(string value, Version version)
        {
            var serializer = CreateSerializer<T>();

            using (var stringReader = new StringReader(value))
            {
                using (var xmlReader = XmlReader.Create(stringReader))
                {
                    var result = serializer.ReadObject(xmlReader);
                    // A null from ReadObject is turned into an exception, so this path never
                    // returns a null T.
                    if(result == null)
                    {
                        throw new InvalidOperationException(
                            string.Format(
                                CultureInfo.InvariantCulture, "Cannot convert '{0}' from the serialised form.",
                                typeof(T).Name));
                    }

                    return (T) result;
                }
            }
        }

        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
        public override SettingSerialisationResult ConvertToSerialisedForm<T>(T value)
        {
            var serializer = CreateSerializer<T>();

            using (var stringWriter = new StringWriter(CultureInfo.InvariantCulture))
            {
                var settings = new XmlWriterSettings {Indent = true};
                using (var xmlWriter = XmlWriter.Create(stringWriter, settings))
                {
                    serializer.WriteObject(xmlWriter, value);
                }
                // ToString runs after the XmlWriter's using block has disposed it, which flushes
                // its buffered output into stringWriter; reading it earlier could give incomplete
                // XML.
                return new SettingSerialisationResult(stringWriter.ToString(), GetCurrentVersionOfType<T>());
            }
        }
    }
}
