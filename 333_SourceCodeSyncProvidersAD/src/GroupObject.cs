/*
 * Extends CoreObject with the group-specific data the sync needs. This covers the group's own RID,
 * its manager's key and the keys of its members, all read from multi-valued attributes of the
 * search result. Members and managers are stored as extended DNs: each value is parsed into an
 * ExtendedDNObject for its SyncKey, or into a RelationshipObject to test whether it comes from
 * another domain. The domain to compare against comes from K2SearchResult.DomainIdentifier. Only
 * the foreign-principal results are cached; member keys and the manager key are rebuilt on every
 * read.
 */
using SourceCode.Sync.Providers.AD.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.Sync.Providers.AD
{
    internal class GroupObject : CoreObject, IGroup
    {
        public GroupObject(IK2SearchResult k2SearchResult) : base(k2SearchResult)
        {
        }

        public GroupObject(IK2SearchResult k2SearchResult, IProviderLogger logger) : base(k2SearchResult, logger)
        {
        }

        public int PrimaryGroupToken
        {
            get
            {
                // Prefers the search result; the directory entry is bound only when the search
                // result has no objectSid bytes.
                byte[] objectSidByteArray = K2SearchResult.FirstOrDefault<byte[]>("objectSid");

                if(objectSidByteArray == null)
                {
                    IEnumerable<object> collection = GetDirectoryEntryLDAPProperty("objectSid");

                    if (collection != null)
                    {
                        object firstObjectInCollection = collection.FirstOrDefault();

                        if (firstObjectInCollection != null)
                        {
                            objectSidByteArray = firstObjectInCollection as byte[];
                        }
                    }
                }

                // The SID bytes, possibly still null if neither source had them, are handed to
                // GetObjectRID for the integer result. UserObject.PrimaryGroupID holds a value of
                // the same kind for comparison.
                return objectSidByteArray.GetObjectRID();
            }
        }

        public Sync.SyncKey ManagerSyncKey
        {
            get
            {
                // managedBy is parsed as an extended DN; without ";" it yields SyncKey.Empty, just
                // as a missing value does.
                string managedDN = this.K2SearchResult.FirstOrDefault<string>("managedBy");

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
                // Only a manager found to be foreign is cached; a missing or same-domain manager
                // leaves the field null, so each read parses managedBy again and returns null.
                if (_foreignSecurityPrincipalManager == null)
                {
                    string managedDN = this.K2SearchResult.FirstOrDefault<string>("managedBy");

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

        public IEnumerable<Sync.SyncKey> MemberKeys
        {
            get
            {
                return GetMemberKeys(this.K2SearchResult);
            }
        }

        public IEnumerable<RelationshipObject> ForeignSecurityPrincipalMembers
        {
            get
            {
                // The list is cached only once it is non-empty, so a group with no foreign members
                // rescans the member attribute on every read.
                if (!_foreignSecurityPrincipalMembers.Any())
                {
                    _foreignSecurityPrincipalMembers = GetForeignSecurityPrincipalMembers(this.K2SearchResult).ToList();
                }

                return _foreignSecurityPrincipalMembers;
            }
        }

        /// <summary>
        /// Each member DN becomes a RelationshipObject and only those whose SID falls outside the
        /// search result's domain are kept. A null search result gives an empty list.
        /// </summary>
        internal IEnumerable<RelationshipObject> GetForeignSecurityPrincipalMembers(IK2SearchResult k2SearchResult)
        {
            List<RelationshipObject> foreignSecurityPrincipals = new List<RelationshipObject>();

            if (k2SearchResult != null)
            {
                var collection = k2SearchResult.GetPropertyValueCollection<string>("member");

                foreach (string relationshipDN in collection)
                {
                    RelationshipObject ro = relationshipDN.CreateRelationshipObject(k2SearchResult.DomainIdentifier);

                    if (ro != null && ro.IsForeignSecurityPrincipal)
                    {
                        foreignSecurityPrincipals.Add(ro);
                    }
                }
            }

            return foreignSecurityPrincipals;
        }

        /// <summary>
        /// Adds one key per member value, in attribute order, with no filtering. A value lacking
        /// ";" or a parseable GUID adds SyncKey.Empty, so the list can hold repeated empty keys,
        /// and an empty string value throws from the ExtendedDNObject constructor.
        /// </summary>
        internal IEnumerable<Sync.SyncKey> GetMemberKeys(IK2SearchResult k2SearchResult)
        {
            List<Sync.SyncKey> memberKeys = new List<Sync.SyncKey>();

            if (k2SearchResult != null)
            {
                IEnumerable<string> collection = k2SearchResult.GetPropertyValueCollection<string>("member");

                foreach (string relationshipDN in collection)
                {
                    ExtendedDNObject edo = new ExtendedDNObject(relationshipDN);

                    if (edo != null)
                    {
                        memberKeys.Add(edo.SyncKey);
                    }
                }
            }

            return memberKeys;
        }

        #region Declarations
        private RelationshipObject _foreignSecurityPrincipalManager;
        /// <summary>
        /// Starts as an empty list rather than null, so the Any() check in
        /// ForeignSecurityPrincipalMembers works on first read.
        /// </summary>
        private IList<RelationshipObject> _foreignSecurityPrincipalMembers = new List<RelationshipObject>();
        #endregion
    }
}
