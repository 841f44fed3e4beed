/*
 * Builds SharePoint client execution plans for folder changes: rename, recycle, restore from the
 * recycle bin, granting or removing a user or group permission, breaking permission inheritance
 * and deleting unique permissions. Each method except the restore starts from the
 * folder-preparation plan that ReadPlanIndex produces with the same context and inputs. It then
 * appends its own commands and returns the plan for a caller to run. Values pass between steps
 * through the shared, dynamically typed PlanData on ClientExecutionPlanContext, which holds the
 * folder URL and the property retrieval lists.
 */
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFolder.Plans
{
    using Web = Microsoft.SharePoint.Client.Web;
    using Service = SourceCode.SmartObjects.Services.ServiceSDK.Objects.Service;

    /// <summary>
    /// Reuses the list-item plan base for its context, service properties, inputs and parameters.
    /// Every method builds a new plan on each call and keeps no state of its own beyond that
    /// context.
    /// </summary>
    public class UpdatePlanIndex : SPListItem.Plans.SPListItemPlanBase
    {
        public UpdatePlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, Service serviceProperties, IList<Property> inputProperties, IList<MethodParameter> parameters)
            : base(clientExecutionPlanContext, serviceProperties, inputProperties, parameters) { }

        /// <summary>
        /// Counterpart to Microsoft.SharePoint.Client.Folder.Rename(String value)
        /// </summary>
        /// <returns>An execution plan to complete the operation.</returns>
        public IExecutionPlan RenameFolderExecutionPlan()
        {
            // A separate ReadPlanIndex is built over the same context so the folder-lookup
            // commands end up first in the returned plan, ahead of the rename command.
            IExecutionPlan executionPlan = new ReadPlanIndex(
                ClientExecutionPlanContext,
                base.ServiceProperties,
                base.InputProperties,
                base.Parameters)
                .PrepareFolderExecutionPlan();

            // The new name is read as a string and handed to the rename command unchanged.
            string newFolderName = InputProperties.GetPropertyStringValue(PropertyDefinitions.NewName.Name);

            // The folder listing is added before the rename command, so it comes earlier in the
            // plan's command list.
            SPClientCommand allFoldersCommand = ReadCommands.GetAllFoldersAllLevelsDeep(ClientExecutionPlanContext, true);

            executionPlan.Commands.Add(allFoldersCommand);

            // PlanData is typed dynamic, so the member reads and writes below are bound at run
            // time and not checked by the compiler.
            dynamic dynamicPlanData = ClientExecutionPlanContext.PlanData;

            // The URL is read while the plan is being built, so it holds whatever value
            // PlanData.Folder has at this point.
            string folderUrl = dynamicPlanData.Folder;

            SPClientCommand cmd = UpdateCommands.RenameFolderCommand(
                ClientExecutionPlanContext,
                folderUrl,
                newFolderName);

            //query props
            Expression<Func<Web, object>>[] WebCollectionRetrievals = { w => w.ServerRelativeUrl };
            // This sets PlanData.WebRetrievals on the shared context so the web's
            // ServerRelativeUrl is among the properties requested. It replaces any retrieval list
            // already stored there.
            dynamicPlanData.WebRetrievals = WebCollectionRetrievals;

            // The rename command goes last, after the preparation and folder-listing commands.
            executionPlan.Commands.Add(cmd);

            return executionPlan;
        }

        /// <summary>
        /// Counterpart to Microsoft.SharePoint.Client.Folder.Recycle()
        /// </summary>
        /// <returns>An execution plan to complete the operation.</returns>
        public IExecutionPlan RecycleFolderExecutionPlan()
        {
            // Recycling uses only the preparation plan plus one command and adds no extra folder
            // listing.
            IExecutionPlan executionPlan = new ReadPlanIndex(
                ClientExecutionPlanContext,
                base.ServiceProperties,
                base.InputProperties,
                base.Parameters)
                .PrepareFolderExecutionPlan();

            dynamic dynamicPlanData = ClientExecutionPlanContext.PlanData;

            // This method reads the path from PlanData.FolderPath, not the PlanData.Folder member
            // that the other folder methods use.
            string folderUrl = dynamicPlanData.FolderPath;

            SPClientCommand cmd = UpdateCommands.RecycleFolderCommand(ClientExecutionPlanContext, folderUrl);

            executionPlan.Commands.Add(cmd);

            return executionPlan;
        }

        /// <summary>
        /// Counterpart to Microsoft.SharePoint.Client.RecycleBinItem.Restore()
        /// </summary>
        /// <returns>An execution plan to complete the operation.</returns>
        public IExecutionPlan RestoreFolderExecutionPlan()
        {
            // Guid.TryParse returns false for a null, empty or malformed value, so all of these
            // cases lead to the exception below.
            bool hasValidId = Guid.TryParse(InputProperties.GetPropertyStringValue(PropertyDefinitions.RecycleBinItemId.Name), out Guid id);

            if (!hasValidId)
            {
                // The message is built from the error_FieldFormat resource with the property's
                // display name.
                throw new ArgumentException(string.Format(Properties.Resources.error_FieldFormat, PropertyDefinitions.RecycleBinItemId.DisplayName));
            }

            dynamic dynamicPlanData = ClientExecutionPlanContext.PlanData;

            // Restoring starts from an empty SPExecutionPlan and skips the folder-preparation
            // plan, because the item is found by its recycle bin ID.
            var executionPlan = new SPExecutionPlan(ClientExecutionPlanContext);

            // The default recycle bin retrievals are stored on PlanData before the read command is
            // created. This ensures they are already set when that command is built.
            Expression<Func<RecycleBinItem, object>>[] RecycleBinItemRetrievals = SPRecycleBin.Plans.PropertyRetrievals.GetDefaultRecycleBinRetrievals();

            //query props
            dynamicPlanData.RecycleBinItemRetrievals = RecycleBinItemRetrievals;

            // The ID parsed above is passed to the read command. The restore command that follows
            // gets only the context, not the ID.
            SPClientCommand readCommand = SPRecycleBin.Plans.ReadCommands.GetRecycleBinItemByIdCommand(ClientExecutionPlanContext, id);

            executionPlan.Commands.Add(readCommand);

            SPClientCommand updateCmd = SPRecycleBin.Plans.UpdateCommands.RestoreRecycleBinItemByIdCommand(ClientExecutionPlanContext);

            executionPlan.Commands.Add(readCommand);

            // The restore command is added after the read command(s), so it comes last in the
            // plan.
            executionPlan.Commands.Add(updateCmd);

            return executionPlan;
        }

        /// <summary>
        /// Counterpart to SourceCode.SmartObjects.Services.SharePoint.Actions.Folders.AddUserPermissionToFolder()
        /// </summary>
        /// <returns>An execution plan to complete the operation.</returns>
        public IExecutionPlan AddGroupOrUserPermissionToFolder()
        {
            // Both values are read before the plan is built and passed to the command unchanged. A
            // missing input simply reaches the command as whatever GetPropertyStringValue returns.
            string userAndGroup = InputProperties.GetPropertyStringValue(PropertyDefinitions.UsersAndGroups.Name);
            string permission = InputProperties.GetPropertyStringValue(PropertyDefinitions.PermissionLevel.Name);

            IExecutionPlan executionPlan = new ReadPlanIndex(
                ClientExecutionPlanContext,
                base.ServiceProperties,
                base.InputProperties,
                base.Parameters)
                .PrepareFolderExecutionPlan();

            // The folder listing here takes a third argument set to true, unlike the rename and
            // the inheritance methods. The remove-permission method uses the same arguments.
            SPClientCommand allFoldersCommand = ReadCommands.GetAllFoldersAllLevelsDeep(
                                                                    ClientExecutionPlanContext,
                                                                    true,
                                                                    true);

            executionPlan.Commands.Add(allFoldersCommand);

            dynamic dynamicPlanData = ClientExecutionPlanContext.PlanData;

            // As in the rename, the folder URL comes from PlanData.Folder at build time.
            string folderUrl = dynamicPlanData.Folder;

            SPClientCommand addUserPermissionCommand = UpdateCommands.AddGroupOrUserPermissionToFolder(
                ClientExecutionPlanContext,
                folderUrl,
                userAndGroup,
                permission);

            //query props
            Expression<Func<Web, object>>[] WebCollectionRetrievals = { w => w.ServerRelativeUrl };
            // Sets the web retrievals on PlanData to ServerRelativeUrl, the same as the rename
            // does.
            dynamicPlanData.WebRetrievals = WebCollectionRetrievals;

            // The permission command is added last, after the preparation and folder-listing
            // commands.
            executionPlan.Commands.Add(addUserPermissionCommand);

            return executionPlan;
        }

        /// <summary>
        /// Counterpart to SourceCode.SmartObjects.Services.SharePoint.Actions.Folders.RemoveUserPermisionFromFolder()
        /// </summary>
        /// <returns>An execution plan to complete the operation.</returns>
        public IExecutionPlan RemoveGroupOrUserPermissionFromFolder()
        {
            // Only the user or group is read here. No permission level is needed to remove an
            // assignment.
            string userAndGroup = InputProperties.GetPropertyStringValue(PropertyDefinitions.UsersAndGroups.Name);

            IExecutionPlan executionPlan = new ReadPlanIndex(
                ClientExecutionPlanContext,
                base.ServiceProperties,
                base.InputProperties,
                base.Parameters)
                .PrepareFolderExecutionPlan();

            // The listing arguments match those in AddGroupOrUserPermissionToFolder, so both
            // permission methods gather folders the same way.
            SPClientCommand allFoldersCommand = ReadCommands.GetAllFoldersAllLevelsDeep(
                                                                    ClientExecutionPlanContext,
                                                                    true,
                                                                    true);

            executionPlan.Commands.Add(allFoldersCommand);

            dynamic dynamicPlanData = ClientExecutionPlanContext.PlanData;

            string folderUrl = dynamicPlanData.Folder;

            SPClientCommand removeGroupOrUserPermissionFromFolderCommand = UpdateCommands.RemoveGroupOrUserPermissionFromFolder(
                ClientExecutionPlanContext,
                folderUrl,
                userAndGroup);

            //query props
            Expression<Func<Web, object>>[] WebCollectionRetrievals = { w => w.ServerRelativeUrl };
            // Sets the same ServerRelativeUrl web retrieval on PlanData as the add and rename
            // methods do.
            dynamicPlanData.WebRetrievals = WebCollectionRetrievals;

            executionPlan.Commands.Add(removeGroupOrUserPermissionFromFolderCommand);

            return executionPlan;
        }

        /// <summary>
        /// Counterpart to SourceCode.SmartObjects.Services.SharePoint.Actions.Folders.StopInheritingPermissionOnFolder()
        /// </summary>
        /// <returns>An execution plan to complete the operation.</returns>
        public IExecutionPlan StopInheritingPermissionOnFolder()
        {
            // This method and DeleteUniquePermissionsFromFolder share the same steps: preparation
            // plan, two-argument folder listing, folder URL from PlanData.Folder, then one
            // command. Neither one sets web retrievals.
            IExecutionPlan executionPlan = new ReadPlanIndex(
                ClientExecutionPlanContext,
                base.ServiceProperties,
                base.InputProperties,
                base.Parameters)
                .PrepareFolderExecutionPlan();

            SPClientCommand allFoldersCommand = ReadCommands.GetAllFoldersAllLevelsDeep(
                                                                    ClientExecutionPlanContext,
                                                                    true);

            executionPlan.Commands.Add(allFoldersCommand);

            dynamic dynamicPlanData = ClientExecutionPlanContext.PlanData;

            // The URL is taken from PlanData after the listing command has been added but before
            // the plan runs.
            string folderUrl = dynamicPlanData.Folder;

            SPClientCommand updateCommand = UpdateCommands.StopInheritingPermissionsOnFolderCommand(
                ClientExecutionPlanContext,
                folderUrl);

            executionPlan.Commands.Add(updateCommand);

            return executionPlan;
        }

        /// <summary>
        /// Counterpart to SourceCode.SmartObjects.Services.SharePoint.Actions.Folders.DeleteUniquePermissionsFromFolder()
        /// </summary>
        /// <returns>An execution plan to complete the operation.</returns>
        public IExecutionPlan DeleteUniquePermissionsFromFolder()
        {
            // Built the same way as StopInheritingPermissionOnFolder. Only the final command
            // differs.
            IExecutionPlan executionPlan = new ReadPlanIndex(
                ClientExecutionPlanContext,
                base.ServiceProperties,
                base.InputProperties,
                base.Parameters)
                .PrepareFolderExecutionPlan();

            SPClientCommand allFoldersCommand = ReadCommands.GetAllFoldersAllLevelsDeep(
                                                                    ClientExecutionPlanContext,
                                                                    true);

            executionPlan.Commands.Add(allFoldersCommand);

            dynamic dynamicPlanData = ClientExecutionPlanContext.PlanData;

            // Read from PlanData.Folder at build time, as in the other permission methods.
            string folderUrl = dynamicPlanData.Folder;

            SPClientCommand deleteUniquePermissionsFromFolderCommand = UpdateCommands.DeleteUniquePermissionsFromFolderCommand(
                ClientExecutionPlanContext,
                folderUrl);

            // The delete command comes last, so it follows the preparation and folder-listing
            // commands in the plan.
            executionPlan.Commands.Add(deleteUniquePermissionsFromFolderCommand);

            return executionPlan;
        }
    }
}
