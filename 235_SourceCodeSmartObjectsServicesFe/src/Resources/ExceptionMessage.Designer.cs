namespace SourceCode.SmartObjects.Services.FeatureSettings.Resources {
    using System;


    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ExceptionMessage {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ExceptionMessage() {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SourceCode.SmartObjects.Services.FeatureSettings.Resources.ExceptionMessage", typeof(ExceptionMessage).Assembly);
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
        ///   Looks up a localized string similar to The Feature Settings service could not be described..
        /// </summary>
        internal static string DescribeSchemaGenericException {
            get {
                return ResourceManager.GetString("DescribeSchemaGenericException", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The dependency container of the Feature Settings broker is not set up..
        /// </summary>
        internal static string DiContainerNotSetup {
            get {
                return ResourceManager.GetString("DiContainerNotSetup", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The service object {0} has no method {1}..
        /// </summary>
        internal static string MethodNotFoundException {
            get {
                return ResourceManager.GetString("MethodNotFoundException", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The Feature Settings broker is not configured correctly..
        /// </summary>
        internal static string MisconfiguredBrokerException {
            get {
                return ResourceManager.GetString("MisconfiguredBrokerException", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The service instance {0} was not found..
        /// </summary>
        internal static string ServiceInstanceNotFoundException {
            get {
                return ResourceManager.GetString("ServiceInstanceNotFoundException", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The service type {0} was not found..
        /// </summary>
        internal static string ServiceTypeNotFoundException {
            get {
                return ResourceManager.GetString("ServiceTypeNotFoundException", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No SmartObject definitions were found to import..
        /// </summary>
        internal static string SmartObjectDefinitionsNotFoundException {
            get {
                return ResourceManager.GetString("SmartObjectDefinitionsNotFoundException", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No imported SmartObjects were found to publish..
        /// </summary>
        internal static string SmartObjectImportsNotFoundException {
            get {
                return ResourceManager.GetString("SmartObjectImportsNotFoundException", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No enabled user was found with the email {0}..
        /// </summary>
        internal static string UserLookupFailed {
            get {
                return ResourceManager.GetString("UserLookupFailed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The user found for {0} ({1}) has no fully qualified name or email..
        /// </summary>
        internal static string UserLookupInvalid {
            get {
                return ResourceManager.GetString("UserLookupInvalid", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Only an administrator can run this method..
        /// </summary>
        internal static string UserNotAnAdminForExecute {
            get {
                return ResourceManager.GetString("UserNotAnAdminForExecute", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The current user is not an administrator..
        /// </summary>
        internal static string UserNotAnAdministratorError {
            get {
                return ResourceManager.GetString("UserNotAnAdministratorError", resourceCulture);
            }
        }
    }
}
