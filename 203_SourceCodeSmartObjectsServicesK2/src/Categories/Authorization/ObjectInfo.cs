/*
 * A plain data class describing one authorization object and its owner as an Identity. Its static
 * Convert is the only code path shown that fills it from an IAuthorizationObject.
 */
using System;
using SC = SourceCode.Authorization.Interfaces;
using SourceCode.Authorization.Interfaces;

namespace SourceCode.SmartObjects.Services.K2Management.Categories.Authorization
{
    public class ObjectInfo
    {
        public Guid ObjectId { get; set; }

        public string Name { get; set; }

        public bool IsPermissionsInherited { get; set; }

        public Guid ParentObjectId { get; set; }

        public string CategoryPath { get; set; }

        public Identity Owner { get; set; }

        /// <summary>
        /// ParentObject and Owner.FullyQualifiedName must be non-null, since ID and FQN are read
        /// through them directly. CategoryPath is not set here and stays null. Owner becomes a new
        /// Identity holding the owner's FQN and type.
        /// </summary>
        internal static ObjectInfo Convert(SC.IAuthorizationObject AuthorizationObject)
        {
            return new ObjectInfo()
            {
                ObjectId = AuthorizationObject.ID,
                Name = AuthorizationObject.Name,
                IsPermissionsInherited = AuthorizationObject.Inherit,
                ParentObjectId = AuthorizationObject.ParentObject.ID,
                Owner = new Identity()
                {
                    Name = AuthorizationObject.Owner.FullyQualifiedName.FQN,
                    IdentityType = AuthorizationObject.Owner.Type
                }
            };
        }
    }
}
