/*
 * A small always-on-top window that shows overall script progress. The constructor sets the bar's
 * maximum to the total script size. UpdateProgress scales a fraction onto that range, then shows
 * and repaints the window so progress stays visible while the calling thread is busy.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace LorneLix.Data.DatabaseAccess.Interfaces
{
    public class Progress : Form
    {
        private Label lblProgress;
        private ProgressBar prgProgressBar;
        private Container components = null;

        private void InitializeComponent()
        {
            this.prgProgressBar = new ProgressBar();
            this.lblProgress = new Label();

            this.SuspendLayout();

            // 
            // prgProgressBar
            // 
            this.prgProgressBar.Location = new Point(8, 24);
            this.prgProgressBar.Name = "prgProgressBar";
            this.prgProgressBar.Size = new Size(664, 23);
            this.prgProgressBar.TabIndex = 1;

            // 
            // lblProgress
            // 
            this.lblProgress.Location = new Point(16, 8);
            this.lblProgress.Name = "lblProgress";
            this.lblProgress.Size = new Size(144, 23);
            this.lblProgress.TabIndex = 2;
            this.lblProgress.Text = "Overall Script Progress:";
            // 
            // Progress
            // 
            this.AutoScaleBaseSize = new Size(5, 13);
            this.ClientSize = new Size(683, 67);
            this.Controls.Add(this.prgProgressBar);
            this.Controls.Add(this.lblProgress);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Name = "Progress";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Status";
            this.TopMost = true;
            this.ResumeLayout(false);
        }
        public Progress(int totalScriptSize)
        {
            InitializeComponent();
            this.prgProgressBar.Maximum = totalScriptSize;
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
        /// Expects a fraction of the maximum. With Maximum 500, 0.25 gives 125, and 1.3 gives 650,
        /// which is clamped to 500. The cast truncates toward zero.
        /// </summary>
        public void UpdateProgress(double totalProgress)
        {
            int prgValue = (int)(totalProgress * this.prgProgressBar.Maximum);

            if (prgValue > this.prgProgressBar.Maximum)
            {
                this.prgProgressBar.Value = this.prgProgressBar.Maximum;
            }
            else if (prgValue < this.prgProgressBar.Minimum)
            {
                this.prgProgressBar.Value = this.prgProgressBar.Minimum;
            }
            else
            {
                this.prgProgressBar.Value = prgValue;
            }

            this.Show();
            this.BringToFront();
            // Forces an immediate repaint instead of waiting for the message loop.
            this.Refresh();
        }
    }
}
