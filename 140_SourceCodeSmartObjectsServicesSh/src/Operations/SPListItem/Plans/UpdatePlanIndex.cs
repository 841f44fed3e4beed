/*
 * Builds execution plans for SharePoint list item operations: changing item permissions, recycling
 * and restoring items, copying or moving items between sites, and updating item fields. Each
 * public method returns an SPExecutionPlan whose Commands list holds, in order, the reads an
 * operation needs followed by the command that acts. Most methods start from the private helper,
 * which reads the list and then the item named by the ID input. Methods pass settings to the
 * commands through the shared ClientExecutionPlanContext.PlanData, such as which list, item and
 * folder properties to retrieve and flags like IgnoreMissingList and IsMoveOperation. The move
 * plans are the copy plans with IsMoveOperation set.
 */
using System;
using System.ComponentModel;
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Security.Permissions;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPList;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPRecycleBin;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans
{
    using Service = SourceCode.SmartObjects.Services.ServiceSDK.Objects.Service;

    /// <summary>
    /// Plan builder for single list items; it keeps no state of its own and relies on the context,
    /// service settings, input properties and parameters handed to the base class.
    /// </summary>
    public class UpdatePlanIndex : SPListItemPlanBase
    {
        public UpdatePlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, Service serviceProperties, IList<Property> inputProperties, IList<MethodParameter> parameters) : base(clientExecutionPlanContext, serviceProperties, inputProperties, parameters)
        {
        }

        /// <summary>
        /// Returns the list-and-item read plan with one added command that grants the users or
        /// groups in the UsersAndGroups input the level named by the PermissionLevel input.
        /// </summary>
        public IExecutionPlan AddGroupOrUserPermissionToListItemById()
        {
            var usersOrGroups = InputProperties.GetPropertyStringValue(PropertyDefinitions.UsersAndGroups.Name);
            var permissionLevel = InputProperties.GetPropertyStringValue(PropertyDefinitions.PermissionLevel.Name);

            IExecutionPlan executionPlan = PrepareGetListAndItemByIdOperationExecutionPlan();

            var addUserPermissionsCommandToListItemCommand = UpdateCommands.AddUserOrGroupPermissionsToListItemCommand(
                ClientExecutionPlanContext,
                usersOrGroups,
                permissionLevel,
                true);

            executionPlan.Commands.Add(addUserPermissionsCommandToListItemCommand);

            return executionPlan;
        }

        /// <summary>
        /// Returns the list-and-item read plan with one added command that removes the permissions
        /// of the users or groups in the UsersAndGroups input.
        /// </summary>
        public IExecutionPlan RemoveUserOrGroupPermissionFromListItemByIdExecutionPlan()
        {
            var usersOrGroups = InputProperties.GetPropertyStringValue(PropertyDefinitions.UsersAndGroups.Name);

            IExecutionPlan executionPlan = PrepareGetListAndItemByIdOperationExecutionPlan();

            var removeUserOrGroupPermissionFromListItemCommand = UpdateCommands.RemoveUserOrGroupPermissionsFromListItemCommand(
                ClientExecutionPlanContext,
                usersOrGroups,
                true);

            executionPlan.Commands.Add(removeUserOrGroupPermissionFromListItemCommand);

            return executionPlan;
        }

        /// <summary>
        /// Returns the list-and-item read plan with one added command that stops the item
        /// inheriting permissions; it reads no other input.
        /// </summary>
        public IExecutionPlan StopInheritingPermissionOnListItemByIdExecutionPlan()
        {
            IExecutionPlan executionPlan = PrepareGetListAndItemByIdOperationExecutionPlan();

            var stopInheritingPermissionOnListItemCommand = UpdateCommands.StopInheritingPermissionsCommand(
                ClientExecutionPlanContext,
                true);

            executionPlan.Commands.Add(stopInheritingPermissionOnListItemCommand);

            return executionPlan;
        }

        /// <summary>
        /// Returns the list-and-item read plan with one added command that deletes the item's
        /// unique permissions; like the method above, it needs only the ID input.
        /// </summary>
        public IExecutionPlan DeleteUniquePermissionsOnListItemByIdExecutionPlan()
        {
            IExecutionPlan executionPlan = PrepareGetListAndItemByIdOperationExecutionPlan();

            var deleteUniquePermissionsCommand = UpdateCommands.DeleteUniquePermissionsCommand(
                ClientExecutionPlanContext,
                true);

            executionPlan.Commands.Add(deleteUniquePermissionsCommand);

            return executionPlan;
        }

        public IExecutionPlan RecycleListItemExcecutionPlan()
        {
            IExecutionPlan executionPlan = PrepareGetListAndItemByIdOperationExecutionPlan();

            // IgnoreMissingItem defaults to false when the input is not supplied, and the value is
            // passed to the recycle command.
            var ignoreMissingItem = ServiceObjectHelper.GetPropertyValue(PropertyDefinitions.IgnoreMissingItem.Name, InputProperties, false);

            // Replaces the item retrievals in the shared plan data so that only the item Id is
            // requested for the recycle.
            ClientExecutionPlanContext.PlanData.ListItemRetrievals = new Expression<Func<ListItem, object>>[]
            {
                item => item.Id
            };

            var spClientCommand = UpdateCommands.RecycleListItemCommand(
                ClientExecutionPlanContext,
                ignoreMissingItem,
                true);

            executionPlan.Commands.Add(spClientCommand);

            return executionPlan;
        }

        /// <summary>
        /// Restores from the recycle bin by the Guid in the RecycleBinItemId input rather than by
        /// the list item ID, so it builds its own plan and does not use the list-and-item helper.
        /// </summary>
        public IExecutionPlan RestoreListItemExcecutionPlan()
        {
            var inputPropValue = Guid.Empty;
            // A missing or non-Guid value, for example "42", fails TryParse and throws an
            // ArgumentException before any command is built.
            if (!Guid.TryParse(InputProperties.GetPropertyStringValue(PropertyDefinitions.RecycleBinItemId.Name), out inputPropValue))
            {
                throw new ArgumentException(string.Format(Properties.Resources.error_ListItemIdNotValid, PropertyDefinitions.RecycleBinItemId.DisplayName));
            }

            SPExecutionPlan executionPlan = new SPExecutionPlan(ClientExecutionPlanContext);

            // Default recycle bin item retrievals.
            ClientExecutionPlanContext.PlanData.RecycleBinItemRetrievals = SPRecycleBin.Plans.PropertyRetrievals.GetDefaultRecycleBinRetrievals();

            // This command needs to get Recycle Bin item by Id.
            var getRecycleBinItemCommand = SPRecycleBin.Plans.ReadCommands.GetRecycleBinItemByIdCommand(
                ClientExecutionPlanContext,
                inputPropValue,
                false);

            executionPlan.Commands.Add(getRecycleBinItemCommand);

            var spClientCommand = SPRecycleBin.Plans.UpdateCommands.RestoreRecycleBinItemByIdCommand(ClientExecutionPlanContext, true);

            executionPlan.Commands.Add(getRecycleBinItemCommand);
            executionPlan.Commands.Add(spClientCommand);

            return executionPlan;
        }

        /// <summary>
        /// Builds the same plan as CopyListItemFromExecutionPlan and then sets IsMoveOperation on
        /// the shared plan data; the flag is the only difference from the copy.
        /// </summary>
        public IExecutionPlan MoveListItemFromExecutionPlan()
        {
            IExecutionPlan executionPlan = CopyListItemFromExecutionPlan();
            ClientExecutionPlanContext.PlanData.IsMoveOperation = true;
            return executionPlan;
        }

        /// <summary>
        /// Copies an item from a source site and list, given by the SourceSiteUrl, SourceListTitle
        /// and ID inputs, into the list whose id is already in the plan data, using the Folder
        /// input as the source folder path. The ID input is parsed with Int32.Parse, which throws
        /// on a non-numeric value.
        /// </summary>
        public IExecutionPlan CopyListItemFromExecutionPlan()
        {
            var clientContext = ClientExecutionPlanContext.PlanData;
            var sourceSiteUrl = InputProperties.GetPropertyStringValue(PropertyDefinitions.SourceSiteUrl.Name);
            var sourceListTitle = InputProperties.GetPropertyStringValue(PropertyDefinitions.SourceListTitle.Name);
            var sourceFolderServerRelativeUrl = InputProperties.GetPropertyStringValue(PropertyDefinitions.Folder.Name);

            SPExecutionPlan executionPlan = new SPExecutionPlan(ClientExecutionPlanContext);

            // Get the list
            Guid listId = clientContext.ListId;
            // The list by id is read with copy-specific retrievals, and a missing list is not
            // ignored.
            clientContext.ListRetrievals = SPList.Plans.PropertyRetrievals.GetListRetrievalsForCopyListItem();
            clientContext.IgnoreMissingList = false;
            var getListByIdCommand = SPList.Plans.ReadCommands.GetListByIdCommand(ClientExecutionPlanContext, listId, false, true);
            executionPlan.Commands.Add(getListByIdCommand);

            // Get the list item
            var sourceItemId = Int32.Parse(InputProperties.GetPropertyStringValue(PropertyDefinitions.Id.Name));
            // A separate context for the source site, built from the current one, so the source
            // list and item are read from that site.
            var sourceClientContext = new Context(sourceSiteUrl, ClientExecutionPlanContext.Context);
            var getSourceListByTitleCommand = SPList.Plans.ReadCommands.GetListForForeignContextByTitleCommand(ClientExecutionPlanContext, sourceClientContext, sourceListTitle, false);
            // Item retrievals are set before the source item command is created so that command
            // uses the copy retrievals.
            clientContext.ListItemRetrievals = PropertyRetrievals.GetListItemRetrievalsForCopy();
            var getSourceItemByIdCommand = ReadCommands.GetListItemByIdForForeignContextCommand(ClientExecutionPlanContext, sourceClientContext, sourceItemId, false,true);

            // Get the source folder
            clientContext.FolderRetrievals = new Expression<Func<Folder, object>>[]
            {
                folder => folder.Name,
                folder => folder.ServerRelativeUrl
            };

            // Create command
            var spClientCommand = CreateCommands.CopyListItemCommand(
                ClientExecutionPlanContext,
                sourceClientContext,
                true,
                false,
                sourceFolderServerRelativeUrl,
                null);

            // Commands run in this order: the target list by id, the source list by title, the
            // source item by id, and then the copy.
            executionPlan.Commands.Add(getSourceListByTitleCommand);
            executionPlan.Commands.Add(getSourceItemByIdCommand);
            executionPlan.Commands.Add(spClientCommand);

            return executionPlan;
        }

        /// <summary>
        /// Builds the same plan as CopyListItemExecutionPlan and then sets IsMoveOperation on the
        /// shared plan data.
        /// </summary>
        public IExecutionPlan MoveListItemExecutionPlan()
        {
            IExecutionPlan executionPlan = CopyListItemExecutionPlan();
            ClientExecutionPlanContext.PlanData.IsMoveOperation = true;
            return executionPlan;
        }

        /// <summary>
        /// Copies the item named by the ID input from the list in the plan data to the list named
        /// by DestinationListTitle on the site in DestinationSiteUrl, placing it at
        /// DestinationFolderPath. The ID is parsed with Int32.Parse and throws on a non-numeric
        /// value.
        /// </summary>
        public IExecutionPlan CopyListItemExecutionPlan()
        {
            var clientContext = ClientExecutionPlanContext.PlanData;
            var sourceSiteUrl = InputProperties.GetPropertyStringValue(PropertyDefinitions.DestinationSiteUrl.Name);
            var destinationListTitle = InputProperties.GetPropertyStringValue(PropertyDefinitions.DestinationListTitle.Name);
            var sourceFolderPath = InputProperties.GetPropertyStringValue(PropertyDefinitions.DestinationFolderPath.Name);

            SPExecutionPlan executionPlan = new SPExecutionPlan(ClientExecutionPlanContext);

            // Get the list item
            var sourceItemId = Int32.Parse(InputProperties.GetPropertyStringValue(PropertyDefinitions.Id.Name));

            // Get the list
            Guid listId = clientContext.ListId;
            // The current list is read by id with copy retrievals, and a missing list is not
            // ignored.
            clientContext.ListRetrievals = SPList.Plans.PropertyRetrievals.GetListRetrievalsForCopyListItem();
            clientContext.IgnoreMissingList = false;
            var getListByIdCommand = SPList.Plans.ReadCommands.GetListByIdCommand(ClientExecutionPlanContext, listId, false, false);
            executionPlan.Commands.Add(getListByIdCommand);

            clientContext.ListItemRetrievals = PropertyRetrievals.GetListItemRetrievalsForCopy();
            // The item is read from the current list with an empty folder value.
            var scrListItemCommand = ReadCommands.GetListItemByIdCommand(ClientExecutionPlanContext, sourceItemId, string.Empty, false, true);
            executionPlan.Commands.Add(scrListItemCommand);

            // compute folder path
            string relativeSiteUrl = clientContext.RelativeSiteUrl;
            // Path of the item's attachments folder, built from values already in the plan data
            // when this method runs. For example, RelativeSiteUrl "/sites/a", ListName "Tasks" and
            // ID 7 give "/sites/a/Lists/Tasks/Attachments/7".
            string attachmentsFolderPath = relativeSiteUrl + string.Format("/Lists/{0}", clientContext.ListName) + "/Attachments/" + sourceItemId;
            clientContext.AttachmentsFolderPath = attachmentsFolderPath;

            // Get the destination folder
            clientContext.FolderRetrievals = new Expression<Func<Folder, object>>[]
            {
                folder => folder.Name,
                folder => folder.ServerRelativeUrl
            };

            // Get the destination client context
            var sourceClientContext = new Context(sourceSiteUrl, ClientExecutionPlanContext.Context);

            // Reads the destination list by title through the context built for the
            // DestinationSiteUrl input.
            var getDestinationListByTitleCommand = SPList.Plans.ReadCommands.GetListForForeignContextByTitleCommand(ClientExecutionPlanContext, sourceClientContext, destinationListTitle, true);

            // Create command
            var spClientCommand = CreateCommands.CopyListItemCommand(ClientExecutionPlanContext, sourceClientContext, true, true, sourceFolderPath, null);

            // The final order is the list by id, the item by id, the destination list by title,
            // and then the copy.
            executionPlan.Commands.Add(getDestinationListByTitleCommand);
            executionPlan.Commands.Add(spClientCommand);

            return executionPlan;
        }
    

        /// <summary>
        /// Reads the list and the item given by the ID input, then writes the other inputs to it.
        /// A list-specific method names its list, which is read by title when the plan has no
        /// list id.
        /// </summary>
        public IExecutionPlan UpdateListItemByIdPlan(string listName = null)
        {
            // With a listName, the helper reads the list by that title unless the plan data
            // already has a ListId.
            IExecutionPlan executionPlan = PrepareGetListAndItemByIdOperationExecutionPlan(listName);

            // Only populated input properties become runtime fields, so the update command writes
            // just the supplied values.
            var fields = RuntimeHelper.GetPopulatedInputPropertiesAsRumtimeFields(ClientExecutionPlanContext.Context, InputProperties);
            executionPlan.Commands.Add(UpdateCommands.UpdateListItem(ClientExecutionPlanContext, InputProperties, fields, true));

            return executionPlan;
        }

        /// <summary>
        /// The commands that read the list and the item given by the ID input, for the commands
        /// that act on that item.
        /// </summary>
        private IExecutionPlan PrepareGetListAndItemByIdOperationExecutionPlan(string listName = null)
        {
            // The ID input must parse as an int; for example, an empty value or "abc" throws an
            // ArgumentException that names "ID".
            int id;
            if (!int.TryParse(InputProperties.GetPropertyStringValue(PropertyDefinitions.Id.Name), out id))
                throw new ArgumentException(string.Format(Properties.Resources.error_InvalidRequiredInputProperty, "ID"));

            var executionPlan = new SPExecutionPlan(ClientExecutionPlanContext);
            // The list is read with minimal retrievals and is not allowed to be missing.
            ClientExecutionPlanContext.PlanData.IgnoreMissingList = false;
            ClientExecutionPlanContext.PlanData.ListRetrievals = PropertyRetrievals.GetMinimalListRetrievals();

            // The title read is chosen only when listName is non-empty and no ListId exists in the
            // plan data. For example, "Tasks" with no ListId reads by title; in every other case
            // the ListId from the plan data is cast to Guid and used.
            executionPlan.Commands.Add(!string.IsNullOrEmpty(listName) && !ClientExecutionPlanContext.PropertyExistsInPlanData("ListId")
                ? SPList.Plans.ReadCommands.GetListByTitleCommand(ClientExecutionPlanContext, listName, false, false)
                : SPList.Plans.ReadCommands.GetListByIdCommand(ClientExecutionPlanContext, (Guid)ClientExecutionPlanContext.PlanData.ListId, false, false));
            // The item read comes second and uses the parsed id and the folder value from the
            // input properties.
            executionPlan.Commands.Add(ReadCommands.GetListItemByIdCommand(ClientExecutionPlanContext, id, InputProperties.GetFolderValue(), false, false));
            // Stores the same context on the plan before returning it, so callers can add their
            // own command to its Commands list.
            executionPlan.ClientExecutionPlanContext = ClientExecutionPlanContext;
            return executionPlan;
        }
    }
}
