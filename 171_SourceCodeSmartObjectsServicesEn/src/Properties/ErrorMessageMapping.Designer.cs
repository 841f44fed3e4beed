namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ErrorMessageMapping {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ErrorMessageMapping() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Properties.ErrorMessageMapping", typeof(ErrorMessageMapping).Assembly);
                    resourceMan = temp;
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
        
        /// <summary>
        ///   Looks up a localized string similar to Path is required.
        /// </summary>
        internal static string FromMove500 {
            get {
                return ResourceManager.GetString("FromMove500", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A file with that Name already exists.  Specify a new name or set Overwrite to true..
        /// </summary>
        internal static string FromUpload409 {
            get {
                return ResourceManager.GetString("FromUpload409", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Source and Destination objects must be the same.
        /// </summary>
        internal static string ToMove500 {
            get {
                return ResourceManager.GetString("ToMove500", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to File Size and Source Content do not match.
        /// </summary>
        internal static string ToUpload409 {
            get {
                return ResourceManager.GetString("ToUpload409", resourceCulture);
            }
        }
    }
}
