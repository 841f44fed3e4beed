/*
 * Builds SharePoint client commands that update list item fields, rename, recycle or restore items
 * and change item permissions. Each public method first writes its arguments into the PlanData of
 * the given ClientExecutionPlanContext. It then wraps a ListItemFunctions, DocumentSetFunctions or
 * RecycleBinFunctions method in a RunVoidQuery or RunResultQuery delegate. It returns an
 * SPClientCommand holding that delegate, the context and the isTerminal flag. The wrapped
 * functions get their inputs from PlanData, not from parameters, so values stored by one command
 * stay on the context for later commands built on it unless overwritten.
 */
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans
{
    /// <summary>
    /// Provides action commands to update list item
    /// </summary> 
    public static class UpdateCommands
    {
        /// <summary>
        /// Updates meatadata fields of existing list item.
        /// </summary>
        public static SPClientCommand UpdateMetadataFields(ClientExecutionPlanContext clientExecutionPlanContext, ListItem listItem, ContentType contentType, IList<RuntimeField> fields, bool isTerminal)
        {
            // All three values are overwritten every time, even with null, so the metadata update
            // sees exactly this item, content type and field list.
            var planData = clientExecutionPlanContext.PlanData;
            planData.ContentType = contentType;
            planData.ListItem = listItem;
            planData.Fields = fields;

            // The function is handed over as a delegate and not called here; it reads the values
            // just stored in PlanData.
            var updateMetadataFields = new RunVoidQuery(new ListItemFunctions().UpdateMetadataFields);
            return new SPClientCommand(isTerminal, updateMetadataFields, clientExecutionPlanContext);
        }

        /// <summary>
        /// Updates existing list item.
        /// </summary>
        public static SPClientCommand UpdateListItem(ClientExecutionPlanContext clientExecutionPlanContext, IList<Property> inputs, IList<RuntimeField> fields, bool isTerminal, string folder = null, ContentType contentType = null)
        {
            var planData = clientExecutionPlanContext.PlanData;

            // A null content type or an empty folder leaves the existing PlanData value in place,
            // so a content type or folder stored by an earlier command on the same context is
            // still used.
            if (contentType != null)
            {
                planData.ContentType = contentType;
            }
            if (!string.IsNullOrEmpty(folder))
            {
                planData.Folder = folder;
            }

            // Default retrievals are set only when none exist yet, so a list registered earlier on
            // the context is kept as it is. The defaults load the item id, its content type id,
            // and the parent list's id, root folder name and root folder server-relative URL.
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("ListItemRetrievals"))
            {
                planData.ListItemRetrievals = new System.Linq.Expressions.Expression<Func<ListItem, object>>[] { li => li.Id, li => li.ParentList.RootFolder.Name, li => li.ContentType.Id, li => li.ParentList.RootFolder.ServerRelativeUrl, li => li.ParentList.Id };
            }

            // Unlike folder and content type, inputs and fields always replace earlier values,
            // including with null.
            planData.InputProperties = inputs;
            planData.Fields = fields;

            // RunResultQuery<ListItem> wraps a function that yields the updated ListItem, whereas
            // the metadata update uses RunVoidQuery.
            var updateListItem = new RunResultQuery<ListItem>(new ListItemFunctions().UpdateListItem);
            return new SPClientCommand(isTerminal, updateListItem, clientExecutionPlanContext);
        }

        /// <summary>
        /// Updates Default list item.
        /// </summary>
        public static SPClientCommand UpdateDefaultListItemCommand(ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal)
        {
            var planData = clientExecutionPlanContext.PlanData;

            // Nothing is stored in PlanData here, so UpdateDefaultListItem works only with what
            // earlier commands left on the context.
            var updateDefaultListItem = new RunVoidQuery(new ListItemFunctions().UpdateDefaultListItem);
            return new SPClientCommand(isTerminal, updateDefaultListItem, clientExecutionPlanContext);
        }

        /// <summary>
        /// Gives user or group a permission to list item
        /// </summary> 
        public static SPClientCommand AddUserOrGroupPermissionsToListItemCommand(ClientExecutionPlanContext clientExecutionPlanContext, string usersOrGroups, string permissions, bool isTerminal)
        {
            // Null and empty strings are both rejected with ArgumentNullException, before PlanData
            // is touched.
            if (string.IsNullOrEmpty(usersOrGroups))
            {
                throw new ArgumentNullException("usersOrGroups");
            }

            if (string.IsNullOrEmpty(permissions))
            {
                throw new ArgumentNullException("permissions");
            }

            return PrepareUserOrGroupPermissionsToListItemCommand(clientExecutionPlanContext, usersOrGroups, permissions, false, isTerminal);
        }

        /// <summary>
        /// Removes user or group a permission to list item
        /// </summary> 
        public static SPClientCommand RemoveUserOrGroupPermissionsFromListItemCommand(ClientExecutionPlanContext clientExecutionPlanContext, string usersOrGroups, bool isTerminal)
        {
            // Removal passes null permissions, which clears Permissions in PlanData. usersOrGroups
            // is not validated here; a null or empty value stores null UsersOrGroups.
            return PrepareUserOrGroupPermissionsToListItemCommand(clientExecutionPlanContext, usersOrGroups, null, true, isTerminal);
        }

        /// <summary>
        /// Prepare permissions to list item
        /// </summary>
        private static SPClientCommand PrepareUserOrGroupPermissionsToListItemCommand(ClientExecutionPlanContext clientExecutionPlanContext, string usersOrGroups, string permissions, bool isRemove, bool isTerminal)
        {
            var planData = clientExecutionPlanContext.PlanData;
            if (!string.IsNullOrEmpty(usersOrGroups))
            {
                // Entries are split on ";" and empty ones are dropped, so "a;;b;" gives ["a",
                // "b"]. Spaces are not trimmed ("a; b" gives "a" and " b"), and duplicates are
                // kept.
                var users = usersOrGroups.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                planData.UsersOrGroups = users.ToList();
            }
            else
            {
                // Set explicitly to null so that a list stored by an earlier permission command on
                // the same context is not reused.
                planData.UsersOrGroups = null;
            }

            if (!string.IsNullOrEmpty(permissions))
            {
                var perms = permissions.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                planData.Permissions = perms.ToList();
            }
            else
            {
                planData.Permissions = null;
            }

            var functions = new ListItemFunctions();

            // isRemove decides which delegate is wrapped. Both branches use the same context, so
            // the lists stored above are what the chosen function reads.
            if (isRemove)
            {
                var removeListItemPermissions = new RunVoidQuery(functions.RemoveGroupOrUserPermissionForListItem);
                return new SPClientCommand(isTerminal, removeListItemPermissions, clientExecutionPlanContext);
            }
            else
            {
                var addListItemPermissions = new RunVoidQuery(functions.AddGroupOrUserPermissionForListItem);
                return new SPClientCommand(isTerminal, addListItemPermissions, clientExecutionPlanContext);
            }
        }

        /// <summary>
        /// Stops list item inheriting permissions
        /// </summary>
        public static SPClientCommand StopInheritingPermissionsCommand(ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal)
        {
            // No PlanData is set; the function acts on whatever item the context already refers
            // to.
            var stopInheritingPermissions = new RunVoidQuery(new ListItemFunctions().StopInheritingPermissions);
            return new SPClientCommand(isTerminal, stopInheritingPermissions, clientExecutionPlanContext);
        }

        /// <summary>
        /// Renames list item Command.
        /// </summary>
        public static SPClientCommand RenameListItemCommand(ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal)
        {
            var planData = clientExecutionPlanContext.PlanData;
            // Only this command also stores isTerminal in PlanData, where RenameDocumentSet can
            // read it. The rename goes through DocumentSetFunctions rather than ListItemFunctions.
            planData.IsTerminal = isTerminal;

            var renameDocSet = new RunResultQuery<ListItem>(new DocumentSetFunctions().RenameDocumentSet);
            return new SPClientCommand(isTerminal, renameDocSet, clientExecutionPlanContext);
        }

        /// <summary>
        /// Deletes unique permissions of the list item.
        /// </summary>
        /// <param name="isTerminal">Whether this is a terminal command.</param>
        public static SourceCode.SharePoint15.Client.SPClientCommand DeleteUniquePermissionsCommand(SourceCode.SharePoint15.Client.ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal) {
            // Takes no inputs; the target item must already be in the context.
            var deleteUniquePermissions = new RunVoidQuery(new ListItemFunctions().DeleteUniquePermissions);
            return new SPClientCommand(isTerminal, deleteUniquePermissions, clientExecutionPlanContext);
        }
        /// <summary>
        /// Moves list item to the site recycle bin.
        /// </summary>
        /// <param name="ignoreMissingItem">if set to <c>true</c> ignore if item already deleted.</param>
        /// <param name="isTerminal">Whether this is a terminal command.</param>
        public static SourceCode.SharePoint15.Client.SPClientCommand RecycleListItemCommand(SourceCode.SharePoint15.Client.ClientExecutionPlanContext clientExecutionPlanContext, bool ignoreMissingItem, bool isTerminal) {
            var planData = clientExecutionPlanContext.PlanData;
            // The flag is stored for RecycleListItem, which reads it from PlanData when the
            // command runs.
            planData.IgnoreMissingItem = ignoreMissingItem;

            // RunResultQuery<Guid> wraps a function whose result is a Guid.
            var recycleListItem = new RunResultQuery<System.Guid>(new RecycleBinFunctions().RecycleListItem);
            return new SPClientCommand(isTerminal, recycleListItem, clientExecutionPlanContext);
        }

        /// <summary>
        /// Restores list item from the site recycle bin.
        /// </summary>
        /// <param name="isTerminal">Whether this is a terminal command.</param>
        public static SPClientCommand RestoreListItemCommand(ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal) {
            // Nothing is stored here; RestoreItem depends on values that earlier commands put in
            // PlanData.
            var restoreItem = new RunVoidQuery(new RecycleBinFunctions().RestoreItem);
            return new SPClientCommand(isTerminal, restoreItem, clientExecutionPlanContext);
        }
    }
}
