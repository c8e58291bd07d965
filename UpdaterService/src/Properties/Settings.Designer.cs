namespace LorneLix.Services.UpdateEngine.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.5.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool CompressLogFiles {
            get {
                return ((bool)(this["CompressLogFiles"]));
            }
        }

        public int ServiceRemotingPort {
            get {
                return 9001;
            }
        }
        
        public string ServiceName {
            get {
                return "ez2updateAustraliaService";
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("www.lornelix.com")]
        public string Url {
            get {
                return ((string)(this["Url"]));
            }
        }

        /// <summary>
        /// The address of the engine that the service publishes over Remoting (SetupRemoting).
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("tcp://localhost:9001/UpdateEngineController.rem")]
        public string ServiceRemotingLocation {
            get {
                return ((string)(this["ServiceRemotingLocation"]));
            }
        }

        /// <summary>
        /// The programs' icon, a blank placeholder embedded in this assembly.
        /// </summary>
        public global::System.Drawing.Icon ApplicationIcon {
            get {
                return new global::System.Drawing.Icon(typeof(Settings).Assembly.GetManifestResourceStream("LorneLix.Services.UpdateEngine.ApplicationIcon.ico"));
            }
        }
    }
}
