namespace SourceCode.Workflow.DesignerFramework.Properties {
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

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("SourceCode.Workflow.DesignerFramework.Properties.Resources", typeof(Resources).Assembly);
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

        internal static string CannotAccessDocumentation {
            get {
                return ResourceManager.GetString("CannotAccessDocumentation", resourceCulture);
            }
        }

        internal static string CannotAccessDocumentationDetails {
            get {
                return ResourceManager.GetString("CannotAccessDocumentationDetails", resourceCulture);
            }
        }

        internal static string K2ErrorDefaultTitle {
            get {
                return ResourceManager.GetString("K2ErrorDefaultTitle", resourceCulture);
            }
        }

        internal static string MessageCancelWizard {
            get {
                return ResourceManager.GetString("MessageCancelWizard", resourceCulture);
            }
        }

        internal static string MessageError {
            get {
                return ResourceManager.GetString("MessageError", resourceCulture);
            }
        }

        internal static string MessageException {
            get {
                return ResourceManager.GetString("MessageException", resourceCulture);
            }
        }

        internal static string MessageWarning {
            get {
                return ResourceManager.GetString("MessageWarning", resourceCulture);
            }
        }
    }
}
