//------------------------------------------------------------------------------
// Typed DataSet for the user settings file: per data source its status and active database type,
// per database type its connection strings (encrypted on disk) and the active one, nested in that
// order. Written in the style of the generated typed DataSets, with the members that this part
// calls.
//------------------------------------------------------------------------------
using System;
using System.Data;

namespace LorneLix.Data.DatabaseAccess
{
    [Serializable]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Xml.Serialization.XmlRoot("DataAccessManagerSettings")]
    public partial class DataAccessManagerSettings : DataSet
    {
        /// <summary>
        /// Two relations link the three tables through different keys. Data source links to
        /// database type through the visible DataSourceID string, and database type links to
        /// connection string through a hidden auto-increment id. Both relations need the columns
        /// that the table constructors create, so they are added after the tables.
        /// </summary>
        public DataAccessManagerSettings()
        {
            DataSetName = "DataAccessManagerSettings";
            Tables.Add(DataSourceSettings = new DataSourceSettingsDataTable());
            Tables.Add(DatabaseTypeSettings = new DatabaseTypeSettingsDataTable());
            Tables.Add(ConnectionStrings = new ConnectionStringsDataTable());
            // DataSourceID is the parent's primary key and a hidden column in the child. The
            // foreign key constraint this adds uses the default Cascade rules. Removing a data
            // source row therefore also removes its database type rows and, through the next
            // relation, their connection strings.
            Relations.Add(new DataRelation("DataSourceSettings_DatabaseTypeSettings", DataSourceSettings.Columns["DataSourceID"], DatabaseTypeSettings.Columns["DataSourceID"]) { Nested = true });
            Relations.Add(new DataRelation("DatabaseTypeSettings_ConnectionStrings", DatabaseTypeSettings.Columns["DatabaseTypeSettings_Id"], ConnectionStrings.Columns["DatabaseTypeSettings_Id"]) { Nested = true });
        }

        public DataSourceSettingsDataTable DataSourceSettings { get; }
        public DatabaseTypeSettingsDataTable DatabaseTypeSettings { get; }
        public ConnectionStringsDataTable ConnectionStrings { get; }

        /// <summary>
        /// Hidden mapping keeps a column out of WriteXml output; the settings file relies on
        /// element nesting to link rows instead.
        /// </summary>
        private static DataColumn Column(DataTable table, string name, Type type, bool allowDBNull = true, MappingType mapping = MappingType.Element)
        {
            var column = table.Columns.Add(name, type);
            column.AllowDBNull = allowDBNull;
            column.ColumnMapping = mapping;
            return column;
        }

        /// <summary>
        /// Used for DatabaseTypeSettings only; ConnectionStrings rows point at the key it creates.
        /// </summary>
        private static DataColumn Key(DataTable table, string name)
        {
            var column = Column(table, name, typeof(int), false, MappingType.Hidden);
            column.AutoIncrement = true;
            table.PrimaryKey = new[] { column };
            return column;
        }

        public partial class DataSourceSettingsDataTable : TypedTableBase<DataSourceSettingsRow>
        {
            public DataSourceSettingsDataTable() : base()
            {
                TableName = "DataSourceSettings";
                // The primary key on DataSourceID makes Rows.Find work in FindByDataSourceID, and
                // it rejects a second row with the same id with a ConstraintException.
                PrimaryKey = new[] { Column(this, "DataSourceID", typeof(string), false) };
                Column(this, "ActiveDatabaseTypeID", typeof(string));
                Column(this, "DataSourceStatus", typeof(string));
            }

            /// <summary>
            /// Returns null when no row has that id.
            /// </summary>
            public DataSourceSettingsRow FindByDataSourceID(string DataSourceID) => (DataSourceSettingsRow)Rows.Find(DataSourceID);
            /// <summary>
            /// The new row is detached. Set DataSourceID, which is required, then pass the row to
            /// AddDataSourceSettingsRow; only added rows can be parents of database type rows.
            /// </summary>
            public DataSourceSettingsRow NewDataSourceSettingsRow() => (DataSourceSettingsRow)NewRow();
            public void AddDataSourceSettingsRow(DataSourceSettingsRow row) => Rows.Add(row);

            protected override DataTable CreateInstance() => new DataSourceSettingsDataTable();
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new DataSourceSettingsRow(builder);
            protected override Type GetRowType() => typeof(DataSourceSettingsRow);
        }

        public partial class DataSourceSettingsRow : DataRow
        {
            internal DataSourceSettingsRow(DataRowBuilder rb) : base(rb) { }

            public string DataSourceID
            {
                // The getters share DataAccessManagerConfig.Get, so an empty value throws
                // StrongTypingException; this row type has no null tests.
                get => DataAccessManagerConfig.Get<string>(this, "DataSourceID");
                set => this["DataSourceID"] = value;
            }

            public string ActiveDatabaseTypeID
            {
                get => DataAccessManagerConfig.Get<string>(this, "ActiveDatabaseTypeID");
                set => this["ActiveDatabaseTypeID"] = value;
            }

            public string DataSourceStatus
            {
                get => DataAccessManagerConfig.Get<string>(this, "DataSourceStatus");
                set => this["DataSourceStatus"] = value;
            }

            /// <summary>
            /// Uses the relation added in the constructor; the cast relies on the child table's
            /// GetRowType override.
            /// </summary>
            public DatabaseTypeSettingsRow[] GetDatabaseTypeSettingsRows() => (DatabaseTypeSettingsRow[])GetChildRows("DataSourceSettings_DatabaseTypeSettings");
        }

        public partial class DatabaseTypeSettingsDataTable : TypedTableBase<DatabaseTypeSettingsRow>
        {
            public DatabaseTypeSettingsDataTable() : base()
            {
                TableName = "DatabaseTypeSettings";
                // Added first as the primary key that the ConnectionStrings relation joins on.
                Key(this, "DatabaseTypeSettings_Id");
                Column(this, "DatabaseTypeID", typeof(string), false);
                Column(this, "ActiveConnectionStringID", typeof(string));
                // Hidden foreign key to the parent's DataSourceID, filled by
                // AddDatabaseTypeSettingsRow or by element nesting when the file is read.
                Column(this, "DataSourceID", typeof(string), true, MappingType.Hidden);
            }

            /// <summary>
            /// The parent is linked by copying its DataSourceID; for example, a parent with
            /// DataSourceID Main gives a child whose hidden DataSourceID is Main. The parent must
            /// already be in DataSourceSettings, or Rows.Add fails the foreign key constraint.
            /// </summary>
            public DatabaseTypeSettingsRow AddDatabaseTypeSettingsRow(string DatabaseTypeID, string ActiveConnectionStringID, DataSourceSettingsRow parentDataSourceSettingsRowByDataSourceSettings_DatabaseTypeSettings)
            {
                var row = (DatabaseTypeSettingsRow)NewRow();
                row["DatabaseTypeID"] = DatabaseTypeID;
                // A null argument is stored as DBNull.Value, marking no active string.
                // ActiveConnectionStringID then throws on read, so test
                // IsActiveConnectionStringIDNull first.
                row["ActiveConnectionStringID"] = (object)ActiveConnectionStringID ?? DBNull.Value;
                row["DataSourceID"] = parentDataSourceSettingsRowByDataSourceSettings_DatabaseTypeSettings["DataSourceID"];
                // Once added, the row holds an auto-increment DatabaseTypeSettings_Id, which
                // AddConnectionStringsRow copies into each of its connection strings.
                Rows.Add(row);
                return row;
            }

            protected override DataTable CreateInstance() => new DatabaseTypeSettingsDataTable();
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new DatabaseTypeSettingsRow(builder);
            protected override Type GetRowType() => typeof(DatabaseTypeSettingsRow);
        }

        public partial class DatabaseTypeSettingsRow : DataRow
        {
            internal DatabaseTypeSettingsRow(DataRowBuilder rb) : base(rb) { }

            public string DatabaseTypeID => DataAccessManagerConfig.Get<string>(this, "DatabaseTypeID");
            public string ActiveConnectionStringID => DataAccessManagerConfig.Get<string>(this, "ActiveConnectionStringID");
            public bool IsActiveConnectionStringIDNull() => IsNull("ActiveConnectionStringID");
            public ConnectionStringsRow[] GetConnectionStringsRows() => (ConnectionStringsRow[])GetChildRows("DatabaseTypeSettings_ConnectionStrings");
        }

        public partial class ConnectionStringsDataTable : TypedTableBase<ConnectionStringsRow>
        {
            public ConnectionStringsDataTable() : base()
            {
                TableName = "ConnectionStrings";
                Column(this, "ConnectionStringID", typeof(string), false);
                Column(this, "ConnectionString", typeof(string), false);
                Column(this, "DatabaseTypeSettings_Id", typeof(int), true, MappingType.Hidden);
            }

            /// <summary>
            /// Same pattern one level down: the parent database type row's hidden id is copied into
            /// the child, so that parent must already be added. ConnectionStringID and
            /// ConnectionString are stored exactly as passed, and both are required columns.
            /// </summary>
            public ConnectionStringsRow AddConnectionStringsRow(string ConnectionStringID, string ConnectionString, DatabaseTypeSettingsRow parentDatabaseTypeSettingsRowByDatabaseTypeSettings_ConnectionStrings)
            {
                var row = (ConnectionStringsRow)NewRow();
                row["ConnectionStringID"] = ConnectionStringID;
                row["ConnectionString"] = ConnectionString;
                row["DatabaseTypeSettings_Id"] = parentDatabaseTypeSettingsRowByDatabaseTypeSettings_ConnectionStrings["DatabaseTypeSettings_Id"];
                Rows.Add(row);
                return row;
            }

            protected override DataTable CreateInstance() => new ConnectionStringsDataTable();
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new ConnectionStringsRow(builder);
            protected override Type GetRowType() => typeof(ConnectionStringsRow);
        }

        public partial class ConnectionStringsRow : DataRow
        {
            internal ConnectionStringsRow(DataRowBuilder rb) : base(rb) { }

            public string ConnectionStringID => DataAccessManagerConfig.Get<string>(this, "ConnectionStringID");

            public string ConnectionString
            {
                get => DataAccessManagerConfig.Get<string>(this, "ConnectionString");
                // The setter writes straight to the row, so the change is seen by the next
                // WriteXml of this DataSet.
                set => this["ConnectionString"] = value;
            }
        }
    }
}
