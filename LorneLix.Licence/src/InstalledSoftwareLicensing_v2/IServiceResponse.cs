using System.Xml.Serialization;

namespace LorneLix.Licence.InstalledSoftwareLicensing_v2;

/// <summary>
/// What every answer of the licence service carries: its status and, when it is not Success, why.
/// </summary>
public interface IServiceResponse
{
    ServiceResponseStatus Status { get; }

    string Description { get; }
}

[XmlType(Namespace = "http://www.lornelix.com/Services/InstalledSoftwareLicensing_v2")]
public enum ServiceResponseStatus
{
    Success,

    Failure,

    LicenceSessionLoggedOut,
}
