namespace LorneLix.Data.DatabaseAccess.Interfaces
{
    partial class DataAccessManagerInterface
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlMain = new System.Windows.Forms.Panel();
            this.btnExport = new System.Windows.Forms.Button();
            this.btnImport = new System.Windows.Forms.Button();
            this.picLogo = new System.Windows.Forms.PictureBox();
            this.lstvDataSources = new LorneLix.Data.DatabaseAccess.Interfaces.DataAccessManagerInterface.DataSourceListView();
            this.colhDataSourceName = new System.Windows.Forms.ColumnHeader();
            this.colhStatus = new System.Windows.Forms.ColumnHeader();
            this.btnConfigure = new System.Windows.Forms.Button();
            this.btnIgnore = new System.Windows.Forms.Button();
            this.pnlDetails = new System.Windows.Forms.Panel();
            this.pnlErrors = new System.Windows.Forms.Panel();
            this.lblErrors = new System.Windows.Forms.Label();
            this.splitOne = new System.Windows.Forms.Splitter();
            this.pnlDescription = new System.Windows.Forms.Panel();
            this.lblDescription = new System.Windows.Forms.Label();
            this.lblWelcome = new System.Windows.Forms.Label();
            this.pnlMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).BeginInit();
            this.pnlDetails.SuspendLayout();
            this.pnlErrors.SuspendLayout();
            this.pnlDescription.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlMain
            // 
            this.pnlMain.Controls.Add(this.btnExport);
            this.pnlMain.Controls.Add(this.btnImport);
            this.pnlMain.Controls.Add(this.picLogo);
            this.pnlMain.Controls.Add(this.lstvDataSources);
            this.pnlMain.Controls.Add(this.btnConfigure);
            this.pnlMain.Controls.Add(this.btnIgnore);
            this.pnlMain.Controls.Add(this.pnlDetails);
            this.pnlMain.Controls.Add(this.lblWelcome);
            this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMain.Location = new System.Drawing.Point(0, 0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Size = new System.Drawing.Size(784, 408);
            this.pnlMain.TabIndex = 3;
            // 
            // btnExport
            // 
            this.btnExport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnExport.Location = new System.Drawing.Point(456, 376);
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new System.Drawing.Size(152, 23);
            this.btnExport.TabIndex = 8;
            this.btnExport.Text = "Export Settings to File";
            this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
            // 
            // btnImport
            // 
            this.btnImport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnImport.Location = new System.Drawing.Point(616, 376);
            this.btnImport.Name = "btnImport";
            this.btnImport.Size = new System.Drawing.Size(152, 23);
            this.btnImport.TabIndex = 10;
            this.btnImport.Text = "Import Settings from File";
            this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
            // 
            // picLogo
            // 
            this.picLogo.BackColor = System.Drawing.Color.White;
            this.picLogo.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.picLogo.Dock = System.Windows.Forms.DockStyle.Top;
            this.picLogo.Image = global::LorneLix.Data.DatabaseAccess.Properties.Resources.Default_DAMImage;
            this.picLogo.InitialImage = null;
            this.picLogo.Location = new System.Drawing.Point(0, 0);
            this.picLogo.Name = "picLogo";
            this.picLogo.Size = new System.Drawing.Size(784, 80);
            this.picLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picLogo.TabIndex = 6;
            this.picLogo.TabStop = false;
            // 
            // lstvDataSources
            // 
            this.lstvDataSources.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lstvDataSources.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colhDataSourceName,
            this.colhStatus});
            this.lstvDataSources.FullRowSelect = true;
            this.lstvDataSources.GridLines = true;
            this.lstvDataSources.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.lstvDataSources.HideSelection = false;
            this.lstvDataSources.Location = new System.Drawing.Point(16, 240);
            this.lstvDataSources.MultiSelect = false;
            this.lstvDataSources.Name = "lstvDataSources";
            this.lstvDataSources.Size = new System.Drawing.Size(296, 88);
            this.lstvDataSources.TabIndex = 0;
            this.lstvDataSources.UseCompatibleStateImageBehavior = false;
            this.lstvDataSources.View = System.Windows.Forms.View.Details;
            this.lstvDataSources.SelectedIndexChanged += new System.EventHandler(this.lstvDataSources_SelectedIndexChanged);
            // 
            // colhDataSourceName
            // 
            this.colhDataSourceName.Text = "Data Source Name";
            this.colhDataSourceName.Width = 210;
            // 
            // colhStatus
            // 
            this.colhStatus.Text = "Status";
            this.colhStatus.Width = 82;
            // 
            // btnConfigure
            // 
            this.btnConfigure.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnConfigure.Enabled = false;
            this.btnConfigure.Location = new System.Drawing.Point(24, 336);
            this.btnConfigure.Name = "btnConfigure";
            this.btnConfigure.Size = new System.Drawing.Size(112, 23);
            this.btnConfigure.TabIndex = 1;
            this.btnConfigure.Text = "Configure Selected";
            this.btnConfigure.Click += new System.EventHandler(this.btnConfigure_Click);
            // 
            // btnIgnore
            // 
            this.btnIgnore.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnIgnore.Enabled = false;
            this.btnIgnore.Location = new System.Drawing.Point(192, 336);
            this.btnIgnore.Name = "btnIgnore";
            this.btnIgnore.Size = new System.Drawing.Size(112, 23);
            this.btnIgnore.TabIndex = 2;
            this.btnIgnore.Text = "Ignore Selected";
            this.btnIgnore.Click += new System.EventHandler(this.btnIgnore_Click);
            // 
            // pnlDetails
            // 
            this.pnlDetails.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlDetails.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlDetails.Controls.Add(this.pnlErrors);
            this.pnlDetails.Controls.Add(this.splitOne);
            this.pnlDetails.Controls.Add(this.pnlDescription);
            this.pnlDetails.Location = new System.Drawing.Point(320, 240);
            this.pnlDetails.Name = "pnlDetails";
            this.pnlDetails.Size = new System.Drawing.Size(448, 120);
            this.pnlDetails.TabIndex = 2;
            // 
            // pnlErrors
            // 
            this.pnlErrors.Controls.Add(this.lblErrors);
            this.pnlErrors.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlErrors.Location = new System.Drawing.Point(0, 67);
            this.pnlErrors.Name = "pnlErrors";
            this.pnlErrors.Size = new System.Drawing.Size(446, 51);
            this.pnlErrors.TabIndex = 2;
            // 
            // lblErrors
            // 
            this.lblErrors.BackColor = System.Drawing.Color.White;
            this.lblErrors.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblErrors.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblErrors.ForeColor = System.Drawing.Color.Red;
            this.lblErrors.Location = new System.Drawing.Point(0, 0);
            this.lblErrors.Name = "lblErrors";
            this.lblErrors.Size = new System.Drawing.Size(446, 51);
            this.lblErrors.TabIndex = 0;
            // 
            // splitOne
            // 
            this.splitOne.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.splitOne.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitOne.Location = new System.Drawing.Point(0, 64);
            this.splitOne.Name = "splitOne";
            this.splitOne.Size = new System.Drawing.Size(446, 3);
            this.splitOne.TabIndex = 1;
            this.splitOne.TabStop = false;
            // 
            // pnlDescription
            // 
            this.pnlDescription.Controls.Add(this.lblDescription);
            this.pnlDescription.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlDescription.Location = new System.Drawing.Point(0, 0);
            this.pnlDescription.Name = "pnlDescription";
            this.pnlDescription.Size = new System.Drawing.Size(446, 64);
            this.pnlDescription.TabIndex = 0;
            // 
            // lblDescription
            // 
            this.lblDescription.BackColor = System.Drawing.Color.White;
            this.lblDescription.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblDescription.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDescription.Location = new System.Drawing.Point(0, 0);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new System.Drawing.Size(446, 64);
            this.lblDescription.TabIndex = 0;
            // 
            // lblWelcome
            // 
            this.lblWelcome.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblWelcome.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblWelcome.Location = new System.Drawing.Point(16, 88);
            this.lblWelcome.Name = "lblWelcome";
            this.lblWelcome.Size = new System.Drawing.Size(752, 144);
            this.lblWelcome.TabIndex = 1;
            // 
            // DataAccessManagerInterface
            // 
            this.Controls.Add(this.pnlMain);
            this.Name = "DataAccessManagerInterface";
            this.Size = new System.Drawing.Size(784, 408);
            this.pnlMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).EndInit();
            this.pnlDetails.ResumeLayout(false);
            this.pnlErrors.ResumeLayout(false);
            this.pnlDescription.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        private System.Windows.Forms.Panel pnlMain;
        private System.Windows.Forms.Button btnConfigure;
        private System.Windows.Forms.Button btnIgnore;
        private System.Windows.Forms.Panel pnlDetails;
        private System.Windows.Forms.Panel pnlErrors;
        private System.Windows.Forms.Panel pnlDescription;
        private System.Windows.Forms.Label lblWelcome;
        private LorneLix.Data.DatabaseAccess.Interfaces.DataAccessManagerInterface.DataSourceListView lstvDataSources;
        private System.Windows.Forms.ColumnHeader colhDataSourceName;
        private System.Windows.Forms.Label lblDescription;
        private System.Windows.Forms.Label lblErrors;
        private System.Windows.Forms.ColumnHeader colhStatus;
        private System.Windows.Forms.Splitter splitOne;
        private System.Windows.Forms.PictureBox picLogo;
        private System.Windows.Forms.Button btnExport;
        private System.Windows.Forms.Button btnImport;
    }
}
