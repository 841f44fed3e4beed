/*
 * Resolves fully qualified user or group names to UserRoleManager client objects through the
 * identity service, and remembers each answer by name, ignoring case. GetUserGroup checks the
 * cache first and otherwise calls TryGetUserGroupFromIdentityService, which tries the user lookup,
 * the group lookup or both depending on isGroup. Each lookup tries an exact search, then a search
 * with Enabled set to false, then GetIdentityFromName, all with impersonation reverted. The
 * display-name and security-label helpers build on GetUserGroup.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Newtonsoft.Json;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.K2Management.Data;
using SourceCode.SmartObjects.Services.K2Management.Extensions;
using SourceCode.SmartObjects.Services.K2Management.Properties;
using UserRoleManagerClient = SourceCode.SmartObjects.Services.K2Management.Security.UserRoleManager.Client;

namespace SourceCode.SmartObjects.Services.K2Management.Model.Cache
{
    internal class UserRoleManagerCache
    {
        /// <summary>
        /// Keys are compared ignoring case, and a null value records a name that could not be
        /// resolved.
        /// </summary>
        private Lazy<Dictionary<string, UserRoleManagerClient.UserGroup>> _cachedUserGroups = new Lazy<Dictionary<string, UserRoleManagerClient.UserGroup>>(() => new Dictionary<string, UserRoleManagerClient.UserGroup>(StringComparer.InvariantCultureIgnoreCase));

        internal UserRoleManagerClient.UserGroup GetUserGroup(string fullyQualifiedName, bool? isGroup = null)
        {
            if (string.IsNullOrWhiteSpace(fullyQualifiedName))
            {
                return null;
            }

            // Lookup cached ad groups; this will contain user and group definitions
            Dictionary<string, UserRoleManagerClient.UserGroup> ensureCachedGroups = _cachedUserGroups.Value;
            // A cached null also counts as present, so a name that failed to resolve is not looked
            // up again.
            if (ensureCachedGroups.ContainsKey(fullyQualifiedName))
            {
                var group = ensureCachedGroups.GetValueOrDefault(fullyQualifiedName);
                return group;
            }

            // The boolean result is ignored: on failure userGroup is null, and that null is what
            // gets cached.
            TryGetUserGroupFromIdentityService(fullyQualifiedName, out var userGroup, isGroup);
            ensureCachedGroups[fullyQualifiedName] = userGroup;
            return userGroup;
        }

        internal string GetUserGroupSecurityLabel(string fullyQualifiedName, bool? isGroup = null)
        {
            return GetUserGroup(fullyQualifiedName, isGroup)?.SecurityLabel;
        }

        internal string GetUserGroupDisplayName(string fullyQualifiedName, string failSafe = null, bool? isGroup = null)
        {
            // The Everyone group is returned exactly as given, without any lookup.
            if (string.Compare(fullyQualifiedName, Resources.EveryoneGroup, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return fullyQualifiedName;
            }

            var userGroup = GetUserGroup(fullyQualifiedName, isGroup);
            if (userGroup != null)
            {
                return userGroup.DisplayName;
            }

            // The fallback order is display name, then a non-empty failSafe, then the name itself.
            // Example: an unresolved "K2:DOMAIN\bob" with failSafe "Bob" returns "Bob"; without
            // failSafe it returns "K2:DOMAIN\bob".
            if (!string.IsNullOrEmpty(failSafe))
            {
                return failSafe;
            }

            return fullyQualifiedName;
        }

        /// <summary>
        /// Find group and converts to UserRoleManagerClient.Group
        /// </summary>
        /// <param name="fullyQualifiedName"></param>
        /// <param name="group">When <code>true</code> is returned a valid group definition</param>
        /// <returns><code>True</code> if reflected group could be returned, otherwise <code>false</code></returns>
        internal static bool TryGetGroupFromIdentityService(string fullyQualifiedName, out UserRoleManagerClient.Group group)
        {
            if (string.IsNullOrWhiteSpace(fullyQualifiedName))
            {
                group = null;
                return false;
            }

            var fqn = new FQName(fullyQualifiedName);
            // Plain "Everyone", with no label and no provider name, is not looked up as a group
            // and returns false.
            if (!fqn.HasLabel && !fqn.HasProviderName &&
                string.Compare(fullyQualifiedName, Resources.EveryoneGroup, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                fqn = null;
                group = null;
                return false;
            }

            fqn = null;

            // NOTE: Identity services should never run under the name of the _user_ but always as the App Pool Identity; so no perimission trimming for identity service
            var conditions = new Dictionary<string, object> { { "FQN", fullyQualifiedName } };
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                // The exact search includes groups, and the first identity found is converted.
                var fi = (K2ManagementServerBase.IdentityService.FindIdentities(conditions, IdentitySearchOptions.Exact | IdentitySearchOptions.IncludeGroups) as IEnumerable<ICachedIdentity>)?.FirstOrDefault();
                if (fi != null)
                {
                    group = UserRoleManagerClient.Group.Convert(fi);
                    return group != null;
                }

                // The second search adds Enabled=false so that disabled identities are found.
                conditions["Enabled"] = false;
                fi = (K2ManagementServerBase.IdentityService.FindIdentities(conditions, IdentitySearchOptions.Exact | IdentitySearchOptions.IncludeGroups) as IEnumerable<ICachedIdentity>)?.FirstOrDefault();
                if (fi != null)
                {
                    group = UserRoleManagerClient.Group.Convert(fi);
                    return group != null;
                }

                // As a last resort, the name is expanded by SecurityManager and resolved as a
                // Group. The Convert result decides the return value, so null gives false.
                var lookup = K2ManagementServerBase.IdentityService.GetIdentityFromName(K2ManagementServerBase.SecurityManager.GetFullyQualifiedName(fullyQualifiedName), IdentityType.Group, null);
                group = UserRoleManagerClient.Group.Convert(lookup);
                return group != null;
            }
        }

        /// <summary>
        /// Find user and converts to UserRoleManagerClient.User
        /// </summary>
        /// <param name="fullyQualifiedName"></param>
        /// <param name="user">When <code>true</code> is returned a valid user definition</param>
        /// <returns><code>True</code> if reflected user could be returned, otherwise <code>false</code></returns>
        private static bool TryGetUserFromIdentityService(string fullyQualifiedName, out UserRoleManagerClient.User user)
        {
            if (string.IsNullOrWhiteSpace(fullyQualifiedName))
            {
                user = null;
                return false;
            }

            // NOTE: Identity services should never run under the name of the _user_ but always as the App Pool Identity; so no perimission trimming for identity service
            var conditions = new Dictionary<string, object> { { "FQN", fullyQualifiedName } };
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                // The user search also ignores the provider name and includes members and enabled
                // identities; the disabled retry below drops the last two options.
                var fi = (K2ManagementServerBase.IdentityService.FindIdentities(conditions, IdentitySearchOptions.Exact | IdentitySearchOptions.IncludeIgnoreProviderName | IdentitySearchOptions.IncludeMembers | IdentitySearchOptions.IncludeEnabled) as IEnumerable<ICachedIdentity>)?.FirstOrDefault();
                if (fi != null)
                {
                    user = UserRoleManagerClient.User.Convert(fi);
                    return user != null;
                }

                conditions["Enabled"] = false;
                fi = (K2ManagementServerBase.IdentityService.FindIdentities(conditions, IdentitySearchOptions.Exact | IdentitySearchOptions.IncludeIgnoreProviderName) as IEnumerable<ICachedIdentity>)?.FirstOrDefault();
                if (fi != null)
                {
                    user = UserRoleManagerClient.User.Convert(fi);
                    return user != null;
                }

                var lookup = K2ManagementServerBase.IdentityService.GetIdentityFromName(K2ManagementServerBase.SecurityManager.GetFullyQualifiedName(fullyQualifiedName), IdentityType.User, null);
                user = UserRoleManagerClient.User.Convert(lookup);
                return user != null;
            }
        }

        private static bool TryGetUserGroupFromIdentityService(string fullyQualifiedName, out UserRoleManagerClient.UserGroup userGroup, bool? isGroup = null)
        {
            if (string.IsNullOrWhiteSpace(fullyQualifiedName))
            {
                userGroup = null;
                return false;
            }

            // When isGroup is null, the user lookup runs first, so a name that resolves as both a
            // user and a group yields the user. When isGroup is false only users are tried, and
            // when it is true only groups are tried.
            if (isGroup == false || isGroup == null)
            {
                if (TryGetUserFromIdentityService(fullyQualifiedName, out UserRoleManagerClient.User user))
                {
                    userGroup = user;
                    return true;
                }
            }

            if (isGroup == true || isGroup == null)
            {
                if (TryGetGroupFromIdentityService(fullyQualifiedName, out UserRoleManagerClient.Group group))
                {
                    userGroup = group;
                    return true;
                }
            }

            userGroup = null;
            return false;
        }
    }
}
