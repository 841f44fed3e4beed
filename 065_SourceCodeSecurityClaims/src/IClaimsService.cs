/*
 * Contract for storing claims configuration and session tokens: realms, issuers, claim type
 * mappings and their maps, audience URIs and issuer-realm links, plus a call to reload the
 * configuration. Lookups mirror the model classes, so a mapping can be found by ID or by the
 * issuer ID, security label and ClaimTypeInfo that its constructor takes.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.Security.Claims
{
    public interface IClaimsService
    {
        #region Session Tokens

        /// <summary>
        /// Each token carries endpoint and context IDs besides its key, which lets the removal and
        /// listing overloads below act on a whole group.
        /// </summary>
        void SetSessionToken(string key, string endpointId, string contextId, string keyGeneration, byte[] value, DateTime expiryTime);
        void RemoveSessionToken(string key);
        void RemoveSessionTokens(string endpointId);
        void RemoveSessionTokens(string endpointId, string contextId);
        byte[] GetSessionToken(string key);
        IEnumerable<byte[]> GetSessionTokens(string endpointId, string contextId);

        #endregion

        #region Realms
        /// <summary>
        /// A realm is added under an issuer ID; RemoveIssuerFromRealm takes the same pair of IDs.
        /// </summary>
        int AddRealm(int issuerID, Realm realm);
        void UpdateRealm(Realm realm);
        void UpdateRealm(int id, Realm realm);
        List<Realm> GetRealms();
        List<Realm> GetRealmsForIssuer(int issuerID);
        Realm GetRealm(int id);
        Realm GetRealm(string realmUri);
        Realm GetRealm(string realmUri, string issuerName);
        Realm GetRealmForNii(string realmUri, string nameIdentityIssuer);
        void RemoveRealm(int id);
        #endregion

        #region ClaimTypeMapping 
        int AddClaimTypeMapping(ClaimTypeMapping claimTypeMapping);
        void UpdateClaimTypeMapping(ClaimTypeMapping claimTypeMapping);
        void UpdateClaimTypeMapping(int id, ClaimTypeMapping claimTypeMapping);
        int MergeClaimTypeMapping(ClaimTypeMapping claimTypeMapping);
        List<ClaimTypeMapping> GetClaimTypeMappings();
        List<ClaimTypeMapping> GetClaimTypeMappings(string securityLabelName);
        ClaimTypeMapping GetClaimTypeMapping(int id);
        /// <summary>
        /// Addresses a mapping by the same three values that ClaimTypeMapping's constructor sets
        /// besides ID.
        /// </summary>
        ClaimTypeMapping GetClaimTypeMapping(int issuerID, string securityLabelName, bool claimTypeInfo);
        void RemoveClaimTypeMapping(int claimTypeMappingID);
        void RemoveClaimTypeMapping(int issuerID, string securityLabelName, bool claimTypeInfo);
        List<string> GetClaimTypes();
        bool AddClaimType(string claimType);
        #endregion

        #region ClaimTypeMap
        /// <summary>
        /// Maps are attached by parent mapping ID, since ClaimTypeMap itself holds only an object
        /// reference to its parent.
        /// </summary>
        int AddClaimTypeMap(int claimTypeMappingID, ClaimTypeMap claimTypeMap);
        int MergeClaimTypeMap(int claimTypeMappingID, ClaimTypeMap claimTypeMap);
        void UpdateClaimTypeMap(ClaimTypeMap claimTypeMap);
        void UpdateClaimTypeMap(int id, ClaimTypeMap claimTypeMap);
        List<ClaimTypeMap> GetClaimTypeMaps();
        List<ClaimTypeMap> GetClaimTypeMaps(int claimTypeMappingID);
        ClaimTypeMap GetClaimTypeMap(int id);
        bool RemoveClaimTypeMap(int id);
        #endregion

        #region Issuer
        int AddIssuer(Issuer issuer);
        int MergeIssuer(Issuer issuer);
        void UpdateIssuer(Issuer issuer);
        void UpdateIssuer(int id, Issuer issuer);
        List<Issuer> GetClaimIssuers();       
        Issuer GetIssuer(int id);
        Issuer GetIssuer(string name);
        Issuer GetIssuer(string issuer, string thumbprint);
        void RemoveIssuer(int id);
        #endregion

        #region Audience
        void AddAudienceUri(int realmID, string audienceUri);
        void UpdateAudienceUri(int id, string audienceUri);
        void RemoveAudience(int id);
        #endregion

        #region IssuerRealm
        void RemoveIssuerFromRealm(int realmID, int issuerID);
        #endregion

        #region Load token config
        void RefreshClaimsConfig(bool broadcast);
        #endregion
    }
}
