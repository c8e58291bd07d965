using System;
using System.Net;

// The SOAP text of saved settings names this namespace in assembly LorneLix.Net.Http
// (see the fix-up in HttpEngine.DeserializeSettings), so the class keeps this spelling.
namespace lornelix.Net.Http
{
    /// <summary>
    /// The proxy settings of the HttpEngine, saved with the SoapFormatter into proxy.xml.
    /// NetworkCredential is not serializable, so its parts are kept as strings.
    /// </summary>
    [Serializable]
    public class HttpEngineSettings
    {
        private bool useSystemSettings = true;
        private bool useCustomProxy;
        private bool useAutoProxyScript;
        private bool useSpecifiedCredentials;
        private WebProxy customProxy;
        private string autoProxyScript;
        private string userName;
        private string password;
        private string domain;
        private int timeout = 100000;

        public bool UseSystemSettings
        {
            get { return useSystemSettings; }
            set { useSystemSettings = value; }
        }

        public bool UseCustomProxy
        {
            get { return useCustomProxy; }
            set { useCustomProxy = value; }
        }

        public bool UseAutoProxyScript
        {
            get { return useAutoProxyScript; }
            set { useAutoProxyScript = value; }
        }

        public bool UseSpecifiedCredentials
        {
            get { return useSpecifiedCredentials; }
            set { useSpecifiedCredentials = value; }
        }

        public WebProxy CustomProxy
        {
            get { return customProxy; }
            set { customProxy = value; }
        }

        public string AutoProxyScript
        {
            get { return autoProxyScript; }
            set { autoProxyScript = value; }
        }

        public NetworkCredential Credentials
        {
            get
            {
                if (userName == null)
                {
                    return null;
                }
                return new NetworkCredential(userName, password, domain);
            }
            set
            {
                userName = value == null ? null : value.UserName;
                password = value == null ? null : value.Password;
                domain = value == null ? null : value.Domain;
            }
        }

        /// <summary>
        /// Timeout of each request, in milliseconds.
        /// </summary>
        public int Timeout
        {
            get { return timeout; }
            set { timeout = value; }
        }
    }
}
