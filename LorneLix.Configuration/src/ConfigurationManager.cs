/*
 * Downloads configuration datasets from a remote configuration web service and checks whether a
 * local copy still matches the server's version. The service URL comes from the app.config setting
 * "ConfigurationServiceUrl" when that key exists; otherwise it is the generated proxy's default
 * URL, read once and kept in a static field. GetConfig and IsConfigCurrent each create a new
 * proxy, point it at that URL, and call a named web method through HttpEngine, passing the config
 * id and the licence's product, id and program version. On failure, GetConfig can let the user
 * change proxy settings and try again, while IsConfigCurrent logs the error and returns false.
 */
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Configuration;

using LorneLix.Configuration.REF_ConfigurationService;

using Serilog;


using LorneLix.Net.Http;
using LorneLix.Licence;

namespace LorneLix.Configuration
{
    public class ConfigurationManager
    {
        private static readonly ILogger _logger = Log.ForContext<ConfigurationManager>();
        /// <summary>
        /// Holds the proxy's default Url after the first lookup that finds no app.config setting,
        /// so later lookups need not create a proxy.
        /// </summary>
        private static string _cachedDefaultServiceUrl = null;

        public static string ConfigurationServiceUrl
        {
            get
            {
                // First try to get from configured settings (app.config)
                string configuredUrl = System.Configuration.ConfigurationManager.AppSettings["ConfigurationServiceUrl"];
                // Any value for the key, even an empty string, is returned as is; only a missing
                // key falls through to the proxy default.
                if (configuredUrl != null)
                    return configuredUrl;

                // Fall back to cached value or generate it
                if (_cachedDefaultServiceUrl == null)
                {
                    using (var configService = new ConfigurationService())
                    {
                        _cachedDefaultServiceUrl = configService.Url;
                    }
                }
                return _cachedDefaultServiceUrl;
            }
        }

        /// <summary>
        /// Returns the DataSet from the GetConfigCompressed web method. It returns null when the
        /// call fails and the user cancels either prompt. When handleExceptions is false, the
        /// failure is rethrown to the caller instead.
        /// </summary>
        public static DataSet GetConfig(string ConfigId, bool handleExceptions, IWin32Window dialogOwner, ILicence licence)
        {
            DataSet ds = null;
            using (ConfigurationService configService = new ConfigurationService())
            {
                
                string url = ConfigurationServiceUrl;
                if (url != null)
                    configService.Url = url;
                try
                {
                    ds = (DataSet)HttpEngine.CallWebService(configService, "GetConfigCompressed", new object[]{ConfigId, licence.Product, licence.LicenceId, 
                    licence.ProgramVersion});
                }
                catch (Exception)
                {
                    if (handleExceptions)
                    {
                        String strMessage;
                        strMessage = string.Format("The application was unable to contact the Configuration Service.\n  Please press Cancel to continue or OK to configure your proxy.", url);

                        if (MessageBox.Show(strMessage, String.Format("Configuration Download Failed: File Type - {0}", ConfigId), MessageBoxButtons.OKCancel, MessageBoxIcon.Error) == DialogResult.OK)
                        {
                            if (HttpEngine.ShowSettingsDialog(dialogOwner) == DialogResult.OK)
                            {
                                // Retries by calling itself with the same arguments, so each
                                // further failure shows the prompt again.
                                ds = GetConfig(ConfigId, handleExceptions, dialogOwner, licence);
                            }
                        }
                    }
                    else
                    {
                        // A bare throw keeps the original exception and its stack trace.
                        throw;
                    }
                }
                return ds;
            }
        }

        // Works out whether a Snapshot / Config matches what is on the server
        public static bool IsConfigCurrent(string ConfigId, DataSet ds, ILicence licence)
        {
            // Starts as false so that a failed service call reports the data as not current.
            bool isCurrent = false;
            byte[] HashValue = null;
            string encodedHash;
            using (MemoryStream mstream = new MemoryStream())
            {
                // The server is sent an MD5 hash of the DataSet's XML form, so two copies match
                // only if their data serializes to the same bytes.
                ds.WriteXml(mstream);
                System.Security.Cryptography.MD5CryptoServiceProvider MD5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                // WriteXml leaves the stream position at the end, so the stream must be rewound or
                // the hash would cover no bytes.
                mstream.Position = 0;
                HashValue = MD5.ComputeHash(mstream);
            }

            // The 16-byte digest is Base64-encoded so it can be sent as a string argument.
            encodedHash = Convert.ToBase64String(HashValue);

            using (ConfigurationService configService = new ConfigurationService())
            {
                string url = ConfigurationServiceUrl;
                if (url != null)
                    configService.Url = url;

                try
                {
                    isCurrent = (bool)HttpEngine.CallWebService(configService, "IsConfigCurrent", new object[]{ConfigId, licence.Product, licence.LicenceId, 
                                                                licence.ProgramVersion, encodedHash});
                }
                catch (Exception ex)
                {
                    // The error is logged and not rethrown, so the method returns false.
                    _logger.Error(ex, "Exception caught");
                }
                return isCurrent;
            }
        }
    }
}
