/*
 * Declares the list, event receiver and workflow setting calls the designer site makes, all keyed
 * by a host and all returning strings. Settings and lists are usually identified by Guid values.
 * SaveSharePointWorkflowSetting is the exception, taking its list and setting ids as strings.
 * Implementations are disposable.
 */
using System;
using SourceCode.Designer.Client;

namespace SourceCode.WebDesigner.Interfaces.Providers
{
    /// <summary>
    /// What the designer site calls on the share point provider (SharePointProvider implements it).
    /// </summary>
    public interface ISharePointProvider : IDisposable
    {
        /// <summary>
        /// The member name is kept exactly as it is spelled, because implementations must match it.
        /// </summary>
        string AutoConfingureSharePointEvents(string host, string workflowName, Guid listId, string siteUrl, Guid settingId, string smartObjectName, bool isDocumentLibrary);
        string GetEventsForWorkflowSetting(string host, Guid settingId, string workflowName);
        string GetItemReferences(string host, string smartObjectSystemName, bool isDocLib);
        string GetListSmartObjectName(string host, Guid settingId);
        string GetListSmartObjectNameByListId(string host, Guid listId);
        string GetSecondaryItemReferenceXmlForRuntime(string host, string smartObjectSystemName);
        string GetSharePointAvailableEvents(string host);
        string GetSharePointPluginDetails(string host, string workflowName);
        string GetSharePointSettingEvents(string host, Guid settingId);
        /// <summary>
        /// The event receivers are passed as a single string, as in the other receiver calls below.
        /// </summary>
        string ManageEventReceivers(string host, Guid workflowId, Guid settingId, string eventReceivers, string siteUrl, Guid listId);
        string RegisterRemoteEventReceivers(string host, string siteUrl, Guid listId, string eventReceiverTypes);
        string RemoveWorkFlowEventReceiverForSpecificWorkflow(string host, Guid workflowId, Guid settingId, string eventReceivers, string siteUrl, Guid listId, string workflowName);
        /// <summary>
        /// relativeUrl may be left out.
        /// </summary>
        string SaveSharePointSettings(string host, string serviceInstance, Guid listId, string relativeUrl = "");
        string SaveSharePointWorkflowSetting(string host, string workflowName, string listId, string siteUrl, string settingsId, string smartObjectName, bool isDocumentLibrary, string eventReceivers);
    }
}
