/*
 * Builds SharePoint execution plans for document sets: restore from the recycle bin, update,
 * recycle and rename, each keyed either by LinkFilename plus folder or by an integer ID. Each
 * public method reads state from the dynamic PlanData of the shared ClientExecutionPlanContext and
 * validates its required inputs. It writes values that later commands need back onto that
 * PlanData, then returns an SPExecutionPlan whose commands run in the order added. Apart from
 * restore, every plan follows the same sequence: fetch the list by ID, fetch the document set's
 * list item, then apply the change. Validation failures throw ArgumentException, so no plan is
 * returned.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Collections;
using System.Collections.Generic;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPRecycleBin.Plans;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocumentSet.Plans
{
    using Service = SourceCode.SmartObjects.Services.ServiceSDK.Objects.Service;

    /// <summary>
    /// Document sets are handled as ordinary list items, so the plans here reuse list, list item
    /// and recycle bin commands and only decide which lookup and which change to combine.
    /// </summary>
    public class UpdatePlanIndex : SPListItemPlanBase
    {
        #region Construction
        /// <summary>
        /// Holds no state of its own; the context, service settings, input properties and method
        /// parameters all go to the base class, which exposes them as ClientExecutionPlanContext
        /// and InputProperties.
        /// </summary>
        public UpdatePlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, Service serviceProperties, IList<Property> inputProperties, IList<MethodParameter> parameters) : base(clientExecutionPlanContext, serviceProperties, inputProperties, parameters)
        {

        }
        #endregion

        #region Basic Operations
        /// <summary>
        /// Unlike the other plans, this one does not read ListId or touch FileSystemObjectType,
        /// because the item is found through the recycle bin by its GUID rather than through a
        /// list.
        /// </summary>
        public IExecutionPlan RestoreDocumentSetExecutionPlan()
        {
            dynamic planData = ClientExecutionPlanContext.PlanData;

            //Instantiate Execution Plan
            SPExecutionPlan executionPlan = new SPExecutionPlan(ClientExecutionPlanContext);

            // Stored on the shared plan data rather than passed to a command, so it is reachable
            // by any command built below through the same context.
            var recycleBinItemRetrievals = SourceCode.SmartObjects.Services.SharePoint.Operations.SPRecycleBin.Plans.PropertyRetrievals.GetDefaultRecycleBinRetrievals();
            planData.RecycleBinItemRetrievals = recycleBinItemRetrievals;

            // A missing or non-GUID value such as "42" fails TryParse and throws with the
            // RecycleBinItemId display name, before any command is created.
            var recycleBinItemId = Guid.TryParse(this.InputProperties.GetPropertyStringValue(PropertyDefinitions.RecycleBinItemId.Name), out Guid id) ? id : throw new ArgumentException(string.Format(Properties.Resources.error_ListItemIdNotValid, PropertyDefinitions.RecycleBinItemId.DisplayName));

            var getCommand = SPRecycleBin.Plans.ReadCommands.GetRecycleBinItemByIdCommand(this.ClientExecutionPlanContext, recycleBinItemId, false);
            executionPlan.Commands.Add(getCommand);

            var restoreCommand = SPRecycleBin.Plans.UpdateCommands.RestoreRecycleBinItemByIdCommand(this.ClientExecutionPlanContext, true);
            executionPlan.Commands.Add(getCommand);

            executionPlan.Commands.Add(restoreCommand);

            return executionPlan;
        }

        public IExecutionPlan UpdateDocumentSetExecutionPlan()
        {
            // The list ID used below must already be present on the plan data; this method does
            // not set it.
            dynamic planData = ClientExecutionPlanContext.PlanData;

            //Instantiate Execution Plan
            SPExecutionPlan executionPlan = new SPExecutionPlan(ClientExecutionPlanContext);

            // LinkFilename is the document set's name as shown in the list, and it is the lookup
            // key for this plan.
            var linkFilename = this.InputProperties.GetPropertyStringValue("LinkFilename");
            var description = this.InputProperties.GetPropertyStringValue(PropertyDefinitions.DocumentSetDescription.Name);
            var folder = this.InputProperties.GetPropertyStringValue(PropertyDefinitions.Folder.Name);

            // The dynamic value is converted to Guid at run time, so a missing or non-Guid ListId
            // fails here rather than at compile time.
            Guid listId = planData.ListId;
            // This check comes after the list ID read, so an invalid ListId surfaces before an
            // empty name; both null and empty names throw.
            if (string.IsNullOrEmpty(linkFilename)) throw new ArgumentException(string.Format(Properties.Resources.error_FieldNullorEmpty, "LinkFilename"));

            // Each plan except restore resets this value on the shared plan data before building
            // its commands.
            planData.FileSystemObjectType = Microsoft.SharePoint.Client.FileSystemObjectType.Invalid;
            // The field definitions come from the plan data and are handed to the update command,
            // which decides which input properties map to list fields.
            IList<RuntimeField> listRuntimeFields = planData.QueryFields;
            
            var getListCommand = SPList.Plans.ReadCommands.GetListByIdCommand(this.ClientExecutionPlanContext, listId, false, false);
            executionPlan.Commands.Add(getListCommand);

            // Folder is not validated, so a null or empty value is passed through as is to the
            // name lookup.
            var getDocumentSetCommand = SPListItem.Plans.ReadCommands.GetListItemByNameCommand(this.ClientExecutionPlanContext, linkFilename, folder, false, true);
            executionPlan.Commands.Add(getDocumentSetCommand);

            // Runs last, after the list and item lookups have been queued, and receives the full
            // input property set together with the same folder.
            var updateCommand = SPListItem.Plans.UpdateCommands.UpdateListItem(this.ClientExecutionPlanContext, this.InputProperties, listRuntimeFields, true, folder, null);
            executionPlan.Commands.Add(updateCommand);
            
            return executionPlan;
        }

        public IExecutionPlan UpdateDocumentSetByIdExecutionPlan()
        {
            dynamic planData = ClientExecutionPlanContext.PlanData;

            //Instantiate Execution Plan
            SPExecutionPlan executionPlan = new SPExecutionPlan(ClientExecutionPlanContext);

            var folder = this.InputProperties.GetPropertyStringValue(PropertyDefinitions.Folder.Name);

            Guid listId = planData.ListId;
            // Any non-integer value, for example "12a" or an empty string, throws with the
            // FieldNullorEmpty message for ID.
            if (!int.TryParse(this.InputProperties.GetPropertyStringValue("ID"), out var listItemId)) throw new ArgumentException(string.Format(Properties.Resources.error_FieldNullorEmpty, "ID"));

            planData.FileSystemObjectType = Microsoft.SharePoint.Client.FileSystemObjectType.Invalid;
            IList<RuntimeField> listRuntimeFields = planData.QueryFields;

            var getListCommand = SPList.Plans.ReadCommands.GetListByIdCommand(this.ClientExecutionPlanContext, listId, false, false);
            executionPlan.Commands.Add(getListCommand);

            // Same flow as the name-based update, but the item is located by its integer ID within
            // the given folder.
            var getDocumentSetCommand = SPListItem.Plans.ReadCommands.GetListItemByIdCommand(this.ClientExecutionPlanContext, listItemId, folder, false, true);
            executionPlan.Commands.Add(getDocumentSetCommand);

            var updateCommand = SPListItem.Plans.UpdateCommands.UpdateListItem(this.ClientExecutionPlanContext, this.InputProperties, listRuntimeFields, true, folder, null);
            executionPlan.Commands.Add(updateCommand);

            return executionPlan;
        }

        public IExecutionPlan RecycleDocumentSetExecutionPlan()
        {
            dynamic planData = ClientExecutionPlanContext.PlanData;

            //Instantiate Execution Plan
            SPExecutionPlan executionPlan = new SPExecutionPlan(ClientExecutionPlanContext);

            // Only the name and folder are needed; no field definitions are read because recycling
            // changes no field values.
            var linkFilename = this.InputProperties.GetPropertyStringValue("LinkFilename");
            var folder = this.InputProperties.GetPropertyStringValue(PropertyDefinitions.Folder.Name);

            Guid listId = planData.ListId;
            if (string.IsNullOrEmpty(linkFilename)) throw new ArgumentException(string.Format(Properties.Resources.error_FieldNullorEmpty, "LinkFilename"));

            planData.FileSystemObjectType = Microsoft.SharePoint.Client.FileSystemObjectType.Invalid;

            var folderIdCommand = SPList.Plans.ReadCommands.GetListByIdCommand(this.ClientExecutionPlanContext, listId, false, false);
            executionPlan.Commands.Add(folderIdCommand);

            var getDocumentSetCommand = SPListItem.Plans.ReadCommands.GetListItemByNameCommand(this.ClientExecutionPlanContext, linkFilename, folder, false, true);
            executionPlan.Commands.Add(getDocumentSetCommand);

            // Queued after the item lookup, so the recycle acts on the document set that lookup
            // finds.
            var recycleCommand = SPListItem.Plans.UpdateCommands.RecycleListItemCommand(this.ClientExecutionPlanContext, false, true);
            executionPlan.Commands.Add(recycleCommand);

            return executionPlan;
        }

        public IExecutionPlan RecycleDocumentSetExecutionByIdPlan()
        {
            dynamic planData = ClientExecutionPlanContext.PlanData;

            //Instantiate Execution Plan
            SPExecutionPlan executionPlan = new SPExecutionPlan(ClientExecutionPlanContext);

            // Read through the Id property definition and kept as a string until it is parsed
            // further down.
            var documentSetId = this.InputProperties.GetPropertyStringValue(PropertyDefinitions.Id.Name);

            Guid listId = planData.ListId;

            planData.FileSystemObjectType = Microsoft.SharePoint.Client.FileSystemObjectType.Invalid;

            var folderIdCommand = SPList.Plans.ReadCommands.GetListByIdCommand(this.ClientExecutionPlanContext, listId, false, false);
            executionPlan.Commands.Add(folderIdCommand);

            // The ID lookup here gets an empty folder, so this plan never reads the Folder input.
            var parentFolder = string.Empty;

            // Parsing happens after the list command is queued, but a failure still throws, so the
            // partly built plan is never returned; for example "abc" raises the InvalidIdFormat
            // error.
            if(!int.TryParse(documentSetId, out int listItemId)) throw new ArgumentException(string.Format(Properties.Resources.error_InvalidIdFormat, PropertyDefinitions.Id.DisplayName));
            var getListItemCommand = SPListItem.Plans.ReadCommands.GetListItemByIdCommand(this.ClientExecutionPlanContext, listItemId, parentFolder, false, true);
            executionPlan.Commands.Add(getListItemCommand);

            var recycleCommand = SPListItem.Plans.UpdateCommands.RecycleListItemCommand(this.ClientExecutionPlanContext, false, true);
            executionPlan.Commands.Add(recycleCommand);

            return executionPlan;
        }

        public IExecutionPlan RenameDocumentSetByIdExecutionPlan()
        {
            dynamic planData = ClientExecutionPlanContext.PlanData;

            //Instantiate Execution Plan
            SPExecutionPlan executionPlan = new SPExecutionPlan(ClientExecutionPlanContext);
            var folder = this.InputProperties.GetPropertyStringValue(PropertyDefinitions.Folder.Name);

            Guid listId = planData.ListId;

            planData.FileSystemObjectType = Microsoft.SharePoint.Client.FileSystemObjectType.Invalid;

            // NewName is checked before ID, so when both are bad the caller sees the NewName error
            // first.
            var newName = this.InputProperties.GetPropertyStringValue("K2_Int_NewName");
            if (string.IsNullOrEmpty(newName)) throw new ArgumentException(string.Format(Properties.Resources.error_FieldNullorEmpty, "K2_Int_NewName"));
            // The rename command call below takes only the context and a flag, so the new name
            // reaches it only through this plan data value.
            planData.NewFileName = newName;

            // The ID is parsed after the new name is stored on the plan data; a parse failure
            // still throws before any command is queued.
            if (!int.TryParse(this.InputProperties.GetPropertyStringValue("ID"), out var listItemId)) throw new ArgumentException(string.Format(Properties.Resources.error_FieldNullorEmpty, "ID"));


            var folderIdCommand = SPList.Plans.ReadCommands.GetListByIdCommand(this.ClientExecutionPlanContext, listId, false, false);
            executionPlan.Commands.Add(folderIdCommand);

            var getDocumentSetCommand = SPListItem.Plans.ReadCommands.GetListItemByIdCommand(this.ClientExecutionPlanContext, listItemId, folder, false, true);
            executionPlan.Commands.Add(getDocumentSetCommand);

            // Added last, so the rename applies to the item fetched by the ID lookup just before
            // it.
            var recycleCommand = SPListItem.Plans.UpdateCommands.RenameListItemCommand(this.ClientExecutionPlanContext, true);
            executionPlan.Commands.Add(recycleCommand);

            return executionPlan;
        }

        public IExecutionPlan RenameDocumentSetExecutionPlan()
        {
            dynamic planData = ClientExecutionPlanContext.PlanData;

            //Instantiate Execution Plan
            SPExecutionPlan executionPlan = new SPExecutionPlan(ClientExecutionPlanContext);
            var folder = this.InputProperties.GetPropertyStringValue(PropertyDefinitions.Folder.Name);

            Guid listId = planData.ListId;

            planData.FileSystemObjectType = Microsoft.SharePoint.Client.FileSystemObjectType.Invalid;

            // Validated before LinkFilename, so an empty new name is reported even when the
            // current name is also missing.
            var newName = this.InputProperties.GetPropertyStringValue("K2_Int_NewName");
            if (string.IsNullOrEmpty(newName)) throw new ArgumentException(string.Format(Properties.Resources.error_FieldNullorEmpty, "K2_Int_NewName"));
            planData.NewFileName = newName;


            var linkFilename = this.InputProperties.GetPropertyStringValue("LinkFilename");
            if (string.IsNullOrEmpty(linkFilename)) throw new ArgumentException(string.Format(Properties.Resources.error_FieldNullorEmpty, "LinkFilename"));

            var folderIdCommand = SPList.Plans.ReadCommands.GetListByIdCommand(this.ClientExecutionPlanContext, listId, false, false);
            executionPlan.Commands.Add(folderIdCommand);

            // The current name and folder locate the existing document set; the new name is used
            // only by the rename step that follows.
            var getDocumentSetCommand = SPListItem.Plans.ReadCommands.GetListItemByNameCommand(this.ClientExecutionPlanContext, linkFilename, folder, false, true);
            executionPlan.Commands.Add(getDocumentSetCommand);

            var recycleCommand = SPListItem.Plans.UpdateCommands.RenameListItemCommand(this.ClientExecutionPlanContext, true);
            executionPlan.Commands.Add(recycleCommand);

            return executionPlan;
        }

        #endregion

    }
}
