namespace LorneLix.Data.DatabaseAccess.Interfaces
{
	partial class DataSourceSettings
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		#region Windows Form Designer generated code

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.cmbDatabaseTypes = new System.Windows.Forms.ComboBox();
			this.btnMoveUp = new System.Windows.Forms.Button();
			this.btnMoveDown = new System.Windows.Forms.Button();
			this.lblDatabaseTypes = new System.Windows.Forms.Label();
			this.lblConnectionStrings = new System.Windows.Forms.Label();
			this.btnDeleteConnString = new System.Windows.Forms.Button();
			this.btnNewConnString = new System.Windows.Forms.Button();
			this.btnModifyConnString = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.lstvConnStrings = new DataSourceSettings.DatabaseTypeConnStringListView();
			this.colhID = new System.Windows.Forms.ColumnHeader();
			this.colhConnString = new System.Windows.Forms.ColumnHeader();
			this.colhStatus = new System.Windows.Forms.ColumnHeader();
			this.btnSetConnStringActive = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// cmbDatabaseTypes
			// 
			this.cmbDatabaseTypes.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
						| System.Windows.Forms.AnchorStyles.Right )));
			this.cmbDatabaseTypes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbDatabaseTypes.Location = new System.Drawing.Point( 8, 24 );
			this.cmbDatabaseTypes.Name = "cmbDatabaseTypes";
			this.cmbDatabaseTypes.Size = new System.Drawing.Size( 727, 21 );
			this.cmbDatabaseTypes.TabIndex = 0;
			this.cmbDatabaseTypes.SelectedIndexChanged += new System.EventHandler( this.cmbDatabaseTypes_SelectedIndexChanged );
			// 
			// btnMoveUp
			// 
			this.btnMoveUp.Anchor = ( (System.Windows.Forms.AnchorStyles)( (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right )));
			this.btnMoveUp.Enabled = false;
			this.btnMoveUp.Location = new System.Drawing.Point( 711, 88 );
			this.btnMoveUp.Name = "btnMoveUp";
			this.btnMoveUp.Size = new System.Drawing.Size( 24, 23 );
			this.btnMoveUp.TabIndex = 100;
			this.btnMoveUp.TabStop = false;
			this.btnMoveUp.Text = "U";
			this.btnMoveUp.Click += new System.EventHandler( this.btnMoveUp_Click );
			// 
			// btnMoveDown
			// 
			this.btnMoveDown.Anchor = ( (System.Windows.Forms.AnchorStyles)( (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right )));
			this.btnMoveDown.Enabled = false;
			this.btnMoveDown.Location = new System.Drawing.Point( 711, 238 );
			this.btnMoveDown.Name = "btnMoveDown";
			this.btnMoveDown.Size = new System.Drawing.Size( 24, 23 );
			this.btnMoveDown.TabIndex = 200;
			this.btnMoveDown.TabStop = false;
			this.btnMoveDown.Text = "D";
			this.btnMoveDown.Click += new System.EventHandler( this.btnMoveDown_Click );
			// 
			// lblDatabaseTypes
			// 
			this.lblDatabaseTypes.Location = new System.Drawing.Point( 16, 8 );
			this.lblDatabaseTypes.Name = "lblDatabaseTypes";
			this.lblDatabaseTypes.Size = new System.Drawing.Size( 128, 23 );
			this.lblDatabaseTypes.TabIndex = 4;
			this.lblDatabaseTypes.Text = "Select Database Type:";
			// 
			// lblConnectionStrings
			// 
			this.lblConnectionStrings.Location = new System.Drawing.Point( 16, 64 );
			this.lblConnectionStrings.Name = "lblConnectionStrings";
			this.lblConnectionStrings.Size = new System.Drawing.Size( 232, 23 );
			this.lblConnectionStrings.TabIndex = 5;
			this.lblConnectionStrings.Text = "Connection Strings (in order of preference):";
			// 
			// btnDeleteConnString
			// 
			this.btnDeleteConnString.Anchor = ( (System.Windows.Forms.AnchorStyles)( (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left )));
			this.btnDeleteConnString.Enabled = false;
			this.btnDeleteConnString.Location = new System.Drawing.Point( 192, 280 );
			this.btnDeleteConnString.Name = "btnDeleteConnString";
			this.btnDeleteConnString.Size = new System.Drawing.Size( 75, 23 );
			this.btnDeleteConnString.TabIndex = 4;
			this.btnDeleteConnString.Text = "Delete";
			this.btnDeleteConnString.Click += new System.EventHandler( this.btnDeleteConnString_Click );
			// 
			// btnNewConnString
			// 
			this.btnNewConnString.Anchor = ( (System.Windows.Forms.AnchorStyles)( (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left )));
			this.btnNewConnString.Enabled = false;
			this.btnNewConnString.Location = new System.Drawing.Point( 16, 280 );
			this.btnNewConnString.Name = "btnNewConnString";
			this.btnNewConnString.Size = new System.Drawing.Size( 75, 23 );
			this.btnNewConnString.TabIndex = 2;
			this.btnNewConnString.Text = "New";
			this.btnNewConnString.Click += new System.EventHandler( this.btnNewConnString_Click );
			// 
			// btnModifyConnString
			// 
			this.btnModifyConnString.Anchor = ( (System.Windows.Forms.AnchorStyles)( (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left )));
			this.btnModifyConnString.Enabled = false;
			this.btnModifyConnString.Location = new System.Drawing.Point( 104, 280 );
			this.btnModifyConnString.Name = "btnModifyConnString";
			this.btnModifyConnString.Size = new System.Drawing.Size( 75, 23 );
			this.btnModifyConnString.TabIndex = 3;
			this.btnModifyConnString.Text = "Modify";
			this.btnModifyConnString.Click += new System.EventHandler( this.btnModifyConnString_Click );
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ( (System.Windows.Forms.AnchorStyles)( (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right )));
			this.btnOK.Location = new System.Drawing.Point( 575, 318 );
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size( 75, 23 );
			this.btnOK.TabIndex = 6;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler( this.btnOK_Click );
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ( (System.Windows.Forms.AnchorStyles)( (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right )));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point( 663, 318 );
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size( 75, 23 );
			this.btnCancel.TabIndex = 7;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler( this.btnCancel_Click );
			// 
			// lstvConnStrings
			// 
			this.lstvConnStrings.Anchor = ( (System.Windows.Forms.AnchorStyles)( (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom )
						| System.Windows.Forms.AnchorStyles.Left )
						| System.Windows.Forms.AnchorStyles.Right )));
			this.lstvConnStrings.Columns.AddRange( new System.Windows.Forms.ColumnHeader[] {
            this.colhID,
            this.colhStatus,
            this.colhConnString} );
			this.lstvConnStrings.FullRowSelect = true;
			this.lstvConnStrings.GridLines = true;
			this.lstvConnStrings.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lstvConnStrings.HideSelection = false;
			this.lstvConnStrings.Location = new System.Drawing.Point( 8, 80 );
			this.lstvConnStrings.MultiSelect = false;
			this.lstvConnStrings.Name = "lstvConnStrings";
			this.lstvConnStrings.Size = new System.Drawing.Size( 695, 192 );
			this.lstvConnStrings.TabIndex = 1;
			this.lstvConnStrings.UseCompatibleStateImageBehavior = false;
			this.lstvConnStrings.View = System.Windows.Forms.View.Details;
			this.lstvConnStrings.SelectedIndexChanged += new System.EventHandler( this.lstvConnStrings_SelectedIndexChanged );
			// 
			// colhID
			// 
			this.colhID.Text = "Name";
			this.colhID.Width = 114;
			// 
			// colhConnString
			// 
			this.colhConnString.Text = "Connection String";
			this.colhConnString.Width = 507;
			// 
			// colhStatus
			// 
			this.colhStatus.Text = "Status";
			this.colhStatus.Width = 69;
			// 
			// btnSetConnStringActive
			// 
			this.btnSetConnStringActive.Anchor = ( (System.Windows.Forms.AnchorStyles)( (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right )));
			this.btnSetConnStringActive.Enabled = false;
			this.btnSetConnStringActive.Location = new System.Drawing.Point( 628, 278 );
			this.btnSetConnStringActive.Name = "btnSetConnStringActive";
			this.btnSetConnStringActive.Size = new System.Drawing.Size( 75, 23 );
			this.btnSetConnStringActive.TabIndex = 5;
			this.btnSetConnStringActive.Text = "Set Active";
			this.btnSetConnStringActive.Click += new System.EventHandler( this.btnSetConnStringActive_Click );
			// 
			// DataSourceSettings
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size( 5, 13 );
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size( 743, 352 );
			this.ControlBox = false;
			this.Controls.Add( this.btnSetConnStringActive );
			this.Controls.Add( this.lstvConnStrings );
			this.Controls.Add( this.btnCancel );
			this.Controls.Add( this.btnOK );
			this.Controls.Add( this.btnModifyConnString );
			this.Controls.Add( this.btnNewConnString );
			this.Controls.Add( this.btnDeleteConnString );
			this.Controls.Add( this.btnMoveDown );
			this.Controls.Add( this.btnMoveUp );
			this.Controls.Add( this.cmbDatabaseTypes );
			this.Controls.Add( this.lblDatabaseTypes );
			this.Controls.Add( this.lblConnectionStrings );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.MinimumSize = new System.Drawing.Size( 320, 346 );
			this.Name = "DataSourceSettings";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "[DataSource.Name] Settings";
			this.ResumeLayout( false );

		}

		#endregion

		private System.Windows.Forms.Button btnMoveUp;
		private System.Windows.Forms.Button btnMoveDown;
		private System.Windows.Forms.ComboBox cmbDatabaseTypes;
		private System.Windows.Forms.Label lblDatabaseTypes;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnDeleteConnString;
		private System.Windows.Forms.Button btnNewConnString;
		private System.Windows.Forms.Button btnModifyConnString;
		private System.Windows.Forms.Label lblConnectionStrings;
		private DataSourceSettings.DatabaseTypeConnStringListView lstvConnStrings;
		private System.Windows.Forms.ColumnHeader colhConnString;
		private System.Windows.Forms.ColumnHeader colhStatus;
		private System.Windows.Forms.Button btnSetConnStringActive;
		private System.Windows.Forms.ColumnHeader colhID;
	}
}
