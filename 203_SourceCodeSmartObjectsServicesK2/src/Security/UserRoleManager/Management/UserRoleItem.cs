namespace SourceCode.SmartObjects.Services.K2Management.Security.UserRoleManager.Management
{
    using System;
    using System.Collections.Generic;
    using SourceCode.Authorization.Interfaces;
    using SourceCode.Hosting.Server.Interfaces;
    using SourceCode.Security.UserRoleManager.Management;
    using SourceCode.SmartObjects.Services.K2Management.Extensions;

    /// <summary>
    /// Role item entity
    /// </summary>
    public class UserRoleItem
    {
        /// <summary>
        /// Security item name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Security item Type
        /// </summary>
        /// <remarks>
        /// Either "User" or "Group"
        /// </remarks>
        public string Type { get; set; }

        /// <summary>
        /// Display Name
        /// </summary>
        public string DisplayName { get; set; }

        public string Label { get; set; }

        /// <summary>
        /// Converts Object to CALRELIO RoleItem object
        /// </summary>
        /// <returns>RoleItem object</returns>
        internal RoleItem Convert()
        {
            // The match is exact and case sensitive, so "user" or a null Type reaches the default
            // branch and throws.
            switch (this.Type)
            {
                case "User":
                    return new UserItem() { Name = this.Name };
                case "Group":
                    return new GroupItem() { Name = this.Name };
                default:
                    throw new ArgumentOutOfRangeException(this.Type);
            }
        }

        /// <summary>
        /// Items that are neither a UserItem nor a GroupItem keep a null Type, which the reverse
        /// conversion rejects.
        /// </summary>
        internal static UserRoleItem Convert(RoleItem value)
        {
            var item = new UserRoleItem
            {
                Name = value.Name,
            };

            if (value is UserItem)
            {
                item.Type = "User";
            }

            if (value is GroupItem)
            {
                item.Type = "Group";
            }

            return item;
        }

        internal static UserRoleItem Convert(IIdentityReference value)
        {
            var item = new UserRoleItem
            {
                Name = value.FullyQualifiedName.FQN,
            };

            // Identity types other than User and Group leave Type null.
            switch (value.Type)
            {
                case IdentityType.User:
                    item.Type = "User";
                    break;
                case IdentityType.Group:
                    item.Type = "Group";
                    break;
            }

            return item;
        }

        /// <summary>
        /// Conversion method
        /// </summary>
        /// <param name="values">Enumerable collection of <see cref="RoleItem"/></param>
        /// <returns>Enumerable collection of <see cref="UserRoleItem"/></returns>
        internal static IEnumerable<UserRoleItem> GetEnumarable(IEnumerable<RoleItem> values)
        {
            // A null sequence yields nothing, and the conversion happens during enumeration.
            foreach (var value in values.EmptyIfNull())
            {
                yield return Convert(value);
            }
        }

        /// <summary>
        /// Conversion method
        /// </summary>
        /// <param name="values">Enumerable collection of <see cref="IIdentityReference"/></param>
        /// <returns>Enumerable collection of <see cref="UserRoleItem"/></returns>
        internal static IEnumerable<UserRoleItem> GetEnumarable(IEnumerable<SourceCode.Authorization.Interfaces.IIdentityReference> values)
        {
            foreach (var value in values.EmptyIfNull())
            {
                yield return Convert(value);
            }
        }
    }
}
