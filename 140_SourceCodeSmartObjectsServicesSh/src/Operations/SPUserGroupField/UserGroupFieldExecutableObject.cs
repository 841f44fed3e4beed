/*
 * Runs a SharePoint user and group field search and turns its result into one flat result table.
 * ExecuteObject handles only List methods, and only the method named "Search"; any other method
 * type or name returns null. Search runs the context's execution plan with TransientPlanExecutor,
 * then picks a row builder by the plan data's ReturnType: list items, users, or an "Object" result
 * that merges user and group tables held in plan data with any SharePoint groups in the result.
 * Each builder fills the same three columns (id, name, display name) in a table shaped by the
 * executing method's return properties.
 */
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using System;
using System.Collections.Generic;
using System.Data;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPUserGroupField
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "OperationContext", Justification = "<Pending>")]
    internal class UserGroupFieldExecutableObject : IExecutableObject
    {
        /// <summary>
        /// Set by the constructor, but the setter is public, so ExecuteObject checks for null
        /// before use.
        /// </summary>
        public IOperationContext OperationContext { get; set; }

        public UserGroupFieldExecutableObject(IOperationContext operationContext)
        {
            OperationContext = operationContext;
        }

        public DataTable ExecuteObject()
        {
            if (OperationContext == null)
            {
                // A missing context is reported as ArgumentException instead of failing later with
                // a null dereference.
                throw new ArgumentException(Properties.Resources.error_ExecutionContextNotInstantiated);
            }

            // Check method type
            MethodType methodType = OperationContext.Method.Type;

            // Only MethodType.List is handled; every other method type falls through to the null
            // return.
            switch (methodType)
            {
                case MethodType.List:
                    return CallListMethod();
            }

            return null;
        }

        private DataTable CallListMethod()
        {
            // Call inner methdod
            string methodName = OperationContext.Method.Name;
            // The string switch is an ordinal, case-sensitive match, so "search" would not reach
            // Search and would return null.
            switch (methodName)
            {
                case "Search":
                    return Search();
            }

            return null;
        }

        private DataTable Search()
        {
            // The plan is executed first, and PlanData is read only after that.
            var executor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var result = executor.ExecutePlan();

            var planData = OperationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData;

            // ReturnType decides how result.Value is cast, so a value of another type throws
            // InvalidCastException; an unknown ReturnType returns null.
            switch (planData.ReturnType)
            {
                case "ListItem":
                    return BuildPrincipalsTable((IEnumerable<Microsoft.SharePoint.Client.ListItem>)result.Value);                    
                case "User":
                    return BuildUsersTable((IEnumerable<Microsoft.SharePoint.Client.User>)result.Value);                    
                case "Object":
                    return BuildUsersAndGroupsTable(result);
            }

            return null;
        }

        private DataTable BuildPrincipalsTable(IEnumerable<Microsoft.SharePoint.Client.ListItem> principals)
        {
            // Columns come from the executing method's return properties, so the StringId,
            // K2InternalUserName and K2InternalUserDisplayName property names must be among them,
            // or the row indexers throw.
            var dataTable = RuntimeHelper.InstantiateResultTable(OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());

            foreach (var principal in principals)
            {
                var dataRow = dataTable.NewRow();

                // List item fields map as ID to id, Name to user name and Title to display name.
                dataRow[PropertyDefinitions.StringId.Name] = principal.FieldValues["ID"];
                dataRow[PropertyDefinitions.K2InternalUserName.Name] = principal.FieldValues["Name"];
                dataRow[PropertyDefinitions.K2InternalUserDisplayName.Name] = principal.FieldValues["Title"];

                dataTable.Rows.Add(dataRow);
            }

            return dataTable;
        }

        private DataTable BuildUsersTable(IEnumerable<Microsoft.SharePoint.Client.User> users)
        {
            var dataTable = RuntimeHelper.InstantiateResultTable(OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());

            foreach (var user in users)
            {
                var dataRow = dataTable.NewRow();

                // The numeric SharePoint user Id fills the string id column, and LoginName becomes
                // the user name.
                dataRow[PropertyDefinitions.StringId.Name] = user.Id;
                dataRow[PropertyDefinitions.K2InternalUserName.Name] = user.LoginName;
                dataRow[PropertyDefinitions.K2InternalUserDisplayName.Name] = user.Title;

                dataTable.Rows.Add(dataRow);
            }

            return dataTable;
        }

        /// <summary>
        /// Rows are added in a fixed order: user rows from plan data, then group rows from plan
        /// data, then SharePoint groups from the result. Each source is optional, so the table can
        /// come back empty.
        /// </summary>
        private DataTable BuildUsersAndGroupsTable(SPClientCommandResult result)
        {
            var dataTable = RuntimeHelper.InstantiateResultTable(OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());

            var planData = OperationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData;

            // Presence is checked first, so a plan that produced no user results is skipped rather
            // than read.
            if (OperationContext.ExecutionPlan.ClientExecutionPlanContext.PropertyExistsInPlanData("UMUserResults"))
            {
                this.AddUserRows(dataTable, (DataTable)planData.UMUserResults);
            }

            if (OperationContext.ExecutionPlan.ClientExecutionPlanContext.PropertyExistsInPlanData("UMGroupResults"))
            {
                this.AddGroupRows(dataTable, (DataTable)planData.UMGroupResults);
            }

            // The type pattern skips the step when result.Value is null or not a group collection.
            if (result.Value is IEnumerable<Microsoft.SharePoint.Client.Group> groups)
            {
                AddGroupRows(dataTable, groups);
            }

            return dataTable;
        }

        private void AddUserRows(DataTable dataTable, DataTable usersDataTable)
        {
            foreach (DataRow userRow in usersDataTable.Rows)
            {
                var dataRow = dataTable.NewRow();

                // The user's FQN column becomes the row id, not its Name.
                dataRow[PropertyDefinitions.StringId.Name] = userRow["FQN"];
                dataRow[PropertyDefinitions.K2InternalUserName.Name] = userRow["Name"];
                dataRow[PropertyDefinitions.K2InternalUserDisplayName.Name] = userRow["DisplayName"];

                dataTable.Rows.Add(dataRow);
            }
        }

        /// <summary>
        /// Only the group's Name is read, and it fills all three columns.
        /// </summary>
        private void AddGroupRows(DataTable dataTable, DataTable groupsDataTable)
        {
            foreach (DataRow groupRow in groupsDataTable.Rows)
            {
                var dataRow = dataTable.NewRow();

                dataRow[PropertyDefinitions.StringId.Name] = groupRow["Name"];
                dataRow[PropertyDefinitions.K2InternalUserName.Name] = groupRow["Name"];
                dataRow[PropertyDefinitions.K2InternalUserDisplayName.Name] = groupRow["Name"];

                dataTable.Rows.Add(dataRow);
            }
        }

        /// <summary>
        /// Overload for SharePoint Group objects: the numeric Id is the row id and Title fills both
        /// name columns.
        /// </summary>
        private void AddGroupRows(DataTable dataTable, IEnumerable<Microsoft.SharePoint.Client.Group> groups)
        {
            foreach (var group in groups)
            {
                var dataRow = dataTable.NewRow();

                dataRow[PropertyDefinitions.StringId.Name] = group.Id;
                dataRow[PropertyDefinitions.K2InternalUserName.Name] = group.Title;
                dataRow[PropertyDefinitions.K2InternalUserDisplayName.Name] = group.Title;

                dataTable.Rows.Add(dataRow);
            }
        }
    }
}
