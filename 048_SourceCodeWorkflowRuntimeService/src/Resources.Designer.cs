namespace SourceCode.Workflow.RuntimeServices.Functions {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SourceCode.Workflow.RuntimeServices.Functions.Resources", typeof(Resources).Assembly);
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
        internal static string assemblyK2SPFunctions {
            get {
                return ResourceManager.GetString("assemblyK2SPFunctions", resourceCulture);
            }
        }
        internal static string classK2SPFunctions {
            get {
                return ResourceManager.GetString("classK2SPFunctions", resourceCulture);
            }
        }
        internal static string eventLogSourceEventsIntegration {
            get {
                return ResourceManager.GetString("eventLogSourceEventsIntegration", resourceCulture);
            }
        }
        internal static string eventLogSourceFormsGeneration {
            get {
                return ResourceManager.GetString("eventLogSourceFormsGeneration", resourceCulture);
            }
        }
        internal static string eventLogSourceWorkflowIntegration {
            get {
                return ResourceManager.GetString("eventLogSourceWorkflowIntegration", resourceCulture);
            }
        }
        internal static string warningBinaryFieldNotDisplayed {
            get {
                return ResourceManager.GetString("warningBinaryFieldNotDisplayed", resourceCulture);
            }
        }
        internal static string warningFolioNotSet {
            get {
                return ResourceManager.GetString("warningFolioNotSet", resourceCulture);
            }
        }
    }
}
