namespace SourceCode.Workflow.Wizards.Mail.Resources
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
                    resourceMan = new global::System.Resources.ResourceManager("SourceCode.Workflow.Wizards.Mail.Resources.Resource", typeof(Resource).Assembly);
                return resourceMan;
            }
        }
    }
}
