namespace SourceCode.Sync.RuntimeMarshal.Properties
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
                    resourceMan = new global::System.Resources.ResourceManager("SourceCode.Sync.RuntimeMarshal.Properties.Resources", typeof(Resources).Assembly);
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
        ///   Looks up a localized string similar to {0} failed: {1}.
        /// </summary>
        internal static string logger_MethodExecutionError
        {
            get
            {
                return ResourceManager.GetString("logger_MethodExecutionError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to {0} is applying the security label changes to the {1} provider..
        /// </summary>
        internal static string logger_MethodExecutionProcessLabel
        {
            get
            {
                return ResourceManager.GetString("logger_MethodExecutionProcessLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to {0} found no sync provider type for the provider class '{1}'; the security label changes are not applied..
        /// </summary>
        internal static string logger_MethodExecutionProviderTypeNull
        {
            get
            {
                return ResourceManager.GetString("logger_MethodExecutionProviderTypeNull", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to {0} started..
        /// </summary>
        internal static string logger_MethodExecutionStart
        {
            get
            {
                return ResourceManager.GetString("logger_MethodExecutionStart", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to {0} finished..
        /// </summary>
        internal static string logger_MethodExecutionStop
        {
            get
            {
                return ResourceManager.GetString("logger_MethodExecutionStop", resourceCulture);
            }
        }
    }
}
