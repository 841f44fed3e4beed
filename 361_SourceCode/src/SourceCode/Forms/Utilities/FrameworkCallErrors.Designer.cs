namespace SourceCode.Forms.Utilities {
    /// <summary>
    ///   The error texts of the framework call handler (FrameworkCall), which it sends back in its AJAX errors.
    /// </summary>
    internal class FrameworkCallErrors {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal FrameworkCallErrors() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("SourceCode.Forms.Utilities.FrameworkCallErrors", typeof(FrameworkCallErrors).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static string AcceptTypesNotSupported => ResourceManager.GetString("AcceptTypesNotSupported");
        
        internal static string ContentTypeNotSupported => ResourceManager.GetString("ContentTypeNotSupported");
        
        internal static string MethodNotFound => ResourceManager.GetString("MethodNotFound");
        
        internal static string MissingParameters => ResourceManager.GetString("MissingParameters");
        
        internal static string NotMethodForContentTypes => ResourceManager.GetString("NotMethodForContentTypes");
    }
}
