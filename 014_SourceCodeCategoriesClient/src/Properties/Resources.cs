namespace SourceCode.Categories.Client.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("SourceCode.Categories.Client.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The item '{0}' was not found in the collection..
        /// </summary>
        internal static string errorItemNotFoundInCollection {
            get {
                return ResourceManager.GetString("errorItemNotFoundInCollection");
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The root category cannot be deleted..
        /// </summary>
        internal static string errorCannotDeleteRootCat {
            get {
                return ResourceManager.GetString("errorCannotDeleteRootCat");
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The categories belong to more than one category manager..
        /// </summary>
        internal static string errorMoreThanOneCatMgr {
            get {
                return ResourceManager.GetString("errorMoreThanOneCatMgr");
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to All the categories must belong to the same category system..
        /// </summary>
        internal static string errorOneCatOnly {
            get {
                return ResourceManager.GetString("errorOneCatOnly");
            }
        }
    }
}
