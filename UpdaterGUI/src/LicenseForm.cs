/*
 * Shows licence details handed in as ready-made strings, one label line each, and closes when OK
 * is clicked.
 */
using System;
using System.Windows.Forms;

namespace lornelix.Services.UpdateEngine
{
	/// <summary>
	/// Tools > License Information: the details of the licence the application is running under.
	/// </summary>
	public class LicenseForm : Form
	{
		/// <summary>
		/// The expiry arrives already formatted, so this form does no date formatting; a null
		/// argument shows as empty text.
		/// </summary>
		public LicenseForm(string productName, string product, string version, string registeredTo, string expiryLongDate, string licenceName)
		{
			InitializeComponent();
			Text = productName + " - License Information";
			lblDetails.Text = "Product: " + product + Environment.NewLine
				+ "Version: " + version + Environment.NewLine
				+ "Registered to: " + registeredTo + Environment.NewLine
				+ "Licence: " + licenceName + Environment.NewLine
				+ "Expires: " + expiryLongDate;
		}

		/// <summary>
		/// The OK button has no DialogResult, so this handler is what closes the form.
		/// </summary>
		private void BtnOK_Click(object sender, EventArgs e)
		{
			Close();
		}

		#region Windows Form Designer generated code

		private System.Windows.Forms.Label lblDetails;
		private System.Windows.Forms.Button btnOk;

		private void InitializeComponent()
		{
			this.lblDetails = new System.Windows.Forms.Label();
			this.btnOk = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblDetails
			// 
			this.lblDetails.Location = new System.Drawing.Point(12, 12);
			this.lblDetails.Name = "lblDetails";
			this.lblDetails.Size = new System.Drawing.Size(360, 100);
			this.lblDetails.TabIndex = 0;
			// 
			// btnOk
			// 
			this.btnOk.Location = new System.Drawing.Point(284, 120);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(88, 24);
			this.btnOk.TabIndex = 1;
			this.btnOk.Text = "OK";
			this.btnOk.Click += new System.EventHandler(this.BtnOK_Click);
			// 
			// LicenseForm
			// 
			this.AcceptButton = this.btnOk;
			this.ClientSize = new System.Drawing.Size(384, 156);
			this.Controls.Add(this.lblDetails);
			this.Controls.Add(this.btnOk);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LicenseForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}

		#endregion
	}
}
