// The plug-in's strings and expression templates, in no part: written from the names its files read,
// over Properties/Resources.resx.
namespace SourceCode.WebDesigner.DesignerPlugin.SharePoint15.Properties
{
    /// <summary>
    /// Looks up the plug-in's strings in the assembly's embedded resources by name, all through the
    /// one ResourceManager below.
    /// </summary>
    internal class Resources
    {
        /// <summary>
        /// Null until ResourceManager is first read; it is set there once and reused by every later
        /// read.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // Builds the manager on first use only, so later reads go straight to the lookup.
                if (object.ReferenceEquals(resourceMan, null))
                {
                    // The base name must match the name the resx is embedded under in this
                    // assembly; if it differs, every GetString below throws
                    // MissingManifestResourceException instead of returning text.
                    resourceMan = new global::System.Resources.ResourceManager("SourceCode.WebDesigner.DesignerPlugin.SharePoint15.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Each property fetches its string again on every get, under a key that must equal the
        /// property name. GetString with no culture argument searches the current UI culture, falls
        /// back to the neutral resources, and returns null for a key the file lacks.
        /// </summary>
        internal static string DeployValidation_CheckProcessProperties { get { return ResourceManager.GetString("DeployValidation_CheckProcessProperties"); } }
        internal static string DeployValidatorInvalidFolioFields { get { return ResourceManager.GetString("DeployValidatorInvalidFolioFields"); } }
        internal static string FilterBeforePropertyDisplayText { get { return ResourceManager.GetString("FilterBeforePropertyDisplayText"); } }
        internal static string FilterDialogTile { get { return ResourceManager.GetString("FilterDialogTile"); } }
        internal static string FilterInputContainsInvalidCharacters { get { return ResourceManager.GetString("FilterInputContainsInvalidCharacters"); } }
        internal static string FilterTitleDefault { get { return ResourceManager.GetString("FilterTitleDefault"); } }
        internal static string FiltersIncomplete { get { return ResourceManager.GetString("FiltersIncomplete"); } }
        internal static string FolioDescription { get { return ResourceManager.GetString("FolioDescription"); } }
        internal static string FolioLabel { get { return ResourceManager.GetString("FolioLabel"); } }
        internal static string LoadPreprocessor_Heading { get { return ResourceManager.GetString("LoadPreprocessor_Heading"); } }
        internal static string LoadPreprocessor_Title { get { return ResourceManager.GetString("LoadPreprocessor_Title"); } }
        internal static string LoadPreprocessor_TitleFinished { get { return ResourceManager.GetString("LoadPreprocessor_TitleFinished"); } }
        internal static string Message_DuplicateItemReferences { get { return ResourceManager.GetString("Message_DuplicateItemReferences"); } }
        internal static string Message_ItemReferencesRemoved { get { return ResourceManager.GetString("Message_ItemReferencesRemoved"); } }
        /// <summary>
        /// Read by name like the rest: renaming this property without renaming its resx entry makes
        /// it return null rather than fail to compile.
        /// </summary>
        internal static string NoSharePointEventsSelected_warning { get { return ResourceManager.GetString("NoSharePointEventsSelected_warning"); } }
        internal static string NotEqualtoSelfNotPrior { get { return ResourceManager.GetString("NotEqualtoSelfNotPrior"); } }
        internal static string NullConsumingReference { get { return ResourceManager.GetString("NullConsumingReference"); } }
        internal static string NullReferenceFieldParentActivity { get { return ResourceManager.GetString("NullReferenceFieldParentActivity"); } }
        internal static string NullReferenceFieldParentProcess { get { return ResourceManager.GetString("NullReferenceFieldParentProcess"); } }
        internal static string SharePointServiceLocation { get { return ResourceManager.GetString("SharePointServiceLocation"); } }
        internal static string SNElementValue { get { return ResourceManager.GetString("SNElementValue"); } }
        internal static string SP2013ThemeName { get { return ResourceManager.GetString("SP2013ThemeName"); } }
        internal static string SmartFormsIdFullRights { get { return ResourceManager.GetString("SmartFormsIdFullRights"); } }
        internal static string SmartFormsIdValue { get { return ResourceManager.GetString("SmartFormsIdValue"); } }
        internal static string StartEventText { get { return ResourceManager.GetString("StartEventText"); } }
        internal static string TargetUrl { get { return ResourceManager.GetString("TargetUrl"); } }
        /// <summary>
        /// Adding a string takes both an entry in Properties/Resources.resx and a property here
        /// with the same name; either one alone gives null or an unused entry.
        /// </summary>
        internal static string UpgradeStartEventWarning { get { return ResourceManager.GetString("UpgradeStartEventWarning"); } }
    }
}
