namespace Vellavia.DuplicateDetectionPlus.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.4.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://webservices.vendor.example/validatecrmconnection.asmx")]
        public string Vellavia_DuplicateDetectionPlus_ValidateCrmConnectionWS_ValidateCrmConnection {
            get {
                return ((string)(this["Vellavia_DuplicateDetectionPlus_ValidateCrmConnectionWS_ValidateCrmConnection"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://webservices.vendor.example/postcoder.asmx")]
        public string Vellavia_DuplicateDetectionPlus_PostcoderWS_Postcoder {
            get {
                return ((string)(this["Vellavia_DuplicateDetectionPlus_PostcoderWS_Postcoder"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://webservices.vendor.example/useradmin.asmx")]
        public string Vellavia_DuplicateDetectionPlus_UserAdminWS_UserAdmin {
            get {
                return ((string)(this["Vellavia_DuplicateDetectionPlus_UserAdminWS_UserAdmin"]));
            }
        }
    }
}
