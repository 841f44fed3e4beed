/*
 * Mirrors a role-manager Role as a plain settable object and converts in both directions,
 * including its member items through UserRoleItem. Both conversions fall back to Name when
 * DisplayName is null or whitespace, so a round trip can replace a blank display name with the
 * name. The enumerable helpers convert lazily, one item at a time as the result is enumerated, and
 * treat a null source as empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Security.UserRoleManager.Management;

namespace SourceCode.SmartObjects.Services.Apps.Catalog
{
    internal class UserRole
    {
        public string Description { get; set; }

        public Guid Guid { get; set; }

        public int Interval { get; set; }

        public bool IsCacheable { get; set; }

        public bool IsDynamic { get; set; }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public Guid AuthorizationGuid { get; set; }

        public UserRoleItem[] RoleItems { get; set; }

        internal static UserRole Convert(Role role)
        {
            // A null role maps to null, so GetEnumarable passes null entries through as null
            // results.
            if (role == null)
            {
                return null;
            }

            // DisplayName "  " with Name "Sales" becomes "Sales". Role items are converted one by
            // one through UserRoleItem and copied into a new array.
            return new UserRole
            {
                Name = role.Name,
                Description = role.Description,
                IsDynamic = role.IsDynamic,
                Guid = role.Guid,
                Interval = role.Interval,
                IsCacheable = role.IsCacheable,
                DisplayName = string.IsNullOrWhiteSpace(role.DisplayName) ? role.Name : role.DisplayName,
                AuthorizationGuid = role.AuthorizationGuid,
                RoleItems = UserRoleItem.GetEnumarable(role.RoleItems.Cast<RoleItem>()).ToArray()
            };
        }

        internal static Role Convert(UserRole role)
        {
            Role result = new Role
            {
                Name = role.Name,
                Description = role.Description,
                IsDynamic = role.IsDynamic,
                Guid = role.Guid,
                Interval = role.Interval,
                IsCacheable = role.IsCacheable,
                DisplayName = string.IsNullOrWhiteSpace(role.DisplayName) ? role.Name : role.DisplayName,
                AuthorizationGuid = role.AuthorizationGuid
            };
            // With null RoleItems, the new Role's own item collection is left as constructed.
            // Otherwise each item is converted to a user or group item and appended to it.
            if (role.RoleItems != null)
            {
                foreach (UserRoleItem userRoleItem in role.RoleItems)
                {
                    result.RoleItems.Add(userRoleItem.Convert());
                }
            }

            return result;
        }

        internal static IEnumerable<UserRole> GetEnumarable(IEnumerable<Role> values)
        {
            foreach (Role role in values.EmptyIfNull())
            {
                yield return Convert(role);
            }
        }

        /// <summary>
        /// A null array is treated as empty. An array works with EmptyIfNull because it is an
        /// IEnumerable&lt;UserRole&gt;.
        /// </summary>
        internal static IEnumerable<Role> GetEnumerable(UserRole[] values)
        {
            foreach (UserRole role in values.EmptyIfNull())
            {
                yield return Convert(role);
            }
        }
    }
}
