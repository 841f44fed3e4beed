namespace SourceCode.Authorization.Client {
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
                    resourceMan = new global::System.Resources.ResourceManager("SourceCode.Authorization.Client.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The value cannot be null..
        /// </summary>
        internal static string ErrorArgumentNull {
            get {
                return ResourceManager.GetString("ErrorArgumentNull");
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The connection is not authenticated..
        /// </summary>
        internal static string ErrorConnectionNotAuthenticated {
            get {
                return ResourceManager.GetString("ErrorConnectionNotAuthenticated");
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The connection is not connected..
        /// </summary>
        internal static string ErrorConnectionNotConnected {
            get {
                return ResourceManager.GetString("ErrorConnectionNotConnected");
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The connection has not been created; call CreateConnection first..
        /// </summary>
        internal static string ErrorConnectionNotInitialized {
            get {
                return ResourceManager.GetString("ErrorConnectionNotInitialized");
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cannot access a disposed object: {0}..
        /// </summary>
        internal static string ErrorObjectDisposed {
            get {
                return ResourceManager.GetString("ErrorObjectDisposed");
            }
        }
    }
}
