using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client.Objects;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Results;
using SourceCode.SharePoint15.Client.CSOMFunctions.BatchOperations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans
{
    /// <summary>
    /// Builds single commands over the shared plan context; each writes its inputs into the
    /// context's PlanData, so commands built against one context see each other's values.
    /// </summary>
    public static class UpdateCommands
    {
        #region Permission methods

        /// <summary>
        /// This method will prepare a command to Add user or group permissions to list
        /// </summary>
        /// <param name="clientExecutionPlanContext">Client Execution Plan Context</param>
        /// <param name="usersOrGroups"></param>
        /// <param name="permissions"></param>
        /// <returns><see cref="SPClientCommand"/></returns>
        public static SPClientCommand AddUserOrGroupPermissionsToListCommand(ClientExecutionPlanContext clientExecutionPlanContext, string usersOrGroups, string permissions, bool isTerminal)
        {
            // Add checks both inputs here, while remove passes usersOrGroups through unchecked, so
            // an empty value on remove reaches the command as a null list.
            if (string.IsNullOrEmpty(usersOrGroups))
            {
                throw new ArgumentNullException(nameof(usersOrGroups));
            }

            if (string.IsNullOrEmpty(permissions))
            {
                throw new ArgumentNullException(nameof(permissions));
            }

            return PrepareListUserOrGroupPermissionCommand(clientExecutionPlanContext, usersOrGroups, permissions, false, isTerminal);
        }

        /// <summary>
        /// This method will prepare a command to Remove user or group permissions from list
        /// </summary>
        /// <param name="clientExecutionPlanContext">Client Execution Plan Context</param>
        /// <param name="usersOrGroups">Splitted with ; char</param>
        /// <returns><see cref="SPClientCommand"/></returns>
        public static SPClientCommand RemoveUserOrGroupPermissionsFromListCommand(ClientExecutionPlanContext clientExecutionPlanContext, string usersOrGroups, bool isTerminal)
        {
            return PrepareListUserOrGroupPermissionCommand(clientExecutionPlanContext, usersOrGroups, null, true, isTerminal);
        }

        #endregion

        /// <summary>
        /// This method will prepare a command to Add or Remove user or group permissions on list using an instance of <see cref="ListFunctions"/>
        /// </summary>
        /// <param name="clientExecutionPlanContext">Client Execution Plan Context</param>
        /// <param name="usersOrGroups">Splitted with ; char</param>
        /// <param name="permissions">Splitted with ; char</param>
        /// <returns><see cref="SPClientCommand"/></returns>
        private static SPClientCommand PrepareListUserOrGroupPermissionCommand(ClientExecutionPlanContext clientExecutionPlanContext, string usersOrGroups, string permissions, bool isRemove, bool isTerminal)
        {
            var data = clientExecutionPlanContext.PlanData;

            // An empty or null list clears UsersOrGroups rather than keeping a value left in
            // PlanData by an earlier command on the same context.
            if (!string.IsNullOrEmpty(usersOrGroups))
            {
                // Entries are separated by ";" and empty entries are dropped, so "a;;b;" yields
                // two names and ";" yields an empty list, not null.
                string[] __usersOrGroups = usersOrGroups.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                data.UsersOrGroups = __usersOrGroups.ToList();
            }
            else
            {
                data.UsersOrGroups = null;
            }

            // Null is stored on remove, so PlanData never carries permissions left over from an
            // earlier add.
            if (!string.IsNullOrEmpty(permissions))
            {
                string[] __permissions = permissions.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                data.Permissions = __permissions.ToList();
            }
            else
            {
                data.Permissions = null;
            }

            ListFunctions __listFuncs = new ListFunctions();

            // Both branches only bind a ListFunctions method; nothing runs against the server
            // until the plan executes the command.
            if (isRemove)
            {
                RunVoidQuery __command = new RunVoidQuery(__listFuncs.RemoveGroupOrUserPermission);
                return new SPClientCommand(isTerminal, __command, clientExecutionPlanContext);
            }

            RunVoidQuery _command = new RunVoidQuery(__listFuncs.AddGroupOrUserPermission);

            return new SPClientCommand(isTerminal, _command, clientExecutionPlanContext);            
        }

        /// <summary>
        /// This method will prepare a command to Recycle List using an instance of <see cref="RecycleBinFunctions.RecycleList"/>
        /// </summary>
        /// <param name="clientExecutionPlanContext">Client Execution Plan Context</param>
        /// <returns><see cref="SPClientCommand"/></returns>
        public static SPClientCommand RecycleListCommand(ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal)
        {
            // The recycle function returns a Guid, which is why this uses a result query rather
            // than a void query.
            RunResultQuery<Guid> __command = new RunResultQuery<Guid>(new RecycleBinFunctions().RecycleList);
            return new SPClientCommand(isTerminal, __command, clientExecutionPlanContext);
        }
    

        /// <summary>
        /// This method will prepare a command to let the list inherit its permissions again
        /// </summary>
        /// <param name="clientExecutionPlanContext">Client Execution Plan Context</param>
        /// <returns><see cref="SPClientCommand"/></returns>
        public static SPClientCommand DeleteUniquePermissionsFromListByIdCommand(ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal)
        {
            return new SPClientCommand(isTerminal, new RunVoidQuery(new ListFunctions().DeleteUniquePermissions), clientExecutionPlanContext);
        }

        /// <summary>
        /// This method will prepare a command to give the list its own permissions
        /// </summary>
        /// <param name="clientExecutionPlanContext">Client Execution Plan Context</param>
        /// <returns><see cref="SPClientCommand"/></returns>
        public static SPClientCommand StopInheritingPermissionsOnListByIdCommand(ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal)
        {
            return new SPClientCommand(isTerminal, new RunVoidQuery(new ListFunctions().StopInheritingPermissions), clientExecutionPlanContext);
        }

        /// <summary>
        /// This method will prepare a command to write the given values to the list
        /// </summary>
        /// <param name="clientExecutionPlanContext">Client Execution Plan Context</param>
        /// <param name="listUpdateFields">The list properties to set, with their values</param>
        /// <returns><see cref="SPClientCommand"/></returns>
        public static SPClientCommand UpdateListCommand(ClientExecutionPlanContext clientExecutionPlanContext, List<QueryField> listUpdateFields, bool isTerminal)
        {
            clientExecutionPlanContext.PlanData.ListUpdateFields = listUpdateFields;
            return new SPClientCommand(isTerminal, new RunResultQuery<List>(new ListFunctions().UpdateListByField), clientExecutionPlanContext);
        }

        /// <summary>
        /// This method will prepare a command to add site content types to the list by name
        /// </summary>
        /// <param name="clientExecutionPlanContext">Client Execution Plan Context</param>
        /// <param name="contentTypeNames">Splitted with ; char</param>
        /// <returns><see cref="SPClientCommand"/></returns>
        public static SPClientCommand AddContentTypesCommand(ClientExecutionPlanContext clientExecutionPlanContext, string contentTypeNames, bool isTerminal)
        {
            clientExecutionPlanContext.PlanData.ContentTypeNames = (contentTypeNames ?? string.Empty).Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries).Select(n => n.Trim()).ToList();
            return new SPClientCommand(isTerminal, new RunVoidQuery(new ListFunctions().AddContentTypes), clientExecutionPlanContext);
        }
    

        /// <summary>
        /// This method will prepare a command to change attributes of a column of the list
        /// </summary>
        /// <param name="clientExecutionPlanContext">Client Execution Plan Context</param>
        /// <param name="columnName">The column's internal name or title</param>
        /// <param name="columnProps">The attributes of its schema to set, with their values</param>
        /// <returns><see cref="SPClientCommand"/></returns>
        public static SPClientCommand UpdateListColumnCommand(ClientExecutionPlanContext clientExecutionPlanContext, string columnName, Dictionary<string, string> columnProps, bool isTerminal)
        {
            clientExecutionPlanContext.PlanData.ColumnName = columnName;
            clientExecutionPlanContext.PlanData.ColumnProps = columnProps;
            return new SPClientCommand(isTerminal, new RunVoidQuery(new ListFunctions().UpdateListColumn), clientExecutionPlanContext);
        }
    }
}
