/*
 * Checks that each proxy mode written to the proxy settings file and read back is restored,
 * installed as WebRequest.DefaultWebProxy and reported through SettingsChanged. SaveAndLoad does
 * the full trip: it assigns the settings, writes the file, resets HttpEngine.Settings to defaults,
 * then reads and deserializes the file while counting events. HttpEngine keeps its settings and
 * event statically, so these tests share state with every other test that touches it, and the
 * HttpEngine collection runs them one after another. Other tests check text naming another
 * assembly, text naming a foreign type, a missing file and a file without the settings key.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Soap;
using System.Text;
using LorneLix.Net.Http;
using lornelix.Net.Http;
using Xunit;

namespace LorneLix.Tests.Http
{
    [Collection("HttpEngine")]
    public class ProxySettingsTests : HttpEngineTestBase
    {
        /// <summary>
        /// A fresh GUID-named folder per test instance keeps files from parallel or earlier runs
        /// apart; nothing here creates it, so it may not exist at Dispose.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "HttpTests" + Guid.NewGuid().ToString("N"));

        public override void Dispose()
        {
            base.Dispose();
            // Tests that never write a file leave no folder, and Directory.Delete throws on a
            // missing path, hence the check.
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        /// <summary>
        /// Saves settings into proxy.xml as the program does, starts again from defaults, and loads them back.
        /// Returns how often SettingsChanged was raised while loading.
        /// </summary>
        private int SaveAndLoad(HttpEngineSettings settings)
        {
            var file = Path.Combine(_folder, HttpEngine.PROXYCONFIGNAME);
            // The settings must be current before WriteSettingsFile, because it writes whatever
            // HttpEngine.Settings holds.
            HttpEngine.Settings = settings;
            HttpEngine.WriteSettingsFile(file);
            // Resetting to defaults means the load has to restore every value itself; the event
            // count is then judged against the defaults.
            HttpEngine.Settings = new HttpEngineSettings();

            var raised = 0;
            EventHandler handler = (s, e) => raised++;
            // The handler is attached only around the load, so the two Settings assignments above
            // are not counted.
            HttpEngine.SettingsChanged += handler;
            try
            {
                HttpEngine.DeserializeSettings(HttpEngine.ReadSettingsFromFile(file));
            }
            finally
            {
                // SettingsChanged is static, so a handler left attached would keep counting in
                // later tests; the finally removes it even when loading throws.
                HttpEngine.SettingsChanged -= handler;
            }
            return raised;
        }

        [Fact]
        public void EachProxyModeSurvivesProxyXmlAndBecomesTheDefaultProxy()
        {
            // Custom proxy with credentials (local addresses bypass it, so other tests are not routed through it).
            var custom = new WebProxy(new Uri("http://proxy.example:3128"), true, new[] { "intranet\\.example" });
            // Custom proxy settings differ from the defaults, so loading them must raise exactly
            // one SettingsChanged.
            Assert.Equal(1, SaveAndLoad(new HttpEngineSettings
            {
                UseSystemSettings = false, UseCustomProxy = true, CustomProxy = custom,
                UseSpecifiedCredentials = true, Credentials = new NetworkCredential("user", "pass", "dom")
            }));
            var proxy = Assert.IsType<WebProxy>(WebRequest.DefaultWebProxy);
            Assert.Equal(new Uri("http://proxy.example:3128"), proxy.Address);
            Assert.True(proxy.BypassProxyOnLocal);
            Assert.Equal(new[] { "intranet\\.example" }, proxy.BypassList);
            var credentials = Assert.IsType<NetworkCredential>(proxy.Credentials);
            Assert.Equal(new[] { "user", "pass", "dom" }, new[] { credentials.UserName, credentials.Password, credentials.Domain });

            // Credentials outside ASCII come back unchanged.
            Assert.Equal(1, SaveAndLoad(new HttpEngineSettings
            {
                UseSystemSettings = false, UseCustomProxy = true, CustomProxy = custom,
                UseSpecifiedCredentials = true, Credentials = new NetworkCredential("J\u00fcrgen", "p\u00e4ss")
            }));
            credentials = (NetworkCredential)WebRequest.DefaultWebProxy.Credentials;
            Assert.Equal(new[] { "J\u00fcrgen", "p\u00e4ss" }, new[] { credentials.UserName, credentials.Password });

            // Custom proxy without credentials uses the default ones.
            Assert.Equal(1, SaveAndLoad(new HttpEngineSettings { UseSystemSettings = false, UseCustomProxy = true, CustomProxy = custom }));
            // Assert.Same checks for the shared default credentials instance itself, not merely
            // equal values.
            Assert.Same(CredentialCache.DefaultCredentials, WebRequest.DefaultWebProxy.Credentials);

            // Automatic configuration script with credentials.
            Assert.Equal(1, SaveAndLoad(new HttpEngineSettings
            {
                UseSystemSettings = false, UseAutoProxyScript = true, AutoProxyScript = "http://config.example/proxy.pac",
                UseSpecifiedCredentials = true, Credentials = new NetworkCredential("scriptuser", "pw")
            }));
            var auto = Assert.IsType<AutoWebProxy>(WebRequest.DefaultWebProxy);
            Assert.Equal(new Uri("http://config.example/proxy.pac"), auto.AutoProxyScript);
            Assert.Equal("scriptuser", ((NetworkCredential)auto.Credentials).UserName);

            // No proxy.
            Assert.Equal(1, SaveAndLoad(NoProxy()));
            // With no proxy the engine leaves no default proxy at all rather than a direct one,
            // and does not fall back to system settings.
            Assert.Null(WebRequest.DefaultWebProxy);
            Assert.False(HttpEngine.Settings.UseSystemSettings);

            // System settings: the same as the defaults, so nothing changed and no event.
            Assert.Equal(0, SaveAndLoad(new HttpEngineSettings()));
            Assert.NotNull(WebRequest.DefaultWebProxy);
            Assert.Same(CredentialCache.DefaultCredentials, WebRequest.DefaultWebProxy.Credentials);
            Assert.True(HttpEngine.Settings.UseSystemSettings);
        }

        [Fact]
        public void SettingsSavedUnderTheOldAssemblyNameStillLoad()
        {
            HttpEngine.Settings = NoProxy();
            // GetSettings returns the SOAP text, whose type namespace carries the nsassem prefix,
            // the CLR namespace and then the assembly name.
            var text = HttpEngine.GetSettings();
            Assert.Contains("nsassem/lornelix.Net.Http/LorneLix.Net.Http", text);
            HttpEngine.Settings = new HttpEngineSettings();

            // Swapping only the assembly part leaves text that names the settings type in an
            // assembly called Net.Http; it must still load, as the asserts below show.
            HttpEngine.DeserializeSettings(text.Replace("nsassem/lornelix.Net.Http/LorneLix.Net.Http", "nsassem/lornelix.Net.Http/Net.Http"));

            Assert.False(HttpEngine.Settings.UseSystemSettings);
            Assert.Null(WebRequest.DefaultWebProxy);

            // SOAP text naming a type other than the settings' own is refused before that object is built.
            var other = new MemoryStream();
            // A StringCollection serialized the same way gives valid SOAP for an unrelated type;
            // DeserializeSettings must throw SerializationException rather than return it.
            new SoapFormatter().Serialize(other, new System.Collections.Specialized.StringCollection());
            Assert.Throws<SerializationException>(() => HttpEngine.DeserializeSettings(Encoding.UTF8.GetString(other.ToArray())));
        }

        [Fact]
        public void AMissingFileReadsAsNoSettingsAndAFileWithoutTheKeyIsRefused()
        {
            var file = Path.Combine(_folder, HttpEngine.PROXYCONFIGNAME);
            // A missing file yields null rather than an exception, and null passed on to
            // DeserializeSettings must not throw either.
            Assert.Null(HttpEngine.ReadSettingsFromFile(file));
            HttpEngine.DeserializeSettings(null);

            Directory.CreateDirectory(_folder);
            // A configuration file whose appSettings lacks the settings key is refused with
            // InvalidOperationException instead of being read as empty.
            File.WriteAllText(file, "<configuration><appSettings><add key=\"Other\" value=\"x\" /></appSettings></configuration>");
            Assert.Throws<InvalidOperationException>(() => HttpEngine.ReadSettingsFromFile(file));

            // Writing keeps the other keys of the file.
            HttpEngine.WriteSettingsFile(file);
            Assert.Contains("key=\"Other\"", File.ReadAllText(file));
            // What is read back must equal GetSettings exactly, so the file round trip changes
            // nothing in the text.
            Assert.Equal(HttpEngine.GetSettings(), HttpEngine.ReadSettingsFromFile(file));
        }
    }
}
