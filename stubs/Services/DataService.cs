// Stand-in for the vendor's data service (DataService.asmx) and its file hosts, over a folder:
// <folder>/<FileType>.xsd is a file type's schema and <folder>/<FileType>/ holds its data files, each named
// with its 16-digit file time (e.g. Prices_2024050112000000.xml), which is its order identifier.
// GetIndex* lists the files of each asked type newer than the caller's last order identifier, oldest first,
// up to its limit; VerifyFiles* lists those of the given files still in the folder; GetSchema* answers the
// schemas. The listed files are served over HTTP by the same server, under /DataFiles/<FileType>/.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace StandIn.Services
{
    public class DataService : SoapService
    {
        public static readonly XNamespace Namespace = "http://www.dataservices.example/Services/Data";

        private const string FilesPath = "/DataFiles/";
        private static readonly Regex OrderIdentifier = new Regex("[0-9]{16}");

        private readonly string _folder;

        public DataService(string folder)
        {
            _folder = folder;
        }

        public override string Path => "DataService.asmx";

        /// <summary>
        /// How long each file takes to serve.
        /// </summary>
        public TimeSpan FileDelay { get; set; }

        /// <summary>
        /// The LicenceID of the last call.
        /// </summary>
        public long LastLicenceId { get; private set; }

        public override XElement Answer(XElement operation) => Answer(operation, null);

        public override XElement Answer(XElement operation, Uri requestUrl)
        {
            string name = operation.Name.LocalName;
            LastLicenceId = (long)operation.Elements().Single(e => e.Name.LocalName == "LicenceID");
            object result;
            switch (name.Replace("BZip2", string.Empty))
            {
                case "GetIndex":
                case "GetIndexSynchronous":
                    result = Index(requestUrl, operation.Descendants(Namespace + "DataFileTypeIndexRequest").Select(r =>
                        Listed((string)r.Element(Namespace + "DataFileTypeId"), (string)r.Element(Namespace + "LastOrderIdentifier"))
                            .Take((int)r.Element(Namespace + "ResultLimiter"))));
                    break;
                case "VerifyFiles":
                    // The files of the diffgram's current rows (not its diffgr:before rows).
                    var files = operation.Descendants().Where(e => e.Name.LocalName == "DataFileType" && e.Ancestors().All(a => a.Name.LocalName != "before"))
                        .SelectMany(type => type.Descendants().Where(e => e.Name.LocalName == "Files")
                            .Select(f => File(FileType(type), (string)f.Elements().First(e => e.Name.LocalName == "Name"))));
                    result = Index(requestUrl, files.Where(System.IO.File.Exists).GroupBy(FileTypeOfPath));
                    break;
                case "GetSchema":
                    result = operation.Descendants(Namespace + "string")
                        .Select(id => System.IO.Path.Combine(_folder, System.IO.Path.GetFileName((string)id) + ".xsd"))
                        .Select(xsd => System.IO.File.Exists(xsd) ? System.IO.File.ReadAllText(xsd) : null).ToArray();
                    break;
                default:
                    throw new NotSupportedException(name + " is not served by this stand-in.");
            }
            return new XElement(Namespace + (name + "Response"), Serialize(name + "Result", result));
        }

        public override byte[] GetFile(string path)
        {
            if (!path.StartsWith(FilesPath, StringComparison.Ordinal))
            {
                return null;
            }
            var parts = path.Substring(FilesPath.Length).Split('/');
            var file = parts.Length == 2 ? File(Uri.UnescapeDataString(parts[0]), Uri.UnescapeDataString(parts[1])) : null;
            if (file == null || !System.IO.File.Exists(file))
            {
                return null;
            }
            Thread.Sleep(FileDelay);
            return System.IO.File.ReadAllBytes(file);
        }

        private string File(string fileType, string name) =>
            System.IO.Path.Combine(_folder, System.IO.Path.GetFileName(fileType ?? ""), System.IO.Path.GetFileName(name ?? ""));

        private static string FileType(XElement dataFileType) => (string)dataFileType.Elements().First(e => e.Name.LocalName == "FileType");

        private static string FileTypeOfPath(string file) => System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(file));

        private static string OrderOf(string file) => OrderIdentifier.Matches(System.IO.Path.GetFileName(file)).Cast<Match>().LastOrDefault()?.Value;

        /// <summary>
        /// The type's files newer than lastOrderIdentifier, oldest first.
        /// </summary>
        private IEnumerable<string> Listed(string fileType, string lastOrderIdentifier)
        {
            var folder = System.IO.Path.Combine(_folder, System.IO.Path.GetFileName(fileType ?? ""));
            if (!Directory.Exists(folder))
            {
                return Enumerable.Empty<string>();
            }
            return Directory.GetFiles(folder)
                .Where(f => OrderOf(f) != null && string.CompareOrdinal(OrderOf(f), lastOrderIdentifier ?? "") > 0)
                .OrderBy(OrderOf, StringComparer.Ordinal);
        }

        /// <summary>
        /// The DataFileSet the proxy reads: the service, per file type a host (this server), per host its files.
        /// </summary>
        private static DataSet Index(Uri requestUrl, IEnumerable<IEnumerable<string>> filesPerType)
        {
            var set = NewDataFileSet();
            var serviceUrl = requestUrl.GetLeftPart(UriPartial.Path);
            set.Tables["WebService"].Rows.Add(serviceUrl);
            foreach (var files in filesPerType.Select(f => f.ToList()).Where(f => f.Count > 0))
            {
                var fileType = FileTypeOfPath(files[0]);
                var type = set.Tables["DataFileType"].Rows.Add(null, fileType, serviceUrl);
                var host = set.Tables["Host"].Rows.Add(null, requestUrl.Scheme, requestUrl.Host, requestUrl.Port,
                    FilesPath + Uri.EscapeDataString(fileType) + "/", null, null, null, type["DataFileType_Id"]);
                foreach (var file in files)
                {
                    using (var md5 = MD5.Create())
                    {
                        var bytes = System.IO.File.ReadAllBytes(file);
                        set.Tables["Files"].Rows.Add(System.IO.Path.GetFileName(file), (long)bytes.Length,
                            Convert.ToBase64String(md5.ComputeHash(bytes)), OrderOf(file), 0L, null, host["Host_Id"]);
                    }
                }
            }
            set.AcceptChanges();
            return set;
        }

        /// <summary>
        /// The DataFileSet's tables, columns and nested relations, as the proxy's typed DataSet has them.
        /// </summary>
        private static DataSet NewDataFileSet()
        {
            var set = new DataSet("DataFileSet");
            DataTable Table(string name, params (string Name, Type Type)[] columns)
            {
                var table = set.Tables.Add(name);
                foreach (var (column, type) in columns)
                {
                    table.Columns.Add(column, type).ColumnMapping = column.EndsWith("_Id") ? MappingType.Hidden : MappingType.Element;
                }
                table.PrimaryKey = table.Columns.Cast<DataColumn>().Take(name == "Files" ? 0 : 1).ToArray();
                if (table.PrimaryKey.Length == 1 && table.PrimaryKey[0].DataType == typeof(int))
                {
                    table.PrimaryKey[0].AutoIncrement = true;
                }
                return table;
            }
            var webService = Table("WebService", ("Url", typeof(string)));
            var dataFileType = Table("DataFileType", ("DataFileType_Id", typeof(int)), ("FileType", typeof(string)), ("Url", typeof(string)));
            dataFileType.Columns["Url"].ColumnMapping = MappingType.Hidden;
            var host = Table("Host", ("Host_Id", typeof(int)), ("Scheme", typeof(string)), ("Address", typeof(string)), ("Port", typeof(int)), ("Path", typeof(string)),
                ("Username", typeof(string)), ("Password", typeof(string)), ("Domain", typeof(string)), ("DataFileType_Id", typeof(int)));
            var files = Table("Files", ("Name", typeof(string)), ("Size", typeof(long)), ("ContentIdentifier", typeof(string)), ("OrderIdentifier", typeof(string)),
                ("TicksOffsetFromUtc", typeof(long)), ("LocalFileName", typeof(string)), ("Host_Id", typeof(int)));
            set.Relations.Add(new DataRelation("WebService_DataFileType", webService.Columns["Url"], dataFileType.Columns["Url"]) { Nested = true });
            set.Relations.Add(new DataRelation("DataFileType_Host", dataFileType.Columns["DataFileType_Id"], host.Columns["DataFileType_Id"]) { Nested = true });
            set.Relations.Add(new DataRelation("Host_Files", host.Columns["Host_Id"], files.Columns["Host_Id"]) { Nested = true });
            return set;
        }

        /// <summary>
        /// The result element as a web method writes it: a DataSet as its schema and a diffgram, a string array as string elements.
        /// </summary>
        private static XElement Serialize(string name, object result)
        {
            if (result is string[] strings)
            {
                return new XElement(Namespace + name, strings.Select(s => s == null
                    ? new XElement(Namespace + "string", new XAttribute(XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance") + "nil", true))
                    : new XElement(Namespace + "string", s)));
            }
            var xml = new StringBuilder();
            using (var writer = XmlWriter.Create(xml))
            {
                writer.WriteStartElement(name, Namespace.NamespaceName);
                ((IXmlSerializable)result).WriteXml(writer);
                writer.WriteEndElement();
            }
            return XElement.Parse(xml.ToString());
        }
    }
}
