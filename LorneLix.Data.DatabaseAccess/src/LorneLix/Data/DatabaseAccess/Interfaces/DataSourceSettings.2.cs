/*
 * Presents a settings dialog for a DataSource, in which the user picks one of its database types
 * and then adds, edits, deletes, orders and activates that type's connection strings. Choosing a
 * type loads a working copy of its connection strings into _ConnectionStrings. The handlers keep
 * that copy and the list view rows in step, so row i shows _ConnectionStrings[i]. Selecting a row
 * decides which buttons are enabled, and each row restyles itself from events raised by its
 * connection string. Only the OK handler writes the copy back to the database type and marks that
 * type active, after checking that at least one string is Valid or Active.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using lornelix.Diagnostics;

using lornelix.Data.DatabaseAccess.Exceptions;

namespace lornelix.Data.DatabaseAccess.Interfaces
{
	public class DataSourceSettings : System.Windows.Forms.Form
	{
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
		private System.Windows.Forms.ColumnHeader colhConnString;
		private System.Windows.Forms.ColumnHeader colhStatus;
		private System.Windows.Forms.Button btnSetConnStringActive;

		/// <summary>
		/// Custom list view whose rows are DatabaseTypeConnStringListViewItem objects; the handlers
		/// cast SelectedItems[0] to that type.
		/// </summary>
		private DatabaseTypeConnStringListView lstvConnStrings;
		private System.Windows.Forms.ColumnHeader colhID;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Data source passed to the constructor; OK marks the chosen type active on it.
		/// </summary>
		private DataSource _DataSource;
		/// <summary>
		/// Set whenever the combo selection changes; most handlers do nothing while it is null.
		/// </summary>
		private DatabaseType _SelectedDatabaseType;
		/// <summary>
		/// Working copy from CopyConnectionStrings, edited in place until OK commits it; its order
		/// is the preference order and matches the list view rows index for index.
		/// </summary>
		private List<DatabaseTypeConnString> _ConnectionStrings;

		/// <summary>
		/// Builds and lays out the controls. The edit buttons start disabled until a type and a row
		/// are selected, and the move buttons are left out of the tab order.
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
			this.lstvConnStrings = new DatabaseTypeConnStringListView();
			this.colhID = new System.Windows.Forms.ColumnHeader();
			this.colhConnString = new System.Windows.Forms.ColumnHeader();
			this.colhStatus = new System.Windows.Forms.ColumnHeader();
			this.btnSetConnStringActive = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// cmbDatabaseTypes
			// 
			this.cmbDatabaseTypes.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.cmbDatabaseTypes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbDatabaseTypes.Location = new System.Drawing.Point(8, 24);
			this.cmbDatabaseTypes.Name = "cmbDatabaseTypes";
			this.cmbDatabaseTypes.Size = new System.Drawing.Size(744, 21);
			this.cmbDatabaseTypes.TabIndex = 0;
			this.cmbDatabaseTypes.SelectedIndexChanged += new System.EventHandler(this.cmbDatabaseTypes_SelectedIndexChanged);
			// 
			// btnMoveUp
			// 
			this.btnMoveUp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnMoveUp.Enabled = false;
			this.btnMoveUp.Location = new System.Drawing.Point(728, 88);
			this.btnMoveUp.Name = "btnMoveUp";
			this.btnMoveUp.Size = new System.Drawing.Size(24, 23);
			this.btnMoveUp.TabIndex = 100;
			this.btnMoveUp.TabStop = false;
			this.btnMoveUp.Text = "U";
			this.btnMoveUp.Click += new System.EventHandler(this.btnMoveUp_Click);
			// 
			// btnMoveDown
			// 
			this.btnMoveDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnMoveDown.Enabled = false;
			this.btnMoveDown.Location = new System.Drawing.Point(728, 224);
			this.btnMoveDown.Name = "btnMoveDown";
			this.btnMoveDown.Size = new System.Drawing.Size(24, 23);
			this.btnMoveDown.TabIndex = 200;
			this.btnMoveDown.TabStop = false;
			this.btnMoveDown.Text = "D";
			this.btnMoveDown.Click += new System.EventHandler(this.btnMoveDown_Click);
			// 
			// lblDatabaseTypes
			// 
			this.lblDatabaseTypes.Location = new System.Drawing.Point(16, 8);
			this.lblDatabaseTypes.Name = "lblDatabaseTypes";
			this.lblDatabaseTypes.Size = new System.Drawing.Size(128, 23);
			this.lblDatabaseTypes.TabIndex = 4;
			this.lblDatabaseTypes.Text = "Select Database Type:";
			// 
			// lblConnectionStrings
			// 
			this.lblConnectionStrings.Location = new System.Drawing.Point(16, 64);
			this.lblConnectionStrings.Name = "lblConnectionStrings";
			this.lblConnectionStrings.Size = new System.Drawing.Size(232, 23);
			this.lblConnectionStrings.TabIndex = 5;
			this.lblConnectionStrings.Text = "Connection Strings (in order of preference):";
			// 
			// btnDeleteConnString
			// 
			this.btnDeleteConnString.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnDeleteConnString.Enabled = false;
			this.btnDeleteConnString.Location = new System.Drawing.Point(192, 266);
			this.btnDeleteConnString.Name = "btnDeleteConnString";
			this.btnDeleteConnString.Size = new System.Drawing.Size(75, 23);
			this.btnDeleteConnString.TabIndex = 4;
			this.btnDeleteConnString.Text = "Delete";
			this.btnDeleteConnString.Click += new System.EventHandler(this.btnDeleteConnString_Click);
			// 
			// btnNewConnString
			// 
			this.btnNewConnString.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnNewConnString.Enabled = false;
			this.btnNewConnString.Location = new System.Drawing.Point(16, 266);
			this.btnNewConnString.Name = "btnNewConnString";
			this.btnNewConnString.Size = new System.Drawing.Size(75, 23);
			this.btnNewConnString.TabIndex = 2;
			this.btnNewConnString.Text = "New";
			this.btnNewConnString.Click += new System.EventHandler(this.btnNewConnString_Click);
			// 
			// btnModifyConnString
			// 
			this.btnModifyConnString.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnModifyConnString.Enabled = false;
			this.btnModifyConnString.Location = new System.Drawing.Point(104, 266);
			this.btnModifyConnString.Name = "btnModifyConnString";
			this.btnModifyConnString.Size = new System.Drawing.Size(75, 23);
			this.btnModifyConnString.TabIndex = 3;
			this.btnModifyConnString.Text = "Modify";
			this.btnModifyConnString.Click += new System.EventHandler(this.btnModifyConnString_Click);
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOK.Location = new System.Drawing.Point(592, 304);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 6;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(680, 304);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 7;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// lstvConnStrings
			// 
			this.lstvConnStrings.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lstvConnStrings.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colhID,
            this.colhConnString,
            this.colhStatus});
			this.lstvConnStrings.FullRowSelect = true;
			this.lstvConnStrings.GridLines = true;
			this.lstvConnStrings.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lstvConnStrings.Location = new System.Drawing.Point(8, 80);
			this.lstvConnStrings.MultiSelect = false;
			this.lstvConnStrings.Name = "lstvConnStrings";
			this.lstvConnStrings.Size = new System.Drawing.Size(712, 178);
			this.lstvConnStrings.TabIndex = 1;
			this.lstvConnStrings.UseCompatibleStateImageBehavior = false;
			this.lstvConnStrings.View = System.Windows.Forms.View.Details;
			this.lstvConnStrings.SelectedIndexChanged += new System.EventHandler(this.lstvConnStrings_SelectedIndexChanged);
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
			this.btnSetConnStringActive.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnSetConnStringActive.Enabled = false;
			this.btnSetConnStringActive.Location = new System.Drawing.Point(640, 264);
			this.btnSetConnStringActive.Name = "btnSetConnStringActive";
			this.btnSetConnStringActive.Size = new System.Drawing.Size(75, 23);
			this.btnSetConnStringActive.TabIndex = 5;
			this.btnSetConnStringActive.Text = "Set Active";
			this.btnSetConnStringActive.Click += new System.EventHandler(this.btnSetConnStringActive_Click);
			// 
			// DataSourceSettings
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(760, 338);
			this.ControlBox = false;
			this.Controls.Add(this.btnSetConnStringActive);
			this.Controls.Add(this.lstvConnStrings);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnModifyConnString);
			this.Controls.Add(this.btnNewConnString);
			this.Controls.Add(this.btnDeleteConnString);
			this.Controls.Add(this.btnMoveDown);
			this.Controls.Add(this.btnMoveUp);
			this.Controls.Add(this.cmbDatabaseTypes);
			this.Controls.Add(this.lblDatabaseTypes);
			this.Controls.Add(this.lblConnectionStrings);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.MinimumSize = new System.Drawing.Size(320, 346);
			this.Name = "DataSourceSettings";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "[DataSource.Name] Settings";
			this.ResumeLayout(false);

		}

		// helper function
		public void Swap(System.Collections.IList list, int indexA, int indexB)
		{
			// Holds the list's SyncRoot lock for the whole remove and insert sequence.
			lock (list.SyncRoot)
			{
				// Both values are read before anything is removed, because the removals shift the
				// indexes.
				object tmp = list[indexA];
				object swp = list[indexB];

				// The higher index is removed first so the lower index still points at its
				// element, and the lower slot is filled first so the higher insert lands in place.
				// Example: [a,b,c] with indexes 2 and 1 goes to [a,b], then [a], then [a,c], then
				// [a,c,b].
				if (indexA > indexB)
				{
					list.RemoveAt(indexA);
					list.RemoveAt(indexB);
					list.Insert(indexB, tmp);
					list.Insert(indexA, swp);
				}
				else
				{
					list.RemoveAt(indexB);
					list.RemoveAt(indexA);
					list.Insert(indexA, swp);
					list.Insert(indexB, tmp);
				}
			}
		}

		/// <summary>
		/// InitializeComponent must run first, because LoadDataSource fills and selects in the
		/// combo box, and that selection fires cmbDatabaseTypes_SelectedIndexChanged, which fills
		/// the list view.
		/// </summary>
		public DataSourceSettings(DataSource dataSource) : base()
		{
			InitializeComponent();
			_DataSource = dataSource;
			LoadDataSource(_DataSource);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// components is only disposed on an explicit Dispose call, not from finalization.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Fills the combo with every database type and picks the initial one. If dataSource is
		/// null, nothing is loaded and the placeholder title stays.
		/// </summary>
		void LoadDataSource(DataSource dataSource)
		{
			DatabaseType firstDatabaseTypeWhichHasConnStrings = null;

			if (dataSource != null)
			{
				cmbDatabaseTypes.Items.Clear();

				// DatabaseTypes is enumerated as a non-generic dictionary, so each value is cast
				// to DatabaseType.
				foreach (DictionaryEntry de in dataSource.DatabaseTypes)
				{
					DatabaseType dbt = (DatabaseType) de.Value;

					cmbDatabaseTypes.Items.Add(dbt);
					// Remembers only the first type met that has connection strings, as a fallback
					// for the selection below.
					if (firstDatabaseTypeWhichHasConnStrings == null && dbt.ConnectionStrings.Count > 0) firstDatabaseTypeWhichHasConnStrings = dbt;
				}

				// Priority order is the data source's active type, then the first type with
				// strings, then the first entry.
				if (dataSource.ActiveDatabaseType != null)
				{
					cmbDatabaseTypes.SelectedItem = dataSource.ActiveDatabaseType;
				}
				else if (firstDatabaseTypeWhichHasConnStrings != null)
				{
					cmbDatabaseTypes.SelectedItem = firstDatabaseTypeWhichHasConnStrings;
				}
				else
				{
					cmbDatabaseTypes.SelectedIndex = 0;
				}

				this.Text = $"{dataSource.Name} Settings";
			}
		}

		/// <summary>
		/// Sets the button states for the selected string, or disables them all for null. Default
		/// connection strings are read-only here, so every edit, move and activate button is
		/// disabled for them.
		/// </summary>
		void DisplayDatabaseTypeConnString(DatabaseTypeConnString connString)
		{
			if (connString != null)
			{
				if (!connString.DefaultConnectionString)
				{
					btnDeleteConnString.Enabled = true;
					btnModifyConnString.Enabled = true;
					btnMoveUp.Enabled = true;
					btnMoveDown.Enabled = true;

					// Set Active is offered only when the string is not already the active one.
					if (connString.Status == DatabaseTypeConnStringStatus.Active)
					{
						btnSetConnStringActive.Enabled = false;
					}
					else
					{
						btnSetConnStringActive.Enabled = true;
					}
				}
				else
				{
					btnDeleteConnString.Enabled = false;
					btnModifyConnString.Enabled = false;
					btnMoveUp.Enabled = false;
					btnMoveDown.Enabled = false;
					btnSetConnStringActive.Enabled = false;
				}
			}
			else
			{
				btnDeleteConnString.Enabled = false;
				btnModifyConnString.Enabled = false;
				btnSetConnStringActive.Enabled = false;
				btnMoveUp.Enabled = false;
				btnMoveDown.Enabled = false;
			}
		}

		#region Event Handlers
		private void btnNewConnString_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (_SelectedDatabaseType != null)
				{
                    // In Updater mode a type may hold only one connection string, so New is
                    // refused once the list has any.
                    if (this._ConnectionStrings.Count > 0 && DataAccessManager.Mode == DataAccessManagerMode.Updater)
                    {
                        MessageBox.Show("You can not add backup connections for an Updater.", "Logic Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }

					// The dialog receives the working list and this form as owner, and it returns
					// null when nothing is created. Focus then returns to this form.
					DatabaseTypeConnString newConnStr = _SelectedDatabaseType.CreateConnString(_ConnectionStrings, this);
					this.Focus();
					
					if (newConnStr != null)
					{
						// This stays true when the list is empty or holds only default strings;
						// the new user string then replaces them as the active one.
						bool areAllDefaultConnectionStrings = true;
						foreach(DatabaseTypeConnString tmpConnStr in _ConnectionStrings)
						{
							if (!tmpConnStr.DefaultConnectionString) 
							{
								areAllDefaultConnectionStrings = false;
								break;
							}
						}

						if (areAllDefaultConnectionStrings)
						{
							foreach(DatabaseTypeConnString tmpConnStr in _ConnectionStrings)
							{
								if (tmpConnStr.Status == DatabaseTypeConnStringStatus.Active)
								{
									// The demoted string is reset to NotValidated and tested
									// again, so its status can change from the test result.
									tmpConnStr.Status = DatabaseTypeConnStringStatus.NotValidated;
									_SelectedDatabaseType.TestConnectionString(tmpConnStr);
								}
							}

							newConnStr.Status = DatabaseTypeConnStringStatus.Active;
						}

						// New strings go to the top of both the working list and the view, which
						// keeps their indexes aligned.
						_ConnectionStrings.Insert(0, newConnStr);
						this.lstvConnStrings.Items.Insert(0, new DatabaseTypeConnStringListViewItem(newConnStr));
					}
				}
			}
			catch (Exception ex) {
				GLog.Error(ex);
				MessageBox.Show(ex.Message);
			}
		}

		private void btnModifyConnString_Click(object sender, System.EventArgs e)
		{
			try
			{
				// MultiSelect is false, so SelectedItems[0] is the only selection.
				if (_SelectedDatabaseType != null && this.lstvConnStrings.SelectedItems.Count > 0)
				{
					DatabaseTypeConnStringListViewItem dbtConnStrLVIToModify = (DatabaseTypeConnStringListViewItem) this.lstvConnStrings.SelectedItems[0];
					DatabaseTypeConnString modConnStr = _SelectedDatabaseType.ModifyConnString(_ConnectionStrings, dbtConnStrLVIToModify.DatabaseTypeConnString, this);
							
					if (modConnStr != null)
					{
						// A string that was active keeps that status after the edit.
						bool input = (dbtConnStrLVIToModify.DatabaseTypeConnString.Status == DatabaseTypeConnStringStatus.Active) ? true : false;

						if (input)
						{
							modConnStr.Status = DatabaseTypeConnStringStatus.Active;
						}

						// The old entry is removed from both lists and the edited one is appended
						// to both, so a modified string moves to the bottom of the preference
						// order.
						_ConnectionStrings.Remove(dbtConnStrLVIToModify.DatabaseTypeConnString);
						this.lstvConnStrings.RemoveDatabaseTypeConnStringListViewItem(dbtConnStrLVIToModify);

						_ConnectionStrings.Add(modConnStr);
						DatabaseTypeConnStringListViewItem LVItem = new DatabaseTypeConnStringListViewItem(modConnStr);

						this.lstvConnStrings.AddDatabaseTypeConnStringListViewItem(LVItem);
					}
				}
			}
			catch (Exception ex) {
				GLog.Error(ex);
				MessageBox.Show(ex.Message);
			}
		}


		private void btnDeleteConnString_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (_SelectedDatabaseType != null && this.lstvConnStrings.SelectedItems.Count > 0)
				{
					if (MessageBox.Show ("Are you sure you want to delete this connection string?", "Delete Confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == System.Windows.Forms.DialogResult.Yes)
					{
						DatabaseTypeConnStringListViewItem dbtConnStrLVIToRemove = (DatabaseTypeConnStringListViewItem) this.lstvConnStrings.SelectedItems[0];

						// Errors from the removal are ignored, and the active-status check below
						// still runs on the removed entry.
						try
						{
							_ConnectionStrings.Remove(dbtConnStrLVIToRemove.DatabaseTypeConnString);
							this.lstvConnStrings.RemoveDatabaseTypeConnStringListViewItem(dbtConnStrLVIToRemove);
						}
						catch (Exception) {}

						// When the active string is deleted, the loop breaks after its first pass,
						// so only the new first string is checked. It becomes Active only if its
						// status is Valid; for example, remaining statuses [Error, Valid] leave no
						// string active.
						if (dbtConnStrLVIToRemove.DatabaseTypeConnString.Status == DatabaseTypeConnStringStatus.Active)
						{
							if (_ConnectionStrings.Count > 0)
							{
								foreach(DatabaseTypeConnString connStr in _ConnectionStrings)
								{
									if (connStr.Status == DatabaseTypeConnStringStatus.Valid)
									{
										connStr.Status = DatabaseTypeConnStringStatus.Active;
									}
									break;
								}
							}
						}
					}
				}
			}
			catch (Exception ex) {
				GLog.Error(ex);
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Checks that a type is selected, that it has strings, and that at least one string is
		/// Valid or Active, showing progress on a StatusForm. Any failed check shows a message and
		/// keeps the dialog open.
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// change cursor to wait
			Cursor prevCursor = Cursor.Current;
			Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

			try
			{
				using(StatusForm sForm = new StatusForm(this))
				{
					sForm.Information = "Validating Settings";

					// check if database type has been selected
					if (_SelectedDatabaseType == null)
					{
						MessageBox.Show ("Please select the type of database you want to connect to.", "No Database Type Selected", MessageBoxButtons.OK, MessageBoxIcon.Error);
						this.Focus();
						return;
					}

					sForm.Information = "Validating Connection Strings";

					// do we have atleast one connection string
					if (_ConnectionStrings.Count <= 0)
					{
						MessageBox.Show ("There are no connection strings for the selected database type. Please enter at least one valid connection string.", "No Connection Strings", MessageBoxButtons.OK, MessageBoxIcon.Error);
						this.Focus();
						return;
					}
					else
					{
						// check if atleast one connection has been validated
						bool atLeastOneValidConnStrings = false;
						foreach(DatabaseTypeConnString connString in _ConnectionStrings)
						{
							if (connString.Status == DatabaseTypeConnStringStatus.Valid || connString.Status == DatabaseTypeConnStringStatus.Active)
							{
								atLeastOneValidConnStrings = true;
								break;
							}
						}

						if (!atLeastOneValidConnStrings)
						{
							MessageBox.Show ("One or more connection strings are invalid. Please modify them to make them Valid.", "Connection Strings Invalid", MessageBoxButtons.OK, MessageBoxIcon.Error);
							this.Focus();
							return;
						}
					}
					
					sForm.Information = "Saving Settings";
					
					// OK, everything is valid, save and return OK
					try
					{
						// This step commits the working copy to the database type; nothing is
						// saved before it.
						_SelectedDatabaseType.UpdateConnectionStrings(_ConnectionStrings);

						// set the first connection string as active if none is active
						if (_SelectedDatabaseType.ActiveConnString == null && _SelectedDatabaseType.ConnectionStrings.Count > 0)
						{
							_SelectedDatabaseType.SetActiveConnString(_SelectedDatabaseType.ConnectionStrings[0]);
						}

						// Setting DialogResult closes the modal dialog with OK. A
						// DatabaseTypeNotFoundException from these calls is ignored and leaves the
						// dialog open.
						_DataSource.SetDatabaseTypeAsActive(_SelectedDatabaseType.ID, false);
						this.DialogResult = DialogResult.OK;
					}
					catch(DatabaseTypeNotFoundException) {}
				}
			}
			catch (Exception ex) {
				GLog.Error(ex);
				MessageBox.Show(ex.Message);
			}
			
			// change cursor back to default
			Cursor.Current = prevCursor;
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			try
			{
				// btnCancel also has DialogResult.Cancel set in the designer and is the form's
				// CancelButton, so Escape ends the dialog the same way.
				this.DialogResult = DialogResult.Cancel;
			}
			catch(Exception ex)
			{
				GLog.Error(ex);
				MessageBox.Show(ex.Message);
			}
		}

		private void btnMoveUp_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (_SelectedDatabaseType != null && this.lstvConnStrings.SelectedItems.Count > 0)
				{					
					DatabaseTypeConnStringListViewItem dbtConnStrLVIToMove = (DatabaseTypeConnStringListViewItem) this.lstvConnStrings.SelectedItems[0];
					// The row index is also the index in _ConnectionStrings, so one index moves
					// both.
					int index = this.lstvConnStrings.Items.IndexOf(dbtConnStrLVIToMove);

					// The top row (index 0) cannot move up.
					if (index > 0)
					{
						// Both collections are swapped at the same indexes so the view and the
						// working list keep the same order.
						Swap(this.lstvConnStrings.Items, index, index - 1);
						Swap(_ConnectionStrings, index, index - 1);
					} 
				}
			}
			catch(Exception ex)
			{
				GLog.Error(ex);
				MessageBox.Show(ex.Message);
			}
		}

		private void btnMoveDown_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (_SelectedDatabaseType != null && this.lstvConnStrings.SelectedItems.Count > 0)
				{
					DatabaseTypeConnStringListViewItem dbtConnStrLVIToMove = (DatabaseTypeConnStringListViewItem) this.lstvConnStrings.SelectedItems[0];
					int index = this.lstvConnStrings.Items.IndexOf(dbtConnStrLVIToMove);

					// The last row cannot move down.
					if (index < this.lstvConnStrings.Items.Count - 1)
					{
						Swap(this.lstvConnStrings.Items, index, index + 1);
						Swap(_ConnectionStrings, index, index + 1);
					}
				}
			}
			catch(Exception ex)
			{
				GLog.Error(ex);
				MessageBox.Show(ex.Message);
			}
		}

		private void btnSetConnStringActive_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (_SelectedDatabaseType != null && this.lstvConnStrings.SelectedItems.Count > 0)
				{
					DatabaseTypeConnStringListViewItem dbtConnStrLVIToSetActive = (DatabaseTypeConnStringListViewItem) this.lstvConnStrings.SelectedItems[0];

					// This loop demotes and retests every active string first, so at most one
					// string ends up Active.
					foreach(DatabaseTypeConnString tmpConnStr in _ConnectionStrings)
					{
						if (tmpConnStr.Status == DatabaseTypeConnStringStatus.Active)
						{
							tmpConnStr.Status = DatabaseTypeConnStringStatus.NotValidated;
							_SelectedDatabaseType.TestConnectionString(tmpConnStr);
						}
					}

					// This changes the shared DatabaseTypeConnString object, and the row
					// subscribed to its StatusChanged event updates its own look.
					dbtConnStrLVIToSetActive.DatabaseTypeConnString.Status = DatabaseTypeConnStringStatus.Active;
				}
			}
			catch(Exception ex)
			{
				GLog.Error(ex);
				MessageBox.Show(ex.Message);
			}
		}

		private void cmbDatabaseTypes_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				// Rows from the previous type are cleared before loading, so the list view never
				// mixes types.
				lstvConnStrings.Items.Clear();

				if (this.cmbDatabaseTypes.SelectedItem != null)
				{
					_SelectedDatabaseType = (DatabaseType) cmbDatabaseTypes.SelectedItem;

					if (_SelectedDatabaseType.ConnectionStrings != null)
					{
						// A copy is taken so edits do not reach the database type until OK. If
						// ConnectionStrings is null, the previous working list stays in place.
						_ConnectionStrings = _SelectedDatabaseType.CopyConnectionStrings();
					}

					foreach(DatabaseTypeConnString connStr in _ConnectionStrings)
					{
						DatabaseTypeConnStringListViewItem item = new DatabaseTypeConnStringListViewItem(connStr);
						this.lstvConnStrings.AddDatabaseTypeConnStringListViewItem(item);
					}
					
					if (this.lstvConnStrings.Items.Count > 0)
					{
						// Selecting the first row raises lstvConnStrings_SelectedIndexChanged,
						// which sets the button states.
						this.lstvConnStrings.Items[0].Selected = true;
					}

					// New becomes usable only once a type is selected.
					btnNewConnString.Enabled = true;
				}
			}
			catch(Exception ex)
			{
				GLog.Error(ex);
				MessageBox.Show(ex.Message);
			}
		}

		private void lstvConnStrings_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				if (this.lstvConnStrings.SelectedItems.Count > 0)
				{
					DatabaseTypeConnStringListViewItem dbtConnStrLVIToDisplay = (DatabaseTypeConnStringListViewItem) this.lstvConnStrings.SelectedItems[0];
					DisplayDatabaseTypeConnString(dbtConnStrLVIToDisplay.DatabaseTypeConnString);
				}
				else
				{
					// With no selection every edit button is disabled.
					DisplayDatabaseTypeConnString(null);
				}
			}
			catch(Exception ex)
			{
				GLog.Error(ex);
				MessageBox.Show(ex.Message);
			}
		}
		#endregion // Event Handlers

		/// <summary>
		/// List view that skips default handling of WM_KILLFOCUS and resizes its columns after each
		/// add or remove made through its helpers.
		/// </summary>
		private class DatabaseTypeConnStringListView : ListView
		{
			#region To Block Kill Focus Messages
			/// <summary>
			/// The standard Win32 message sent when a window loses keyboard focus.
			/// </summary>
			private const int WM_KILLFOCUS = 0x0008;

			protected override void DefWndProc(ref Message m)
			{
				if (m.Msg ==  WM_KILLFOCUS)
				{
					return;
				}
		
				base.DefWndProc(ref m);
			}
			#endregion // To Block Kill Focus Messages
			
			public void AddDatabaseTypeConnStringListViewItem(DatabaseTypeConnStringListViewItem dbtConnStringListViewItem)
			{
				this.Items.Add(dbtConnStringListViewItem);
				foreach(ColumnHeader ch in this.Columns)
				{
					// A width of -2 makes the list view size the column to fit both its header and
					// its contents.
					ch.Width = -2;		
				}
			}

			public void RemoveDatabaseTypeConnStringListViewItem(DatabaseTypeConnStringListViewItem dbtConnStringListViewItem)
			{
				this.Items.Remove(dbtConnStringListViewItem);
				foreach(ColumnHeader ch in this.Columns)
				{
					ch.Width = -2;		
				}
			}
		}

		/// <summary>
		/// Row bound to one DatabaseTypeConnString. The Name column (the item text) shows ToString,
		/// column 1 shows GetSafeConnectionString, and column 2 shows the status.
		/// </summary>
		private class DatabaseTypeConnStringListViewItem : ListViewItem
		{
			DatabaseTypeConnString _DatabaseTypeConnString;

			public DatabaseTypeConnStringListViewItem(DatabaseTypeConnString dbTypeConnString)
			{
				_DatabaseTypeConnString = dbTypeConnString;

				// These two empty sub-items make SubItems[1] and SubItems[2] exist, because
				// SubItems[0] is the item text itself.
				this.SubItems.Add(string.Empty);
				this.SubItems.Add(string.Empty);
				// The row's colour and font then apply to every column.
				this.UseItemStyleForSubItems = true;

				// The handlers are run once to fill the row, then subscribed so that later changes
				// to the string refresh it.
				StatusChanged_Handler(_DatabaseTypeConnString, new EventArgs());
				ConnStringChanged_Handler(_DatabaseTypeConnString, new EventArgs());
				IDChanged_Handler(DatabaseTypeConnString, new EventArgs());

				_DatabaseTypeConnString.StatusChanged += new DatabaseTypeConnString.StatusChangedHandler(this.StatusChanged_Handler);
				_DatabaseTypeConnString.ConnStringChanged += new DatabaseTypeConnString.ConnStringChangedHandler(this.ConnStringChanged_Handler);
				_DatabaseTypeConnString.IDChanged += new DatabaseTypeConnString.IDChangedHandler(this.IDChanged_Handler);
			}

			public DatabaseTypeConnString DatabaseTypeConnString
			{
				get
				{
					return _DatabaseTypeConnString;
				}
			}

			private void StatusChanged_Handler(object sender, System.EventArgs e)
			{
				UpdateItem();
			}

			private void ConnStringChanged_Handler(object sender, System.EventArgs e)
			{
				UpdateConnStringColumn();
			}

			private void IDChanged_Handler(object sender, System.EventArgs e)
			{
				UpdateText();
			}

			public void UpdateItem()
			{
				UpdateBackColor();
				UpdateStatusColumn();
			}

			private void UpdateBackColor()
			{
				// The font is reset to regular first, so a string that stops being active loses
				// its bold style.
				Font = new Font(Font, FontStyle.Regular);

				if (_DatabaseTypeConnString.Status == DatabaseTypeConnStringStatus.Active)
				{
					Font = new Font(Font, FontStyle.Bold);
				}

				// Default strings are always grey and italic (bold italic when active); other
				// strings are coloured by status.
				if (_DatabaseTypeConnString.DefaultConnectionString)
				{
					this.ForeColor = Color.Gray;
					if (this.DatabaseTypeConnString.Status == DatabaseTypeConnStringStatus.Active)
					{
						Font = new Font(Font, FontStyle.Bold | FontStyle.Italic);
					}
					else
					{
						Font = new Font(Font, FontStyle.Italic);
					}
				}
				else
				{
					switch(_DatabaseTypeConnString.Status)
					{
						case DatabaseTypeConnStringStatus.Valid:
						case DatabaseTypeConnStringStatus.Active:
							ForeColor = Color.Green;
							break;
						case DatabaseTypeConnStringStatus.Error:
							ForeColor = Color.Red;
							break;
						case DatabaseTypeConnStringStatus.NotValidated:
							ForeColor = Color.Blue;
							break;
						// Pink marks any status not listed above.
						default:
							ForeColor = Color.Pink;
							break;
					}
				}
			}

			private void UpdateStatusColumn()
			{
				this.SubItems[2].Text = _DatabaseTypeConnString.Status.ToString();
			}

			private void UpdateConnStringColumn()
			{
				this.SubItems[1].Text = _DatabaseTypeConnString.GetSafeConnectionString();
			}

			private void UpdateText()
			{
				this.Text = _DatabaseTypeConnString.ToString();
			}
		}
	}
}
