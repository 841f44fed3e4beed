/*
 * Extends CoreObject with the user-specific links the sync reads. These are the user's primary
 * group ID and the manager given by the "manager" attribute. The manager value is an extended DN,
 * handled in the same way as managedBy in GroupObject. ManagerSyncKey parses it into a SyncKey on
 * every read. ForeignSecurityPrincipalManager instead builds a RelationshipObject and caches it
 * only when the manager belongs to another domain.
 */
using SourceCode.Sync.Providers.AD.Interfaces;
using System.DirectoryServices;

namespace SourceCode.Sync.Providers.AD
{
    internal class UserObject : CoreObject, IUser
    {
        public UserObject(IK2SearchResult k2SearchResult) : base(k2SearchResult)
        {
        }

        public UserObject(IK2SearchResult k2SearchResult, IProviderLogger logger) : base(k2SearchResult, logger)
        {
        }

        public int PrimaryGroupID
        {
            get
            {
                // Read on every access; comparable with GroupObject.PrimaryGroupToken to find the
                // user's primary group.
                return this.K2SearchResult.FirstOrDefault<int>("primaryGroupID");
            }
        }

        public Sync.SyncKey ManagerSyncKey
        {
            get
            {
                string managedDN = this.K2SearchResult.FirstOrDefault<string>("manager");

                // A missing manager, or one whose extended DN has no parseable GUID, both give
                // SyncKey.Empty.
                if (string.IsNullOrEmpty(managedDN))
                {
                    return Sync.SyncKey.Empty;
                }

                ExtendedDNObject extendedDNObject = new ExtendedDNObject(managedDN);

                if (extendedDNObject != null)
                {
                    return extendedDNObject.SyncKey;
                }

                return Sync.SyncKey.Empty;
            }
        }

        public RelationshipObject ForeignSecurityPrincipalManager
        {
            get
            {
                // Only a foreign manager is cached; when the manager is absent or in the same
                // domain, each read parses the attribute again and returns null.
                if (_foreignSecurityPrincipalManager == null)
                {
                    string managedDN = this.K2SearchResult.FirstOrDefault<string>("manager");

                    if (!string.IsNullOrEmpty(managedDN))
                    {
                        RelationshipObject ro = managedDN.CreateRelationshipObject(this.K2SearchResult.DomainIdentifier);

                        if (ro != null && ro.IsForeignSecurityPrincipal)
                        {
                            _foreignSecurityPrincipalManager = ro;
                        }
                    }
                }

                return _foreignSecurityPrincipalManager;
            }
        }

        #region Declarations
        private RelationshipObject _foreignSecurityPrincipalManager;
        #endregion
    }
}
