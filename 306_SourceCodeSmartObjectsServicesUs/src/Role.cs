/*
 * Exposes roles as a Role service object with three list methods that read from the identity
 * service stored on each instance at construction. GetRoles searches roles, narrowed by name when
 * RoleName is set. GetRolesForUser and GetRolesForGroup resolve a user or group from its FQN and
 * list the roles that contain it. Every method builds new Role objects that hold the role's FQN as
 * RoleName and its Description property, or an empty string when that key is absent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.SmartObjects.Services.UserRoleManagerService
{
    /// <summary>
    /// Represents a <see cref="IRole"/> object as a SmartObject in K2 belbera
    /// </summary>
    [ServiceObject("Role",
        DisplayName = "Role",
        Description = "Role Object"
        )]
    public class Role
    {
        #region Declarations

        /// <summary>
        /// The constructor takes this from URMService.IdentityService, so every Role, including
        /// those built inside the list methods, holds the service reference current when it was
        /// created.
        /// </summary>
        private IIdentityService _identityService;

        #endregion

        #region Constructors
        public Role()
        {
            _identityService = URMService.IdentityService;
        }
        #endregion

        #region Properties

        private ServiceConfiguration ServiceConfiguration { get; set; }
        private ServicePackage ServicePackage { get; set; }

        /// <summary>
        /// GetRoles reads this as input to narrow the search, and results set it to the role's
        /// fully qualified name rather than a short name.
        /// </summary>
        [Property("RoleName",
            Type = SoType.Text,
            DisplayName = "Role Name",
            Description = "Name of Role"
            )]
        public string RoleName { get; set; }

        [Property("Description",
            Type = SoType.Text,
            DisplayName = "Description",
            Description = "User Description"
            )]
        public string Description { get; set; }
        #endregion

        #region Methods

        [Method("GetRoles", // Method unique name [String]
            MethodType = MethodType.List, // Method Type [must be supported by the service]
            DisplayName = "GetRoles", // Display name
            Description = "Gets a list of Roles",// Decriptions
            InputParameters = new string[] { }, // the parameters names to be used as input parameters
            RequiredProperties = new string[] { "RoleName" }, // Metadata properties required for a method 
            ReturnProperties = new string[] { "RoleName", "Description" } // Metadata Properties returned by a method
        )]
        public Role[] GetRoles()
        {
            IDictionary<string, object> parameters = new Dictionary<string, object>();
            // Without a RoleName, the parameters dictionary stays empty and only the option flags
            // shape the search.
            if (!String.IsNullOrEmpty(RoleName))
                parameters["Name"] = RoleName;

            ICollection<ICachedIdentity> roles = _identityService.FindIdentities(parameters, IdentitySearchOptions.Roles | IdentitySearchOptions.PropertiesFilter);

            List<Role> collection = new List<Role>();
            if (roles != null)
            {
                // The foreach casts each returned identity to IRole, so an element that is not an
                // IRole throws InvalidCastException; each role is then cast back to
                // ICachedIdentity to read its name and properties.
                foreach (IRole role in roles)
                {
                    Role k2Role = new Role();
                    k2Role.RoleName = ((ICachedIdentity)role).FullyQualifiedName.FQN;
                    // A present Description is cast to string, so a non-string value throws, while
                    // an absent key gives an empty string.
                    k2Role.Description = ((IDictionary<string, object>)((ICachedIdentity)role).Properties).ContainsKey("Description") ? (string)((IDictionary<string, object>)((ICachedIdentity)role).Properties)["Description"] : "";
                    collection.Add(k2Role);
                }
            }
            return collection.ToArray();
        }

        /// <param name="userFQN"></param>
        [Method("GetRolesForUser", // Method unique name [String]
            MethodType = MethodType.List, // Method Type [must be supported by the service]
            DisplayName = "Get Roles for User", // Display name
            Description = "Gets a list of Roles that a User resides in",// Decriptions
            InputParameters = new string[] { "FQN" }, // the parameters names to be used as input parameters
            RequiredProperties = new string[] { "FQN" }, // Metadata properties required for a method 
            ReturnProperties = new string[] { "RoleName", "Description" } // Metadata Properties returned by a method
        )]
        public Role[] GetRolesForUser(
            [Parameter("FQN",
                Type = SoType.Text,
                DisplayName = "FQN",
                Description = "User's fully qualified name"
                )]string userFQN)
        {
            List<Role> roles = new List<Role>();
            // The raw FQN string is wrapped directly in an FQName, unlike Group, which goes
            // through the security manager; a user that is not found yields an empty array rather
            // than null.
            ICachedIdentity siuser = _identityService.GetIdentityFromName(new FQName(userFQN), IdentityType.User, string.Empty);

            if (siuser == null)
            {
                return roles.ToArray();
            }
            else
            {
                // Roles are requested with Ascending only, unlike FindUserGroups, which also sets
                // Descending; a null collection still yields an empty array.
                ICollection<ICachedIdentity> containerRoles = _identityService.GetIdentityContainers(siuser, IdentitySearchOptions.Roles | IdentitySearchOptions.Ascending);

                if (containerRoles != null)
                {
                    foreach (IRole role in containerRoles)
                    {
                        Role krole = new Role();
                        krole.RoleName = ((ICachedIdentity)role).FullyQualifiedName.FQN;
                        krole.Description = ((IDictionary<string, object>)((ICachedIdentity)role).Properties).ContainsKey("Description") ? (string)((IDictionary<string, object>)((ICachedIdentity)role).Properties)["Description"] : "";
                        roles.Add(krole);
                    }
                }
                return roles.ToArray();
            }
        }

        /// <param name="groupFQN"></param>
        [Method("GetRolesForGroup", // Method unique name [String]
            MethodType = MethodType.List, // Method Type [must be supported by the service]
            DisplayName = "Get Roles For Group", // Display name
            Description = "Gets a list of Roles that a Group resides in",// Decriptions
            InputParameters = new string[] { "FQN" }, // the parameters names to be used as input parameters
            RequiredProperties = new string[] { "FQN" }, // Metadata properties required for a method 
            ReturnProperties = new string[] { "RoleName", "Description" } // Metadata Properties returned by a method
        )]
        public Role[] GetRolesForGroup(
            [Parameter("FQN",
                Type = SoType.Text,
                DisplayName = "FQN",
                Description = "Group's fully qualified name"
                )]string groupFQN)
        {
            List<Role> roles = new List<Role>();
            // Works like GetRolesForUser but resolves the name as IdentityType.Group; a group that
            // is not found yields an empty array.
            ICachedIdentity siGroup = _identityService.GetIdentityFromName(new FQName(groupFQN), IdentityType.Group, string.Empty);

            if (siGroup == null)
            {
                return roles.ToArray();
            }
            else
            {
                // Each role that contains the group is copied as in GetRolesForUser, with an empty
                // Description when the key is missing.
                ICollection<ICachedIdentity> containerRoles = _identityService.GetIdentityContainers(siGroup, IdentitySearchOptions.Roles | IdentitySearchOptions.Ascending);

                if (containerRoles != null)
                {
                    foreach (IRole role in containerRoles)
                    {
                        Role krole = new Role();
                        krole.RoleName = ((ICachedIdentity)role).FullyQualifiedName.FQN;
                        krole.Description = ((IDictionary<string, object>)((ICachedIdentity)role).Properties).ContainsKey("Description") ? (string)((IDictionary<string, object>)((ICachedIdentity)role).Properties)["Description"] : "";
                        roles.Add(krole);
                    }
                }
                return roles.ToArray();
            }
        }

        #endregion
    }
}
