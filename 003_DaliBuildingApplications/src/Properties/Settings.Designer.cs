namespace DaliBuilding.Applications.Properties {
    
    
    /// <summary>
    ///   The settings the program reads. The update check is off by default: the update server is
    ///   asked only when CheckForUpdateOnStartup is set (in the program's app.config), at the
    ///   artifact definition file VersionArtifactUri names.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool CheckForUpdateOnStartup {
            get {
                return ((bool)(this["CheckForUpdateOnStartup"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string VersionArtifactUri {
            get {
                return ((string)(this["VersionArtifactUri"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Flash")]
        public global::Lorsalix.App.Common.DeviceIndentification IdentificationMethod {
            get {
                return ((global::Lorsalix.App.Common.DeviceIndentification)(this["IdentificationMethod"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Flash")]
        public global::Lorsalix.App.Common.DeviceIndentification EnhancedIdentificationMethod {
            get {
                return ((global::Lorsalix.App.Common.DeviceIndentification)(this["EnhancedIdentificationMethod"]));
            }
        }
    }
}
