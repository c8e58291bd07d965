// Stand-in for the vendor's licence service (InstalledSoftwareLicensing_v2): it refuses every call, always.
// Each operation is answered with its *_ServiceResponse holding Status Failure and the refusal's text; it
// never hands out a session, a licence, an activation code or a trial.
using System.Xml.Linq;

namespace StandIn.Services
{
    public class LicenceService : SoapService
    {
        public static readonly XNamespace Namespace = "http://www.lornelix.com/Services/InstalledSoftwareLicensing_v2";

        public const string Refusal = "The licence service refused the request: no licence is available.";

        public override string Path => "InstalledSoftwareLicensing_v2.asmx";

        public override XElement Answer(XElement operation)
        {
            string name = operation.Name.LocalName;
            return new XElement(Namespace + (name + "Response"),
                new XElement(Namespace + (name + "Result"),
                    new XElement(Namespace + "Status", "Failure"),
                    new XElement(Namespace + "Description", Refusal)));
        }
    }
}
