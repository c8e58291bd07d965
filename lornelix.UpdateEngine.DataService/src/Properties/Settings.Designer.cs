//------------------------------------------------------------------------------
// The data service updater's settings, in the style of the generated Settings class. They are
// application settings: a program's .config overrides the defaults in its applicationSettings section
// lornelix.UpdateEngine.DataService.Properties.Settings.
//------------------------------------------------------------------------------

namespace lornelix.UpdateEngine.DataService.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.4.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// The data service's address; the proxy's default Url, and the one server when DataServiceUrls is empty.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://www.dataservices.example/Services/Data/DataService.asmx")]
        public string UpdateEngine_DataService_DataServiceReference_DataService {
            get {
                return ((string)(this["UpdateEngine_DataService_DataServiceReference_DataService"]));
            }
        }
        
        /// <summary>
        /// The data services to ask, in order, separated by ';': each a URL, then the other addresses (aliases) of the same server, separated by '|'.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DataServiceUrls {
            get {
                return ((string)(this["DataServiceUrls"]));
            }
        }
        
        /// <summary>
        /// The data file types to download, separated by ';': each a type, '=', and the most files one index may list.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DataFileTypes {
            get {
                return ((string)(this["DataFileTypes"]));
            }
        }
        
        /// <summary>
        /// A server whose newest file is older than this sends the downloader on to the next server (zero: never).
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("01:00:00")]
        public global::System.TimeSpan CheckNextServerAfter {
            get {
                return ((global::System.TimeSpan)(this["CheckNextServerAfter"]));
            }
        }
        
        /// <summary>
        /// The least time between two index requests of a file type to one server.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00:00:30")]
        public global::System.TimeSpan MinimumCheckDelay {
            get {
                return ((global::System.TimeSpan)(this["MinimumCheckDelay"]));
            }
        }
        
        /// <summary>
        /// The time between two passes over the servers.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00:01:00")]
        public global::System.TimeSpan PassInterval {
            get {
                return ((global::System.TimeSpan)(this["PassInterval"]));
            }
        }
        
        /// <summary>
        /// How long an index or verify call may take.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00:01:40")]
        public global::System.TimeSpan IndexTimeout {
            get {
                return ((global::System.TimeSpan)(this["IndexTimeout"]));
            }
        }
        
        /// <summary>
        /// The most files of one host sent again for verification in one call.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public int VerifyLimit {
            get {
                return ((int)(this["VerifyLimit"]));
            }
        }
        
        /// <summary>
        /// Where the downloaders keep &lt;FileType&gt;.xml (empty: State under the common application data folder).
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string StateFolder {
            get {
                return ((string)(this["StateFolder"]));
            }
        }
        
        /// <summary>
        /// Where the files are downloaded to, one folder per file type (empty: Downloads under the common application data folder).
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DownloadFolder {
            get {
                return ((string)(this["DownloadFolder"]));
            }
        }
        
        /// <summary>
        /// Where files that fail to load are moved to (empty: Failed under the common application data folder).
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string FailedFolder {
            get {
                return ((string)(this["FailedFolder"]));
            }
        }
        
        /// <summary>
        /// The data access configuration (empty: DataAccessManagerConfig.xml beside the program).
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DataAccessConfigFile {
            get {
                return ((string)(this["DataAccessConfigFile"]));
            }
        }
        
        /// <summary>
        /// The data access settings (empty: DataAccessManagerSettings.xml in the common application data folder).
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DataAccessSettingsFile {
            get {
                return ((string)(this["DataAccessSettingsFile"]));
            }
        }
    }
}
