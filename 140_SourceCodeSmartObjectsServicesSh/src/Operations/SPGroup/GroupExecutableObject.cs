/*
 * Runs SharePoint group operations for a SmartObject broker and returns each result as a
 * DataTable. ExecuteObject chooses a handler first by the method type (Create, Read, Update,
 * Delete, List) and then by the method name held in OperationContext. Each handler runs the
 * context's execution plan through a new TransientPlanExecutor and casts the plan's Value to the
 * shape it expects. Group values go through BuildGroupTable or BuildGroupsTable, and user values
 * go through BuildUsersTable; each of these ends in a CreateTableRowForFields overload that writes
 * one row per item. The client context in OperationContext is shared by every handler and is
 * disposed at the end of each ExecuteObject call, so every read from it must happen while a
 * handler is running.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPGroup
{
    #region Imports

    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;

    using Microsoft.SharePoint.Client;
    using Microsoft.SharePoint.Client.Utilities;

    using SharePoint15.Common.Extensions.ServiceSDK;
    using SharePoint15.Common.Models.Definitions.Properties;
    using Objects;
    using Properties;
    using SourceCode.SharePoint15.Client;
    using ServiceSDK.Types;
    #endregion

    /// <summary>
    /// The only state is OperationContext. Its Context is disposed at the end of ExecuteObject, so
    /// a second call on the same instance would run against a context the first call already
    /// disposed.
    /// </summary>
    public class GroupExecutableObject : IExecutableObject
    {
        #region Properties

        /// <summary>
        /// Supplies the method being run (type and name), the execution plan, the client context,
        /// and the service assembly whose return properties shape every result table. The
        /// constructor sets it, and nothing checks it for null until ExecuteObject runs.
        /// </summary>
        public IOperationContext OperationContext { get; set; }
        #endregion

        #region Constructor/Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupExecutableObject" /> class.
        /// </summary>
        /// <param name="groupExecutionContextInfo">The group execution context info.</param>
        public GroupExecutableObject(IOperationContext groupExecutionContextInfo)
        {
            // There is no null check here; ExecuteObject rejects a null context later with an
            // ArgumentException.
            OperationContext = groupExecutionContextInfo;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Execute the required SharePoint Operation
        /// </summary>
        /// <returns>
        /// Data table with the operation result.
        /// </returns>
        /// <exception cref="System.ArgumentException"></exception>
        public DataTable ExecuteObject()
        {
            // This check sits outside the try, so the finally block, which dereferences
            // OperationContext, never runs with a null context.
            if (OperationContext == null)
            {
                throw new ArgumentException(Resources.error_ExecutionContextNotInstantiated);
            }

            try
            {
                // Stays null for Delete and for any method type not listed below, so callers get
                // null rather than a table in those cases.
                DataTable result = null;
                switch (OperationContext.Method.Type)
                {
                    case MethodType.Create:
                        result = CallCreateMethod();
                        break;
                    case MethodType.Read:
                        result = CallReadMethod();
                        break;
                    case MethodType.Update:
                        result = CallUpdateMethod();
                        break;
                    case MethodType.Delete:
                        CallDeleteMethod();
                        break;
                    case MethodType.List:
                        result = CallListMethod();
                        break;
                    default:
                        break;
                }

                return result;
            }
            catch (Exception ex)
            {
                // The failing method's name is attached to the exception under the "Broker Method"
                // key, and the bare throw keeps the original stack trace.
                var executedMethodName = OperationContext.Method.Name;
                ex.Data.Add("Broker Method", executedMethodName);
                throw;
            }
            finally
            {
                // Runs on both success and failure, after the result table is fully built. Row
                // building reads the Web title and Url from this context, which is why it has to
                // happen inside the try.
                OperationContext.Context.Dispose();
            }
        }

        /// <summary>
        /// List methods return tables with any number of rows, built from group, user or list-item
        /// values depending on the method name.
        /// </summary>
        private DataTable CallListMethod()
        {
            // Names not listed return null, and ExecuteObject passes that null straight back to
            // the caller.
            switch (OperationContext.Method.Name)
            {
                case "GetGroups":
                    return ExecuteGetGroupsMethod();
                case "GetGroupsForSite":
                    return GetGroupsforSite();
                case "GetUsersForGroup":
                    return ExecuteGetUsersForGroupMethod();
                case "GetMembersForGroup":
                    return ExecuteGetMembersForGroupMethod();
                case "GetMembersForGroupById":
                    return ExecuteGetMembersForGroupByIdMethod();
                case "GetUsersForGroupById":
                    return ExecuteGetUsersForGroupByIdMethod();
                case "GetGroupTitlesForIds":
                    return GetGroupTitlesForIds();
                case "GetPrincipals":
                    return ExecuteGetPrincipals();
                default:
                    return null;
            }
        }

        private DataTable CallCreateMethod()
        {
            // Only CreateGroup is handled here; any other create name yields null.
            string executedMethodName = OperationContext.Method.Name;
            if (executedMethodName == "CreateGroup")
            {
                return ExecuteCreateGroupMethod();
            }

            return null;
        }

        /// <summary>
        /// IsUserInAnyOneGroup is routed here as a Read, so it returns a one-row flag table instead
        /// of group data.
        /// </summary>
        private DataTable CallReadMethod()
        {
            switch (OperationContext.Method.Name)
            {
                case "GetGroup":
                    return ExecuteGetGroupMethod();
                case "GetGroupById":
                    return ExecuteGetGroupByIdMethod();
                case "IsUserInAnyOneGroup":
                    return ExecuteIsUserInAnyOneGroupMethod();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Both update names share the same row-building path; only the execution plan in
        /// OperationContext differs between them.
        /// </summary>
        private DataTable CallUpdateMethod()
        {
            switch (OperationContext.Method.Name)
            {
                case "UpdateGroup":
                    return ExecuteUpdateGroup();
                case "UpdateGroupById":
                    return ExecuteUpdateGroupById();
                default:
                    return null;
            }
        }

        private void CallDeleteMethod()
        {
            string executedMethodName = OperationContext.Method.Name;
            // Deletes produce no table. An unknown delete name does nothing and raises no error.
            switch (executedMethodName)
            {
                case "DeleteGroup":
                    ExecuteDeleteGroupByName();
                    break;
                case "DeleteGroupById":
                    ExecuteDeleteGroupById();
                    break;
                default:
                    break;
            }
        }

        private DataTable ExecuteGetGroupsMethod()
        {
            // Each handler builds a new executor over the plan held in OperationContext. The plan
            // decides what is done in SharePoint; this class only interprets the plan's Value.
            var planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);

            IList<Group> resultGroupsList = planExecutor.ExecutePlan().Value as IList<Group>;

            // If the plan's value is not an IList<Group>, including when it is null, the caller
            // gets the return-column table with no rows added instead of an error.
            if (resultGroupsList == null)
                return RuntimeHelper.InstantiateResultTable(this.OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());

            return this.BuildGroupsTable(MethodType.List, resultGroupsList, this.OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        private DataTable ExecuteCreateGroupMethod()
        {
            var planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);

            // The as-cast turns a missing or differently typed value into null, and
            // BuildGroupTable then adds no row.
            var group = planExecutor.ExecutePlan().Value as Group;

            return this.BuildGroupTable(MethodType.Create, group, this.OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        private DataTable ExecuteUpdateGroup()
        {
            var planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            Group group = planExecutor.ExecutePlan().Value as Group;

            // Rows are tagged as Update, so the extended group fields are written as well as the
            // basic ones.
            return this.BuildGroupTable(MethodType.Update, group, this.OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        private DataTable ExecuteUpdateGroupById()
        {
            var planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var group = planExecutor.ExecutePlan().Value as Group;

            return this.BuildGroupTable(MethodType.Update, group, this.OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        private DataTable ExecuteGetGroupMethod()
        {
            var planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);

            Group resultGroup = planExecutor.ExecutePlan().Value as Group;

            // The single group is wrapped in a one-element list, so Read reuses the list table
            // builder and gets the same columns with one row.
            if (resultGroup != null)
                return BuildGroupsTable(MethodType.Read, new List<Group>() { resultGroup },this.OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
            else
                return RuntimeHelper.InstantiateResultTable(this.OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        private DataTable ExecuteGetGroupByIdMethod()
        {
            var planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            Group resultGroup = planExecutor.ExecutePlan().Value as Group;

            if (resultGroup != null)
                return BuildGroupsTable(MethodType.Read, new List<Group>() { resultGroup }, this.OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
            else
                return RuntimeHelper.InstantiateResultTable(this.OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        private void ExecuteDeleteGroupByName()
        {

            var planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            // Only runs the plan; whatever value it returns is discarded.
            planExecutor.ExecutePlan();
        }

        private void ExecuteDeleteGroupById()
        {

            var planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            planExecutor.ExecutePlan();
        }

        private DataTable ExecuteGetUsersForGroupMethod()
        {
            var planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);

            // Accepts any IEnumerable<User>; BuildUsersTable enumerates it once and writes one row
            // per user.
            IEnumerable<User> resultUserColl = planExecutor.ExecutePlan().Value as IEnumerable<User>;

            if (resultUserColl != null)
                return BuildUsersTable(MethodType.List, resultUserColl, this.OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
            else
                return RuntimeHelper.InstantiateResultTable(this.OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());

        }

        private DataTable ExecuteGetMembersForGroupMethod()
        {
            var planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);

            IEnumerable<User> resultUserColl = planExecutor.ExecutePlan().Value as IEnumerable<User>;

            if (resultUserColl != null)
                return BuildUsersTable(MethodType.List, resultUserColl, this.OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
            else
                return RuntimeHelper.InstantiateResultTable(this.OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        private DataTable ExecuteGetMembersForGroupByIdMethod()
        {
            var planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);

            IEnumerable<User> resultUserColl = planExecutor.ExecutePlan().Value as IEnumerable<User>;

            if (resultUserColl != null)
                return BuildUsersTable(MethodType.List, resultUserColl, this.OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
            else
                return RuntimeHelper.InstantiateResultTable(this.OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        private DataTable ExecuteGetUsersForGroupByIdMethod()
        {
            var planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);

            IEnumerable<User> resultUserColl = planExecutor.ExecutePlan().Value as IEnumerable<User>;

            if (resultUserColl != null)
                return BuildUsersTable(MethodType.List, resultUserColl, this.OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
            else
                return RuntimeHelper.InstantiateResultTable(this.OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        private DataTable ExecuteIsUserInAnyOneGroupMethod()
        {
            var planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            // The direct cast requires the plan's value to be a boxed bool. A null or any other
            // type throws, and ExecuteObject's catch reports it.
            bool isUserInGroup = (bool)planExecutor.ExecutePlan().Value;

            // The result is always a single row holding the flag in the InGroup column, whether
            // the flag is true or false.
            DataTable resultTable = RuntimeHelper.InstantiateResultTable(this.OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
            DataRow row = resultTable.NewRow();
            row["InGroup"] = isUserInGroup;
            resultTable.Rows.Add(row);

            return resultTable;
        }

        private DataTable GetGroupTitlesForIds()
        {
            var planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            IEnumerable<Group> groups = planExecutor.ExecutePlan().Value as IEnumerable<Group>;

            // Reuses the value as-is when it is already a list, so it is not copied or enumerated
            // again by Any and the lookups below.
            var resultGroupsList = groups as IList<Group> ?? groups.ToList();
            DataTable resultTable = RuntimeHelper.InstantiateResultTable(this.OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());

            if (resultGroupsList.Any())
            {
                // The requested ids are read back from the plan's data through dynamic binding.
                // GroupIds must therefore exist there and convert to List<int> at run time, or a
                // binder exception is thrown.
                dynamic commandText = OperationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData;
                List<int> groupIds = commandText.GroupIds;

                // Output follows the order of the requested ids, not the order SharePoint
                // returned. For example, with requested ids [5, 3, 9] and groups 3 and 5 returned,
                // rows come out for 5 and then 3, and 9 is dropped by the null filter. An id
                // repeated in the request gives a repeated row.
                var resultGroups = (from groupId in groupIds select resultGroupsList.FirstOrDefault(g => g.Id == groupId)
                                   ).Where(group => group != null);

                // Read once before the loop and prefixed to every title. A group Owners on a web
                // titled Team Site becomes Team Site\Owners.
                string webName = OperationContext.Context.ClientContext.Web.Title;
                foreach (Group group in resultGroups)
                {
                    DataRow row = resultTable.NewRow();
                    // The backslash joins the web title and the group title into one qualified
                    // name per row.
                    row["Title"] = webName + "\\" + group.Title;
                    resultTable.Rows.Add(row);
                }
            }

            return resultTable;
        }

        private DataTable GetGroupsforSite()
        {
            var planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);

            IEnumerable<Group> resultGroups = planExecutor.ExecutePlan().Value as IEnumerable<Group>;

            DataTable resultTable = RuntimeHelper.InstantiateResultTable(this.OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());

            // Same list-or-copy step as in GetGroupTitlesForIds; the Any check only skips the
            // loop.
            var groupsResult = resultGroups as IList<Group> ?? resultGroups.ToList();
            if (groupsResult.Any())
            {

                foreach (Group group in groupsResult)
                {
                    DataRow row = resultTable.NewRow();
                    // Unlike GetGroupTitlesForIds, every returned group is written in the order
                    // received, with no filtering by requested ids.
                    row["Title"] = this.OperationContext.Context.ClientContext.Web.Title + "\\" + group.Title;
                    resultTable.Rows.Add(row);
                }
            }

            return resultTable;
        }

        private DataTable ExecuteGetPrincipals()
        {
            DataTable resultTable = RuntimeHelper.InstantiateResultTable(OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());

            var planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);

            // The plan yields list items rather than Group or User objects, so each column is read
            // from the item's FieldValues by field name.
            IEnumerable<ListItem> resultLists = planExecutor.ExecutePlan().Value as IEnumerable<ListItem>;

            var resultGroupsList = resultLists as IList<ListItem> ?? resultLists.ToList();

            // An empty result still returns the table with its columns and no rows.
            if (resultGroupsList.Any())
            {
                foreach (ListItem principal in resultGroupsList)
                {
                    DataRow row = resultTable.NewRow();
                    // The ID value is converted through its string form, so int.Parse throws if
                    // that text is not an integer.
                    row["Id"] = int.Parse((principal.FieldValues["ID"]).ToString());
                    row["DisplayName"] = principal.FieldValues["Title"];
                    row["Name"] = principal.FieldValues["Name"];
                    // The principal kind is not a stored field here; GetPrincipalType infers it
                    // from the item's content type id.
                    row[PropertyDefinitions.PrincipalType.Name] = GetPrincipalType(principal);
                    resultTable.Rows.Add(row);
                }
            }
            return resultTable;
        }

        /// <summary>
        /// Gets the type of the principal.
        /// </summary>
        /// <param name="principal">The principal.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">principal</exception>
        private static string GetPrincipalType(ListItem principal)
        {
            if (principal == null)
            {
                throw new ArgumentNullException("principal");
            }

            // Starts empty, so a missing or null ContentTypeId falls through every prefix test to
            // the User default.
            string contentTypeId = string.Empty;

            if (principal.FieldValues.ContainsKey("ContentTypeId")
                && principal.FieldValues["ContentTypeId"] != null)
            {
                contentTypeId = principal.FieldValues["ContentTypeId"].ToString();
            }

            // These are prefix matches on the content type id. An id that starts with 0x010B and
            // continues with more characters still maps to SharePointGroup, and the tests are
            // checked in the order shown.
            if (contentTypeId.StartsWith("0x010A"))
            {
                return PrincipalType.User.ToString();
            }
            else if (contentTypeId.StartsWith("0x010B"))
            {
                return PrincipalType.SharePointGroup.ToString();
            }
            else if (contentTypeId.StartsWith("0x010C"))
            {
                return PrincipalType.SecurityGroup.ToString();
            }

            // Any id matching none of the three prefixes, including the empty string, is reported
            // as User.
            return PrincipalType.User.ToString();
        }

        /// <summary>
        /// Builds the groups table.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="groupColl">The group coll.</param>
        /// <param name="returns">The returns.</param>
        /// <returns></returns>
        internal DataTable BuildGroupsTable(MethodType type, IList<Group> groupColl, IList<SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property> returns)
        {
            // The columns come from the executing method's return properties; the method type
            // decides which of them CreateTableRowForFields fills.
            DataTable grouptable = RuntimeHelper.InstantiateResultTable(returns);

            foreach (Group group in groupColl)
            {
                CreateTableRowForFields(grouptable, type, group);
            }
            return grouptable;
        }

        private DataTable BuildGroupTable(MethodType type, Group group, IList<SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property> returns)
        {
            DataTable grouptable = RuntimeHelper.InstantiateResultTable(returns);

            // A null group leaves the table with no rows.
            if (group != null)
            {
                CreateTableRowForFields(grouptable, type, group);
            }

            return grouptable;
        }

        /// <summary>
        /// Build data table from user collection.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="userColl">The user col.</param>
        /// <param name="returns">The returns.</param>
        /// <returns>
        /// Data table.
        /// </returns>
        internal DataTable BuildUsersTable(MethodType type, IEnumerable<User> userColl, IList<SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property> returns)
        {
            // Each user adds one row with id, login name, title, email and principal type.
            DataTable userTable = RuntimeHelper.InstantiateResultTable(returns);

            foreach (User user in userColl)
            {
                this.CreateTableRowForFields(userTable, user);
            }

            return userTable;
        }

        /// <summary>
        /// Create the row and add to the data table
        /// </summary>
        /// <param name="dt">data table to add the row</param>
        /// <param name="type">The type of Operation </param>
        /// <param name="group">Group Object</param>
        private void CreateTableRowForFields(DataTable dt, MethodType type, Group group)
        {
            DataRow row = dt.NewRow();

            // The group id is written to both InternalGroupId and Id as invariant-culture text, so
            // group 1234 becomes "1234" with no group separators in any culture.
            row[PropertyDefinitions.InternalGroupId.Name] = group.Id.ToString(CultureInfo.InvariantCulture);
            row[PropertyDefinitions.Id.Name] = group.Id.ToString(CultureInfo.InvariantCulture);
            row[PropertyDefinitions.Title.Name] = group.Title;

            // Every caller in this class passes one of these four types, so the description is
            // written for all of them; this check only matters for callers outside this class.
            if (type == MethodType.List || type == MethodType.Read || type == MethodType.Create || type == MethodType.Update)
            {
                row[PropertyDefinitions.Description.Name] = group.Description;
            }

            // Links to the group's people page: the context Url, then
            // /_layouts/people.aspx?MembershipGroupId=, then the id (for example,
            // MembershipGroupId=7 for group 7). The whole string then goes through
            // UrlFunctions.EscapeUrl.
            row[PropertyDefinitions.Url.Name] = UrlFunctions.EscapeUrl((this.OperationContext.Context.ClientContext.Url) + "/_layouts/people.aspx?MembershipGroupId=" + group.Id);

            // Create is left out of this check, so a newly created group's row carries only id,
            // title, description and URL; this method leaves the remaining columns unset.
            if (type == MethodType.List || type == MethodType.Read || type == MethodType.Update)
            {
                row[PropertyDefinitions.AllowEditMembership.Name] = group.AllowMembersEditMembership;
                row[PropertyDefinitions.AllowRequestToJoin.Name] = group.AllowRequestToJoinLeave;
                row[PropertyDefinitions.AutoAcceptRequestToJoin.Name] = group.AutoAcceptRequestToJoinLeave;
                row[PropertyDefinitions.CanCurrentUserEditMembership.Name] = group.CanCurrentUserEditMembership;
                row[PropertyDefinitions.CanCurrentUserManageGroup.Name] = group.CanCurrentUserManageGroup;
                row[PropertyDefinitions.CanCurrentUserViewMembership.Name] = group.CanCurrentUserViewMembership;
                row[PropertyDefinitions.OnlyAllowViewMembership.Name] = group.OnlyAllowMembersViewMembership;
                // Dereferences Owner, so the group returned by the plan must have a non-null Owner
                // for List, Read and Update rows.
                row[PropertyDefinitions.Owner.Name] = group.Owner.LoginName;
                row[PropertyDefinitions.OwnerTitle.Name] = group.OwnerTitle;
                row[PropertyDefinitions.PrincipalType.Name] = group.PrincipalType;
                row[PropertyDefinitions.RequestToJoinLeaveEmailSetting.Name] = group.RequestToJoinLeaveEmailSetting;
            }

            dt.Rows.Add(row);
        }

        /// <summary>
        /// Create new row in data table
        /// </summary>
        /// <param name="dt">The data table</param>
        /// <param name="user">The user</param>
        private void CreateTableRowForFields(DataTable dt, User user)
        {
            // The user id is written as invariant-culture text, like the group id; the other
            // values are copied as they come from the User object.
            DataRow row = dt.NewRow();
            // fill up the row fields
            row[PropertyDefinitions.UserId.Name] = user.Id.ToString(CultureInfo.InvariantCulture);
            row[PropertyDefinitions.UserLogInName.Name] = user.LoginName;
            row[PropertyDefinitions.UserTitle.Name] = user.Title;
            row[PropertyDefinitions.UserEmail.Name] = user.Email;
            row[PropertyDefinitions.PrincipalType.Name] = user.PrincipalType;

            // add the row to the table
            dt.Rows.Add(row);
        }
        #endregion
    }
}
