/*
 * Data holder for the SCIM view of an identity. It has an explicit conversion from the stored
 * Identity entity that copies only the scalar fields. Properties, Manager and Members are left for
 * the caller to fill.
 */
using System;
using System.Collections.Generic;
using SourceCode.Sync.Identity.Enums;
using SourceCode.Sync.Identity.Interfaces;

namespace SourceCode.Sync.Storage.Sql.Models
{
    /// <summary>
    /// The SCIM view of a stored identity.
    /// </summary>
    public class ScimIdentity : IScimIdentity
    {
        public int Id { get; set; }

        public string ScimID { get; set; }

        public string ExternalID { get; set; }

        public string Key { get; set; }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        public string Email { get; set; }

        public IdentityStatus Status { get; set; }

        public IdentityType Type { get; set; }

        public IEnumerable<IScimIdentityProperty> Properties { get; set; }

        public IScimIdentity Manager { get; set; }

        public IEnumerable<IScimIdentity> Members { get; set; }

        public DateTimeOffset LastModifiedDateOffset { get; set; }

        /// <summary>
        /// Converting null gives null. Properties, Manager and Members are not copied here and stay
        /// null on the result until they are set separately.
        /// </summary>
        public static explicit operator ScimIdentity(Identity identity)
        {
            if (identity == null)
            {
                return null;
            }

            // Each field is copied by value into a new object; later edits to this object do not
            // touch the Identity entity.
            return new ScimIdentity
            {
                Id = identity.Id,
                ScimID = identity.ScimID,
                ExternalID = identity.ExternalID,
                Key = identity.Key,
                Name = identity.Name,
                DisplayName = identity.DisplayName,
                Description = identity.Description,
                Email = identity.Email,
                Status = identity.Status,
                Type = identity.Type,
                LastModifiedDateOffset = identity.LastModifiedDateOffset
            };
        }
    }
}
