namespace SourceCode.Apps.Catalog {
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
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SourceCode.Apps.Catalog.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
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
        ///   Looks up a localized string similar to The client cannot be null..
        /// </summary>
        internal static string ArgClientNotNull {
            get {
                return ResourceManager.GetString("ArgClientNotNull", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The response data cannot be null..
        /// </summary>
        internal static string ArgResponseDataNotNull {
            get {
                return ResourceManager.GetString("ArgResponseDataNotNull", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The response cannot be null..
        /// </summary>
        internal static string ArgResponseNotNull {
            get {
                return ResourceManager.GetString("ArgResponseNotNull", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The data cannot be null..
        /// </summary>
        internal static string ArgDataNotNull {
            get {
                return ResourceManager.GetString("ArgDataNotNull", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The {0} list is invalid because it contains one or more null items..
        /// </summary>
        internal static string DelegatingHandlerArrayContainsNullItem {
            get {
                return ResourceManager.GetString("DelegatingHandlerArrayContainsNullItem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The {0} list is invalid because the property '{1}' of '{2}' is not null..
        /// </summary>
        internal static string DelegatingHandlerArrayHasNonNullInnerHandler {
            get {
                return ResourceManager.GetString("DelegatingHandlerArrayHasNonNullInnerHandler", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The app package for {0} was not found..
        /// </summary>
        internal static string ErrorAcceleratorFileNotFound {
            get {
                return ResourceManager.GetString("ErrorAcceleratorFileNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The certificate was not found. Thumbprint: .
        /// </summary>
        internal static string ExceptionCertNotFound {
            get {
                return ResourceManager.GetString("ExceptionCertNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Finding certificate with thumbprint: .
        /// </summary>
        internal static string TraceFindCert {
            get {
                return ResourceManager.GetString("TraceFindCert", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Retrieving certificate.
        /// </summary>
        internal static string TraceRetrieveCert {
            get {
                return ResourceManager.GetString("TraceRetrieveCert", resourceCulture);
            }
        }
    }
}
