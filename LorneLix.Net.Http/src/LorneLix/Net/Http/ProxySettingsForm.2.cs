/*
 * Shows a fixed proxy-settings dialog around a ProxySettingsUserControl, which holds all the
 * entered values. Each constructor pushes settings into the control through LoadSettings and keeps
 * a copy as the originals. When the dialog closes with OK, the Closing handler validates the field
 * for the selected proxy mode and keeps the form open if it fails; any other result reloads the
 * originals. The read-only properties pass through to the control's current state, which
 * HttpEngine.ShowSettingsDialog reads only after OK.
 */
using System;
using System.Net;
using System.Windows.Forms;
using System.ComponentModel;

namespace LorneLix.Net.Http
{
	internal class ProxySettingsForm : Form
	{
		private Panel buttons_Panel;
		private Button ok_Button;
		private Button cancel_Button;
		private ProxySettingsUserControl proxySettingsUserControl;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private Container components;

		bool originalUseSystemSettings;
		bool originalUseCustomProxy;
		bool originalUseAutoProxyScript;
		WebProxy originalProxy;
		string originalProxyAutoScript;
		private bool originaluseSpecifiedCredentials;
		private NetworkCredential originalcredentials;

		/// <summary>
		/// Runs the parameterless constructor first, so its system-proxy defaults are loaded and
		/// then overwritten here, leaving these values as the originals that Cancel restores.
		/// </summary>
		internal ProxySettingsForm(bool useSystemSettings, bool useCustomProxy, bool useAutoProxyScript, WebProxy proxy, string autoScriptAdd, bool useSpecifiedCredentials, NetworkCredential credentials )
            : this()
		{
			LoadSettings(useSystemSettings, useCustomProxy, useAutoProxyScript, proxy, autoScriptAdd, useSpecifiedCredentials, credentials);
		}

		internal ProxySettingsForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Hooking Closing lets an invalid OK press set Cancel and keep the dialog open.
			Closing += new CancelEventHandler(ProxySettingsForm_Closing);

			//
			// Must intialise the proxy settings if we have not supplied any settings
			// (eg. form is not created through HttpEngine), but rather via the parameterless
			// constructor.
			//
			LoadSettings(true, false, false, null, String.Empty, false, null);
		}

		private void InitializeComponent()
		{
            this.proxySettingsUserControl = new ProxySettingsUserControl();
            this.buttons_Panel = new Panel();
            this.ok_Button = new Button();
            this.cancel_Button = new Button();
            this.buttons_Panel.SuspendLayout();
            this.SuspendLayout();
            // buttons_Panel
            this.buttons_Panel.Controls.Add(this.ok_Button);
            this.buttons_Panel.Controls.Add(this.cancel_Button);
            this.buttons_Panel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.buttons_Panel.Font = new System.Drawing.Font("Tahoma", 8F);
            this.buttons_Panel.Location = new System.Drawing.Point(0, 543);
            this.buttons_Panel.Name = "buttons_Panel";
            this.buttons_Panel.Size = new System.Drawing.Size(320, 34);
            this.buttons_Panel.TabIndex = 9;
            // ok_Button
            this.ok_Button.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.ok_Button.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.ok_Button.Font = new System.Drawing.Font("Tahoma", 8F);
            this.ok_Button.Location = new System.Drawing.Point(153, 0);
            this.ok_Button.Name = "ok_Button";
            this.ok_Button.Size = new System.Drawing.Size(75, 23);
            this.ok_Button.TabIndex = 4;
            this.ok_Button.Text = "OK";
            // cancel_Button
            this.cancel_Button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancel_Button.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.cancel_Button.Font = new System.Drawing.Font("Tahoma", 8F);
            this.cancel_Button.Location = new System.Drawing.Point(234, 0);
            this.cancel_Button.Name = "cancel_Button";
            this.cancel_Button.Size = new System.Drawing.Size(75, 23);
            this.cancel_Button.TabIndex = 5;
            this.cancel_Button.Text = "Cancel";
            // proxySettingsUserControl
            this.proxySettingsUserControl.Dock = System.Windows.Forms.DockStyle.Top;
            this.proxySettingsUserControl.Font = new System.Drawing.Font("Tahoma", 8F);
            this.proxySettingsUserControl.Location = new System.Drawing.Point(0, 0);
            this.proxySettingsUserControl.Name = "proxySettingsUserControl";
            this.proxySettingsUserControl.Size = new System.Drawing.Size(320, 486);
            this.proxySettingsUserControl.TabIndex = 10;
            // ProxySettingsForm
            this.AcceptButton = this.ok_Button;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.cancel_Button;
            this.CausesValidation = false;
            this.ClientSize = new System.Drawing.Size(320, 577);
            this.Controls.Add(this.proxySettingsUserControl);
            this.Controls.Add(this.buttons_Panel);
            this.Font = new System.Drawing.Font("Tahoma", 8F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.HelpButton = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProxySettingsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Proxy Settings";
            this.buttons_Panel.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		
		protected override void Dispose( bool disposing ) 
		{
			if( disposing ) 
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		//This loads the settings, displaying them on the form.
		private void LoadSettings(bool useSystemSettings, bool useCustomProxy, bool useAutoProxyScript, WebProxy proxy, string autoScriptAdd, bool useSpecifiedCredentials, NetworkCredential credentials)
		{
			// The control is filled before the originals are recorded; it must already exist,
			// which is why InitializeComponent runs before any LoadSettings call.
			proxySettingsUserControl.LoadSettings(useSystemSettings, useCustomProxy, useAutoProxyScript, proxy, autoScriptAdd, useSpecifiedCredentials, credentials);
			originalUseSystemSettings = useSystemSettings;
			originalUseCustomProxy = useCustomProxy;
			originalUseAutoProxyScript = useAutoProxyScript;
			originalProxy = proxy;
			originalProxyAutoScript = autoScriptAdd;
			originaluseSpecifiedCredentials = useSpecifiedCredentials;
			originalcredentials = credentials;
		}

		private void ProxySettingsForm_Closing(object sender, CancelEventArgs e)
		{
			if (DialogResult == DialogResult.OK)
			{
				// The auto-script check takes precedence over the custom-proxy check, and system
				// settings or no proxy close without validation.
				if (UseAutoProxyScript)
				{
					// Form can only be closed if it is valid.
					e.Cancel = !proxySettingsUserControl.ValidateProxyAutoScript();
				} 
				else if(UseCustomProxy)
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
				// Cancel - revert to original settings.
				LoadSettings(originalUseSystemSettings, originalUseCustomProxy, originalUseAutoProxyScript, originalProxy, originalProxyAutoScript, originaluseSpecifiedCredentials, originalcredentials);
			}
		}

        /// <summary>
        /// Each property reads the control live, so after a cancel they report the restored
        /// originals.
        /// </summary>
        internal bool UseSystemSettings
		{
			get
			{
				return proxySettingsUserControl.UseSystemSettings;
			}
		}

		internal bool UseCustomProxy
		{
			get
			{
				return proxySettingsUserControl.UseCustomProxy;
			}
		}

		internal bool UseAutoProxyScript
		{
			get
			{
				return proxySettingsUserControl.UseAutoProxyScript;
			}
		}

		internal WebProxy Proxy
		{
			get
			{
				return proxySettingsUserControl.Proxy;
			}
		}

		internal string ProxyAutoScript
		{
			get
			{
				return proxySettingsUserControl.ProxyAutoScript;
			}
		}

		internal bool UseSpecifiedCredentials
		{
			get
			{
				return proxySettingsUserControl.UseSpecifiedCredentials;
			}
		}

		internal NetworkCredential Credentials
		{
			get
			{
				return proxySettingsUserControl.Credentials;
			}
		}
	}
}
