namespace SourceCode.SharePoint15.Client.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://spadmin.example:44544/_vti_adm/admin.asmx")]
        public string SourceCode_SharePoint15_Client_AdminService_Admin {
            get {
                return ((string)(this["SourceCode_SharePoint15_Client_AdminService_Admin"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://spdev.example/_vti_bin/lists.asmx")]
        public string SourceCode_SharePoint15_Client_ListsService_Lists {
            get {
                return ((string)(this["SourceCode_SharePoint15_Client_ListsService_Lists"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://portal.example/_vti_bin/TaxonomyClientService.asmx")]
        public string SourceCode_SharePoint15_Client_TaxonomyClientService_Taxonomy_x0020_web_x0020_service {
            get {
                return ((string)(this["SourceCode_SharePoint15_Client_TaxonomyClientService_Taxonomy_x0020_web_x0020_s" +
                        "ervice"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://portal.example/_vti_bin/copy.asmx")]
        public string SourceCode_SharePoint15_Client_CopyService_Copy {
            get {
                return ((string)(this["SourceCode_SharePoint15_Client_CopyService_Copy"]));
            }
        }
    }
}
