/*
 * Adds members to a core, managed object: sync keys for ordinary members and relationship objects
 * for foreign security principals.
 */
using System.Collections.Generic;

using SourceCode.Sync.Providers.AD;

namespace SourceCode.Sync.Providers.AD.Interfaces
  {
  internal interface IMemberContainer : ICoreObject, IManaged
    {
    IEnumerable<SyncKey> MemberKeys { get; }
    IEnumerable<RelationshipObject> ForeignSecurityPrincipalMembers { get; }
    }
  }
