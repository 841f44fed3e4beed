/*
 * Gives the provider lazy, culture-aware access to its resource strings: ResourceManager is built
 * on first use over this assembly's embedded Resources table, and GenericException looks its text
 * up in Culture.
 */
namespace SourceCode.Security.Providers.SharePoint.Properties
{
    /// <summary>
    /// The provider's strongly-typed resources: ExceptionUtils formats its errors with
    /// GenericException ({0} the provider name, {1} the message).
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("SourceCode.Security.Providers.SharePoint.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Null until set, and a null culture makes GetString use the current thread's UI culture;
        /// setting it fixes every lookup to one culture.
        /// </summary>
        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static string GenericException
        {
            get { return ResourceManager.GetString("GenericException", Culture); }
        }
    }
}
