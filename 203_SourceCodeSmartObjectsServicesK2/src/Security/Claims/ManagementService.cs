/*
 * Exposes claims administration over the ClaimsManagement base API: realms, issuers, audiences,
 * claim type mappings and their individual maps. Each public method gets the server from
 * GetBaseAPIServer and binds server.Connection in a using declaration, so the connection is
 * disposed when the method returns. It then makes one or a few server calls and converts between
 * the local types and the SourceCode.Security.Claims types through their static Convert helpers.
 * Methods returning bool return true whenever the server calls do not throw, so failures reach
 * callers only as exceptions. Lazily built sequences are turned into arrays before the method
 * returns, while the connection is still open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Security.Claims;
using SourceCode.Security.UserRoleManager.Client;
using SourceCode.SmartObjects.Services.K2Management.Attributes;
using SourceCode.SmartObjects.Services.K2Management.Extensions;

namespace SourceCode.SmartObjects.Services.K2Management.Security.Claims
{
    public class ManagementService : K2ManagementServer<SourceCode.Security.Claims.ClaimsManagement>
    {
        public ManagementService(BrokerBase brokerBase) : base(brokerBase)
        {
        }

        public bool AddAudience(int RealmID, string URI)
        {
            var server = GetBaseAPIServer();
            using var connection = server.Connection;
            server.AddAudienceUri(RealmID, URI);
            return true;
        }

        public void AddClaimTypeMap(int ClaimTypeMappingID, ClaimTypeMap ClaimTypeMap)
        {
            var server = GetBaseAPIServer();
            using var connection = server.Connection;
            server.AddClaimTypeMap(ClaimTypeMappingID, SourceCode.SmartObjects.Services.K2Management.Security.Claims.ClaimTypeMap.Convert(ClaimTypeMap));
        }

        /// <summary>
        /// Returns whatever int the server's AddClaimTypeMapping gives back.
        /// </summary>
        public int AddClaimTypeMapping(ClaimTypeMapping ClaimTypeMapping)
        {
            var server = GetBaseAPIServer();
            using var connection = server.Connection;
            var claimTypeMapping = SourceCode.SmartObjects.Services.K2Management.Security.Claims.ClaimTypeMapping.Convert(ClaimTypeMapping);
            // The issuer object is fetched by name only when a name is supplied; otherwise the
            // converted mapping is sent as Convert built it.
            if (ClaimTypeMapping.IssuerName != null)
            {
                claimTypeMapping.Issuer = server.GetIssuer(ClaimTypeMapping.IssuerName);
            }
            return server.AddClaimTypeMapping(claimTypeMapping);
        }

        public bool AddIssuer(Issuer Issuer)
        {
            var server = GetBaseAPIServer();
            using var connection = server.Connection;
                server.AddIssuer(Issuer.Convert(Issuer));
            return true;
        }

        /// <summary>
        /// Returns -1 when the realm has no issuers. A null Issuers array throws
        /// NullReferenceException at the Length check.
        /// </summary>
        public int AddRealm(Realm Realm)
        {
            var server = GetBaseAPIServer();
            int id = -1;
            using var connection = server.Connection;

            SourceCode.Security.Claims.Realm realm = Realm.Convert(Realm);
            if (Realm.Issuers.Length > 0)
            {
                foreach (var issuer in Realm.Issuers)
                {
                    // The realm is added once per issuer. After each call the returned id is
                    // written back into realm.ID, so every later call carries the id from the call
                    // before it. For issuers 3 and 7, the call for 3 might return 12; the call for
                    // 7 then receives a realm with ID 12, and the method returns that second
                    // call's result.
                    id = server.AddRealm(issuer.ID, realm);
                    realm.ID = id;
                }
            }
            return id;
        }

        public bool AllLabelsMapped()
        {
            // A label counts as mapped only if it appears among the stored security label claim
            // maps; see GetUnmappedSecurityLabels.
            string[] unmappedLabels = this.GetUnmappedSecurityLabels();
            return unmappedLabels.Count() == 0;
        }

        public bool DeleteAudience(int ID)
        {
            var server = GetBaseAPIServer();
            using var connection = server.Connection;
            server.RemoveAudience(ID);
            return true;
        }

        public bool DeleteClaimTypeMap(int ID)
        {
            var server = GetBaseAPIServer();
            using var connection = server.Connection;
            server.RemoveClaimTypeMap(ID);
            return true;
        }

        public bool DeleteRealm(int ID)
        {
            var server = GetBaseAPIServer();
            using var connection = server.Connection;
            server.RemoveRealm(ID);
            return true;
        }

        public SourceCode.Security.Claims.Audience[] GetAudiences(string RealmUri)
        {
            var server = GetBaseAPIServer();
            using var connection = server.Connection;
            SourceCode.Security.Claims.Realm realm = server.GetRealm(RealmUri);

            // An unknown realm URI gives an empty array rather than null.
            if (realm == null)
            {
                return new SourceCode.Security.Claims.Audience[0];
            }

            return realm.Audiences.ToArray();
        }

        public ClaimTypeMap GetClaimTypeMapping(int ClaimTypeMappingID, string ClaimMappingType)
        {
            var server = GetBaseAPIServer();
            using var connection = server.Connection;
            // Takes the first map of the mapping whose ClaimMappingType equals the argument
            // exactly (ordinal, case-sensitive). If no map matches, FirstOrDefault yields null and
            // Convert throws when it reads that null.
            return SourceCode.SmartObjects.Services.K2Management.Security.Claims.ClaimTypeMap.Convert(server.GetClaimTypeMapping(ClaimTypeMappingID).ClaimTypeMaps.Where(m => m.ClaimMappingType == ClaimMappingType).FirstOrDefault());
        }

        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        public ClaimTypeMapping[] GetClaimTypeMappings()
        {
            var server = GetBaseAPIServer();
            using var connection = server.Connection;
            return ClaimTypeMapping.GetEnumarable(server.GetClaimTypeMappings()).ToArray();
        }

        public ClaimTypeMap[] GetClaimTypeMaps(int ClaimTypeMappingID)
        {
            var server = GetBaseAPIServer();
            using var connection = server.Connection;
            return SourceCode.SmartObjects.Services.K2Management.Security.Claims.ClaimTypeMap.GetEnumarable(server.GetClaimTypeMapping(ClaimTypeMappingID).ClaimTypeMaps).ToArray();
        }

        public Issuer GetIssuer(int ID)
        {
            var server = GetBaseAPIServer();
            using var connection = server.Connection;
            return Issuer.Convert(server.GetIssuer(ID));
        }

        public Issuer[] GetIssuers(string IssuersXml)
        {
            // Issuer ids are parsed from the XML by Realm.GetIssuersIds. Ids with no matching
            // issuer on the server are dropped by the private GetIssuers.
            IEnumerable<int> issuerId = Realm.GetIssuersIds(IssuersXml);
            return GetIssuers(issuerId).ToArray();
        }

        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        public IssuerWithRealms[] GetIssuersWithRealms()
        {
            var server = GetBaseAPIServer();
            using var connection = server.Connection;
            var issuers = server.GetIssuers();
            var results = new List<IssuerWithRealms>();
            foreach (var iss in issuers)
            {
                var i = new IssuerWithRealms();
                i.CopyTo(iss);

                // Realm URIs linked to the issuer's ID are joined with ", ". Two realms give
                // "uriA, uriB", and an issuer with no realms gets an empty string.
                i.Realms = string.Join(", ", server.GetRealmsForIssuer(i.ID).Select(r => r.RealmUri));
                results.Add(i);
            }

            return results.ToArray();
        }

        public Realm[] GetRealms()
        {
            var server = GetBaseAPIServer();
            using var connection = server.Connection;
            return Realm.GetEnumerable(server.GetRealms()).ToArray();
        }

        public ClaimTypeMap[] GetRoleClaimTypeMaps(int ClaimTypeMappingID)
        {
            var server = GetBaseAPIServer();
            using var connection = server.Connection;
            var claimTypeMapping = server.GetClaimTypeMapping(ClaimTypeMappingID);
            if (claimTypeMapping != null)
            {
                // Only maps whose ClaimMappingType is exactly "RoleClaim" are returned.
                return ClaimTypeMap.GetEnumarable(claimTypeMapping.ClaimTypeMaps.Where(m => m.ClaimMappingType.Equals("RoleClaim"))).ToArray();
            }
            // An unknown mapping ID gives null, not an empty array.
            return null;
        }

        public string[] GetUnmappedSecurityLabels()
        {
            var server = GetBaseAPIServer();
            var userRoleManager = new UserRoleManagerServer();
            // The user role manager is given the claims server's connection, so the single using
            // declaration below disposes the connection shared by both.
            userRoleManager.Connection = server.Connection;
            using var connection = server.Connection;
            // Result: every label from the user role manager that does not appear among the
            // SecurityLabel values of SecurityLabelClaimsMap.GetEnumerator(server), returned as
            // strings.
            return userRoleManager.GetLabels().AsEnumerable().Where(l => !SecurityLabelClaimsMap.GetEnumerator(server).Select(m => m.SecurityLabel).Contains(l)).Select(l => l.ToString()).ToArray();
        }

        public void RemoveClaimTypeMapping(int ID)
        {
            var server = GetBaseAPIServer();
            using var connection = server.Connection;
            server.RemoveClaimTypeMapping(ID);
        }

        public bool RemoveIssuer(int ID)
        {
            var server = GetBaseAPIServer();
            using var connection = server.Connection;
            server.RemoveIssuer(ID);
            return true;
        }

        public bool UpdateAudience(int ID, string URI)
        {
            var server = GetBaseAPIServer();
            using var connection = server.Connection;
            server.UpdateAudienceUri(ID, URI);
            return true;
        }

        public void UpdateClaimTypeMap(int ClaimTypeMappingID, ClaimTypeMap ClaimTypeMap)
        {
            var server = GetBaseAPIServer();
            using var connection = server.Connection;
            // The server call is keyed by the map's own ID.
            server.UpdateClaimTypeMap(ClaimTypeMap.ID, SourceCode.SmartObjects.Services.K2Management.Security.Claims.ClaimTypeMap.Convert(ClaimTypeMap));
        }

        public void UpdateClaimTypeMapping(ClaimTypeMapping ClaimTypeMapping)
        {
            var server = GetBaseAPIServer();
            using var connection = server.Connection;
            var claimTypeMapping = SourceCode.SmartObjects.Services.K2Management.Security.Claims.ClaimTypeMapping.Convert(ClaimTypeMapping);
            // The issuer object is looked up on the server by IssuerName and attached to the
            // converted mapping before the update is sent.
            claimTypeMapping.Issuer = server.GetIssuer(ClaimTypeMapping.IssuerName);
            server.UpdateClaimTypeMapping(ClaimTypeMapping.ID, claimTypeMapping);
        }

        public bool UpdateIssuer(Issuer Issuer)
        {
            var server = GetBaseAPIServer();
            using var connection = server.Connection;
            server.UpdateIssuer(Issuer.ID, Issuer.Convert(Issuer));
            return true;
        }

        public void UpdateRealm(Realm Realm)
        {
            var server = GetBaseAPIServer();
            using var connection = server.Connection;
            var realm = SourceCode.SmartObjects.Services.K2Management.Security.Claims.Realm.Convert(Realm);
            // The stored realm is loaded by the ID of the converted realm.
            var oldRealm = server.GetRealm(realm.ID);
            // Every issuer currently linked to the stored realm is detached before the update is
            // sent.
            foreach (var issuer in oldRealm.Issuers)
            {
                server.RemoveIssuerFromRealm(oldRealm.ID, issuer.ID);
            }
            server.UpdateRealm(Realm.ID, realm);
        }

        /// <summary>
        /// This is an iterator, so its connection is opened on the first MoveNext and disposed when
        /// enumeration ends or the enumerator is disposed. Ids for which the server returns null
        /// are skipped.
        /// </summary>
        private IEnumerable<Issuer> GetIssuers(IEnumerable<int> issuerIds)
        {
            var server = GetBaseAPIServer();
            using var connection = server.Connection;
            foreach (int issuerId in issuerIds)
            {
                SourceCode.Security.Claims.Issuer issuer = server.GetIssuer(issuerId);
                if (issuer != null)
                {
                    yield return Issuer.Convert(issuer);
                }
            }
        }
    }
}
