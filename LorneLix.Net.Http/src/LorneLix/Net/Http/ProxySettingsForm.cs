/*
 * Modal proxy settings dialog that wraps a ProxySettingsUserControl with OK and Cancel buttons. At
 * construction it loads the given settings into the control and keeps a copy as the original
 * values. When closing with OK, it validates the field for the selected mode (auto script or
 * custom proxy) and keeps the dialog open if validation fails. Any other close reloads the
 * originals into the control. The internal properties read the control's current state, and
 * HttpEngine.ShowSettingsDialog reads them after OK.
 */
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Windows.Forms;

namespace LorneLix.Net.Http
{
    internal class ProxySettingsForm : Form
    {
        private Panel buttons_Panel;
        private Button ok_Button;
        private Button cancel_Button;
        private ProxySettingsUserControl proxySettingsUserControl;
        
        /// <summary>
        /// Values as first loaded, used to restore the control when the dialog closes without OK.
        /// </summary>
        private bool originalUseSystemSettings;
        private bool originalUseCustomProxy;
        private bool originalUseAutoProxyScript;
        private WebProxy originalProxy;
        private string originalProxyAutoScript;
        private bool originaluseSpecifiedCredentials;
        private NetworkCredential originalcredentials;

        private System.ComponentModel.Container components;

        /// <summary>
        /// Chains to the parameterless constructor, which loads defaults first; this call then
        /// replaces both the control state and the saved originals.
        /// </summary>
        internal ProxySettingsForm(bool useSystemSettings, bool useCustomProxy, bool useAutoProxyScript, WebProxy proxy, string autoScriptAdd,
            bool useSpecifiedCredentials, NetworkCredential credentials)
            : this()
        {
            LoadSettings(useSystemSettings, useCustomProxy, useAutoProxyScript, proxy, autoScriptAdd, useSpecifiedCredentials, credentials);
        }

        /// <summary>
        /// Defaults are system settings on, no custom proxy, an empty script address and no
        /// specified credentials.
        /// </summary>
        internal ProxySettingsForm()
        {
            InitializeComponent();

            this.Closing += new CancelEventHandler(this.ProxySettingsForm_Closing);
            LoadSettings(true, false, false, null, string.Empty, false, null);
        }

        private void InitializeComponent()
        {
            this.proxySettingsUserControl = new ProxySettingsUserControl();
            this.buttons_Panel = new System.Windows.Forms.Panel();
            this.ok_Button = new System.Windows.Forms.Button();
            this.cancel_Button = new System.Windows.Forms.Button();
            this.buttons_Panel.SuspendLayout();
            this.SuspendLayout();

            //Lay the controls out in the form
            this.buttons_Panel.Controls.Add(this.ok_Button);
            this.buttons_Panel.Controls.Add(this.cancel_Button);
            this.buttons_Panel.Dock = DockStyle.Bottom;
            this.buttons_Panel.Font = new Font("Tahoma", 8.0f);
            this.buttons_Panel.Location = new System.Drawing.Point(0, 543);
            this.buttons_Panel.Name = "buttons_Panel";
            this.buttons_Panel.Size = new System.Drawing.Size(320, 34);
            this.buttons_Panel.TabIndex = 9;

            this.ok_Button.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.ok_Button.FlatStyle = FlatStyle.System;
            this.ok_Button.Font = new Font("Tahoma", 8.0f);
            this.ok_Button.Location = new System.Drawing.Point(153, 0);
            this.ok_Button.Name = "ok_Button";
            this.ok_Button.Size = new System.Drawing.Size(75, 23);
            this.ok_Button.TabIndex = 4;
            this.ok_Button.Text = "OK";

            this.cancel_Button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancel_Button.FlatStyle = FlatStyle.System;
            this.cancel_Button.Font = new Font("Tahoma", 8.0f);
            this.cancel_Button.Location = new System.Drawing.Point(234, 0);
            this.cancel_Button.Name = "cancel_Button";
            this.cancel_Button.Size = new System.Drawing.Size(75, 23);
            this.cancel_Button.TabIndex = 5;
            this.cancel_Button.Text = "Cancel";

            this.proxySettingsUserControl.Dock = DockStyle.Top;
            this.proxySettingsUserControl.Font = new Font("Tahoma", 8.0f);
            this.proxySettingsUserControl.Location = new System.Drawing.Point(0, 0);
            this.proxySettingsUserControl.Name = "proxySettingsUserControl";
            this.proxySettingsUserControl.Size = new Size(320, 486);
            this.proxySettingsUserControl.TabIndex = 10;

            //Create the form itself
            this.AcceptButton = this.ok_Button;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.cancel_Button;
            this.CausesValidation = false;
            this.ClientSize = new System.Drawing.Size(320, 577);
            this.Controls.Add(proxySettingsUserControl);
            this.Controls.Add(this.buttons_Panel);
            this.Font = new Font("Tahoma", 8.0f);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.HelpButton = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProxySettingsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Proxy Settings";
            this.buttons_Panel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }
       
        /// <summary>
        /// Pushes the values into the user control and records them as the originals at once, so a
        /// later restore returns to exactly these values.
        /// </summary>
        private void LoadSettings(bool useSystemSettings, bool useCustomProxy, bool useAutoProxyScript, WebProxy proxy, string autoScriptAdd,
            bool useSpecifiedCredentials, NetworkCredential credentials)
        {
            proxySettingsUserControl.LoadSettings(useSystemSettings, useCustomProxy, useAutoProxyScript, proxy, autoScriptAdd, useSpecifiedCredentials, credentials);

            originalUseSystemSettings = useSystemSettings;
            originalUseCustomProxy = useCustomProxy;
            originalUseAutoProxyScript = useAutoProxyScript;
            originalProxy = proxy;
            originalProxyAutoScript = autoScriptAdd;
            originaluseSpecifiedCredentials = useSpecifiedCredentials;
            originalcredentials = credentials;
        }
        
        /// <summary>
        /// Setting e.Cancel to true keeps the dialog open so the user can correct an invalid entry;
        /// the system-settings and no-proxy cases need no validation.
        /// </summary>
        private void ProxySettingsForm_Closing(object sender, CancelEventArgs e)
        {
            if (this.DialogResult == DialogResult.OK)
            {
                if (UseAutoProxyScript)
                {
                    e.Cancel = !proxySettingsUserControl.ValidateProxyAutoScript();
                }
                else if (UseCustomProxy)
                {
                    e.Cancel = !proxySettingsUserControl.ValidateCustomProxy();
                }
                else
                {
                    e.Cancel = false;
                }
            }
            else
            {
                //Return the form proxy settings to the original values
                LoadSettings(originalUseSystemSettings, originalUseCustomProxy, originalUseAutoProxyScript, originalProxy, originalProxyAutoScript, originaluseSpecifiedCredentials, originalcredentials);
            }
        }

        /// <summary>
        /// These read live control state rather than the originals.
        /// </summary>
        internal bool UseSystemSettings { get { return proxySettingsUserControl.UseSystemSettings; } }
        internal bool UseCustomProxy { get { return proxySettingsUserControl.UseCustomProxy; } }
        internal bool UseAutoProxyScript { get { return proxySettingsUserControl.UseAutoProxyScript; } }
        internal WebProxy Proxy { get { return proxySettingsUserControl.Proxy; } }
        internal string ProxyAutoScript { get { return proxySettingsUserControl.ProxyAutoScript; } }
        internal bool UseSpecifiedCredentials { get { return proxySettingsUserControl.UseSpecifiedCredentials; } }
        internal NetworkCredential Credentials { get { return proxySettingsUserControl.Credentials; } }
    }
}
