#region Using Directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Security.Principal;

using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Security.UserRoleManager.Client;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Services.K2Management.Attributes;
using SourceCode.SmartObjects.Services.K2Management.Extensions;
using SourceCode.SmartObjects.Services.K2Management.Hosting.Client;
using SourceCode.SmartObjects.Services.K2Management.Site;
using SourceCode.SmartObjects.Services.K2Management.Workflow.Management;

#endregion

namespace SourceCode.SmartObjects.Services.K2Management.Security.UserRoleManager.Client
{
    using SourceCode.SmartObjects.Services.K2Management.Properties;
    using SourceCode.SmartObjects.Services.K2Management.Site;
    using SourceCode.SmartObjects.Services.K2Management.Workflow.Management;

    /// <summary>
    ///     Represents the Security Management Service using
    ///     the SourceCode.Security.UserRoleManager.Client library
    ///     to perform all the operations.
    /// </summary>
    public class ManagementService : K2ManagementServer<UserRoleManagerServer>
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="ManagementService" /> type.
        /// </summary>
        /// <param name="brokerBase">Instance of the broker base class.</param>
        public ManagementService(BrokerBase brokerBase)
            : base(brokerBase)
        {
        }
        /// <summary>
        ///     Converts the IEnumerable of <see cref="SourceCode.Security.UserRoleManager.Interfaces.IUserGroup" />
        ///     to a list of <see cref="AdminPermission" />.
        /// </summary>
        /// <param name="UserGroups">List of user group instances to convert.</param>
        /// <returns>And instance of <see cref="AdminPermission" />.</returns>
        public AdminPermission[] ConvertToAdminPermissions(UserGroup[] UserGroups) => AdminPermission.Convert(UserGroups, CacheClient.UserRoleManager).ToArray();
        /// <summary>
        ///     Converts the IEnumerable of <see cref="SourceCode.Security.UserRoleManager.Interfaces.IUserGroup" />
        ///     and zone name to a list of <see cref="AvailabilityZoneUser" />.
        /// </summary>
        /// <param name="UserGroups">List of user group instances to convert.</param>
        /// <param name="ZoneName">The name of the availability zone the users are in.</param>
        /// <returns>And instance of <see cref="AvailabilityZoneUser" />.</returns>
        public AvailabilityZoneUser[] ConvertToAvailabilityZoneUser(UserGroup[] UserGroups, string ZoneName) => AvailabilityZoneUser.Convert(UserGroups, ZoneName).ToArray();
        /// <summary>
        ///     Converts the IEnumerable of <see cref="SourceCode.Security.UserRoleManager.Interfaces.IUserGroup" />
        ///     and out of office flag to a list of <see cref="OOFUser" />.
        /// </summary>
        /// <param name="UserGroups">List of user group instances to convert.</param>
        /// <param name="OutOfOffice">Flag if the user is out of office or not.</param>
        /// <returns>And instance of <see cref="OOFUser" />.</returns>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        [AccessMethod(BrokerType.Workspace, AuthorizationInfo.Everyone)]
        public OOFUser[] ConvertToOOFUser(UserGroup[] UserGroups, bool OutOfOffice) => OOFUser.Convert(UserGroups, OutOfOffice).ToArray();

        /// <summary>
        ///     Converts the IEnumerable of <see cref="SourceCode.Security.UserRoleManager.Interfaces.IUserGroup" />
        ///     to a list of <see cref="ProcSetPermissions" />.
        /// </summary>
        /// <param name="UserGroups">List of user group instances to convert.</param>
        /// <returns>And instance of <see cref="ProcSetPermissions" />.</returns>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        public ProcSetPermissions[] ConvertToProcSetPermissions(UserGroup[] UserGroups) => ProcSetPermissions.Convert(UserGroups, CacheClient.UserRoleManager).ToArray();
        /// <summary>
        ///     Converts the IEnumerable of <see cref="SourceCode.Security.UserRoleManager.Interfaces.IUserGroup" />
        ///     to a list of <see cref="SmartBoxAdmin" />.
        /// </summary>
        /// <param name="UserGroups">List of user group instances to convert.</param>
        /// <returns>And instance of <see cref="SmartBoxAdmin" />.</returns>
        public SmartBoxAdmin[] ConvertToSmartBoxAdmin(UserGroup[] UserGroups) => SmartBoxAdmin.Convert(UserGroups, CacheClient.UserRoleManager).ToArray();
        /// <summary>
        ///     Converts the IEnumerable of <see cref="SourceCode.Security.UserRoleManager.Interfaces.IUserGroup" />
        ///     to a list of <see cref="SmartBoxObjectAdmin" />.
        /// </summary>
        /// <param name="UserGroups">List of user group instances to convert.</param>
        /// <returns>And instance of <see cref="SmartBoxObjectAdmin" />.</returns>
        public SmartBoxObjectAdmin[] ConvertToSmartBoxObjectAdmin(UserGroup[] UserGroups) => SmartBoxObjectAdmin.Convert(UserGroups).ToArray();
        /// <summary>
        ///     Converts the IEnumerable of <see cref="SourceCode.Security.UserRoleManager.Interfaces.IUserGroup" />
        ///     to a list of <see cref="SmartObjectAdmin" />.
        /// </summary>
        /// <param name="UserGroups">List of user group instances to convert.</param>
        /// <returns>And instance of <see cref="SmartObjectAdmin" />.</returns>
        public SmartObjectAdmin[] ConvertToSmartObjectAdmin(UserGroup[] UserGroups) => SmartObjectAdmin.Convert(UserGroups, CacheClient.UserRoleManager).ToArray();
        /// <summary>
        ///     Gets the name of the default label type.
        /// </summary>
        /// <returns>The name of the default label.</returns>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        [AccessMethod(BrokerType.Workspace, AuthorizationInfo.Everyone)]
        public string GetDefaultLabelName()
        {
            // The server object is taken fresh for each call, and its connection is disposed when
            // the using block ends.
            UserRoleManagerServer apiServer = GetBaseAPIServer();

            using (apiServer.Connection)
            {
                return apiServer.GetDefaultLabelName();
            }
        }
        /// <summary>
        ///     Get the display name that matches a FQN for the passed in recent item values.
        /// </summary>
        /// <param name="RecentItemsWithFQNValue">Array of recent items to get the display values for.</param>
        /// <returns>An array of UserGroup</returns>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        [AccessMethod(BrokerType.Workspace, AuthorizationInfo.Everyone)]
        public UserGroup[] GetDisplayNameFromRecentItemsWithFQNValue(RecentItem[] RecentItemsWithFQNValue)
        {
            // A null array gives an empty result. Each Value is treated as a fully qualified name,
            // and names the cache cannot resolve are dropped, so the output may be shorter than
            // the input. Input order is kept for the items that remain.
            return
                RecentItemsWithFQNValue
                .EmptyIfNull()
                .Select(i => i.Value)
                .Select(fqn => new { fqn, userGroup = CacheClient.UserRoleManager.GetUserGroup(fqn) })
                .Where(a => a.userGroup != null)
                .Select(a => a.userGroup).ToArray();
        }
        /// <summary>
        ///     Gets all the available labels.
        /// </summary>
        /// <returns>An array of strings, representing the available labels.</returns>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        [AccessMethod(BrokerType.Workspace, AuthorizationInfo.Everyone)]
        public string[] GetLabels()
        {
            UserRoleManagerServer apiServer = GetBaseAPIServer();

            using (apiServer.Connection)
            {
                // The default label is seeded first so it is returned even when GetAuthLabels does
                // not list it.
                string defaultLabel = apiServer.GetDefaultLabelName();

                // The set collapses duplicates, so a default label that also appears in the server
                // list is returned once.
                var labels = new HashSet<string> { defaultLabel };

                // The server labels are sorted with the default string ordering before they are
                // added.
                foreach (string label in
                    apiServer.GetAuthLabels()
                        .OrderBy(i => i)
                    )
                {
                    labels.Add(label);
                }

                return labels.ToArray();
            }
        }
        /// <summary>
        ///     Gets the user information from the security item.
        /// </summary>
        /// <param name="RecentItemsWithFQNValue">Array of recent items to convert.</param>
        /// <returns>An array of <see cref="UserRecentItem" />.</returns>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        [AccessMethod(BrokerType.Workspace, AuthorizationInfo.Everyone)]
        public UserRecentItem[] GetUsersFromRecentItemsWithFQNValue(RecentItem[] RecentItemsWithFQNValue)
        {
            var userList = new List<UserRecentItem>();
            // Impersonating the zero token makes the lookups below run as the process identity
            // rather than the caller. Disposing the context at the end of the block restores the
            // caller.
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                foreach (RecentItem userItem in RecentItemsWithFQNValue)
                {
                    // The stored Value is normalised to a fully qualified name before the lookup.
                    // Only user identities are looked up.
                    ICachedIdentity identity = IdentityService.GetIdentityFromName(SecurityManager.GetFullyQualifiedName(userItem.Value), IdentityType.User, null);
                    // Identities that are missing or unresolved are skipped, not reported, so the
                    // result can hold fewer items than were passed in.
                    if (identity != null && identity.Resolved)
                    {
                        userList.Add(UserRecentItem.Convert(identity, userItem.CreatedAt));
                    }
                }
            }

            // The newest recent item comes first, by the CreatedAt copied from each input item.
            return userList.OrderByDescending(i => i.CreatedAt).ToArray();
        }
        /// <summary>
        ///     Searches users and groups for the passed in security label in Management.
        /// </summary>
        /// <param name="SecurityLabel">Current label name to be used to retrieve the author.</param>
        /// <param name="Name">The name to search for, this can be a partial name with a wildcard ending.</param>
        /// <param name="SearchMode">SearchMode enum used to control the required search.</param>
        /// <param name="SearchType">String value, that gets converted to the SearchType Enum Value, describes the type of search required.</param>
        /// <param name="Domain">Domain controller to use for the search. Entering "All" or a empty string will search all domains. (Note "Local" is the Local machine - SmartObjects server domain)</param>
        /// <returns>An array of all users and groups as UserGroup objects.</returns>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        [AccessMethod(BrokerType.Workspace, AuthorizationInfo.Everyone)]
        public UserGroup[] SearchUsersAndGroups(
            string SecurityLabel,
            string Name = default(string),
            SearchMode SearchMode = SearchMode.All,
            string SearchType = "Contains",
            string Domain = default(string))
        {
            SmartObjectClientServer clientServer = GetBaseAPIServer<SmartObjectClientServer>();

            IEnumerable<UserGroup> users;

            // Spaces are stripped and case is ignored, so "starts with" parses as StartsWith. The
            // "Contains" default applies only when the argument is omitted; a null, empty or
            // unparseable value falls back to StartsWith.
            if (string.IsNullOrEmpty(SearchType) || !Enum.TryParse(SearchType.Replace(" ", string.Empty), true, out K2Management.Security.UserRoleManager.Client.SearchType enumSearchType))
            {
                enumSearchType = K2Management.Security.UserRoleManager.Client.SearchType.StartsWith;
            }

            using (clientServer.Connection)
            {
                // we add this because the UI uses ALL to indicate all domains as the empty value of a dropdown does not seem to be
                // allowed, and so it was causing an issue of a value could not contain an empty value
                if (string.Equals(Domain, "ALL", StringComparison.InvariantCultureIgnoreCase))
                {
                    // An empty domain means search all domains; the UI sends "ALL" for that
                    // choice.
                    Domain = string.Empty;
                }

                switch (SearchMode)
                {
                    case Client.SearchMode.All:
                        // Users and groups are each queried with the same filter built from name,
                        // search type and domain.
                        IEnumerable<UserGroup> userResults = GetUsers(clientServer, SecurityLabel, UserGroup.GeneratePropertyFilter(Name, enumSearchType, Domain));
                        IEnumerable<UserGroup> groupResults = GetGroups(clientServer, SecurityLabel, UserGroup.GeneratePropertyFilter(Name, enumSearchType, Domain));

                        // Union removes entries that compare equal under UserGroup equality, so an
                        // item returned by both queries appears once.
                        users = userResults.Union(groupResults);
                        break;
                    case Client.SearchMode.Users:
                        users = GetUsers(clientServer, SecurityLabel, UserGroup.GeneratePropertyFilter(Name, enumSearchType, Domain));
                        break;
                    case Client.SearchMode.Groups:
                        users = GetGroups(clientServer, SecurityLabel, UserGroup.GeneratePropertyFilter(Name, enumSearchType, Domain));
                        break;
                    default:
                        // Raised for any SearchMode value without a case here, including Roles,
                        // which this method does not search.
                        throw new ArgumentOutOfRangeException(nameof(SearchMode));
                }
            }

            return users.ToArray();
        }
        /// <summary>
        ///     Searches users, groups and roles for the passed in security label in Management.
        /// </summary>
        /// <param name="SecurityLabel">Current label name to be used to retrieve the author.</param>
        /// <param name="Name">The name to search for, this can be a partial name with a wildcard ending.</param>
        /// <param name="SearchMode">SearchMode enum used to control the required search.</param>
        /// <param name="SearchType">String value, that gets converted to the SearchType Enum Value, describes the type of search required.</param>
        /// <param name="Domain">Domain controller to use for the search. Entering "All" or a empty string will search all domains. (Note "Local" is the Local machine - SmartObjects server domain)</param>
        /// <returns>An array of all users, groups and roles as UserGroup objects.</returns>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        [AccessMethod(BrokerType.Workspace, AuthorizationInfo.Everyone)]
        public UserGroup[] SearchUsersGroupsAndRoles(
            string SecurityLabel,
            string Name = default(string),
            SearchMode SearchMode = SearchMode.All,
            string SearchType = "Contains",
            string Domain = default(string))
        {
            SmartObjectClientServer clientServer = GetBaseAPIServer<SmartObjectClientServer>();

            IEnumerable<UserGroup> users;

            // Same parsing rule as SearchUsersAndGroups: a missing or unparseable value becomes
            // StartsWith.
            if (string.IsNullOrEmpty(SearchType) || !Enum.TryParse(SearchType.Replace(" ", string.Empty), true, out K2Management.Security.UserRoleManager.Client.SearchType enumSearchType))
            {
                enumSearchType = K2Management.Security.UserRoleManager.Client.SearchType.StartsWith;
            }

            using (clientServer.Connection)
            {
                // we add this because the UI uses ALL to indicate all domains as the empty value of a dropdown does not seem to be 
                // allowed, and so it was causing an issue of a value could not contain an empty value
                if (string.Equals(Domain, "ALL", StringComparison.InvariantCultureIgnoreCase))
                {
                    Domain = string.Empty;
                }

                switch (SearchMode)
                {
                    case Client.SearchMode.All:
                        IEnumerable<UserGroup> userResults = GetUsers(clientServer, SecurityLabel, UserGroup.GeneratePropertyFilter(Name, enumSearchType, Domain));
                        // The synthetic Everyone group is excluded here, so only
                        // SearchUsersAndGroups can add it.
                        IEnumerable<UserGroup> groupResults = GetGroups(clientServer, SecurityLabel, UserGroup.GeneratePropertyFilter(Name, enumSearchType, Domain), true);
                        IEnumerable<UserGroup> roleResults = GetRoles(clientServer, SecurityLabel, UserGroup.GeneratePropertyFilter(Name, enumSearchType, Domain));

                        // Roles are merged into groups first and then into users, with equal items
                        // removed at each step.
                        users = userResults.Union(groupResults.Union(roleResults));
                        break;
                    case Client.SearchMode.Users:
                        users = GetUsers(clientServer, SecurityLabel, UserGroup.GeneratePropertyFilter(Name, enumSearchType, Domain));
                        break;
                    case Client.SearchMode.Groups:
                        // Everyone is excluded in the groups-only mode as well.
                        users = GetGroups(clientServer, SecurityLabel, UserGroup.GeneratePropertyFilter(Name, enumSearchType, Domain), true);
                        break;
                    case Client.SearchMode.Roles:
                        users = GetRoles(clientServer, SecurityLabel, UserGroup.GeneratePropertyFilter(Name, enumSearchType, Domain));
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(SearchMode));
                }
            }

            return users.ToArray();
        }
        /// <summary>
        ///     Inserts _Everyone into a datatable to represent the group.
        /// </summary>
        /// <param name="datatable">DataTable of results.</param>
        private static void AddEveryoneGroup(DataTable datatable)
        {
            // The row is filled by position, so the table from UMGroup.GetGroups must have at
            // least five columns. The first three hold the Everyone name and the last two are left
            // empty.
            DataRow row = datatable.NewRow();
            row[0] = Resources.EveryoneGroup;
            row[1] = Resources.EveryoneGroup;
            row[2] = Resources.EveryoneGroup;
            row[3] = String.Empty;
            row[4] = String.Empty;
            datatable.Rows.Add(row);
        }
        /// <summary>
        ///     Searches for and Gets all the security items that match the passed in filters from the server.
        /// </summary>
        /// <param name="clientServer">The smart object server used to execute the method.</param>
        /// <param name="securityLabel">The label name to search.</param>
        /// <param name="filter">Filter to use for the search.</param>
        /// <param name="excludeEveryoneGroup">Optional param to exclude the [_Everyone] group from the returned groups, default is false</param>
        /// <returns>An IEnumerable of group objects.</returns>
        private static IEnumerable<UserGroup> GetGroups(
            SmartObjectClientServer clientServer,
            string securityLabel,
            string filter,
            bool excludeEveryoneGroup = false)
        {
            try
            {
                SmartObject so = clientServer.GetSmartObject("UMGroup");

                so.MethodToExecute = "GetGroups";

                SmartListMethod method = so.ListMethods[so.MethodToExecute];

                method.InputProperties["LabelName"].Value = securityLabel;
                method.InputProperties["name"].Value = filter;

                DataTable dataTable = clientServer.ExecuteListDataTable(so);

                // The Everyone row is added when the filter, with its "*" wildcards removed,
                // occurs in the Everyone name, ignoring case under the current culture. An empty
                // filter matches, so a blank search includes Everyone unless the caller excludes
                // it.
                if (CultureInfo.CurrentCulture.CompareInfo.IndexOf(Resources.EveryoneGroup, filter.Replace("*", ""), CompareOptions.IgnoreCase) >= 0 && !excludeEveryoneGroup)
                {
                    AddEveryoneGroup(dataTable);
                }

                // Rows are converted together with the label that was searched.
                return Group.GetEnumerable(dataTable, securityLabel);
            }
            catch (Exception ex)
            {
                // Callers receive a plain Exception that carries only the extracted message.
                throw new Exception(ex.GetExceptionMessage());
            }
        }
        /// <summary>
        ///     Searches for and Gets all the security items that match the passed in filters from the server.
        /// </summary>
        /// <param name="clientServer">The smart object server used to execute the method.</param>
        /// <param name="securityLabel">The label name to search.</param>
        /// <param name="filter">Filter to use for the search.</param>
        /// <returns>An IEnumerable of user objects.</returns>
        private static IEnumerable<UserGroup> GetUsers(
            SmartObjectClientServer clientServer,
            string securityLabel,
            string filter)
        {
            try
            {
                // Users are found by two queries under the same label: one matching name and one
                // matching displayName.
                SmartObject so = clientServer.GetSmartObject("UMUser");

                so.MethodToExecute = "Get_Users";

                SmartListMethod method = so.ListMethods[so.MethodToExecute];

                method.InputProperties["Label_Name"].Value = securityLabel;
                method.InputProperties["name"].Value = filter;

                // The set merges results from both queries, so a user matched by both is kept once
                // if the two User instances compare equal.
                var users = new HashSet<User>();
                using (SmartObjectReader reader = clientServer.ExecuteListReader(so))
                {
                    while (reader.Read())
                    {
                        users.Add(User.Convert(reader, securityLabel));
                    }
                }

                // Clearing the properties stops the name filter from the first query also applying
                // to the second. Label_Name is set again because the clear removes it too.
                so.ClearPropertyValues();

                method.InputProperties["Label_Name"].Value = securityLabel;
                method.InputProperties["displayName"].Value = filter;

                using (SmartObjectReader reader = clientServer.ExecuteListReader(so))
                {
                    while (reader.Read())
                    {
                        users.Add(User.Convert(reader, securityLabel));
                    }
                }

                return users;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.GetExceptionMessage());
            }
        }
        /// <summary>
        ///     Gets all the roles that matches the filter from the source.
        /// </summary>
        /// <param name="clientServer">The smart object server used to execute the method.</param>
        /// <param name="securityLabel">The label name to search.</param>
        /// <param name="filter">Filter to use for the search.</param>
        /// <returns>An IEnumerable of group objects.</returns>
        private static IEnumerable<UserGroup> GetRoles(
            SmartObjectClientServer clientServer,
            string securityLabel,
            string filter)
        {
            try
            {
                SmartObject so = clientServer.GetSmartObject("UMRole");

                so.MethodToExecute = "GetRoles";

                // Only the role name is sent to the server. The label is used only when converting
                // the returned rows.
                so.ListMethods[so.MethodToExecute].InputProperties["RoleName"].Value = filter;

                return Role.GetEnumerable(clientServer.ExecuteListDataTable(so), securityLabel);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.GetExceptionMessage());
            }
        }
    }
}
