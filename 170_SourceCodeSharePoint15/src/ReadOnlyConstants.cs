using System;
using System.Collections.Generic;

namespace SourceCode.SharePoint15
{
    /// <summary>
    /// These strings are setting keys and type names, so what matters is the value, not the
    /// constant's name. Several values differ from their names: SharePointListId is
    /// "SharePointListID", IsSharePoint2013Enabled is "IsSharepoint2013ProcessEnabled", EditFormUrl
    /// is "SharePointEditFormURL", and SharePointUserName is "SPUser". Any code that matches on the
    /// string depends on the exact spelling and case of the value, so change the value only
    /// together with everything that uses it. Not every value is a key.
    /// SharePointRemoteEventReceiverName holds a display name with spaces. MainScreenSettingsFile
    /// is a file name. The popup plugin and validator constants hold fully qualified type names,
    /// which must match the names of those types.
    /// </summary>
    internal static class ReadOnlyConstants
    {
        // ReSharper disable InconsistentNaming
        /// <summary>
        /// The web service URL (hidden)
        /// </summary>
        internal const string WebServiceURL = "WebServiceURL";

        /// <summary>
        /// Indicates whether the wizard has executed
        /// </summary>
        internal const string WizardHasExecuted = "WizardHasExecuted";

        /// <summary>
        /// SharePoint Site URL
        /// </summary>
        internal const string SharePointRootWebUrl = "SharePointRootWebUrl";

        /// <summary>
        /// Relative url of the sharepoint site (in case sharepoint we can't get the site via SMO)
        /// </summary>
        internal const string SharePointSiteRelativeUrl = "SharePointSiteRelativeUrl";

        /// <summary>
        /// Workflow Conditional Start Rules
        /// </summary>
        internal const string SharePointEventConditionalStartRules = "SharePointEventConditionalStartRules";

        /// <summary>
        /// SharePoint Site URL
        /// </summary>
        internal const string SharePointSiteURL = "SharePointSiteURL";

        /// <summary>
        /// SharePoint WorkflowSettingsId
        /// </summary>
        internal const string SharePointWorkflowSettingsId = "SharePointWorkflowSettingsId";

        /// <summary>
        /// The SharePoint Workflow ID
        /// </summary>
        internal const string SharePointWorkflowId = "SharePointWorkflowId";

        /// <summary>
        /// The SharePoint List ID
        /// </summary>
        internal const string SharePointListId = "SharePointListID";

        /// <summary>
        /// The SharePoint List Title
        /// </summary>
        internal const string SharePointListTitle = "SharePointListTitle";

        /// <summary>
        /// The SharePoint Item Id
        /// </summary>
        internal const string SharePointItemId = "SharePointItemId";

        /// <summary>
        /// Automated Event types that should be used (hidden), i.e. Item AFTER deleted etc.
        /// </summary>
        internal const string SharePointEventTypes = "SharePointEventTypes";

        /// <summary>
        /// SharePoint Workflow's Event Receiver URL.
        /// </summary>
        internal const string SharePointEventReceiverURL = "SharePointEventReceiverURL";

        /// <summary>
        /// Is the SharePoint activity a source?
        /// </summary>
        internal const string Source = "Source";

        /// <summary>
        /// Is SharePoint 2013 Enabled?
        /// </summary>
        internal const string IsSharePoint2013Enabled = "IsSharepoint2013ProcessEnabled";

        /// <summary>
        /// Is this the SharePoint Online Version?
        /// </summary>
        internal const string IsO365 = "IsO365";

        /// <summary>
        /// Is the client library a doc lib?
        /// </summary>
        internal const string IsDocLib = "IsDocLib";

        /// <summary>
        /// The name of the remote event receiver.
        /// </summary>
        internal const string SharePointRemoteEventReceiverName = "K2 Event Receiver";

        /// <summary>
        /// The URL of the SmartForms web site to surface a task form
        /// </summary>
        internal const string SmartFormsURL = "SmartFormsURL";

        /// <summary>
        /// The SmartObject Guid
        /// </summary>
        internal const string ListSmartObjectGuid = "ListSmartObjectGuid";

        /// <summary>
        /// The SmartObject Name
        /// </summary>
        internal const string ListSmartObjectSystemName = "ListSmartObjectSystemName";

        /// <summary>
        /// The SmartObject Display Name
        /// </summary>
        internal const string ListSmartObjectDisplayName = "ListSmartObjectDisplayName";

        /// <summary>
        /// The SmartObject Title
        /// </summary>
        internal const string ListSmartObjectTitleName = "ListSmartObjectTitleName";

        /// <summary>
        /// How did the user begin the wizard
        /// </summary>
        internal const string WorkflowStartType = "WorkflowStartType";

        /// <summary>
        /// The task form id
        /// </summary>
        internal const string TaskFormId = "TaskFormId";

        /// <summary>
        /// The task form name
        /// </summary>
        internal const string TaskFormName = "TaskFormName";

        /// <summary>
        /// The sharepoint edit form url
        /// </summary>
        internal const string EditFormUrl = "SharePointEditFormURL";

        /// <summary>
        /// The SharePoint user name
        /// </summary>
        internal const string SharePointUserName = "SPUser";

        /// <summary>
        /// The folio
        /// </summary>
        internal const string Folio = "Folio";

        /// <summary>
        /// The folio as K2 field
        /// </summary>
        internal const string FolioAsK2Field = "FolioAsK2Field";

        /// <summary>
        /// The display form URL
        /// </summary>
        internal const string DefaultDisplayFormUrl = "DefaultDisplayFormUrl";

        /// <summary>
        /// The edit form URL
        /// </summary>
        internal const string DefaultEditFormUrl = "DefaultEditFormUrl";

        /// <summary>
        /// The relative form url
        /// </summary>
        internal const string SPDefaultRelativeRuntimeUrl = "SPDefaultRelativeRuntimeUrl";

        /// <summary>
        /// The default folio title's display name
        /// </summary>
        internal const string DefaultFolioTitleDisplayName = "DefaultFolioTitleDisplayName";
        /// <summary>
        /// Main Screen Settings File Name
        /// </summary>
        internal const string MainScreenSettingsFile = "SourceCode.WebDesigner.DesignerPlugin.SharePoint15.bin";
        
        /// <summary>
        /// The Main Screen Settings' Popup Plugins
        /// </summary>
        internal const string MainScreenSettingsPopupPlugins =
            "SourceCode.WebDesigner.DesignerPlugin.SharePoint15.MainScreenSettings.MainScreenSettingsPluginControl";

        /// <summary>
        /// The Main Screen Settings Validator
        /// </summary>
        internal const string MainScreenSettingsValidator =
            "SourceCode.WebDesigner.DesignerPlugin.SharePoint15.MainScreenSettings.MainScreenSettingsValidator";


        /// <summary>
        /// The Blank Main Screen Settings' Popup Plugins
        /// </summary>
        internal const string BlankMainScreenSettingsPopupPlugins =
            "SourceCode.WebDesigner.DesignerPlugin.SharePoint15.MainScreenSettings.BlankMainScreenSettings";

        /// <summary>
        /// The Blank Main Screen Settings Validator
        /// </summary>
        internal const string BlankMainScreenSettingsValidator =
            "SourceCode.WebDesigner.DesignerPlugin.SharePoint15.MainScreenSettings.BlankMainScreenSettingsValidator";
        // ReSharper restore InconsistentNaming
    }
}
