namespace SourceCode.Categories.Client {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ExceptionMessages {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("SourceCode.Categories.Client.ExceptionMessages", typeof(ExceptionMessages).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The data type is not a valid CategoryServer.dataType name..
        /// </summary>
        internal static string InvalidDataTypeException {
            get {
                return ResourceManager.GetString("InvalidDataTypeException");
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The category data must be a number or a GUID..
        /// </summary>
        internal static string InvalidFormatException {
            get {
                return ResourceManager.GetString("InvalidFormatException");
            }
        }
    }
}
