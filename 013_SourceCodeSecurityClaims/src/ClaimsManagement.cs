using System;
using System.Collections.Generic;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Security.Claims.Properties;

namespace SourceCode.Security.Claims
{
    /// <summary>
    /// Claims management class that provides methods for querying and updating claims management data.
    /// </summary>
    public class ClaimsManagement : BaseAPI
    {
        /// <summary>
        /// Every remote call in this class names this server type, so it must match the type the
        /// server registers for these operations.
        /// </summary>
        private const string ServerType = "SourceCode.Security.Claims.ClaimsManagement";

        #region Issuer

        /// <summary>
        /// Adds the issuer.
        /// </summary>
        /// <param name="issuer">The issuer.</param>
        /// <returns></returns>
        public int AddIssuer(Issuer issuer)
        {
            // The result is unboxed straight to int. A null or differently typed return value from
            // the server throws here rather than being passed back to the caller.
            return (int)RemoteSessionCall(ServerType, "AddIssuer", new object[] { issuer });
        }

        /// <summary>
        /// Gets the issuer.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns></returns>
        public Issuer GetIssuer(int id)
        {
            return (Issuer)RemoteSessionCall(ServerType, "GetIssuer", new object[] { id });
        }

        /// <summary>
        /// Gets the issuer.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public Issuer GetIssuer(string name)
        {
            return (Issuer)RemoteSessionCall(ServerType, "GetIssuer", new object[] { name });
        }

        /// <summary>
        /// Gets the issuer.
        /// </summary>
        /// <param name="issuer">The issuer.</param>
        /// <param name="thumbprint">The signing certificate thumbprint.</param>
        /// <returns></returns>
        public Issuer GetIssuer(string issuer, string thumbprint)
        {
            return (Issuer)RemoteSessionCall(ServerType, "GetIssuer", new object[] { issuer, thumbprint });
        }

        /// <summary>
        /// Gets the claim issuers.
        /// </summary>
        /// <returns></returns>
        public List<Issuer> GetIssuers()
        {
            // The client method is named GetIssuers, but the remote operation it calls is
            // GetClaimIssuers.
            return (List<Issuer>)RemoteSessionCall(ServerType, "GetClaimIssuers", new object[] { });
        }

        /// <summary>
        /// Updates the issuer.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="issuer">The issuer.</param>
        public void UpdateIssuer(int id, Issuer issuer)
        {
            RemoteSessionCall(ServerType, "UpdateIssuer", new object[] { id, issuer });
        }

        /// <summary>
        /// Updates the issuer.
        /// </summary>
        /// <param name="issuer">The issuer.</param>
        public void UpdateIssuer(Issuer issuer)
        {
            RemoteSessionCall(ServerType, "UpdateIssuer", new object[] { issuer });
        }
        /// <summary>
        /// Removes the issuer.
        /// </summary>
        /// <param name="id">The identifier.</param>
        public void RemoveIssuer(int id)
        {
            RemoteSessionCall(ServerType, "RemoveIssuer", new object[] { id });
        }

        #endregion

        #region Claim Type

        /// <summary>
        /// Adds the claim type.
        /// </summary>
        /// <param name="claimType">Type of the claim.</param>
        /// <returns></returns>
        public bool AddClaimType(string claimType)
        {
            // The boolean result is unboxed directly, so a null return throws
            // NullReferenceException instead of yielding false.
            return (bool)RemoteSessionCall(ServerType, "AddClaimType", new object[] { claimType });
        }

        /// <summary>
        /// Gets the claim types.
        /// </summary>
        /// <returns></returns>
        public List<string> GetClaimTypes()
        {
            return (List<string>)RemoteSessionCall(ServerType, "GetClaimTypes", new object[] { });
        }
        #endregion

        #region Claim Type Mapping

        /// <summary>
        /// Adds the claim type mapping.
        /// </summary>
        /// <param name="claimTypeMapping">The claim type mapping.</param>
        /// <returns></returns>
        public int AddClaimTypeMapping(ClaimTypeMapping claimTypeMapping)
        {
            return (int)RemoteSessionCall(ServerType, "AddClaimTypeMapping", new object[] { claimTypeMapping });
        }

        /// <summary>
        /// Gets the claims mapping type.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns></returns>
        public ClaimTypeMapping GetClaimTypeMapping(int id)
        {
            return (ClaimTypeMapping)RemoteSessionCall(ServerType, "GetClaimTypeMapping", new object[] { id });
        }

        /// <summary>
        /// Gets the claims mapping type.
        /// </summary>
        /// <param name="issuerID">The issuer ID.</param>
        /// <param name="securityLabelName">Name of the security label.</param>
        /// <param name="claimTypeInfo">if set to <c>true</c> [claim type info].</param>
        /// <returns></returns>
        public ClaimTypeMapping GetClaimTypeMapping(int issuerID, string securityLabelName, bool claimTypeInfo)
        {
            // This overload shares the remote operation name GetClaimTypeMapping with the id
            // overload. The server tells the two apart by the number and types of the arguments
            // sent.
            return (ClaimTypeMapping)RemoteSessionCall(ServerType, "GetClaimTypeMapping", new object[] { issuerID, securityLabelName, claimTypeInfo });
        }

        /// <summary>
        /// Gets the claim type mappings.
        /// </summary>
        /// <returns></returns>
        public List<ClaimTypeMapping> GetClaimTypeMappings()
        {
            return (List<ClaimTypeMapping>)RemoteSessionCall(ServerType, "GetClaimTypeMappings", new object[] { });
        }

        /// <summary>
        /// Gets the claim type mappings.
        /// </summary>
        /// <param name="securityLabelName">Name of the security label.</param>
        /// <returns></returns>
        public List<ClaimTypeMapping> GetClaimTypeMappings(string securityLabelName)
        {
            // The string and int overloads of GetClaimTypeMappings send one argument each under
            // the same operation name. Only the argument's runtime type separates a security label
            // name from an issuer ID.
            return (List<ClaimTypeMapping>)RemoteSessionCall(ServerType, "GetClaimTypeMappings", new object[] { securityLabelName });
        }

        /// <summary>
        /// Gets the claim type mappings.
        /// </summary>
        /// <param name="issuerID">The issuer ID.</param>
        /// <returns></returns>
        public List<ClaimTypeMapping> GetClaimTypeMappings(int issuerID)
        {
            return (List<ClaimTypeMapping>)RemoteSessionCall(ServerType, "GetClaimTypeMappings", new object[] { issuerID });
        }

        /// <summary>
        /// Updates the claim type mapping.
        /// </summary>
        /// <param name="claimTypeMapping">The claim type mapping.</param>
        public void UpdateClaimTypeMapping(ClaimTypeMapping claimTypeMapping)
        {
            RemoteSessionCall(ServerType, "UpdateClaimTypeMapping", new object[] { claimTypeMapping });
        }

        /// <summary>
        /// Updates the claims mapping type.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="claimTypeMapping">The claim type mapping.</param>
        public void UpdateClaimTypeMapping(int id, ClaimTypeMapping claimTypeMapping)
        {
            RemoteSessionCall(ServerType, "UpdateClaimTypeMapping", new object[] { id, claimTypeMapping });
        }

        /// <summary>
        /// Removes the claim type mapping.
        /// </summary>
        /// <param name="claimTypeMappingID">The claim mapping type identifier.</param>
        public void RemoveClaimTypeMapping(int claimTypeMappingID)
        {
            RemoteSessionCall(ServerType, "RemoveClaimTypeMapping", new object[] { claimTypeMappingID });
        }

        #endregion

        #region Claim Type Map

        /// <summary>
        /// Adds the claim type map.
        /// </summary>
        /// <param name="claimTypeMappingID">Claim Type Mapping ID.</param>
        /// <param name="claimTypeMap">The claim type map.</param>
        public int AddClaimTypeMap(int claimTypeMappingID, ClaimTypeMap claimTypeMap)
        {
            // The new map is attached to the mapping identified by claimTypeMappingID, and the int
            // returned is whatever the server sends back.
            return (int)RemoteSessionCall(ServerType, "AddClaimTypeMap", new object[] { claimTypeMappingID, claimTypeMap });
        }

        /// <summary>
        /// Gets the claim type map.
        /// </summary>
        /// <returns></returns>
        public ClaimTypeMap GetClaimTypeMap(int id)
        {
            return (ClaimTypeMap)RemoteSessionCall(ServerType, "GetClaimTypeMap", new object[] { id });
        }

        /// <summary>
        /// Gets the claim type maps.
        /// </summary>
        /// <returns></returns>
        public List<ClaimTypeMap> GetClaimTypeMaps()
        {
            return (List<ClaimTypeMap>)RemoteSessionCall(ServerType, "GetClaimTypeMaps", new object[] { });
        }

        /// <summary>
        /// Updates the claim type map mapping.
        /// </summary>
        /// <param name="claimTypeMap">The claim type map.</param>
        public void UpdateClaimTypeMap(ClaimTypeMap claimTypeMap)
        {
            RemoteSessionCall(ServerType, "UpdateClaimTypeMap", new object[] { claimTypeMap });
        }

        /// <summary>
        /// Updates the claim type map mapping.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="claimTypeMap">The claim type map.</param>
        public void UpdateClaimTypeMap(int id, ClaimTypeMap claimTypeMap)
        {
            RemoteSessionCall(ServerType, "UpdateClaimTypeMap", new object[] { id, claimTypeMap });
        }

        /// <summary>
        /// Removes the claim type map.
        /// </summary>
        /// <param name="id">The identifier.</param>
        public void RemoveClaimTypeMap(int id)
        {
            RemoteSessionCall(ServerType, "RemoveClaimTypeMap", new object[] { id });
        }

        #endregion

        #region Realm

        /// <summary>
        /// Adds the realm.
        /// </summary>
        /// <param name="issuerID">The issuer ID.</param>
        /// <param name="realm">The realm.</param>
        public int AddRealm(int issuerID, Realm realm)
        {
            return (int)RemoteSessionCall(ServerType, "AddRealm", new object[] { issuerID, realm });
        }

        /// <summary>
        /// Gets the realm.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns></returns>
        public Realm GetRealm(int id)
        {
            return (Realm)RemoteSessionCall(ServerType, "GetRealm", new object[] { id });
        }

        /// <summary>
        /// Gets the realm.
        /// </summary>
        /// <param name="realmUri">The realm URI.</param>
        /// <returns></returns>
        public Realm GetRealm(string realmUri)
        {
            return (Realm)RemoteSessionCall(ServerType, "GetRealm", new object[] { realmUri });
        }

        /// <summary>
        /// Gets the realm.
        /// </summary>
        /// <param name="realmUri">The realm URI.</param>
        /// <param name="issuerName">Name of the issuer.</param>
        /// <returns></returns>
        public Realm GetRealm(string realmUri, string issuerName)
        {
            return (Realm)RemoteSessionCall(ServerType, "GetRealm", new object[] { realmUri, issuerName });
        }

        /// <summary>
        /// Gets the realm.
        /// </summary>
        /// <param name="realmUri">The realm URI.</param>
        /// <param name="nameIdentityIssuer">The name identity issuer.</param>
        /// <returns></returns>
        public Realm GetRealmForNii(string realmUri, string nameIdentityIssuer)
        {
            // This uses its own operation name rather than a GetRealm overload, because its two
            // string arguments have the same shape as GetRealm(realmUri, issuerName).
            return (Realm)RemoteSessionCall(ServerType, "GetRealmForNii", new object[] { realmUri, nameIdentityIssuer });
        }

        /// <summary>
        /// Gets the realms.
        /// </summary>
        /// <returns></returns>
        public List<Realm> GetRealms()
        {
            return (List<Realm>)RemoteSessionCall(ServerType, "GetRealms", new object[] { });
        }

        /// <summary>
        /// Gets the realms.
        /// </summary>
        /// <param name="realmUri">Name of the realm.</param>
        /// <returns></returns>
        public List<Realm> GetRealms(string realmUri)
        {
            return (List<Realm>)RemoteSessionCall(ServerType, "GetRealms", new object[] { realmUri });
        }

        /// <summary>
        /// Gets the realms for issuer.
        /// </summary>
        /// <param name="issuerID">The issuer ID.</param>
        /// <returns></returns>
        public List<Realm> GetRealmsForIssuer(int issuerID)
        {
            return (List<Realm>)RemoteSessionCall(ServerType, "GetRealmsForIssuer", new object[] { issuerID });
        }

        /// <summary>
        /// Updates the realm.
        /// </summary>
        /// <param name="realm">The realm.</param>
        public void UpdateRealm(Realm realm)
        {
            RemoteSessionCall(ServerType, "UpdateRealm", new object[] { realm });
        }

        /// <summary>
        /// Updates the realm.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="realm">The realm.</param>
        public void UpdateRealm(int id, Realm realm)
        {
            RemoteSessionCall(ServerType, "UpdateRealm", new object[] { id, realm });
        }

        /// <summary>
        /// Updates the audience URI.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="audienceUri">The audience uri.</param>
        public void UpdateAudienceUri(int id, string audienceUri)
        {
            // This call lives in the realm region but changes an audience URI. It is a separate
            // operation from AddAudienceUri, which takes a realm ID.
            RemoteSessionCall(ServerType, "UpdateAudienceUri", new object[] { id, audienceUri });
        }

        /// <summary>
        /// Removes the realm.
        /// </summary>
        /// <param name="id">The identifier.</param>
        public void RemoveRealm(int id)
        {
            RemoteSessionCall(ServerType, "RemoveRealm", new object[] { id });
        }

        /// <summary>
        /// Removes the issuer from realm.
        /// </summary>
        /// <param name="realmID">The realm ID.</param>
        /// <param name="issuerID">The issuer ID.</param>
        public void RemoveIssuerFromRealm(int realmID, int issuerID)
        {
            // The realm ID comes first and the issuer ID second. Both are ints, so swapping them
            // would still compile and would send the wrong pairing.
            RemoteSessionCall(ServerType, "RemoveIssuerFromRealm", new object[] { realmID, issuerID });
        }

        #endregion

        #region Audience

        /// <summary>
        /// Adds the audience URI.
        /// </summary>
        /// <param name="realmID">The realm ID.</param>
        /// <param name="audienceUri">The audience uri.</param>
        public void AddAudienceUri(int realmID, string audienceUri)
        {
            RemoteSessionCall(ServerType, "AddAudienceUri", new object[] { realmID, audienceUri });
        }

        /// <summary>
        /// Removes the realm audience.
        /// </summary>
        /// <param name="id">The identifier.</param>
        public void RemoveAudience(int id)
        {
            RemoteSessionCall(ServerType, "RemoveAudience", new object[] { id });
        }

        #endregion

        #region SessionToken

        /// <summary>
        /// Adds the session token.
        /// <remarks>
        /// If <paramref name="key" /> already exists the value and expiry time will be updated.
        /// </remarks>
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="endpointId">The endpoint id.</param>
        /// <param name="contextId">The context id.</param>
        /// <param name="keyGeneration">The key generation.</param>
        /// <param name="value">The value.</param>
        /// <param name="expiryTime">The expiry time.</param>
        public void SetSessionToken(string key, string endpointId, string contextId, string keyGeneration, byte[] value, DateTime expiryTime)
        {
            // The expiry is converted to UTC before any check so that the past-time test and the
            // value sent to the server both use UTC, whatever the Kind of the caller's DateTime. A
            // Local or Unspecified value is shifted by the machine's offset; a Utc value is passed
            // through unchanged.
            DateTime utcExpiryTime = expiryTime.ToUniversalTime();

            // All validation happens before the remote call, so invalid arguments fail locally and
            // nothing is sent to the server. keyGeneration is the only string argument that is not
            // checked here.
            if (string.IsNullOrEmpty(key))
                throw new ArgumentException(string.Format(Resources.ErrorArgumentNullOrEmpty, "key"));

            if (string.IsNullOrEmpty(endpointId))
                throw new ArgumentException(string.Format(Resources.ErrorArgumentNullOrEmpty, "endpointId"));

            if (string.IsNullOrEmpty(contextId))
                throw new ArgumentException(string.Format(Resources.ErrorArgumentNullOrEmpty, "contextId"));

            // An empty byte array is rejected in the same way as null, so a stored token always
            // has at least one byte.
            if (value == null || value.Length == 0)
                throw new ArgumentException(string.Format(Resources.ErrorArgumentNullOrEmpty, "value"));

            // An expiry earlier than the current UTC time is rejected, so a token that is already
            // expired is never stored. An expiry equal to the current instant still passes because
            // the comparison is strictly less-than.
            if (utcExpiryTime < DateTime.UtcNow)
                throw new ArgumentOutOfRangeException(string.Format(Resources.ErrorArgumentOutOfRange, "expiryTime"));

            // The order of these values is the argument order of the remote SetSessionToken
            // operation, so it must not be changed unless the server side changes too.
            object[] parameters =
            {
                key,
                endpointId,
                contextId,
                keyGeneration ?? string.Empty,
                value,
                utcExpiryTime
            };

            // This array must stay index-aligned with the parameters array above, one flag per
            // entry. Only keyGeneration may be null, so only its slot can be true; all other
            // arguments are already rejected above when null or empty.
            bool[] parameterNulls =
            {
                false,
                false,
                false,
                keyGeneration == null,
                false,
                false
            };

            // This is the only call in the class that passes a null-flag array alongside the
            // arguments. Every other call sends its arguments array alone.
            RemoteSessionCall(ServerType, "SetSessionToken", parameters, parameterNulls);
        }

        /// <summary>
        /// Gets the session token.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        public byte[] GetSessionToken(string key)
        {
            if (string.IsNullOrEmpty(key))
                throw new ArgumentException(string.Format(Resources.ErrorArgumentNullOrEmpty, "key"));

            // The result is cast straight to byte[], so any other non-null type returned by the
            // server throws InvalidCastException here.
            return (byte[])RemoteSessionCall(ServerType, "GetSessionToken", new object[] { key });
        }

        /// <summary>
        /// Gets the session tokens.
        /// </summary>
        /// <param name="endpointId">The endpoint id.</param>
        /// <param name="contextId">The context id.</param>
        /// <returns></returns>
        public IEnumerable<byte[]> GetSessionTokens(string endpointId, string contextId)
        {
            // Unlike the other session token methods, this one does not validate endpointId or
            // contextId, so null or empty values go to the server unchanged.
            return (IEnumerable<byte[]>)RemoteSessionCall(ServerType, "GetSessionTokens", new object[] { endpointId, contextId });
        }

        /// <summary>
        /// Removes the session token.
        /// </summary>
        /// <param name="key">The key.</param>
        public void RemoveSessionToken(string key)
        {
            if (string.IsNullOrEmpty(key))
                throw new ArgumentException(string.Format(Resources.ErrorArgumentNullOrEmpty, "key"));

            RemoteSessionCall(ServerType, "RemoveSessionToken", new object[] { key });
        }

        /// <summary>
        /// Removes the session tokens.
        /// </summary>
        /// <param name="endpointId">The endpoint id.</param>
        public void RemoveSessionTokens(string endpointId)
        {
            if (string.IsNullOrEmpty(endpointId))
                throw new ArgumentException(string.Format(Resources.ErrorArgumentNullOrEmpty, "endpointId"));

            // The one-argument overload removes tokens by endpoint alone. The two-argument
            // overload below narrows the removal to a single context.
            RemoteSessionCall(ServerType, "RemoveSessionTokens", new object[] { endpointId });
        }

        /// <summary>
        /// Removes the session tokens.
        /// </summary>
        /// <param name="endpointId">The endpoint id.</param>
        /// <param name="contextId">The context id.</param>
        public void RemoveSessionTokens(string endpointId, string contextId)
        {
            if (string.IsNullOrEmpty(endpointId))
                throw new ArgumentException(string.Format(Resources.ErrorArgumentNullOrEmpty, "endpointId"));
            if (string.IsNullOrEmpty(contextId))
                throw new ArgumentException(string.Format(Resources.ErrorArgumentNullOrEmpty, "contextId"));

            RemoteSessionCall(ServerType, "RemoveSessionTokens", new object[] { endpointId, contextId });
        }
        #endregion

        /// <summary>
        /// Refreshes the claims config.
        /// </summary>
        /// <param name="broadcast">Indicates whether to broadcast the invalidation to other servers</param>
        public void RefreshClaimsConfig(bool broadcast)
        {
            // The flag is passed through unchanged; per its parameter doc, it decides whether the
            // invalidation is broadcast to other servers.
            RemoteSessionCall(ServerType, "RefreshClaimsConfig", new object[] { broadcast });
        }

    }
}
