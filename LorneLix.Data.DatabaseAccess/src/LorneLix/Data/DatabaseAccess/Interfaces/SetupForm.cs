/*
 * Modal host for a DataAccessManagerInterface control that fills its main panel. Done closes with
 * OK only when CheckDataSources passes. Ignore marks errored sources as ignored after confirmation
 * and closes with OK. Cancel closes only after a Yes confirmation. The cancel button has
 * DialogResult None, so Escape or a click runs the confirmation instead of closing at once.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace LorneLix.Data.DatabaseAccess.Interfaces
{
	public class SetupForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnDone;
		private System.Windows.Forms.Panel pnlButtons;
		private System.Windows.Forms.Panel pnlMain;
		private System.Windows.Forms.Button btnIgnoreAndContinue;
		private System.Windows.Forms.Button cancelButton;

		private DataAccessManagerInterface _damInterface;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components;


        #region Designer Code
		#region InitializeComponent
		private void InitializeComponent()
		{
			this.pnlButtons = new System.Windows.Forms.Panel();
			this.cancelButton = new System.Windows.Forms.Button();
			this.btnIgnoreAndContinue = new System.Windows.Forms.Button();
			this.btnDone = new System.Windows.Forms.Button();
			this.pnlMain = new System.Windows.Forms.Panel();
			this.pnlButtons.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlButtons
			// 
			this.pnlButtons.Controls.Add(this.cancelButton);
			this.pnlButtons.Controls.Add(this.btnIgnoreAndContinue);
			this.pnlButtons.Controls.Add(this.btnDone);
			this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlButtons.Location = new System.Drawing.Point(0, 446);
			this.pnlButtons.Name = "pnlButtons";
			this.pnlButtons.Size = new System.Drawing.Size(798, 40);
			this.pnlButtons.TabIndex = 0;
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cancelButton.Location = new System.Drawing.Point(716, 6);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(70, 23);
			this.cancelButton.TabIndex = 201;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// btnIgnoreAndContinue
			// 
			this.btnIgnoreAndContinue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnIgnoreAndContinue.Location = new System.Drawing.Point(640, 6);
			this.btnIgnoreAndContinue.Name = "btnIgnoreAndContinue";
			this.btnIgnoreAndContinue.Size = new System.Drawing.Size(70, 23);
			this.btnIgnoreAndContinue.TabIndex = 200;
			this.btnIgnoreAndContinue.Text = "Ignore";
			this.btnIgnoreAndContinue.Click += new System.EventHandler(this.btnIgnoreAndContinue_Click);
			// 
			// btnDone
			// 
			this.btnDone.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnDone.Location = new System.Drawing.Point(564, 6);
			this.btnDone.Name = "btnDone";
			this.btnDone.Size = new System.Drawing.Size(70, 23);
			this.btnDone.TabIndex = 100;
			this.btnDone.Text = "Done";
			this.btnDone.Click += new System.EventHandler(this.btnDone_Click);
			// 
			// pnlMain
			// 
			this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlMain.Location = new System.Drawing.Point(0, 0);
			this.pnlMain.Name = "pnlMain";
			this.pnlMain.Size = new System.Drawing.Size(798, 446);
			this.pnlMain.TabIndex = 1;
			// 
			// SetupForm
			// 
			this.AcceptButton = this.btnDone;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancelButton;
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.None;
			this.ClientSize = new System.Drawing.Size(798, 486);
			this.ControlBox = false;
			this.Controls.Add(this.pnlMain);
			this.Controls.Add(this.pnlButtons);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MinimumSize = new System.Drawing.Size(800, 488);
			this.Name = "SetupForm";
			this.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Data Source Setup";
			this.pnlButtons.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

        #endregion

		public SetupForm(DataAccessManagerInterface damInterface)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			_damInterface = damInterface;
			// The supplied control is docked to fill pnlMain, so it takes all space above the
			// button panel.
			pnlMain.Controls.Add(_damInterface);
			_damInterface.Dock = DockStyle.Fill;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Events
		/// <summary>
		/// btnDone carries no DialogResult of its own (under Mono a result once set closes the
		/// form), so only a passed check closes the form.
		/// </summary>
		private void btnDone_Click(object sender, System.EventArgs e)
		{
			if (_damInterface.CheckDataSources())
			{
				DialogResult = DialogResult.OK;
			}
			else
			{
				MessageBox.Show(this, "All Data Sources must be configured to either Valid or Ignored status before you can continue.", "Data Sources Not Setup", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
				// None keeps the form open so the user can fix the sources.
				DialogResult = DialogResult.None;
			}
		}

		private void btnIgnoreAndContinue_Click(object sender, System.EventArgs e)
		{
			// Choosing Cancel in this prompt leaves the form open and changes nothing.
			if (MessageBox.Show("Are you certain you want to ignore all data sources in error?", "Ignore Confirmation", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
			{
				_damInterface.IgnoreAllDataSourcesInError();
				DialogResult = DialogResult.OK;
			}
		}

		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			// Answering No leaves DialogResult unset, and the form stays open.
			if (MessageBox.Show("Are you certain you want to cancel and discard all changes?","Confirm cancel",MessageBoxButtons.YesNo,MessageBoxIcon.Question) == DialogResult.Yes)
				DialogResult = DialogResult.Cancel;
		}
		#endregion
	}
}
