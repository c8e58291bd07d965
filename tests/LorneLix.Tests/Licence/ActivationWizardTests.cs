using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using LorneLix.Licence;
using LorneLix.Licence.WinForms;
using StandIn.Services;
using Xunit;

namespace LorneLix.Tests.Licence
{
    public class ActivationWizardTests
    {
        /// <summary>
        /// One limit serves both for polling the UI and for joining the UI thread.
        /// </summary>
        private static readonly TimeSpan Patience = TimeSpan.FromSeconds(30);

        [Fact]
        public void TheLoginPageShowsTheServicesRefusalAndCancelClosesTheWizard()
        {
            StandInServices.EnsureStarted();
            var program = new ProgramInfo { Name = "LicenceWizardTest", Version = "1.0" };
            Exception error = null;
            // LicenceRunner blocks in the modal ActivationDialog, so it runs on its own UI thread,
            // inside a program's message loop as in Program.Main: Cancel ends it with Application.Exit.
            var ui = new Thread(() =>
            {
                var main = new Form();
                main.Shown += (s, e) =>
                {
                    // An exception here would be raised on the UI thread, where xUnit never sees
                    // it, so it is kept in error and asserted after the thread ends.
                    try { new LicenceRunner(null, program).Dispose(); }
                    catch (Exception ex) { error = ex; }
                };
                Application.Run(main);
            }) { IsBackground = true };
            // WinForms needs a single-threaded apartment, and it must be set before Start.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();

            var dialog = WaitFor(() => Application.OpenForms.OfType<ActivationDialog>().FirstOrDefault(d => d.Visible));
            try
            {
                Click(dialog, "btnNext");
                WaitFor(() => OnUi(dialog, () => Find(dialog, "txtUsername")));
                // The chained assignment puts the same text into both the username and the
                // password box.
                OnUi(dialog, () => Find(dialog, "txtUsername").Text = Find(dialog, "txtPassword").Text = "someone");
                Click(dialog, "btnNext");
                // WaitFor takes only reference types and stops on non-null, so a match is turned
                // into the string "shown" and a miss into null.
                WaitFor(() => OnUi(dialog, () => Find(dialog, "lblMessage")?.Text == LicenceService.Refusal ? "shown" : null));
                // The refusal leaves the wizard on the login page, so the username box is still
                // there.
                Assert.NotNull(OnUi(dialog, () => Find(dialog, "txtUsername")));

                Click(dialog, "btnCancel");
                // Cancel must end the message loop, so the UI thread finishes within Patience.
                Assert.True(ui.Join(Patience));
            }
            finally
            {
                // If the thread is still running after a failure, closing the dialog releases
                // LicenceRunner so the test does not leave a modal dialog open.
                if (ui.IsAlive) OnUi(dialog, () => { dialog.Close(); return dialog; });
                File.Delete(Path.Combine(AssemblyHelpers.GetCommonApplicationDataDirectory(), program.Name + ".grlic"));
            }
            Assert.Null(error);
            Assert.False(LicenceRunner.Running);
        }

        private static Control Find(Control dialog, string name) => dialog.Controls.Find(name, true).FirstOrDefault();

        /// <summary>
        /// Control.Invoke runs func on the control's UI thread and blocks until it returns; its
        /// object result is cast back to T.
        /// </summary>
        private static T OnUi<T>(Control control, Func<T> func) => (T)control.Invoke(func);

        /// <summary>
        /// The button name is returned only so the lambda fits Func&lt;T&gt; for OnUi.
        /// </summary>
        private static void Click(Control dialog, string button) => OnUi(dialog, () => { ((Button)Find(dialog, button)).PerformClick(); return button; });

        private static T WaitFor<T>(Func<T> found) where T : class
        {
            var deadline = DateTime.UtcNow + Patience;
            // found runs once before the loop and again after each sleep; at 100 ms a step,
            // Patience allows about 300 tries.
            for (T value = found(); ; value = found())
            {
                if (value != null) return value;
                Assert.True(DateTime.UtcNow < deadline, "The wizard did not get there in time.");
                Thread.Sleep(100);
            }
        }
    }
}
