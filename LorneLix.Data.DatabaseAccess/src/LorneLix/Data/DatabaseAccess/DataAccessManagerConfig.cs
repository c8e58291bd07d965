//------------------------------------------------------------------------------
// Typed DataSet for the data access configuration file (DataAccessManagerConfig.xml): the data
// sources, their database types, and each type's required tables, version scripts and data
// adapters, nested in that order. Written in the style of the generated typed DataSets, with the
// members that this part calls.
//------------------------------------------------------------------------------
using System;
using System.Data;

namespace LorneLix.Data.DatabaseAccess
{
    [Serializable]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Xml.Serialization.XmlRoot("DataAccessManagerConfig")]
    public partial class DataAccessManagerConfig : DataSet
    {
        /// <summary>
        /// All tables are added before any relation, because a DataRelation can only join tables
        /// that are already in the same DataSet. Each Nest call then links a child table to its
        /// parent. DatabaseTypes is a parent three times and a child once, so it ends up with its
        /// own DatabaseTypes_Id key plus a DataSources_Id foreign key.
        /// </summary>
        public DataAccessManagerConfig()
        {
            // ReadXml and WriteXml use this name as the root element, and each TableName below as
            // the element name of that table's rows.
            DataSetName = "DataAccessManagerConfig";
            Tables.Add(DataSources = new DataSourcesDataTable());
            Tables.Add(DatabaseTypes = new DatabaseTypesDataTable());
            Tables.Add(RequiredTables = new RequiredTablesDataTable());
            Tables.Add(Table = new TableDataTable());
            Tables.Add(InstallScripts = new InstallScriptsDataTable());
            Tables.Add(InstallScript = new InstallScriptDataTable());
            Tables.Add(DataAdapters = new DataAdaptersDataTable());
            Tables.Add(DataAdapter = new DataAdapterDataTable());
            Tables.Add(DataCommand = new DataCommandDataTable());
            Tables.Add(ParameterDefinitions = new ParameterDefinitionsDataTable());
            // Gives DataSources a hidden DataSources_Id key and DatabaseTypes a hidden
            // DataSources_Id column. It also registers the relation DataSources_DatabaseTypes,
            // which DatabaseTypesRow.DataSourcesRow looks up by that name.
            Nest(DataSources, DatabaseTypes);
            Nest(DatabaseTypes, RequiredTables);
            Nest(RequiredTables, Table);
            // DatabaseTypes already has DatabaseTypes_Id from the RequiredTables call, so Nest
            // reuses it here and for DataAdapters instead of adding a second column with the same
            // name.
            Nest(DatabaseTypes, InstallScripts);
            Nest(InstallScripts, InstallScript);
            Nest(DatabaseTypes, DataAdapters);
            Nest(DataAdapters, DataAdapter);
            // The chain goes two levels further down: DataCommand gets a DataAdapter_Id foreign
            // key here, and its own DataCommand_Id key in the next call for ParameterDefinitions.
            Nest(DataAdapter, DataCommand);
            Nest(DataCommand, ParameterDefinitions);
        }

        public DataSourcesDataTable DataSources { get; }
        public DatabaseTypesDataTable DatabaseTypes { get; }
        public RequiredTablesDataTable RequiredTables { get; }
        public TableDataTable Table { get; }
        public InstallScriptsDataTable InstallScripts { get; }
        public InstallScriptDataTable InstallScript { get; }
        public DataAdaptersDataTable DataAdapters { get; }
        public DataAdapterDataTable DataAdapter { get; }
        public DataCommandDataTable DataCommand { get; }
        public ParameterDefinitionsDataTable ParameterDefinitions { get; }

        /// <summary>
        /// Relates a child element to the element it sits in, through the parent's hidden
        /// "[parent]_Id" key, as the generator does for nested elements.
        /// </summary>
        private void Nest(DataTable parent, DataTable child)
        {
            // The key is named after the parent; for example, parent InstallScripts gives
            // InstallScripts_Id. The child's foreign key column uses the same name, so a table can
            // be passed as a child only once. A second call would add a column name it already has
            // and throw DuplicateNameException.
            var key = parent.TableName + "_Id";
            if (!parent.Columns.Contains(key))
            {
                // Created only on a parent's first Nest call; auto-increment gives each parent row
                // a distinct integer so its children can point at it.
                var id = parent.Columns.Add(key, typeof(int));
                id.AutoIncrement = true;
                id.AllowDBNull = false;
                // Hidden columns are left out of WriteXml output, so the file carries no ids; when
                // it is read back, the nesting of elements is what fills the keys.
                id.ColumnMapping = MappingType.Hidden;
                // Setting the primary key also puts a unique constraint on the id.
                parent.PrimaryKey = new[] { id };
            }
            // The foreign key keeps the default AllowDBNull of true, so a child row with no parent
            // is not rejected by a null check.
            var foreignKey = child.Columns.Add(key, typeof(int));
            foreignKey.ColumnMapping = MappingType.Hidden;
            // The relation name is the parent and child table names joined by an underscore, which
            // Children rebuilds to find child rows. Nested makes XML reading and writing treat
            // child elements as sitting inside their parent element. Adding the relation also adds
            // a foreign key constraint, so a non-null child key must match an existing parent id.
            Relations.Add(new DataRelation(parent.TableName + "_" + child.TableName, parent.Columns[key], foreignKey) { Nested = true });
        }

        /// <summary>
        /// With allowDBNull false the column is required: a row left empty there fails the
        /// DataSet's constraint checks instead of reaching a typed getter.
        /// </summary>
        private static DataColumn Column(DataTable table, string name, Type type, bool allowDBNull = true)
        {
            var column = table.Columns.Add(name, type);
            column.AllowDBNull = allowDBNull;
            return column;
        }

        /// <summary>
        /// Reads a column of a typed row, as the generated properties do.
        /// </summary>
        internal static T Get<T>(DataRow row, string column)
        {
            // An empty cell comes back as DBNull.Value, and casting that to string, int, decimal
            // or double throws InvalidCastException. That is rethrown as a StrongTypingException
            // naming the column and table, for example when MinimumVersionRequired is read on a
            // data source that has none. An unknown column name throws ArgumentException from the
            // indexer, which is not caught here.
            try
            {
                return (T)row[column];
            }
            catch (InvalidCastException e)
            {
                throw new StrongTypingException($"The value for column '{column}' in table '{row.Table.TableName}' is DBNull.", e);
            }
        }

        /// <summary>
        /// Builds the relation name the way Nest does; for example, a DataAdapter row and
        /// DataCommand give DataAdapter_DataCommand. A row without children yields an empty array.
        /// The cast to TRow[] works because the child table's GetRowType override makes the runtime
        /// allocate an array of that row type.
        /// </summary>
        internal static TRow[] Children<TRow>(DataRow row, string childTable) where TRow : DataRow
        {
            return (TRow[])row.GetChildRows(row.Table.TableName + "_" + childTable);
        }

        public partial class DataSourcesDataTable : TypedTableBase<DataSourcesRow>
        {
            public DataSourcesDataTable() : base()
            {
                // Must equal the XML element name of these rows, and it forms part of every
                // relation name built from this table.
                TableName = "DataSources";
                Column(this, "DataSourceID", typeof(string), false);
                Column(this, "Name", typeof(string));
                Column(this, "Description", typeof(string));
                // Optional in the schema, but the MinimumVersionRequired getter throws
                // StrongTypingException when the value is empty, and this row type offers no null
                // test for it.
                Column(this, "MinimumVersionRequired", typeof(decimal));
            }

            /// <summary>
            /// CreateInstance lets Clone and Copy produce this typed table, and NewRowFromBuilder
            /// makes NewRow and ReadXml create DataSourcesRow objects. GetRowType lets typed row
            /// arrays be allocated. Every table below overrides the same three members for its own
            /// row type.
            /// </summary>
            protected override DataTable CreateInstance() => new DataSourcesDataTable();
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new DataSourcesRow(builder);
            protected override Type GetRowType() => typeof(DataSourcesRow);
        }

        public partial class DataSourcesRow : DataRow
        {
            /// <summary>
            /// Internal, so rows come only from the table through NewRowFromBuilder.
            /// </summary>
            internal DataSourcesRow(DataRowBuilder rb) : base(rb) { }

            public string DataSourceID => Get<string>(this, "DataSourceID");
            public string Name => Get<string>(this, "Name");
            public string Description => Get<string>(this, "Description");
            public decimal MinimumVersionRequired => Get<decimal>(this, "MinimumVersionRequired");
            public DatabaseTypesRow[] GetDatabaseTypesRows() => Children<DatabaseTypesRow>(this, "DatabaseTypes");
        }

        public partial class DatabaseTypesDataTable : TypedTableBase<DatabaseTypesRow>
        {
            public DatabaseTypesDataTable() : base()
            {
                TableName = "DatabaseTypes";
                Column(this, "DatabaseTypeID", typeof(string), false);
                Column(this, "DBType", typeof(string), false);
                Column(this, "InstallAllowedInMode", typeof(string));
                Column(this, "VersionCheckSQL", typeof(string));
                Column(this, "UpToDateCheckSQL", typeof(string));
                Column(this, "UpToDateCheckSeconds", typeof(int));
                Column(this, "ExistenceCheckSQL", typeof(string));
                Column(this, "DatabaseInformationSql", typeof(string));
                // The three failover values are optional doubles. Read one only after its
                // Is...Null method returns false, since the getter throws StrongTypingException on
                // an empty value.
                Column(this, "MinFailoverDelayMinutes", typeof(double));
                Column(this, "MaxFailoverDelayMinutes", typeof(double));
                Column(this, "FailoverDelayMultiplier", typeof(double));
                Column(this, "DefaultDatabaseName", typeof(string));
                Column(this, "DatabaseInstallScript", typeof(string));
                Column(this, "DatabaseUninstallScript", typeof(string));
            }

            protected override DataTable CreateInstance() => new DatabaseTypesDataTable();
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new DatabaseTypesRow(builder);
            protected override Type GetRowType() => typeof(DatabaseTypesRow);
        }

        public partial class DatabaseTypesRow : DataRow
        {
            internal DatabaseTypesRow(DataRowBuilder rb) : base(rb) { }

            /// <summary>
            /// Finds the parent through the relation made by the constructor's first Nest call;
            /// returns null when the row's DataSources_Id is empty.
            /// </summary>
            public DataSourcesRow DataSourcesRow => (DataSourcesRow)GetParentRow("DataSources_DatabaseTypes");
            public string DatabaseTypeID => Get<string>(this, "DatabaseTypeID");
            public string DBType => Get<string>(this, "DBType");
            public string InstallAllowedInMode => Get<string>(this, "InstallAllowedInMode");
            public string VersionCheckSQL => Get<string>(this, "VersionCheckSQL");
            public string UpToDateCheckSQL => Get<string>(this, "UpToDateCheckSQL");
            public int UpToDateCheckSeconds => Get<int>(this, "UpToDateCheckSeconds");
            public string ExistenceCheckSQL => Get<string>(this, "ExistenceCheckSQL");
            public string DatabaseInformationSql => Get<string>(this, "DatabaseInformationSql");
            public double MinFailoverDelayMinutes => Get<double>(this, "MinFailoverDelayMinutes");
            public double MaxFailoverDelayMinutes => Get<double>(this, "MaxFailoverDelayMinutes");
            public double FailoverDelayMultiplier => Get<double>(this, "FailoverDelayMultiplier");
            public string DefaultDatabaseName => Get<string>(this, "DefaultDatabaseName");
            public string DatabaseInstallScript => Get<string>(this, "DatabaseInstallScript");
            public string DatabaseUninstallScript => Get<string>(this, "DatabaseUninstallScript");

            /// <summary>
            /// Each test lets a caller skip an optional column before its getter would throw;
            /// DatabaseTypeID and DBType are required columns and have no test.
            /// </summary>
            public bool IsVersionCheckSQLNull() => IsNull("VersionCheckSQL");
            public bool IsUpToDateCheckSQLNull() => IsNull("UpToDateCheckSQL");
            public bool IsUpToDateCheckSecondsNull() => IsNull("UpToDateCheckSeconds");
            public bool IsExistenceCheckSQLNull() => IsNull("ExistenceCheckSQL");
            public bool IsDatabaseInformationSqlNull() => IsNull("DatabaseInformationSql");
            public bool IsMinFailoverDelayMinutesNull() => IsNull("MinFailoverDelayMinutes");
            public bool IsMaxFailoverDelayMinutesNull() => IsNull("MaxFailoverDelayMinutes");
            public bool IsFailoverDelayMultiplierNull() => IsNull("FailoverDelayMultiplier");
            public bool IsDefaultDatabaseNameNull() => IsNull("DefaultDatabaseName");
            public bool IsDatabaseInstallScriptNull() => IsNull("DatabaseInstallScript");
            public bool IsDatabaseUninstallScriptNull() => IsNull("DatabaseUninstallScript");

            /// <summary>
            /// The three child collections of a database type, each reached through a relation
            /// named DatabaseTypes_ followed by the child table name.
            /// </summary>
            public RequiredTablesRow[] GetRequiredTablesRows() => Children<RequiredTablesRow>(this, "RequiredTables");
            public InstallScriptsRow[] GetInstallScriptsRows() => Children<InstallScriptsRow>(this, "InstallScripts");
            public DataAdaptersRow[] GetDataAdaptersRows() => Children<DataAdaptersRow>(this, "DataAdapters");
        }

        public partial class RequiredTablesDataTable : TypedTableBase<RequiredTablesRow>
        {
            /// <summary>
            /// Has no columns of its own: Nest adds only a hidden foreign key to DatabaseTypes and
            /// a hidden RequiredTables_Id key, so each row just groups Table rows.
            /// </summary>
            public RequiredTablesDataTable() : base() { TableName = "RequiredTables"; }

            protected override DataTable CreateInstance() => new RequiredTablesDataTable();
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new RequiredTablesRow(builder);
            protected override Type GetRowType() => typeof(RequiredTablesRow);
        }

        public partial class RequiredTablesRow : DataRow
        {
            internal RequiredTablesRow(DataRowBuilder rb) : base(rb) { }

            public TableRow[] GetTableRows() => Children<TableRow>(this, "Table");
        }

        public partial class TableDataTable : TypedTableBase<TableRow>
        {
            public TableDataTable() : base()
            {
                TableName = "Table";
                // A column named TableName, separate from the DataTable.TableName property set on
                // the line above; TableRow.TableName reads this column.
                Column(this, "TableName", typeof(string), false);
            }

            protected override DataTable CreateInstance() => new TableDataTable();
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new TableRow(builder);
            protected override Type GetRowType() => typeof(TableRow);
        }

        public partial class TableRow : DataRow
        {
            internal TableRow(DataRowBuilder rb) : base(rb) { }

            public string TableName => Get<string>(this, "TableName");
        }

        public partial class InstallScriptsDataTable : TypedTableBase<InstallScriptsRow>
        {
            /// <summary>
            /// Like RequiredTables, a grouping level with only Nest's hidden keys, holding
            /// InstallScript rows.
            /// </summary>
            public InstallScriptsDataTable() : base() { TableName = "InstallScripts"; }

            protected override DataTable CreateInstance() => new InstallScriptsDataTable();
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new InstallScriptsRow(builder);
            protected override Type GetRowType() => typeof(InstallScriptsRow);
        }

        public partial class InstallScriptsRow : DataRow
        {
            internal InstallScriptsRow(DataRowBuilder rb) : base(rb) { }

            public InstallScriptRow[] GetInstallScriptRows() => Children<InstallScriptRow>(this, "InstallScript");
        }

        public partial class InstallScriptDataTable : TypedTableBase<InstallScriptRow>
        {
            public InstallScriptDataTable() : base()
            {
                TableName = "InstallScript";
                // Both columns are required, so each script row carries a decimal version and its
                // text.
                Column(this, "Version", typeof(decimal), false);
                Column(this, "Script", typeof(string), false);
            }

            protected override DataTable CreateInstance() => new InstallScriptDataTable();
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new InstallScriptRow(builder);
            protected override Type GetRowType() => typeof(InstallScriptRow);
        }

        public partial class InstallScriptRow : DataRow
        {
            internal InstallScriptRow(DataRowBuilder rb) : base(rb) { }

            public decimal Version => Get<decimal>(this, "Version");
            public string Script => Get<string>(this, "Script");
        }

        public partial class DataAdaptersDataTable : TypedTableBase<DataAdaptersRow>
        {
            /// <summary>
            /// Grouping level for DataAdapter rows, with only Nest's hidden keys.
            /// </summary>
            public DataAdaptersDataTable() : base() { TableName = "DataAdapters"; }

            protected override DataTable CreateInstance() => new DataAdaptersDataTable();
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new DataAdaptersRow(builder);
            protected override Type GetRowType() => typeof(DataAdaptersRow);
        }

        public partial class DataAdaptersRow : DataRow
        {
            internal DataAdaptersRow(DataRowBuilder rb) : base(rb) { }

            public DataAdapterRow[] GetDataAdapterRows() => Children<DataAdapterRow>(this, "DataAdapter");
        }

        public partial class DataAdapterDataTable : TypedTableBase<DataAdapterRow>
        {
            public DataAdapterDataTable() : base()
            {
                TableName = "DataAdapter";
                // Required, so every adapter row has an Id.
                Column(this, "Id", typeof(string), false);
            }

            protected override DataTable CreateInstance() => new DataAdapterDataTable();
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new DataAdapterRow(builder);
            protected override Type GetRowType() => typeof(DataAdapterRow);
        }

        public partial class DataAdapterRow : DataRow
        {
            internal DataAdapterRow(DataRowBuilder rb) : base(rb) { }

            public string Id => Get<string>(this, "Id");
            public DataCommandRow[] GetDataCommandRows() => Children<DataCommandRow>(this, "DataCommand");
        }

        public partial class DataCommandDataTable : TypedTableBase<DataCommandRow>
        {
            public DataCommandDataTable() : base()
            {
                TableName = "DataCommand";
                // The three command strings are required; CommandType here is a string as read
                // from the file, not System.Data.CommandType.
                Column(this, "CommandText", typeof(string), false);
                Column(this, "CommandType", typeof(string), false);
                Column(this, "QueryType", typeof(string), false);
                // Optional; test IsCommandTimeoutNull before reading CommandTimeout, whose getter
                // throws on an empty value.
                Column(this, "CommandTimeout", typeof(int));
            }

            protected override DataTable CreateInstance() => new DataCommandDataTable();
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new DataCommandRow(builder);
            protected override Type GetRowType() => typeof(DataCommandRow);
        }

        public partial class DataCommandRow : DataRow
        {
            internal DataCommandRow(DataRowBuilder rb) : base(rb) { }

            public string CommandText => Get<string>(this, "CommandText");
            public string CommandType => Get<string>(this, "CommandType");
            public string QueryType => Get<string>(this, "QueryType");
            public int CommandTimeout => Get<int>(this, "CommandTimeout");
            public bool IsCommandTimeoutNull() => IsNull("CommandTimeout");
            public ParameterDefinitionsRow[] GetParameterDefinitionsRows() => Children<ParameterDefinitionsRow>(this, "ParameterDefinitions");
        }

        public partial class ParameterDefinitionsDataTable : TypedTableBase<ParameterDefinitionsRow>
        {
            public ParameterDefinitionsDataTable() : base()
            {
                TableName = "ParameterDefinitions";
                // Only ParameterName is required; SourceColumnName and Type each have a null test
                // on the row.
                Column(this, "ParameterName", typeof(string), false);
                Column(this, "SourceColumnName", typeof(string));
                Column(this, "Type", typeof(string));
            }

            protected override DataTable CreateInstance() => new ParameterDefinitionsDataTable();
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new ParameterDefinitionsRow(builder);
            protected override Type GetRowType() => typeof(ParameterDefinitionsRow);
        }

        public partial class ParameterDefinitionsRow : DataRow
        {
            internal ParameterDefinitionsRow(DataRowBuilder rb) : base(rb) { }

            public string ParameterName => Get<string>(this, "ParameterName");
            public string SourceColumnName => Get<string>(this, "SourceColumnName");
            public string Type => Get<string>(this, "Type");
            public bool IsSourceColumnNameNull() => IsNull("SourceColumnName");
            public bool IsTypeNull() => IsNull("Type");
        }
    }
}
