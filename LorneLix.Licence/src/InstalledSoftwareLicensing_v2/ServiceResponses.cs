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
public class GetNewWebSessionID_ServiceResponse : IServiceResponse
{
    public ServiceResponseStatus Status { get; set; }

    public string Description { get; set; }

    public long WebSessionID { get; set; }
}

[GeneratedCode("System.Xml", "4.8.3752.0")]
[Serializable]
[DebuggerStepThrough]
[DesignerCategory("code")]
[XmlType(Namespace = "http://www.lornelix.com/Services/InstalledSoftwareLicensing_v2")]
public class CheckLicences_ServiceResponse : IServiceResponse
{
    public ServiceResponseStatus Status { get; set; }

    public string Description { get; set; }

    public LicenceInfo[] Licences { get; set; }
}

[GeneratedCode("System.Xml", "4.8.3752.0")]
[Serializable]
[DebuggerStepThrough]
[DesignerCategory("code")]
[XmlType(Namespace = "http://www.lornelix.com/Services/InstalledSoftwareLicensing_v2")]
public class Activate_ServiceResponse : IServiceResponse
{
    public ServiceResponseStatus Status { get; set; }

    public string Description { get; set; }

    public string LicenceActivationCode { get; set; }
}

[GeneratedCode("System.Xml", "4.8.3752.0")]
[Serializable]
[DebuggerStepThrough]
[DesignerCategory("code")]
[XmlType(Namespace = "http://www.lornelix.com/Services/InstalledSoftwareLicensing_v2")]
public class DeActivate_ServiceResponse : IServiceResponse
{
    public ServiceResponseStatus Status { get; set; }

    public string Description { get; set; }
}

[GeneratedCode("System.Xml", "4.8.3752.0")]
[Serializable]
[DebuggerStepThrough]
[DesignerCategory("code")]
[XmlType(Namespace = "http://www.lornelix.com/Services/InstalledSoftwareLicensing_v2")]
public class StartSession_ServiceResponse : IServiceResponse
{
    public ServiceResponseStatus Status { get; set; }

    public string Description { get; set; }

    public LicenceInfo Licence { get; set; }

    public long LicenceSessionID { get; set; }
}

[GeneratedCode("System.Xml", "4.8.3752.0")]
[Serializable]
[DebuggerStepThrough]
[DesignerCategory("code")]
[XmlType(Namespace = "http://www.lornelix.com/Services/InstalledSoftwareLicensing_v2")]
public class UpdateSession_ServiceResponse : IServiceResponse
{
    public ServiceResponseStatus Status { get; set; }

    public string Description { get; set; }

    public LicenceInfo Licence { get; set; }
}

[GeneratedCode("System.Xml", "4.8.3752.0")]
[Serializable]
[DebuggerStepThrough]
[DesignerCategory("code")]
[XmlType(Namespace = "http://www.lornelix.com/Services/InstalledSoftwareLicensing_v2")]
public class EndSession_ServiceResponse : IServiceResponse
{
    public ServiceResponseStatus Status { get; set; }

    public string Description { get; set; }
}

[GeneratedCode("System.Xml", "4.8.3752.0")]
[Serializable]
[DebuggerStepThrough]
[DesignerCategory("code")]
[XmlType(Namespace = "http://www.lornelix.com/Services/InstalledSoftwareLicensing_v2")]
public class GetTrialProductOptions_ServiceResponse : IServiceResponse
{
    public ServiceResponseStatus Status { get; set; }

    public string Description { get; set; }

    public ProductOptionInfo[] ProductOptions { get; set; }
}

[GeneratedCode("System.Xml", "4.8.3752.0")]
[Serializable]
[DebuggerStepThrough]
[DesignerCategory("code")]
[XmlType(Namespace = "http://www.lornelix.com/Services/InstalledSoftwareLicensing_v2")]
public class OrderProductOption_ServiceResponse : IServiceResponse
{
    public ServiceResponseStatus Status { get; set; }

    public string Description { get; set; }

    public LicenceInfo Licence { get; set; }
}
