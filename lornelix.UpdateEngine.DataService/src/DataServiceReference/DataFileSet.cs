//------------------------------------------------------------------------------
// Typed DataSet that the data service sends and takes (GetIndex, VerifyFiles, GetMostRecentFiles) and
// that the downloader keeps its pending lists in: per web service its data file types, per file type
// the hosts that serve it, per host its files, nested in that order. Written in the style of the
// generated typed DataSets, with the members that this part calls.
//------------------------------------------------------------------------------
#pragma warning disable 1591

namespace lornelix.UpdateEngine.DataService.DataServiceReference {
    using System;
    using System.Data;
    
    [Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute("DataFileSet")]
    public partial class DataFileSet : DataSet {
        
        /// <summary>
        /// Tables go in before the relations, because the relations find their columns through the
        /// table properties. Each relation also adds a unique constraint on the parent column and a
        /// foreign key on the child column, so a child row whose link is set must match an existing
        /// parent, while a DBNull link is allowed.
        /// </summary>
        public DataFileSet() {
            this.DataSetName = "DataFileSet";
            base.Tables.Add(new WebServiceDataTable());
            base.Tables.Add(new DataFileTypeDataTable());
            base.Tables.Add(new HostDataTable());
            base.Tables.Add(new FilesDataTable());
            // Nesting writes each file type inside its web service in XML, each host inside its
            // file type and each file inside its host; the hidden link columns are not written as
            // elements.
            this.Relations.Add(new DataRelation("WebService_DataFileType", this.WebService.Columns["Url"], this.DataFileType.Columns["Url"]) { Nested = true });
            this.Relations.Add(new DataRelation("DataFileType_Host", this.DataFileType.Columns["DataFileType_Id"], this.Host.Columns["DataFileType_Id"]) { Nested = true });
            this.Relations.Add(new DataRelation("Host_Files", this.Host.Columns["Host_Id"], this.Files.Columns["Host_Id"]) { Nested = true });
        }
        
        // The tables are looked up by name, so the copies that Clone, Copy and Reset make are the ones seen.
        public WebServiceDataTable WebService => (WebServiceDataTable)base.Tables["WebService"];
        
        public DataFileTypeDataTable DataFileType => (DataFileTypeDataTable)base.Tables["DataFileType"];
        
        public HostDataTable Host => (HostDataTable)base.Tables["Host"];
        
        public FilesDataTable Files => (FilesDataTable)base.Tables["Files"];
        
        /// <summary>
        /// Adds a column with its nullability and XML mapping: Element, the default, writes it as a
        /// child element, and Hidden keeps it out of XML, as used for keys and links.
        /// </summary>
        private static DataColumn Column(DataTable table, string name, Type type, bool allowDBNull = true, MappingType mapping = MappingType.Element) {
            DataColumn column = table.Columns.Add(name, type);
            column.AllowDBNull = allowDBNull;
            column.ColumnMapping = mapping;
            return column;
        }
        
        /// <summary>
        /// Makes the table's only primary key: a non-null, hidden int that the table fills in. With
        /// the default seed 0 and step 1, rows created in turn get 0, 1, 2 and so on, and a
        /// duplicate set by hand fails on Add.
        /// </summary>
        private static DataColumn Key(DataTable table, string name) {
            DataColumn column = Column(table, name, typeof(int), false, MappingType.Hidden);
            column.AutoIncrement = true;
            table.PrimaryKey = new DataColumn[] { column };
            return column;
        }
        
        /// <summary>
        /// Reads one column as T for the typed getters. A DBNull fails the cast and is turned into
        /// a StrongTypingException naming the column and table, so nullable columns are read only
        /// after their Is…Null check.
        /// </summary>
        internal static T Get<T>(DataRow row, string column) {
            try {
                return ((T)(row[column]));
            }
            catch (InvalidCastException e) {
                throw new StrongTypingException("The value for column '" + column + "' in table '" + row.Table.TableName + "' is DBNull.", e);
            }
        }
        
        public partial class WebServiceDataTable : TypedTableBase<WebServiceRow> {
            
            /// <summary>
            /// Url is the key, so two web services with the same Url can't both be added, and
            /// FindByUrl can use Rows.Find.
            /// </summary>
            public WebServiceDataTable() {
                this.TableName = "WebService";
                this.PrimaryKey = new DataColumn[] { Column(this, "Url", typeof(string), false) };
            }
            
            /// <summary>
            /// Returns null when no row has that Url.
            /// </summary>
            public WebServiceRow FindByUrl(string Url) => (WebServiceRow)this.Rows.Find(Url);
            
            /// <summary>
            /// The new row is detached until AddWebServiceRow; the required Url must be set before
            /// adding, or Add fails on the non-null column.
            /// </summary>
            public WebServiceRow NewWebServiceRow() => (WebServiceRow)this.NewRow();
            
            public void AddWebServiceRow(WebServiceRow row) => this.Rows.Add(row);
            
            /// <summary>
            /// CreateInstance and NewRowFromBuilder let Clone, Copy and NewRow produce the typed
            /// table and row classes that the casts in this file expect.
            /// </summary>
            protected override DataTable CreateInstance() => new WebServiceDataTable();
            
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new WebServiceRow(builder);
            
            /// <summary>
            /// GetRowType makes GetChildRows return arrays of this row type, which the array casts
            /// in the parent rows depend on.
            /// </summary>
            protected override Type GetRowType() => typeof(WebServiceRow);
        }
        
        public partial class DataFileTypeDataTable : TypedTableBase<DataFileTypeRow> {
            
            /// <summary>
            /// The auto key DataFileType_Id links hosts to this row; FileType is required, and the
            /// hidden, nullable Url links the row to its web service.
            /// </summary>
            public DataFileTypeDataTable() {
                this.TableName = "DataFileType";
                Key(this, "DataFileType_Id");
                Column(this, "FileType", typeof(string), false);
                Column(this, "Url", typeof(string), true, MappingType.Hidden);
            }
            
            public DataFileTypeRow NewDataFileTypeRow() => (DataFileTypeRow)this.NewRow();
            
            public void AddDataFileTypeRow(DataFileTypeRow row) => this.Rows.Add(row);
            
            protected override DataTable CreateInstance() => new DataFileTypeDataTable();
            
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new DataFileTypeRow(builder);
            
            protected override Type GetRowType() => typeof(DataFileTypeRow);
        }
        
        public partial class HostDataTable : TypedTableBase<HostRow> {
            
            /// <summary>
            /// Scheme, Address, Port and Path are required; Username, Password and Domain may be
            /// DBNull, and DataFileType_Id is the hidden link to the owning file type.
            /// </summary>
            public HostDataTable() {
                this.TableName = "Host";
                Key(this, "Host_Id");
                Column(this, "Scheme", typeof(string), false);
                Column(this, "Address", typeof(string), false);
                Column(this, "Port", typeof(int), false);
                Column(this, "Path", typeof(string), false);
                Column(this, "Username", typeof(string));
                Column(this, "Password", typeof(string));
                Column(this, "Domain", typeof(string));
                Column(this, "DataFileType_Id", typeof(int), true, MappingType.Hidden);
            }
            
            public HostRow NewHostRow() => (HostRow)this.NewRow();
            
            public void AddHostRow(HostRow row) => this.Rows.Add(row);
            
            protected override DataTable CreateInstance() => new HostDataTable();
            
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new HostRow(builder);
            
            protected override Type GetRowType() => typeof(HostRow);
        }
        
        public partial class FilesDataTable : TypedTableBase<FilesRow> {
            
            /// <summary>
            /// Files has no key of its own, so rows are found through their host or by position,
            /// and duplicates are not rejected. Only ContentIdentifier and LocalFileName may be
            /// DBNull besides the hidden Host_Id link.
            /// </summary>
            public FilesDataTable() {
                this.TableName = "Files";
                Column(this, "Name", typeof(string), false);
                Column(this, "Size", typeof(long), false);
                Column(this, "ContentIdentifier", typeof(string));
                Column(this, "OrderIdentifier", typeof(string), false);
                Column(this, "TicksOffsetFromUtc", typeof(long), false);
                Column(this, "LocalFileName", typeof(string));
                Column(this, "Host_Id", typeof(int), true, MappingType.Hidden);
            }
            
            /// <summary>
            /// Counts all rows in the collection, including ones marked Deleted whose change has
            /// not been accepted yet.
            /// </summary>
            [System.ComponentModel.Browsable(false)]
            public int Count => this.Rows.Count;
            
            /// <summary>
            /// Positional access into Rows; an index outside 0 to Count − 1 throws.
            /// </summary>
            public FilesRow this[int index] => (FilesRow)this.Rows[index];
            
            public FilesRow NewFilesRow() => (FilesRow)this.NewRow();
            
            public void AddFilesRow(FilesRow row) => this.Rows.Add(row);
            
            /// <summary>
            /// Rows.Remove deletes and detaches the row at once, so it is gone from the table
            /// rather than kept as a Deleted row.
            /// </summary>
            public void RemoveFilesRow(FilesRow row) => this.Rows.Remove(row);
            
            protected override DataTable CreateInstance() => new FilesDataTable();
            
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new FilesRow(builder);
            
            protected override Type GetRowType() => typeof(FilesRow);
        }
        
        public partial class WebServiceRow : DataRow {
            
            /// <summary>
            /// Only the table creates rows, through NewRowFromBuilder, so the constructor is
            /// internal.
            /// </summary>
            internal WebServiceRow(DataRowBuilder rb) : base(rb) {
            }
            
            public string Url {
                get => Get<string>(this, "Url");
                set => this["Url"] = value;
            }
            
            /// <summary>
            /// File types whose Url equals this row's Url, or an empty array when there are none.
            /// </summary>
            public DataFileTypeRow[] GetDataFileTypeRows() => (DataFileTypeRow[])this.GetChildRows("WebService_DataFileType");
        }
        
        public partial class DataFileTypeRow : DataRow {
            
            internal DataFileTypeRow(DataRowBuilder rb) : base(rb) {
            }
            
            public int DataFileType_Id {
                get => Get<int>(this, "DataFileType_Id");
                set => this["DataFileType_Id"] = value;
            }
            
            public string FileType {
                get => Get<string>(this, "FileType");
                set => this["FileType"] = value;
            }
            
            public string Url {
                get => Get<string>(this, "Url");
                set => this["Url"] = value;
            }
            
            /// <summary>
            /// Setting it writes the parent's Url into this row's Url column through the relation;
            /// getting it looks the parent up by that Url and gives null when none matches.
            /// </summary>
            public WebServiceRow WebServiceRow {
                get => (WebServiceRow)this.GetParentRow("WebService_DataFileType");
                set => this.SetParentRow(value, this.Table.ParentRelations["WebService_DataFileType"]);
            }
            
            /// <summary>
            /// Hosts whose hidden DataFileType_Id equals this row's key.
            /// </summary>
            public HostRow[] GetHostRows() => (HostRow[])this.GetChildRows("DataFileType_Host");
        }
        
        public partial class HostRow : DataRow {
            
            internal HostRow(DataRowBuilder rb) : base(rb) {
            }
            
            public int Host_Id {
                get => Get<int>(this, "Host_Id");
                set => this["Host_Id"] = value;
            }
            
            public string Scheme {
                get => Get<string>(this, "Scheme");
                set => this["Scheme"] = value;
            }
            
            public string Address {
                get => Get<string>(this, "Address");
                set => this["Address"] = value;
            }
            
            public int Port {
                get => Get<int>(this, "Port");
                set => this["Port"] = value;
            }
            
            public string Path {
                get => Get<string>(this, "Path");
                set => this["Path"] = value;
            }
            
            /// <summary>
            /// Username, Password and Domain may be DBNull; their getters then throw
            /// StrongTypingException, so test IsUsernameNull and the like first.
            /// </summary>
            public string Username {
                get => Get<string>(this, "Username");
                set => this["Username"] = value;
            }
            
            public string Password {
                get => Get<string>(this, "Password");
                set => this["Password"] = value;
            }
            
            public string Domain {
                get => Get<string>(this, "Domain");
                set => this["Domain"] = value;
            }
            
            /// <summary>
            /// Parent file type through DataFileType_Host; setting it copies that row's key into
            /// this row's DataFileType_Id.
            /// </summary>
            public DataFileTypeRow DataFileTypeRow {
                get => (DataFileTypeRow)this.GetParentRow("DataFileType_Host");
                set => this.SetParentRow(value, this.Table.ParentRelations["DataFileType_Host"]);
            }
            
            public bool IsUsernameNull() => this.IsNull("Username");
            
            public bool IsPasswordNull() => this.IsNull("Password");
            
            public bool IsDomainNull() => this.IsNull("Domain");
            
            /// <summary>
            /// Files whose hidden Host_Id equals this host's key, in an empty array when there are
            /// none.
            /// </summary>
            public FilesRow[] GetFilesRows() => (FilesRow[])this.GetChildRows("Host_Files");
        }
        
        public partial class FilesRow : DataRow {
            
            internal FilesRow(DataRowBuilder rb) : base(rb) {
            }
            
            public string Name {
                get => Get<string>(this, "Name");
                set => this["Name"] = value;
            }
            
            public long Size {
                get => Get<long>(this, "Size");
                set => this["Size"] = value;
            }
            
            /// <summary>
            /// The Base64 MD5 hash of the file's content.
            /// </summary>
            public string ContentIdentifier {
                get => Get<string>(this, "ContentIdentifier");
                set => this["ContentIdentifier"] = value;
            }
            
            /// <summary>
            /// Orders the files of a type; the downloader keeps the highest it has seen per server.
            /// </summary>
            public string OrderIdentifier {
                get => Get<string>(this, "OrderIdentifier");
                set => this["OrderIdentifier"] = value;
            }
            
            /// <summary>
            /// Stored as a required long; Get throws on DBNull like the other required columns,
            /// though Add already refuses a null there.
            /// </summary>
            public long TicksOffsetFromUtc {
                get => Get<long>(this, "TicksOffsetFromUtc");
                set => this["TicksOffsetFromUtc"] = value;
            }
            
            /// <summary>
            /// May be DBNull, unlike Name; check IsLocalFileNameNull before reading.
            /// </summary>
            public string LocalFileName {
                get => Get<string>(this, "LocalFileName");
                set => this["LocalFileName"] = value;
            }
            
            /// <summary>
            /// Parent host through Host_Files, or null for a file row not linked to one.
            /// </summary>
            public HostRow HostRow {
                get => (HostRow)this.GetParentRow("Host_Files");
                set => this.SetParentRow(value, this.Table.ParentRelations["Host_Files"]);
            }
            
            /// <summary>
            /// Lets callers test the two nullable file columns before reading them.
            /// </summary>
            public bool IsContentIdentifierNull() => this.IsNull("ContentIdentifier");
            
            public bool IsLocalFileNameNull() => this.IsNull("LocalFileName");
        }
    }
}

#pragma warning restore 1591
