/*
 * Creates and updates SharePoint list items through the client object model. The direct overloads
 * build or fetch an item, write its fields, call Update and send the batch with ExecuteQuery. The
 * execution-plan overloads instead read and write the shared dynamic PlanData, which carries the
 * ListItem, Fields, List and HasSetNewDefaultListItem between steps. These overloads run the query
 * only when the plan context is terminal. UpdateDefaultListItem can redirect an update to the
 * list's first existing item when the incoming item is flagged as default.
 */
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    public partial class ListItemFunctions : Bases.ListItemBaseFunctions
    {
        public ListItem CreateListItem(Microsoft.SharePoint.Client.ContentType contentType, string folder, IList<RuntimeField> fields)
        {
            // The target list must already be set on this instance before any item can be added.
            if (List == null)
            {
                throw new Exception(Resources.error_ListNotLoaded);
            }
            var listItemCreationInfo = new ListItemCreationInformation();
            ListItem listItem;
            if (!string.IsNullOrEmpty(folder))
            {
                // The folder path is created or resolved first, so the new item is placed under
                // that folder's server-relative URL.
                var folder2 = CreateFolder(List, folder);
                listItemCreationInfo.FolderUrl = folder2.ServerRelativeUrl;
            }
            // Content type IDs that begin with 0x0120 belong to the Folder type or types derived
            // from it, so such items are created as folders.
            if ((contentType != null) && contentType.Id.ToString().StartsWith("0x0120", StringComparison.OrdinalIgnoreCase))
            {
                // First throws if the fields contain no LinkFilename entry, and the name match is
                // case-sensitive. Only the leaf name is used here, so other field values are not
                // written for folders.
                listItemCreationInfo.LeafName = fields.First(rtf => rtf.InternalName.Equals("LinkFilename")).Value.ToString();
                listItemCreationInfo.UnderlyingObjectType = Microsoft.SharePoint.Client.FileSystemObjectType.Folder;
                listItem = List.AddItem(listItemCreationInfo);
            }
            else
            {
                listItem = List.AddItem(listItemCreationInfo);
                // Field values are written only on the non-folder path, after AddItem has returned
                // the new item.
                UpdateMetadataFields(listItem, contentType, fields);
            }
            // Update and the earlier calls are only queued on the client. ExecuteQuery sends them
            // to the server together in one round trip.
            listItem.Update();
            Context.ClientContext.ExecuteQuery();

            // The saved item is passed to LoadListItem, and its result is returned instead of the
            // raw item.
            return LoadListItem(listItem);
        }

        /// <summary>
        /// Updates a ListItem
        /// </summary>
        /// <param name="clientExecutionPlanContext"></param>
        /// <returns></returns>
        public ListItem UpdateListItem(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            ClientExecutionPlanContext executionPlanContext = (ClientExecutionPlanContext)clientExecutionPlanContext;

            // State is dynamic, so ListItem, Fields and ListItemRetrievals are resolved only at
            // run time.
            dynamic state = executionPlanContext.PlanData;

            if (!executionPlanContext.PropertyExistsInPlanData("ListItem"))
            {
                throw new ArgumentException("ListItem");
            }

            if (!executionPlanContext.PropertyExistsInPlanData("Fields"))
            {
                throw new ArgumentException(Resources.error_FieldCollectionMissing);
            }

            // Get the ListItem from context. Context will contain the ListItem that was loaded earlier.
            var listItem = (ListItem)state.ListItem;

            // This load is queued with the retrievals stored in plan state and is only fulfilled
            // when a later ExecuteQuery runs.
            clientExecutionPlanContext.Context.ClientContext.Load(listItem, state.ListItemRetrievals);

            // Updating the metadata and other specific columns
            UpdateMetadataFields(clientExecutionPlanContext);

            // Save the item
            listItem.Update();

            // We only execute the query if all the steps for Create List Item are done. 
            // Update MetadataFields and ContentType are in IClientExecution plans so we don't want to execute a query if those steps havn't run yet. 
            if (clientExecutionPlanContext.IsTerminal)
            {
                executionPlanContext.Context.ClientContext.ExecuteQuery();
            }

            // The item is written back so that later plan steps see the same instance.
            state.ListItem = listItem;

            return listItem;
        }

        public ListItem UpdateListItem(int listItemId, string contentTypeNameOrId, IList<RuntimeField> metadataFields)
        {
            ContentType contentType = null;
            // An empty name or ID leaves contentType null for the overload below.
            if (!string.IsNullOrEmpty(contentTypeNameOrId))
            {
                contentType = GetContentType(List, contentTypeNameOrId);
            }

            return UpdateListItem(listItemId, contentType, metadataFields);
        }

        public ListItem UpdateListItem(int listItemId, ContentType contentType, IList<RuntimeField> metadataFields)
        {
            var listItem = GetListItem(listItemId);
            if (listItem == null)
            {
                // The error message is formatted with the invariant culture and includes the
                // requested ID.
                throw new Exception(string.Format(CultureInfo.InvariantCulture, Resources.error_ItemWithIdNotFound, listItemId));
            }

            UpdateMetadataFields(listItem, contentType, metadataFields);
            listItem.Update();
            Context.ClientContext.ExecuteQuery();

            return listItem;
        }

        /// <summary>
        /// Updates the default list item.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan.</param>
        public void UpdateDefaultListItem(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic state = clientExecutionPlanContext.PlanData;
            
            List list = state.List;
            bool hasSetNewDefaultListItem = state.HasSetNewDefaultListItem;

            // Lookups run against the list taken from plan state, not against this instance's
            // List.
            ListItemFunctions functions = new ListItemFunctions(clientExecutionPlanContext.Context, list);

            ListItem listItem = state.ListItem;
            // The redirect is set up only once per item. While the flag is true, the method goes
            // straight to the update.
            if (!hasSetNewDefaultListItem && (listItem != null))
            {
                bool isDefault;
                object defaultValue;
                // A missing Default value parses as false. For example, "True" gives true, but "1"
                // gives false because bool.TryParse accepts only true or false text.
                bool.TryParse(listItem.FieldValues.TryGetValue("Default", out defaultValue) ? Convert.ToString(defaultValue, CultureInfo.InvariantCulture) : null, out isDefault);

                if (!isDefault)
                {
                    return;
                }

                // The first item returned by GetListItems is treated as the current default.
                ListItem existingDefaultListItem = functions.GetListItems().FirstOrDefault();
                if (existingDefaultListItem == null)
                {
                    // With no existing default item, nothing is updated here.
                    return;
                }

                // Handover during overwrite of default list item.
                state.ListItem = existingDefaultListItem;
                state.HasSetNewDefaultListItem = true;
                
                IList<RuntimeField> fields = new[]
                {
                    new RuntimeField("K2URL", existingDefaultListItem["K2URL"].ToString()),
                    new RuntimeField("Default", true),
                    new RuntimeField("SFRuntimeURL", existingDefaultListItem["SFRuntimeURL"].ToString()),
                };

                // The plan-based update below reads these Fields and the swapped ListItem from
                // state.
                state.Fields = fields;
            }

            // This checks the original local item, while the update itself acts on whatever
            // state.ListItem now holds.
            if (listItem != null)
            {
                functions.UpdateListItem(clientExecutionPlanContext);

                // The flag is reset so that the next item is checked again.
                state.HasSetNewDefaultListItem = false;
            }
        }
    }
}
