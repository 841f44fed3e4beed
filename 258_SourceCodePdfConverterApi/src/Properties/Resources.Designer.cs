namespace SourceCode.PdfConverter.Api.Properties {
    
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
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("SourceCode.PdfConverter.Api.Properties.Resources", typeof(Resources).Assembly);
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
        ///   Looks up a localized string similar to The page could not be loaded: it was blocked by the network security rules, or its SSL certificate was not accepted..
        /// </summary>
        internal static string ErrorBlockedOrSsl {
            get {
                return ResourceManager.GetString("ErrorBlockedOrSsl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The page could not be loaded: its host name could not be resolved..
        /// </summary>
        internal static string ErrorNameNotResolved {
            get {
                return ResourceManager.GetString("ErrorNameNotResolved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The URL '{0}' is not a valid http or https address..
        /// </summary>
        internal static string InvalidUrl {
            get {
                return ResourceManager.GetString("InvalidUrl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No URL or HTML was specified..
        /// </summary>
        internal static string NoUrlOrHtmlSpecified {
            get {
                return ResourceManager.GetString("NoUrlOrHtmlSpecified", resourceCulture);
            }
        }
    }
}
