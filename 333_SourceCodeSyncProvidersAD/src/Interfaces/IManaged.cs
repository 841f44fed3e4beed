/*
 * Exposes an object's manager as a sync key and as a foreign-security-principal relationship.
 */
namespace SourceCode.Sync.Providers.AD.Interfaces
  {
  internal interface IManaged
    {
    SyncKey ManagerSyncKey { get; }
    RelationshipObject ForeignSecurityPrincipalManager { get; }
    }
  }
