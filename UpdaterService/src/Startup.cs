/*
 * Sets up the shared HTTP engine for the service. Proxy settings are loaded from proxy.xml in the
 * common application data directory, and later changes to them are written back to that file. When
 * a window is given, it also answers credential requests and checks the licence and configuration
 * service URLs. It also asks after each proxy change whether to restart the service.
 */
using System;
using LorneLix;
using LorneLix.Licence;
using Serilog;
using LorneLix.Net.Http;
using LorneLix.Configuration;
using System.Collections.Generic;
using System.Windows.Forms;

namespace lornelix.Services.UpdateEngine
{
    public class Startup
    {
        private static readonly string CommonAppDataPath;

        static Startup()
        {
            CommonAppDataPath = AssemblyHelpers.GetCommonApplicationDataDirectory();
        }

        public static void InitialiseHttpEngine(IServiceManager mainUi)
        {
            var settingsFile = ProxyConfigurationFile;

            try
            {
                _logger.Information("Loading HTTPEngine Settings");

                var serializedSettings = HttpEngine.ReadSettingsFromFile(settingsFile);
                HttpEngine.DeserializeSettings(serializedSettings);
            }
            catch (Exception ex)
            {
                // A missing or unreadable file is not fatal; the engine keeps its default
                // settings.
                _logger.Warning(ex, "Failed to read HttpSettings, using defaults.");
            }

            // Each call adds another handler, so calling this twice writes the file twice per
            // change.
            HttpEngine.SettingsChanged += (s, e) => HttpEngine_SettingsChanged(s, e, mainUi);

            if (mainUi != null)
            {
                HttpEngine.CredentialsRequired += (s, e) => HttpEngine_CredentialsRequired(s, e, mainUi);

                HttpEngine.EnsureValidHttpSettingsForUrls(GetTestURLsForez2Update(), mainUi);
            }

        }

        public static string ProxyConfigurationFile
        {
            get
            {
                // The directory string is joined directly to the file name, so it must end with a
                // path separator for proxy.xml to sit inside that directory.
                return CommonAppDataPath + "proxy.xml";
            }
        }
        private static IEnumerable<string> GetTestURLsForez2Update()
        {
            var urls = new List<string>
            {
                LicenceManager.LicenceServiceUrl,
                ConfigurationManager.ConfigurationServiceUrl
            };

            return urls;
        }

        private static void HttpEngine_CredentialsRequired(object sender, CredentialsRequiredEventArgs e, IWin32Window mainUi)
        {
            HttpEngine.HandleCredentialsRequiredEvent(e, mainUi);
        }

        private static void HttpEngine_SettingsChanged(object sender, EventArgs e, IServiceManager mainUi)
        {
            HttpEngine.WriteSettingsFile(ProxyConfigurationFile);
            if (mainUi != null)
            {
                // Only a Yes answer restarts. With a null window the file is still saved, but
                // nothing is asked.
                if (MessageBox.Show(mainUi, "Proxy settings changes will not take effect until the service is restarted, do you want to restart the service now?", "Restart?", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    mainUi.RestartserviceThread();
                }
            }
        }

        /// <summary>
        /// Takes the Serilog logger that is current when Startup is first initialised; in the
        /// service flow this follows UpdaterService.Logger's setup.
        /// </summary>
        private static volatile ILogger _logger = Log.ForContext<Startup>();
    }
}
