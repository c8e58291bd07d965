/*
 * Fills two labels at construction from the Application metadata and the ILicence passed in; the
 * OK button closes the dialog through its DialogResult, with no click handler.
 */
using System;
using System.Windows.Forms;
using LorneLix.Licence;

namespace lornelix.Services.UpdateEngine
{
	/// <summary>
	/// Help > About: the program's name, version and company, and the licence when one is loaded
	/// (application mode); otherwise it says that none is loaded.
	/// </summary>
	public class AboutBox : Form
	{
		public AboutBox(ILicence licence)
		{
			InitializeComponent();
			Text = "About " + Application.ProductName;
			lblProduct.Text = Application.ProductName + " v" + Application.ProductVersion + Environment.NewLine + Application.CompanyName;
			// A null licence gets the fixed text; otherwise the expiry is shown as a long date in
			// the current culture.
			lblLicence.Text = licence is null
				? "No licence loaded."
				: "Licensed to " + licence.RegisteredTo + Environment.NewLine + licence.LicenceName + ", expires " + licence.ExpiryDate.ToLongDateString();
		}

		#region Windows Form Designer generated code

		private System.Windows.Forms.Label lblProduct;
		private System.Windows.Forms.Label lblLicence;
		private System.Windows.Forms.Button btnOk;

		private void InitializeComponent()
		{
			this.lblProduct = new System.Windows.Forms.Label();
			this.lblLicence = new System.Windows.Forms.Label();
			this.btnOk = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblProduct
			// 
			this.lblProduct.Location = new System.Drawing.Point(12, 12);
			this.lblProduct.Name = "lblProduct";
			this.lblProduct.Size = new System.Drawing.Size(360, 56);
			this.lblProduct.TabIndex = 0;
			// 
			// lblLicence
			// 
			this.lblLicence.Location = new System.Drawing.Point(12, 76);
			this.lblLicence.Name = "lblLicence";
			this.lblLicence.Size = new System.Drawing.Size(360, 40);
			this.lblLicence.TabIndex = 1;
			// 
			// btnOk
			// 
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.Location = new System.Drawing.Point(284, 124);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(88, 24);
			this.btnOk.TabIndex = 2;
			this.btnOk.Text = "OK";
			// 
			// AboutBox
			// 
			this.AcceptButton = this.btnOk;
			this.ClientSize = new System.Drawing.Size(384, 160);
			this.Controls.Add(this.lblProduct);
			this.Controls.Add(this.lblLicence);
			this.Controls.Add(this.btnOk);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutBox";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}

		#endregion
	}
}
