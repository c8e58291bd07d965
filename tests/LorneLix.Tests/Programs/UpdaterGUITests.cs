/*
 * Exercises the updater's main window through its menus and the dialogs they open. Each window
 * test runs on its own STA thread through OnOwnThread, and Answer's timer plays scripted steps on
 * whichever modal dialog an action opens, returning each dialog as "caption: message" for the
 * asserts. Tests that touch process-wide state (the licence file, the proxy file, HttpEngine's
 * static handlers, the static LicenceRunner, DataAccessManager.DataSources) record it first and
 * put it back in finally. The "Programs" collection keeps these tests from running beside the
 * other program tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using lornelix.Services.UpdateEngine;
using lornelix.UpdateEngine;
using LorneLix.Licence.WinForms;
using LorneLix.Net.Http;
using LorneLix.Tests.Http;
using StandIn.Services;
using Xunit;
using static LorneLix.Tests.Programs.Ui;
using Settings = LorneLix.Services.UpdateEngine.Properties.Settings;

namespace LorneLix.Tests.Programs
{
    [Collection("Programs")]
    public class UpdaterGUITests : HttpEngineTestBase
    {
        private static UpdaterGUI Open()
        {
            // The (key, value) callback is a no-op. Show makes the window visible without a
            // message loop of its own; the modal loops that Answer opens pump its messages.
            var gui = new UpdaterGUI((key, value) => { });
            gui.Show();
            return gui;
        }

        /// <summary>
        /// Raises Activated, which the main window's first activation answers with its service check.
        /// </summary>
        private static System.Collections.Generic.List<string> Activate(UpdaterGUI gui, DialogResult answer) =>
            Answer(() => Call(gui, "OnActivated", EventArgs.Empty), Press(answer));

        /// <summary>
        /// Reads a private menu field by name; Get returns null when no field or property of that
        /// name exists, so a misspelt name fails later as a NullReferenceException on Enabled.
        /// </summary>
        private static MenuItem Menu(UpdaterGUI gui, string name) => Get<MenuItem>(gui, name);

        [Fact]
        public void TheMainWindowOpensWithItsMenusAndIgnoreLeavesItWithoutTheService()
        {
            OnOwnThread(() =>
            {
                using (var gui = Open())
                {
                    Assert.Equal(Application.ProductName + " by " + gui.CompanyName + " - " + Settings.Default.Url, gui.Text);
                    Assert.Equal(new[] { "File", "Tools", "Help" }, gui.Menu.MenuItems.Cast<MenuItem>().Select(m => m.Text));

                    // Ignore answers the "Failed to connect" box and leaves the window in
                    // application mode instead of service mode.
                    var shown = Activate(gui, DialogResult.Ignore);

                    // Single means the check opened exactly one dialog: a message box captioned
                    // "Failed to connect" whose text names the configured service.
                    Assert.Equal("Failed to connect: Unable to connect to service '" + Settings.Default.ServiceName + "' on Local Computer", shown.Single());
                    Assert.Equal("Service not detected", Get<Label>(gui, "statusLabel").Text);
                    // With no service, the Application menu and its Start item are enabled, while
                    // Stop and the Service menu stay disabled.
                    Assert.True(Menu(gui, "menuItem_Application").Enabled && Menu(gui, "menuItem_Application_Start").Enabled);
                    Assert.False(Menu(gui, "menuItem_Application_Stop").Enabled || Menu(gui, "menuItem_Service").Enabled);
                }
            });
        }

        [Fact]
        public void ApplicationStartShowsTheActivationWizardWhoseRefusalLeavesNoEngine()
        {
            // The licence service must be running before the wizard sends its activation request.
            // The file check lets finally delete only a licence file that this test created.
            StandInServices.EnsureStarted();
            var licenceFile = Path.Combine(AssemblyHelpers.GetCommonApplicationDataDirectory(), UpdaterService.GetProgramInfoForService().Name + ".grlic");
            var hadLicenceFile = File.Exists(licenceFile);
            try
            {
                OnOwnThread(() =>
                {
                    // This window is not disposed by a using block; LicenceRunner disposes it when
                    // the licence is refused, which the last assert checks.
                    var gui = new UpdaterGUI((key, value) => { });
                    System.Collections.Generic.List<string> shown = null;
                    // Answer runs from Shown so that the menu click happens inside
                    // Application.Run's loop. The steps press Next on the first page, retry each
                    // tick until the username box exists, fill both boxes and press Next, then
                    // wait for the refusal text before pressing Cancel.
                    gui.Shown += (s, e) => shown = Answer(() => Menu(gui, "menuItem_Application_Start").PerformClick(),
                        wizard => Click(wizard, "btnNext"),
                        wizard =>
                        {
                            var user = Find<TextBox>(wizard, "txtUsername");
                            if (user == null) return false;
                            // The chained assignment puts the same text in the password box and
                            // the username box.
                            user.Text = Find<TextBox>(wizard, "txtPassword").Text = "someone";
                            return Click(wizard, "btnNext");
                        },
                        wizard => Find<Label>(wizard, "lblMessage")?.Text == LicenceService.Refusal && Click(wizard, "btnCancel"));
                    // As in Program.Main: cancelling the wizard ends the message loop with Application.Exit.
                    Application.Run(gui);

                    // Every page belongs to the same wizard form, so only one dialog is recorded.
                    Assert.StartsWith("Licence Activation", shown.Single());
                    Assert.False(LicenceRunner.Running);
                    Assert.Null(Get<UpdateEngineController>(gui, "_UpdateEngine"));
                    Assert.False(gui.AsApplication);
                    // LicenceRunner ends the program when the licence is not had.
                    Assert.True(gui.IsDisposed);
                });
            }
            finally
            {
                // Get returns null when the static runner was never created, hence the ?. guard.
                // The runner is nulled so the next test starts without one.
                Get<LicenceRunner>(typeof(UpdaterGUI), "LicenceRunner")?.Dispose();
                Set(typeof(UpdaterGUI), "LicenceRunner", null);
                if (!hadLicenceFile) File.Delete(licenceFile);
            }
        }

        [Fact]
        public void InternetSettingsSavesAChangeToProxyXmlAndAsksToRestart()
        {
            // The file is deleted below so InitialiseHttpEngine finds no saved settings. The
            // private static SettingsChanged and CredentialsRequired delegates are saved as a
            // tuple, and finally writes them back.
            var proxyFile = Startup.ProxyConfigurationFile;
            var kept = File.Exists(proxyFile) ? File.ReadAllText(proxyFile) : null;
            var changed = typeof(HttpEngine).GetField("SettingsChanged", BindingFlags.NonPublic | BindingFlags.Static);
            var credentials = typeof(HttpEngine).GetField("CredentialsRequired", BindingFlags.NonPublic | BindingFlags.Static);
            var handlers = (changed.GetValue(null), credentials.GetValue(null));
            try
            {
                File.Delete(proxyFile);
                OnOwnThread(() =>
                {
                    using (var gui = Open())
                    {
                        // Program.Main's join: no test address answers here, so the proxy dialog is offered first.
                        var shown = Answer(() => Startup.InitialiseHttpEngine(gui), dialog => Click(dialog, "cancel_Button"));
                        // The proxy dialog is not a message box, so msgbox_text reads null.
                        // Concatenating null gives an empty string, which leaves nothing after
                        // "Proxy Settings: ".
                        Assert.Equal("Proxy Settings: ", shown.Single());

                        // The first step fills in the credentials and presses OK. The second
                        // answers the restart message box with No.
                        shown = Answer(() => Menu(gui, "menuItem_InternetSettings").PerformClick(),
                            dialog =>
                            {
                                Find<CheckBox>(dialog, "checkBox_SpecifyCredentials").Checked = true;
                                Find<TextBox>(dialog, "userName_TextBox").Text = "proxyuser";
                                Find<TextBox>(dialog, "password_TextBox").Text = "secret";
                                return Click(dialog, "ok_Button");
                            },
                            Press(DialogResult.No));

                        // The proxy dialog is recorded first, so the restart question is the last
                        // entry.
                        Assert.StartsWith("Restart?: Proxy settings changes will not take effect", shown.Last());
                    }
                });
                // SettingsChanged is restored before the in-memory reset, so the reset runs with
                // the handlers the test started with rather than any added during it.
                changed.SetValue(null, handlers.Item1);
                Apply(NoProxy());
                // Loading the file back into HttpEngine after the reset shows that the saved XML
                // itself, not the live settings, holds the user name.
                HttpEngine.DeserializeSettings(HttpEngine.ReadSettingsFromFile(proxyFile));
                Assert.Equal("proxyuser", HttpEngine.Settings.Credentials.UserName);
            }
            finally
            {
                changed.SetValue(null, handlers.Item1);
                credentials.SetValue(null, handlers.Item2);
                File.Delete(proxyFile);
                if (kept != null) File.WriteAllText(proxyFile, kept);
            }
        }

        [Fact]
        public void WithoutALicenceToolsAndHelpAnswerWithTheirOwnMessages()
        {
            // As at the program's start: no data access settings loaded (other tests leave them cleared, not absent).
            Set(typeof(LorneLix.Data.DatabaseAccess.DataAccessManager), "DataSources", null);
            OnOwnThread(() =>
            {
                using (var gui = Open())
                {
                    // Clicks one menu item, plays a single step, and requires exactly one dialog.
                    string Shown(string menu, Func<Form, bool> step) => Answer(() => Menu(gui, menu).PerformClick(), step).Single();

                    // The entry starts with ": " because this message box has an empty caption.
                    Assert.Equal(": Please start the application from File > Application > Start before editing these settings",
                        Shown("menuDatabaseConnectionSettings", Press(DialogResult.OK)));
                    // With no steps, any dialog that opened would be aborted but still recorded.
                    // An empty list therefore shows the licence item opened nothing.
                    Assert.Empty(Answer(() => Menu(gui, "menuItemLicenceInformation").PerformClick()));
                    // The About form has no msgbox_text, so its entry ends after the colon. The
                    // step checks the licence label before pressing OK.
                    Assert.Equal("About " + Application.ProductName + ": ", Shown("menuAbout", about =>
                    {
                        Assert.Equal("No licence loaded.", Find<Label>(about, "lblLicence").Text);
                        return Click(about, "btnOk");
                    }));
                    // Nothing here opens mail, folders or web pages: each says so.
                    Assert.Equal(": Unable to launch email program.", Shown("menuContactSupport", Press(DialogResult.OK)));
                    Assert.Equal(": Unable to open logs folder.", Shown("menuLogs", Press(DialogResult.OK)));
                    Assert.Equal(": Unable to launch documentation URL.", Shown("menuDocumentation", Press(DialogResult.OK)));
                }
            });
        }

        [Fact]
        public void TheStatusCheckBacksOffByDoublingUpToFiveMinutes()
        {
            using (var gui = new UpdaterGUI((key, value) => { }))
            {
                // The private interval method is called by reflection. The expected values fit
                // 2^(errors+1) seconds capped at 300: 0→2 s, 1→4 s, 7→256 s, and 8→512 s, which is
                // capped to 5 minutes. A count of 5000 still gives the cap.
                TimeSpan After(int errors) => (TimeSpan)Call(gui, "GetStatusCheckSleepInterval", errors);

                Assert.Equal(TimeSpan.FromSeconds(2), After(0));
                Assert.Equal(TimeSpan.FromSeconds(4), After(1));
                Assert.Equal(TimeSpan.FromSeconds(256), After(7));
                Assert.Equal(TimeSpan.FromMinutes(5), After(8));
                Assert.Equal(TimeSpan.FromMinutes(5), After(5000));

                // A tick whose status read fails (Mono's ServiceController) reschedules the one-shot timer backed off.
                Set(gui, "_UpdateServiceController", new System.ServiceProcess.ServiceController(Settings.Default.ServiceName));
                // AutoReset false makes the timer one-shot, so CheckStatus must set a new Interval
                // and start it again itself.
                var monitor = new System.Timers.Timer { AutoReset = false };
                Set(gui, "_serviceStatusMonitor", monitor);
                gui.CheckStatus();
                // The timer is stopped so it cannot fire during the asserts. Stopping leaves its
                // Interval as CheckStatus set it.
                monitor.Stop();
                Assert.True(Get<int>(gui, "_errorCount") > 0);
                Assert.Equal(After(Get<int>(gui, "_errorCount")).TotalMilliseconds, monitor.Interval);

                // In application mode the check ends the polling: the timer is not started again.
                gui.AsApplication = true;
                gui.CheckStatus();
                // The timer was already stopped above, so a false Enabled shows that CheckStatus
                // did not start it again.
                Assert.False(monitor.Enabled);
            }
        }
    }
}
