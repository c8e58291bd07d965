using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.ComponentModel;
using System.Xml.Serialization;

namespace LorneLix.Licence.InstalledSoftwareLicensing_v2;

[GeneratedCode("System.Xml", "4.8.3752.0")]
[Serializable]
[DebuggerStepThrough]
[DesignerCategory("code")]
[XmlType(Namespace = "http://www.lornelix.com/Services/InstalledSoftwareLicensing_v2")]
public class ProductGroupInfo
{
    public string Name { get; set; }
}
