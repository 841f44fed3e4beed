/*
 * Holds one user, group or role as shown by the authorization category, with its naming details
 * and whether it has explicit or inherited rights on an object. Instances are built from an
 * access-control entry with its permissions, or from a user-group record. The identity type can be
 * set as text, but only the exact words "User", "Group" and "Role" are accepted.
 */
using System;
using SourceCode.Authorization.Interfaces;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Services.K2Management.Security.UserRoleManager.Client;

namespace SourceCode.SmartObjects.Services.K2Management.Categories.Authorization
{
    public class Identity
    {
        public int ID { get; set; }

        public IdentityType IdentityType { get; set; }

        public string Name { get; set; }

        public string Domain { get; set; }

        public string Email { get; set; }

        public bool HasInheritedRights { get; set; }

        public bool HasExplicitRights { get; set; }

        /// <summary>
        /// Reading gives the enum member's name. Writing goes through SetIdentityType, so text
        /// outside the three accepted words throws.
        /// </summary>
        public string IdentityTypeAsString
        {
            get { return IdentityType.ToString(); }
            set { SetIdentityType(value); }
        }

        public string Label { get; set; } 

        public string FullyQualifiedName { get; set; }

        /// <summary>
        /// Read-only alias of IdentityType; it has no separate storage.
        /// </summary>
        public IdentityType Type => IdentityType;

        /// <summary>
        /// The match is case-sensitive, so "user" or "Everyone" throws ArgumentOutOfRangeException.
        /// </summary>
        public void SetIdentityType(string Type)
        {
            switch (Type)
            {
                case "User":
                    IdentityType = IdentityType.User;
                break;

                case "Group":
                    IdentityType = IdentityType.Group;
                break;

                case "Role":
                    IdentityType = IdentityType.Role;
                break;

                default:
                    throw new ArgumentOutOfRangeException("IdentityType");
            }
        }

        /// <summary>
        /// HasInheritedRights is true only when the object inherits and the permissions contain an
        /// inherited right. When DisplayName is empty, Name falls back to the short name of the
        /// fully qualified name.
        /// </summary>
        internal static Identity Convert(IAuthorizationAce AuthorizationAce, IIdentityReference UserIdentity, Permissions Permissions, IAuthorizationObject AuthorizationObject)
        {
            if (AuthorizationAce == null)
            {
                throw new ArgumentNullException("AuthorizationAce");
            }
            if (Permissions == null)
            {
                throw new ArgumentNullException("Permissions");
            }
            if (AuthorizationObject == null)
            {
                throw new ArgumentNullException("AuthorizationObject");
            }

            return new Identity()
            {
                ID = UserIdentity.ID,
                FullyQualifiedName = UserIdentity.FullyQualifiedName.FQN,
                Name = string.IsNullOrEmpty(UserIdentity.DisplayName) ? UserIdentity.FullyQualifiedName.Name : UserIdentity.DisplayName,
                IdentityType = UserIdentity.Type,
                HasInheritedRights = AuthorizationObject.Inherit ? Permissions.ContainsInheritedRight : false,
                HasExplicitRights = Permissions.ContainsExplicitRight
            };
        }

        internal static Identity Convert(UserGroup UserGroup)
        {
            if (UserGroup == null)
            {
                throw new ArgumentNullException("UserGroup");
            }

            Identity identity = new Identity()
            {
                FullyQualifiedName = UserGroup.FQN,
            };

            // An empty display name falls back to the plain Name.
            identity.Name = String.IsNullOrEmpty(UserGroup.DisplayName) ? UserGroup.Name : UserGroup.DisplayName;
            identity.Email = UserGroup.Email;
            identity.Domain = UserGroup.Domain;
            // Any Type text other than the three accepted words throws here. ID is not set on this
            // path, so it stays 0.
            identity.SetIdentityType(UserGroup.Type);

            return identity;
        }
    }
}
