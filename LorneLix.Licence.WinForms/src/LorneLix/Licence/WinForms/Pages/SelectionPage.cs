using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace LorneLix.Licence.WinForms.Pages
{
    /// <summary>
    /// Third step: lists the account's licences and trials and activates the one chosen.
    /// </summary>
    public class SelectionPage : WizardPage
    {
        private readonly ILicenceActivator activator;
        private readonly ListBox lstChoices;
        /// <summary>
        /// Null until a row is picked, which keeps Next disabled.
        /// </summary>
        private Choice selected;

        public SelectionPage(ILicenceActivator activator)
            : base("Choose the licence to activate on this computer, or a trial to start.")
        {
            this.activator = activator;
            this.lstChoices = new ListBox { Name = "lstChoices", Location = new Point(8, 72), Size = new Size(560, 120), Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
            this.lstChoices.SelectedIndexChanged += (s, e) => { this.selected = this.lstChoices.SelectedItem as Choice; OnPropertyChanged(nameof(CanMoveNext)); };
            this.Controls.Add(this.lstChoices);
        }

        public event EventHandler LicenceActivated;

        public LicenceInformation ActivatedLicence { get; private set; }

        public override string PageName => "Licence Selection";

        public override bool CanMoveNext => this.selected != null;

        public override string NextStepName => "&Activate";

        public override bool PrepareToShow(IWizardPage previousPage)
        {
            // Any other previous page leaves the list as it was.
            var login = previousPage as LoginPage;
            if (login == null)
            {
                return true;
            }

            // Copied to a local so every closure below uses the name the list was built with.
            var username = login.Username;
            // Licences come first, then trials. Nothing is activated here; the service is called
            // only when a Choice's Activate runs in NextPage.
            var choices = login.Licences
                .Select(l => new Choice(string.Format("Licence: {0} ({1}), expires {2:d}", l.Name, l.Product?.Name, l.ExpiryDate), () => this.activator.ActivateExistingLicence(username, l.Id)))
                .Concat(login.TrialProductOptions
                .Select(o => new Choice("Trial: " + o.Name, () => this.activator.ActivateNewLicence(username, o.ID))))
                .ToArray();

            // The choices are built on the transition thread; only the control updates run on the
            // UI thread.
            OnUiThread(() =>
            {
                this.lstChoices.Items.Clear();
                this.lstChoices.Items.AddRange(choices);
                this.lblMessage.Text = choices.Length == 0 ? "No licence or trial is available to this account." : string.Empty;
            });
            return true;
        }

        public override bool NextPage()
        {
            ShowMessage(string.Empty);
            try
            {
                // Relies on Next being enabled only with a selection. If activation throws,
                // ActivatedLicence keeps its earlier value.
                this.ActivatedLicence = this.selected.Activate();
                // Raised on the transition thread, and only after ActivatedLicence is set.
                this.LicenceActivated?.Invoke(this, EventArgs.Empty);
                return true;
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// ToString supplies the text the ListBox shows.
        /// </summary>
        private class Choice
        {
            public Choice(string text, Func<LicenceInformation> activate)
            {
                this.Text = text;
                this.Activate = activate;
            }

            public string Text { get; }

            public Func<LicenceInformation> Activate { get; }

            public override string ToString() => this.Text;
        }
    }
}
