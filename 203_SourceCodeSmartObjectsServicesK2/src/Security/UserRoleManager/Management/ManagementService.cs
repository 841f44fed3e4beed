/*
 * Exposes user role management as service methods restricted to workflow administrators. Role data
 * comes from the user role manager API, and role lists and rights come from the authorization
 * client. Each method gets its API object from GetBaseAPIServer, wraps the work in a using on its
 * connection and materializes results before that connection is disposed. GetRoleItems fills in
 * display names and security labels for role members from the cache client. GetUserRoleRights
 * combines an identity lookup, the role's authorization GUID from GetRoleObjectId and the Identity
 * class's actions into a Permissions object.
 */
using SourceCode.Authorization.Client;
using SourceCode.Authorization.Interfaces;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Security.UserRoleManager.Management;
using SourceCode.SmartObjects.Services.K2Management.Attributes;
using SourceCode.SmartObjects.Services.K2Management.Logging;
using SourceCode.SmartObjects.Services.K2Management.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Categories.Client;
using SourceCode.Hosting.Client;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Services.K2Management.ServiceBrokers;
using SourceCode.SmartObjects.Services.K2Management.Categories.Authorization;

namespace SourceCode.SmartObjects.Services.K2Management.Security.UserRoleManager.Management
{
    public class ManagementService : K2ManagementServer<global::SourceCode.Security.UserRoleManager.Management.UserRoleManager>
    {
        public ManagementService(BrokerBase brokerBase) : base(brokerBase)
        {
        }

        /// <summary>
        /// Adds User Roles
        /// </summary>
        /// <param name="UserRoles">User Roles</param>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public void AddUserRoles(UserRole[] UserRoles)
        {
            // UserRole.GetEnumerable converts the service roles, and ToArray materializes them
            // while the connection is open.
            global::SourceCode.Security.UserRoleManager.Management.UserRoleManager userRoleManager = this.GetBaseAPIServer();
            using (userRoleManager.Connection)
            {
                userRoleManager.CreateRoles(UserRole.GetEnumerable(UserRoles).ToArray());
            }
        }

        /// <summary>
        /// Deletes User Roles
        /// </summary>
        /// <param name="UserRoles">User Roles</param>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public void DeleteUserRoles(UserRole[] UserRoles)
        {
            // The dictionary is built before any connection is taken and is keyed by Guid. A null
            // array throws ArgumentNullException and two roles sharing a Guid throw
            // ArgumentException, so nothing is deleted in either case.
            Dictionary<Guid, string> rolesToDelete = UserRoles.ToDictionary(x => x.Guid, y => y.Name);
            global::SourceCode.Security.UserRoleManager.Management.UserRoleManager userRoleManager = this.GetBaseAPIServer();
            using (userRoleManager.Connection)
            {
                userRoleManager.DeleteRoles(rolesToDelete);
            }
        }

        /// <summary>
        /// Gets User Role Items for the specified Role
        /// </summary>
        /// <param name="RoleName">Role Name</param>
        /// <returns>Role Items from CALRELIO for the Role</returns>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public UserRoleItem[] GetRoleItems(string RoleName = "")
        {
            // A null name is treated like the empty default.
            if (RoleName == null)
            {
                RoleName = string.Empty;
            }

            UserRoleItem[] roleItems = new UserRoleItem[] { };
            // GetUserRole opens and closes its own connection. A missing role returns the empty
            // array instead of throwing.
            UserRole roles = this.GetUserRole(RoleName);
            if (roles == null)
            {
                return roleItems;
            }
            else
            {
                roleItems = roles.RoleItems;
            }

            // Resolve the Display entry from the item
            foreach (UserRoleItem item in roleItems)
            {
                // isGroup stays null when Type is blank or is neither Group nor User, compared
                // ignoring case and surrounding spaces. The display name lookup then receives an
                // unknown kind.
                bool? isGroup = null;
                string itemType = item.Type?.Trim();
                if (!string.IsNullOrWhiteSpace(itemType))
                {
                    if (string.Equals(itemType, "Group", StringComparison.OrdinalIgnoreCase))
                    {
                        isGroup = true;
                    }
                    else if (string.Equals(itemType, "User", StringComparison.OrdinalIgnoreCase))
                    {
                        isGroup = false;
                    }
                }

                // These lookups change the items in place, so the returned array is the role's own
                // RoleItems with DisplayName and Label filled in.
                item.DisplayName = CacheClient.UserRoleManager.GetUserGroupDisplayName(item.Name, item.Name, isGroup);
                item.Label = CacheClient.UserRoleManager.GetUserGroupSecurityLabel(item.Name);
            }

            return roleItems;
        }

        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public string[] GetRoleNames()
        {
            global::SourceCode.Security.UserRoleManager.Management.UserRoleManager userRoleManager = GetBaseAPIServer();
            using (userRoleManager.Connection)
            {
                // The name list is returned as the API gives it, with no filtering.
                return userRoleManager.GetRoleNameList();
            }
        }

        /// <summary>
        /// Gets User Roles based on User Role Name
        /// </summary>
        /// <param name="RoleName">User Role Name</param>
        /// <returns>Collection of User Roles</returns>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public UserRole[] GetRoles(string RoleName = "")
        {
            // The outer using disposes the client and the inner one disposes its connection.
            using (AuthorizationClient authorizationAPI = this.GetBaseAPIServer<AuthorizationClient>())
            {
                using (authorizationAPI.Connection)
                {
                    IEnumerable<IAuthorizationRoleDefinition> roles = authorizationAPI.GetRoles();
                    // A non-empty name filters by case-insensitive substring, so admin matches
                    // Workflow Admins; an empty or null name returns every role. ToArray runs the
                    // filter while the connection is still open.
                    if (!string.IsNullOrEmpty(RoleName))
                    {
                        roles = roles.Where(x => x.Name.IndexOf(RoleName, 0, System.StringComparison.InvariantCultureIgnoreCase) > -1).ToArray();
                    }
                    return UserRole.GetEnumarable(roles).ToArray();
                }
            }
        }

        /// <summary>
        /// Gets a User Role by Name
        /// </summary>
        /// <param name="RoleName">User Role's Name</param>
        /// <returns>User Role</returns>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public UserRole GetUserRole(string RoleName)
        {
            global::SourceCode.Security.UserRoleManager.Management.UserRoleManager userRoleManager = GetBaseAPIServer();
            using (userRoleManager.Connection)
            {
                Role role = userRoleManager.GetRole(RoleName);

                // An absent role gives null rather than an exception, unlike GetRoleObjectId.
                if (null == role)
                {
                    return null;
                }

                return UserRole.Convert(role, CacheClient.UserRoleManager);
            }
        }

        /// <summary>
        /// Returns the permissions for the specified user and role.
        /// </summary>
        /// <param name="Username">Name of the user to get the permissions for.</param>
        /// <param name="RoleName">Name of the user role to get the permissions for.</param>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public Permissions GetUserRoleRights(string Username, string RoleName) {
            AuthorizationClient authorizationAPI = GetBaseAPIServer<AuthorizationClient>();
            Permissions permissions = new Permissions();
            using (authorizationAPI.Connection) {
                IIdentityReference user = authorizationAPI.GetIdentity(Username, IdentityType.User);
                // An unknown user name throws ArgumentException with the invalid identity message
                // before any rights are read.
                if (user == null)
                {
                    throw new ArgumentException(string.Format(Resources.ErrorInvalidIdentity, Username));
                }

                // GetRoleObjectId opens its own user role connection and throws ArgumentException
                // if the role does not exist. The result holds the user's rights on that role
                // object as bits tested against each action's mask.
                long userMasks = authorizationAPI.GetObjectRights(user.FullyQualifiedName.FQN, user.Type, GetRoleObjectId(RoleName));
                long processedMasks = 0;
                ulong userMask = (ulong)userMasks;
                // Actions of the Identity class are checked in order, and processedMasks records
                // the bits already covered, so an action whose bits were all seen is skipped. An
                // action is allowed only when the user holds all of its bits. With rights 6 and
                // actions 2, 4, 6 and 1, actions 2 and 4 are allowed, 6 is skipped because both
                // its bits were already processed, and 1 is not allowed. This loop sets nothing
                // for actions that are not allowed.
                foreach (IAuthorizationAction action in authorizationAPI.GetActions(
                    authorizationAPI.GetClass("Identity").ID))
                {
                    if ((processedMasks & action.Mask) != action.Mask)
                    {
                        if (((long)userMask & action.Mask) == action.Mask)
                        {
                            permissions.SetPermission(action.Mask, "Allow");
                        }
                        processedMasks = processedMasks | action.Mask;
                    }
                }
            }
            return permissions;
        }

        /// <summary>
        /// Gets the Role GUID for the specific User Role.
        /// </summary>
        /// <param name="RoleName">User Role to get the GUID for.</param>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public Guid GetRoleObjectId(string RoleName) {
            // Opens its own connection, so a caller such as GetUserRoleRights holds a second
            // connection open while this one runs.
            global::SourceCode.Security.UserRoleManager.Management.UserRoleManager userRoleAPI = GetBaseAPIServer<global::SourceCode.Security.UserRoleManager.Management.UserRoleManager>();
            using (userRoleAPI.Connection) {
                Role role = userRoleAPI.GetRole(RoleName);
                if (role == null)
                {
                    throw new ArgumentException(string.Format(Resources.ErrorRoleDoesNotExist, RoleName));
                }
                return role.AuthorizationGuid;
            }
        }

        /// <summary>
        /// Check if a user is a member of a role.
        /// </summary>
        /// <param name="RoleName">Name of role.</param>
        /// <param name="Username">Name of user.</param>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public bool IsUserMemberOfRole(string RoleName, string Username) {
            // A missing role gives false. Membership is a case-insensitive match of the user name
            // against the role's direct item names, so a user included only through a group item
            // is not found.
            return GetUserRole(RoleName)?.RoleItems.Any(x => string.Equals(x.Name, Username, StringComparison.OrdinalIgnoreCase)) ?? false;
        }

        /// <summary>
        /// Sets the User Roles, valid User Role Members are Authorized Users and Groups
        /// </summary>
        /// <param name="UserRoles">User Roles to Set</param>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public void SetUserRoles(UserRole[] UserRoles)
        {
            global::SourceCode.Security.UserRoleManager.Management.UserRoleManager userRoleManager = this.GetBaseAPIServer();
            using (userRoleManager.Connection)
            {
                // UpdateRoles receives the converted roles as an array, materialized while the
                // connection is open.
                userRoleManager.UpdateRoles(UserRole.GetEnumerable(UserRoles).ToArray());
            }
        }

        /// <summary>
        /// Indicates if identity resolving is enabled
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public bool IsResolvingEnabled()
        {
            // Resolving counts as enabled when no identity service is configured; otherwise the
            // service's own ResolvingEnabled flag decides.
            return K2ManagementServerBase.IdentityService == null || K2ManagementServerBase.IdentityService.ResolvingEnabled;
        }
    }
}
