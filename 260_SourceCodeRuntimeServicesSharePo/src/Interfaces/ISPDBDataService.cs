using System;
using System.Collections.Generic;
using SourceCode.ComponentModel;

namespace SourceCode.Runtime.Services.SharePoint.Interfaces
{
    /// <summary>
    /// Reads and writes the stored settings for lists, workflows, workflow events and webhooks.
    /// </summary>
    public interface ISPDBDataService
    {
        // ListSetting methods
        ISPListSetting GetSharePointListSetting(string listTitle, string siteURL, string serverURL, bool checkListExsist = true, bool populateList_EntityTypeName_RelativeURL = true);

        /// <summary>
        /// By default checks that the list still exists and fills in its entity type name and
        /// relative URL; pass false to skip this.
        /// </summary>
        IEnumerable<ISPListSetting> GetSharePointListSettings(string listTitle, string siteURL, string serverURL, bool checkListExsist = true, bool populateList_EntityTypeName_RelativeURL = true);

        /// <summary>
        /// One call both adds and updates; UpdateCategoryIDAnnotation uses it to store a category
        /// Id.
        /// </summary>
        void AddUpdateListSetting(ISPListSetting listSetting);

        /// <summary>
        /// Form URLs are kept per site, list and content type.
        /// </summary>
        IListFormURLs GetSharePointListFormURLs(string siteUrl, Guid listId, string contentTypeId);

        void SaveSharePointListFormURLs(IListFormURLs listFormURLs);

        /// <summary>
        /// Gets the SharePoint server.
        /// </summary>
        /// <param name="serverURL">The server URL.</param>
        /// <returns></returns>
        ISPServer GetSPServer(string serverURL);

        /// <summary>
        /// Gets the SharePoint servers.
        /// </summary>
        /// <param name="serverURL">The server URL.</param>
        /// <returns></returns>
        IEnumerable<ISPServer> GetSPServers(string serverURL);

        // WorkflowSetting methods
        ISPWorkflowSetting GetWorkflowSetting(string workflowSettingName, string listTitle, string serverURL, string siteURL);

        IEnumerable<ISPWorkflowSetting> GetWorkflowSettings(string workflowSettingName, string listTitle, string serverURL, string siteURL);

        /// <summary>
        /// Returns a string.
        /// </summary>
        string AddUpateWorkflowSetting(ISPWorkflowSetting workflowSetting);

        /// <summary>
        /// Returns the workflow setting references that belong to one list setting.
        /// </summary>
        IEnumerable<TypeRef> FindWorkflowSettingReferences(Guid listSettingId, FormalNamespace workflowSettingNamespace);

        /// <summary>
        /// Narrows the result to a single workflow setting.
        /// </summary>
        IEnumerable<TypeRef> FindWorkflowSettingReferences(Guid listSettingId, Guid workflowSettingId, FormalNamespace workflowSettingNamespace);

        // WorkflowEventSetting methods
        ISPWorkflowEventSetting GetWorkflowEventSetting(string serverURL, string siteURL, string listTitle, string workflowSettingName, string workflowEventSettingName);

        IEnumerable<ISPWorkflowEventSetting> GetWorkflowEventSettings(string serverURL, string siteURL, string listTitle, string workflowSettingName, string workflowEventSettingName);

        /// <summary>
        /// Adds the event setting if it is new, otherwise updates it.
        /// </summary>
        void AddUpdateWorkflowEventSettings(ISPWorkflowEventSetting workflowEventSetting);

        // WebhookSubscription methods
        IEnumerable<TypeRef> FindWebhookSubscriptionReferences(Guid listId, FormalNamespace webhookSubscriptionsNamespace);

        /// <summary>
        /// Returns the first webhook subscription that matches the given listId if found, otherwise returns null.
        /// </summary>
        /// <param name="listId"></param>
        /// <returns></returns>
        ISPWebhookSubscription GetWebhookSubscription(Guid listId);

        /// <summary>
        /// Returns a list of active webhook subscriptions for the given site (+ optional sub-listies)
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <param name="listTitle"></param>
        /// <returns></returns>
        IEnumerable<ISPWebhookSubscription> GetWebhookSubscriptions(string siteUrl, string listTitle);
    }
}
