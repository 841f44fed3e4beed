namespace SourceCode.Sync.Storage.Sql.Properties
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
                    resourceMan = new global::System.Resources.ResourceManager("SourceCode.Sync.Storage.Sql.Properties.Resources", typeof(Resources).Assembly);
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
        ///   Looks up a localized string similar to Message: {0} StackTrace: {1} InnerException: {2}.
        /// </summary>
        internal static string error_Message
        {
            get
            {
                return ResourceManager.GetString("error_Message", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The identifier name part is blank or holds characters that are not allowed.
        /// </summary>
        internal static string warning_IdentityIdentifierNamePart
        {
            get
            {
                return ResourceManager.GetString("warning_IdentityIdentifierNamePart", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The identity name made of the provider instance name and the identifier name part is blank.
        /// </summary>
        internal static string warning_IdentityName
        {
            get
            {
                return ResourceManager.GetString("warning_IdentityName", resourceCulture);
            }
        }
    }
}
