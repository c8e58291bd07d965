using System;
using System.Globalization;
using System.Net;
using System.Diagnostics;
using System.IO;
using Serilog;
using System.Web.Services.Protocols;
using System.Reflection;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Soap;
using System.Text;
using System.Web.Services;
using System.Windows.Forms;
using System.Xml;
using lornelix.Net.Http;

namespace LorneLix.Net.Http
{
	/// <summary>
	/// Http class for making web service calls through proxy.
	/// </summary>
    public static class HttpEngine
	{
	    private static readonly ILogger _logger = Log.ForContext(typeof (HttpEngine));

        private static bool isInitialised = false;
		public const string PROXYCONFIGNAME = "proxy.xml";
	    private const short maxNumberOf407Errors = 3;
		private const Int32 transferBufferSize = 1024;
		private static readonly object syncRoot;
		public static string[] TEST_URLS = new[] { "http://www.vendor-site.example", "http://www.test-server.example" };
		#region Constructors

		static HttpEngine()
		{
            syncRoot = new object();
            Settings = new HttpEngineSettings();
		}

		#endregion

		[Conditional("DEBUG")]
		private static void AssertIsInitialised()
		{

		}


		/// <summary>
		/// Use this event to set the credentials required to access a proxy. The event is raised when a
		/// ProxyAuthenticationRequired(407) error occurs. Set the NewCredentials property for this event to inform
		/// the HttpEngine about what the new credentials should be.
		/// </summary>
		/// <preliminary/>
        public static event EventHandler<CredentialsRequiredEventArgs> CredentialsRequired;

		/// <summary>
		/// Raises the CredentialsRequired event. Provides the standard implementation for passing the event data 
		/// to the CredentialsRequired event.
		/// </summary>
		private static NetworkCredential RaiseCredentialsRequired(WebException exception, NetworkCredential oldCredentials)
		{
			CredentialsRequiredEventArgs e = new CredentialsRequiredEventArgs(oldCredentials, exception);

            var handler = CredentialsRequired;
            if (handler != null) handler(null, e);

			return e.NewCredentials;
		}


	    /// <summary>
		/// Use this to hook up an event when the proxy settings have changed.
		/// </summary>
        public static event EventHandler SettingsChanged;

		/// <summary>
		/// Raises the SettingsChanged event. Provides the standard 
		/// implementation for passing the event data to the SettingsChanged event.
		/// </summary>
		private static void RaiseSettingsChanged()
		{
            var handler = SettingsChanged;
            if (handler != null) handler(null, new EventArgs());
		}

		#region Public Methods

        public static HttpEngineSettings Settings { get; set; }

        public static void DeserializeSettings(string settingsString)
        {
            _logger.Debug("DeserializingSettings");
            // Deserialize the settings from a string in SOAP format.
            if (!string.IsNullOrEmpty(settingsString))
            {
                //work around for problem in 5.2 where soap namespace is different
                settingsString = settingsString.Replace(
                    "http://schemas.microsoft.com/clr/nsassem/lornelix.Net.Http/Net.Http",
                    "http://schemas.microsoft.com/clr/nsassem/lornelix.Net.Http/LorneLix.Net.Http");
                try
                {
                    using (var stream = new MemoryStream())
                    {
                        //copy the document to the stream
                        var data = Encoding.UTF8.GetBytes(settingsString);
                        stream.Write(data, 0, data.Length);
                        stream.Position = 0;

                        // Deserialise into a HttpEngineSettings object.
                        var formatter = new SoapFormatter { AssemblyFormat = FormatterAssemblyStyle.Simple, Binder = new SettingsBinder() };
                        _logger.Debug("Deserializing HttpEngineSettings");
                        var logSettings = (HttpEngineSettings)(formatter.Deserialize(stream));
                        _logger.Debug("Deserialised HttpEngineSettings");

                        ChangeProxySettings(
                            logSettings.UseSystemSettings,
                            logSettings.UseCustomProxy,
                            logSettings.UseAutoProxyScript,
                            logSettings.CustomProxy,
                            logSettings.AutoProxyScript,
                            logSettings.UseSpecifiedCredentials,
                            logSettings.Credentials);

                        _logger.Debug("HttpEngine Proxy settings set");
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }
            isInitialised = true;
        }

        public static string GetSettings()
        {
            try
            {
                using (var stream = new MemoryStream())
                {
                    var formatter = new SoapFormatter { AssemblyFormat = FormatterAssemblyStyle.Simple };
                    formatter.Serialize(stream, Settings);
                    return Encoding.UTF8.GetString(stream.ToArray());
                }
            }
            catch (Exception ex)
            {
                _logger.Information(ex, "Problem serialising settings to a string");
                return string.Empty;
            }
        }

		/// <summary>
		/// Show a form that allow the user to set up proxy settings to be used
		/// by the Http web service object.
		/// </summary>
		/// <returns><see cref="DialogResult.OK"/> if successful, <see cref="DialogResult.Cancel"/> otherwise.</returns>
		public static DialogResult ShowSettingsDialog(IWin32Window owner)
		{
		    _logger.Debug("Showing proxy settings dialog");
			lock (syncRoot)
			{
			    using (var proxySettingsForm = new ProxySettingsForm(Settings.UseSystemSettings, Settings.UseCustomProxy, Settings.UseAutoProxyScript, Settings.CustomProxy, Settings.AutoProxyScript, Settings.UseSpecifiedCredentials, Settings.Credentials))
				{
					var dialogResult = proxySettingsForm.ShowDialog(owner);

					if (dialogResult == DialogResult.OK)
					{
                        _logger.Debug("Saving proxy settings from dialog.");
                        ChangeProxySettings(proxySettingsForm.UseSystemSettings, proxySettingsForm.UseCustomProxy, proxySettingsForm.UseAutoProxyScript, proxySettingsForm.Proxy, proxySettingsForm.ProxyAutoScript, proxySettingsForm.UseSpecifiedCredentials, proxySettingsForm.Credentials);
					}

					return dialogResult;
				}
			}
		}

		/// <summary>
		/// This method calls the specified method through reflection on the given
		/// web service proxy. All Http Web Services (inherit from System.Web.Services.Protocols.HttpWebClientProtocol)
		/// The method will use whatever proxy settings have been specified.
		/// </summary>
		/// <param name="webService">The web service proxy object</param>
		/// <param name="methodName">the method to be called</param>
		/// <param name="args">the parameters for the method</param>
		/// <returns>The method's return value</returns>
		public static object CallWebService(HttpWebClientProtocol webService, string methodName, object[] args)
		{
			return CallWebService(webService, methodName, args, true);
		}

		/// <summary>
		/// This method calls the specified method through reflection on the given
		/// web service proxy. All Http Web Services (inherit from System.Web.Services.Protocols.HttpWebClientProtocol)
		/// The method will use whatever proxy settings have been specified.
		/// </summary>
		/// <param name="webService">The web service proxy object</param>
		/// <param name="methodName">the method to be called</param>
		/// <param name="args">the parameters for the method</param>
		/// <param name="useHttpEngineTimeoutSetting">Whether to use the HttpEngine Timeout setting</param>
		/// <returns>The method's return value</returns>
		public static object CallWebService(HttpWebClientProtocol webService, string methodName, object[] args, bool useHttpEngineTimeoutSetting)
		{
			object retVal;
		    int numberOf407ErrorsForRequest = 0;
		    _logger.Debug("Aquiring lock on webservice {Url}", webService.Url);
			lock (webService)
			{
				Exception exception = null;

			    while (true)
			    {
			        webService.Proxy = WebRequest.DefaultWebProxy;

			        if (useHttpEngineTimeoutSetting)
			        {
			            _logger.Debug("Setting Timeout to {Timeout}", Settings.Timeout);
			            webService.Timeout = Settings.Timeout;
			        }

			        try
			        {
			            _logger.Debug("Invoking webservice method {MethodName}", methodName);
			            retVal = webService.GetType().GetMethod(methodName).Invoke(webService, args);
			            return retVal;
			        }
			        catch (TargetInvocationException tie)
			        {
			            _logger.Warning(tie, "Error while Invoking webservice method {MethodName}", methodName);
			            exception = tie.InnerException;
			        }

			        var webException = exception as WebException;
			        if (webException != null)
			        {
			            if (HandleWebException(webException, webService.Url, webService.Proxy, ref numberOf407ErrorsForRequest))
			                continue;
			            throw webException;
			        }

			        break;
			    }

			    throw exception;
			}
		}

	    /// <summary>
		/// Handles the WebException that occured while connecting to the web service.
		/// </summary>
		/// <param name="ex">The exception</param>
		/// <param name="uriString">The uri for the web service that was called</param>
		/// <param name="proxy">the proxy that was used</param>
	    /// <param name="numberOf407ErrorsForRequest">The number of 407 errors for this web request instance. To keep count the same one needs to be passed in each successive call</param>
		/// <returns>True if we can recover, otherwise false</returns>
        private static bool HandleWebException(WebException ex, string uriString, IWebProxy proxy, ref int numberOf407ErrorsForRequest)
		{
		    _logger.Information(ex, "Attempting to handle WebException while accessing {Url}", uriString);
			var response = ex.Response as HttpWebResponse;

			if (response != null)
			{
                _logger.Debug("{0}: {1} - {2}", uriString, response.StatusCode, response.StatusDescription);

				//Fix for 100-Continue issue as per:
				//http://www.thecodeproject.com/cs/internet/DeftDotNetProxySwitcher.asp
				if (response.StatusCode == HttpStatusCode.ExpectationFailed)
				{
					ServicePoint servicePoint = ServicePointManager.FindServicePoint(uriString, proxy);
				    if (servicePoint.Expect100Continue)
				    {
				        _logger.Information("Expect100Continue being set to false for {Url}", servicePoint.Address);
				        servicePoint.Expect100Continue = false;
				        return true;
				    }
				}

			    if (response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
			    {
			        if (numberOf407ErrorsForRequest++ < maxNumberOf407Errors)
			        {
			            _logger.Information("ProxyAuthenticationRequired for {Url}", uriString);

			            var credentialsIWebProxy = proxy?.Credentials as NetworkCredential;
			            var newCredentials = RaiseCredentialsRequired(ex, credentialsIWebProxy);
			            if (newCredentials == null)
			            {
			                _logger.Information("No credentials provided for {Url}", uriString);
			                return false;
			            }

			            // Update credentials and retry
			            proxy.Credentials = newCredentials;
			            return true;
			        }
			        _logger.Information("Too many attempts with invalid credentials for {Url}", uriString);
			    }
			}

			return false;
		}

        /// <summary>
        /// Gets the last modified date of specified web resource.
        /// </summary>
        /// <param name="uri"></param>
        /// <returns>
        /// <see cref="DateTime" /> of the last modified date if date header is specified in response or null if it is not.
        /// </returns>
		public static DateTime? GetLastModifiedDate(Uri uri)
		{
            lock (syncRoot)
            {
                var lastModifiedString = GetHeader(uri, "Last-Modified");

			    if (String.IsNullOrEmpty(lastModifiedString))
			    {
			        return null;
			    }

			    return DateTime.Parse(lastModifiedString,
			        CultureInfo.InvariantCulture);
			}
		}

        /// <summary>
        /// Gets the values for a specified header for a web resource.
        /// </summary>
        /// <param name="uri">The location of the web resource to make the header request for.</param>
        /// <param name="header">The header to get.</param>
        /// <returns>
        /// The header specified.
        /// </returns>
	    public static string GetHeader(Uri uri, string header)
	    {
            var numberOf407ErrorsForRequest = 0;

            lock (syncRoot)
			{
			    HttpWebRequest request;
			    while (true)
			    {
			        request = CreateHeaderRequest(uri);
			        try
			        {
			            using (var response = (HttpWebResponse) request.GetResponse())
			            {
			                return response.Headers[header];
			            }
			        }
			        catch (WebException ex)
			        {
			            if (HandleWebException(ex, request.RequestUri.ToString(), request.Proxy, ref numberOf407ErrorsForRequest))
			                continue;
			            throw;
			        }
			    }
			}
	    }

        /// <summary>
        /// Gets a file from the Url given as a parameter for the current HttpWebRequest proxy.
        /// </summary>
        /// <param name="uri">the uri for the file</param>
        /// <param name="localPath">the path to copy the file to</param>
        public static void GetUri(Uri uri, string localPath, HttpProgressEventHandler httpProgress)
        {
            GetUri(uri, localPath, null, httpProgress);
        }

        /// <summary>
        /// Does a HTTP GET for a url.
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="localPath"></param>
        /// <param name="httpCredentials"></param>
        /// <param name="httpProgress"></param>
        public static void GetUri(Uri uri, string localPath, ICredentials httpCredentials, HttpProgressEventHandler httpProgress)
        {
            using (var outputStream = new FileStream(localPath, FileMode.Create, FileAccess.Write))
            {
                GetUri(uri, outputStream, httpCredentials, httpProgress);
            }
        }

        /// <summary>
        /// Does a http GET for a URL.
        /// </summary>
        /// <param name="uri">The URI to send the request to.</param>
        /// <param name="output">The stream content should be returned in.</param>
        /// <param name="httpCredentials">Credentials for IIS.</param>
        /// <param name="httpProgress">The <see cref="HttpProgressEventArgs"/> should any subscribe to get progress.</param>
        public static void GetUri(Uri uri, Stream output, ICredentials httpCredentials, HttpProgressEventHandler httpProgress)
        {
            lock (syncRoot)
            {
                var numberOf407ErrorsForRequest = 0;
                while (true)
                {
                    _logger.Debug("Creating HttpWebRequest for {Url}", uri);
                    var request = CreateGetRequest(uri);
                    request.Credentials = httpCredentials;

                    HttpWebResponse response = null;

                    try
                    {
                        _logger.Debug("Getting response for {Url}", uri);

                        long totalSize = 0;
                        long transferred = 0;
                        using (response = (HttpWebResponse)request.GetResponse())
                        {
                            using (var input = response.GetResponseStream())
                            {
                                totalSize = response.ContentLength;
                                var bytesRead = 0;
                                var buffer = new byte[transferBufferSize];

                                while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
                                {
                                    output.Write(buffer, 0, bytesRead);
                                    transferred += bytesRead;
                                    if (httpProgress != null)
                                    {
                                        httpProgress(new HttpProgressEventArgs(transferred, totalSize));
                                    }
                                }
                            }
                        }

                        _logger.Debug("Successfully recived {TransferredBytes} of {TotalBytes} bytes for {Url}", transferred, totalSize, uri);
                        return;
                    }
                    catch (WebException ex)
                    {
                        if (HandleWebException(ex, request.RequestUri.ToString(), request.Proxy, ref numberOf407ErrorsForRequest))
                        {
                            output.SetLength(0);
                            continue;
                        }
                        throw;
                    }
                }
            }
        }

	    public static Exception TestHttpEngine(IEnumerable<string> testUrls)
	    {
	        foreach (var url in testUrls)
	        {
	            try
	            {
                    _logger.Information("Testing {Url}", url);
	                using (var memoryStream = new MemoryStream())
	                    GetUri(new Uri(url), memoryStream, null, null);
	            }
                catch (Exception ex)
	            {
                    _logger.Warning(ex, "Could not get {Url}", url);
                    return ex;
	            }
	        }
	        return null;
	    }

	    public static Boolean EnsureValidHttpSettingsForUrls(IEnumerable<string> testUrls, IWin32Window proxySettingsDialogOwner)
	    {
	        while (true)
	        {
	            var ex = TestHttpEngine(testUrls);
	            if (ex != null)
	            {
	                if (ShowSettingsDialog(proxySettingsDialogOwner) == DialogResult.Cancel)
	                    return false;
	                continue;
	            }
	            break;
	        }
	        return true;
	    }
        #endregion

        #region Private Methods

        /// <summary>
		/// This method performs the work of altering the LorneLix.Net.Http proxy's settings.
		/// </summary>
		/// <param name="useSystemSettings">True to default to the system proxy.</param>
		/// <param name="useCustomProxy">True to use the <paramref name="customProxy"/>.</param>
		/// <param name="useAutoProxyScript">True to use the <paramref name="autoProxyScriptAdd"/>.</param>
		/// <param name="customProxy">The custom proxy</param>
		/// <param name="autoProxyScriptAdd">The url where the javascript is</param>
		/// <param name="useSpecifiedCredentials">True to use the <paramref name="credentials"/>.</param>
		/// <param name="credentials">The credentials to use for the proxy</param>
		private static void ChangeProxySettings(
			bool useSystemSettings, bool useCustomProxy, 
			bool useAutoProxyScript, WebProxy customProxy, string autoProxyScriptAdd,
			bool useSpecifiedCredentials, NetworkCredential credentials)
		{
		    var previousSettings = GetSettings();
			Settings.UseSystemSettings = useSystemSettings;
			Settings.UseCustomProxy = useCustomProxy;
			Settings.UseAutoProxyScript = useAutoProxyScript;
			Settings.CustomProxy = customProxy;
			Settings.AutoProxyScript = autoProxyScriptAdd;
			Settings.UseSpecifiedCredentials = useSpecifiedCredentials;
			Settings.Credentials = credentials;

		    IWebProxy newProxy;
            if (Settings.UseSystemSettings)
            {
                _logger.Debug("HttpEngine to use system default proxy");
                newProxy = WebRequest.GetSystemWebProxy();
                if (Settings.UseSpecifiedCredentials)
                {
                    newProxy.Credentials = Settings.Credentials;
                    _logger.Debug("HTTPEngine using specified credentials for '{Domain}\\{UserName}'", Settings.Credentials.Domain, Settings.Credentials.UserName);
                }
                else
                {
                    newProxy.Credentials = CredentialCache.DefaultCredentials;
                    _logger.Debug("HTTPEngine using default credentials for proxy");
                }
            }
            else if (Settings.UseCustomProxy)
		    {
                _logger.Debug("HttpEngine to use cutom proxy '{Proxy}'", Settings.CustomProxy.Address);
                newProxy = Settings.CustomProxy;
                if (Settings.UseSpecifiedCredentials)
                {
                    newProxy.Credentials = Settings.Credentials;
                    _logger.Debug("HTTPEngine using specified credentials '{Domain}\\{UserName}'", Settings.Credentials.Domain, Settings.Credentials.UserName);
                }
                else
                {
                    newProxy.Credentials = CredentialCache.DefaultCredentials;
                    _logger.Debug("HTTPEngine using default credentials for proxy");
                }

            }
            else if (Settings.UseAutoProxyScript)
            {
                _logger.Debug("HttpEngine to use autoproxy script '{Url}'", Settings.AutoProxyScript);
                if (Settings.UseSpecifiedCredentials)
                {
                    _logger.Debug("HTTPEngine using specified credentials '{Domain}\\{UserName}'", Settings.Credentials.Domain, Settings.Credentials.UserName);
                    newProxy = new AutoWebProxy(new Uri(Settings.AutoProxyScript), credentials);
                }
                else
                {
                    newProxy = new AutoWebProxy(new Uri(Settings.AutoProxyScript));
                }
            }
            else
		    {
		        _logger.Debug("HttpEngine not using a proxy");
		        newProxy = null;
		    }

		    WebRequest.DefaultWebProxy = newProxy;
            var latestSettings = GetSettings();
		    if (latestSettings != previousSettings)
		    {
                RaiseSettingsChanged();
		    }


		}

		/// <summary>
		/// Handles the CredentialsRequired event by showing a credentials dialog
		/// </summary>
		/// <param name="e">The event args</param>
		public static void HandleCredentialsRequiredEvent(CredentialsRequiredEventArgs e, IWin32Window dialogOwner)
		{
			using (var credDialog = new CredentialsDialog(e.Exception, e.CurrentCredentials))
			{
				if (credDialog.ShowDialog(dialogOwner) == DialogResult.OK)
				{
					e.NewCredentials = credDialog.NetworkCredential;
				}
			}
		}
		#endregion

		#region Private Helper Methods
		private static HttpWebRequest CreateHeaderRequest(Uri uri)
		{
			var request = (HttpWebRequest)WebRequest.Create(uri);
			request.Method = "HEAD";

			request.Timeout = Settings.Timeout;

			request.Proxy = WebRequest.DefaultWebProxy;
			return request;
		}

        private static HttpWebRequest CreateGetRequest(Uri uri)
        {
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = "GET";

            request.Timeout = Settings.Timeout;

            request.Proxy = WebRequest.DefaultWebProxy;
            return request;
        }

		// limits the types that may be built when reading stored settings
		private sealed class SettingsBinder : SerializationBinder
		{
			private static readonly Type[] allowedTypes = { typeof(string), typeof(string[]), typeof(Uri), typeof(WebProxy),
				typeof(System.Collections.ArrayList), typeof(NetworkCredential), typeof(DateTime), typeof(TimeSpan), typeof(decimal) };

			public override Type BindToType(string assemblyName, string typeName)
			{
				foreach (Type allowed in allowedTypes)
					if (allowed.FullName == typeName)
						return allowed;
				Type own = typeof(HttpEngineSettings).Assembly.GetType(typeName);
				if (own != null)
					return own;
				Type core = typeof(object).Assembly.GetType(typeName);
				if (core != null && (core.IsPrimitive || core.IsEnum))
					return core;
				throw new SerializationException("Type not permitted in settings: " + typeName);
			}
		}
	    #endregion

		#region Proxy Config File methods

        public static string ReadSettingsFromFile(string file)	
        {
            if (!File.Exists(file))
                return null;

            var doc = LoadConfigFile(file);

            var appNode = doc.SelectSingleNode("//appSettings");
            if (appNode == null)
            {
                throw new InvalidOperationException("//appSettings section not found in config file " + file);
            }

            var proxySetting =
                (XmlElement)appNode.SelectSingleNode(string.Format("//add[@key='{0}']", "HttpSettings"));
            if (proxySetting == null)
            {
                throw new InvalidOperationException("No HttpSettings key config file " + file);
            }

            return proxySetting.GetAttribute("value");
        }

	    /// <summary>
        /// Writes configuration data to the specified config file. If the file does not exist,
        /// an empty config file will be created.
        /// </summary>
        /// <param name="file">The config file to write to.</param>
		public static void WriteSettingsFile(string file)
		{
            if (string.IsNullOrEmpty(file))
                throw new ArgumentNullException("file");

            const string key = "HttpSettings";
            var value = GetSettings();

            XmlDocument doc;
            try
            {
                if (File.Exists(file))
                {
                    doc = LoadConfigFile(file);
                }
                else
                {
                    doc = new XmlDocument();
                    doc.LoadXml("<configuration><appSettings></appSettings></configuration>");
                }
            }
            catch (Exception ex)
            {
                _logger.Information(ex, "Problem saving settings to {File}", file);
                doc = new XmlDocument();
                doc.LoadXml("<configuration><appSettings></appSettings></configuration>");
            }

            var appNode = doc.SelectSingleNode("//appSettings");
            if (appNode == null) {
                throw new InvalidOperationException("appSettings section not found in config file.");
            }

            var proxySetting = (XmlElement)appNode.SelectSingleNode(string.Format("//add[@key='{0}']", key));
            if (proxySetting != null)
            {
                proxySetting.SetAttribute("value", value);
            }
            else
            {
                proxySetting = doc.CreateElement("add");
                proxySetting.SetAttribute("key", key);
                proxySetting.SetAttribute("value", value);
                appNode.AppendChild(proxySetting);
            }
            var directory = Path.GetDirectoryName(file);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory)) {
                Directory.CreateDirectory(directory);
            }

            doc.Save(file);
		}

        private static XmlDocument LoadConfigFile(string file)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(file);
                return doc;
            }
            catch (Exception ex)
            {
                throw new Exception("Http configuration file could not be loaded " + file, ex);
            }
        }
		#endregion


        [Obsolete("Removed in version 19 (of the file) for unknown reasons. Assuming reasons are good, marking as obsolete, but bringing it back so the NEM-Review Updater works again.")]
		public static HttpWebRequest GetHttpWebRequest(Uri uri)
		{
			return CreateGetRequest(uri);
		}

        [Obsolete("Removed in version 19 (of the file) for unknown reasons. Assuming reasons are good, marking as obsolete, but bringing it back so the NEM-Review Updater works again.")]
        public static WebClient GetWebClient()
		{
			var ret = new WebClient
				          {
				              Proxy = WebRequest.DefaultWebProxy
				          };

			return ret;
		}
	}
}
