/*
 * An identity as stored for SCIM access: identifiers, core fields, status and type, plus
 * properties, manager and members, which are identities of this same shape.
 */
using System;
using System.Collections.Generic;
using SourceCode.Sync.Identity.Enums;

namespace SourceCode.Sync.Identity.Interfaces
{
    /// <summary>
    /// Attributes that reference the Scim Schema
    /// </summary>
    public interface IScimIdentity
    {
        string Description { get; set; }

        string DisplayName { get; set; }

        string Email { get; set; }

        string ExternalID { get; set; }

        int Id { get; set; }

        string Name { get; set; }

        /// <summary>
        /// ScimID and Key are separate strings, and IScimRepository looks identities up by either.
        /// </summary>
        string ScimID { get; set; }

        string Key { get; set; }

        IdentityStatus Status { get; set; }

        IdentityType Type { get; set; }

        IEnumerable<IScimIdentityProperty> Properties { get; set; }

        IScimIdentity Manager { get; set; }

        IEnumerable<IScimIdentity> Members { get; set; }

        DateTimeOffset LastModifiedDateOffset { get; set; }
    }
}
