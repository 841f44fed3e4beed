/*
 * Declares internal string constants for use within the assembly, with no state or logic. Because
 * they are const, each value is compiled directly into the code that uses it. Most are plain keys;
 * the last group holds a file name and fully qualified type names.
 */
namespace SourceCode.WebDesigner.Framework.Forms
{
    /// <summary>
    /// Being internal, this class and its members are visible only inside this assembly.
    /// </summary>
    internal static class ReadOnlyConstants
    {
        /// <summary>
        /// Most values here are spelled the same as their member names, so using the member or
        /// typing the literal gives the same key. The few exceptions below are the ones to watch
        /// when editing.
        /// </summary>
        internal const string WebServiceURL = "WebServiceURL";
        internal const string HostServerConnectionString = "HostServerConnectionString";

        //For SharePoint
        internal const string WizardHasExecuted = "WizardHasExecuted";
        // Site URL - All Versions
        internal const string SharePointSiteURL = "SharePointSiteURL";
        // SPWorkflowSettingId - Only valid for 2007 and 2010
        internal const string SharePointWorkflowSettingsId = "SharePointWorkflowSettingsId";
        // SPListId - All Versions
        internal const string SharePointListId = "SharePointListID";
        // SPListTitle - All Versions
        internal const string SharePointListTitle = "SharePointListTitle";
        // ListID - Only valid for 2007 and 2010
        internal const string SharePointItemId = "SharePointItemId";
        // SPEventTypes - Only valid for 2007 and 2010
        internal const string SharePointEventTypes = "SharePointEventTypes";
        // "SharePointEventReceiverURL" - Only valid for 2013
        internal const string SharePointEventReceiverURL = "SharePointEventReceiverURL";
        // Source (2013/2010/2007)
        internal const string Source = "Source";
        // SPCommonQueryString_IsSP2013Process  - Only for 2013/O365
        internal const string IsSharePoint2013Enabled = "IsSharepoint2013ProcessEnabled";
        // SPCommonQueryString_IsO365  - Only for 2013/O365
        internal const string IsO365 = "IsO365";
        // SPCommonQueryString_IsDocLib  - Only for 2013/O365
        internal const string IsDocLib = "IsDocLib";

        // name of remote event receiver service for the 365/2013 integration
        internal const string SharePointRemoteEventReceiverName = @"CALRELIO Event Receiver";
        internal const string SmartFormsURL = "SmartFormsURL";
        internal const string ListSmartObjectGuid = "ListSmartObjectGuid";
        internal const string ListSmartObjectSystemName = "ListSmartObjectSystemName";
        internal const string ListSmartObjectDisplayName = "ListSmartObjectDisplayName";
        internal const string ListSmartObjectTitleName = "ListSmartObjectTitleName";
        internal const string WorkflowStartType = "WorkflowStartType";
        internal const string TaskFormId = "TaskFormId";
        internal const string TaskFormName = "TaskFormName";
        /// <summary>
        /// The value "SharePointEditFormURL" differs from the member name EditFormUrl. Renaming the
        /// member leaves the stored text unchanged, while editing the text changes the key that
        /// every user of this member reads or writes.
        /// </summary>
        internal const string EditFormUrl = "SharePointEditFormURL";
        /// <summary>
        /// Here the member name and the value "SPUser" differ completely. Search for the literal as
        /// well as the member when tracing where this key is used.
        /// </summary>
        internal const string SharePointUserName = "SPUser";
        internal const string Folio = "Folio";
        internal const string DefaultDisplayFormUrl = "DefaultDisplayFormUrl";
        internal const string DefaultEditFormUrl = "DefaultEditFormUrl";
        internal const string SPDefaultRelativeRuntimeUrl = "SPDefaultRelativeRuntimeUrl";

        internal const string DefaultFolioTitleDisplayName = "DefaultFolioTitleDisplayName";

        //For Popup Window Configurations
        internal const string MainScreenSettingsFile = "SourceCode.WebDesigner.DesignerPlugin.SharePoint15.bin";
        /// <summary>
        /// From here down the values are fully qualified type names under the same namespace that
        /// the settings file name above uses as its base. They must match those type names exactly
        /// to refer to them.
        /// </summary>
        internal const string MainScreenSettingsPopupPlugins = "SourceCode.WebDesigner.DesignerPlugin.SharePoint15.MainScreenSettings.MainScreenSettingsPluginControl";
        internal const string MainScreenSettingsValidator = "SourceCode.WebDesigner.DesignerPlugin.SharePoint15.MainScreenSettings.MainScreenSettingsValidator";
        /// <summary>
        /// The Blank pair mirrors the plugin and validator pair above, with the same namespace but
        /// separate type names.
        /// </summary>
        internal const string BlankMainScreenSettingsPopupPlugins = "SourceCode.WebDesigner.DesignerPlugin.SharePoint15.MainScreenSettings.BlankMainScreenSettings";
        internal const string BlankMainScreenSettingsValidator = "SourceCode.WebDesigner.DesignerPlugin.SharePoint15.MainScreenSettings.BlankMainScreenSettingsValidator";
    }
}
