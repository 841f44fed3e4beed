namespace SourceCode.Workflow.Design.References.Resources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SourceCode.Workflow.Design.References.Resources.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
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
        
        /// <summary>
        ///   Looks up a localized string similar to A destination user of the workflow context can't be passed to a reference event of an activity planned per destination..
        /// </summary>
        internal static string ErrorIncorrectAction {
            get {
                return ResourceManager.GetString("ErrorIncorrectAction", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The assembly '{0}' is not a reference of the process..
        /// </summary>
        internal static string String_Assembly_error_part1 {
            get {
                return ResourceManager.GetString("String_Assembly_error_part1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The type of a call could not be found in the assembly '{0}'..
        /// </summary>
        internal static string String_Assembly_Error_Part2 {
            get {
                return ResourceManager.GetString("String_Assembly_Error_Part2", resourceCulture);
            }
        }
    }
}
