/*
 * Routes outgoing HTTP through one shared HttpEngineSettings object, turns its proxy choices into
 * WebRequest.DefaultWebProxy, and stores those settings as a SOAP string inside an XML config
 * file. Downloads, HEAD lookups and reflective web-service calls all build requests against that
 * default proxy. Their WebException failures go through HandleWebException, which decides whether
 * to retry after turning off Expect: 100-continue or after getting proxy credentials through the
 * CredentialsRequired event. Settings change only through ChangeProxySettings, reached from
 * DeserializeSettings or the settings dialog, and SettingsChanged fires when the serialized form
 * differs. The download and header paths and the settings dialog lock syncRoot, so a settings edit
 * and a request do not interleave.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Soap;
using System.Text;
using System.Web.Services.Protocols;
using System.Windows.Forms;
using System.Xml;
using lornelix.Net.Http;
using Serilog;
using Serilog.Events;

namespace LorneLix.Net.Http
{
    public static class HttpEngine
    {
        private static bool isInitialised = false;
        public const string PROXYCONFIGNAME = "proxy.xml";
        /// <summary>
        /// Limits proxy-credential prompts per request: HandleWebException compares a caller-owned
        /// counter against this value before asking for credentials again.
        /// </summary>
        private const short maxNumberOf407Errors = 3;
        /// <summary>
        /// Chunk size, in bytes, for copying a response body to the output stream; a progress
        /// callback follows each chunk read.
        /// </summary>
        private const int transferBufferSize = 1024;

        /// <summary>
        /// Shared by GetUri, GetHeader, GetLastModifiedDate and ShowSettingsDialog. Monitor locks
        /// are re-entrant, so GetLastModifiedDate can hold it while calling GetHeader, which takes
        /// it again on the same thread.
        /// </summary>
        private static readonly object syncRoot = new object();
        /// <summary>
        /// Builds a context logger from the global Serilog Log on every access, so methods copy it
        /// to a local once and reuse it.
        /// </summary>
        private static ILogger Logger { get { return Log.ForContext(typeof(HttpEngine)); } }
        public static HttpEngineSettings Settings { get; set; }

        /// <summary>
        /// Gives Settings a default object before any settings string is read, so GetSettings and
        /// ChangeProxySettings always have something to serialize and assign into.
        /// </summary>
        static HttpEngine()
        {
            Settings = new HttpEngineSettings();
        }

        [Conditional("DEBUG")]
        private static void AssertIsInitialised()
        {
        }

        /// <summary>
        /// URLs that can be used when testing the HTTP config
        /// </summary>
        public static string[] TEST_URLS = { "http://www.vendor-site.example", "http://www.files-host.example" };

        /// <summary>
        /// Occurs when the HttpEngine has been instructed not to interact with the UI, if credentials are rquired to access a proxy.
        /// If this event is not handled and credentials are rquired an exception will be raised allowing client to obtain required
        /// credentials.
        /// </summary>
        public static event EventHandler<CredentialsRequiredEventArgs> CredentialsRequired;

        /// <summary>
        /// Calls every subscriber synchronously with a null sender, then returns NewCredentials as
        /// the handlers left it. HandleWebException treats a null result as no credentials offered
        /// and stops retrying.
        /// </summary>
        static private NetworkCredential RaiseCredentialsRequired(WebException exception, NetworkCredential oldCredentials)
        {
            CredentialsRequiredEventArgs e = new CredentialsRequiredEventArgs(oldCredentials, exception);
            if (CredentialsRequired != null)
            {
                CredentialsRequired(null, e);
            }
            return e.NewCredentials;
        }

        /// <summary>
        /// Occurs when ever HttpEngine has changed its settings.
        /// This allows system to be informed of updated settings in a purely event driven manner.
        /// </summary>
        public static event EventHandler SettingsChanged;

        /// <summary>
        /// Fired only from ChangeProxySettings, and only when the serialized settings text differs
        /// from its value before the change.
        /// </summary>
        static private void RaiseSettingsChanged()
        {
            if (SettingsChanged != null)
            {
                SettingsChanged(null, new EventArgs());
            }
        }

        /// <summary>
        /// Rebuilds settings from a string made by GetSettings and applies them through
        /// ChangeProxySettings, which also resets the default proxy and may raise SettingsChanged.
        /// Only the proxy and credential fields of the deserialized object are copied into
        /// Settings, so other fields such as Timeout keep their current values. A null or empty
        /// string skips deserialization but still marks the engine initialised.
        /// </summary>
        public static void DeserializeSettings(string settingsString)
        {
            var logger = Logger;
            logger.Debug("DeserializingSettings {0}", settingsString);
            if (!String.IsNullOrEmpty(settingsString))
            {
                // Hack to allow for change in Assembly name
                var fixedSettingsString = settingsString.Replace("http://schemas.microsoft.com/clr/nsassem/lornelix.Net.Http/Net.Http", "http://schemas.microsoft.com/clr/nsassem/lornelix.Net.Http/LorneLix.Net.Http");

                try
                {
                    using (MemoryStream objStream = new MemoryStream())
                    {
                        var settingsBytes = Encoding.UTF8.GetBytes(fixedSettingsString);
                        objStream.Write(settingsBytes, 0, settingsBytes.Length);
                        // Rewinds the stream after writing, because Deserialize reads from the
                        // current position and would otherwise find the stream at its end.
                        objStream.Position = 0;

                        SoapFormatter formatter = new SoapFormatter();
                        // With Simple assembly style, type names are matched without full version
                        // details, and SettingsBinder then resolves each name or throws, which
                        // aborts the whole deserialization.
                        formatter.AssemblyFormat = FormatterAssemblyStyle.Simple;
                        formatter.Binder = new SettingsBinder();
                        logger.Debug("Deserializing HttpEngineSettings");
                        HttpEngineSettings httpSettings = (HttpEngineSettings)formatter.Deserialize(objStream);
                        logger.Debug("Deserialised HttpEngineSettings");

                        ChangeProxySettings(httpSettings.UseSystemSettings, httpSettings.UseCustomProxy, httpSettings.UseAutoProxyScript, httpSettings.CustomProxy, httpSettings.AutoProxyScript, httpSettings.UseSpecifiedCredentials, httpSettings.Credentials);
                        logger.Debug("HttpEngine Proxy settings set");
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }

            isInitialised = true;
        }

        /// <summary>
        /// Gets the settings.
        /// </summary>
        public static string GetSettings()
        {
            // Serializes the live Settings object to SOAP XML and returns it as UTF-8 text; this
            // string is both the stored form and the value ChangeProxySettings compares to detect
            // a change. A serialization failure is logged and gives an empty string, so if it
            // fails both before and after a change the two strings match and no event fires.
            var logger = Logger;
            try
            {
                using (MemoryStream objStream = new MemoryStream())
                {
                    SoapFormatter formatter = new SoapFormatter();
                    formatter.AssemblyFormat = FormatterAssemblyStyle.Simple;
                    formatter.Serialize(objStream, Settings);
                    return Encoding.UTF8.GetString(objStream.ToArray());
                }

            }
            catch (Exception ex)
            {
                logger.Information(ex, "Problem serialising settings to a string");
                return string.Empty;
            }
        }

        /// <summary>
        /// Shows the settings dialog.
        /// </summary>
        /// <param name="owner">The owner.</param>
        public static DialogResult ShowSettingsDialog(IWin32Window owner)
        {
            var logger = Logger;
            logger.Debug("Showing proxy settings dialog");
            // Holding syncRoot while the modal dialog is open blocks other threads' GetUri and
            // GetHeader calls until the user closes it.
            lock (syncRoot)
            {
                // The form is pre-filled from the current Settings; a non-OK result leaves
                // Settings and the default proxy untouched.
                using (ProxySettingsForm settings = new ProxySettingsForm(Settings.UseSystemSettings, Settings.UseCustomProxy, Settings.UseAutoProxyScript, Settings.CustomProxy, Settings.AutoProxyScript, Settings.UseSpecifiedCredentials, Settings.Credentials))
                {
                    DialogResult dr = settings.ShowDialog(owner);
                    if (dr == DialogResult.OK)
                    {
                        logger.Debug("Saving proxy settings from dialog.");
                        ChangeProxySettings(settings.UseSystemSettings, settings.UseCustomProxy, settings.UseAutoProxyScript, settings.Proxy, settings.ProxyAutoScript,
                            settings.UseSpecifiedCredentials, settings.Credentials);
                    }
                    return dr;
                }
            }
        }

        #region Webservice Services
        /// <summary>
        /// Calls the web service.
        /// </summary>
        /// <param name="webService">The web service.</param>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="args">The args.</param>
        public static object CallWebService(HttpWebClientProtocol webService, string methodName, object[] args)
        {
            // Uses the engine's configured timeout, overriding whatever Timeout the proxy object
            // already had.
            return CallWebService(webService, methodName, args, true);
        }

        /// <summary>
        /// Calls the web service.
        /// </summary>
        /// <param name="webService">The web service.</param>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="args">The args.</param>
        public static object CallWebService(HttpWebClientProtocol webService, string methodName, object[] args, bool useHttpEngineTimeoutSetting)
        {
            object ret;
            var logger = Logger;
            // Counter shared across every retry of this one call, so repeated 407 responses are
            // capped per call and not per attempt.
            int numberOf407ErrorsForRequest = 0;
            logger.Debug("Aquiring lock on webservice {Url}", webService.Url);
            // Locks the proxy instance itself, because each attempt rewrites its Proxy and Timeout
            // and a concurrent call on the same instance would see them change underneath it.
            lock (webService)
            {
                Exception existingException = null;
                do
                {
                    // doesn't matter if this overwrites current proxy settings
                    // as a new one will be built anyway
                    webService.Proxy = WebRequest.DefaultWebProxy;

                    if (useHttpEngineTimeoutSetting)
                    {
                        logger.Debug("Setting Timeout to {Timeout}", Settings.Timeout);
                        webService.Timeout = Settings.Timeout;
                    }

                    try
                    {
                        logger.Debug("Invoking webservice method {MethodName}", methodName);
                        // Looks the method up by name through reflection; the generated proxy
                        // wraps any exception the method throws in TargetInvocationException,
                        // which is unwrapped below, while reflection errors such as a missing
                        // method escape the loop directly.
                        ret = webService.GetType().GetMethod(methodName).Invoke(webService, args);
                        break;
                    }
                    catch (System.Reflection.TargetInvocationException tiEx)
                    {
                        logger.Warning(tiEx, "Error while Invoking webservice method {MethodName}", methodName);
                        // Keeps the real failure so it can be checked for a WebException that
                        // HandleWebException may recover from.
                        existingException = tiEx.InnerException;
                    }

                    WebException ex = existingException as WebException;
                    if (ex != null)
                    {
                        // A true result means something was adjusted (Expect100Continue turned
                        // off, or new credentials set on webService.Proxy, the object assigned at
                        // the top of the loop), so the call is repeated.
                        if (HandleWebException(ex, webService.Url, webService.Proxy, ref numberOf407ErrorsForRequest, logger))
                            continue;
                        throw ex;
                    }
                    // Any other inner exception is rethrown at once, with no retry.
                    throw existingException;
                } while (true);
                return ret;
            }
        }

        /// <summary>
        /// Returns true when the caller should send the request again. It recovers from two cases
        /// only, both needing an HTTP response on the exception. A 417 on a service point that
        /// still expects 100-continue turns that expectation off. A 407 gets credentials from
        /// CredentialsRequired while under the limit. Failures without a response, such as timeouts
        /// or connection errors, always give false.
        /// </summary>
        private static bool HandleWebException(WebException ex, string uriString, IWebProxy proxy, ref int numberOf407ErrorsForRequest, ILogger logger)
        {
            logger.Information(ex, "Attempting to handle WebException while accessing {Url}", uriString);
            HttpWebResponse hwr = ex.Response as HttpWebResponse;
            if (hwr != null)
            {
                logger.Debug("{0}: {1} - {2}", uriString, hwr.StatusCode, hwr.StatusDescription);
                if (hwr.StatusCode == HttpStatusCode.ExpectationFailed)
                {
                    ServicePoint servicePoint = ServicePointManager.FindServicePoint(uriString, proxy);
                    // After this flag is cleared, a later 417 on the same service point fails this
                    // test and is not retried, so the retry happens at most once per service
                    // point.
                    if (servicePoint.Expect100Continue)
                    {
                        logger.Information("Expect100Continue being set to false for {Url}", servicePoint.Address);
                        servicePoint.Expect100Continue = false;
                        return true;
                    }
                }

                if (hwr.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                {
                    // Post-increment check: counter values 0, 1 and 2 pass, so at most three
                    // credential requests are made; the fourth 407 sees 3, fails the check and the
                    // request fails.
                    if (numberOf407ErrorsForRequest++ < maxNumberOf407Errors)
                    {
                        logger.Information("ProxyAuthenticationRequired for {Url}", uriString);
                        NetworkCredential oldCredentials = null;
                        if (proxy != null)
                        {
                            // The as-cast keeps only NetworkCredential instances; any other
                            // ICredentials type on the proxy is passed to handlers as null.
                            oldCredentials = proxy.Credentials as NetworkCredential;
                        }

                        NetworkCredential newCredentials = RaiseCredentialsRequired(ex, oldCredentials);

                        if (newCredentials == null)
                        {
                            logger.Information("No credentials provided for {Url}", uriString);
                            return false;
                        }
                        proxy.Credentials = newCredentials;
                        return true;
                    }
                    else
                    {
                        logger.Information("Too many attempts with invalid credentials for {Url}", uriString);
                    }
                }
            }
            return false;
        }
        #endregion

        #region URI Services
        /// <summary>
        /// Gets the date that the specified web file was last modified.
        /// </summary>
        /// <param name="uri">The URI.</param>
        public static DateTime? GetLastModifiedDate(Uri uri)
        {
            // Sends a HEAD request and parses Last-Modified with invariant culture. A missing or
            // empty header gives null, and an unparseable value throws FormatException from
            // DateTime.Parse.
            lock (syncRoot)
            {
                string val = GetHeader(uri, "Last-Modified");
                if (val != null && val.Length > 0)
                {
                    return DateTime.Parse(val, CultureInfo.InvariantCulture);
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the header.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <param name="header">The header.</param>
        public static string GetHeader(Uri uri, string header)
        {
            // Issues a HEAD request and returns the named header, or null when the response lacks
            // it. Non-success status codes surface as WebException and go through
            // HandleWebException.
            int numberOf407ErrorsForRequest = 0;
            lock (syncRoot)
            {
                while (true)
                {
                    // A fresh request is built on each pass because an HttpWebRequest cannot be
                    // sent a second time after GetResponse; building it here also picks up any new
                    // default proxy.
                    HttpWebRequest hwr = CreateHeaderRequest(uri);
                    try
                    {
                        using (HttpWebResponse response = (HttpWebResponse)hwr.GetResponse())
                        {
                            return response.Headers[header];
                        }
                    }
                    catch (WebException ex)
                    {
                        if (HandleWebException(ex, hwr.RequestUri.ToString(), hwr.Proxy, ref numberOf407ErrorsForRequest, Logger))
                            continue;
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the file.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <param name="localPath">The local path.</param>
        public static void GetUri(Uri uri, string localPath, HttpProgressEventHandler httpProgress)
        {
            // Downloads to a file with no server credentials.
            GetUri(uri, localPath, null, httpProgress);
        }

        /// <summary>
        /// Gets the file.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <param name="localPath">The local path.</param>
        public static void GetUri(Uri uri, string localPath, ICredentials httpCredentials, HttpProgressEventHandler httpProgress)
        {
            // FileMode.Create truncates any existing file before the request is sent, so a failed
            // download leaves an empty or partly written file at localPath.
            using (FileStream fs = new FileStream(localPath, FileMode.Create, FileAccess.Write))
            {
                GetUri(uri, fs, httpCredentials, httpProgress);
            }
        }

        /// <summary>
        /// Gets the URI.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <param name="output">The output.</param>
        public static void GetUri(Uri uri, Stream output, ICredentials httpCredentials)
        {
            // Downloads into a caller-supplied stream without progress reporting.
            GetUri(uri, output, httpCredentials, null);
        }

        /// <summary>
        /// Gets the URI.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <param name="output">The output.</param>
        public static void GetUri(Uri uri, Stream output, ICredentials httpCredentials, HttpProgressEventHandler httpProgress)
        {
            // Streams the response body into output, reporting progress after each chunk and
            // retrying when HandleWebException allows.
            var logger = Logger;
            lock (syncRoot)
            {
                int numberOf407ErrorsForRequest = 0;
                while (true)
                {
                    logger.Debug("Creating HttpWebRequest for {Url}", uri);
                    HttpWebRequest hwr = CreateGetRequest(uri);
                    // These are the credentials sent to the target server; proxy credentials live
                    // on hwr.Proxy and are handled separately.
                    hwr.Credentials = httpCredentials;
                    HttpWebResponse response = null;
                    try
                    {
                        logger.Debug("Getting response for {Url}", uri);
                        long totalBytes = 0;
                        long transferredBytes = 0;
                        using (response = (HttpWebResponse)hwr.GetResponse())
                        {
                            using (Stream stream = response.GetResponseStream())
                            {
                                // ContentLength is -1 when the server sends no length, and
                                // progress events then carry -1 as the total.
                                totalBytes = response.ContentLength;
                                int read = 0;
                                byte[] buffer = new byte[transferBufferSize];
                                // Reads may return fewer bytes than the buffer holds. For example,
                                // a 2500-byte body read as 1024, 1024 and 452 bytes reports
                                // 1024/2500, 2048/2500 and 2500/2500.
                                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                                {
                                    output.Write(buffer, 0, read);
                                    transferredBytes += read;
                                    if (httpProgress != null)
                                    {
                                        httpProgress(new HttpProgressEventArgs(transferredBytes, totalBytes));
                                    }
                                }
                            }
                        }
                        logger.Debug("Successfully recived {TransferredBytes} of {TotalBytes} bytes for {Url}", transferredBytes, totalBytes, uri);
                        return;
                    }
                    catch (WebException ex)
                    {
                        if (HandleWebException(ex, hwr.RequestUri.ToString(), hwr.Proxy, ref numberOf407ErrorsForRequest, logger))
                        {
                            // Discards bytes written by the failed attempt before retrying; this
                            // requires a stream that supports SetLength, such as a FileStream or
                            // MemoryStream.
                            output.SetLength(0);
                            continue;
                        }
                        throw;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Tests the HTTP engine.
        /// </summary>
        public static Exception TestHttpEngine(IEnumerable<string> testUrls)
        {
            // Downloads each URL in order into a throwaway memory stream and returns the first
            // failure's exception, stopping there. Null means every URL succeeded, which includes
            // an empty sequence.
            var logger = Logger;
            foreach (var testUrl in testUrls)
            {
                try
                {
                    logger.Information("Testing {Url}", testUrl);
                    using (MemoryStream stream = new MemoryStream())
                    {
                        GetUri(new Uri(testUrl), stream, null, null);
                    }
                }
                catch (Exception ex)
                {
                    logger.Warning(ex, "Could not get {Url}", testUrl);
                    return ex;
                }
            }
            return null;
        }

        /// <summary>
        /// Ensures the current proxy settings can be used to retrieve the test URLs or prompts to adjust proxy settings
        /// </summary>
        /// <param name="testUrls">The test URLs.</param>
        /// <param name="proxySettingsDialogOwner">The owner of the proxy settings dialog box.</param>
        /// <returns>True if settings are valid for URLs, False if user cancels.</returns>
        public static bool EnsureValidHttpSettingsForUrls(IEnumerable<string> testUrls, IWin32Window proxySettingsDialogOwner)
        {
            // Repeats the test after every dialog close that is not Cancel, so true is returned
            // only after a full successful pass. An empty URL list gives true at once.
            while (true)
            {
                Exception ex = TestHttpEngine(testUrls);
                if (ex != null)
                {
                    // if cancel is returned break out
                    if (ShowSettingsDialog(proxySettingsDialogOwner) == DialogResult.Cancel)
                        return false;
                }
                else
                {
                    break;
                }
            }
            return true;
        }

        #region Private Methods
        /// <summary>
        /// Copies the arguments into Settings, builds the proxy object for the chosen mode and
        /// installs it as WebRequest.DefaultWebProxy, which request builders, CallWebService and
        /// GetWebClient read later. Modes are checked in the order system, custom, auto script,
        /// none. If both useSystemSettings and useCustomProxy are true, the system proxy wins and
        /// customProxy is only stored.
        /// </summary>
        private static void ChangeProxySettings(bool useSystemSettings, bool useCustomProxy, bool useAutoProxyScript, WebProxy customProxy, string autoProxyScriptAdd,
            bool useSpecifiedCredentials, NetworkCredential credentials)
        {
            var logger = Logger;
            // Snapshot taken before any field changes, so it can be compared with the text after
            // the change.
            string oldsettings = GetSettings();
            Settings.UseSystemSettings = useSystemSettings;
            Settings.UseCustomProxy = useCustomProxy;
            Settings.UseAutoProxyScript = useAutoProxyScript;
            Settings.CustomProxy = customProxy;
            Settings.AutoProxyScript = autoProxyScriptAdd;
            Settings.UseSpecifiedCredentials = useSpecifiedCredentials;
            Settings.Credentials = credentials;

            IWebProxy proxy;
            if (Settings.UseSystemSettings)
            {
                logger.Debug("HttpEngine to use system default proxy");
                proxy = WebRequest.GetSystemWebProxy();
                if (Settings.UseSpecifiedCredentials)
                {
                    // With specified credentials chosen, Settings.Credentials must be non-null;
                    // its Domain and UserName are read for the log line.
                    proxy.Credentials = Settings.Credentials;
                    logger.Debug("HTTPEngine using specified credentials for '{Domain}\\{UserName}'", Settings.Credentials.Domain, Settings.Credentials.UserName);
                }
                else
                {
                    proxy.Credentials = CredentialCache.DefaultCredentials;
                    logger.Debug("HTTPEngine using default credentials for proxy");
                }
            }
            else if (Settings.UseCustomProxy)
            {
                logger.Debug("HttpEngine to use cutom proxy '{Proxy}'", Settings.CustomProxy.Address);
                // The stored WebProxy instance itself is installed, so assigning Credentials below
                // also changes the object held in Settings.
                proxy = Settings.CustomProxy;
                if (Settings.UseSpecifiedCredentials)
                {
                    proxy.Credentials = Settings.Credentials;
                    logger.Debug("HTTPEngine using specified credentials '{Domain}\\{UserName}'", Settings.Credentials.Domain, Settings.Credentials.UserName);
                }
                else
                {
                    proxy.Credentials = CredentialCache.DefaultCredentials;
                    logger.Debug("HTTPEngine using default credentials for proxy");
                }
            }
            else if (Settings.UseAutoProxyScript)
            {
                logger.Debug("HttpEngine to use autoproxy script '{Url}'", Settings.AutoProxyScript);
                if (Settings.UseSpecifiedCredentials)
                {
                    logger.Debug("HTTPEngine using specified credentials '{Domain}\\{UserName}'", Settings.Credentials.Domain, Settings.Credentials.UserName);
                    // new Uri throws UriFormatException if AutoProxyScript is not an absolute URI.
                    proxy = new AutoWebProxy(new Uri(Settings.AutoProxyScript), credentials);
                }
                else
                {
                    proxy = new AutoWebProxy(new Uri(Settings.AutoProxyScript));
                }
            }
            else
            {
                logger.Debug("HttpEngine not using a proxy");
                // A null default proxy makes requests built afterwards connect directly.
                proxy = null;
            }
            WebRequest.DefaultWebProxy = proxy;
            string newsettings = GetSettings();
            // Comparing serialized text catches a change to any serialized field, including
            // credentials set on CustomProxy above.
            if (newsettings != oldsettings)
            {
                RaiseSettingsChanged();
            }
        }

        /// <summary>
        /// Handles the credentials required event.
        /// </summary>
        /// <param name="e">The <see cref="LorneLix.Net.Http.CredentialsRequiredEventArgs"/> instance containing the event data.</param>
        /// <param name="dialogOwner">The dialog owner.</param>
        static public void HandleCredentialsRequiredEvent(CredentialsRequiredEventArgs e, IWin32Window dialogOwner)
        {
            // Ready-made handler body for CredentialsRequired subscribers. It shows a credentials
            // dialog seeded with the failure and current credentials, and sets NewCredentials only
            // when the user presses OK; otherwise NewCredentials is left as it was.
            using (CredentialsDialog dialog = new CredentialsDialog(e.Exception, e.CurrentCredentials))
            {
                if (dialog.ShowDialog(dialogOwner) == DialogResult.OK)
                {
                    e.NewCredentials = dialog.NetworkCredential;
                }
            }
        }
       
        private static HttpWebRequest CreateHeaderRequest(Uri uri)
        {
            HttpWebRequest hwr = (HttpWebRequest)WebRequest.Create(uri);
            hwr.Method = "HEAD";
            // HttpWebRequest.Timeout is in milliseconds, so Settings.Timeout is read in those
            // units here.
            hwr.Timeout = Settings.Timeout;

            // doesn't matter if this overwrites current proxy settings
            // as a new one will be built anyway
            hwr.Proxy = WebRequest.DefaultWebProxy;

            return hwr;
        }

        private static HttpWebRequest CreateGetRequest(Uri uri)
        {
            // Same setup as CreateHeaderRequest but with GET. The proxy is read from the default
            // at creation time, so each retry loop pass sees any proxy change made in between.
            HttpWebRequest hwr = (HttpWebRequest)WebRequest.Create(uri);
            hwr.Method = "GET";
            hwr.Timeout = Settings.Timeout;

            // doesn't matter if this overwrites current proxy settings
            // as a new one will be built anyway
            hwr.Proxy = WebRequest.DefaultWebProxy;

            return hwr;
        }

        /// <summary>
        /// Reads the settings from file.
        /// </summary>
        /// <param name="file">The file.</param>
        public static string ReadSettingsFromFile(string file)
        {
            // Returns the value attribute of the HttpSettings add entry. A missing file gives
            // null, and a file lacking appSettings or the key throws InvalidOperationException.
            if (File.Exists(file))
            {
                XmlDocument document = LoadConfigFile(file);
                XmlNode appSettingsNode = document.SelectSingleNode("//appSettings");
                if (appSettingsNode == null)
                {
                    throw new InvalidOperationException("//appSettings section not found in config file " + file);
                }
                XmlElement settingElement = (XmlElement)appSettingsNode.SelectSingleNode(string.Format("//add[@key='{0}']", "HttpSettings"));
                if (settingElement == null)
                {
                    throw new InvalidOperationException("No HttpSettings key config file " + file);
                }
                return settingElement.GetAttribute("value");
            }
            return null;
        }

        /// <summary>
        /// Writes the settings file.
        /// </summary>
        public static void WriteSettingsFile(string file)
        {
            // Saves the current serialized settings under the HttpSettings key, updating the entry
            // if present or appending it to appSettings. Other content of an existing file is
            // kept.
            if (String.IsNullOrEmpty(file))
            {
                throw new ArgumentNullException("file");
            }

            string key = "HttpSettings";
            string value = GetSettings();
            XmlDocument document;
            try
            {
                if (File.Exists(file))
                {
                    document = LoadConfigFile(file);
                }
                else
                {
                    document = new XmlDocument();
                    document.LoadXml("<configuration><appSettings></appSettings></configuration>");
                }
            }
            catch (Exception ex)
            {
                // A file that cannot be loaded is replaced by a new skeleton, so saving afterwards
                // overwrites it with only this key.
                Logger.Information(ex, "Problem saving settings to {File}", file);
                document = new XmlDocument();
                document.LoadXml("<configuration><appSettings></appSettings></configuration>");
            }
            XmlNode appSettingsNode = document.SelectSingleNode("//appSettings");
            if (appSettingsNode == null)
            {
                throw new InvalidOperationException("appSettings section not found in config file.");
            }
            XmlElement settingElement = (XmlElement)appSettingsNode.SelectSingleNode(string.Format("//add[@key='{0}']", key));
            if (settingElement != null)
            {
                settingElement.SetAttribute("value", value);
            }
            else
            {
                settingElement = document.CreateElement("add");
                settingElement.SetAttribute("key", key);
                settingElement.SetAttribute("value", value);
                appSettingsNode.AppendChild(settingElement);
            }
            // GetDirectoryName returns an empty string for a bare file name, so no directory is
            // created and the file goes to the current directory.
            string directory = Path.GetDirectoryName(file);
            if (!String.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            document.Save(file);
        }

        // limits the types that may be built when reading stored settings
        private sealed class SettingsBinder : SerializationBinder
        {
            /// <summary>
            /// Exact types accepted by full name alone, whatever assembly name the stream gives.
            /// </summary>
            private static readonly Type[] allowedTypes = { typeof(string), typeof(string[]), typeof(Uri), typeof(WebProxy),
                typeof(System.Collections.ArrayList), typeof(NetworkCredential), typeof(DateTime), typeof(TimeSpan), typeof(decimal) };

            /// <summary>
            /// Resolves in order: the explicit list, then any type defined in the assembly holding
            /// HttpEngineSettings, then core-library types that are primitive or enum. For example,
            /// System.Int32 passes the third test, while System.Text.StringBuilder, also a
            /// core-library type, fails it and throws. The SerializationException ends
            /// DeserializeSettings with that exception.
            /// </summary>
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

        private static XmlDocument LoadConfigFile(string file)
        {
            try
            {
                XmlDocument document = new XmlDocument();
                // With no resolver, the loader does not fetch external DTDs or entities referenced
                // by the file.
                document.XmlResolver = null;
                document.Load(file);
                return document;
            }
            catch (Exception ex)
            {
                // Every load failure, including a missing file or malformed XML, reaches callers
                // as a plain Exception whose inner exception holds the cause.
                throw new Exception("Http configuration file could not be loaded " + file, ex);
            }
        }
        #endregion

        public static HttpWebRequest GetHttpWebRequest(Uri uri)
        {
            // Gives callers the engine's timeout and proxy but none of GetUri's 407 or 417 retry
            // handling.
            return CreateGetRequest(uri);
        }

        public static WebClient GetWebClient()
        {
            WebClient wc = new WebClient();
            // Only the current default proxy is applied; requests through this client skip the
            // engine timeout and HandleWebException.
            wc.Proxy = WebRequest.DefaultWebProxy;

            return wc;
        }
    }
}
