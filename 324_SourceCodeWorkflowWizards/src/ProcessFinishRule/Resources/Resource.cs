/*
 * Reads the process finish rule's strings by key from the embedded resources named in
 * ResourceManager, using the culture in Culture or, when that is null, the current UI culture.
 */
namespace SourceCode.Workflow.Wizards.ProcessFinishRule.Resources
{
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resource
    {
        /// <summary>
        /// Created on first use and shared by all four accessors.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("SourceCode.Workflow.Wizards.ProcessFinishRule.Resources.Resource", typeof(Resource).Assembly);
                return resourceMan;
            }
        }

        /// <summary>
        /// Each accessor reads again on every call, so a change to Culture shows in the next read.
        /// </summary>
        internal static string TitleBarContent { get { return ResourceManager.GetString("TitleBarContent", Culture); } }

        internal static string InfoBarContent { get { return ResourceManager.GetString("InfoBarContent", Culture); } }

        internal static string viewCodeRibbonItem { get { return ResourceManager.GetString("viewCodeRibbonItem", Culture); } }

        internal static string chkEnableFinishRule { get { return ResourceManager.GetString("chkEnableFinishRule", Culture); } }
    }
}
