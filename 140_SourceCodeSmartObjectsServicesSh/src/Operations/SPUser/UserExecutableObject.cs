using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using SourceCode.SharePoint15.Client.Repositories;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPUser.Plans;
using Group = Microsoft.SharePoint.Client.Group;
using Properties = SourceCode.SmartObjects.Services.SharePoint.Properties;
using User = Microsoft.SharePoint.Client.User;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPUser
{
    /// <summary>
    /// Class implementing <see cref="IExecutableObject"/> interface,
    /// which means it'll contain the execution logic of the methods in SharePoint.
    /// </summary>
    public class UserExecutableObject : IExecutableObject
    {
        /// <inheritdoc />
        public IOperationContext OperationContext { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserExecutableObject"/> class.
        /// </summary>
        /// <param name="userExecutionContextInfo">Instance of <see cref="IOperationContext"/> containing
        /// Service execution data.</param>
        public UserExecutableObject(IOperationContext userExecutionContextInfo)
        {
            OperationContext = userExecutionContextInfo;
        }

        /// <inheritdoc />
        public DataTable ExecuteObject()
        {
            // The context is required both for dispatch and for the finally block, so a missing
            // context fails here before any work or disposal is attempted.
            if (OperationContext == null)
                throw new ArgumentException(Properties.Resources.error_ExecutionContextNotInstantiated);

            try
            {
                DataTable results = null;
                // Method types not listed here, and names not matched in the helper switches, fall
                // through and return null without contacting the server.
                switch (OperationContext.Method.Type)
                {
                    case MethodType.Read:
                        results = CallReadMethod();
                        break;
                    case MethodType.List:
                        results = CallListMethod();
                        break;
                    // Delete methods produce no table, so results stays null for this branch.
                    case MethodType.Delete:
                        CallDeleteMethod();
                        break;
                    case MethodType.Execute:
                        results = CallExecuteMethod();
                        break;
                }

                return results;
            }
            catch (Exception exc)
            {
                string brokerMethod = OperationContext.Method.Name;
                // Tags the exception with the broker method name before rethrowing, so callers can
                // see which method failed; throw without an argument keeps the original stack
                // trace.
                exc.Data.Add("Broker Method", brokerMethod);
                throw;
            }
            finally
            {
                // Disposal runs on every path, including unknown method types and thrown errors,
                // so an executable object can run only once; calling ExecuteObject again uses a
                // disposed context.
                OperationContext.Context.Dispose();
            }
        }

        /// <summary>
        /// Calls the list method.
        /// </summary>
        /// <returns>A data table containing the output of the operation or null.</returns>
        private DataTable CallListMethod()
        {
            switch (OperationContext.Method.Name)
            {
                case "GetUsers":
                    return ExecuteGetUsersMethod();
                case "GetUsersByIds":
                    return ExecuteGetUsersByIdsMethod();
                case "GetGroupsForUser":
                    return ExecuteGetGroupsForUserMethod();
            }

            return null;
        }

        /// <summary>
        /// Calls the read method.
        /// </summary>
        /// <returns>A data table containing the output of the operation or null.</returns>
        private DataTable CallReadMethod()
        {
            var brokerMethodName = OperationContext.Method.Name;
            switch (brokerMethodName)
            {
                case "GetUser":
                    return ExecuteGetUserMethod();
            }

            return null;
        }

        /// <summary>
        /// Calls the delete method.
        /// </summary>
        private void CallDeleteMethod()
        {
            var brokerMethodName = OperationContext.Method.Name;
            switch (brokerMethodName)
            {
                case "RemoveUserFromGroup":
                    ExecuteRemoveUserFromGroup();
                    break;
                case "RemoveUsersFromGroup":
                    // Both the single and the plural remove methods share one executor call,
                    // because the plan built for the operation already carries the users to
                    // remove.
                    ExecuteRemoveUserFromGroup();
                    break;
            }
        }

        /// <summary>
        /// Calls the execute method.
        /// </summary>
        /// <returns>A data table containing the output of the operation or null.</returns>
        private DataTable CallExecuteMethod()
        {
            switch (OperationContext.Method.Name)
            {
                case "AddUserToGroup":
                    return ExecuteAddUserToGroupMethod();
                case "AddUsersToGroup":
                    // The plural add returns null, unlike the single add, which echoes the added
                    // user back as a row.
                    ExecuteAddUsersToGroupMethod();
                    break;
            }

            return null;
        }

        /// <summary>
        /// Executes the get users method.
        /// </summary>
        /// <returns>A data table containing the output of the operation.</returns>
        private DataTable ExecuteGetUsersMethod()
        {
            var planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            // A plan result of any other type, or null, yields an empty table with no columns
            // rather than an error.
            var users = planExecutor.ExecutePlan().Value as IEnumerable<User>;

            if (users != null)
                return BuildUsersTable(users, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
            return new DataTable();
        }

        /// <summary>
        /// Executes the get users by ids method.
        /// </summary>
        /// <returns>A data table containing the output of the operation.</returns>
        private DataTable ExecuteGetUsersByIdsMethod()
        {
            var planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var users = planExecutor.ExecutePlan().Value as IEnumerable<User>;

            if (users != null) 
                return BuildUsersLoginNameTable(users.ToList(), OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
            return new DataTable();
        }

        /// <summary>
        /// Executes the get groups for user method.
        /// </summary>
        /// <returns>A data table containing the output of the operation.</returns>
        private DataTable ExecuteGetGroupsForUserMethod()
        {
            var planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var groups = planExecutor.ExecutePlan().Value as IEnumerable<Group>;

            // Unlike the user methods, a null or mistyped result is not guarded here, so
            // enumerating it in BuildGroupsForUsersTable throws.
            return BuildGroupsForUsersTable(groups, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        /// <summary>
        /// Executes the get user method.
        /// </summary>
        /// <returns>A data table containing the output of the operation.</returns>
        private DataTable ExecuteGetUserMethod()
        {
            var planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var user = planExecutor.ExecutePlan().Value as User;

            // A user that is not found gives a table with the return columns but no rows, not a
            // null result.
            return BuildUsersTable(user != null ? new List<User> { user } : new List<User> { }, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        /// <summary>
        /// Executes the add user to group method.
        /// </summary>
        /// <returns>A data table containing the output of the operation.</returns>
        private DataTable ExecuteAddUserToGroupMethod()
        {
            var planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var user = planExecutor.ExecutePlan().Value as User;

            // The result is not null-checked, so a plan that yields no user fails when the row is
            // built.
            return BuildUsersTable(new List<User> { user }, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        /// <summary>
        /// Executes the add users to group method.
        /// </summary>
        private void ExecuteAddUsersToGroupMethod()
        {
            var planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            planExecutor.ExecutePlan();
        }

        /// <summary>
        /// Executes the remove user from group method.
        /// </summary>
        private void ExecuteRemoveUserFromGroup()
        {
            var planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            planExecutor.ExecutePlan();
        }

        /// <summary>
        /// Builds users data table.
        /// </summary>
        /// <param name="userColl">The user collection.</param>
        /// <param name="returns">Service object return collection.</param>
        /// <returns>A <see cref="DataTable"/> containing the users.</returns>
        private DataTable BuildUsersTable(IEnumerable<User> userColl, IList<Property> returns)
        {
            // Columns come from the executing method's return properties, so every column written
            // below must be among them or the row assignment throws.
            var dt = RuntimeHelper.InstantiateResultTable(returns);

            foreach (var user in userColl)
            {
                CreateTableRowForFields(dt, user);
            }
            return dt;
        }

        private DataTable BuildUsersLoginNameTable(List<User> userColl, IList<Property> returns)
        {
            var dt = RuntimeHelper.InstantiateResultTable(returns);

            foreach (var user in userColl)
            {
                CreateTableRowForLoginNameField(dt, user);
            }
            return dt;
        }

        /// <summary>
        /// Setups the user input/output properties in the table.
        /// </summary>
        /// <param name="dt">Output object.</param>
        /// <param name="user">User to convert to <see cref="DataRow"/> and add to <paramref name="dt"/>.</param>
        private void CreateTableRowForFields(DataTable dt, User user)
        {
            DataRow dr = dt.NewRow();
            // Both the internal id and the public id columns get the same numeric id, written with
            // the invariant culture so the digits never depend on server locale.
            dr[PropertyDefinitions.InternalUserId.Name] = (user).Id.ToString(CultureInfo.InvariantCulture);
            dr[PropertyDefinitions.Id.Name] = (user).Id.ToString(CultureInfo.InvariantCulture);
            dr[PropertyDefinitions.LoginName.Name] = user.LoginName;
            dr[PropertyDefinitions.UserTitlePlain.Name] = user.Title;
            dr[PropertyDefinitions.UserEmailPlain.Name] = user.Email;
            // These fields must have been loaded by the plan's retrievals; the minimal retrieval
            // set loads only Id and LoginName, so reading Title, Email or these values needs the
            // full set.
            dr[PropertyDefinitions.PrincipalType.Name] = user.PrincipalType;
            dr[PropertyDefinitions.IsSiteAdmin.Name] = user.IsSiteAdmin;
            dt.Rows.Add(dr);
        }

        /// <summary>
        /// Setups the user input/output properties in the table.
        /// </summary>
        /// <param name="dt">Output object.</param>
        /// <param name="user">User to convert to <see cref="DataRow"/> and add to <paramref name="dt"/>.</param>
        private void CreateTableRowForLoginNameField(DataTable dt, User user)
        {
            var dr = dt.NewRow();
            dr[PropertyDefinitions.LoginName.Name] = user.LoginName;
            dr[PropertyDefinitions.UserEmailPlain.Name] = user.Email;
            dt.Rows.Add(dr);
        }

        /// <summary>
        /// Builds groups for users data table.
        /// </summary>
        /// <param name="groupList">The group list.</param>
        /// <param name="returns">Service object return collection.</param>
        /// <returns>A <see cref="DataTable"/> containing the groups.</returns>
        private DataTable BuildGroupsForUsersTable(IEnumerable<Group> groupList, IList<Property> returns)
        {
            var dt = RuntimeHelper.InstantiateResultTable(returns);
            foreach (var group in groupList)
            {
                CreateTableRowForFieldsUserGroups(dt, group.Id, group.Title);
            }
            return dt;
        }

        /// <summary>
        /// Setups the user groups input/output properties in the table.
        /// </summary>
        /// <param name="dt">Output object.</param>
        /// <param name="groupId">The group identifier.</param>
        /// <param name="groupTitle">The group title.</param>
        private void CreateTableRowForFieldsUserGroups(DataTable dt, int groupId, string groupTitle)
        {
            DataRow dr = dt.NewRow();
            // The group id is stored as an int, unlike the user id columns, which are stored as
            // strings.
            dr[PropertyDefinitions.GroupIdLower.Name] = groupId;
            dr[PropertyDefinitions.GroupTitle.Name] = groupTitle;
            dt.Rows.Add(dr);
        }
    }
}
