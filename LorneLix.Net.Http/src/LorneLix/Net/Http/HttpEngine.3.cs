/*
 * Keeps one shared set of proxy, credential and timeout settings, installs them as the
 * process-wide default web proxy, and runs HEAD, GET and web service calls that retry on selected
 * HTTP failures. Settings are stored as a SOAP-serialized string inside an appSettings XML file.
 * DeserializeSettings and the settings dialog both go through changeProxySettings, which rebuilds
 * WebRequest.DefaultWebProxy and raises SettingsChanged when the serialized form differs. Every
 * request loop sends a WebException to HandleWebException, which either changes the service point
 * or the proxy credentials and asks for a retry, or lets the error propagate.
 * EnsureValidHttpSettingsForUrls joins test downloads to the settings dialog until a pass succeeds
 * or the user cancels.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Windows.Forms;
using System.Net;
using System.Diagnostics;
using System.Xml;
using System.Reflection;
using System.Web.Services.Protocols;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Soap;
using lornelix.Diagnostics;

namespace lornelix.Net.Http
{
   /// <summary>
   /// GetUri invokes this after writing each buffer, on the calling thread and while syncRoot is
   /// held, passing running totals.
   /// </summary>
   public delegate void HttpProgressEventHandler(HttpProgressEventArgs e);
   public static class HttpEngine
   {
      /// <summary>
      /// Set at the end of DeserializeSettings even when the string is null or empty and nothing is
      /// loaded.
      /// </summary>
      private static bool isInitialised = false;
      /// <summary>
      /// Because of Conditional("DEBUG"), calls to this method are removed from builds that do not
      /// define DEBUG.
      /// </summary>
      [Conditional("DEBUG")]
      private static void AssertIsInitialised()
      {
      }

      #region Members
      public const string PROXYCONFIGNAME = "proxy.xml";
      /// <summary>
      /// HandleWebException compares before incrementing. Counter 0, 1 and 2 each pass 'less than
      /// 3' and prompt for credentials; at 3 the check fails, so the fourth 407 in one call is not
      /// retried.
      /// </summary>
      private const short maxNumberOf407Errors = 3;
      /// <summary>
      /// Each read takes at most 1024 bytes, so a 2500-byte body produces at least three writes and
      /// three progress callbacks.
      /// </summary>
      private const int transferBufferSize = 1024; // 1k

    
      /// <summary>
      /// Guards ShowSettingsDialog, GetLastModifiedDate, GetHeader and GetUri. Monitor locks are
      /// re-entrant, so GetLastModifiedDate can call GetHeader on the same thread without blocking
      /// itself.
      /// </summary>
      private static readonly object syncRoot = new object();
      #endregion

      /// <summary>
      /// Raised from HandleWebException on a 407 response. A handler supplies replacement proxy
      /// credentials by setting NewCredentials, and HandleCredentialsRequiredEvent does this
      /// through a dialog.
      /// </summary>
      public static event EventHandler<CredentialsRequiredEventArgs> CredentialsRequired;

      /// <summary>
      /// Returns whatever NewCredentials holds after every handler has run. The sender is null
      /// because the class is static.
      /// </summary>
      private static NetworkCredential RaiseCredentialsRequired(WebException exception, NetworkCredential oldCredentials)
      {
         CredentialsRequiredEventArgs eventArgs = new CredentialsRequiredEventArgs(oldCredentials, exception);
         
         // Copying the delegate to a local means an unsubscribe on another thread between the null
         // check and the call cannot produce a null invocation.
         EventHandler<CredentialsRequiredEventArgs> tempEventHandler = CredentialsRequired;
         if (tempEventHandler != null)
         {
            tempEventHandler(null, eventArgs);
         }

         return eventArgs.NewCredentials;
      }



      /// <summary>
      /// Fires with a null sender, and only from changeProxySettings when the serialized settings
      /// text has changed.
      /// </summary>
      public static event EventHandler SettingsChanged;

   private static void RaiseSettingsChanged()
   {
			EventHandler tempSettingsChangedHandler = SettingsChanged;
			if (tempSettingsChangedHandler != null)
				 tempSettingsChangedHandler(null, new EventArgs());
   }
      /// <summary>
      /// Assigning a new object here does not rebuild the default proxy or raise SettingsChanged.
      /// Only changeProxySettings does both.
      /// </summary>
      public static HttpEngineSettings Settings
      { get; set; }



      public static string[] TEST_URLS = new string[]{"http://www.vendor-site.example", "http://www.data-host.example"};

      /// <summary>
      /// Creating the settings first means GetSettings and changeProxySettings can dereference
      /// Settings before any settings have been loaded.
      /// </summary>
      static HttpEngine()
      {
         Settings = new HttpEngineSettings();
      }

   
      /// <summary>
      /// Deserialize the provided settingsString using its Soap implementation so that it can re-created the settings object to its previous state
      /// Should only be called by an object that manages the persistence of settings information (eg. a config file)
      /// </summary>
      /// <param name="settingsString">The settings information to deserialize</param>
      public static void DeserializeSettings(string settingsString)
      { 
         GLog.Verbose("DeserializingSettings {0}", settingsString);
         // A null or empty string leaves the current Settings and proxy as they are, but the
         // engine is still marked initialised.
         if (!string.IsNullOrEmpty(settingsString))
         {
            // forward compatibility with version changes in the .net file
            settingsString = settingsString.Replace("http://schemas.microsoft.com/clr/nsassem/lornelix.Net.Http/Net.Http", 
               "http://schemas.microsoft.com/clr/nsassem/lornelix.Net.Http/LorneLix.Net.Http");

            SoapFormatter formatter = null;
            try
            {
               using (MemoryStream stream = new MemoryStream())
               {
                  // UTF-8 matches the decoding in GetSettings. The stream is rewound at the next
                  // steps because writing leaves its position at the end, where Deserialize would
                  // find no data.
                  byte[] inbuffer = System.Text.Encoding.UTF8.GetBytes(settingsString);
                  stream.Write(inbuffer, 0, inbuffer.Length);
                  stream.Position = 0;

                  formatter = new SoapFormatter();
                  // Simple style reads assembly names without version details, so a string written
                  // by another build of the assembly still resolves. The binder then chooses the
                  // actual type.
                  formatter.AssemblyFormat=System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
                  // Any type name the binder rejects raises a SerializationException, which leaves
                  // this method through the rethrow below.
                  formatter.Binder = new SettingsBinder();
                  GLog.Verbose("Deserializing HttpEngineSettings");
                  // The deserialized object is not kept. Only the seven proxy and credential
                  // values below are copied into Settings through changeProxySettings.
                  HttpEngineSettings tempSet = ((HttpEngineSettings)formatter.Deserialize(stream));
                  GLog.Verbose("Deserialised HttpEngineSettings");
                  changeProxySettings(tempSet.UseSystemSettings, tempSet.UseCustomProxy, tempSet.UseAutoProxyScript,
                     tempSet.CustomProxy, tempSet.AutoProxyScript, tempSet.UseSpecifiedCredentials, tempSet.Credentials);

                  GLog.Verbose("HttpEngine Proxy settings set");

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
      /// Serializes the internal Settings into a string format
      /// </summary>
      /// <returns>A serialized string that represents the settings of the engine</returns>
      public static string GetSettings()
      {
         SoapFormatter formatter = null;
         try
         {
            using (MemoryStream stream = new MemoryStream())
            {
               formatter = new SoapFormatter();
               formatter.AssemblyFormat=System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
               // The whole Settings graph is written, including credentials. The resulting string
               // serves both for persistence and for change detection in changeProxySettings.
               formatter.Serialize(stream, Settings);
               return System.Text.Encoding.UTF8.GetString(stream.ToArray());
            }
         }
         catch (Exception ex)
         {
            // A failure is logged and yields an empty string. In changeProxySettings, two empty
            // results compare equal, so no SettingsChanged event fires in that case.
            GLog.Info(ex);
            return string.Empty;
         }
      }

      /// <summary>
      /// Shows the proxy settings dialog
      /// </summary>
      /// <param name="owner">The parent window of the the dialog</param>
      /// <returns></returns>
      public static DialogResult ShowSettingsDialog(IWin32Window owner)
      {
         GLog.Verbose("Showing proxy settings dialog");
         ProxySettingsForm settingsDialog = null;
         var result = DialogResult.None;
         // The lock stays held while the modal dialog is open, so GetUri and GetHeader calls on
         // other threads wait until it closes.
         lock (syncRoot)
         {
            // The dialog starts from the current values. Any result other than OK returns without
            // touching Settings or the default proxy.
            settingsDialog = new ProxySettingsForm(Settings.UseSystemSettings, Settings.UseCustomProxy, 
               Settings.UseAutoProxyScript, Settings.CustomProxy, Settings.AutoProxyScript, Settings.UseSpecifiedCredentials, Settings.Credentials);

            result = settingsDialog.ShowDialog(owner);
            if (result == DialogResult.OK) 
            {
               GLog.Verbose("Saving proxy settings from dialog.");
               changeProxySettings(settingsDialog.UseSystemSettings, settingsDialog.UseCustomProxy, settingsDialog.UseAutoProxyScript,
                  settingsDialog.Proxy, settingsDialog.ProxyAutoScript, settingsDialog.UseSpecifiedCredentials, settingsDialog.Credentials);
            }
            return result;
         }
      }


   

      /// <summary>A wrapper for calling a method on a web service proxy class</summary>
      /// <param name="webService">The web service proxy</param>
      /// <param name="methodName">The name of the method to invoke</param>
      /// <param name="args">The method arguments</param>
      /// <returns>Result of the method call</returns>
      /// <remarks>Works just like proxy methods, but uses the Http engine internally.
      /// Specifically good for using 'DefaultCredentials', and proxys settings</remarks>
      public static object CallWebService(HttpWebClientProtocol webService, string methodName, object[] args)
      {
         // Passing true makes Settings.Timeout override the timeout already set on the proxy
         // object.
         return CallWebService(webService, methodName, args, true);
      }


      /// <summary>A wrapper for calling a method on a web service proxy class</summary>
      /// <param name="webService">The web service proxy</param>
      /// <param name="methodName">The name of the method to invoke</param>
      /// <param name="args">The method arguments</param>
      /// <param name="useHttpEngineTimeoutSetting">Whether to use the Http engine settings to set the timeout </param>
      /// <returns>Result of the method call</returns>
      /// <remarks>Works just like proxy methods, but uses the Http engine internally.
      /// Specifically good for using 'DefaultCredentials', and proxys settings</remarks>
      public static object CallWebService(HttpWebClientProtocol webService, string methodName, object[] args, bool useHttpEngineTimeoutSetting)
      {
			object result = null;
         // Counts 407 retries for this one call only, and is shared across loop iterations through
         // the ref parameter.
         int numberOf407ErrorsForRequest = 0;

         GLog.Verbose("Aquiring lock on webservice " + webService.Url);
         // Locks on the proxy instance rather than syncRoot. Calls through the same proxy object
         // run one at a time, while different proxy objects can run in parallel with each other
         // and with GetUri.
         lock (webService)
         {
            Exception toThrow = null;
            while(true)
            {
               // The proxy is reassigned on every pass. Credentials that HandleWebException sets
               // land on this shared default proxy object, so they stay for later requests too.
               webService.Proxy = System.Net.WebRequest.DefaultWebProxy;
               
               if (useHttpEngineTimeoutSetting)
               {
                  GLog.Verbose("Setting Timeout to "+ Settings.Timeout);
                  webService.Timeout = Settings.Timeout;
               }
               try
               {
                  GLog.Verbose("Invoking webservice method " + methodName);
                  // The method is looked up by name and called through reflection. An exception
                  // thrown inside it arrives wrapped in TargetInvocationException and is unwrapped
                  // below. Lookup failures, such as an unknown or overloaded name, are not caught
                  // here.
                  result = webService.GetType().GetMethod(methodName).Invoke(webService, args);
                  break; // finish
               }
               catch (TargetInvocationException ex)
               {
                  GLog.Warning(ex);
                  toThrow=ex.InnerException;
               }
               // Only a WebException can be retried. Any other inner exception is thrown straight
               // away.
               WebException wex = toThrow as WebException;
               if(wex!=null)
               {
                  if(HandleWebException(wex, webService.Url, webService.Proxy, ref numberOf407ErrorsForRequest))
                     continue; // repeat
                  throw(wex);
               }
               throw(toThrow);
            }
	      }
         return result;
      }

      /// <summary>
      /// Returns true only when the caller should send the request again, after changing either the
      /// service point or the proxy credentials. Only 417 and 407 responses are handled; other
      /// statuses, and failures with no HTTP response such as timeouts, return false.
      /// </summary>
      private static bool HandleWebException(WebException ex, string uriString, IWebProxy proxy, ref int numberOf407ErrorsForRequest)
      {
         GLog.Info("Attempting to handle WebException '{0}' while accessing '{1}'", ex.Message, uriString);

         HttpWebResponse webResponse = ex.Response as HttpWebResponse;
         if (webResponse != null)
         {
            GLog.Verbose("{0}: {1} - {2}", uriString, webResponse.StatusCode, webResponse.StatusDescription);

            // A 417 can mean the server rejects the Expect: 100-continue header. Turning that
            // header off lets the retry send the body directly. Once the flag is already false, a
            // second 417 falls through and returns false, so it is retried only once.
            if (webResponse.StatusCode == HttpStatusCode.ExpectationFailed)
            {
               // The service point is keyed by address and proxy, so the setting also holds for
               // later requests to the same host through that proxy.
               ServicePoint servicePoint = ServicePointManager.FindServicePoint(uriString, proxy);
               if (servicePoint.Expect100Continue)
               {
                  GLog.Info("Expect100Continue being set to false for '{0}'", servicePoint.Address);
                  servicePoint.Expect100Continue = false;
                  return true;
               }
            }
            if (webResponse.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
            {
               if (numberOf407ErrorsForRequest++ < maxNumberOf407Errors)
               {
                  GLog.Info("ProxyAuthenticationRequired for '{0}'", uriString);

                  // Only a NetworkCredential is passed on as the old value. Any other
                  // ICredentials, such as a CredentialCache, is reported as null.
                  NetworkCredential oldCredentials = proxy == null ? null : proxy.Credentials as NetworkCredential;
                  NetworkCredential newCredentials = RaiseCredentialsRequired(ex, oldCredentials);
                  
                  if (newCredentials == null)
                  {
                     // There are no credentials to continue with
                     GLog.Info("No credentials provided for '{0}'", uriString);
                     return false;
                  }
                  else
                  {
                     // The new credentials are written onto the proxy object itself. Callers pass
                     // the shared default proxy, so later requests use them too.
                     proxy.Credentials = newCredentials;
                     return true;
                  }
               }
               else
               {
                  GLog.Info("Too many attempts with invalid credentials for '{0}'", uriString);
               }
            }
         }
         return false;
      }
      /// <summary>
      /// Returns the Last Modified Date of the file at the specified <see cref="Uri"/>
      /// </summary>
      /// <param name="uri">The Uri of the file</param>
      /// <returns>The Last Modified date</returns>
      public static DateTime GetLastModifiedDate(Uri uri)
      {
         string strDate=string.Empty;
         // Returns DateTime.MinValue when the header is absent or empty. A value DateTime.Parse
         // cannot read throws FormatException, and a GMT value is converted to local time by the
         // default parsing styles.
         lock (syncRoot)
         {
            strDate = GetHeader(uri, "Last-Modified");
            if (!string.IsNullOrEmpty(strDate))
               return DateTime.Parse(strDate, CultureInfo.InvariantCulture);
            else
               return DateTime.MinValue;
         }
      }

      /// <summary>
      /// Returns the given header from the file at the specified <see cref="Uri"/> 
      /// </summary>
      /// <param name="uri">The Uri of the File</param>
      /// <param name="header">The Header String to retrieve</param>
      /// <returns>The Header value as a string</returns>
      public static string GetHeader(Uri uri, string header)
      {
         // we don't want to create an instance of the httpwebresponse outside the lock
         // because we don't want this object to be disposed of
         string headerValue;
         // One retry budget covers all attempts for this header lookup.
         int numberOf407ErrorsForRequest = 0;
			lock (syncRoot)
         {
            HttpWebRequest httpWebRequest = null;
            HttpWebResponse httpWebResponse = null;
            while (true)
            {
               // A fresh request is built on each pass because an HttpWebRequest cannot be sent
               // twice. It also picks up the current timeout and default proxy.
               httpWebRequest = createHeaderRequest(uri);
               try
               {
                  // HEAD fetches headers only. Disposing the response frees the connection, and a
                  // header missing from the response gives null.
                  using (httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                  {
                     headerValue = httpWebResponse.Headers[header];
                     break;
                  }
               }
               catch (WebException ex)
               {
                  // GetResponse reports non-success status codes as WebException. Only cases that
                  // HandleWebException fixes are retried; all others are rethrown with their
                  // original stack.
                  if (HandleWebException(ex, httpWebRequest.RequestUri.ToString(), httpWebRequest.Proxy, ref numberOf407ErrorsForRequest))
                     continue;
                  throw;
               }
            }
            return headerValue;
			}
      }


      /// <summary>
      /// Writes all the data from the Http get request for the given <see cref="Uri"/> to a local file
      /// </summary>
      /// <param name="uri">The Uri of the file to capture</param>
      /// <param name="localPath">The path of the file where the data will be written to</param>
      public static void GetUri(Uri uri, string localPath, HttpProgressEventHandler httpProgress)
      {
         // Null credentials mean the request carries no server credentials. Proxy credentials
         // still come from the default proxy.
         GetUri(uri, localPath, null, httpProgress);
      }

      public static void GetUri(Uri uri, string localPath, ICredentials httpCredentials, HttpProgressEventHandler httpProgress)
      {
         // FileMode.Create truncates an existing file, and it does so before any request is made,
         // so the file exists even if the download throws.
         using(FileStream local = new FileStream(localPath, FileMode.Create,FileAccess.Write))
         {
            GetUri(uri, local, httpCredentials, httpProgress);
         }
      }
      /// <summary>
      /// Writes all the data from the Http get request for the given <see cref="Uri"/> to the file system <see cref="Stream"/>
      /// </summary>
      /// <param name="uri">The Uri of the file to capture</param>
      /// <param name="output">The <see cref="Stream"/> where the file will be written to</param>
      public static void GetUri(Uri uri, Stream output, ICredentials httpCredentials, HttpProgressEventHandler httpProgress)
		{
			// The whole download, retries included, holds syncRoot, so only one download or header
			// lookup runs at a time across the engine.
			lock (syncRoot)
         {
				int numberOf407ErrorsForRequest = 0;
            while (true)
            {
               GLog.Verbose("Creating HttpWebRequest for {0}", uri);
               HttpWebRequest httpWebRequest = createGetRequest(uri);
               // Set again on each pass because each pass builds a new request.
               httpWebRequest.Credentials = httpCredentials;

               HttpWebResponse httpWebResponse = null;
               try
               {
                  GLog.Verbose("Getting response for {0}", uri);

                  long totalBytesToTransfer = 0;
                  long totalBytesTransferred = 0;
                  using (httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                  {
                     using (Stream input = httpWebResponse.GetResponseStream())
                     {
                        // ContentLength is -1 when the server sends no length, so the total in
                        // progress reports can be -1.
                        totalBytesToTransfer = httpWebResponse.ContentLength;
                        int read = 0;
                        byte[] buffer = new byte[transferBufferSize];
                        while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                           output.Write(buffer, 0, read);
                           totalBytesTransferred += read;

                           if (httpProgress != null)
                           {
                              httpProgress(new HttpProgressEventArgs(totalBytesTransferred, totalBytesToTransfer));
                           }
                        }
                     }
                  }

                  GLog.Verbose("Successfully recived {0} of {1} bytes for {2}", totalBytesTransferred, totalBytesToTransfer, uri);
                  break;
               }
               catch (WebException ex)
               {
                  if (HandleWebException(ex, httpWebRequest.RequestUri.ToString(), httpWebRequest.Proxy, ref numberOf407ErrorsForRequest))
                  {
                     // Partial data from the failed attempt is dropped before the retry. This
                     // needs an output stream that supports SetLength; a non-seekable stream
                     // throws NotSupportedException here.
                     output.SetLength(0); // don't want old data lying about
                     // repeat
                     continue;
                  }
                  else
                  {
                     // webEx couldn't be handled
                     throw;
                  }
               }
            }
			}
      }

      /// <summary>
      /// Stops at the first URL that fails and returns its exception, which can include a
      /// UriFormatException from a malformed string. It returns null when every URL downloads, and
      /// also when the sequence is empty. Downloaded bodies go to a throwaway memory stream.
      /// </summary>
      public static Exception TestHttpEngine(IEnumerable<String> testUrls)
      {
         foreach (string url in testUrls)
         {
            try
            {
               GLog.Info("Testing URL: [{0}]", url);
               using (MemoryStream dummyMem = new MemoryStream())
                  GetUri(new Uri(url), dummyMem, null, null);
            }
            catch (Exception ex)
            {
               GLog.Warning(ex, "Could not get {0}", url);
               return ex;
            }
         }
         return null;
      }

      /// <summary>
      /// Repeats test, dialog, test. Any dialog result except Cancel, OK included, triggers another
      /// full test. It returns true only after one pass with no failure, so an empty URL list
      /// returns true at once.
      /// </summary>
      public static bool EnsureValidHttpSettingsForUrls(IEnumerable<String> testUrls, IWin32Window proxySettingsDialogOwner)
      {
			while (true)
			{
				Exception httpEngineErrorException = TestHttpEngine(testUrls);
				if (httpEngineErrorException != null)
				{
					if (ShowSettingsDialog(proxySettingsDialogOwner) == DialogResult.Cancel)
						return false;
					else
						continue;
				}
				break;
			}
         return true;
      }

      /// <summary>
      /// The settings are serialized before and after the update to detect a change. Proxy choice
      /// follows the order system, then custom, then script, then none; with both UseSystemSettings
      /// and UseCustomProxy true, the system proxy is used and the custom proxy is only stored.
      /// </summary>
      private static void changeProxySettings(bool useSystemSettings, bool useCustomProxy, bool useAutoProxyScript,
         WebProxy customProxy, string autoProxyScriptAdd, bool useSpecifiedCredentials, NetworkCredential credentials)
		{
			string oldSettings = GetSettings();

			Settings.UseSystemSettings = useSystemSettings;
         Settings.UseCustomProxy = useCustomProxy;
         Settings.UseAutoProxyScript = useAutoProxyScript;
         Settings.CustomProxy = customProxy;
			Settings.AutoProxyScript = autoProxyScriptAdd;
         Settings.UseSpecifiedCredentials = useSpecifiedCredentials;
         Settings.Credentials = credentials;

         IWebProxy proxyToUse;
         if (Settings.UseSystemSettings)
         {
            GLog.Verbose("HttpEngine to use system default proxy");
            // Takes the proxy configured in the operating system for the current user.
            proxyToUse = WebRequest.GetSystemWebProxy();
            if (Settings.UseSpecifiedCredentials)
            {
               proxyToUse.Credentials = Settings.Credentials;
               // With UseSpecifiedCredentials true, Settings.Credentials must be non-null, or this
               // log line throws NullReferenceException.
               GLog.Verbose("HTTPEngine using specified credentials '{0}\\{1}'", Settings.Credentials.Domain, Settings.Credentials.UserName);
            }
            else
            {
               proxyToUse.Credentials = CredentialCache.DefaultCredentials;
               GLog.Verbose("HTTPEngine using default credentials for proxy");
            }
         }
         else if (Settings.UseCustomProxy)
         {
            GLog.Verbose("HttpEngine to use cutom proxy '{0}'", Settings.CustomProxy.Address);
            // The stored WebProxy object itself is installed, so the credential assignment below
            // also changes Settings.CustomProxy. The serialization at the end then includes it.
            // CustomProxy must be non-null on this path.
            proxyToUse = Settings.CustomProxy;
            if (Settings.UseSpecifiedCredentials)
            {
               proxyToUse.Credentials = Settings.Credentials;
               GLog.Verbose("HTTPEngine using specified credentials '{0}\\{1}'", Settings.Credentials.Domain, Settings.Credentials.UserName);
            }
            else
            {
               proxyToUse.Credentials = CredentialCache.DefaultCredentials;
               GLog.Verbose("HTTPEngine using default credentials for proxy");
            }
         }
         else if (Settings.UseAutoProxyScript)
         {
            GLog.Verbose("HttpEngine to use autoproxy script '{0}'", Settings.AutoProxyScript);
            if (Settings.UseSpecifiedCredentials)
            {
               GLog.Verbose("HTTPEngine using specified credentials '{0}\\{1}'", Settings.Credentials.Domain, Settings.Credentials.UserName);
               // new Uri throws UriFormatException if the script address is not an absolute URI.
               // The credentials parameter holds the same object as Settings.Credentials.
               proxyToUse = new AutoWebProxy(new Uri(Settings.AutoProxyScript), credentials);
            }
            else
            {
               proxyToUse = new AutoWebProxy(new Uri(Settings.AutoProxyScript));
            }
         }
         else
         {
            GLog.Verbose("HttpEngine not using a proxy");
            proxyToUse = null;
         }

         // This default is process-wide. createGetRequest, createHeaderRequest and CallWebService
         // read it for each request, so the change applies from the next request on. A null value
         // means a direct connection.
         WebRequest.DefaultWebProxy = proxyToUse;

			// Comparing the serialized text catches a change in any serialized field, not only
			// these seven.
			string newSettings = GetSettings();
			if (newSettings != oldSettings)
         {
					RaiseSettingsChanged();
         }

		}
      /// <summary>
      /// A ready-made handler body for subscribers. NewCredentials is left untouched unless the
      /// dialog returns OK.
      /// </summary>
      public static void HandleCredentialsRequiredEvent(CredentialsRequiredEventArgs e, IWin32Window dialogOwner)
      {
         CredentialsDialog credDialog = new CredentialsDialog(e.Exception, e.CurrentCredentials);
         if (credDialog.ShowDialog(dialogOwner) == DialogResult.OK)
         {
            e.NewCredentials = credDialog.NetworkCredential;
         }
      }
      #region Private Methods
   
      /// <summary>
      /// Settings.Timeout goes to HttpWebRequest.Timeout, which is measured in milliseconds.
      /// </summary>
      private static HttpWebRequest createHeaderRequest(Uri uri)
      {
         HttpWebRequest webRequest = (HttpWebRequest)System.Net.WebRequest.Create(uri);
         webRequest.Method = "HEAD";
         webRequest.Timeout = Settings.Timeout;
         webRequest.Proxy = WebRequest.DefaultWebProxy;
         return webRequest;
      }
      private static HttpWebRequest createGetRequest(Uri uri)
      {
         HttpWebRequest webRequest = (HttpWebRequest)System.Net.WebRequest.Create(uri);
         webRequest.Method = "GET";
			webRequest.Timeout = Settings.Timeout;
         webRequest.Proxy = System.Net.WebRequest.DefaultWebProxy;
         return webRequest;
      }
      #endregion

      #region Serialisation

      //the next section of code sorts out serialisation of settings
      public static string ReadSettingsFromFile(string file)
      {
	      // A missing file returns null, which DeserializeSettings treats like empty input. A file
	      // without an appSettings section or without the HttpSettings entry throws
	      // InvalidOperationException.
	      if (!File.Exists(file))
		      return null;
	      XmlDocument xml = loadConfigFile(file);
	      XmlNode appSettingsNode = xml.SelectSingleNode("//appSettings");

	      if (appSettingsNode == null)
		      throw new System.InvalidOperationException("//appSettings section not found in config file " + file);

	      XmlElement e = (XmlElement)appSettingsNode.SelectSingleNode(string.Format("//add[@key='{0}']", HTTP_SETTINGS_STRING));

	      if (e == null)
		      throw new System.InvalidOperationException("No HttpSettings key config file " + file);

	      // GetAttribute returns an empty string when the value attribute is absent.
	      return e.GetAttribute("value");
      }

	   public static void WriteSettingsFile(string file)
	   {
		   if (string.IsNullOrEmpty(file))
			   throw new ArgumentNullException("file");
		   string key = HTTP_SETTINGS_STRING;
		   string val = GetSettings();

		   XmlDocument xml;
		   try
		   {
			   // If the file is missing or is not valid XML, a minimal template replaces it. The
			   // old content is then lost when the file is saved.
			   xml = loadConfigFile(file);
		   }
		   catch (Exception ex)
		   {
			   GLog.Info(ex);
			   //we'll overwrite the file with a template
			   xml = new XmlDocument();
			   xml.LoadXml("<configuration><appSettings></appSettings></configuration>");
		   }
		   // The template always contains appSettings, so this throw can only come from a loaded
		   // file that lacks the section.
		   XmlNode appSettingsNode = xml.SelectSingleNode("//appSettings");

		   if (appSettingsNode == null)
			   throw new System.InvalidOperationException("appSettings section not found in config file.");

		   XmlElement e = (XmlElement)appSettingsNode.SelectSingleNode(string.Format("//add[@key='{0}']", key));
		   // An existing entry is updated in place; otherwise a new add element is appended, so
		   // repeated saves keep a single entry.
		   if (e != null)
		   {
			   e.SetAttribute("value", val);
		   }
		   else
		   {
			   e = xml.CreateElement("add");
			   e.SetAttribute("key", key);
			   e.SetAttribute("value", val);
			   appSettingsNode.AppendChild(e);
		   }
		   //just in case the path doesn't exist
		   if (!Directory.Exists(Path.GetDirectoryName(file)))
			   Directory.CreateDirectory(Path.GetDirectoryName(file));

		   xml.Save(file);
	   }   

	   /// <summary>
	   /// With XmlResolver set to null, no external resources are fetched while loading. Any
	   /// failure is wrapped in a plain Exception that names the file: WriteSettingsFile catches
	   /// it, while ReadSettingsFromFile lets it propagate.
	   /// </summary>
	   private static XmlDocument loadConfigFile(string file)
	   {
		   XmlDocument xml = null;

		   try
		   {
			   xml = new XmlDocument();
			   xml.XmlResolver = null;
			   xml.Load(file);
		   }
		   catch (Exception ex)
		   {
			   throw new Exception("Http configuration file could not be loaded " + file, ex);
		   }

		   return xml;
	   }
	   /// <summary>
	   /// The one key name used by both ReadSettingsFromFile and WriteSettingsFile.
	   /// </summary>
	   private const string HTTP_SETTINGS_STRING = "HttpSettings";

	   // limits the types that may be built when reading stored settings
	   private sealed class SettingsBinder : SerializationBinder
	   {
		   /// <summary>
		   /// Types are matched by FullName; the assembly name passed to BindToType is not
		   /// consulted.
		   /// </summary>
		   private static readonly Type[] allowedTypes = { typeof(string), typeof(string[]), typeof(Uri), typeof(WebProxy),
			   typeof(System.Collections.ArrayList), typeof(NetworkCredential), typeof(DateTime), typeof(TimeSpan), typeof(decimal) };

		   /// <summary>
		   /// Checks in order: a listed type, then any type from the settings assembly, then a
		   /// primitive or enum from the core library. For example, System.Int32 is not listed but
		   /// passes as a core primitive, while System.IO.FileInfo is found in the core library but
		   /// is neither, so it throws.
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
      #endregion

      #region Obsolete Code
      [Obsolete("Removed in version 19 (of the file) for unknown reasons. Assuming reasons are good, marking as obsolete, but bringing it back so the NEM-Review Updater works again.")]
      public static HttpWebRequest GetHttpWebRequest(Uri uri)
      {
			return createGetRequest(uri);
      }

      [Obsolete("Removed in version 19 (of the file) for unknown reasons. Assuming reasons are good, marking as obsolete, but bringing it back so the NEM-Review Updater works again.")]
      public static WebClient GetWebClient()
      {
         WebClient webClient = new WebClient();
         webClient.Proxy = System.Net.WebRequest.DefaultWebProxy;

         return webClient;
      }
      #endregion
   }

	/// <summary>
	/// Immutable snapshot of one progress step. The total comes from ContentLength and is -1 when
	/// the server sends no length.
	/// </summary>
	public class HttpProgressEventArgs : EventArgs
	{
		private long _BytesTransferred;
		private long _TotalBytesToTransfer;

		public HttpProgressEventArgs(long bytesTransferred, long totalBytesToTransfer)
		{
			_BytesTransferred = bytesTransferred;
			_TotalBytesToTransfer = totalBytesToTransfer;
		}

		public long BytesTransferred
		{
			get { return _BytesTransferred; }
		}

		public long TotalBytesToTransfer
		{
			get { return _TotalBytesToTransfer; }
		}
	}

   /// <summary>
   /// The private constructor prevents instances, so only the two string constants can be used.
   /// </summary>
   public class HttpExceptionPolicies
   {
      public const string Critical = "Http Critical";
      public const string Low = "Http Low";
   
      private HttpExceptionPolicies()
      {
         // prevent construction because this class 
         // is intededted to be a simple service class
      }
   }
}
