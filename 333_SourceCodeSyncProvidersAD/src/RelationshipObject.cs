/*
 * An extended-DN object that also records the domain it was found in. It flags the object as a
 * foreign security principal when its SID belongs to a different domain. Both values are set once
 * in the constructor.
 */
using SourceCode.Sync.Providers.AD.Interfaces;
using System;
using System.DirectoryServices;
using System.Security.Principal;

namespace SourceCode.Sync.Providers.AD
{
    internal class RelationshipObject : ExtendedDNObject
    {
        public RelationshipObject(Guid objectGuid, SecurityIdentifier objectSid, string distinguishedName, SecurityIdentifier domainIdentifier) : base(objectGuid, objectSid, distinguishedName)
        {
            this.DomainIdentifier = domainIdentifier ?? throw new ArgumentNullException(nameof(domainIdentifier));
            // Comparing through IsEqualDomainSid means a SID from the same domain as
            // DomainIdentifier gives false, and any other domain gives true.
            this.IsForeignSecurityPrincipal = !this.DomainIdentifier.IsEqualDomainSid(ObjectSid);
        }

        public bool IsForeignSecurityPrincipal
        {
            get;
        }

        public SecurityIdentifier DomainIdentifier
        {
            get;
        }
    }
}
