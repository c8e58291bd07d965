using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace LorneLix.Licence.WinForms.Pages
{
    /// <summary>
    /// Second step: logs in with user name and password and fetches the account's licences and trials.
    /// </summary>
    public class LoginPage : WizardPage
    {
        private readonly ILicenceActivator activator;
        private readonly TextBox txtUsername;
        private readonly TextBox txtPassword;
        /// <summary>
        /// Both start empty, so Next is disabled before any typing and the service is never passed
        /// null.
        /// </summary>
        private string username = string.Empty;
        private string password = string.Empty;

        public LoginPage(ILicenceActivator activator)
            : base("Log in with the user name and password of your account.")
        {
            this.activator = activator;
            this.txtUsername = new TextBox { Name = "txtUsername", Location = new Point(100, 80), Size = new Size(250, 20) };
            this.txtPassword = new TextBox { Name = "txtPassword", Location = new Point(100, 110), Size = new Size(250, 20), UseSystemPasswordChar = true };
            // The user name is trimmed, so spaces alone keep Next disabled. The password is kept
            // as typed and raises no PropertyChanged, since CanMoveNext ignores it.
            this.txtUsername.TextChanged += (s, e) => { this.username = this.txtUsername.Text.Trim(); OnPropertyChanged(nameof(CanMoveNext)); };
            this.txtPassword.TextChanged += (s, e) => this.password = this.txtPassword.Text;
            this.Controls.Add(new Label { Text = "User name:", Location = new Point(8, 83), Size = new Size(90, 20) });
            this.Controls.Add(this.txtUsername);
            this.Controls.Add(new Label { Text = "Password:", Location = new Point(8, 113), Size = new Size(90, 20) });
            this.Controls.Add(this.txtPassword);
        }

        public override string PageName => "Login";

        public override bool CanMoveNext => this.username.Length > 0;

        public string Username => this.username;

        /// <summary>
        /// Empty until NextPage succeeds, so SelectionPage sees no choices rather than null.
        /// </summary>
        public IList<LicenceInfo> Licences { get; private set; } = new List<LicenceInfo>();

        public IList<ProductOption> TrialProductOptions { get; private set; } = new List<ProductOption>();

        public override bool NextPage()
        {
            ShowMessage(string.Empty);
            try
            {
                // ToList runs each query once, here on the transition thread. If the trial call
                // throws, Licences has already been replaced while the page stays put.
                this.Licences = this.activator.GetLicences(this.username, this.password).ToList();
                this.TrialProductOptions = this.activator.GetTrialProductOptions(this.username).ToList();
                return true;
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message);
                return false;
            }
        }

        public override void Shown()
        {
            this.txtUsername.Focus();
        }
    }
}
