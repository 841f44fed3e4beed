namespace SourceCode.Authorization.Filters {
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
                    resourceMan = new global::System.Resources.ResourceManager("SourceCode.Authorization.Filters.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The rights filter must reference a column that represent a Boolean value..
        /// </summary>
        internal static string ErrorBooleanExpressionExpected {
            get {
                return ResourceManager.GetString("ErrorBooleanExpressionExpected");
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The rights filter must reference a column that represent a numeric value..
        /// </summary>
        internal static string ErrorNumberExpressionExpected {
            get {
                return ResourceManager.GetString("ErrorNumberExpressionExpected");
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The rights filter must have left and right which represent the same type of value..
        /// </summary>
        internal static string ErrorSameExpressionTypeExpected {
            get {
                return ResourceManager.GetString("ErrorSameExpressionTypeExpected");
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The rights filter must reference a column that represent a text value..
        /// </summary>
        internal static string ErrorTextExpressionExpected {
            get {
                return ResourceManager.GetString("ErrorTextExpressionExpected");
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The rights filter at an unexpected point..
        /// </summary>
        internal static string ErrorWrongExpressionType {
            get {
                return ResourceManager.GetString("ErrorWrongExpressionType");
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The rights filter has an invalid number of operands..
        /// </summary>
        internal static string ErrorWrongNumberOfOperands {
            get {
                return ResourceManager.GetString("ErrorWrongNumberOfOperands");
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The class ID cannot be empty..
        /// </summary>
        internal static string InvalidClassID {
            get {
                return ResourceManager.GetString("InvalidClassID");
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The object ID cannot be empty..
        /// </summary>
        internal static string InvalidObjectID {
            get {
                return ResourceManager.GetString("InvalidObjectID");
            }
        }
    }
}
