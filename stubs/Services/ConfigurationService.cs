// Stand-in for the vendor's configuration service: GetConfigCompressed answers the DataSet kept in
// <folder>/<configId>.xml (DataSet XML with its schema), and IsConfigCurrent compares the caller's hash
// (Base64 MD5 of the DataSet's WriteXml) with that of the same file.
using System;
using System.Data;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace StandIn.Services
{
    public class ConfigurationService : SoapService
    {
        public static readonly XNamespace Namespace = "http://tempuri.org/";

        private readonly string _folder;

        public ConfigurationService(string folder)
        {
            _folder = folder;
        }

        public override string Path => "ConfigurationService.asmx";

        public override XElement Answer(XElement operation)
        {
            string name = operation.Name.LocalName;
            var dataSet = Load((string)operation.Element(Namespace + "configId"));
            XElement result;
            switch (name)
            {
                case "GetConfigCompressed":
                    // The DataSet as a web method returns it: its schema, then its rows as a diffgram.
                    var xml = new StringBuilder();
                    using (var writer = XmlWriter.Create(xml))
                    {
                        writer.WriteStartElement(name + "Result", Namespace.NamespaceName);
                        ((IXmlSerializable)dataSet).WriteXml(writer);
                        writer.WriteEndElement();
                    }
                    result = XElement.Parse(xml.ToString());
                    break;
                case "IsConfigCurrent":
                    result = new XElement(Namespace + (name + "Result"), Hash(dataSet) == (string)operation.Element(Namespace + "hash"));
                    break;
                default:
                    throw new NotSupportedException(name + " is not served by this stand-in.");
            }
            return new XElement(Namespace + (name + "Response"), result);
        }

        private DataSet Load(string configId)
        {
            string file = System.IO.Path.Combine(_folder, System.IO.Path.GetFileName(configId ?? "") + ".xml");
            if (!File.Exists(file))
            {
                throw new FileNotFoundException("No configuration " + configId);
            }
            var dataSet = new DataSet();
            dataSet.ReadXml(file);
            dataSet.AcceptChanges();
            return dataSet;
        }

        private static string Hash(DataSet dataSet)
        {
            using (var stream = new MemoryStream())
            using (var md5 = MD5.Create())
            {
                dataSet.WriteXml(stream);
                stream.Position = 0;
                return Convert.ToBase64String(md5.ComputeHash(stream));
            }
        }
    }
}
