/*
 * A dialog for editing a data source's settings. The user picks one of its database types in the
 * combo box, then adds, modifies, deletes, reorders and activates that type's connection strings
 * in the list view. The constructor loads the combo box. Selecting a type fills _ConnectionStrings
 * from CopyConnectionStrings and builds one list row per string. Each row subscribes to its
 * string's change events and repaints itself. Button handlers change _ConnectionStrings and the
 * list view together so that their indexes stay aligned. OK checks that the list holds a usable
 * string, then writes the list back to the selected type and marks that type active on the data
 * source.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using Serilog;
using LorneLix.Data.DatabaseAccess.Exceptions;

namespace LorneLix.Data.DatabaseAccess.Interfaces
{
	using EventArgs = System.EventArgs;

	public partial class DataSourceSettings : System.Windows.Forms.Form
	{
		/// <summary>
		/// A row that mirrors one DatabaseTypeConnString. Its Text shows ToString(), sub-item 1
		/// shows the status and sub-item 2 shows GetSafeConnectionString(). The row stays current
		/// by handling the string's StatusChanged, ConnStringChanged and IDChanged events.
		/// </summary>
		private class DatabaseTypeConnStringListViewItem : ListViewItem
		{
			/// <summary>
			/// These indexes follow the header order given to Columns.AddRange: Name, Status,
			/// Connection String. Index 0 is the row's own Text.
			/// </summary>
			private const int StatusColumnIndex = 1;
			private const int ConnectionStringColumnIndex = 2;

			public DatabaseTypeConnStringListViewItem( DatabaseTypeConnString dbTypeConnString )
			    : base()
			{
				this.DatabaseTypeConnString = dbTypeConnString;

				// Both sub-items must exist before the handlers below run, because they write
				// the status and connection string columns.
				this.SubItems.Add( string.Empty );
				this.SubItems.Add( string.Empty );

				// With this set, the Font and ForeColor chosen in UpdateBackColor style the whole
				// row, not just the first column.
				this.UseItemStyleForSubItems = true;

				// The handlers are called once by hand so the row shows the current state before
				// any change event fires.
				this.StatusChanged_Handler( this.DatabaseTypeConnString, new EventArgs() );
				this.ConnStringChanged_Handler( this.DatabaseTypeConnString, new EventArgs() );
				this.IDChanged_Handler( this.DatabaseTypeConnString, new EventArgs() );

				// After subscribing, later changes repaint this row, such as a Status set by the
				// Set Active or Delete handlers.
				this.DatabaseTypeConnString.StatusChanged += new DatabaseTypeConnString.StatusChangedHandler( this.StatusChanged_Handler );
				this.DatabaseTypeConnString.ConnStringChanged += new DatabaseTypeConnString.ConnStringChangedHandler( this.ConnStringChanged_Handler );
				this.DatabaseTypeConnString.IDChanged += new DatabaseTypeConnString.IDChangedHandler( this.IDChanged_Handler );
			}

			public DatabaseTypeConnString DatabaseTypeConnString
			{
				get;
			}

			/// <summary>
			/// A status change can alter both the row styling and the status column, so both are
			/// refreshed.
			/// </summary>
			private void StatusChanged_Handler( object sender, EventArgs e )
			{
				this.UpdateItem();
			}

			private void ConnStringChanged_Handler( object sender, EventArgs e )
			{
				this.UpdateConnStringColumn();
			}

			private void IDChanged_Handler( object sender, EventArgs e )
			{
				this.UpdateText();
			}

			public void UpdateItem()
			{
				this.UpdateBackColor();
				this.UpdateStatusColumn();
			}

			/// <summary>
			/// The font is reset to Regular first so that bold or italic from an earlier status
			/// does not carry over. Default strings are gray and italic, and also bold if active.
			/// Other strings are bold only when active and are coloured by status. For example, a
			/// non-default Error string is red and regular, and an Active one is green and bold.
			/// </summary>
			private void UpdateBackColor()
			{
				this.Font = new Font( this.Font, FontStyle.Regular );
				if( this.DatabaseTypeConnString.Status == DatabaseTypeConnStringStatus.Active )
				{
					this.Font = new Font( this.Font, FontStyle.Bold );
				}

				if( this.DatabaseTypeConnString.DefaultConnectionString )
				{
					this.ForeColor = Color.Gray;
					if( this.DatabaseTypeConnString.Status == DatabaseTypeConnStringStatus.Active )
					{
						this.Font = new Font( this.Font, FontStyle.Bold | FontStyle.Italic );
					}
					else
					{
						this.Font = new Font( this.Font, FontStyle.Italic );
					}
				}
				else
				{
					switch( this.DatabaseTypeConnString.Status )
					{
						case DatabaseTypeConnStringStatus.Valid:
						case DatabaseTypeConnStringStatus.Active:
							this.ForeColor = Color.Green;
							break;

						case DatabaseTypeConnStringStatus.Error:
							this.ForeColor = Color.Red;
							break;

						case DatabaseTypeConnStringStatus.NotValidated:
							this.ForeColor = Color.Blue;
							break;

						default:
							this.ForeColor = Color.Pink;
							break;
					}
				}
			}

			private void UpdateStatusColumn()
			{
				this.SubItems[StatusColumnIndex].Text = this.DatabaseTypeConnString.Status.ToString();
			}

			private void UpdateConnStringColumn()
			{
				// The column shows the result of GetSafeConnectionString, not the stored
				// connection string.
				this.SubItems[ConnectionStringColumnIndex].Text = this.DatabaseTypeConnString.GetSafeConnectionString();
			}

			private void UpdateText()
			{
				this.Text = this.DatabaseTypeConnString.ToString();
			}
		}

		/// <summary>
		/// A list view that drops WM_KILLFOCUS (0x08 in Win32) before it reaches the default window
		/// procedure, so the native control does not run its usual handling of focus loss.
		/// </summary>
		private class DatabaseTypeConnStringListView : ListView
		{
			private const int WM_KILLFOCUS = 0x08;

			protected override void DefWndProc( ref Message m )
			{
				if( m.Msg == WM_KILLFOCUS )
					return;

				base.DefWndProc( ref m );
			}
			
			/// <summary>
			/// After each add or remove, every column's width is set to -2, which ListView treats
			/// as an auto-size request. This re-fits the columns to the rows now present.
			/// </summary>
			public void AddDatabaseTypeConnStringListViewItem( DatabaseTypeConnStringListViewItem dbtConnStringListViewItem )
			{
				this.Items.Add( dbtConnStringListViewItem );
				foreach( ColumnHeader colHeader in this.Columns )
				{
					colHeader.Width = -2; // auto-size column based on widest entry;
				}
			}

			public void RemoveDatabaseTypeConnStringListViewItem( DatabaseTypeConnStringListViewItem dbtConnStringListViewItem )
			{
				this.Items.Remove( dbtConnStringListViewItem );

				foreach( ColumnHeader colHeader in this.Columns )
				{
					colHeader.Width = -2; // auto-size column based on widest entry;
				}
			}
		}


		/// <summary>
		/// Serilog logger with this class as its source context. The handlers below use it to log
		/// caught exceptions.
		/// </summary>
		private static readonly ILogger _logger = Log.ForContext<DataSourceSettings>();


		/// <summary>
		/// Set once in the constructor. OK later marks the chosen type active on it.
		/// </summary>
		private DataSource _DataSource;
		/// <summary>
		/// Updated by each combo box selection. Most handlers do nothing while it is null.
		/// </summary>
		private DatabaseType _SelectedDatabaseType;
		/// <summary>
		/// Holds the strings being edited, in the same order as lstvConnStrings.Items. Move up and
		/// move down swap the same index in both collections, so every add and remove must change
		/// both.
		/// </summary>
		private List<DatabaseTypeConnString> _ConnectionStrings;

		/// <summary>
		/// InitializeComponent must run first. LoadDataSource selects a combo item, and that fires
		/// cmbDatabaseTypes_SelectedIndexChanged, which fills the list view.
		/// </summary>
		public DataSourceSettings( DataSource dataSource )
			: base()
		{
			this.InitializeComponent();

			this._DataSource = dataSource;
			this.LoadDataSource( this._DataSource );
		}


		/// <summary>
		/// Swap two items in an IList
		/// </summary>
		/// <param name="list">The IList containing the items to swap</param>
		/// <param name="indexA">The index of the first item</param>
		/// <param name="indexB">The index of the second item</param>
		public void Swap (IList list, int indexA, int indexB)
		{
			// The higher index is removed first so the lower index still points at its item. The
			// lower position is then refilled before the higher one. Trace for [x,y,z] with
			// indexA=1 and indexB=2: tmp=y and other=z; removing 2 then 1 leaves [x]; Insert(1,z)
			// gives [x,z]; Insert(2,y) gives [x,z,y].
			lock (list.SyncRoot)
			{
				object tmp = list[indexA];
				object other = list[indexB];

				if (indexA > indexB)
				{
					list.RemoveAt(indexA);
					list.RemoveAt(indexB);
					
					list.Insert(indexB, tmp);
					list.Insert(indexA, other);
				}
				else
				{
					list.RemoveAt(indexB);
					list.RemoveAt(indexA);

					list.Insert(indexA, other);
					list.Insert(indexB, tmp);
				}
			}
		}

		/// <summary>
		/// Chooses the initial selection: the data source's ActiveDatabaseType, otherwise the first
		/// type with at least one connection string, otherwise index 0. Setting the selection
		/// raises SelectedIndexChanged, which loads that type's strings. With a null dataSource
		/// nothing is loaded and the designer title stays.
		/// </summary>
		private void LoadDataSource( DataSource dataSource )
		{
			DatabaseType defaultDatabaseType = null;

			if( dataSource != null )
			{
				this.cmbDatabaseTypes.Items.Clear();
				foreach( KeyValuePair<string, DatabaseType> kvpDatabaseType in dataSource.DatabaseTypes )
				{
					DatabaseType databaseType = kvpDatabaseType.Value;
					
					this.cmbDatabaseTypes.Items.Add( databaseType );
					// "First" means first in the enumeration order of dataSource.DatabaseTypes.
					if( defaultDatabaseType == null && databaseType.ConnectionStrings.Count > 0 )
					{
						defaultDatabaseType = databaseType;
					}
				}

				if( dataSource.ActiveDatabaseType != null )
				{
					this.cmbDatabaseTypes.SelectedItem = dataSource.ActiveDatabaseType;
				}
				else if( defaultDatabaseType != null )
				{
					this.cmbDatabaseTypes.SelectedItem = defaultDatabaseType;
				}
				else
				{
					this.cmbDatabaseTypes.SelectedIndex = 0;
				}

				// Replaces the "[DataSource.Name] Settings" placeholder title set by the designer.
				this.Text = string.Format( "{0} Settings", dataSource.Name );
			}
		}

		/// <summary>
		/// Sets the editing buttons from the selected string. With no selection or a default
		/// string, all five are disabled. With another string, Delete, Modify and both Move buttons
		/// are enabled, and Set Active is enabled only if the string is not already Active. The New
		/// button is not touched here.
		/// </summary>
		private void DisplayDatabaseTypeConnString( DatabaseTypeConnString connString )
		{
			if( connString != null )
			{
				if( !connString.DefaultConnectionString )
				{
					this.btnDeleteConnString.Enabled = true;
					this.btnModifyConnString.Enabled = true;
					this.btnMoveUp.Enabled = true;
					this.btnMoveDown.Enabled = true;

					if( connString.Status == DatabaseTypeConnStringStatus.Active )
					{
						this.btnSetConnStringActive.Enabled = false;
					}
					else
					{
						this.btnSetConnStringActive.Enabled = true;
					}
				}
				else // Default Connection String Selected
				{
					this.btnDeleteConnString.Enabled = false;
					this.btnModifyConnString.Enabled = false;
					this.btnMoveUp.Enabled = false;
					this.btnMoveDown.Enabled = false;
					this.btnSetConnStringActive.Enabled = false;
				}
			}
			else // No Connection String Selected
			{
				this.btnDeleteConnString.Enabled = false;
				this.btnModifyConnString.Enabled = false;
				this.btnSetConnStringActive.Enabled = false;
				this.btnMoveUp.Enabled = false;
				this.btnMoveDown.Enabled = false;
			}
		}

		#region Event Handlers

		private void btnNewConnString_Click( object sender, EventArgs e )
		{
			try
			{
				if( this._SelectedDatabaseType != null )
				{
					// In Updater mode a database type may hold only one connection string, so New
					// is refused once any string exists.
					if( this._ConnectionStrings.Count > 0 && DataAccessManager.Mode == DataAccessManagerMode.Updater )
					{
						// this means there already are connection strings for this selected DatabaseType
						System.Windows.Forms.MessageBox.Show(
							"You can not add backup connections for an Updater."
									, "Logic Error"
									, MessageBoxButtons.OK
									, MessageBoxIcon.Exclamation );
						return;
					}

					// CreateConnString receives the current list and this form. A null result adds
					// nothing.
					DatabaseTypeConnString connString = this._SelectedDatabaseType.CreateConnString( this._ConnectionStrings, this );
					
					// on returning, the form with _SelectedDatabaseType may have disappeared - so "get more focus"
					Focus();
					
					if( connString != null )
					{
						// If the list is empty or holds only default strings, the new string
						// becomes Active. Any active default string is set to NotValidated and
						// passed to TestConnectionString. For example, with an empty list the loop
						// finds nothing, the flag stays true, and the new string is made Active.
						bool allConnectionStringsDefault = true;
						foreach( DatabaseTypeConnString connStr in this._ConnectionStrings )
						{
							if( !connStr.DefaultConnectionString )
							{
								allConnectionStringsDefault = false;
								break;
							}
						}

						if( allConnectionStringsDefault )
						{
							foreach( DatabaseTypeConnString connStr in this._ConnectionStrings )
							{
								if( connStr.Status == DatabaseTypeConnStringStatus.Active )
								{
									connStr.Status = DatabaseTypeConnStringStatus.NotValidated;
									this._SelectedDatabaseType.TestConnectionString( connStr );
								}
							}
							connString.Status = DatabaseTypeConnStringStatus.Active;
						}

						// The string is inserted at index 0 in both the list and the view, so it
						// goes to the top and the indexes stay aligned.
						this._ConnectionStrings.Insert( 0, connString );
						DatabaseTypeConnStringListViewItem lvi = new DatabaseTypeConnStringListViewItem( connString );
						this.lstvConnStrings.Items.Insert( 0, lvi );
					}
				}
			}
			catch( Exception ex )
			{
				_logger.Error(ex, "Unexpected error");
				MessageBox.Show( ex.Message );
			}
		}

		private void btnModifyConnString_Click( object sender, EventArgs e )
		{
			try
			{
				if( this._SelectedDatabaseType != null && this.lstvConnStrings.SelectedItems.Count > 0 )
				{
					DatabaseTypeConnStringListViewItem lvi = (DatabaseTypeConnStringListViewItem) this.lstvConnStrings.SelectedItems[0];
					// ModifyConnString returns a replacement string, or null if there is nothing
					// to change.
					DatabaseTypeConnString connString = this._SelectedDatabaseType.ModifyConnString( this._ConnectionStrings, lvi.DatabaseTypeConnString, this );
					
					if( connString != null )
					{
						bool wasActiveBefore = false;
						
						// The replacement inherits Active status so that editing does not drop the
						// active choice.
						wasActiveBefore = ( lvi.DatabaseTypeConnString.Status == DatabaseTypeConnStringStatus.Active );
						
						if( wasActiveBefore )
						{
							connString.Status = DatabaseTypeConnStringStatus.Active;
						}

						// The old string is removed from both the list and the view, and the
						// replacement is appended to both, so a modified string moves to the
						// bottom of the order.
						this._ConnectionStrings.Remove( lvi.DatabaseTypeConnString );
						this.lstvConnStrings.RemoveDatabaseTypeConnStringListViewItem( lvi );
						this._ConnectionStrings.Add( connString );
						DatabaseTypeConnStringListViewItem lviNew = new DatabaseTypeConnStringListViewItem( connString );
						this.lstvConnStrings.AddDatabaseTypeConnStringListViewItem( lviNew );
					}
				}
			}
			catch( Exception ex )
			{
				_logger.Error(ex, "Unexpected error");
				MessageBox.Show( ex.Message );
			}
		}

		private void btnDeleteConnString_Click( object sender, EventArgs e )
		{
			try
			{
			  if( this._SelectedDatabaseType != null && this.lstvConnStrings.SelectedItems.Count > 0 )
			  {
				// Button1, which is Yes, is the default answer.
				if( MessageBox.Show( "Are you sure you want to delete this connection string?", "Delete Confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1 ) == DialogResult.Yes )
				{
					DatabaseTypeConnStringListViewItem lvi = (DatabaseTypeConnStringListViewItem) this.lstvConnStrings.SelectedItems[0];
					// Any exception from removal is swallowed, and the activation step below still
					// runs.
					try
					{
						this._ConnectionStrings.Remove( lvi.DatabaseTypeConnString );
						this.lstvConnStrings.RemoveDatabaseTypeConnStringListViewItem( lvi );
					}
					catch( Exception ) { }
					
					// When the deleted string was Active, only the first remaining string is
					// examined, because the loop breaks after one pass whatever that string's
					// status. That string becomes Active only if it is Valid. For example, with
					// [Error, Valid] remaining, no string is activated.
					if( lvi.DatabaseTypeConnString.Status == DatabaseTypeConnStringStatus.Active && this._ConnectionStrings.Count > 0 )
					{
						foreach( DatabaseTypeConnString connString in this._ConnectionStrings )
						{
							if( connString.Status == DatabaseTypeConnStringStatus.Valid )
							{
								connString.Status = DatabaseTypeConnStringStatus.Active;
							}
							break;
						}
					}
				}
			  }
			}
			catch( Exception ex )
			{
				_logger.Error(ex, "Unexpected error");
				MessageBox.Show( ex.Message );
			}
		}

		private void btnOK_Click( object sender, EventArgs e )
		{
			// The cursor in effect is saved so it can be put back after the wait cursor.
			Cursor currentCursor = Cursor.Current;

			Cursor.Current = Cursors.WaitCursor;

			try
			{
				// The status form is disposed whenever the using block is left, including on the
				// early returns below.
				using( StatusForm statusForm = new StatusForm( this ) )
				{
				  statusForm.Information = "Validating Settings";
				  if( this._SelectedDatabaseType == null )
				  {
					MessageBox.Show( "Please select the type of database you want to connect to.", "No Database Type Selected"
							, MessageBoxButtons.OK
							, MessageBoxIcon.Error );
					this.Focus();
					return;
				  }

				  statusForm.Information = "Validating Connection Strings";
				  if( this._ConnectionStrings.Count <= 0 )
				  {
					MessageBox.Show( "There are no connection strings for the selected database type. Please enter at least one valid connection string.", "No Connection Strings"
							, MessageBoxButtons.OK
							, MessageBoxIcon.Error );
					this.Focus();
					return;
				  }

				  // OK needs at least one Valid or Active string. The other strings may still be
				  // NotValidated or Error.
				  bool valid = false;
				  foreach( DatabaseTypeConnString connString in this._ConnectionStrings )
				  { if( connString.Status == DatabaseTypeConnStringStatus.Valid || connString.Status == DatabaseTypeConnStringStatus.Active ) { valid = true; break; } }
				  if( !valid )
				  {
					MessageBox.Show( "One or more connection strings are invalid. Please modify them to make them Valid.", "Connection Strings Invalid"
							, MessageBoxButtons.OK
							, MessageBoxIcon.Error );
					this.Focus();
					return;
				  }

				  statusForm.Information = "Saving Settings";

				  try
				  {
					// The edited list is written back to the type. If that leaves the type without
					// an active string, its first string is made active. The type is then marked
					// active on the data source, and DialogResult OK closes the dialog. A
					// DatabaseTypeNotFoundException is swallowed, so the dialog stays open with no
					// result.
					this._SelectedDatabaseType.UpdateConnectionStrings( this._ConnectionStrings );
					if( this._SelectedDatabaseType.ActiveConnString == null && this._SelectedDatabaseType.ConnectionStrings.Count > 0 )
					{
						this._SelectedDatabaseType.SetActiveConnString( this._SelectedDatabaseType.ConnectionStrings[0] );
					}
					this._DataSource.SetDatabaseTypeAsActive( this._SelectedDatabaseType.ID, false );
					this.DialogResult = DialogResult.OK;
				  }
				  catch( DatabaseTypeNotFoundException )
				  {
				  }
				} // dispose StatusForm
			}
			catch( Exception ex )
			{
				_logger.Error(ex, "Unexpected error");
				MessageBox.Show( ex.Message );
			}

			Cursor.Current = currentCursor;
		}

		private void btnCancel_Click( object sender, EventArgs e )
		{
			try
			{
				this.DialogResult = DialogResult.Cancel;
			}
			catch( Exception ex )
			{
				_logger.Error(ex, "Unexpected error");
				MessageBox.Show( ex.Message );
			}
		}

		private void btnMoveUp_Click( object sender, EventArgs e )
		{
			try
			{
				if( this._SelectedDatabaseType != null && this.lstvConnStrings.SelectedItems.Count > 0 )
				{
					DatabaseTypeConnStringListViewItem lvi = (DatabaseTypeConnStringListViewItem) this.lstvConnStrings.SelectedItems[0];
					// The index found in the view is also used on _ConnectionStrings, which
					// depends on the two being aligned. At index 0, the top, nothing moves.
					int index = this.lstvConnStrings.Items.IndexOf( lvi );
					if( index > 0 )
					{
						this.Swap( this.lstvConnStrings.Items, index, index - 1 );
						this.Swap( this._ConnectionStrings, index, index - 1 );
					}
				}
			}
			catch( Exception ex )
			{
				_logger.Error(ex, "Unexpected error");
				MessageBox.Show( ex.Message );
			}
		}

		private void btnMoveDown_Click( object sender, EventArgs e )
		{
			try
			{
				if( this._SelectedDatabaseType != null && this.lstvConnStrings.SelectedItems.Count > 0 )
				{
					DatabaseTypeConnStringListViewItem lvi = (DatabaseTypeConnStringListViewItem) this.lstvConnStrings.SelectedItems[0];
					int index = this.lstvConnStrings.Items.IndexOf( lvi );
					// At the last index nothing moves. For example, with 3 rows, index 2 fails the
					// test 2 < 2.
					if( index < this.lstvConnStrings.Items.Count - 1 )
					{
						this.Swap( this.lstvConnStrings.Items, index, index + 1 );
						this.Swap( this._ConnectionStrings, index, index + 1 );
					}
				}
			}
			catch( Exception ex )
			{
				_logger.Error(ex, "Unexpected error");
				MessageBox.Show( ex.Message );
			}
		}

		private void btnSetConnStringActive_Click( object sender, System.EventArgs e )
		{
			try
			{
				if( this._SelectedDatabaseType != null && this.lstvConnStrings.SelectedItems.Count > 0 )
				{
					DatabaseTypeConnStringListViewItem lvi = (DatabaseTypeConnStringListViewItem) this.lstvConnStrings.SelectedItems[0];
					// Every currently Active string is set to NotValidated and passed to
					// TestConnectionString before the selected one is made Active, so at most one
					// string is left Active. Rows repaint through their StatusChanged handlers.
					foreach( DatabaseTypeConnString connStr in this._ConnectionStrings )
					{
						if( connStr.Status == DatabaseTypeConnStringStatus.Active )
						{
							connStr.Status = DatabaseTypeConnStringStatus.NotValidated;
							this._SelectedDatabaseType.TestConnectionString( connStr );
						}
					}

					lvi.DatabaseTypeConnString.Status = DatabaseTypeConnStringStatus.Active;
				}
			}
			catch( Exception ex )
			{
				_logger.Error(ex, "Unexpected error");
				MessageBox.Show( ex.Message );
			}
		}

		private void cmbDatabaseTypes_SelectedIndexChanged( object sender, EventArgs e )
		{
			try
			{
				// Rows for the previously selected type are discarded before the new type's
				// strings are loaded.
				this.lstvConnStrings.Items.Clear();
				if( this.cmbDatabaseTypes.SelectedItem != null )
				{
					this._SelectedDatabaseType = (DatabaseType)this.cmbDatabaseTypes.SelectedItem;

					if( this._SelectedDatabaseType.ConnectionStrings != null )
					{
						// The dialog edits the list returned by CopyConnectionStrings. OK passes
						// that list back through UpdateConnectionStrings.
						this._ConnectionStrings = this._SelectedDatabaseType.CopyConnectionStrings();
					}

					foreach( DatabaseTypeConnString dbtConnString in this._ConnectionStrings )
					{
						DatabaseTypeConnStringListViewItem dbtConnStringListViewItem = new DatabaseTypeConnStringListViewItem( dbtConnString );
						this.lstvConnStrings.AddDatabaseTypeConnStringListViewItem( dbtConnStringListViewItem );
					}
					
					if( this.lstvConnStrings.Items.Count > 0 )
					{
						// Selecting the first row raises lstvConnStrings_SelectedIndexChanged,
						// which sets the button states.
						this.lstvConnStrings.Items[0].Selected = true;
					}

					// New needs a selected type, so it is enabled only after one is chosen.
					this.btnNewConnString.Enabled = true;
				}
			}
			catch( Exception ex )
			{
				_logger.Error(ex, "Unexpected error");
				MessageBox.Show( ex.Message );
			}
		}

		private void lstvConnStrings_SelectedIndexChanged( object sender, EventArgs e )
		{
			try
			{
				if( this.lstvConnStrings.SelectedItems.Count > 0 )
				{
					// MultiSelect is false in the designer, so SelectedItems holds at most one
					// row.
					DatabaseTypeConnStringListViewItem lvi = (DatabaseTypeConnStringListViewItem) this.lstvConnStrings.SelectedItems[0];
					this.DisplayDatabaseTypeConnString( lvi.DatabaseTypeConnString );
				}
				else
				{
					this.DisplayDatabaseTypeConnString( null );
				}
			}
			catch( Exception ex )
			{
				_logger.Error(ex, "Unexpected error");
				MessageBox.Show( ex.Message );
			}
		}

		#endregion
	}
}
