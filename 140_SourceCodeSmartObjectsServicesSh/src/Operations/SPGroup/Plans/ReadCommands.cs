/*
 * Builds SharePoint client commands that read groups, the users or members of a group, and site
 * principals. Each public method writes its inputs into the context's dynamic PlanData, fills in
 * default property retrievals only when none were stored earlier, and wraps a query delegate from
 * GroupFunctions or UserFunctions in an SPClientCommand together with the same context and the
 * caller's isTerminal flag. The four member and user lookups by group name or id share one private
 * helper, which stores query fields and builds the users query before the command is created. The
 * principal lookup sets up list and list-item retrievals on the site user information list and
 * hands off to the list-item read plan.
 */
#region Using Directives
using System;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Utilities;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using SourceCode.SharePoint15.Client.Objects;
using SourceCode.SharePoint15.Client.Shared;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.ServiceSDK.Service;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint.Behaviors;
using System.Collections.Generic;

using s = SourceCode.SmartObjects.Services.SharePoint.Helpers.SPConstants;
using sd = SourceCode.SmartObjects.Services.SharePoint.Helpers.SPConstants.Defaults;
using sp = SourceCode.SmartObjects.Services.SharePoint15.Common.SPConstants.Procedures;
using spl = SourceCode.SmartObjects.Services.SharePoint15.Common.SPConstants.Lists;
using spli = SourceCode.SmartObjects.Services.SharePoint15.Common.SPConstants.ListItems;
using spm = SourceCode.SmartObjects.Services.SharePoint15.Common.SPConstants.Metadata;
using spt = SourceCode.SmartObjects.Services.SharePoint15.Common.SPConstants.Metadata.Types;
using spu = SourceCode.SmartObjects.Services.SharePoint15.Common.SPConstants.Metadata.UI;
using spw = SourceCode.SmartObjects.Services.SharePoint15.Common.SPConstants.Web;
using spg = SourceCode.SmartObjects.Services.SharePoint15.Common.SPConstants.Groups;
#endregion

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPGroup.Plans
{
    /// <summary>
    /// Holds no state of its own: every method changes the PlanData of the context passed in, so
    /// values written by one call, such as GroupName or QueryFields, stay on that context for any
    /// later call that reuses it.
    /// </summary>
    public static class ReadCommands
    {
        public static SPClientCommand GetGroupByNameCommand(ClientExecutionPlanContext clientExecutionPlanContext, string groupName, bool isTerminal)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            planData.GroupName = groupName;

            // GroupRetrievals is set only when the key is absent, so retrievals a caller stored
            // before this call are kept and not replaced by the minimal set.
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("GroupRetrievals"))
            {
                planData.GroupRetrievals = PropertyRetrievals.GetMinimalGroupRetrievals();
            }

            // The delegate is bound to a fresh GroupFunctions instance; the group name stored
            // above reaches it only through the context handed to the command.
            RunResultQuery<Group> queryMethod = new GroupFunctions().GetGroupByName;

            return new SPClientCommand(isTerminal, queryMethod, clientExecutionPlanContext);
        }

        public static SPClientCommand GetGroupByIdCommand(ClientExecutionPlanContext clientExecutionPlanContext, int groupId, bool isTerminal)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            planData.GroupId = groupId;

            if (!clientExecutionPlanContext.PropertyExistsInPlanData("GroupRetrievals"))
            {
                planData.GroupRetrievals = PropertyRetrievals.GetMinimalGroupRetrievals();
            }

            RunResultQuery<Group> queryMethod = new GroupFunctions().GetGroupById;

            return new SPClientCommand(isTerminal, queryMethod, clientExecutionPlanContext);
        }

        public static SPClientCommand GetGroupsCommand(ClientExecutionPlanContext clientExecutionPlanContext, IList<QueryField> queryFields, bool isTerminal)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            var groupFunctions = new GroupFunctions();

            if (!clientExecutionPlanContext.PropertyExistsInPlanData("GroupRetrievals"))
            {
                planData.GroupRetrievals = PropertyRetrievals.GetMinimalGroupRetrievals();
            }

            // A null queryFields leaves any QueryFields already in PlanData untouched rather than
            // clearing it.
            if (queryFields != null)
                planData.QueryFields = queryFields;

            // The groups query is built now, while the command is being prepared, after
            // GroupRetrievals and QueryFields are stored, and is then kept in PlanData as
            // GroupsQuery.
            IQueryable<Group> groupsQuery = groupFunctions.GetGroupsQuery(clientExecutionPlanContext);

            planData.GroupsQuery = groupsQuery;

            RunResultQuery<IEnumerable<Group>> queryMethod = groupFunctions.GetGroups;

            return new SPClientCommand(isTerminal, queryMethod, clientExecutionPlanContext);
        }
        public static SPClientCommand GetGroupsByIdsCommand(ClientExecutionPlanContext clientExecutionPlanContext, IList<int> groupIds, bool isTerminal)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            // The id list is stored exactly as passed; nothing here checks it for null, empty or
            // duplicate ids.
            planData.GroupIds = groupIds;

            GroupFunctions groupFunctions = new GroupFunctions();

            if (!clientExecutionPlanContext.PropertyExistsInPlanData("GroupRetrievals"))
            {
                planData.GroupRetrievals = PropertyRetrievals.GetMinimalGroupRetrievals();
            }

            RunResultQuery<IEnumerable<Group>> queryMethod = groupFunctions.GetGroupsByIds;

            return new SPClientCommand(isTerminal, queryMethod, clientExecutionPlanContext);
        }

        public static SPClientCommand GetUsersFromGroupByNameCommand(ClientExecutionPlanContext clientExecutionPlanContext, string groupName, IList<QueryField> queryFields, bool isTerminal)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            planData.GroupName = groupName;

            return PrepareGetUsersForGroupByOperandCommand(clientExecutionPlanContext, queryFields, isTerminal);
        }

        public static SPClientCommand GetMembersFromGroupByNameCommand(ClientExecutionPlanContext clientExecutionPlanContext, string groupName, IList<QueryField> queryFields, bool isTerminal)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            planData.GroupName = groupName;

            // Passing false means no PrincipalType filter is appended, so the query fields go
            // through exactly as the caller gave them.
            return PrepareGetUsersForGroupByOperandCommand(clientExecutionPlanContext, queryFields, isTerminal, false);
        }

        public static SPClientCommand GetMembersForGroupByIdCommmand(ClientExecutionPlanContext clientExecutionPlanContext, int groupId, IList<QueryField> queryFields, bool isTerminal)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            planData.GroupId = groupId;

            // Unlike the by-name variants, the by-id lookups also default UserRetrievals to the
            // minimal user set when none is present.
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("UserRetrievals"))
            {
                planData.UserRetrievals = SourceCode.SmartObjects.Services.SharePoint.Operations.SPUser.Plans.PropertyRetrievals.GetMinimalUserRetrievals();
            }

            return PrepareGetUsersForGroupByOperandCommand(clientExecutionPlanContext, queryFields, isTerminal, false);
        }

        public static SPClientCommand GetUsersForGroupByIdCommmand(ClientExecutionPlanContext clientExecutionPlanContext, int groupId, IList<QueryField> queryFields, bool isTerminal)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            planData.GroupId = groupId;

            if (!clientExecutionPlanContext.PropertyExistsInPlanData("UserRetrievals"))
            {
                planData.UserRetrievals = SourceCode.SmartObjects.Services.SharePoint.Operations.SPUser.Plans.PropertyRetrievals.GetMinimalUserRetrievals();
            }

            return PrepareGetUsersForGroupByOperandCommand(clientExecutionPlanContext, queryFields, isTerminal);
        }

        public static SPClientCommand GetUsersForGroupByPrincipalCommmand(ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            if (!clientExecutionPlanContext.PropertyExistsInPlanData("UserRetrievals"))
            {
                // This variant defaults to the full user retrievals from GetUserRetrievals rather
                // than the minimal set used by the by-id lookups.
                planData.UserRetrievals = SourceCode.SmartObjects.Services.SharePoint.Operations.SPUser.Plans.PropertyRetrievals.GetUserRetrievals();
            }

            UserFunctions userFunctions = new UserFunctions();

            if (!clientExecutionPlanContext.PropertyExistsInPlanData("GroupRetrievals"))
            {
                planData.GroupRetrievals = PropertyRetrievals.GetMinimalGroupRetrievals();
            }

            planData.GroupUsersQuery = true;

            // The delegate is typed to return groups, not users, and is given the same context
            // that carries both retrieval sets and the GroupUsersQuery flag.
            RunResultQuery<IEnumerable<Group>> queryMethod = userFunctions.GetUsersForSPGroupPrincipals;

            return new SPClientCommand(isTerminal, queryMethod, clientExecutionPlanContext);
        }

        /// <summary>
        /// UsersOnly defaults to true, so only callers that pass false get results that are not
        /// narrowed to users.
        /// </summary>
        private static SPClientCommand PrepareGetUsersForGroupByOperandCommand(ClientExecutionPlanContext clientExecutionPlanContext, IList<QueryField> queryFields, bool isTerminal, bool UsersOnly = true)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            UserFunctions userFunctions = new UserFunctions();

            if (!clientExecutionPlanContext.PropertyExistsInPlanData("GroupRetrievals"))
            {
                planData.GroupRetrievals = PropertyRetrievals.GetMinimalGroupRetrievals();
            }

            if (UsersOnly)
            {
                QueryField principalTypeField = new QueryField()
                {
                    PropertyName = "PrincipalType",
                    PropertyValue = PrincipalType.User
                };
                // When UsersOnly is true, queryFields must not be null. The filter is appended to
                // the caller's own list, so a list reused across calls gains one more
                // PrincipalType entry each time.
                queryFields.Add(principalTypeField);
            }

            // With UsersOnly false, queryFields is stored as given, even when it is null.
            planData.QueryFields = queryFields;
            planData.GroupUsersQuery = true;

            // The users query is built only after QueryFields and GroupUsersQuery are in PlanData,
            // and it is stored as UsersQuery for the command.
            IQueryable<User> usersQuery = userFunctions.GetUsersQuery(clientExecutionPlanContext);

            planData.UsersQuery = usersQuery;

            RunResultQuery<IEnumerable<User>> queryMethod = userFunctions.GetUsers;

            return new SPClientCommand(isTerminal, queryMethod, clientExecutionPlanContext);
        }

        public static SPClientCommand GetPrincipalsCommmand(ClientExecutionPlanContext clientExecutionPlanContext, IList<Property> inputProperties)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            // These runtime fields are built from the input properties and used only by the CAML
            // filter when a method filter is present.
            List<RuntimeField> runtimeFields = RuntimeHelper.BuildBasicRuntimeFieldListFromProperties(inputProperties);
            RuntimeField runtimeField = null;
            List<RuntimeField> runtimeFilterField = new List<RuntimeField>();
         
            // Creates the MethodFilter member with a null value when it is missing, so the read on
            // the next line finds it.
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("MethodFilter"))
            {
                planData.MethodFilter = null;
            }

            if (planData.MethodFilter != null && !string.IsNullOrEmpty(planData.MethodFilter))
            {
                // Every occurrence of "Id" in the logical filter text becomes "ID", the id column
                // name used in the column list below; a filter on Id therefore becomes a filter on
                // ID.
                var logicalFilter = new CAMLLogicalFilter(FilterObjects.GetLogicalFilter(planData.MethodFilter).Replace("Id", "ID"), runtimeFields);

                planData.CAMLLogicalFilter = logicalFilter;
            }
            else
            {
                // The IDs value is read only when there is no method filter. A value such as
                // "3;7;;12" yields three ID runtime fields, 3, 7 and 12, because empty entries are
                // dropped. If IDs is null, the filter list stays empty.
                if (planData.IDs != null)
                {
                    string[] delimiter = { ";" };
                    string[] idList = planData.IDs.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string searchid in idList)
                    {
                        runtimeField = new RuntimeField("ID", searchid);
                        runtimeFilterField.Add(runtimeField);
                    }
                }
            }

            Expression<Func<List, object>>[] listRetrievalsArray = new Expression<Func<List, object>>[]
                {
                    l => l.Fields,
                    l => l.BaseType,
                    l => l.RootFolder.ServerRelativeUrl
                };

            // The list is loaded with its fields, base type and root folder server-relative URL.
            planData.ListRetrievals = listRetrievalsArray;

            // Always grab the SiteUserInfoList
            List SiteUserInfoList = clientExecutionPlanContext.Context.ClientContext.Web.SiteUserInfoList;
            // The site user information list is the list read, whatever list PlanData held before
            // this call.
            planData.List = SiteUserInfoList;

            Expression<Func<ListItem, object>>[] listItemRetrievalsArray = new Expression<Func<ListItem, object>>[]
                {
                    li => li.Id,
                    li => li.FileSystemObjectType
                };

            // Each list item is loaded with only its id and file system object type; the column
            // values come from the view fields listed below.
            planData.ListItemRetrievals = listItemRetrievalsArray;

            // These five columns are the fields returned for each principal.
            List<string> columnsList = new List<string>() { "ID", "Name", "Title", "ContentTypeId", "EMail" };

            planData.RecursiveAll = false;
            planData.IncludeViewFields = true;
            planData.ListBaseType = BaseType.GenericList;

            // The "Or" combination is stored alongside the per-ID runtime fields built above, one
            // field for each id.
            planData.FilterCombination = "Or";

            // The ID runtime fields and the column list are passed directly, while the list,
            // retrievals, filter and flags reach the list-item plan through the shared context.
            return SPListItem.Plans.ReadCommands.GetListItemsCommand(clientExecutionPlanContext, runtimeFilterField, null, columnsList, null, 0u, 0u, true);
        }
    }
}
