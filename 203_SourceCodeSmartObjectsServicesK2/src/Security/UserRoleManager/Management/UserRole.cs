namespace SourceCode.SmartObjects.Services.K2Management.Security.UserRoleManager.Management
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SourceCode.Security.UserRoleManager.Management;
    using SourceCode.SmartObjects.Services.K2Management.Extensions;
    using SourceCode.SmartObjects.Services.K2Management.Model.Cache;

    /// <summary>
    /// Role entity
    /// </summary>
    public class UserRole
    {
        /// <summary>
        /// Description
        /// </summary>
        /// <value>Description</value>
        public string Description { get; set; }

        /// <summary>
        /// Unique Guid of the role
        /// </summary>
        /// <value>Guid</value>
        public Guid Guid { get; set; }

        /// <summary>
        /// Refresh interval copied from the source role; it is not interpreted here.
        /// </summary>
        public int Interval { get; set; }

        /// <summary>
        /// Copied unchanged between the management role and this entity in both directions.
        /// </summary>
        public bool IsCacheable { get; set; }

        /// <summary>
        /// Indicates whether the role is dynamic.
        /// </summary>
        public bool IsDynamic { get; set; }

        /// <summary>
        /// Role name; used as the display name whenever no non-blank display name is supplied.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Display Name
        /// </summary>
        /// <value>Display Name</value>
        public string DisplayName { get; set; }

        /// <summary>
        /// Unique Guid of the role for dynamic or common role
        /// </summary>
        public Guid AuthorizationGuid { get; set; }

        /// <summary>
        /// An array of roleItems.
        /// </summary>
        public UserRoleItem[] RoleItems { get; set; }

        /// <summary>
        /// Converts Role to UserRole object
        /// </summary>
        /// <param name="role">Role object</param>
        /// <param name="userRoleManagerCache">user role manager cache object</param>
        /// <returns>UserRole object</returns>
        internal static UserRole Convert(Role role, UserRoleManagerCache userRoleManagerCache)
        {
            // Null roles map to null, so enumerations over roles can yield null entries.
            if (role == null)
            {
                return null;
            }

            // The cache parameter is not read here; every value comes from the role itself.
            var item = new UserRole
            {
                Name = role.Name,
                Description = role.Description,
                IsDynamic = role.IsDynamic,
                Guid = role.Guid,
                Interval = role.Interval,
                IsCacheable = role.IsCacheable,
                DisplayName = string.IsNullOrWhiteSpace(role.DisplayName) ? role.Name : role.DisplayName,
                AuthorizationGuid = role.AuthorizationGuid,
                RoleItems = UserRoleItem.GetEnumarable(role.RoleItems.Cast<RoleItem>())
                    .ToArray(),
            };

            return item;
        }

        /// <summary>
        /// Converts Authorization IAuthorizationRoleDefinition to UserRole object
        /// </summary>
        /// <param name="role">Authorization IAuthorizationRoleDefinition object</param>
        /// <returns>UserRole object</returns>
        internal static UserRole Convert(SourceCode.Authorization.Interfaces.IAuthorizationRoleDefinition role)
        {
            if (role == null)
            {
                return null;
            }

            // Authorization roles carry no dynamic, interval or cacheable flags, so those keep
            // their defaults (false and zero).
            var item = new UserRole
            {
                Name = role.Name,
                Description = role.Description,
                Guid = role.Guid,
                DisplayName = string.IsNullOrWhiteSpace(role.DisplayName) ? role.Name : role.DisplayName,
                AuthorizationGuid = role.Guid,
                RoleItems = UserRoleItem.GetEnumarable(role.Members.Cast<SourceCode.Authorization.Interfaces.IIdentityReference>())
                    .ToArray(),
            };

            return item;
        }

        /// <summary>
        /// Converts UserRole to Role object
        /// </summary>
        /// <param name="role">UserRole object</param>
        /// <returns>Role object</returns>
        internal static Role Convert(UserRole role)
        {
            // Unlike the other conversions, there is no null check here, so a null role throws a
            // NullReferenceException.
            var item = new Role
            {
                Name = role.Name,
                Description = role.Description,
                IsDynamic = role.IsDynamic,
                Guid = role.Guid,
                Interval = role.Interval,
                IsCacheable = role.IsCacheable,
                DisplayName = string.IsNullOrWhiteSpace(role.DisplayName) ? role.Name : role.DisplayName,
                AuthorizationGuid = role.AuthorizationGuid,
            };

            // A null RoleItems array leaves the new role with no items rather than failing.
            if (role.RoleItems != null)
            {
                foreach (UserRoleItem userRole in role.RoleItems)
                {
                    // Each item must be typed "User" or "Group", or its conversion throws
                    // ArgumentOutOfRangeException.
                    item.RoleItems.Add(userRole.Convert());
                }
            }

            return item;
        }

        /// <summary>
        /// Conversion method
        /// </summary>
        /// <param name="values">Enumerable collection of <see cref="Role"/></param>
        /// <param name="userRoleManagerCache">user role manager cache object</param>
        /// <returns>Enumerable collection of <see cref="UserRole"/></returns>
        internal static IEnumerable<UserRole> GetEnumarable(IEnumerable<Role> values, UserRoleManagerCache userRoleManagerCache)
        {
            // A null sequence yields nothing; the results are produced lazily as the caller
            // enumerates.
            foreach (var value in values.EmptyIfNull())
            {
                yield return Convert(value, userRoleManagerCache);
            }
        }

        /// <summary>
        /// Conversion method
        /// </summary>
        /// <param name="values">Enumerable collection of <see cref="SourceCode.Authorization.Interfaces.IAuthorizationRoleDefinition"/></param>
        /// <returns>Enumerable collection of <see cref="UserRole"/></returns>
        internal static IEnumerable<UserRole> GetEnumarable(IEnumerable<SourceCode.Authorization.Interfaces.IAuthorizationRoleDefinition> values)
        {
            foreach (var value in values.EmptyIfNull())
            {
                yield return Convert(value);
            }
        }

        /// <summary>
        /// Conversion method
        /// </summary>
        /// <param name="values">Enumerable collection of <see cref="UserRole"/></param>
        /// <returns>Role collection of <see cref="Role"/></returns>
        internal static IEnumerable<Role> GetEnumerable(UserRole[] values)
        {
            foreach (var value in values.EmptyIfNull())
            {
                yield return Convert(value);
            }
        }
    }
}
