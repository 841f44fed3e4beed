/*
 * Maps role member items between the role manager's user and group item types and a plain object
 * whose Type string is "User" or "Group".
 */
using System;
using System.Collections.Generic;
using SourceCode.Security.UserRoleManager.Management;

namespace SourceCode.SmartObjects.Services.Apps.Catalog
{
    internal class UserRoleItem
    {
        public string Name { get; set; }

        public string Type { get; set; }

        public string DisplayName { get; set; }

        internal RoleItem Convert()
        {
            // Only "User" and "Group" are accepted, compared case-sensitively, and only Name is
            // copied. Any other value, including null, throws ArgumentOutOfRangeException with the
            // Type value as its parameter name.
            switch (Type)
            {
                case "User":
                    return new UserItem
                    {
                        Name = Name
                    };

                case "Group":
                    return new GroupItem
                    {
                        Name = Name
                    };

                default:
                    throw new ArgumentOutOfRangeException(Type);
            }
        }

        internal static UserRoleItem Convert(RoleItem value)
        {
            UserRoleItem result = new UserRoleItem
            {
                Name = value.Name
            };
            // Type stays null when the item is neither a user nor a group, and converting it back
            // would then throw. DisplayName is not set here.
            if ((value is UserItem))
            {
                result.Type = "User";
            }

            if ((value is GroupItem))
            {
                result.Type = "Group";
            }

            return result;
        }

        internal static IEnumerable<UserRoleItem> GetEnumarable(IEnumerable<RoleItem> values)
        {
            foreach (RoleItem roleItem in values.EmptyIfNull())
            {
                yield return Convert(roleItem);
            }
        }
    }
}
