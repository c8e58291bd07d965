/*
 * Drives the proxy settings dialog through DialogDriver.Run. Each step runs on a later timer tick,
 * once the dialog is showing again. The first test types a bad host, an out-of-range port and a
 * non-ASCII port, and reads the field errors after each OK click. It then applies a valid proxy
 * and checks that a cancelled edit changes nothing. The second test checks that
 * EnsureValidHttpSettingsForUrls opens the dialog only for a URL it cannot reach.
 */
using System;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using LorneLix.Net.Http;
using Xunit;
using static LorneLix.Tests.Http.DialogDriver;

namespace LorneLix.Tests.Http
{
    [Collection("HttpEngine")]
    public class ProxyDialogTests : HttpEngineTestBase
    {
        /// <summary>
        /// The error texts are held in the control's private ErrorProvider, so reflection reads
        /// that field and asks it for the error on the named control.
        /// </summary>
        private static string ErrorOn(Form form, string controlName)
        {
            var control = Find<ProxySettingsUserControl>(form, "proxySettingsUserControl");
            var errors = (ErrorProvider)typeof(ProxySettingsUserControl)
                .GetField("proxySettings_ErrorProvider", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(control);
            return errors.GetError(Find<Control>(form, controlName));
        }

        /// <summary>
        /// Fills in the address and port and clicks OK; if the input is invalid the dialog stays
        /// open, so the next step finds it again.
        /// </summary>
        private static void EnterProxy(Form form, string address, string port)
        {
            Find<TextBox>(form, "address_TextBox").Text = address;
            Find<TextBox>(form, "port_TextBox").Text = port;
            Click(form, "ok_Button");
        }

        [Fact]
        public void TheDialogRefusesABadProxyAppliesAGoodOneOnOkAndRestoresOnCancel()
        {
            // Starts from default settings, where the dialog opens with the system-settings box
            // ticked.
            Apply(new lornelix.Net.Http.HttpEngineSettings());
            CheckBox systemSettings = null;

            var result = Run("ProxySettingsForm", () => HttpEngine.ShowSettingsDialog(null),
                form =>
                {
                    Assert.True(Find<CheckBox>(form, "useSystemSettings_CheckBox").Checked);
                    // Ticking the custom proxy box clears the system-settings box.
                    Find<CheckBox>(form, "chk_ProxySpecify").Checked = true;
                    Assert.False(Find<CheckBox>(form, "useSystemSettings_CheckBox").Checked);
                    Find<CheckBox>(form, "bypassLocal_CheckBox").Checked = true;
                    EnterProxy(form, "bad host!", "3128");
                },
                form =>
                {
                    Assert.Equal("Host address is invalid.", ErrorOn(form, "address_TextBox"));
                    // The host is valid now but the port is out of range.
                    EnterProxy(form, "proxy.example", "70000");
                },
                form =>
                {
                    // An empty string means the address error from the last step has been cleared.
                    Assert.Equal("", ErrorOn(form, "address_TextBox"));
                    Assert.Equal("Port must be between 0 and 65535.", ErrorOn(form, "port_TextBox"));
                    EnterProxy(form, "proxy.example", "\uFF13\uFF11\uFF12\uFF18");
                },
                form =>
                {
                    // Digits other than 0-9 (here full-width ones) are no port number.
                    Assert.Equal("Port must be a number.", ErrorOn(form, "port_TextBox"));
                    Find<CheckBox>(form, "checkBox_SpecifyCredentials").Checked = true;
                    Find<TextBox>(form, "userName_TextBox").Text = "proxyuser";
                    Find<TextBox>(form, "password_TextBox").Text = "secret";
                    EnterProxy(form, "proxy.example", "3128");
                });

            // After three rejected OK clicks, the fourth one closes the dialog with OK and applies
            // the proxy.
            Assert.Equal(DialogResult.OK, result);
            Assert.True(HttpEngine.Settings.UseCustomProxy);
            Assert.False(HttpEngine.Settings.UseSystemSettings);
            // The custom proxy becomes the default proxy, with the typed credentials on it.
            var proxy = Assert.IsType<WebProxy>(WebRequest.DefaultWebProxy);
            Assert.Equal(new Uri("http://proxy.example:3128"), proxy.Address);
            Assert.Equal("proxyuser", ((NetworkCredential)proxy.Credentials).UserName);

            result = Run("ProxySettingsForm", () => HttpEngine.ShowSettingsDialog(null),
                form =>
                {
                    // The dialog opens with the current settings; the edit is then thrown away.
                    Assert.Equal("proxy.example", Find<TextBox>(form, "address_TextBox").Text);
                    // The checkbox is kept so that its state can be checked after the dialog
                    // closes.
                    systemSettings = Find<CheckBox>(form, "useSystemSettings_CheckBox");
                    systemSettings.Checked = true;
                    Click(form, "cancel_Button");
                });

            Assert.Equal(DialogResult.Cancel, result);
            // Cancel puts the checkbox back to its opening state.
            Assert.False(systemSettings.Checked);
            Assert.True(HttpEngine.Settings.UseCustomProxy);
            // After a cancel, the settings and the same proxy object stay in place.
            Assert.Same(proxy, WebRequest.DefaultWebProxy);
        }

        [Fact]
        public void EnsureValidHttpSettingsPassesAReachableUrlAndOffersTheDialogForAnUnreachableOne()
        {
            Apply(NoProxy());
            using (var server = new LoopbackServer(c => c.Response.StatusCode = 200))
            {
                // A free port with nothing listening on it, so requests to it fail.
                var unreachable = "http://127.0.0.1:" + LoopbackServer.FreePort() + "/";

                // Null means every URL could be reached; when a URL fails, the exception is
                // returned rather than thrown.
                Assert.Null(HttpEngine.TestHttpEngine(new[] { server.Url }));
                Assert.IsType<WebException>(HttpEngine.TestHttpEngine(new[] { server.Url, unreachable }));
                // A reachable URL passes without any dialog being shown.
                Assert.True(HttpEngine.EnsureValidHttpSettingsForUrls(new[] { server.Url }, null));

                // For an unreachable URL the dialog is shown, and cancelling it makes the check
                // return false.
                var ensured = Run("ProxySettingsForm", () => HttpEngine.EnsureValidHttpSettingsForUrls(new[] { unreachable }, null),
                    form => Click(form, "cancel_Button"));
                Assert.False(ensured);
            }
        }
    }
}
