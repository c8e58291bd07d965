//------------------------------------------------------------------------------
// The data service's message types, in the style of the generated web reference: the index request,
// the SendFile header, the (empty) schema set that Refill answers, and the Completed event data of the
// Async calls.
//------------------------------------------------------------------------------
#pragma warning disable 1591

namespace lornelix.UpdateEngine.DataService.DataServiceReference {
    
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dataservices.example/Services/Data")]
    public partial class DataFileTypeIndexRequest {
        
        /// <summary>
        /// Private backing fields; the XML serialiser reads and writes the public properties below,
        /// so an element's name comes from the property, not from these fields.
        /// </summary>
        private string dataFileTypeIdField;
        
        private string lastOrderIdentifierField;
        
        /// <summary>
        /// Being an int, the limiter always has a value: left unset it goes out as 0, while the two
        /// strings may be null.
        /// </summary>
        private int resultLimiterField;
        
        /// <remarks/>
        public string DataFileTypeId {
            // These accessors store and return the value as is, with no check, trimming or
            // default.
            get {
                return this.dataFileTypeIdField;
            }
            set {
                this.dataFileTypeIdField = value;
            }
        }
        
        /// <remarks/>
        public string LastOrderIdentifier {
            // No check ties LastOrderIdentifier to DataFileTypeId; each is set on its own.
            get {
                return this.lastOrderIdentifierField;
            }
            set {
                this.lastOrderIdentifierField = value;
            }
        }
        
        /// <remarks/>
        public int ResultLimiter {
            // Negative values are accepted and stored unchanged; nothing here limits the range.
            get {
                return this.resultLimiterField;
            }
            set {
                this.resultLimiterField = value;
            }
        }
    }
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dataservices.example/Services/Data")]
    [global::System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.dataservices.example/Services/Data", IsNullable=false)]
    public partial class AuthenticationSoapHeader : global::System.Web.Services.Protocols.SoapHeader {
        
        /// <summary>
        /// Deriving from SoapHeader lets a web service proxy carry this object in the SOAP
        /// envelope's header; the XmlRoot namespace above names the header element.
        /// </summary>
        private string usernameField;
        
        private string passwordField;
        
        /// <remarks/>
        public string Username {
            // The credentials are kept as given, with no check; a null value is left out of the
            // serialised header.
            get {
                return this.usernameField;
            }
            set {
                this.usernameField = value;
            }
        }
        
        /// <remarks/>
        public string Password {
            get {
                return this.passwordField;
            }
            set {
                this.passwordField = value;
            }
        }
    }
    
    /// <remarks/>
    [global::System.SerializableAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlRootAttribute("DataServiceSchema")]
    public partial class DataServiceSchema : global::System.Data.DataSet {
        
        /// <summary>
        /// Sets only the DataSet's name, which becomes the XML root name, and adds no tables or
        /// relations here, so what it holds comes from data loaded into it.
        /// </summary>
        public DataServiceSchema() {
            this.DataSetName = "DataServiceSchema";
        }
    }
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class CheckDatabaseConnectionCompletedEventArgs : global::System.ComponentModel.AsyncCompletedEventArgs {
        
        /// <summary>
        /// The array of return values handed in by the caller; it is kept, not copied, and Result
        /// reads slot 0.
        /// </summary>
        private object[] results;
        
        /// <summary>
        /// Internal, so only code in this assembly builds these args; exception, cancelled and
        /// userState go to AsyncCompletedEventArgs, which exposes them as Error, Cancelled and
        /// UserState.
        /// </summary>
        internal CheckDatabaseConnectionCompletedEventArgs(object[] results, global::System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public bool Result {
            // RaiseExceptionIfNecessary throws TargetInvocationException wrapping Error when the
            // call failed, or InvalidOperationException when it was cancelled; so Result is only
            // reachable after a successful, uncancelled call.
            get {
                this.RaiseExceptionIfNecessary();
                // Unboxes slot 0 as bool; a null or a value of another type there throws instead
                // of giving false.
                return ((bool)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetIndexCompletedEventArgs : global::System.ComponentModel.AsyncCompletedEventArgs {
        
        /// <summary>
        /// Same layout as the class above: the raw result array, read through Result.
        /// </summary>
        private object[] results;
        
        internal GetIndexCompletedEventArgs(object[] results, global::System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public DataFileSet Result {
            // The error check runs on every read, so each read after a failure throws again rather
            // than caching anything.
            get {
                this.RaiseExceptionIfNecessary();
                // Returns the DataFileSet in slot 0 as is; every read gives the same instance, so
                // changes a handler makes to it are seen by later readers.
                return ((DataFileSet)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetIndexBZip2CompletedEventArgs : global::System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        /// <summary>
        /// Built like GetIndexCompletedEventArgs; only the class name differs, so handlers for both
        /// calls read a DataFileSet.
        /// </summary>
        internal GetIndexBZip2CompletedEventArgs(object[] results, global::System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public DataFileSet Result {
            get {
                this.RaiseExceptionIfNecessary();
                // A null in slot 0 comes back as null, since casting null to a reference type
                // succeeds; callers that walk its tables need a null check.
                return ((DataFileSet)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetIndexSynchronousCompletedEventArgs : global::System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        /// <summary>
        /// The synchronous variant's args carry the same result type; the completion still arrives
        /// through AsyncCompletedEventArgs, with Error and Cancelled set by whoever builds it.
        /// </summary>
        internal GetIndexSynchronousCompletedEventArgs(object[] results, global::System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public DataFileSet Result {
            get {
                this.RaiseExceptionIfNecessary();
                // An object of another type in slot 0 makes this cast throw InvalidCastException.
                return ((DataFileSet)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetIndexSynchronousBZip2CompletedEventArgs : global::System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetIndexSynchronousBZip2CompletedEventArgs(object[] results, global::System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public DataFileSet Result {
            // As for the others, Error outranks the result: a set Error throws here even if
            // results holds a value.
            get {
                this.RaiseExceptionIfNecessary();
                return ((DataFileSet)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetMostRecentFilesCompletedEventArgs : global::System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        /// <summary>
        /// userState passes through untouched, letting a handler match this completion to the
        /// request it started when several run at once.
        /// </summary>
        internal GetMostRecentFilesCompletedEventArgs(object[] results, global::System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public DataFileSet Result {
            get {
                this.RaiseExceptionIfNecessary();
                // Returns the DataFileSet from slot 0, as for the index calls.
                return ((DataFileSet)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetSchemaCompletedEventArgs : global::System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        /// <summary>
        /// Unlike the DataFileSet calls, this one yields a string array.
        /// </summary>
        internal GetSchemaCompletedEventArgs(object[] results, global::System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public string[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                // Casts slot 0 to string[]; a null gives null, an empty array stays empty, and any
                // other type throws.
                return ((string[])(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetSchemaBZip2CompletedEventArgs : global::System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        /// <summary>
        /// Same shape as GetSchemaCompletedEventArgs, again giving a string array.
        /// </summary>
        internal GetSchemaBZip2CompletedEventArgs(object[] results, global::System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public string[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                // Slot 0 is returned as the array object itself, so writing into its elements
                // changes what later reads see.
                return ((string[])(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class RefillCompletedEventArgs : global::System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        /// <summary>
        /// Refill's completion carries a DataServiceSchema rather than a DataFileSet.
        /// </summary>
        internal RefillCompletedEventArgs(object[] results, global::System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public DataServiceSchema Result {
            get {
                this.RaiseExceptionIfNecessary();
                // The cast needs a DataServiceSchema or a subclass in slot 0; a plain DataSet
                // there throws.
                return ((DataServiceSchema)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class VerifyFilesCompletedEventArgs : global::System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        /// <summary>
        /// VerifyFiles and its BZip2 form both complete with a DataFileSet, like GetIndex.
        /// </summary>
        internal VerifyFilesCompletedEventArgs(object[] results, global::System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public DataFileSet Result {
            get {
                this.RaiseExceptionIfNecessary();
                // Reaching this cast means no error and no cancellation were recorded; results
                // must still hold at least one element, or indexing throws.
                return ((DataFileSet)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class VerifyFilesBZip2CompletedEventArgs : global::System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        /// <summary>
        /// Holds the same three inputs as every other args class here, stored or passed to the base
        /// unchanged.
        /// </summary>
        internal VerifyFilesBZip2CompletedEventArgs(object[] results, global::System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public DataFileSet Result {
            get {
                this.RaiseExceptionIfNecessary();
                // Slot 0 cast to DataFileSet; only the first element of results is ever read.
                return ((DataFileSet)(this.results[0]));
            }
        }
    }
}

#pragma warning restore 1591
