using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using System;
using System.Linq;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFolder.Plans
{
    /// <summary>
    /// Command Class for Updating a Folder
    /// </summary>
    public static class UpdateCommands
    {

        /// <summary>
        /// Command to recycle a folder
        /// </summary>
        /// <param name="clientExecutionPlanContext">The SPClient execution context.</param>
        /// <param name="folderPath">The folder Path.</param>
        /// <param name="isTerminal">A flag to indicate if this is the terminal command.</param>
        /// <returns>The command object that can be added to an execution plan.</returns>
        public static SPClientCommand RecycleFolderCommand(ClientExecutionPlanContext clientExecutionPlanContext, string folderPath, bool isTerminal = true)
        {
            // Plan data is shared across the plan, so this FolderPath overwrites any value an
            // earlier command stored.
            dynamic planData = clientExecutionPlanContext.PlanData;
            planData.FolderPath = folderPath;
            RunResultQuery<Guid> runResultQuery = new RecycleBinFunctions().RecycleFolder;
            return new SPClientCommand(isTerminal, runResultQuery, clientExecutionPlanContext);
        }

        /// <summary>
        /// Command to perform operation on list folder
        /// </summary>
        /// <param name="clientExecutionPlanContext">Executional Plan Context</param>
        /// <param name="folderPath">The folder whose permissions must be updated</param>
        /// <param name="usersOrGroups">; seperated string containing users or groups to add to permission</param>
        /// <param name="permissions">; seperated list of permissions to add on the users or groups</param>
        /// <param name="isTerminal">flag indicating if this is the terminal command</param>
        /// <returns>
        /// Command object which can be added to execution plan
        /// </returns>
        public static SPClientCommand AddGroupOrUserPermissionToFolder(ClientExecutionPlanContext clientExecutionPlanContext, string folderPath, string usersOrGroups, string permissions, bool isTerminal = true)
        {
            // Add needs both users and permissions; null or empty input fails here, before plan
            // data is touched.
            if (string.IsNullOrEmpty(usersOrGroups))
            {
                throw new ArgumentNullException("usersOrGroups");
            }
            if (string.IsNullOrEmpty(permissions))
            {
                throw new ArgumentNullException("permissions");
            }

            return PerpareUserOrGroupPermissionsToFolderCommand(clientExecutionPlanContext, folderPath, usersOrGroups, permissions, false, isTerminal);
        }

        /// <summary>
        /// Command to perform operation on list folder
        /// </summary>
        /// <param name="clientExecutionPlanContext">Executional Plan Context</param>
        /// <param name="folderPath">The folder whose permissions must be updated</param>
        /// <param name="usersOrGroups">; seperated string containing users or groups to remove permission from</param>
        /// <param name="isTerminal">flag indicating if this is the terminal command</param>
        /// <returns>
        /// Command object which can be added to execution plan
        /// </returns>
        public static SPClientCommand RemoveGroupOrUserPermissionFromFolder(ClientExecutionPlanContext clientExecutionPlanContext, string folderPath, string usersOrGroups, bool isTerminal = true)
        {
            // Removal passes null permissions, so Permissions in plan data is always set to null
            // for this command.
            return PerpareUserOrGroupPermissionsToFolderCommand(clientExecutionPlanContext, folderPath, usersOrGroups, null, true, isTerminal);
        }

        /// <summary>
        /// Command to remove unique permission from Folder
        /// </summary>
        /// <param name="clientExecutionPlanContext">Executional Plan Context</param>
        /// <param name="folderPath">The folder where unique permissions need to be removed</param>
        /// <param name="isTerminal">flag indicating if this is the terminal command</param>
        /// <returns>
        /// Command object which can be added to execution plan
        /// </returns>
        public static SPClientCommand DeleteUniquePermissionsFromFolderCommand(ClientExecutionPlanContext clientExecutionPlanContext, string folderPath, bool isTerminal = true)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            planData.FolderPath = folderPath;
            RunVoidQuery runVoidQuery = new ListFunctions().DeleteUniquePermissionsFromFolder;
            return new SPClientCommand(isTerminal, runVoidQuery, clientExecutionPlanContext);
        }

        /// <summary>
        /// Helper function to Perpare Folder Permission command
        /// </summary>
        /// <param name="clientExecutionPlanContext">Execution Plan context</param>
        /// <param name="folderPath">Folder to update on</param>
        /// <param name="usersOrGroups">; seperated list of users or groups to perform operation on</param>
        /// <param name="permissions">; sepearted list of permission to add or remove</param>
        /// <param name="isRemove">indicates whether to perform remove or add operation</param>
        /// <param name="isTerminal">indicates if command should be terminal</param>
        /// <returns>Command to do add or remove permission</returns>
        private static SPClientCommand PerpareUserOrGroupPermissionsToFolderCommand(ClientExecutionPlanContext clientExecutionPlanContext, string folderPath, string usersOrGroups, string permissions, bool isRemove, bool isTerminal)
        {

            // Every value below is written into the shared plan data, which the returned query
            // reads when it runs, not when this method returns.
            dynamic planData = clientExecutionPlanContext.PlanData;
            planData.FolderPath = folderPath;
            if (!string.IsNullOrEmpty(usersOrGroups))
            {
                // Empty entries are dropped, so "alice;;bob;" gives two names; a string of only
                // semicolons gives an empty list rather than null.
                string[] usersOrGroupsArray = usersOrGroups.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                planData.UsersOrGroups = usersOrGroupsArray.ToList();
            }
            else
            {
                // Null is stored explicitly so a list left by an earlier command in the same plan
                // does not carry over.
                planData.UsersOrGroups = null;
            }

            if (!string.IsNullOrEmpty(permissions))
            {
                string[] permissionArray = permissions.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                planData.Permissions = permissionArray.ToList();
            }
            else
            {
                // Cleared for the same reason as the users, so a remove never sees permissions
                // from a previous add.
                planData.Permissions = null;
            }

            //Setup execution plan context.
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("FolderRetrievals"))
            {
                // Retrievals set earlier by a caller take precedence; the defaults of server
                // relative URL and list item fields apply only when none are present.
                planData.FolderRetrievals = new System.Linq.Expressions.Expression<Func<Folder, object>>[]
                {
                    f => f.ServerRelativeUrl,
                    f => f.ListItemAllFields
                };
            }

            ListFunctions listFunctions = new ListFunctions();

            // Both branches share the plan data prepared above; only the query that reads it
            // differs.
            if (isRemove)
            {
                RunVoidQuery runVoidQuery = listFunctions.RemoveGroupOrUserPermissionFromFolder;
                return new SPClientCommand(isTerminal, runVoidQuery, clientExecutionPlanContext);
            }

            RunVoidQuery addRunVoidQuery = listFunctions.AddGroupOrUserPermissionToFolder;
            return new SPClientCommand(isTerminal, addRunVoidQuery, clientExecutionPlanContext);
        }
    

        /// <summary>
        /// Command to rename a folder, found among PlanData.Folders by its url.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The SPClient execution context.</param>
        /// <param name="folderPath">The folder Path.</param>
        /// <param name="newFolderName">The new name of the folder.</param>
        /// <param name="isTerminal">A flag to indicate if this is the terminal command.</param>
        /// <returns>The command object that can be added to an execution plan.</returns>
        public static SPClientCommand RenameFolderCommand(ClientExecutionPlanContext clientExecutionPlanContext, string folderPath, string newFolderName, bool isTerminal = true)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            planData.FolderPath = folderPath;
            planData.NewFolderName = newFolderName;
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("FolderRetrievals"))
            {
                planData.FolderRetrievals = new System.Linq.Expressions.Expression<Func<Folder, object>>[] { f => f.ServerRelativeUrl, f => f.Name };
            }

            RunResultQuery<Folder> runResultQuery = new ListFunctions().RenameFolder;
            return new SPClientCommand(isTerminal, runResultQuery, clientExecutionPlanContext);
        }

        /// <summary>
        /// Command to give a folder its own permissions, copied from its parent.
        /// </summary>
        /// <param name="clientExecutionPlanContext">Executional Plan Context</param>
        /// <param name="folderPath">The folder that stops inheriting</param>
        /// <param name="isTerminal">flag indicating if this is the terminal command</param>
        /// <returns>Command object which can be added to execution plan</returns>
        public static SPClientCommand StopInheritingPermissionsOnFolderCommand(ClientExecutionPlanContext clientExecutionPlanContext, string folderPath, bool isTerminal = true)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            planData.FolderPath = folderPath;
            RunVoidQuery runVoidQuery = new ListFunctions().StopInheritingPermissionsOnFolder;
            return new SPClientCommand(isTerminal, runVoidQuery, clientExecutionPlanContext);
        }
    }
}
