/*
 * Translates process set permissions between the workflow API and this service's shape, where the
 * grantee is a single Name plus a User, Group or Role kind. Incoming API records get a display
 * name and security label from the UserRoleManagerCache. Outgoing records put Name back into the
 * user, group or role field that matches the kind. A third path builds entries from user role
 * manager lookups; these carry a name and kind but leave every permission flag false.
 */
namespace SourceCode.SmartObjects.Services.K2Management.Workflow.Management
{
    using SourceCode.SmartObjects.Services.K2Management.Extensions;
    using SourceCode.SmartObjects.Services.K2Management.Model.Cache;
    using SourceCode.SmartObjects.Services.K2Management.Security.UserRoleManager.Client;
    using SourceCode.Workflow.Management;
    using System.Collections.Generic;

    public class ProcSetPermissions
    {
        #region Properties
        public bool Admin { get; set; }
        public string DisplayName { get; set; }
        public string Name { get; set; }
        public int ProcSetID { get; set; }
        public ProcSetPermissionsType ProcSetPermissionsType { get; set; }
        public bool ServerEvent { get; set; }
        public bool Start { get; set; }
        public string Label { get; set; }

        /// <summary>
        /// String view of ProcSetPermissionsType. The setter parses case-sensitively and silently
        /// ignores text it cannot parse, keeping the previous kind. Numeric text such as "1" also
        /// parses.
        /// </summary>
        public string Type
        {
            get
            {
                return this.ProcSetPermissionsType.ToString();
            }

            set
            {
                if (System.Enum.TryParse(value, out ProcSetPermissionsType itemType))
                {
                    this.ProcSetPermissionsType = itemType;
                }
            }
        }

        public bool View { get; set; }
        public bool ViewPart { get; set; }
        #endregion Properties

        /// <summary>
        /// Checks the user name, then the group name, then the role name, and the first non-empty
        /// one wins. So a record with both a user and a group name becomes a User entry. If all
        /// three are empty, Name, DisplayName and Label stay null and the kind keeps its default.
        /// </summary>
        internal static ProcSetPermissions Convert(SourceCode.Workflow.Management.ProcSetPermissions value, UserRoleManagerCache userRoleManagerCache)
        {
            var procSetPermissions = new ProcSetPermissions
            {
                Admin = value.Admin,
                ProcSetID = value.ProcSetID,
                ServerEvent = value.ServerEvent,
                Start = value.Start,
                View = value.View,
                ViewPart = value.ViewPart
            };

            if (!string.IsNullOrEmpty(value.UserName))
            {
                procSetPermissions.Name = value.UserName;
                procSetPermissions.ProcSetPermissionsType = Management.ProcSetPermissionsType.User;
                procSetPermissions.DisplayName = userRoleManagerCache.GetUserGroupDisplayName(value.UserName, null, false);
                procSetPermissions.Label = userRoleManagerCache.GetUserGroupSecurityLabel(value.UserName, null);
            }
            else if (!string.IsNullOrEmpty(value.GroupName))
            {
                procSetPermissions.Name = value.GroupName;
                procSetPermissions.ProcSetPermissionsType = Management.ProcSetPermissionsType.Group;
                // A group gets its display name from the cache. It gets a security label only when
                // the cache returns a non-null one.
                procSetPermissions.DisplayName = userRoleManagerCache.GetUserGroupDisplayName(value.GroupName, null, true);
                string securityLabel = userRoleManagerCache.GetUserGroupSecurityLabel(value.GroupName, true);
                if (securityLabel != null)
                {
                    procSetPermissions.Label = securityLabel;
                }
            }
            else if (!string.IsNullOrEmpty(value.RoleName))
            {
                // Roles are not looked up in the cache: the role name doubles as the display name,
                // and no Label is set.
                procSetPermissions.Name = value.RoleName;
                procSetPermissions.ProcSetPermissionsType = Management.ProcSetPermissionsType.Role;
                procSetPermissions.DisplayName = value.RoleName;
            }

            return procSetPermissions;
        }

        /// <summary>
        /// Type carries the numeric enum value as a byte. The switch writes Name only into the
        /// field for the matching kind; any other kind leaves the user, group and role names all
        /// unset.
        /// </summary>
        internal static SourceCode.Workflow.Management.ProcSetPermissions Convert(ProcSetPermissions value)
        {
            var procSetPermissions = new SourceCode.Workflow.Management.ProcSetPermissions
            {
                Admin = value.Admin,
                ProcSetID = value.ProcSetID,
                ServerEvent = value.ServerEvent,
                Start = value.Start,
                View = value.View,
                ViewPart = value.ViewPart
            };

            procSetPermissions.Type = (byte)value.ProcSetPermissionsType;
            switch (value.ProcSetPermissionsType)
            {
                case Management.ProcSetPermissionsType.User:
                    procSetPermissions.UserName = value.Name;
                    break;
                case Management.ProcSetPermissionsType.Group:
                    procSetPermissions.GroupName = value.Name;
                    break;
                case Management.ProcSetPermissionsType.Role:
                    procSetPermissions.RoleName = value.Name;
                    break;
            }

            return procSetPermissions;
        }

        internal static IEnumerable<ProcSetPermissions> Convert(UserGroup[] UserGroups, UserRoleManagerCache userRoleManagerCache)
        {
            foreach (UserGroup userGroup in UserGroups)
            {
                ProcSetPermissions converted = Convert(userGroup, userRoleManagerCache);
                yield return converted;
            }
        }
        
        /// <summary>
        /// Type is matched exactly against "User" and "Group". Any other text, including a
        /// different letter case, leaves DisplayName null and the kind at its default. Only Name is
        /// always set.
        /// </summary>
        private static ProcSetPermissions Convert(UserGroup userGroup, UserRoleManagerCache userRoleManagerCache)
        {
            var procSetPermissions = new ProcSetPermissions
            {
                Name = userGroup.FQN
            };

            switch (userGroup.Type)
            {
                case "User":
                    procSetPermissions.DisplayName = userRoleManagerCache.GetUserGroupDisplayName(userGroup.FQN, null, false);
                    procSetPermissions.ProcSetPermissionsType = Management.ProcSetPermissionsType.User;
                    break;
                case "Group":
                    procSetPermissions.DisplayName = userRoleManagerCache.GetUserGroupDisplayName(userGroup.FQN, null, true);
                    procSetPermissions.ProcSetPermissionsType = Management.ProcSetPermissionsType.Group;
                    break;
            }

            return procSetPermissions;
        }

        /// <summary>
        /// Converts lazily, and each item triggers cache lookups as it is enumerated. The cache
        /// must therefore stay usable until enumeration ends.
        /// </summary>
        internal static IEnumerable<ProcSetPermissions> GetEnumerable(IEnumerable<SourceCode.Workflow.Management.ProcSetPermissions> values, UserRoleManagerCache userRoleManagerCache)
        {
            foreach (SourceCode.Workflow.Management.ProcSetPermissions item in values.EmptyIfNull())
            {
                yield return Convert(item, userRoleManagerCache);
            }
        }

        internal static IEnumerable<SourceCode.Workflow.Management.ProcSetPermissions> GetEnumerable(IEnumerable<ProcSetPermissions> values)
        {
            foreach (ProcSetPermissions item in values.EmptyIfNull())
            {
                yield return Convert(item);
            }
        }
    }
}
