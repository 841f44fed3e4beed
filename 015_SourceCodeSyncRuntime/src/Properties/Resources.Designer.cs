namespace SourceCode.Sync.Runtime.Properties
{
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("SourceCode.Sync.Runtime.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The provider '{0}' is not supported; the supported providers are {1}..
        /// </summary>
        internal static string error_BadgerSyncService_NotSupportedProvider
        {
            get
            {
                return ResourceManager.GetString("error_BadgerSyncService_NotSupportedProvider", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The database connection string was not found in the configuration..
        /// </summary>
        internal static string error_ConnectionStringNotFound
        {
            get
            {
                return ResourceManager.GetString("error_ConnectionStringNotFound", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The database connection string is empty or has no user name and password..
        /// </summary>
        internal static string error_DatabaseConfiguration
        {
            get
            {
                return ResourceManager.GetString("error_DatabaseConfiguration", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The environment has no configuration on the gateway..
        /// </summary>
        internal static string error_EnvironmentNotConfigured
        {
            get
            {
                return ResourceManager.GetString("error_EnvironmentNotConfigured", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The cloud configuration is missing a required value..
        /// </summary>
        internal static string error_InvalidConfiguration
        {
            get
            {
                return ResourceManager.GetString("error_InvalidConfiguration", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The provider instance '{0}' was not found..
        /// </summary>
        internal static string error_ProviderInstanceNotFound
        {
            get
            {
                return ResourceManager.GetString("error_ProviderInstanceNotFound", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to A synchronization of the provider instance '{0}' is already running on server '{1}'..
        /// </summary>
        internal static string error_SyncAlreadyRunning
        {
            get
            {
                return ResourceManager.GetString("error_SyncAlreadyRunning", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The configuration gateway could not be validated..
        /// </summary>
        internal static string error_ValidateArmadillo
        {
            get
            {
                return ResourceManager.GetString("error_ValidateArmadillo", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The dependency '{0}' was added to the resolver..
        /// </summary>
        internal static string logger_ResolverDependencyAdded
        {
            get
            {
                return ResourceManager.GetString("logger_ResolverDependencyAdded", resourceCulture);
            }
        }
    }
}
