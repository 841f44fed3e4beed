/*
 * Attaches client-side form components to a list content type and keeps the form URLs they replace
 * as Title/Value items in a settings list. SetClientSideComponentProperties reads the new, edit
 * and display URLs, the content type and the list id from the plan's dynamic data. It builds an
 * SP.ContentType JSON body and POSTs it through ODataOperations with the context's OAuth token.
 * The storage helpers add one settings item per URL pair whose title is not already known. The
 * lookup helpers return a stored URL by title and delete every item carrying that title.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions.Bases;
using SourceCode.SharePoint15.Client.Objects;
using System.Linq.Expressions;
using SourceCode.SharePoint15.Client.Shared.REST;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    /// <summary>
    /// Content Type Functions
    /// </summary>
    public partial class ContentTypeFunctions : IContentTypeFunctions
    {
        /// <summary>
        /// PlanData is dynamic, so NewFormUrl, EditFormUrl, DisplayFormUrl, ContentType and ListId
        /// are resolved only at run time, and a missing member fails with a runtime binder
        /// exception rather than at compile time.
        /// </summary>
        internal void SetClientSideComponentProperties(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic clientExecutionPlanContextData = clientExecutionPlanContext.PlanData;

            string k2UrlonNew = clientExecutionPlanContextData.NewFormUrl;
            string k2UrlonEdit = clientExecutionPlanContextData.EditFormUrl;
            string k2UrlonView = clientExecutionPlanContextData.DisplayFormUrl;
            // The content type's Id must already be loaded, because it is put straight into the
            // REST endpoint URL below.
            ContentType contentTypeData = clientExecutionPlanContextData.ContentType;
            Guid listId = clientExecutionPlanContextData.ListId;

            // create clientSideComponentProperties object
            string targetUrl = $"{clientExecutionPlanContext.Context.SiteUrl}/_api/Web/lists/getbyid('{listId}')/ContentTypes('{contentTypeData.Id}')";

            // The __metadata entry names the entity type that SharePoint's verbose OData format
            // expects in a request body.
            JObject metadataObject = new JObject(
                new JProperty("__metadata",
                new JObject(
                    new JProperty("type", "SP.ContentType"))
                ));

            // The new, edit and display forms follow the same rule. A non-empty URL sets the
            // shared component id and a properties string, while a null or empty URL writes empty
            // strings so that any component set earlier on that form is cleared.
            if (!string.IsNullOrEmpty(k2UrlonNew))
            {
                metadataObject.Add(
                new JProperty("NewFormClientSideComponentId", ClientSideComponentId));
                // The properties value is a compact JSON string, not a nested object. For a
                // new-form URL of /forms/new it is a one-member object that maps the
                // ClientSideK2Url key to /forms/new.
                metadataObject.Add(
                new JProperty("NewFormClientSideComponentProperties", new JObject(
                    new JProperty(ClientSideK2Url, k2UrlonNew)).ToString(Formatting.None)));
            }
            else
            {
                // Both members are sent as empty strings rather than left out, so the request
                // still overwrites this form's earlier values.
                metadataObject.Add(
                new JProperty("NewFormClientSideComponentId", string.Empty));
                metadataObject.Add(
                new JProperty("NewFormClientSideComponentProperties", string.Empty));
            }

            if (!string.IsNullOrEmpty(k2UrlonEdit))
            {
                metadataObject.Add(
                new JProperty("EditFormClientSideComponentId", ClientSideComponentId));
                metadataObject.Add(
                new JProperty("EditFormClientSideComponentProperties", new JObject(
                    new JProperty(ClientSideK2Url, k2UrlonEdit)).ToString(Formatting.None)));
            }
            else
            {
                metadataObject.Add(
                new JProperty("EditFormClientSideComponentId", string.Empty));
                metadataObject.Add(
                new JProperty("EditFormClientSideComponentProperties", string.Empty));
            }

            if (!string.IsNullOrEmpty(k2UrlonView))
            {
                metadataObject.Add(
                new JProperty("DisplayFormClientSideComponentId", ClientSideComponentId));
                metadataObject.Add(
                new JProperty("DisplayFormClientSideComponentProperties", new JObject(
                    new JProperty(ClientSideK2Url, k2UrlonView)).ToString(Formatting.None)));
            }
            else
            {
                metadataObject.Add(
                new JProperty("DisplayFormClientSideComponentId", string.Empty));
                metadataObject.Add(
                new JProperty("DisplayFormClientSideComponentProperties", string.Empty));
            }

            // The payload is serialized with default indentation; only the inner
            // component-property strings are compacted.
            string playLoad = metadataObject.ToString();
            // function variables used for REST calls
            var odataOperations = new ODataOperations(
                clientExecutionPlanContext.Context.ServiceTimeOut,
                clientExecutionPlanContext.Context.SiteUrl);

            // call REST operations
            odataOperations.ExecuteRESTQuery(
                targetUrl, 
                HTTPMethodType.POST, 
                clientExecutionPlanContext.Context.OAuthToken,
                playLoad);
        }

        /// <summary>
        /// The title is the root folder path with every slash removed, then the content type name,
        /// then the form type's enum name, each joined by an underscore. For /sites/a/Lists/Docs
        /// and Invoice it starts with sitesaListsDocs_Invoice_, then has the form type, then
        /// _mobile when mobile is true.
        /// </summary>
        private static string GeneratehiddenListItemTitleForFormUrlData(string listRootFolderServerRelativeUrl, string contentTypeName, PageType formType, bool mobile)
        {
            return listRootFolderServerRelativeUrl.Replace("/", string.Empty) + "_" + contentTypeName + "_" + formType + (mobile ? "_mobile" : string.Empty);
        }

        /// <summary>
        /// The desktop variant passes mobile as false, so the title has no _mobile suffix.
        /// </summary>
        private static string GeneratehiddenListItemTitleForFormUrlData(string listRootFolderServerRelativeUrl, string contentTypeName, PageType formType)
        {
            return GeneratehiddenListItemTitleForFormUrlData(listRootFolderServerRelativeUrl, contentTypeName, formType, false);
        }

        /// <summary>
        /// This function stores the content type original form URL. This function stores the original URL per content type in a list in a
        /// title-value format.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The context</param>
        private void StoreContentTypeOriginalFormUrl(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            // The plan data must carry FormUrlData, SettingsList and ListItemsDictionary; these
            // are again bound dynamically.
            dynamic clientExecutionPlanContextData = clientExecutionPlanContext.PlanData;

            Dictionary<string, string> formUrlData = clientExecutionPlanContextData.FormUrlData;
            List settingsList = clientExecutionPlanContextData.SettingsList;
            Dictionary<string, string> listItemsDictionary = clientExecutionPlanContextData.ListItemsDictionary;

            // only save the URLs if the dictionary has entries about them
            if (formUrlData.Count == 0)
            {
                // Returning here avoids an ExecuteQuery round trip when there is nothing to store.
                return;
            }

            // Titles already present in listItemsDictionary are skipped, so an existing stored URL
            // is never overwritten by a later one.
            foreach (KeyValuePair<string, string> urlPair in formUrlData)
            {
                if (!listItemsDictionary.ContainsKey(urlPair.Key))
                {
                    ListItemCreationInformation listItemCreationInformation = new ListItemCreationInformation();
                    // AddItem and Update only queue work on the client context; the items are
                    // created when ExecuteQuery runs.
                    ListItem settingsListItem = settingsList.AddItem(listItemCreationInformation);
                    settingsListItem["Title"] = urlPair.Key;
                    settingsListItem["Value"] = urlPair.Value;
                    settingsListItem.Update();
                }
            }

            // executes all updates and adds made before it.
            clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
        }

        /// <summary>
        /// This overload runs ExecuteQuery on the class's own Context once per added item, not once
        /// at the end. Three new pairs cost three round trips, and items added before a failure
        /// stay saved.
        /// </summary>
        private void StoreContentTypeOriginalFormUrl(List settingsList, Dictionary<string, string> listItemsDictionary, Dictionary<string, string> formUrlData)
        {

            // only save the URLs if the dictionary has entries about them
            if (formUrlData.Count == 0)
            {
                return;
            }

            foreach (KeyValuePair<string, string> urlPair in formUrlData)
            {
                if (!listItemsDictionary.ContainsKey(urlPair.Key))
                {
                    ListItemCreationInformation listItemCreationInformation = new ListItemCreationInformation();
                    ListItem settingsListItem = settingsList.AddItem(listItemCreationInformation);
                    settingsListItem["Title"] = urlPair.Key;
                    settingsListItem["Value"] = urlPair.Value;
                    settingsListItem.Update();

                    // executes all updates and adds made before it.
                    Context.ClientContext.ExecuteQuery();
                }
            }
        }

        /// <summary>
        /// Get Form URL and mark setting list item for deletion
        /// </summary>
        /// <param name="settingsListItems"></param>
        /// <param name="itemTitle"></param>
        /// <returns></returns>
        private static string GetFormUrlAndMarkSettingListItemForDeletion(ListItemCollection settingsListItems, string itemTitle)
        {
            // Title matching is case-insensitive. Every matching item is only queued with
            // DeleteObject, so the caller must run ExecuteQuery for the deletions to take effect.
            string listItemValue = string.Empty;

            for (int i = 0; i < settingsListItems.Count; i++)
            {
                // Null entries in the collection are skipped before any field is read.
                if (settingsListItems[i] == null)
                {
                    continue;
                }

                var listItem = settingsListItems[i];

                if (!listItem["Title"].ToString().Equals(itemTitle, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // Only the first non-null Value among matching items is kept. Later duplicates are
                // ignored but still deleted, so one call removes every copy of the title.
                if (listItem["Value"] != null && string.IsNullOrEmpty(listItemValue))
                {
                    listItemValue = listItem["Value"].ToString();
                }

                // Deletion is queued inside the loop even when Value is null, so matching items
                // without a URL are removed too.
                listItem.DeleteObject();
            }

            return listItemValue;
        }

        /// <summary>
        /// Get Form URL and delete Url list item
        /// </summary>
        /// <param name="listItemFunctions"></param>
        /// <param name="itemTitle"></param>
        /// <returns></returns>
        private static string GetFormUrlAndDeleteUrlListItem(ListItemFunctions listItemFunctions, string itemTitle)
        {
            // The method reads the Title and Value fields of the list's items through
            // listItemFunctions. It deletes each item whose title matches, one DeleteListItem call
            // per item, and returns the first non-null Value it finds.
            string listItemValue = string.Empty;

            var items = listItemFunctions.GetListItems(new List<string> { "Title", "Value" }, false,
                li => li.Id);

            // Items with a null Title are filtered out before the comparison. For two items titled
            // X with values null and /a, the method returns /a and deletes both.
            foreach (var listItem in items.Where(i => i["Title"] != null && StringComparer.OrdinalIgnoreCase.Equals(itemTitle, i["Title"].ToString())))
            {
                if (listItem["Value"] != null && string.IsNullOrEmpty(listItemValue))
                {
                    listItemValue = listItem["Value"].ToString();
                }

                listItemFunctions.DeleteListItem(listItem.Id);
            }

            return listItemValue;
        }
    }
}
