/*
 * Calls the licence service over SOAP. Each public method packs its arguments into an object
 * array, passes it to the inherited Invoke, and casts the first result to that operation's
 * response type. The constructor points Url at the configured service address. GetNewWebSessionID
 * needs no input and returns the web session ID that every other method takes as its first
 * argument, and StartSession returns the LicenceSessionID that UpdateSession and EndSession take.
 * Failures reported by the service come back in each response's Status and Description, while
 * faults and transport errors surface as exceptions from Invoke.
 */
#pragma warning disable 1591

namespace LorneLix.Licence.InstalledSoftwareLicensing_v2;

/// <summary>
/// Proxy for the licence service's InstalledSoftwareLicensing_v2Soap binding (SOAP 1.1, document/literal).
/// Its address is the Licence_com_lornelix_www_InstalledSoftwareLicensing_v2 setting.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
[global::System.Diagnostics.DebuggerStepThroughAttribute()]
[global::System.ComponentModel.DesignerCategoryAttribute("code")]
[global::System.Web.Services.WebServiceBindingAttribute(Name="InstalledSoftwareLicensing_v2Soap", Namespace="http://www.lornelix.com/Services/InstalledSoftwareLicensing_v2")]
public class InstalledSoftwareLicensing_v2 : System.Web.Services.Protocols.SoapHttpClientProtocol {

    public InstalledSoftwareLicensing_v2() {
        // The address is read once, here. Later edits to the setting don't move an existing
        // instance, but assigning Url does.
        this.Url = global::LorneLix.Licence.Properties.Settings.Default.Licence_com_lornelix_www_InstalledSoftwareLicensing_v2;
    }

    /// <summary>
    /// The action string is sent as the SOAPAction header. With Literal use and Wrapped style, the
    /// request is one element named after the method in the given namespace, holding one child
    /// element per parameter.
    /// </summary>
    [global::System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.lornelix.com/Services/InstalledSoftwareLicensing_v2/GetNewWebSessionID", RequestNamespace="http://www.lornelix.com/Services/InstalledSoftwareLicensing_v2", ResponseNamespace="http://www.lornelix.com/Services/InstalledSoftwareLicensing_v2", Use=global::System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=global::System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public GetNewWebSessionID_ServiceResponse GetNewWebSessionID() {
        // Invoke finds this method's attributes by the name passed, so the string must match the
        // method name; with no parameters the request wrapper is empty.
        object[] results = this.Invoke("GetNewWebSessionID", new object[0]);
        // Element 0 holds the return value read from the response wrapper; later elements would
        // hold out or ref parameters, and there are none.
        return ((GetNewWebSessionID_ServiceResponse)(results[0]));
    }

    /// <summary>
    /// Parameter names become the child element names, so renaming webSessionID, gridInfo or
    /// program changes the XML the service receives.
    /// </summary>
    [global::System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.lornelix.com/Services/InstalledSoftwareLicensing_v2/CheckLicences", RequestNamespace="http://www.lornelix.com/Services/InstalledSoftwareLicensing_v2", ResponseNamespace="http://www.lornelix.com/Services/InstalledSoftwareLicensing_v2", Use=global::System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=global::System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public CheckLicences_ServiceResponse CheckLicences(long webSessionID, GridInfo gridInfo, ProgramInfo program) {
        // Values are matched to parameters by position, so this array must keep the order of the
        // method signature.
        object[] results = this.Invoke("CheckLicences", new object[] {
                    webSessionID,
                    gridInfo,
                    program});
        return ((CheckLicences_ServiceResponse)(results[0]));
    }

    [global::System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.lornelix.com/Services/InstalledSoftwareLicensing_v2/Activate", RequestNamespace="http://www.lornelix.com/Services/InstalledSoftwareLicensing_v2", ResponseNamespace="http://www.lornelix.com/Services/InstalledSoftwareLicensing_v2", Use=global::System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=global::System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public Activate_ServiceResponse Activate(long webSessionID, string username, long licenceID, string machineCode) {
        // The order is webSessionID, username, licenceID, machineCode, as in the signature;
        // swapping the two longs would still compile but send the wrong values.
        object[] results = this.Invoke("Activate", new object[] {
                    webSessionID,
                    username,
                    licenceID,
                    machineCode});
        return ((Activate_ServiceResponse)(results[0]));
    }

    /// <summary>
    /// DeActivate takes the same identifiers as Activate without the machine code, and its response
    /// holds only Status and Description.
    /// </summary>
    [global::System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.lornelix.com/Services/InstalledSoftwareLicensing_v2/DeActivate", RequestNamespace="http://www.lornelix.com/Services/InstalledSoftwareLicensing_v2", ResponseNamespace="http://www.lornelix.com/Services/InstalledSoftwareLicensing_v2", Use=global::System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=global::System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public DeActivate_ServiceResponse DeActivate(long webSessionID, string username, long licenceID) {
        object[] results = this.Invoke("DeActivate", new object[] {
                    webSessionID,
                    username,
                    licenceID});
        return ((DeActivate_ServiceResponse)(results[0]));
    }

    /// <summary>
    /// StartSession is the only call that returns a LicenceSessionID, alongside a LicenceInfo; the
    /// information string is sent as given.
    /// </summary>
    [global::System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.lornelix.com/Services/InstalledSoftwareLicensing_v2/StartSession", RequestNamespace="http://www.lornelix.com/Services/InstalledSoftwareLicensing_v2", ResponseNamespace="http://www.lornelix.com/Services/InstalledSoftwareLicensing_v2", Use=global::System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=global::System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public StartSession_ServiceResponse StartSession(long webSessionID, string username, ProgramInfo program, long licenceID, string information) {
        object[] results = this.Invoke("StartSession", new object[] {
                    webSessionID,
                    username,
                    program,
                    licenceID,
                    information});
        return ((StartSession_ServiceResponse)(results[0]));
    }

    /// <summary>
    /// UpdateSession and EndSession take the LicenceSessionID from StartSession rather than the
    /// licence ID, and only UpdateSession returns the licence again.
    /// </summary>
    [global::System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.lornelix.com/Services/InstalledSoftwareLicensing_v2/UpdateSession", RequestNamespace="http://www.lornelix.com/Services/InstalledSoftwareLicensing_v2", ResponseNamespace="http://www.lornelix.com/Services/InstalledSoftwareLicensing_v2", Use=global::System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=global::System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public UpdateSession_ServiceResponse UpdateSession(long webSessionID, string username, long licenceSessionID) {
        object[] results = this.Invoke("UpdateSession", new object[] {
                    webSessionID,
                    username,
                    licenceSessionID});
        return ((UpdateSession_ServiceResponse)(results[0]));
    }

    [global::System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.lornelix.com/Services/InstalledSoftwareLicensing_v2/EndSession", RequestNamespace="http://www.lornelix.com/Services/InstalledSoftwareLicensing_v2", ResponseNamespace="http://www.lornelix.com/Services/InstalledSoftwareLicensing_v2", Use=global::System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=global::System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public EndSession_ServiceResponse EndSession(long webSessionID, string username, long licenceSessionID) {
        object[] results = this.Invoke("EndSession", new object[] {
                    webSessionID,
                    username,
                    licenceSessionID});
        return ((EndSession_ServiceResponse)(results[0]));
    }

    /// <summary>
    /// An absent array element in the response leaves ProductOptions null, so callers should handle
    /// null as well as an empty array.
    /// </summary>
    [global::System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.lornelix.com/Services/InstalledSoftwareLicensing_v2/GetTrialProductOptions", RequestNamespace="http://www.lornelix.com/Services/InstalledSoftwareLicensing_v2", ResponseNamespace="http://www.lornelix.com/Services/InstalledSoftwareLicensing_v2", Use=global::System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=global::System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public GetTrialProductOptions_ServiceResponse GetTrialProductOptions(long webSessionID, string username, ProgramInfo program) {
        object[] results = this.Invoke("GetTrialProductOptions", new object[] {
                    webSessionID,
                    username,
                    program});
        return ((GetTrialProductOptions_ServiceResponse)(results[0]));
    }

    /// <summary>
    /// OrderProductOption answers with a LicenceInfo, the same shape that StartSession and
    /// UpdateSession return.
    /// </summary>
    [global::System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.lornelix.com/Services/InstalledSoftwareLicensing_v2/OrderProductOption", RequestNamespace="http://www.lornelix.com/Services/InstalledSoftwareLicensing_v2", ResponseNamespace="http://www.lornelix.com/Services/InstalledSoftwareLicensing_v2", Use=global::System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=global::System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public OrderProductOption_ServiceResponse OrderProductOption(long webSessionID, string username, long productOptionID) {
        object[] results = this.Invoke("OrderProductOption", new object[] {
                    webSessionID,
                    username,
                    productOptionID});
        // Invoke blocks until the response arrives or the inherited Timeout expires, so every
        // method here is synchronous.
        return ((OrderProductOption_ServiceResponse)(results[0]));
    }
}
