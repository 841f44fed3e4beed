#pragma warning disable 1591

namespace SourceCode.WebDesigner.Deployment {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("SourceCode.WebDesigner.Deployment.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static string ex_ConfigurationException_inlineFunctionDetails_notfound {
            get {
                return ResourceManager.GetString("ex_ConfigurationException_inlineFunctionDetails_notfound", resourceCulture);
            }
        }
        
        internal static string ErrorEventMicroUnreachable {
            get {
                return ResourceManager.GetString("ErrorEventMicroUnreachable", resourceCulture);
            }
        }
        
        internal static string Invalid_Workflow_Name {
            get {
                return ResourceManager.GetString("Invalid_Workflow_Name", resourceCulture);
            }
        }
        
        internal static string GetLatestProcess_ProcessInfo_Invalid {
            get {
                return ResourceManager.GetString("GetLatestProcess_ProcessInfo_Invalid", resourceCulture);
            }
        }
    }
}
