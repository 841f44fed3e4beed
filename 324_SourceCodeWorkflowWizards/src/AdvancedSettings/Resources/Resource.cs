/*
 * Gives typed static access to strings embedded under the base name set in ResourceManager, each
 * read at call time for the culture in Culture.
 */
namespace SourceCode.Workflow.Wizards.AdvancedSettings.Resources
{
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resource
    {
        /// <summary>
        /// Built on the first ResourceManager read and reused by every later lookup.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        /// Null by default, which makes the lookups use the thread's current UI culture; a value
        /// set here applies to every later lookup through this class.
        /// </summary>
        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // The base name must match the embedded resource in this class's assembly;
                // otherwise lookups throw MissingManifestResourceException rather than return
                // null.
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("SourceCode.Workflow.Wizards.AdvancedSettings.Resources.Resource", typeof(Resource).Assembly);
                return resourceMan;
            }
        }

        internal static string errorInvalidSettings
        {
            // A key absent from the resources of the culture and its fallbacks gives null.
            get { return ResourceManager.GetString("errorInvalidSettings", Culture); }
        }

        internal static string errorNoHost
        {
            get { return ResourceManager.GetString("errorNoHost", Culture); }
        }

        internal static string labelModalTitle
        {
            get { return ResourceManager.GetString("labelModalTitle", Culture); }
        }

        /// <summary>
        /// Keys are matched by case, so each literal must match its resource entry exactly; the
        /// property name itself plays no part.
        /// </summary>
        internal static string errorDesignTimeValueEmpty { get { return ResourceManager.GetString("errorDesignTimeValueEmpty", Culture); } }

        internal static string errorSmartObjectServerEmpty { get { return ResourceManager.GetString("errorSmartObjectServerEmpty", Culture); } }

        internal static string errorSmtpServerEmpty { get { return ResourceManager.GetString("errorSmtpServerEmpty", Culture); } }

        internal static string errorUrlCorrectSegments { get { return ResourceManager.GetString("errorUrlCorrectSegments", Culture); } }

        internal static string errorWorkflowManagementServerEmpty { get { return ResourceManager.GetString("errorWorkflowManagementServerEmpty", Culture); } }

        internal static string errorWorkflowServerEmpty { get { return ResourceManager.GetString("errorWorkflowServerEmpty", Culture); } }

        internal static string errorWorkflowWebServicesEmpty { get { return ResourceManager.GetString("errorWorkflowWebServicesEmpty", Culture); } }

        internal static string labelErrorDialogTitle { get { return ResourceManager.GetString("labelErrorDialogTitle", Culture); } }
    }
}
