/*
 * Acts as a SOAP-over-HTTP client for a remote data service, exposing each of its thirteen web
 * operations in three forms: a blocking call, a Begin/End pair, and an event-based Async overload
 * with a matching Completed event. All three forms pass the operation name and an argument array
 * to the base protocol's Invoke, BeginInvoke or InvokeAsync. Four operations have a BZip2 twin
 * that differs only by its operation name and an extra SOAP extension attribute. The constructor
 * reads the endpoint from application settings, and the Url and UseDefaultCredentials overrides
 * share a flag, so default credentials are switched on automatically only for a localhost endpoint
 * on a high port and are switched off again when the URL moves away, unless the caller chose them.
 * Only SendFile carries the authentication SOAP header, while four operations send a username and
 * password in the message body.
 */
#pragma warning disable 1591

namespace lornelix.UpdateEngine.DataService.DataServiceReference {
    
    /// <summary>
    /// DebuggerStepThrough makes the debugger step over these members. WebServiceBinding names the
    /// SOAP binding, and every SoapDocumentMethod attribute below repeats the binding's namespace
    /// as its request and response namespace.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Web.Services.WebServiceBindingAttribute(Name="DataServiceSoap", Namespace="http://www.dataservices.example/Services/Data")]
    public class DataService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Each operation has one cached completion delegate. It is created by the first call to
        /// that operation's Async overload and reused by every later call. Each delegate points at
        /// the matching private On...OperationCompleted handler, and the other SendOrPostCallback
        /// fields below follow the same rule.
        /// </summary>
        private System.Threading.SendOrPostCallback GetIndexOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetIndexBZip2OperationCompleted;
        
        private System.Threading.SendOrPostCallback VerifyFilesOperationCompleted;
        
        private System.Threading.SendOrPostCallback VerifyFilesBZip2OperationCompleted;
        
        private System.Threading.SendOrPostCallback GetSchemaOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetSchemaBZip2OperationCompleted;
        
        /// <summary>
        /// Backing store for AuthenticationSoapHeaderValue. SendFile's SoapHeader attribute makes
        /// the base protocol read this value through the property when it builds that request, so
        /// set it before SendFile or its Begin or Async forms are called.
        /// </summary>
        private AuthenticationSoapHeader authenticationSoapHeaderValueField;
        
        private System.Threading.SendOrPostCallback SendFileOperationCompleted;
        
        private System.Threading.SendOrPostCallback RefillOperationCompleted;
        
        private System.Threading.SendOrPostCallback CleanDataServiceOperationCompleted;
        
        private System.Threading.SendOrPostCallback CheckDatabaseConnectionOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetMostRecentFilesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetIndexSynchronousOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetIndexSynchronousBZip2OperationCompleted;
        
        /// <summary>
        /// True once the default-credentials setting must not be overridden, either because a
        /// caller assigned UseDefaultCredentials or because the constructor found a non-local URL.
        /// It is false only while the constructor's automatic localhost choice is in force, and
        /// that is the only state in which the Url setter may turn default credentials back off.
        /// </summary>
        private bool useDefaultCredentialsSetExplicitly;

        /// <summary>
        /// Order matters in the local branch. Assigning through this.UseDefaultCredentials also
        /// sets the flag to true via the override below, so the flag is reset to false afterwards
        /// to record that the choice was automatic. The Url assignment runs before any URL has been
        /// assigned, so the setter's check on the old value finds nothing local and changes no
        /// credentials.
        /// </summary>
        public DataService() {
            // The endpoint is read from the application settings entry each time a client is
            // constructed, and any later change goes through the Url override below.
            this.Url = global::lornelix.UpdateEngine.DataService.Properties.Settings.Default.UpdateEngine_DataService_DataServiceReference_DataService;
            // A non-empty setting that is not an absolute URI makes the Uri constructor inside
            // IsLocalFileSystemWebService throw, so a bad setting fails construction.
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                // A remote endpoint leaves default credentials at the base default but marks that
                // choice as fixed, so later Url changes never touch it.
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <summary>
        /// Exposed as a property because SendFile's SoapHeader attribute refers to it by this name;
        /// renaming it would break that link.
        /// </summary>
        public AuthenticationSoapHeader AuthenticationSoapHeaderValue {
            get {
                return this.authenticationSoapHeaderValueField;
            }
            set {
                this.authenticationSoapHeaderValueField = value;
            }
        }
        
        /// <summary>
        /// Hides the base Url so that moving the endpoint can undo the constructor's automatic
        /// credential choice. Example: a client built with a localhost URL on port 8080 has the
        /// flag false and default credentials on, and setting a URL on another host then turns them
        /// off. Setting another localhost high-port URL, or any URL after UseDefaultCredentials was
        /// assigned, leaves the credentials as they are.
        /// </summary>
        public new string Url {
            get {
                return base.Url;
            }
            set {
                // Because of short-circuiting, the new value is checked only when the old URL was
                // local and the flag is false. A malformed new value can then throw here, before
                // base.Url is changed.
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    // Goes through base rather than this.UseDefaultCredentials so the flag stays
                    // false. Returning to a local URL later does not re-enable default
                    // credentials, because only the constructor ever turns them on automatically.
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        /// <summary>
        /// Any assignment, even of the current value, marks the choice as explicit, and after that
        /// the Url setter never changes it.
        /// </summary>
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <summary>
        /// Raised from OnGetIndexOperationCompleted only for calls started through GetIndexAsync;
        /// blocking and Begin/End calls never raise it. The other Completed events work the same
        /// way for their own operations.
        /// </summary>
        public event GetIndexCompletedEventHandler GetIndexCompleted;
        
        public event GetIndexBZip2CompletedEventHandler GetIndexBZip2Completed;
        
        public event VerifyFilesCompletedEventHandler VerifyFilesCompleted;
        
        public event VerifyFilesBZip2CompletedEventHandler VerifyFilesBZip2Completed;
        
        public event GetSchemaCompletedEventHandler GetSchemaCompleted;
        
        public event GetSchemaBZip2CompletedEventHandler GetSchemaBZip2Completed;
        
        /// <summary>
        /// SendFile returns nothing, so its handlers receive a plain AsyncCompletedEventArgs
        /// carrying only the error, the cancellation flag and the user state.
        /// CleanDataServiceCompleted below works the same way.
        /// </summary>
        public event SendFileCompletedEventHandler SendFileCompleted;
        
        public event RefillCompletedEventHandler RefillCompleted;
        
        public event CleanDataServiceCompletedEventHandler CleanDataServiceCompleted;
        
        public event CheckDatabaseConnectionCompletedEventHandler CheckDatabaseConnectionCompleted;
        
        public event GetMostRecentFilesCompletedEventHandler GetMostRecentFilesCompleted;
        
        public event GetIndexSynchronousCompletedEventHandler GetIndexSynchronousCompleted;
        
        public event GetIndexSynchronousBZip2CompletedEventHandler GetIndexSynchronousBZip2Completed;
        
        /// <summary>
        /// Blocks until the GetIndex response arrives. The base Invoke finds this method's SOAP
        /// attributes by the name passed to it, so that string must match the method name, and the
        /// argument array must list the parameters in signature order. A SOAP fault from the
        /// service is thrown here as an exception.
        /// </summary>
        [global::System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dataservices.example/Services/Data/GetIndex", RequestNamespace="http://www.dataservices.example/Services/Data", ResponseNamespace="http://www.dataservices.example/Services/Data", Use=global::System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=global::System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public DataFileSet GetIndex(DataFileTypeIndexRequest[] request, long LicenceID) {
            object[] results = this.Invoke("GetIndex", new object[] {
                        request,
                        LicenceID});
            // The wrapped response holds the return value as its first element, and the cast
            // expects a DataFileSet or null there.
            return ((DataFileSet)(results[0]));
        }
        
        /// <summary>
        /// Starts the same request without blocking, handing callback and asyncState to the base
        /// BeginInvoke. The returned IAsyncResult must later be passed to EndGetIndex to obtain the
        /// result or the error.
        /// </summary>
        public System.IAsyncResult BeginGetIndex(DataFileTypeIndexRequest[] request, long LicenceID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetIndex", new object[] {
                        request,
                        LicenceID}, callback, asyncState);
        }
        
        /// <summary>
        /// Waits if the call is still running, rethrows any failure from it, then unpacks the first
        /// result exactly as the blocking GetIndex does.
        /// </summary>
        public DataFileSet EndGetIndex(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((DataFileSet)(results[0]));
        }
        
        /// <summary>
        /// Same as the three-argument overload with a null userState.
        /// </summary>
        public void GetIndexAsync(DataFileTypeIndexRequest[] request, long LicenceID) {
            this.GetIndexAsync(request, LicenceID, null);
        }
        
        /// <summary>
        /// Event-based form: InvokeAsync returns at once and later calls the cached delegate with
        /// an InvokeCompletedEventArgs holding the results, error, cancellation flag and userState.
        /// The userState is also the key CancelAsync uses to pick this call.
        /// </summary>
        public void GetIndexAsync(DataFileTypeIndexRequest[] request, long LicenceID, object userState) {
            // The delegate is built once and reused, so repeated async calls do not allocate a new
            // one each time.
            if ((this.GetIndexOperationCompleted == null)) {
                this.GetIndexOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetIndexOperationCompleted);
            }
            this.InvokeAsync("GetIndex", new object[] {
                        request,
                        LicenceID}, this.GetIndexOperationCompleted, userState);
        }
        
        /// <summary>
        /// Runs when the asynchronous call finishes, posted through the synchronization context
        /// that was current when GetIndexAsync was called. With no subscriber, the result and any
        /// error are dropped silently.
        /// </summary>
        private void OnGetIndexOperationCompleted(object arg) {
            if ((this.GetIndexCompleted != null)) {
                // The base class always passes InvokeCompletedEventArgs to this callback, so the
                // cast relies on that contract.
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetIndexCompleted(this, new GetIndexCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Same parameters and result type as GetIndex, but sent as the GetIndexBZip2 operation and
        /// tagged with BZip2CompressionSoapExtensionAttribute(-1). Apart from the operation name
        /// and SOAP action, that attribute is the only difference between the two methods.
        /// </summary>
        [global::System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dataservices.example/Services/Data/GetIndexBZip2", RequestNamespace="http://www.dataservices.example/Services/Data", ResponseNamespace="http://www.dataservices.example/Services/Data", Use=global::System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=global::System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [global::LorneLix.Web.SoapExtensions.BZip2CompressionSoapExtensionAttribute(-1)]
        public DataFileSet GetIndexBZip2(DataFileTypeIndexRequest[] request, long LicenceID) {
            // The distinct operation name makes Invoke pick up this method's attributes, extension
            // attribute included, instead of GetIndex's.
            object[] results = this.Invoke("GetIndexBZip2", new object[] {
                        request,
                        LicenceID});
            return ((DataFileSet)(results[0]));
        }
        
        /// <summary>
        /// Non-blocking start of the BZip2 operation; pair it with EndGetIndexBZip2, not
        /// EndGetIndex.
        /// </summary>
        public System.IAsyncResult BeginGetIndexBZip2(DataFileTypeIndexRequest[] request, long LicenceID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetIndexBZip2", new object[] {
                        request,
                        LicenceID}, callback, asyncState);
        }
        
        /// <summary>
        /// Unpacks and rethrows in the same way as EndGetIndex.
        /// </summary>
        public DataFileSet EndGetIndexBZip2(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((DataFileSet)(results[0]));
        }
        
        /// <summary>
        /// Same as the three-argument overload with a null userState.
        /// </summary>
        public void GetIndexBZip2Async(DataFileTypeIndexRequest[] request, long LicenceID) {
            this.GetIndexBZip2Async(request, LicenceID, null);
        }
        
        /// <summary>
        /// Uses its own cached delegate and event, so GetIndexCompleted handlers are not told about
        /// this operation.
        /// </summary>
        public void GetIndexBZip2Async(DataFileTypeIndexRequest[] request, long LicenceID, object userState) {
            if ((this.GetIndexBZip2OperationCompleted == null)) {
                this.GetIndexBZip2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetIndexBZip2OperationCompleted);
            }
            this.InvokeAsync("GetIndexBZip2", new object[] {
                        request,
                        LicenceID}, this.GetIndexBZip2OperationCompleted, userState);
        }
        
        /// <summary>
        /// Drops the result when nobody subscribes to GetIndexBZip2Completed.
        /// </summary>
        private void OnGetIndexBZip2OperationCompleted(object arg) {
            if ((this.GetIndexBZip2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetIndexBZip2Completed(this, new GetIndexBZip2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Sends a whole DataFileSet instead of index requests and receives a DataFileSet back,
        /// with the licence identifier as the second body parameter.
        /// </summary>
        [global::System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dataservices.example/Services/Data/VerifyFiles", RequestNamespace="http://www.dataservices.example/Services/Data", ResponseNamespace="http://www.dataservices.example/Services/Data", Use=global::System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=global::System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public DataFileSet VerifyFiles(DataFileSet request, long LicenceID) {
            // The argument order (request, then LicenceID) must match the signature for the
            // wrapped request to be built correctly.
            object[] results = this.Invoke("VerifyFiles", new object[] {
                        request,
                        LicenceID});
            return ((DataFileSet)(results[0]));
        }
        
        /// <summary>
        /// Non-blocking start; the result is obtained through EndVerifyFiles.
        /// </summary>
        public System.IAsyncResult BeginVerifyFiles(DataFileSet request, long LicenceID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("VerifyFiles", new object[] {
                        request,
                        LicenceID}, callback, asyncState);
        }
        
        /// <summary>
        /// Rethrows any failure of the call before casting the first result.
        /// </summary>
        public DataFileSet EndVerifyFiles(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((DataFileSet)(results[0]));
        }
        
        /// <summary>
        /// Same as the three-argument overload with a null userState.
        /// </summary>
        public void VerifyFilesAsync(DataFileSet request, long LicenceID) {
            this.VerifyFilesAsync(request, LicenceID, null);
        }
        
        /// <summary>
        /// Caches the completion delegate on first use, then starts the call.
        /// </summary>
        public void VerifyFilesAsync(DataFileSet request, long LicenceID, object userState) {
            if ((this.VerifyFilesOperationCompleted == null)) {
                this.VerifyFilesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnVerifyFilesOperationCompleted);
            }
            this.InvokeAsync("VerifyFiles", new object[] {
                        request,
                        LicenceID}, this.VerifyFilesOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises VerifyFilesCompleted only when at least one handler is attached.
        /// </summary>
        private void OnVerifyFilesOperationCompleted(object arg) {
            if ((this.VerifyFilesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.VerifyFilesCompleted(this, new VerifyFilesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// The BZip2 twin of VerifyFiles: same arguments and result type, a different operation
        /// name, plus the BZip2 extension attribute.
        /// </summary>
        [global::System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dataservices.example/Services/Data/VerifyFilesBZip2", RequestNamespace="http://www.dataservices.example/Services/Data", ResponseNamespace="http://www.dataservices.example/Services/Data", Use=global::System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=global::System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [global::LorneLix.Web.SoapExtensions.BZip2CompressionSoapExtensionAttribute(-1)]
        public DataFileSet VerifyFilesBZip2(DataFileSet request, long LicenceID) {
            // The operation name must match the method name for Invoke to find this method's
            // attributes.
            object[] results = this.Invoke("VerifyFilesBZip2", new object[] {
                        request,
                        LicenceID});
            return ((DataFileSet)(results[0]));
        }
        
        /// <summary>
        /// Pair with EndVerifyFilesBZip2.
        /// </summary>
        public System.IAsyncResult BeginVerifyFilesBZip2(DataFileSet request, long LicenceID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("VerifyFilesBZip2", new object[] {
                        request,
                        LicenceID}, callback, asyncState);
        }
        
        /// <summary>
        /// Unpacks the first result as a DataFileSet.
        /// </summary>
        public DataFileSet EndVerifyFilesBZip2(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((DataFileSet)(results[0]));
        }
        
        /// <summary>
        /// Same as the three-argument overload with a null userState.
        /// </summary>
        public void VerifyFilesBZip2Async(DataFileSet request, long LicenceID) {
            this.VerifyFilesBZip2Async(request, LicenceID, null);
        }
        
        /// <summary>
        /// Uses the VerifyFilesBZip2 delegate and event, kept separate from the plain VerifyFiles
        /// ones.
        /// </summary>
        public void VerifyFilesBZip2Async(DataFileSet request, long LicenceID, object userState) {
            if ((this.VerifyFilesBZip2OperationCompleted == null)) {
                this.VerifyFilesBZip2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnVerifyFilesBZip2OperationCompleted);
            }
            this.InvokeAsync("VerifyFilesBZip2", new object[] {
                        request,
                        LicenceID}, this.VerifyFilesBZip2OperationCompleted, userState);
        }
        
        /// <summary>
        /// Forwards results, error, cancellation flag and userState unchanged into the typed event
        /// arguments.
        /// </summary>
        private void OnVerifyFilesBZip2OperationCompleted(object arg) {
            if ((this.VerifyFilesBZip2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.VerifyFilesBZip2Completed(this, new VerifyFilesBZip2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Sends an array of data file type identifiers plus the licence identifier and returns the
        /// string array the service replies with.
        /// </summary>
        [global::System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dataservices.example/Services/Data/GetSchema", RequestNamespace="http://www.dataservices.example/Services/Data", ResponseNamespace="http://www.dataservices.example/Services/Data", Use=global::System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=global::System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] GetSchema(string[] dataFileTypeIds, long LicenceID) {
            object[] results = this.Invoke("GetSchema", new object[] {
                        dataFileTypeIds,
                        LicenceID});
            // The first result is cast to string[], matching the declared return type.
            return ((string[])(results[0]));
        }
        
        /// <summary>
        /// Non-blocking start; finish it with EndGetSchema.
        /// </summary>
        public System.IAsyncResult BeginGetSchema(string[] dataFileTypeIds, long LicenceID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetSchema", new object[] {
                        dataFileTypeIds,
                        LicenceID}, callback, asyncState);
        }
        
        /// <summary>
        /// Rethrows any failure before casting the result.
        /// </summary>
        public string[] EndGetSchema(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
        
        /// <summary>
        /// Same as the three-argument overload with a null userState.
        /// </summary>
        public void GetSchemaAsync(string[] dataFileTypeIds, long LicenceID) {
            this.GetSchemaAsync(dataFileTypeIds, LicenceID, null);
        }
        
        /// <summary>
        /// Caches the GetSchema completion delegate, then starts the call.
        /// </summary>
        public void GetSchemaAsync(string[] dataFileTypeIds, long LicenceID, object userState) {
            if ((this.GetSchemaOperationCompleted == null)) {
                this.GetSchemaOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetSchemaOperationCompleted);
            }
            this.InvokeAsync("GetSchema", new object[] {
                        dataFileTypeIds,
                        LicenceID}, this.GetSchemaOperationCompleted, userState);
        }
        
        /// <summary>
        /// Without a GetSchemaCompleted subscriber, the result is discarded.
        /// </summary>
        private void OnGetSchemaOperationCompleted(object arg) {
            if ((this.GetSchemaCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetSchemaCompleted(this, new GetSchemaCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// The BZip2 twin of GetSchema, differing only in operation name and the extension
        /// attribute.
        /// </summary>
        [global::System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dataservices.example/Services/Data/GetSchemaBZip2", RequestNamespace="http://www.dataservices.example/Services/Data", ResponseNamespace="http://www.dataservices.example/Services/Data", Use=global::System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=global::System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [global::LorneLix.Web.SoapExtensions.BZip2CompressionSoapExtensionAttribute(-1)]
        public string[] GetSchemaBZip2(string[] dataFileTypeIds, long LicenceID) {
            // The operation name selects this method's attributes, including the extension
            // attribute.
            object[] results = this.Invoke("GetSchemaBZip2", new object[] {
                        dataFileTypeIds,
                        LicenceID});
            return ((string[])(results[0]));
        }
        
        /// <summary>
        /// Pair with EndGetSchemaBZip2.
        /// </summary>
        public System.IAsyncResult BeginGetSchemaBZip2(string[] dataFileTypeIds, long LicenceID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetSchemaBZip2", new object[] {
                        dataFileTypeIds,
                        LicenceID}, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the first result cast to string[].
        /// </summary>
        public string[] EndGetSchemaBZip2(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
        
        /// <summary>
        /// Same as the three-argument overload with a null userState.
        /// </summary>
        public void GetSchemaBZip2Async(string[] dataFileTypeIds, long LicenceID) {
            this.GetSchemaBZip2Async(dataFileTypeIds, LicenceID, null);
        }
        
        /// <summary>
        /// Uses its own cached delegate, separate from GetSchema's.
        /// </summary>
        public void GetSchemaBZip2Async(string[] dataFileTypeIds, long LicenceID, object userState) {
            if ((this.GetSchemaBZip2OperationCompleted == null)) {
                this.GetSchemaBZip2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetSchemaBZip2OperationCompleted);
            }
            this.InvokeAsync("GetSchemaBZip2", new object[] {
                        dataFileTypeIds,
                        LicenceID}, this.GetSchemaBZip2OperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises GetSchemaBZip2Completed only when it has subscribers.
        /// </summary>
        private void OnGetSchemaBZip2OperationCompleted(object arg) {
            if ((this.GetSchemaBZip2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetSchemaBZip2Completed(this, new GetSchemaBZip2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// SoapHeader names the AuthenticationSoapHeaderValue property, so Invoke reads it and adds
        /// its value as a SOAP header on this request; no other operation here sends that header.
        /// fileData travels as base64Binary text, which is about a third larger than the raw bytes:
        /// a 3,000-byte file becomes 4,000 characters.
        /// </summary>
        [global::System.Web.Services.Protocols.SoapHeaderAttribute("AuthenticationSoapHeaderValue")]
        [global::System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dataservices.example/Services/Data/SendFile", RequestNamespace="http://www.dataservices.example/Services/Data", ResponseNamespace="http://www.dataservices.example/Services/Data", Use=global::System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=global::System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void SendFile(string dataFileTypeId, string contentIdentifier, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] fileData, long ticksOffsetFromUtc) {
            // The four arguments must stay in signature order. No result is read: the call returns
            // when the response arrives and throws on a fault.
            this.Invoke("SendFile", new object[] {dataFileTypeId, contentIdentifier, fileData, ticksOffsetFromUtc});
        }
        
        /// <summary>
        /// Also attaches the authentication header, because the base class applies this method's
        /// SoapHeader attribute on the Begin path too.
        /// </summary>
        public System.IAsyncResult BeginSendFile(string dataFileTypeId, string contentIdentifier, byte[] fileData, long ticksOffsetFromUtc, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SendFile", new object[] {dataFileTypeId, contentIdentifier, fileData, ticksOffsetFromUtc}, callback, asyncState);
        }
        
        /// <summary>
        /// Returns nothing but must still be called to observe a failure of the call.
        /// </summary>
        public void EndSendFile(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <summary>
        /// Same as the five-argument overload with a null userState.
        /// </summary>
        public void SendFileAsync(string dataFileTypeId, string contentIdentifier, byte[] fileData, long ticksOffsetFromUtc) {
            this.SendFileAsync(dataFileTypeId, contentIdentifier, fileData, ticksOffsetFromUtc, null);
        }
        
        /// <summary>
        /// Caches the SendFile delegate, then starts the call with the same four-argument order as
        /// the blocking form.
        /// </summary>
        public void SendFileAsync(string dataFileTypeId, string contentIdentifier, byte[] fileData, long ticksOffsetFromUtc, object userState) {
            if ((this.SendFileOperationCompleted == null)) {
                this.SendFileOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendFileOperationCompleted);
            }
            this.InvokeAsync("SendFile", new object[] {
                        dataFileTypeId,
                        contentIdentifier,
                        fileData,
                        ticksOffsetFromUtc}, this.SendFileOperationCompleted, userState);
        }
        
        /// <summary>
        /// Uses AsyncCompletedEventArgs because a void operation has no results to pass on.
        /// </summary>
        private void OnSendFileOperationCompleted(object arg) {
            if ((this.SendFileCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SendFileCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Sends the username and password as ordinary body parameters rather than in the
        /// authentication header, and returns the DataServiceSchema from the reply.
        /// </summary>
        [global::System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dataservices.example/Services/Data/Refill", RequestNamespace="http://www.dataservices.example/Services/Data", ResponseNamespace="http://www.dataservices.example/Services/Data", Use=global::System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=global::System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public DataServiceSchema Refill(string username, string password) {
            // The argument order (username, then password) must match the signature.
            object[] results = this.Invoke("Refill", new object[] {
                        username,
                        password});
            return ((DataServiceSchema)(results[0]));
        }
        
        /// <summary>
        /// Non-blocking start; finish it with EndRefill.
        /// </summary>
        public System.IAsyncResult BeginRefill(string username, string password, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("Refill", new object[] {
                        username,
                        password}, callback, asyncState);
        }
        
        /// <summary>
        /// Rethrows any failure, then casts the first result to DataServiceSchema.
        /// </summary>
        public DataServiceSchema EndRefill(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((DataServiceSchema)(results[0]));
        }
        
        /// <summary>
        /// Same as the three-argument overload with a null userState.
        /// </summary>
        public void RefillAsync(string username, string password) {
            this.RefillAsync(username, password, null);
        }
        
        /// <summary>
        /// Caches the Refill delegate, then starts the call.
        /// </summary>
        public void RefillAsync(string username, string password, object userState) {
            if ((this.RefillOperationCompleted == null)) {
                this.RefillOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRefillOperationCompleted);
            }
            this.InvokeAsync("Refill", new object[] {
                        username,
                        password}, this.RefillOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises RefillCompleted only when handlers are attached.
        /// </summary>
        private void OnRefillOperationCompleted(object arg) {
            if ((this.RefillCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RefillCompleted(this, new RefillCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Sends credentials in the body like Refill but returns nothing; success means the
        /// response arrived without a fault.
        /// </summary>
        [global::System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dataservices.example/Services/Data/CleanDataService", RequestNamespace="http://www.dataservices.example/Services/Data", ResponseNamespace="http://www.dataservices.example/Services/Data", Use=global::System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=global::System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void CleanDataService(string username, string password) {
            this.Invoke("CleanDataService", new object[] {
                        username,
                        password});
        }
        
        /// <summary>
        /// Non-blocking start; finish it with EndCleanDataService.
        /// </summary>
        public System.IAsyncResult BeginCleanDataService(string username, string password, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("CleanDataService", new object[] {
                        username,
                        password}, callback, asyncState);
        }
        
        /// <summary>
        /// Returns nothing but rethrows any failure of the call.
        /// </summary>
        public void EndCleanDataService(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <summary>
        /// Same as the three-argument overload with a null userState.
        /// </summary>
        public void CleanDataServiceAsync(string username, string password) {
            this.CleanDataServiceAsync(username, password, null);
        }
        
        /// <summary>
        /// Caches the CleanDataService delegate, then starts the call.
        /// </summary>
        public void CleanDataServiceAsync(string username, string password, object userState) {
            if ((this.CleanDataServiceOperationCompleted == null)) {
                this.CleanDataServiceOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCleanDataServiceOperationCompleted);
            }
            this.InvokeAsync("CleanDataService", new object[] {
                        username,
                        password}, this.CleanDataServiceOperationCompleted, userState);
        }
        
        /// <summary>
        /// Uses AsyncCompletedEventArgs because this operation has no result.
        /// </summary>
        private void OnCleanDataServiceOperationCompleted(object arg) {
            if ((this.CleanDataServiceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CleanDataServiceCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Sends credentials in the body and returns the service's boolean answer.
        /// </summary>
        [global::System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dataservices.example/Services/Data/CheckDatabaseConnection", RequestNamespace="http://www.dataservices.example/Services/Data", ResponseNamespace="http://www.dataservices.example/Services/Data", Use=global::System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=global::System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool CheckDatabaseConnection(string username, string password) {
            object[] results = this.Invoke("CheckDatabaseConnection", new object[] {
                        username,
                        password});
            // The first result is unboxed to bool.
            return ((bool)(results[0]));
        }
        
        /// <summary>
        /// Non-blocking start; finish it with EndCheckDatabaseConnection.
        /// </summary>
        public System.IAsyncResult BeginCheckDatabaseConnection(string username, string password, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("CheckDatabaseConnection", new object[] {
                        username,
                        password}, callback, asyncState);
        }
        
        /// <summary>
        /// Unboxes the first result after EndInvoke has rethrown any failure.
        /// </summary>
        public bool EndCheckDatabaseConnection(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        /// <summary>
        /// Same as the three-argument overload with a null userState.
        /// </summary>
        public void CheckDatabaseConnectionAsync(string username, string password) {
            this.CheckDatabaseConnectionAsync(username, password, null);
        }
        
        /// <summary>
        /// Caches the CheckDatabaseConnection delegate, then starts the call.
        /// </summary>
        public void CheckDatabaseConnectionAsync(string username, string password, object userState) {
            if ((this.CheckDatabaseConnectionOperationCompleted == null)) {
                this.CheckDatabaseConnectionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCheckDatabaseConnectionOperationCompleted);
            }
            this.InvokeAsync("CheckDatabaseConnection", new object[] {
                        username,
                        password}, this.CheckDatabaseConnectionOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises CheckDatabaseConnectionCompleted only when handlers are attached.
        /// </summary>
        private void OnCheckDatabaseConnectionOperationCompleted(object arg) {
            if ((this.CheckDatabaseConnectionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CheckDatabaseConnectionCompleted(this, new CheckDatabaseConnectionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Sends credentials in the body and returns a DataFileSet, the same type the index
        /// operations return.
        /// </summary>
        [global::System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dataservices.example/Services/Data/GetMostRecentFiles", RequestNamespace="http://www.dataservices.example/Services/Data", ResponseNamespace="http://www.dataservices.example/Services/Data", Use=global::System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=global::System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public DataFileSet GetMostRecentFiles(string username, string password) {
            // The argument order (username, then password) must match the signature.
            object[] results = this.Invoke("GetMostRecentFiles", new object[] {
                        username,
                        password});
            return ((DataFileSet)(results[0]));
        }
        
        /// <summary>
        /// Non-blocking start; finish it with EndGetMostRecentFiles.
        /// </summary>
        public System.IAsyncResult BeginGetMostRecentFiles(string username, string password, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetMostRecentFiles", new object[] {
                        username,
                        password}, callback, asyncState);
        }
        
        /// <summary>
        /// Casts the first result to DataFileSet.
        /// </summary>
        public DataFileSet EndGetMostRecentFiles(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((DataFileSet)(results[0]));
        }
        
        /// <summary>
        /// Same as the three-argument overload with a null userState.
        /// </summary>
        public void GetMostRecentFilesAsync(string username, string password) {
            this.GetMostRecentFilesAsync(username, password, null);
        }
        
        /// <summary>
        /// Caches the GetMostRecentFiles delegate, then starts the call.
        /// </summary>
        public void GetMostRecentFilesAsync(string username, string password, object userState) {
            if ((this.GetMostRecentFilesOperationCompleted == null)) {
                this.GetMostRecentFilesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetMostRecentFilesOperationCompleted);
            }
            this.InvokeAsync("GetMostRecentFiles", new object[] {
                        username,
                        password}, this.GetMostRecentFilesOperationCompleted, userState);
        }
        
        /// <summary>
        /// Discards the result when nothing subscribes to GetMostRecentFilesCompleted.
        /// </summary>
        private void OnGetMostRecentFilesOperationCompleted(object arg) {
            if ((this.GetMostRecentFilesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetMostRecentFilesCompleted(this, new GetMostRecentFilesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// timeOut is sent to the service as a body parameter between request and LicenceID. It
        /// does not change this client's own Timeout property, so a long wait on the service side
        /// can still be cut off by the client timeout.
        /// </summary>
        [global::System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dataservices.example/Services/Data/GetIndexSynchronous", RequestNamespace="http://www.dataservices.example/Services/Data", ResponseNamespace="http://www.dataservices.example/Services/Data", Use=global::System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=global::System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public DataFileSet GetIndexSynchronous(DataFileTypeIndexRequest[] request, int timeOut, long LicenceID) {
            // The three arguments must keep the order request, timeOut, LicenceID, matching the
            // signature.
            object[] results = this.Invoke("GetIndexSynchronous", new object[] {
                        request,
                        timeOut,
                        LicenceID});
            return ((DataFileSet)(results[0]));
        }
        
        /// <summary>
        /// Non-blocking start with the same three arguments; finish it with EndGetIndexSynchronous.
        /// </summary>
        public System.IAsyncResult BeginGetIndexSynchronous(DataFileTypeIndexRequest[] request, int timeOut, long LicenceID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetIndexSynchronous", new object[] {
                        request,
                        timeOut,
                        LicenceID}, callback, asyncState);
        }
        
        /// <summary>
        /// Casts the first result to DataFileSet after rethrowing any failure.
        /// </summary>
        public DataFileSet EndGetIndexSynchronous(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((DataFileSet)(results[0]));
        }
        
        /// <summary>
        /// Same as the four-argument overload with a null userState.
        /// </summary>
        public void GetIndexSynchronousAsync(DataFileTypeIndexRequest[] request, int timeOut, long LicenceID) {
            this.GetIndexSynchronousAsync(request, timeOut, LicenceID, null);
        }
        
        /// <summary>
        /// Caches the GetIndexSynchronous delegate, then starts the call.
        /// </summary>
        public void GetIndexSynchronousAsync(DataFileTypeIndexRequest[] request, int timeOut, long LicenceID, object userState) {
            if ((this.GetIndexSynchronousOperationCompleted == null)) {
                this.GetIndexSynchronousOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetIndexSynchronousOperationCompleted);
            }
            this.InvokeAsync("GetIndexSynchronous", new object[] {
                        request,
                        timeOut,
                        LicenceID}, this.GetIndexSynchronousOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises GetIndexSynchronousCompleted only when it has subscribers.
        /// </summary>
        private void OnGetIndexSynchronousOperationCompleted(object arg) {
            if ((this.GetIndexSynchronousCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetIndexSynchronousCompleted(this, new GetIndexSynchronousCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// The BZip2 twin of GetIndexSynchronous, with the same three parameters, a different
        /// operation name and the extension attribute.
        /// </summary>
        [global::System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dataservices.example/Services/Data/GetIndexSynchronousBZip2", RequestNamespace="http://www.dataservices.example/Services/Data", ResponseNamespace="http://www.dataservices.example/Services/Data", Use=global::System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=global::System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [global::LorneLix.Web.SoapExtensions.BZip2CompressionSoapExtensionAttribute(-1)]
        public DataFileSet GetIndexSynchronousBZip2(DataFileTypeIndexRequest[] request, int timeOut, long LicenceID) {
            // The operation name selects this method's attributes, including the extension
            // attribute.
            object[] results = this.Invoke("GetIndexSynchronousBZip2", new object[] {
                        request,
                        timeOut,
                        LicenceID});
            return ((DataFileSet)(results[0]));
        }
        
        /// <summary>
        /// Pair with EndGetIndexSynchronousBZip2.
        /// </summary>
        public System.IAsyncResult BeginGetIndexSynchronousBZip2(DataFileTypeIndexRequest[] request, int timeOut, long LicenceID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetIndexSynchronousBZip2", new object[] {
                        request,
                        timeOut,
                        LicenceID}, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the first result as a DataFileSet.
        /// </summary>
        public DataFileSet EndGetIndexSynchronousBZip2(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((DataFileSet)(results[0]));
        }
        
        /// <summary>
        /// Same as the four-argument overload with a null userState.
        /// </summary>
        public void GetIndexSynchronousBZip2Async(DataFileTypeIndexRequest[] request, int timeOut, long LicenceID) {
            this.GetIndexSynchronousBZip2Async(request, timeOut, LicenceID, null);
        }
        
        /// <summary>
        /// Uses its own cached delegate, separate from GetIndexSynchronous's.
        /// </summary>
        public void GetIndexSynchronousBZip2Async(DataFileTypeIndexRequest[] request, int timeOut, long LicenceID, object userState) {
            if ((this.GetIndexSynchronousBZip2OperationCompleted == null)) {
                this.GetIndexSynchronousBZip2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetIndexSynchronousBZip2OperationCompleted);
            }
            this.InvokeAsync("GetIndexSynchronousBZip2", new object[] {
                        request,
                        timeOut,
                        LicenceID}, this.GetIndexSynchronousBZip2OperationCompleted, userState);
        }
        
        /// <summary>
        /// Forwards results, error, cancellation flag and userState unchanged into the typed event
        /// arguments.
        /// </summary>
        private void OnGetIndexSynchronousBZip2OperationCompleted(object arg) {
            if ((this.GetIndexSynchronousBZip2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetIndexSynchronousBZip2Completed(this, new GetIndexSynchronousBZip2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Hides the base method only to forward to it. It cancels the pending Async-overload call
        /// whose userState matches the argument, and that call's Completed event then reports it as
        /// cancelled.
        /// </summary>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            // A null or empty URL counts as non-local, which keeps the Url setter's check on an
            // unset old URL from changing credentials.
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            // Throws UriFormatException for a relative or malformed string. No caller catches it,
            // so construction or the Url assignment fails.
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
}

#pragma warning restore 1591
