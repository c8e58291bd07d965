/*
 * Runs the updater GUI as an application behind a licence set in place, without going through
 * activation. The constructor points the data access and data service settings at temporary files,
 * a SQLite database and a loopback address, and Dispose reloads those settings. StartApplication
 * places the licence in the runner's manager, publishes the runner on UpdaterGUI, starts the
 * engine with a DataServiceUpdater and then builds and refreshes the interfaces. The tests check
 * the tab, status and menus, the licence form, stopping, and the database connection settings
 * dialog, each on its own UI thread.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using lornelix.Services.UpdateEngine;
using lornelix.UpdateEngine;
using lornelix.UpdateEngine.DataService;
using LorneLix.Data.DatabaseAccess;
using LorneLix.Licence;
using LorneLix.Licence.WinForms;
using LorneLix.Tests.DataAccess;
using LorneLix.Tests.Http;
using Xunit;
using static LorneLix.Tests.Programs.Ui;
using DataServiceSettings = lornelix.UpdateEngine.DataService.Properties.Settings;

namespace LorneLix.Tests.Programs
{
    /// <summary>
    /// Begins behind the licence: the state that a started LicenceRunner holds (its manager with a licence, set here,
    /// no key and no check), then the steps that StartApplication takes after it, with the data service updater on a
    /// SQLite database and a data service address that nothing answers.
    /// </summary>
    [Collection("Programs")]
    public class BehindTheLicenceTests : DataAccessTestBase
    {
        /// <summary>
        /// A unique program name keeps licence data from separate runs apart.
        /// </summary>
        private readonly string _programName = "ProgramsTest" + Guid.NewGuid().ToString("N");

        public BehindTheLicenceTests()
        {
            WriteSettings("Ok", "db", ("db", Database("db", 2)));
            // FreePort picks a loopback port that nothing listens on, so every data service call
            // fails.
            Set("DataServiceUrls", "http://127.0.0.1:" + LoopbackServer.FreePort() + "/DataService.asmx");
            Set("DataFileTypes", "Prices=10");
            Set("StateFolder", Path.Combine(Folder, "state"));
            Set("DownloadFolder", Path.Combine(Folder, "downloads"));
            Set("FailedFolder", Path.Combine(Folder, "failed"));
            Set("DataAccessConfigFile", Config.FullName);
            Set("DataAccessSettingsFile", SettingsFile.FullName);
        }

        /// <summary>
        /// Values go into the in-memory Settings.Default only; Dispose discards them with Reload.
        /// </summary>
        private static void Set(string name, object value) => DataServiceSettings.Default[name] = value;

        private UpdateEngineController StartApplication(UpdaterGUI gui)
        {
            var program = new ProgramInfo { Name = _programName, Version = "1.0" };
            var runner = new LicenceRunner(gui, true, program);
            // The licence goes straight into the manager's private field, so no key and no service
            // check are needed.
            Ui.Set(runner.LicenceManager, "licenceInformation", new LicenceInformation
            {
                grID = new GridInfo { UserName = "someone" },
                Licence = new LicenceInfo { Id = 7, Name = "Test licence", ExpiryString = "2099-01-01 00:00:00", Product = new ProductInfo { Name = "Data" } },
                Machine = new MachineInfo { Program = program }
            });
            // UpdaterGUI reads the runner from this static member, which the next line relies on.
            Ui.Set(typeof(UpdaterGUI), "LicenceRunner", runner);

            ILicence licence = UpdaterGUI.LicenceRunner.LicenceManager.Licence;
            var engine = new UpdateEngineController();
            Ui.Set(gui, "_UpdateEngine", engine);
            gui.AsApplication = true;
            // The engine must be started before CreateInterfaces runs, since the interfaces are
            // built for the running updater; session values are kept in the base class's Session.
            engine.Start(new DataServiceUpdater(licence, (key, value) => Session[key] = value), licence.ProgramName, gui);
            engine.AddSubscribtion(gui);
            Call(gui, "CreateInterfaces");
            Call(gui, "Referesh");
            return engine;
        }

        private static UpdaterGUI Open()
        {
            var gui = new UpdaterGUI((key, value) => { });
            gui.Show();
            return gui;
        }

        private static MenuItem Menu(UpdaterGUI gui, string name) => Get<MenuItem>(gui, name);

        [Fact]
        public void TheApplicationRunsTheDataServiceUpdaterInItsTabShowsTheLicenceAndStops()
        {
            OnOwnThread(() =>
            {
                using (var gui = Open())
                {
                    var engine = StartApplication(gui);

                    // Exactly one tab, for the data service updater.
                    var tab = Get<TabControl>(gui, "tabControl1").TabPages.Cast<TabPage>().Single();
                    Assert.Equal("Data Service", tab.Text);
                    Assert.IsType<DataServiceUpdater_Interface>(tab.Controls.Cast<Control>().Single());
                    Assert.Equal("Running as application", Get<Label>(gui, "statusLabel").Text);
                    // While running as an application, Stop is available and Start is not.
                    Assert.True(Menu(gui, "menuItem_Application_Stop").Enabled && !Menu(gui, "menuItem_Application_Start").Enabled);

                    Menu(gui, "menuItemLicenceInformation").PerformClick();
                    // using closes and disposes the licence form that the menu opened.
                    using (var licenseForm = Application.OpenForms.OfType<LicenseForm>().Single())
                    {
                        Assert.Contains("Registered to: someone", Find<Label>(licenseForm, "lblDetails").Text);
                    }

                    // Stopping must stop the engine, clear the tabs, drop the static runner and
                    // reset the status label.
                    Menu(gui, "menuItem_Application_Stop").PerformClick();

                    Assert.False(engine.Started);
                    Assert.Empty(Get<TabControl>(gui, "tabControl1").TabPages);
                    Assert.Null(UpdaterGUI.LicenceRunner);
                    Assert.Equal("Service not detected", Get<Label>(gui, "statusLabel").Text);
                }
            });
        }

        [Fact]
        public void DatabaseConnectionSettingsSaveAnEditAndCancelUndoesAReplacedFile()
        {
            OnOwnThread(() =>
            {
                using (var gui = Open())
                {
                    var engine = StartApplication(gui);
                    try
                    {
                        // Selects the first data source in the options dialog and presses Ignore.
                        Func<Form, bool> ignoreTheSource = options =>
                        {
                            Find<ListView>(options, "lstvDataSources").Items[0].Selected = true;
                            return Click(options, "btnIgnore");
                        };
                        // The handlers answer, in turn, the options dialog with Ignore, a Yes
                        // prompt, the options dialog again with OK and a final No prompt; shown
                        // holds the texts of the dialogs that appeared.
                        var shown = Answer(() => Menu(gui, "menuDatabaseConnectionSettings").PerformClick(),
                            ignoreTheSource, Press(DialogResult.Yes), options => Click(options, "btnOk"), Press(DialogResult.No));

                        Assert.StartsWith("Restart Needed: ", shown.Last());
                        Assert.Contains("<DataSourceStatus>Ignored</DataSourceStatus>", File.ReadAllText(SettingsFile.FullName));

                        // As an import does, the settings file is replaced while the dialog is open; Cancel puts it back.
                        Answer(() => Menu(gui, "menuDatabaseConnectionSettings").PerformClick(),
                            options => { File.WriteAllText(SettingsFile.FullName, "<DataAccessManagerSettings />"); return Click(options, "btnCancel"); });

                        // Cancel has to write back the file as it was before the dialog, and the
                        // source must still be Ignored in memory.
                        Assert.Contains("<DataSourceStatus>Ignored</DataSourceStatus>", File.ReadAllText(SettingsFile.FullName));
                        Assert.Equal(DataSourceStatus.Ignored, Source.Status);
                    }
                    finally
                    {
                        // Stopping in finally keeps the engine from running on after a failed
                        // assert.
                        Call(gui, "StopApplication");
                    }
                    Assert.False(engine.Started);
                }
            });
        }

        public override void Dispose()
        {
            // Reload drops the values set in the constructor before the base class cleans up its
            // files.
            DataServiceSettings.Default.Reload();
            base.Dispose();
        }
    }
}
