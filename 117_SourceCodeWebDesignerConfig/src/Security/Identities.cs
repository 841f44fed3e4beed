/*
 * Searches an identity service for users, groups and roles that match a partial name, and returns
 * them as JSON lists of UserItem, sorted and paged. GetIdentities picks which of the three
 * per-type searches to run, joins their items and serializes them with the settings built in the
 * constructor. GetIdentitiesByGroup does the same for the members of one group. Each lookup runs
 * inside WindowsIdentity.Impersonate(IntPtr.Zero), which reverts to the process account until the
 * block is disposed. Each search sorts by display name, falling back to the full name, before
 * paging, and GetUserType maps the identity kind onto the item type.
 */
using Newtonsoft.Json;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ItemProvider;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;

namespace SourceCode.WebDesigner.Config.Security
{
    public abstract class Identities
    {

        private IIdentityService _identityService;
        private JsonSerializerSettings _jsonSerializerSettings;

        public Identities(IIdentityService identityService)
        {
            _identityService = identityService;
            // Both JSON-returning methods use these settings. Null and default-valued members are
            // left out of the output, and reference loops are skipped instead of throwing.
            _jsonSerializerSettings = new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore,
                DefaultValueHandling = DefaultValueHandling.Ignore,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            };
        }

        /// <summary>
        /// An empty typesToReturn runs all three searches. Otherwise only the exact, case-sensitive
        /// names "Users", "Groups" and "Roles" are matched, and anything else is ignored. Each
        /// search is paged on its own, so with all three types and pageSize 10 the result can hold
        /// up to 30 items: users first, then groups, then roles.
        /// </summary>
        public string GetIdentities(string label, string partialName, int page, int pageSize, List<string> typesToReturn)
        {
            List<UserItem> userItems = new List<UserItem>();

            if (typesToReturn.Contains("Users") || typesToReturn.Count == 0)
            {
                userItems.AddRange(this.GetUserIdentities(label, partialName, page, pageSize));
            }
            if (typesToReturn.Contains("Groups") || typesToReturn.Count == 0)
            {
                userItems.AddRange(this.GetGroupIdentities(label, partialName, page, pageSize));
            }
            if (typesToReturn.Contains("Roles") || typesToReturn.Count == 0)
            {
                userItems.AddRange(this.GetRoleIdentities(partialName, page, pageSize));
            }

            return JsonConvert.SerializeObject(userItems, this._jsonSerializerSettings);
        }

        /// <summary>
        /// Runs three searches and merges them: a prefix match on Name and substring matches on
        /// Email and DisplayName. For partialName "ann" the patterns are "ann*", "*ann*" and
        /// "*ann*". Being an iterator, it runs nothing until the caller enumerates it.
        /// </summary>
        public IEnumerable<UserItem> GetUserIdentities(string label, string partialName, int page, int pageSize)
        {
            Dictionary<string, object> filterOnName = new Dictionary<string, object>()
            {
                {"Label", label},
                {"IdentityType", IdentitySearchOptions.Users },
                {"Name", partialName + "*"}
            };

            Dictionary<string, object> filterOnNameLike = new Dictionary<string, object>()
            {
                {"Label", label},
                {"IdentityType", IdentitySearchOptions.Users },
                {"DisplayName", "*" + partialName + "*"}
            };

            Dictionary<string, object> filterOnEmailLike = new Dictionary<string, object>()
            {
                {"Label", label},
                {"IdentityType", IdentitySearchOptions.Users },
                {"Email", "*" + partialName + "*"}
            };

            // Because yield return sits inside this block, the reverted context starts on the
            // first MoveNext and lasts until enumeration ends or the enumerator is disposed.
            // GetIdentities drains it at once through AddRange.
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                // Query order matters for the dedupe below: name matches come first, then email
                // matches, then display name matches.
                var identities = new List<ICachedIdentity>(_identityService.FindIdentities(filterOnName, IdentitySearchOptions.Users));
                identities.AddRange(_identityService.FindIdentities(filterOnEmailLike, IdentitySearchOptions.Users));
                identities.AddRange(_identityService.FindIdentities(filterOnNameLike, IdentitySearchOptions.Users));

                // An identity found by several queries is kept once, keyed by Email, or by its
                // fully qualified name when Email is empty, and the first copy wins. Paging
                // happens after deduping and sorting, so page 1 with pageSize 20 gives entries 21
                // to 40 of the merged list.
                var result = identities.GroupBy(c => string.IsNullOrEmpty(c.Email) ? c.FullyQualifiedName.FQN : c.Email)
                                       .Select(g => g.First())
                                       .OrderBy(tmp => string.IsNullOrWhiteSpace(tmp.DisplayName) ? tmp.FullyQualifiedName.FullName : tmp.DisplayName)
                                       .Skip(page * pageSize)
                                       .Take(pageSize);

                foreach (var item in result)
                {
                    var tmpUser = new UserItem()
                    {
                        displayName = string.IsNullOrWhiteSpace(item.DisplayName) ? item.FullyQualifiedName.FullName : item.DisplayName,
                        email = item.Email,
                        systemName = item.FullyQualifiedName.FQN
                    };
                    ((ItemBase<FormsItem, WorkflowContextBrowserItemTypes>)tmpUser).type = GetUserType(item);
                    tmpUser.label = item.FullyQualifiedName.Label;
                    // A missing Description property yields an empty string rather than null.
                    tmpUser.description = item.Properties.ContainsKey("Description") ? (string)item.Properties["Description"] : "";
                    yield return tmpUser;
                }
            }
        }

        /// <summary>
        /// Runs one search that matches partialName anywhere in the group Name, with no dedupe,
        /// then sorts and pages the results the same way as the user search.
        /// </summary>
        public IEnumerable<UserItem> GetGroupIdentities(string label, string partialName, int page, int pageSize)
        {
            Dictionary<string, object> filterOnMultipleItems2 = new Dictionary<string, object>()
            {
                {"Label", label},
                {"IdentityType", IdentitySearchOptions.Groups },
                {"Name", "*" + partialName + "*"}
            };

            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                var result = new List<ICachedIdentity>(_identityService.FindIdentities(filterOnMultipleItems2, IdentitySearchOptions.Groups))
                                            .OrderBy(tmp => string.IsNullOrWhiteSpace(tmp.DisplayName) ? tmp.FullyQualifiedName.FullName : tmp.DisplayName)
                                            .Skip(page * pageSize)
                                            .Take(pageSize);

                foreach (var item in result)
                {
                    var tmpUser = new UserItem()
                    {
                        displayName = string.IsNullOrWhiteSpace(item.DisplayName) ? item.FullyQualifiedName.FullName : item.DisplayName,
                        email = item.Email,
                        systemName = item.FullyQualifiedName.FQN
                    };
                    ((ItemBase<FormsItem, WorkflowContextBrowserItemTypes>)tmpUser).type = GetUserType(item);
                    tmpUser.label = item.FullyQualifiedName.Label;
                    tmpUser.description = item.Properties.ContainsKey("Description") ? (string)item.Properties["Description"] : "";
                    yield return tmpUser;
                }
            }
        }

        /// <summary>
        /// Has the same shape as the group search but returns roles, and it filters on an empty
        /// label whatever the caller passed to GetIdentities.
        /// </summary>
        public IEnumerable<UserItem> GetRoleIdentities(string partialName, int page, int pageSize)
        {
            Dictionary<string, object> filterOnMultipleItems2 = new Dictionary<string, object>()
            {
                {"Label", ""},
                {"IdentityType", IdentitySearchOptions.Roles },
                {"Name", "*" + partialName + "*"}
            };

            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                var result = new List<ICachedIdentity>(_identityService.FindIdentities(filterOnMultipleItems2, IdentitySearchOptions.Roles))
                                            .OrderBy(tmp => string.IsNullOrWhiteSpace(tmp.DisplayName) ? tmp.FullyQualifiedName.FullName : tmp.DisplayName)
                                            .Skip(page * pageSize)
                                            .Take(pageSize);

                foreach (var item in result)
                {
                    var tmpUser = new UserItem()
                    {
                        displayName = string.IsNullOrWhiteSpace(item.DisplayName) ? item.FullyQualifiedName.FullName : item.DisplayName,
                        email = item.Email,
                        systemName = item.FullyQualifiedName.FQN
                    };
                    ((ItemBase<FormsItem, WorkflowContextBrowserItemTypes>)tmpUser).type = GetUserType(item);
                    // A null role label is written as an empty string, while the user and group
                    // searches copy the label unchanged.
                    tmpUser.label = item.FullyQualifiedName.Label == null ? "" : item.FullyQualifiedName.Label;
                    tmpUser.description = item.Properties.ContainsKey("Description") ? (string)item.Properties["Description"] : "";

                    yield return tmpUser;
                }
            }
        }

        /// <summary>
        /// Returns one page of the named group's members, of any of the three kinds, as JSON; with
        /// the defaults that is the first five members by display name. These items carry only
        /// name, email, system name and type, with no label or description.
        /// </summary>
        public string GetIdentitiesByGroup(string label, string identityFQName, int page = 0, int pageSize = 5)
        {
            var result = new List<UserItem>();

            var fqn = new FQName(identityFQName);
            // The group is resolved from its fully qualified name before the impersonation block
            // is entered, so this lookup runs under the current caller's identity.
            var parent = _identityService.GetIdentityFromName(fqn, IdentityType.Group, "");
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                // Paging runs over the member list sorted by display name, falling back to the
                // full name, so page 3 with the default size of 5 covers members 16 to 20.
                foreach (var item in _identityService.GetIdentityMembers(parent, IdentitySearchOptions.Users | IdentitySearchOptions.Groups | IdentitySearchOptions.Roles)
                                                        .OrderBy(tmp => string.IsNullOrWhiteSpace(tmp.DisplayName) ? tmp.FullyQualifiedName.FullName : tmp.DisplayName)
                                                        .Skip(page * pageSize)
                                                        .Take(pageSize))
                {
                    var member = new UserItem()
                    {
                        displayName = string.IsNullOrWhiteSpace(item.DisplayName) ? item.FullyQualifiedName.FullName : item.DisplayName,
                        email = item.Email,
                        systemName = item.FullyQualifiedName.FQN
                    };
                    ((ItemBase<FormsItem, WorkflowContextBrowserItemTypes>)member).type = GetUserType(item);
                    result.Add(member);
                }
            }

            return JsonConvert.SerializeObject(result, this._jsonSerializerSettings);
        }

        /// <summary>
        /// Maps the identity kind to the browser item type: User, and any kind not listed, becomes
        /// identityUser. Callers write the result through the ItemBase&lt;FormsItem,
        /// WorkflowContextBrowserItemTypes&gt; view, so it lands on that base type's type member.
        /// </summary>
        internal WorkflowContextBrowserItemTypes GetUserType(ICachedIdentity item)
        {
            switch (item.Type)
            {
                case IdentityType.Group:
                    return WorkflowContextBrowserItemTypes.identityGroup;
                case IdentityType.Role:
                    return WorkflowContextBrowserItemTypes.identityRole;
                case IdentityType.User:
                default:
                    return WorkflowContextBrowserItemTypes.identityUser;
            }
        }

    }
}
