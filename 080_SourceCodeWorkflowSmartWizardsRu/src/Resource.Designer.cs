namespace SourceCode.Workflow.SmartWizards.Runtime {
    using System;

    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resource {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resource() {
        }

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("SourceCode.Workflow.SmartWizards.Runtime.Resource", typeof(Resource).Assembly);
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

        internal static string ItemReferenceNotFoundException {
            get {
                return ResourceManager.GetString("ItemReferenceNotFoundException", resourceCulture);
            }
        }

        internal static string MissingMethodException {
            get {
                return ResourceManager.GetString("MissingMethodException", resourceCulture);
            }
        }

        internal static string NothingToExecuteWarning {
            get {
                return ResourceManager.GetString("NothingToExecuteWarning", resourceCulture);
            }
        }

        internal static string PropertyNotFoundError {
            get {
                return ResourceManager.GetString("PropertyNotFoundError", resourceCulture);
            }
        }
    }
}
