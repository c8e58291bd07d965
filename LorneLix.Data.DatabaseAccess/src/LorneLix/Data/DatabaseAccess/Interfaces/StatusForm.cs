/*
 * A borderless white message window with a wait cursor, used to tell the user what is happening
 * during a long step. Setting Information updates the text, shows the window centred over its
 * parent and repaints it at once. HideStatus removes it again.
 */
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace LorneLix.Data.DatabaseAccess.Interfaces
{
    public class StatusForm : Form
    {
        private Container components = null;
        private Label lblInformation;
        private void InitializeComponent()
        {
            this.lblInformation = new Label();
            this.SuspendLayout();

            // 
            // lblInformation
            // 
            this.lblInformation.BorderStyle = BorderStyle.FixedSingle;
            this.lblInformation.Dock = DockStyle.Fill;
            this.lblInformation.Location = new Point(0, 0);
            this.lblInformation.Name = "lblInformation";
            this.lblInformation.Size = new Size(536, 48);
            this.lblInformation.TabIndex = 0;
            this.lblInformation.Text = "Test information.";
            this.lblInformation.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // StatusForm
            // 
            this.AutoScaleBaseSize = new Size(5, 13);
            this.BackColor = Color.White;
            this.ClientSize = new Size(536, 48);
            this.Controls.Add(this.lblInformation);
            this.Cursor = Cursors.WaitCursor;
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "StatusForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "StatusForm";
            this.ResumeLayout(false);

        }
        public StatusForm()
        {
            InitializeComponent();
        }

        public StatusForm(Form owner)
        {
            this.Owner = owner;
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The setter has side effects: every assignment also makes the form visible and repaints
        /// it.
        /// </summary>
        public string Information
        {
            get
            {
                return lblInformation.Text;
            }
            set
            {
                lblInformation.Text = value;
                ShowStatus();
                this.Refresh();
            }
        }
        public void ShowStatus()
        {
            this.Visible = true;
            this.Show();
            this.BringToFront();
            this.CenterToParent();
        }

        public void HideStatus()
        {
            this.Visible = false;
            this.SendToBack();
            this.Hide();
        }
    }
}
