using System.Net;

namespace LorneLix.Net.Http
{
	/// <summary>
	/// Form that contains a ProxySettingsUserControl and some buttons.
	/// </summary>
	internal class ProxySettingsForm : System.Windows.Forms.Form
	{
		#region Private Controls
		private System.Windows.Forms.Panel buttons_Panel;
		private System.Windows.Forms.Button ok_Button;
		private System.Windows.Forms.Button cancel_Button;
		private System.Windows.Forms.PictureBox security_PictureBox;
		private LorneLix.Net.Http.ProxySettingsUserControl proxySettingsUserControl;
		#endregion

		private System.ComponentModel.Container components = null;
		#region Private Fields
		/// <summary>
		/// Original proxy settings.
		/// </summary>
		private bool originalUseSystemSettings;
		private bool originalUseCustomProxy;
		private bool originalUseAutoProxyScript;
		private System.Net.WebProxy originalProxy;
		private string originalProxyAutoScript;
		private bool originaluseSpecifiedCredentials;
		private System.Net.NetworkCredential originalcredentials;
		#endregion

		/// <summary>
		/// Constructor that takes proxy settings.
		/// </summary>
		/// <param name="useSystemSettings">Whether to use the system settings.</param>
		/// <param name="useCustomProxy">Whether to use a custom proxy.</param>
		/// <param name="useAutoProxyScript">Whether to use the automatic proxy script setting.</param>
		/// <param name="proxy">The custom proxy to use.</param>
		/// <param name="proxyAutoScript">The proxy autoconfigure script.</param>
		/// <param name="useSpecifiedCredentials">Whether to use the user provided credentials.</param>
		/// <param name="credentials">The specified credentials.</param>
		internal ProxySettingsForm(	bool useSystemSettings, 
																bool useCustomProxy, 
																bool useAutoProxyScript, 
																System.Net.WebProxy proxy, 
																string proxyAutoScript,
																bool useSpecifiedCredentials,
																System.Net.NetworkCredential credentials) : this()
		{
			LoadSettings(useSystemSettings, useCustomProxy, useAutoProxyScript, proxy, proxyAutoScript, useSpecifiedCredentials, credentials);
		}

		/// <summary>
		/// Default constructor that loads the current proxy settings.
		/// </summary>
		internal ProxySettingsForm()
		{
			InitializeComponent();
			// Hooked here so both constructors get it, since the other one chains to this.
			this.Closing += new System.ComponentModel.CancelEventHandler(this.ProxySettingsForm_Closing);
			// Defaults are system settings with no custom proxy, no script and no credentials. The
			// other constructor runs this first and then overwrites both the control and the saved
			// originals.
			LoadSettings(true, false, false, null, string.Empty, false, null);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProxySettingsForm));
			this.proxySettingsUserControl = new LorneLix.Net.Http.ProxySettingsUserControl();
			this.buttons_Panel = new System.Windows.Forms.Panel();
			this.ok_Button = new System.Windows.Forms.Button();
			this.cancel_Button = new System.Windows.Forms.Button();
			this.security_PictureBox = new System.Windows.Forms.PictureBox();
			this.buttons_Panel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.security_PictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// proxySettingsUserControl
			// 
			this.proxySettingsUserControl.Dock = System.Windows.Forms.DockStyle.Top;
			this.proxySettingsUserControl.Font = new System.Drawing.Font("Tahoma", 8F);
			this.proxySettingsUserControl.Location = new System.Drawing.Point(0, 60);
			this.proxySettingsUserControl.Name = "proxySettingsUserControl";
			this.proxySettingsUserControl.Padding = new System.Windows.Forms.Padding(2);
			this.proxySettingsUserControl.Size = new System.Drawing.Size(320, 488);
			this.proxySettingsUserControl.TabIndex = 0;
			// 
			// buttons_Panel
			// 
			this.buttons_Panel.Controls.Add(this.ok_Button);
			this.buttons_Panel.Controls.Add(this.cancel_Button);
			this.buttons_Panel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.buttons_Panel.Font = new System.Drawing.Font("Tahoma", 8F);
			this.buttons_Panel.Location = new System.Drawing.Point(0, 543);
			this.buttons_Panel.Name = "buttons_Panel";
			this.buttons_Panel.Size = new System.Drawing.Size(320, 34);
			this.buttons_Panel.TabIndex = 9;
			// 
			// ok_Button
			// 
			this.ok_Button.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.ok_Button.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.ok_Button.Font = new System.Drawing.Font("Tahoma", 8F);
			this.ok_Button.Location = new System.Drawing.Point(153, 0);
			this.ok_Button.Name = "ok_Button";
			this.ok_Button.Size = new System.Drawing.Size(75, 23);
			this.ok_Button.TabIndex = 4;
			this.ok_Button.Text = "OK";
			// 
			// cancel_Button
			// 
			this.cancel_Button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancel_Button.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancel_Button.Font = new System.Drawing.Font("Tahoma", 8F);
			this.cancel_Button.Location = new System.Drawing.Point(234, 0);
			this.cancel_Button.Name = "cancel_Button";
			this.cancel_Button.Size = new System.Drawing.Size(75, 23);
			this.cancel_Button.TabIndex = 5;
			this.cancel_Button.Text = "Cancel";
			// 
			// security_PictureBox
			// 
			this.security_PictureBox.Dock = System.Windows.Forms.DockStyle.Top;
			this.security_PictureBox.Image = ((System.Drawing.Image)(resources.GetObject("security_PictureBox.Image")));
			this.security_PictureBox.Location = new System.Drawing.Point(0, 0);
			this.security_PictureBox.Name = "security_PictureBox";
			this.security_PictureBox.Size = new System.Drawing.Size(320, 60);
			this.security_PictureBox.TabIndex = 11;
			this.security_PictureBox.TabStop = false;
			// 
			// ProxySettingsForm
			// 
			this.AcceptButton = this.ok_Button;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancel_Button;
			this.CausesValidation = false;
			this.ClientSize = new System.Drawing.Size(320, 577);
			this.Controls.Add(this.buttons_Panel);
			this.Controls.Add(this.proxySettingsUserControl);
			this.Controls.Add(this.security_PictureBox);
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
			((System.ComponentModel.ISupportInitialize)(this.security_PictureBox)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion


		protected override void Dispose( bool disposing )
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Proxy Form Events
		/// <summary>
		/// Loads the selected proxy settings into the form.
		/// </summary>
		/// <param name="useSystemSettings">Whether to use the system settings.</param>
		/// <param name="useCustomProxy">Whether to use a custom proxy.</param>
		/// <param name="useAutoProxyScript">Whether to use the automatic proxy script setting.</param>
		/// <param name="proxy">The custom proxy to use.</param>
		/// <param name="proxyAutoScript">The proxy autoconfigure script .</param>
		/// <param name="useSpecifiedCredentials">Whether to use the user provided credentials.</param>
		/// <param name="credentials">The specified credentials.</param>
		private void LoadSettings(bool useSystemSettings, 
			bool useCustomProxy, 
			bool useAutoProxyScript, 
			System.Net.WebProxy proxy, 
			string proxyAutoScript,
			bool useSpecifiedCredentials,
			System.Net.NetworkCredential credentials)
		{
			// The control is filled first. The originals are taken from the arguments, not read
			// back from the control.
			proxySettingsUserControl.LoadSettings(useSystemSettings, useCustomProxy, useAutoProxyScript, proxy, proxyAutoScript, useSpecifiedCredentials, credentials );

			this.originalUseSystemSettings = useSystemSettings;
			this.originalUseCustomProxy = useCustomProxy;
			this.originalUseAutoProxyScript = useAutoProxyScript;
			this.originalProxy = proxy;
			this.originalProxyAutoScript = proxyAutoScript;
			this.originaluseSpecifiedCredentials = useSpecifiedCredentials;
			this.originalcredentials = credentials;
		}

		/// <summary>
		/// Handles the closing event of the form.
		/// </summary>
		private void ProxySettingsForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			/// If the user selects ok on the form, update the proxy settings, otherwise revert to the original ones.
			if(this.DialogResult == System.Windows.Forms.DialogResult.OK)
			{
				// The script is checked before the custom proxy, so if both flags are set only the
				// script is validated. Setting e.Cancel keeps the dialog open so the user can
				// correct the entry.
				if(UseAutoProxyScript == true)
				{
					// Returns true when the script entry is acceptable.
					e.Cancel = !proxySettingsUserControl.ValidateProxyAutoScript();
				}
				else if(UseCustomProxy == true)
				{
					e.Cancel = !proxySettingsUserControl.ValidateCustomProxy();
				}
				else
				{
					// System settings need no validation, so the dialog may close.
					e.Cancel = false;
				}
			}
			else
			{
				// Any result other than OK (the Cancel button, Escape or the close box) restores
				// the values the form was opened with. The properties then report those instead of
				// the discarded edits.
				LoadSettings(this.originalUseSystemSettings, 
					this.originalUseCustomProxy, 
					this.originalUseAutoProxyScript, 
					this.originalProxy,
					this.originalProxyAutoScript, 
					this.originaluseSpecifiedCredentials, 
					this.originalcredentials);
			}
		}
		#endregion


		#region Public Properties
		/// <summary>
		/// All properties read live from the control, so they reflect the restored values after a
		/// cancel.
		/// </summary>
		internal bool UseSystemSettings 
		{
			get { return proxySettingsUserControl.UseSystemSettings; }
		}

		internal bool UseCustomProxy 
		{
			get { return proxySettingsUserControl.UseCustomProxy; }
		}

		internal bool UseAutoProxyScript
		{
			get { return proxySettingsUserControl.UseAutoProxyScript; }
		}

		internal System.Net.WebProxy Proxy 
		{
			get { return proxySettingsUserControl.Proxy; }
		}

		internal string ProxyAutoScript
		{
			get { return proxySettingsUserControl.ProxyAutoScript; }
		}

		internal bool UseSpecifiedCredentials
		{
			get { return proxySettingsUserControl.UseSpecifiedCredentials; }
		}

		internal System.Net.NetworkCredential Credentials
		{
			get { return proxySettingsUserControl.Credentials; }
		}
		#endregion
	}
}
