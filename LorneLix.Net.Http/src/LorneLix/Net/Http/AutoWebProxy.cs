/*
 * Implements IWebProxy by having WinHTTP run a proxy auto-config script, given by URL, for each
 * destination. GetProxy and IsBypassed both call GetProxyFromAutoProxyScript, which opens its own
 * WinHTTP session, asks for the proxy for one URL, copies the answer and frees the native buffers.
 * Nothing is cached, so every call runs the script again. Errors raised inside the session are
 * logged, and like a failed session open they produce an empty string, which both callers read as
 * a direct connection. Only the script URL and the credentials are stored.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Runtime.InteropServices;
using lornelix.Diagnostics;

namespace LorneLix.Net.Http
{
    public class AutoWebProxy : IWebProxy
    {
        /// <summary>
        /// Values for WINHTTP_AUTOPROXY_OPTIONS.dwFlags; below only the config-URL mode is set, so
        /// WinHTTP runs the given script instead of discovering one.
        /// </summary>
        private const uint WINHTTP_AUTOPROXY_AUTO_DETECT = 0x00000001;
        private const uint WINHTTP_AUTOPROXY_CONFIG_URL = 0x00000002;

        private const uint WINHTTP_AUTO_DETECT_TYPE_DHCP = 0x00000001;
        private const uint WINHTTP_AUTO_DETECT_TYPE_DNS_A = 0x00000002;

        /// <summary>
        /// Access type for the WinHTTP session itself, so that session works without a proxy.
        /// </summary>
        private const uint WINHTTP_ACCESS_TYPE_NO_PROXY = 1U;

	    private const string _userAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1; SV1)";

        #region [   proxy detection stuff   ]

        /// <summary>
        /// Field order and types must match the native WinHTTP structure for sequential
        /// marshalling; autoConfigUrl goes across as a pointer to a wide string.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINHTTP_AUTOPROXY_OPTIONS
        {
            public /*WINHTTP_AUTOPROXY_FLAGS*/uint dwFlags;
            public /*WINHTTP_AUTO_DETECT_TYPE_FLAGS*/uint dwAutoDetectFlags;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string autoConfigUrl;
            public IntPtr lpReserved;
            public uint dwReserved;
            [MarshalAs(UnmanagedType.Bool)]
            public bool autoLogon;
        }

        [DllImport("Winhttp.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr WinHttpOpen(string userAgent, uint accessType, string proxyServer, string proxyBypass, uint flags);

        [DllImport("Winhttp.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int WinHttpCloseHandle(IntPtr hInternet);

        /// <summary>
        /// proxy and proxyBypass are native wide strings allocated by WinHTTP, so they stay IntPtr
        /// and the caller releases them with GlobalFree.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINHTTP_PROXY_INFO
        {
            public /*WINHTTP_ACCESS_TYPE*/uint dwAccessType;
            public IntPtr proxy;
            public IntPtr proxyBypass;
        }

        [DllImport("winhttp.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool WinHttpGetProxyForUrl(IntPtr hSession, string lpcwszUrl,
            ref WINHTTP_AUTOPROXY_OPTIONS pAutoProxyOptions, ref WINHTTP_PROXY_INFO pProxyInfo);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr GlobalFree(IntPtr hMem);

        /// <summary>
        /// Returns the proxy list the script picks for url, or an empty string when the session
        /// cannot be opened or the lookup throws.
        /// </summary>
        private static string GetProxyFromAutoProxyScript(Uri url, Uri autoConfigUrl)
        {
            IntPtr hInternet = WinHttpOpen(_userAgent, WINHTTP_ACCESS_TYPE_NO_PROXY, null, null, 0);

	        if (hInternet != IntPtr.Zero)
	        {
		        try
		        {
				    // Specify an HTTP proxy configuration.
				    WINHTTP_AUTOPROXY_OPTIONS autoProxyOptions = new WINHTTP_AUTOPROXY_OPTIONS
					    {
						    dwFlags = WINHTTP_AUTOPROXY_CONFIG_URL,
						    dwAutoDetectFlags = 0,
						    autoConfigUrl = autoConfigUrl.ToString(),
						    lpReserved = IntPtr.Zero,
						    dwReserved = 0,
						    autoLogon = true
					    };

				    WINHTTP_PROXY_INFO proxyInfo = new WINHTTP_PROXY_INFO();
				    if (WinHttpGetProxyForUrl(hInternet, url.ToString(), ref autoProxyOptions, ref proxyInfo))
				    {
					    // The string is copied to managed memory before the native buffer is
					    // freed; a zero pointer gives null, which callers also treat as no proxy.
					    string proxy = Marshal.PtrToStringUni(proxyInfo.proxy);
					    if (proxyInfo.proxy != IntPtr.Zero) GlobalFree(proxyInfo.proxy);
					    if (proxyInfo.proxyBypass != IntPtr.Zero) GlobalFree(proxyInfo.proxyBypass);
					    return proxy;
				    }
                    // GetLastWin32Error is meaningful because the import sets SetLastError; the
                    // exception thrown here lands in the catch below and is turned into a logged
                    // empty result.
                    int errorCode = Marshal.GetLastWin32Error();
				    throw new Win32Exception(errorCode);
		        }
		        catch (Exception ex)
		        {
			        GLog.Error(ex, "Failure while calling WinHttpGetProxyForUrl for '{0}'.", url);
                    return string.Empty;
		        }
		        finally
		        {
			        // Runs on success and failure alike, so the session handle is released on
			        // every path once it was opened.
			        try
			        {
				        WinHttpCloseHandle(hInternet);
			        }
			        catch (Exception ex)
			        {
				        GLog.Error(ex, "Failed to get proxy for '{0}'", url);
			        }
		        }
	        }
            return string.Empty;
        }
        #endregion [   proxy detection stuff   ]

        /// <summary>
        /// Null here means the Credentials getter falls back to CredentialCache.DefaultCredentials.
        /// </summary>
        private ICredentials _credentials;
        public AutoWebProxy(Uri autoProxyScript)
            : this(autoProxyScript, null)
        {
		}

        public AutoWebProxy(Uri autoProxyScript, ICredentials credentials)
        {
            this.AutoProxyScript = autoProxyScript;
            this.Credentials = credentials;
        }

        public ICredentials Credentials
        {
            get
            {
                if (_credentials == null)
                {
                    return CredentialCache.DefaultCredentials;
                }
                return _credentials;
            }
            set { _credentials = value; }
        }

        public Uri AutoProxyScript
        {
            get;
            private set;
        }

        /// <summary>
        /// When the script yields no proxy, the destination itself is returned, which means a
        /// direct connection.
        /// </summary>
        public Uri GetProxy(Uri destination)
        {
			string proxy = GetProxyFromAutoProxyScript(destination, AutoProxyScript);
			if (!string.IsNullOrEmpty(proxy))
            {
                return ProxyUri(proxy); // returns a proxy
            }
        	return destination;
        }

        private static Uri ProxyUri(string proxyName)
        {
            if (string.IsNullOrEmpty(proxyName))
            {
                return null;
            }
            return new Uri("http://" + proxyName);
        }

        /// <summary>
        /// Runs the script again instead of reusing a GetProxy result; true exactly when GetProxy
        /// would return the destination.
        /// </summary>
        public bool IsBypassed(Uri host)
        {
			string proxy = GetProxyFromAutoProxyScript(host, AutoProxyScript);
			if (!string.IsNullOrEmpty(proxy))
            {
                return false; // returns a proxy
            }
			return true;
        }
    }
}
