namespace SourceCode.Workflow.Management {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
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
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SourceCode.Workflow.Management.Resources", typeof(Resources).Assembly);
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
        ///   Looks up a localized string similar to The connection string has not been initialized..
        /// </summary>
        internal static string ex_ConnectionStringInit {
            get {
                return ResourceManager.GetString("ex_ConnectionStringInit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up the admin permission filter columns (Permissions/Xml/AdminFilters.xml).
        /// </summary>
        internal static string AdminFilters {
            get {
                return ResourceManager.GetString("AdminFilters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up the error log filter columns (Error/Xml/Filters.xml).
        /// </summary>
        internal static string ErrorFilters {
            get {
                return ResourceManager.GetString("ErrorFilters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up the process rights filter columns (Permissions/Xml/PermissionsFilters.xml).
        /// </summary>
        internal static string PermissionsFilters {
            get {
                return ResourceManager.GetString("PermissionsFilters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up the process instance filter columns (Process/Xml/ProcInsFilters.xml).
        /// </summary>
        internal static string ProcInsFilters {
            get {
                return ResourceManager.GetString("ProcInsFilters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up the process version filter columns (Process/Xml/ProcessFilters.xml).
        /// </summary>
        internal static string ProcessFilters {
            get {
                return ResourceManager.GetString("ProcessFilters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up the worklist filter columns (WorklistCriteria/Xml/Filters.xml).
        /// </summary>
        internal static string WorklistFilters {
            get {
                return ResourceManager.GetString("WorklistFilters", resourceCulture);
            }
        }
    }
}
