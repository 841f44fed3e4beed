namespace SourceCode.Workflow.Wizards.AdvancedSettings.Resources
{
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resource
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("SourceCode.Workflow.Wizards.AdvancedSettings.Resources.Resource", typeof(Resource).Assembly);
                return resourceMan;
            }
        }

        internal static string errorInvalidSettings
        {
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
    }
}
