namespace SourceCode.Sync.Properties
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

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SourceCode.Sync.Properties.Resources", typeof(Resources).Assembly);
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
        ///   Looks up a localized string similar to Executing instance was null..
        /// </summary>
        internal static string error_SyncEngine_ProviderExecutingInstanceNull
        {
            get
            {
                return ResourceManager.GetString("error_SyncEngine_ProviderExecutingInstanceNull", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sync async method was null..
        /// </summary>
        internal static string error_SyncEngine_ProviderExecutionInstanceSyncAsyncMethodNull
        {
            get
            {
                return ResourceManager.GetString("error_SyncEngine_ProviderExecutionInstanceSyncAsyncMethodNull", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Executing type was null..
        /// </summary>
        internal static string error_SyncEngine_ProviderExecutionTypeNull
        {
            get
            {
                return ResourceManager.GetString("error_SyncEngine_ProviderExecutionTypeNull", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Provider instance was null..
        /// </summary>
        internal static string error_SyncEngine_ProviderInstanceNull
        {
            get
            {
                return ResourceManager.GetString("error_SyncEngine_ProviderInstanceNull", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Provider was null..
        /// </summary>
        internal static string error_SyncEngine_ProviderNull
        {
            get
            {
                return ResourceManager.GetString("error_SyncEngine_ProviderNull", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Provider type was null..
        /// </summary>
        internal static string error_SyncEngine_ProviderTypeNull
        {
            get
            {
                return ResourceManager.GetString("error_SyncEngine_ProviderTypeNull", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The type {0} is not registered..
        /// </summary>
        internal static string error_TypeNotRegistered
        {
            get
            {
                return ResourceManager.GetString("error_TypeNotRegistered", resourceCulture);
            }
        }
    }
}
