using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using lornelix.Licence.Winforms.Properties;

namespace lornelix.Licence.Winforms
{
    public partial class ActivationDialog
    {
        private IContainer components;
        private Panel TopPanel;
        private Label lblStep;
        private PictureBox pbTopImage;
        private Label lblProductName;
        private Panel BottomPanel;
        private ProgressBar pbProgress;
        private Button btnCancel;
        private Button btnVisitOnline;
        private Button btnBack;
        private Button btnNext;
        private Panel PagePanel;
        private Label label1;
        private Label label2;
        private Panel panel1;

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ActivationDialog));
            this.TopPanel = new Panel();
            this.label1 = new Label();
            this.label2 = new Label();
            this.lblStep = new Label();
            this.pbTopImage = new PictureBox();
            this.lblProductName = new Label();
            this.BottomPanel = new Panel();
            this.panel1 = new Panel();
            this.btnCancel = new Button();
            this.btnVisitOnline = new Button();
            this.btnBack = new Button();
            this.btnNext = new Button();
            this.pbProgress = new ProgressBar();
            this.PagePanel = new Panel();
            this.TopPanel.SuspendLayout();
            ((ISupportInitialize)this.pbTopImage).BeginInit();
            this.BottomPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // TopPanel
            // 
            this.TopPanel.BackColor = SystemColors.Control;
            this.TopPanel.Controls.Add(this.label1);
            this.TopPanel.Controls.Add(this.label2);
            this.TopPanel.Controls.Add(this.lblStep);
            this.TopPanel.Controls.Add(this.pbTopImage);
            this.TopPanel.Controls.Add(this.lblProductName);
            this.TopPanel.Dock = DockStyle.Top;
            this.TopPanel.Location = new Point(0, 0);
            this.TopPanel.Name = "TopPanel";
            this.TopPanel.Size = new Size(583, 112);
            this.TopPanel.TabIndex = 2;
            // 
            // label1
            // 
            this.label1.BackColor = Color.White;
            this.label1.Font = new Font("Microsoft Sans Serif", 14F, FontStyle.Bold);
            this.label1.Location = new Point(124, 9);
            this.label1.Name = "label1";
            this.label1.Size = new Size(375, 23);
            this.label1.TabIndex = 3;
            this.label1.Text = "lornelix Licence Activation";
            // 
            // label2
            // 
            this.label2.BackColor = Color.White;
            this.label2.Font = new Font("Microsoft Sans Serif", 8.25F);
            this.label2.Location = new Point(94, 32);
            this.label2.Name = "label2";
            this.label2.Size = new Size(405, 24);
            this.label2.TabIndex = 4;
            this.label2.Text = "For clarity, convenience and cost-effectiveness of energy market information";
            // 
            // lblStep
            // 
            this.lblStep.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lblStep.Location = new Point(8, 88);
            this.lblStep.Name = "lblStep";
            this.lblStep.Size = new Size(432, 23);
            this.lblStep.TabIndex = 2;
            this.lblStep.Text = "STEP {0}/{1} {2}";
            // 
            // pbTopImage
            // 
            this.pbTopImage.BackColor = Color.White;
            this.pbTopImage.Dock = DockStyle.Top;
            this.pbTopImage.Image = Resources.LicenceHeader;
            this.pbTopImage.Location = new Point(0, 0);
            this.pbTopImage.Name = "pbTopImage";
            this.pbTopImage.Size = new Size(583, 56);
            this.pbTopImage.TabIndex = 0;
            this.pbTopImage.TabStop = false;
            // 
            // lblProductName
            // 
            this.lblProductName.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lblProductName.Location = new Point(8, 64);
            this.lblProductName.Name = "lblProductName";
            this.lblProductName.Size = new Size(572, 23);
            this.lblProductName.TabIndex = 1;
            this.lblProductName.Text = ProductFormatText;
            // 
            // BottomPanel
            // 
            this.BottomPanel.Controls.Add(this.panel1);
            this.BottomPanel.Controls.Add(this.btnCancel);
            this.BottomPanel.Controls.Add(this.btnVisitOnline);
            this.BottomPanel.Controls.Add(this.btnBack);
            this.BottomPanel.Controls.Add(this.btnNext);
            this.BottomPanel.Dock = DockStyle.Bottom;
            this.BottomPanel.Location = new Point(0, 425);
            this.BottomPanel.Name = "BottomPanel";
            this.BottomPanel.Size = new Size(583, 41);
            this.BottomPanel.TabIndex = 3;
            // 
            // panel1
            // 
            this.panel1.BackColor = Color.Black;
            this.panel1.Dock = DockStyle.Top;
            this.panel1.Location = new Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(583, 1);
            this.panel1.TabIndex = 31;
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(497, 9);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 20;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnVisitOnline
            // 
            this.btnVisitOnline.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnVisitOnline.Location = new Point(5, 9);
            this.btnVisitOnline.Name = "btnVisitOnline";
            this.btnVisitOnline.Size = new Size(144, 23);
            this.btnVisitOnline.TabIndex = 30;
            this.btnVisitOnline.TabStop = false;
            this.btnVisitOnline.Text = "&Visit lornelix On-Line";
            this.btnVisitOnline.Click += new System.EventHandler(this.btnVisitOnline_Click);
            // 
            // btnBack
            // 
            this.btnBack.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnBack.Enabled = false;
            this.btnBack.Location = new Point(335, 9);
            this.btnBack.Name = "btnBack";
            this.btnBack.Size = new Size(75, 23);
            this.btnBack.TabIndex = 0;
            this.btnBack.Text = "< &Back";
            this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
            // 
            // btnNext
            // 
            this.btnNext.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnNext.Location = new Point(416, 9);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new Size(75, 23);
            this.btnNext.TabIndex = 10;
            this.btnNext.Text = "&Next >";
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            // 
            // pbProgress
            // 
            this.pbProgress.Dock = DockStyle.Bottom;
            this.pbProgress.Location = new Point(0, 404);
            this.pbProgress.Margin = new Padding(20);
            this.pbProgress.MarqueeAnimationSpeed = 20;
            this.pbProgress.Name = "pbProgress";
            this.pbProgress.Size = new Size(583, 21);
            this.pbProgress.Style = ProgressBarStyle.Marquee;
            this.pbProgress.TabIndex = 3;
            this.pbProgress.Visible = false;
            // 
            // PagePanel
            // 
            this.PagePanel.Dock = DockStyle.Fill;
            this.PagePanel.Location = new Point(0, 112);
            this.PagePanel.Name = "PagePanel";
            this.PagePanel.Padding = new Padding(5, 0, 0, 0);
            this.PagePanel.Size = new Size(583, 292);
            this.PagePanel.TabIndex = 0;
            // 
            // ActivationDialog
            // 
            this.AcceptButton = this.btnNext;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(583, 466);
            this.Controls.Add(this.PagePanel);
            this.Controls.Add(this.pbProgress);
            this.Controls.Add(this.BottomPanel);
            this.Controls.Add(this.TopPanel);
            this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new Size(540, 500);
            this.Name = "ActivationDialog";
            this.Text = "Licence Activation";
            this.TopPanel.ResumeLayout(false);
            ((ISupportInitialize)this.pbTopImage).EndInit();
            this.BottomPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
