/*
 * Drives the data access manager's WinForms screens from end to end. Each test writes a settings
 * file and loads the static DataAccessManager through DataAccessTestBase, then calls private
 * button handlers by reflection. ModalDriver.Run answers each message box, file dialog or nested
 * form, in the order the handler opens them. Small step factories build those answers: Click
 * presses a named button, Password fills a password challenge, and OracleDialog fills and confirms
 * the connection-string form. The tests then check the manager's shared state (source status, list
 * colours, active connection string) and the files written to the test folder. The steps given to
 * Run must match the dialogs one for one, because leftover steps fail the test and any dialog
 * beyond them is aborted.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LorneLix.Data.DatabaseAccess;
using LorneLix.Data.DatabaseAccess.Exceptions;
using LorneLix.Data.DatabaseAccess.Interfaces;
using LorneLix.Data.DatabaseAccess.Interfaces.Common.DatabasePasswordChallenge;
using Xunit;
using static LorneLix.Tests.DataAccess.ModalDriver;

namespace LorneLix.Tests.DataAccess
{
    /// <summary>
    /// Joins the collection that has parallel runs turned off, because every test here loads and
    /// clears the same static DataAccessManager.
    /// </summary>
    [Collection("DataAccessManager")]
    public class DataAccessDialogTests : DataAccessTestBase
    {
        /// <summary>
        /// Finds the button through its private field and fires its Click handlers, the same as a
        /// user press, inside whichever modal form is on top.
        /// </summary>
        private static Action<Form> Click(string button) => form => Control<Button>(form, button).PerformClick();

        /// <summary>
        /// The cast assumes the form on top is the password challenge; any other form throws, and
        /// Run reports that as a failed step.
        /// </summary>
        private static Action<Form> Password(string password) => form =>
        {
            ((PasswordChallengeForm)form).Password = password;
            // Setting DialogResult ends that form's modal loop, so the handler that opened it goes
            // on with the typed password.
            form.DialogResult = DialogResult.OK;
        };

        /// <summary>
        /// Fills the connection-string form: the name is always set, and the server box takes the
        /// database file path.
        /// </summary>
        private static void Fill(Form form, string name, string file)
        {
            Control<TextBox>(form, "txtConnName").Text = name;
            // A null file changes only the name and leaves server, user and password as they were,
            // which is how the modify step renames a string without repointing it.
            if (file != null)
            {
                Control<TextBox>(form, "txtWizServer").Text = file;
                Control<TextBox>(form, "txtWizUser").Text = "engine";
                Control<TextBox>(form, "txtWizPass").Text = "pw";
            }
        }

        /// <summary>
        /// OK is pressed only after the fields are filled, so the form's own check runs on the new
        /// values.
        /// </summary>
        private static Action<Form> OracleDialog(string name, string file) => form =>
        {
            Fill(form, name, file);
            Control<Button>(form, "btnOK").PerformClick();
        };

        /// <summary>
        /// Gives the same path that Database(name) creates, so a dialog can point at a file made
        /// earlier in the test.
        /// </summary>
        private string DbFile(string name) => Path.Combine(Folder, name + ".db");

        [Fact]
        public void TheManagerInterfaceColoursIgnoresConfiguresExportsAfterThePasswordAndImports()
        {
            // One source with status Ok, whose active string "good" points at a database with the
            // version scripts up to 2 installed.
            WriteSettings("Ok", "good", ("good", Database("good", 2)));
            Load();
            var backup = Path.Combine(Folder, "backup.xml");
            // Keeps a copy of the starting settings, which is imported at the end to bring the
            // status back to Ok.
            DataAccessManager.SaveSettings(new FileInfo(backup));
            var export = Path.Combine(Folder, "export.xml");
            using (var host = new Form())
            {
                // The panel is placed on a shown form so that its list view and buttons are live
                // while the handlers run.
                var panel = DataAccessManager.Interface;
                host.Controls.Add(panel);
                host.Show();
                var list = Control<ListView>(panel, "lstvDataSources");
                Assert.Equal(Color.Green, list.Items[0].BackColor);
                // Each status set directly on Source recolours the row at once. CheckDataSources
                // returns true only for Incomplete: Error gives red and false, and NotValidated
                // gives blue and false.
                foreach (var (status, colour) in new[] { (DataSourceStatus.Error, Color.Red), (DataSourceStatus.Incomplete, Color.Yellow), (DataSourceStatus.NotValidated, Color.Blue) })
                {
                    Source.Status = status;
                    Assert.Equal(colour, list.Items[0].BackColor);
                    Assert.Equal(status == DataSourceStatus.Incomplete, panel.CheckDataSources());
                }
                // The Ignore, Configure and Export handlers act on the selected row, so it must be
                // selected first.
                list.Items[0].Selected = true;

                Run(() => Handle(panel, "btnIgnore_Click"), Answer(DialogResult.Yes, "toggle the Ignored status"));
                Assert.Equal(DataSourceStatus.Ignored, Source.Status);
                Assert.Equal(Color.Gray, list.Items[0].BackColor);
                Assert.Equal("Ignored", list.Items[0].SubItems[1].Text);
                Assert.False(Control<Button>(panel, "btnConfigure").Enabled);
                Assert.True(Control<Button>(panel, "btnExport").Enabled);
                // Written while Ignored, so the file on disk still says Ignored when
                // ReloadSettings reads it later.
                DataAccessManager.SaveSettings(SettingsFile);

                // Unignoring validates the source again.
                Run(() => Handle(panel, "btnIgnore_Click"), Answer(DialogResult.Yes));
                Assert.Equal(DataSourceStatus.Valid, Source.Status);
                Assert.Equal(Color.Green, list.Items[0].BackColor);

                // Forced to Error so that pressing OK in the configure form shows up as the change
                // to Valid.
                Source.Status = DataSourceStatus.Error;
                Run(() => Handle(panel, "btnConfigure_Click"), form =>
                {
                    Assert.Equal("Update Engine Data Settings", form.Text);
                    Click("btnOK")(form);
                });
                Assert.Equal(DataSourceStatus.Valid, Source.Status);

                // A wrong password ends in a message box and no file. "pw-good" is the password
                // that Database wrote into the "good" string, so the second export opens the save
                // dialog and the file holds that text.
                Run(() => Handle(panel, "btnExport_Click"), Password("wrong"), Answer(DialogResult.OK, "The password is not correct"));
                Assert.False(File.Exists(export));
                Run(() => Handle(panel, "btnExport_Click"), Password("pw-good"), ChooseFile(export));
                Assert.Contains("pw-good", File.ReadAllText(export));

                // The live file says Ignored; importing the backup brings the source back.
                DataAccessManager.ReloadSettings();
                Assert.Equal(DataSourceStatus.Ignored, Source.Status);
                // Importing the backup sets the status back to Ok and repaints the row. The list
                // is fetched again from the panel's field.
                Run(() => Handle(panel, "btnImport_Click"), ChooseFile(backup));
                Assert.Equal(DataSourceStatus.Ok, Source.Status);
                Assert.Equal(Color.Green, Control<ListView>(panel, "lstvDataSources").Items[0].BackColor);
            }
        }

        [Fact]
        public void LoadSettingsOpensTheSetupFormWhichWantsEverySourceReadyAndCanIgnoreOrCancel()
        {
            // Turns on the setup form that the base constructor turned off, so LoadSettings opens
            // it.
            DataAccessManager.SuppressSetupDuringLoad = false;
            // No settings file is written, so the source starts out not ready. Done is refused,
            // Cancel answered No keeps the form open, and Ignore and Continue marks every source
            // in error as Ignored and ends the load.
            Run(() => Load(),
                Click("btnDone"), Answer(DialogResult.OK, "All Data Sources must be configured"),
                Click("cancelButton"), Answer(DialogResult.No, "cancel and discard all changes"),
                Click("btnIgnoreAndContinue"), Answer(DialogResult.OK, "ignore all data sources in error"));
            Assert.Equal(DataSourceStatus.Ignored, Source.Status);
            // The file is read back as a dataset, which shows that Ignored was saved to disk and
            // not only held in memory.
            var saved = new DataAccessManagerSettings();
            saved.ReadXml(SettingsFile.FullName);
            Assert.Equal("Ignored", saved.DataSourceSettings.Single().DataSourceStatus);

            // With the file gone, choosing Cancel and confirming the discard makes Load throw
            // instead of returning.
            SettingsFile.Delete();
            Run(() => Assert.Throws<InvalidConfigurationException>(() => Load()),
                Click("cancelButton"), Answer(DialogResult.Yes));
        }

        [Fact]
        public void DataSourceSettingsAddsModifiesMovesActivatesAndDeletesConnectionStrings()
        {
            WriteSettings("Ok", "good", ("good", Database("good", 2)));
            // Creates the second database file, so the test run by the connection-string form can
            // open it when "second" is added.
            Database("second", 2);
            // In Mode.Single the New handler only shows a refusal message and adds nothing.
            Load(Mode.Single);
            using (var form = new DataSourceSettings(Source))
            {
                form.Show();
                Run(() => Handle(form, "btnNewConnString_Click"), Answer(DialogResult.OK, "You can not add backup connections for an Updater."));
            }

            // Reloads in normal mode and opens a fresh settings form for the editing steps.
            Load();
            using (var form = new DataSourceSettings(Source))
            {
                form.Show();
                var list = Control<ListView>(form, "lstvConnStrings");
                string[] Names() => list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
                void Select(string name) => list.Items.Cast<ListViewItem>().Single(i => i.Text == name).Selected = true;
                Assert.Equal(new[] { "good" }, Names());
                // The active connection string is the one shown in bold.
                Assert.True(list.Items[0].Font.Bold);

                // The Oracle dialog tests the new string against its database before it is added.
                Run(() => Handle(form, "btnNewConnString_Click"), OracleDialog("second", DbFile("second")));
                Assert.Equal(new[] { "second", "good" }, Names());
                Assert.Equal("Valid", list.Items[0].SubItems[1].Text);

                Select("second");
                // The rename keeps the same database, and afterwards the renamed entry follows
                // "good" in the list.
                Run(() => Handle(form, "btnModifyConnString_Click"), OracleDialog("renamed", null));
                Assert.Equal(new[] { "good", "renamed" }, Names());

                Select("renamed");
                // MoveUp takes the selected entry one place up. SetActive then marks it Active,
                // and the former active entry drops to Valid.
                Handle(form, "btnMoveUp_Click");
                Assert.Equal(new[] { "renamed", "good" }, Names());
                Handle(form, "btnSetConnStringActive_Click");
                Assert.Equal("Active", list.Items[0].SubItems[1].Text);
                Assert.Equal("Valid", list.Items[1].SubItems[1].Text);

                Select("good");
                Run(() => Handle(form, "btnDeleteConnString_Click"), Answer(DialogResult.Yes, "delete this connection string"));
                Assert.Equal(new[] { "renamed" }, Names());

                // Nothing reaches the database type before OK.
                Assert.Equal("good", Oracle.ActiveConnString.ID);
                // Only OK copies the edited list and the active choice into the database type;
                // until then Oracle still reports "good".
                Handle(form, "btnOK_Click");
                Assert.Equal(DialogResult.OK, form.DialogResult);
                Assert.Equal("renamed", Oracle.ActiveConnString.ID);
                Assert.Equal(new[] { "renamed" }, Oracle.ConnectionStrings.Select(c => c.ID));
            }
        }

        [Fact]
        public void TheConnectionStringDialogsTestAgainstTheirServersAndTheSmallFormsDoTheirPart()
        {
            WriteSettings("Ok", "good", ("good", Database("good", 2)));
            Database("fresh");
            // The manager is loaded in Updater mode before any dialog is built on its database
            // types.
            Load(DataAccessManagerMode.Updater);
            // A null second argument opens the form for a new string, not for editing one.
            using (var dialog = new OracleConnStringDialog((OracleDatabase)Oracle, null))
            {
                dialog.Show();
                // The path points at a file that does not exist, so the test stops at the open
                // error.
                Fill(dialog, "missing", DbFile("missing"));
                Run(() => Handle(dialog, "btnTest_Click"), Answer(DialogResult.OK, "Unable to open the database file"));
                // A new database: the test offers to install the tables, then passes.
                Fill(dialog, "fresh", DbFile("fresh"));
                Run(() => Handle(dialog, "btnTest_Click"),
                    Answer(DialogResult.OK, "required tables are not present"),
                    Answer(DialogResult.Yes, "install the tables for the oracle database"),
                    Answer(DialogResult.OK, "Tables Successfully Installed"),
                    Answer(DialogResult.OK, "The Test Connection was successful."));
                // Takes the part that starts with "Data Source=" and drops those 12 characters,
                // which leaves the file path the form built into the string.
                Assert.Equal(DbFile("fresh"), dialog.ConnectionString.ConnectionString.Split(';').Single(p => p.StartsWith("Data Source=")).Substring(12));
            }

            // No SQL Server here: the dialog says it cannot reach one.
            using (var dialog = new MSSQLConnStringDialog((MSSQLDatabase)Source.DatabaseTypes["mssql"], null))
            {
                dialog.Show();
                Control<TextBox>(dialog, "txtConnName").Text = "server";
                // The second tab holds the raw connection string. Port 1 on loopback with Connect
                // Timeout=2 makes the connection fail within seconds.
                var tabs = Control<TabControl>(dialog, "tabcMain");
                tabs.SelectedTab = tabs.TabPages[1];
                Control<TextBox>(dialog, "txtAdvConnString").Text = "Data Source=127.0.0.1,1;Initial Catalog=UpdateEngineData;User Id=sa;Password=pw;Connect Timeout=2;";
                Run(() => Handle(dialog, "btnTest_Click"), Answer(DialogResult.OK, "An error has occurred while trying to communicate with this database."));
            }

            // The list passed in holds the names already used, which the duplicate check compares
            // against.
            using (var names = new NameInput(new List<string> { "taken" }))
            {
                var errors = Control<ErrorProvider>(names, "errorProvider");
                // A name containing ';' and the taken name each keep DialogResult at None and put
                // their message on the name box. Only the valid name sets OK.
                foreach (var (name, error) in new[] { ("bad;name", "Invalid name. Invalid part was [;]"), ("taken", "Name already exists.") })
                {
                    names.EnteredName = name;
                    Handle(names, "btnOK_Click");
                    Assert.Equal(DialogResult.None, names.DialogResult);
                    Assert.Equal(error, errors.GetError(Control<TextBox>(names, "txtDatabaseName")));
                }
                names.EnteredName = "UpdateEngineData2";
                Handle(names, "btnOK_Click");
                Assert.Equal(DialogResult.OK, names.DialogResult);
            }

            // The constructor argument is the bar's maximum, and UpdateProgress takes a fraction
            // of it: 0.25 of 200 gives 50, 2 is held at 200, and -1 at 0.
            using (var progress = new Progress(200))
            {
                var bar = Control<ProgressBar>(progress, "prgProgressBar");
                progress.UpdateProgress(0.25);
                Assert.True(progress.Visible);
                Assert.Equal(50, bar.Value);
                progress.UpdateProgress(2);
                Assert.Equal(200, bar.Value);
                progress.UpdateProgress(-1);
                Assert.Equal(0, bar.Value);
            }

            // Setting Information shows the status form over its owner, and HideStatus hides it
            // again.
            using (var owner = new Form())
            using (var status = new StatusForm(owner))
            {
                owner.Show();
                status.Information = "Testing Connection String";
                Assert.True(status.Visible);
                Assert.Equal("Testing Connection String", Control<Label>(status, "lblInformation").Text);
                status.HideStatus();
                Assert.False(status.Visible);
            }
        }
    }
}
