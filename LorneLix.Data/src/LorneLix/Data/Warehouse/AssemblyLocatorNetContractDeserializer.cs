/*
 * Rewrites serialized XML so that each element's z:Assembly attribute names the assembly that
 * actually holds the type in its z:Type, as found in one given assembly. FixStream loads the whole
 * document, and ProcessNodes walks it recursively and edits attributes in place. The edited
 * document is then saved into a new in-memory stream for a deserializer to read.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;

namespace LorneLix.Data.Warehouse
{
    /// <summary>
    /// Extracting type information in .NET serializers aren't relosed to assemblies and will 
    /// therefore load the first matching type is resolved. 
    /// See http://msdn.microsoft.com/en-us/library/ms403292.aspx
    /// </summary>
    public class AssemblyLocatorNetContractDeserializer
    {
        private System.Reflection.Assembly _assembly;

        public AssemblyLocatorNetContractDeserializer(System.Reflection.Assembly assembly)
        {
            _assembly = assembly;
        }

        public Stream FixStream(Stream stream)
        {
            var xmlDoc = new System.Xml.XmlDocument();
            // With no resolver, loading fetches no external DTDs or entities.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(stream);

            ProcessNodes(xmlDoc.ChildNodes);

            MemoryStream s = new MemoryStream();
            xmlDoc.Save(s);

            // The stream is rewound to the start so the caller reads the saved XML from the
            // beginning.
            s.Position = 0;
            return s;
        }

        private void ProcessNodes(XmlNodeList nodes)
        {
            foreach (var n in nodes.Cast<XmlNode>())
            {
                if (n.NodeType == System.Xml.XmlNodeType.Element)
                {
                    // Attributes are matched by their full qualified name, so only the prefix z is
                    // recognised. An element missing either attribute is left alone, but its
                    // children are still visited.
                    var type = n.Attributes.Cast<XmlAttribute>().FirstOrDefault(i => i.Name == "z:Type");
                    var assemblyAttr = n.Attributes.Cast<XmlAttribute>().FirstOrDefault(i => i.Name == "z:Assembly");

                    if (type.IsNotNull() && assemblyAttr.IsNotNull())
                    {
                        string typeName = type.Value;
                        var localType = _assembly.GetType(typeName);

                        // Types the given assembly does not contain keep their recorded assembly
                        // name.
                        if (localType.IsNotNull())
                        {
                            var assembly = localType.Assembly.FullName;

                            if (assembly != assemblyAttr.Value)
                            {
                                assemblyAttr.Value = assembly;
                            }
                        }
                    }

                    // Only element nodes are descended into, so text, comments and the XML
                    // declaration are skipped.
                    ProcessNodes(n.ChildNodes);
                }
            }
        }
    }
}
