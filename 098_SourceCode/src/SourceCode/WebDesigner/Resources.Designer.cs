namespace SourceCode.WebDesigner {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal Resources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("SourceCode.WebDesigner.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture { get; set; }
        
        internal static string ActionDescription => ResourceManager.GetString("ActionDescription", Culture);
        
        internal static string ActionName => ResourceManager.GetString("ActionName", Culture);
        
        internal static string Assembly => ResourceManager.GetString("Assembly", Culture);
        
        internal static string Class => ResourceManager.GetString("Class", Culture);
        
        internal static string CreateObjectError => ResourceManager.GetString("CreateObjectError", Culture);
        
        internal static string EnvironmentDoesNotExist => ResourceManager.GetString("EnvironmentDoesNotExist", Culture);
        
        internal static string EnvironmentFieldDoesNotExist => ResourceManager.GetString("EnvironmentFieldDoesNotExist", Culture);
        
        internal static string GetPropertyError => ResourceManager.GetString("GetPropertyError", Culture);
        
        internal static string InvalidDynamicItemType => ResourceManager.GetString("InvalidDynamicItemType", Culture);
        
        internal static string Method => ResourceManager.GetString("Method", Culture);
    }
}
