using System.Collections.Generic;

namespace SourceCode.Security.Claims
{
  /// <summary>
  /// This interface represents the management methods for the Claims Management Service
  /// </summary>
  public interface IK2DataService
  {
    /// <summary>
    /// These members have no documentation. The service routes adds and updates through the Merge
    /// methods instead.
    /// </summary>
    void UpdateClaimTypeMap(int claimTypeMappingID, ClaimTypeMap claimTypeMap);
    int AddClaimTypeMap(int claimTypeMappingID, ClaimTypeMap claimTypeMap);
    int AddIssuer(Issuer issuer);
    void UpdateIssuer(Issuer issuer);
    bool AddClaimType(string claimType);
    List<string> GetClaimTypes();
    /// <summary>
    /// Get the Issuer with the specified ID
    /// </summary>
    /// <param name="id">Issuer ID</param>
    /// <returns>Issuer matching the specified ID</returns>
    Issuer GetIssuer(int id);

    /// <summary>
    /// Get the Issuer with the specified Name
    /// </summary>
    /// <param name="name">Issuer Name</param>
    /// <returns>Issuer matching the specified Name</returns>
    Issuer GetIssuer(string name);

    /// <summary>
    /// Get the Issuer by URI and thumbprint
    /// </summary>
    /// <param name="issuer">Issuer URI</param>
    /// <param name="thumbprint">Signing certificate thumbprint</param>
    /// <returns>Issuer matching the specified parameters</returns>
    Issuer GetIssuer(string issuer, string thumbprint);

    /// <summary>
    /// Get a list of all the Claim Issuers in the system
    /// </summary>
    /// <returns>List of Claim Issuers</returns>
    List<Issuer> GetClaimIssuers();

    /// <summary>
    /// Remove the Issuer with the specified ID
    /// </summary>
    /// <param name="id">Issuer ID</param>
    void RemoveIssuer(int id);

    /// <summary>
    /// Merge an Issuer
    /// </summary>
    /// <param name="issuer">Issuer object</param>
    /// <returns>The identifier of the merged issuer.</returns>
    int MergeIssuer(Issuer issuer);

    #region Issuer Realms

    /// <summary>
    /// Add an Issuer Realm
    /// </summary>
    /// <param name="issuerID">Issuer ID</param>
    /// <param name="realm">Realm object</param>
    /// <returns>The identifier of the newly added realm.</returns>
    int AddRealm(int issuerID, Realm realm);

    /// <summary>
    /// Add an Audience URI to the Realm
    /// </summary>
    /// <param name="realmID">Realm ID</param>
    /// <param name="audienceUri">Audience URI</param>
    void AddAudienceUri(int realmID, string audienceUri);

    /// <summary>
    /// Get the Realm with the specified ID
    /// </summary>
    /// <param name="id">Realm ID</param>
    /// <returns>Realm matching the specified ID</returns>
    Realm GetRealm(int id);

    /// <summary>
    /// Get the Realm with the specified Realm URI
    /// </summary>
    /// <param name="realmUri">Realm URI</param>
    /// <returns>Realm matching the specified Realm URI</returns>
    Realm GetRealm(string realmUri);

    /// <summary>
    /// Get the Issuer Realm
    /// </summary>
    /// <param name="realmUri">The identifier of the realm that should be associated.</param>
    /// <param name="issuerName">The name of the issuer that should be associated.</param>
    Realm GetRealm(string realmUri, string issuerName);

    /// <summary>
    /// Get the Issuer Realm from name identifier issuer and realm URI.
    /// </summary>
    /// <param name="realmUri">Realm URI</param>
    /// <param name="nameIdentityIssuer">The URI of the issuer that securty token service (STS) </param>
    /// <returns>Realm matching the specified Realm URI and name identity issuer</returns>
    Realm GetRealmForNii(string realmUri, string nameIdentityIssuer);

    /// <summary>
    /// Get a list of all the Issuer Realms
    /// </summary>
    /// <returns>List of Issuer Realms</returns>
    List<Realm> GetRealms();

    /// <summary>
    /// Get a list of Realms for the specified Issuer
    /// </summary>
    /// <param name="issuerID">Issuer ID</param>
    /// <returns>List of Realms matching the specified Issuer ID</returns>
    List<Realm> GetRealmsForIssuer(int issuerID);

    /// <summary>
    /// Update an Issuer Realm
    /// </summary>
    /// <param name="realm">Realm object</param>
    void UpdateRealm(Realm realm);

    /// <summary>
    /// Update an Audience URI from Realm
    /// </summary>
    /// <param name="id">Audience URI ID</param>
    /// <param name="audienceUri">AudienceURI</param>
    void UpdateAudienceUri(int id, string audienceUri);

    /// <summary>
    /// Remove the Issuer Realm with the specified ID
    /// </summary>
    /// <param name="id">Realm ID</param>
    void RemoveRealm(int id);

    /// <summary>
    /// Remove the Issuer from the Realm
    /// </summary>
    /// <param name="realmID">Realm ID</param>
    /// <param name="issuerID">Issuer ID</param>
    void RemoveIssuerFromRealm(int realmID, int issuerID);

    /// <summary>
    /// Remove an Audience
    /// </summary>
    /// <param name="id">Audience ID</param>
    void RemoveAudience(int id);

    #endregion

    #region  Session Tokens

    /// <summary>
    /// Set a session token.
    /// </summary>
    /// <param name="key">The unique identifier for the security token.</param>
    /// <param name="endpointId">Identifies the endpoint which issuers the session token.</param>
    /// <param name="contextId">The unique identifier for the security context.</param>
    /// <param name="keyGeneration">The unique identifier for this group of keys.</param>
    /// <param name="value">The data associated with this key.</param>
    /// <param name="expiryTime">The date and time when this session token should expire.</param>
    void SetSessionToken(string key, string endpointId, string contextId, string keyGeneration, byte[] value, System.DateTime expiryTime);

    /// <summary>
    /// Get a session token.
    /// </summary>
    /// <param name="key">The unique identifer for the security token.</param>
    /// <returns>The value previously stored; otherwise null.</returns>
    byte[] GetSessionToken(string key);

    /// <summary>
    /// Gets all session tokens by <paramref name="endpointId"/> and <paramref name="contextId"/>.
    /// </summary>
    IEnumerable<byte[]> GetSessionTokens(string endpointId, string contextId);

    /// <summary>
    /// Remove a session token.
    /// </summary>
    /// <param name="key">The unique identifier for the security token.</param>
    void RemoveSessionToken(string key);

    /// <summary>
    /// Remove all session tokens for the endpoint.
    /// </summary>
    /// <param name="endpointId">Identifies the endpoint which issued the session token.</param>
    void RemoveSessionTokens(string endpointId);

    /// <summary>
    /// Remove all session tokens for the security context.
    /// </summary>
    /// <param name="endpointId">Identifies the endpoint which issued the session token.</param>
    /// <param name="contextId">Identifies the security context to which the session token belongs.</param>
    void RemoveSessionTokens(string endpointId, string contextId);

    #endregion

    #region Claims Types

    /// <summary>
    /// Get a list of all ClaimTypeMaps
    /// </summary>
    /// <returns>List of ClaimTypeMaps</returns>
    List<ClaimTypeMap> GetClaimTypeMaps();

    /// <summary>
    /// Returns only the maps that belong to the given claim type mapping.
    /// </summary>
    List<ClaimTypeMap> GetClaimTypeMaps(int claimTypeMappingID);

    /// <summary>
    /// The service passes -1 as the mapping ID when updating an existing map, and uses the returned
    /// value as the map's ID.
    /// </summary>
    int MergeClaimTypeMap(int claimTypeMappingID, ClaimTypeMap claimTypeMap);
    
    /// <summary>
    /// The result is handed back to the caller unchanged. The service refreshes the configuration
    /// whether or not a row was removed.
    /// </summary>
    bool RemoveClaimTypeMap(int id);

    /// <summary>
    /// Add an Claim Type Mapping
    /// </summary>
    /// <param name="claimTypeMapping">Claim Type Mapping object</param>
    /// <returns>The identifier of the newly added claim type mapping</returns>
    int AddClaimTypeMapping(ClaimTypeMapping claimTypeMapping);

    /// <summary>
    /// Get the Claim Type Mapping with the specified ID
    /// </summary>
    /// <param name="id">Claim Type Mapping ID</param>
    /// <returns>Claim Type Mapping matching the specified ID</returns>
    ClaimTypeMapping GetClaimTypeMapping(int id);

    /// <summary>
    /// Get the Claim Type Mapping by Issuer and Security Label
    /// </summary>
    /// <param name="issuerID">Issuer ID</param>
    /// <param name="securityLabelName">Security Label Name</param>
    /// <returns>Claim Type Mapping matching the specified Issuer and Security Label Name</returns>
    ClaimTypeMapping GetClaimTypeMapping(int issuerID, string securityLabelName, bool claimTypeInfo);

    /// <summary>
    /// Get a list of all Claim Type Mappings
    /// </summary>
    /// <returns>List of Claim Type Mappings</returns>
    List<ClaimTypeMapping> GetClaimTypeMappings();

    /// <summary>
    /// Get a list of Claim Type Mappings by Security Label
    /// </summary>
    /// <param name="securityLabelName">Security Label Name</param>
    /// <returns>List of Claim Type Mappings matching the specified Security Label</returns>
    List<ClaimTypeMapping> GetClaimTypeMappings(string securityLabelName);

    /// <summary>
    /// Remove a Claim Type Mapping
    /// </summary>
    /// <param name="claimTypeMappingID">Claim Type Mapping ID</param>
    void RemoveClaimTypeMapping(int claimTypeMappingID);

    /// <summary>
    /// Remove a Claim Type Mapping by Issuer and Security Label
    /// </summary>
    /// <param name="issuerID">Issuer ID</param>
    /// <param name="securityLabelName">Security Label Name</param>
    void RemoveClaimTypeMapping(int issuerID, string securityLabelName, bool claimTypeInfo);

    /// <summary>
    /// The service treats a return of -1 as failure and skips attaching the child maps when it sees
    /// that value.
    /// </summary>
    int MergeClaimTypeMapping(ClaimTypeMapping claimTypeMapping);

    /// <summary>
    /// Update a Claim Type Mapping
    /// </summary>
    /// <param name="id">Claim Type Mapping ID</param>
    /// <param name="claimTypeMapping">Claim Type Mapping object</param>
    void UpdateClaimTypeMapping(int id, ClaimTypeMapping claimTypeMapping);

    /// <summary>
    /// Update a Claim Type Mapping
    /// </summary>
    /// <param name="claimTypeMapping">Claim Type Mapping object</param>
    void UpdateClaimTypeMapping(ClaimTypeMapping claimTypeMapping);

    #endregion
  }
}
