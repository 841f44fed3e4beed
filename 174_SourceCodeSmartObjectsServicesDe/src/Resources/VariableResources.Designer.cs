namespace SourceCode.SmartObjects.Services.Deployment {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class VariableResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal VariableResources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("SourceCode.SmartObjects.Services.Deployment.Resources.VariableResources", typeof(VariableResources).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Variable type is not valid.
        /// </summary>
        internal static string InvalidVariableType {
            get {
                return ResourceManager.GetString("InvalidVariableType", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No variable was selected.
        /// </summary>
        internal static string NoVariableSelectedError {
            get {
                return ResourceManager.GetString("NoVariableSelectedError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Should the variable be deleted even if it is used by other properties.
        /// </summary>
        internal static string ParamDeleteForceDelete {
            get {
                return ResourceManager.GetString("ParamDeleteForceDelete", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to A variable named {0} already exists.
        /// </summary>
        internal static string VariableAlreadyExistsError {
            get {
                return ResourceManager.GetString("VariableAlreadyExistsError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Variable {0} does not exist.
        /// </summary>
        internal static string VariableDoesNotExistError {
            get {
                return ResourceManager.GetString("VariableDoesNotExistError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Variable does not hold a value.
        /// </summary>
        internal static string VariableNotValueTypeError {
            get {
                return ResourceManager.GetString("VariableNotValueTypeError", resourceCulture);
            }
        }
    }
}
