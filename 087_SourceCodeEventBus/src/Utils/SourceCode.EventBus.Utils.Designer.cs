namespace SourceCode.EventBus.Utils {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class SourceCode_EventBus_Utils {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal SourceCode_EventBus_Utils() {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("SourceCode.EventBus.Utils.SourceCode.EventBus.Utils", typeof(SourceCode_EventBus_Utils).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string ConfigSettingNotFound {
            get {
                return ResourceManager.GetString("ConfigSettingNotFound", resourceCulture);
            }
        }

        internal static string UnableToLoadAssembly {
            get {
                return ResourceManager.GetString("UnableToLoadAssembly", resourceCulture);
            }
        }

        internal static string UnableToLoadMethod {
            get {
                return ResourceManager.GetString("UnableToLoadMethod", resourceCulture);
            }
        }

        internal static string UnableToLoadMethods {
            get {
                return ResourceManager.GetString("UnableToLoadMethods", resourceCulture);
            }
        }

        internal static string UnableToLoadType {
            get {
                return ResourceManager.GetString("UnableToLoadType", resourceCulture);
            }
        }
    }
}
