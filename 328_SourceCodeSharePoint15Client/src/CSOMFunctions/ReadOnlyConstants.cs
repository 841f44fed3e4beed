/*
 * Holds the string keys under which plan steps store and read values in the dynamic plan data,
 * plus a remote event receiver name, a settings file name and designer plugin type names. Most
 * keys come from nameof and so equal their member names, while several are literals whose text
 * differs from the member name.
 */
namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    #region SourceCode.SharePoint15.Client


    /// <summary>
    /// The set of all Dictionaryable serialized objects are stored inside a <see cref="IClientExecutionPlanContext.PlanData">dynamic object</see>. 
    /// Changing the value of a constant will affect SaveAndClose upgradability.
    /// 
    /// Parameters are variable and are best utilized to be consumed or populated by SmartObject Method.
    /// </summary>
    internal static class ReadOnlyConstants
    {
        #region Public Constants

        /// <summary>
        /// Literal strings here equal their member names, but unlike nameof they stay fixed if the
        /// member is renamed.
        /// </summary>
        internal const string WebServiceURL = "WebServiceURL";
        internal const string WizardHasExecuted = "WizardHasExecuted";
        /// <summary>
        /// nameof ties the stored key to the member name, so renaming this member, or any other
        /// nameof constant here, changes the key, and data written under the old name no longer
        /// matches.
        /// </summary>
        internal const string SharePointRootWebUrl = nameof(SharePointRootWebUrl);
        internal const string SharePointSiteRelativeUrl = nameof(SharePointSiteRelativeUrl);
        internal const string SharePointEventConditionalStartRules = nameof(SharePointEventConditionalStartRules);
        internal const string SharePointSiteURL = nameof(SharePointSiteURL);
        internal const string SharePointWorkflowSettingsId = nameof(SharePointWorkflowSettingsId);
        internal const string SharePointWorkflowId = nameof(SharePointWorkflowId);
        /// <summary>
        /// The stored key ends in uppercase ID, unlike the member name, so use the constant rather
        /// than typing the key.
        /// </summary>
        internal const string SharePointListId = "SharePointListID";
        internal const string SharePointListTitle = nameof(SharePointListTitle);
        internal const string SharePointItemId = nameof(SharePointItemId);
        internal const string SharePointEventTypes = nameof(SharePointEventTypes);
        internal const string SharePointEventReceiverURL = "SharePointEventReceiverURL";
        internal const string Source = nameof(Source);
        /// <summary>
        /// The key text says Sharepoint and Process, differing from the member name.
        /// </summary>
        internal const string IsSharePoint2013Enabled = "IsSharepoint2013ProcessEnabled";
        internal const string IsO365 = nameof(IsO365);
        internal const string IsDocLib = nameof(IsDocLib);
        /// <summary>
        /// A display name, not a plan data key.
        /// </summary>
        internal const string SharePointRemoteEventReceiverName = "CALRELIO Event Receiver";
        internal const string SmartFormsURL = "SmartFormsURL";

        /// <summary>
        /// Used exclusively for SharePoint 2013 Start Event
        /// </summary>
        internal const string ListSmartObjectGuid = nameof(ListSmartObjectGuid);

        internal const string ListSmartObjectSystemName = nameof(ListSmartObjectSystemName);
        internal const string ListSmartObjectDisplayName = nameof(ListSmartObjectDisplayName);
        internal const string ListSmartObjectTitleName = nameof(ListSmartObjectTitleName);
        internal const string WorkflowStartType = nameof(WorkflowStartType);
        internal const string TaskFormId = nameof(TaskFormId);
        internal const string TaskFormName = nameof(TaskFormName);
        /// <summary>
        /// The key is SharePointEditFormURL, not the member name.
        /// </summary>
        internal const string EditFormUrl = "SharePointEditFormURL";
        /// <summary>
        /// Stored under the short key SPUser.
        /// </summary>
        internal const string SharePointUserName = "SPUser";
        internal const string Folio = nameof(Folio);
        internal const string FolioAsK2Field = nameof(FolioAsK2Field);
        internal const string DefaultDisplayFormUrl = nameof(DefaultDisplayFormUrl);
        internal const string DefaultEditFormUrl = nameof(DefaultEditFormUrl);
        internal const string SPDefaultRelativeRuntimeUrl = nameof(SPDefaultRelativeRuntimeUrl);
        internal const string DefaultFolioTitleDisplayName = nameof(DefaultFolioTitleDisplayName);

        internal const string MainScreenSettingsFile = "SourceCode.WebDesigner.DesignerPlugin.SharePoint15.bin";

        /// <summary>
        /// Fully qualified type names held as plain strings, which the compiler does not check
        /// against the plugin classes, so renaming those classes needs matching edits here.
        /// </summary>
        internal const string MainScreenSettingsPopupPlugins =
            "SourceCode.WebDesigner.DesignerPlugin.SharePoint15.MainScreenSettings.MainScreenSettingsPluginControl";

        internal const string MainScreenSettingsValidator =
            "SourceCode.WebDesigner.DesignerPlugin.SharePoint15.MainScreenSettings.MainScreenSettingsValidator";

        internal const string BlankMainScreenSettingsPopupPlugins =
            "SourceCode.WebDesigner.DesignerPlugin.SharePoint15.MainScreenSettings.BlankMainScreenSettings";

        internal const string BlankMainScreenSettingsValidator =
            "SourceCode.WebDesigner.DesignerPlugin.SharePoint15.MainScreenSettings.BlankMainScreenSettingsValidator";

        #endregion
    }
    #endregion
}
