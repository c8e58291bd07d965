#pragma warning disable 1591

namespace LorneLix.Configuration.REF_ConfigurationService {
    
    /// <summary>
    /// Proxy for the configuration service's ConfigurationServiceSoap binding (SOAP 1.1, document/literal).
    /// ConfigurationManager points Url at its ConfigurationServiceUrl before each call.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Web.Services.WebServiceBindingAttribute(Name="ConfigurationServiceSoap", Namespace="http://tempuri.org/")]
    public class ConfigurationService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public ConfigurationService() {
            // Starting endpoint for a new instance; assigning Url afterwards redirects every later
            // call.
            this.Url = "https://configuration.example/Services/ConfigurationService.asmx";
        }
        
        /// <summary>
        /// In the wrapped literal style the request body is one element named after the method,
        /// with the parameters as its child elements. The SOAPAction header carries the attribute's
        /// first argument.
        /// </summary>
        [global::System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetConfigCompressed", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=global::System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=global::System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet GetConfigCompressed(string configId, string product, long licenceId, string programVersion) {
            // Invoke serializes this array by position against the method's parameter list, so the
            // order must match the signature.
            object[] results = this.Invoke("GetConfigCompressed", new object[] {
                        configId,
                        product,
                        licenceId,
                        programVersion});
            return ((System.Data.DataSet)(results[0]));
        }
        
        [global::System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IsConfigCurrent", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=global::System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=global::System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool IsConfigCurrent(string configId, string product, long licenceId, string programVersion, string hash) {
            object[] results = this.Invoke("IsConfigCurrent", new object[] {
                        configId,
                        product,
                        licenceId,
                        programVersion,
                        hash});
            return ((bool)(results[0]));
        }
    }
}
