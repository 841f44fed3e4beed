namespace SourceCode.MigrationTool.Properties {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("SourceCode.MigrationTool.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string ButtonTextNewMigration {
            get {
                return ResourceManager.GetString("ButtonTextNewMigration", resourceCulture);
            }
        }
        
        internal static string ButtonTextNewScan {
            get {
                return ResourceManager.GetString("ButtonTextNewScan", resourceCulture);
            }
        }
        
        internal static string ButtonTextRestartMigration {
            get {
                return ResourceManager.GetString("ButtonTextRestartMigration", resourceCulture);
            }
        }
        
        internal static string ButtonTextRestartScan {
            get {
                return ResourceManager.GetString("ButtonTextRestartScan", resourceCulture);
            }
        }
        
        internal static string Label_LastMigrationText {
            get {
                return ResourceManager.GetString("Label_LastMigrationText", resourceCulture);
            }
        }
        
        internal static string Label_LastScanText {
            get {
                return ResourceManager.GetString("Label_LastScanText", resourceCulture);
            }
        }
        
        internal static string Label_PostMigration {
            get {
                return ResourceManager.GetString("Label_PostMigration", resourceCulture);
            }
        }
        
        internal static string Label_ScanResultMigration {
            get {
                return ResourceManager.GetString("Label_ScanResultMigration", resourceCulture);
            }
        }
    }
}
