/*
 * Exposes claim issuers, realms, session tokens, claim type maps and claim type mappings through a
 * thin layer over an IK2DataService, which does all storage. Issuer and claim-type writes, and
 * realm updates, call RefreshClaimsConfig(true) after storing, so this server reloads its claims
 * config and tells the other servers to reload theirs. Realm adds and removals, audience changes
 * and every Merge method store without a refresh. Session token calls check their arguments and
 * move the expiry to UTC before delegating. The data service is fixed in the constructor, and Init
 * must run before any refreshing call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Json;

using SourceCode.Data.SmartObjectsClient;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.Security.Claims.Properties;

namespace SourceCode.Security.Claims
{
  [ServiceInterfaceType(typeof(IClaimsService))]
  public partial class ClaimsManagementService : IHostableService, IClaimsService
  {
    private const string SERVICETYPEID = "D4BA5548-6AA3-486F-98E1-29047CD9F9F0";

    private ILogger _logger;
    /// <summary>
    /// This field and the next are assigned only in Init, so a refreshing call made before Init
    /// throws a NullReferenceException.
    /// </summary>
    private ISecurityManager _securityManager;
    private ILoadBalancedServerManager _loadBalancedServerManager;

    /// <summary>
    /// Set only in the constructor, which rejects null, so it is never null afterwards.
    /// </summary>
    private IK2DataService _dataService;

    #region Issuers

    public int AddIssuer(Issuer issuer)
    {
      // The issuer is stored before the refresh so that the reload, here and on other servers,
      // already sees it.
      var issuerID = _dataService.MergeIssuer(issuer);

      // refresh the runtime claims configuration
      this.RefreshClaimsConfig(true);

      return issuerID;
    }

    public Issuer GetIssuer(int id)
    {
      return this._dataService.GetIssuer(id);
    }

    public Issuer GetIssuer(string name)
    {
      return this._dataService.GetIssuer(name);
    }

    public Issuer GetIssuer(string issuer, string thumbprint)
    {
      return this._dataService.GetIssuer(issuer, thumbprint);
    }

    public List<Issuer> GetClaimIssuers()
    {
      return this._dataService.GetClaimIssuers();
    }

    public void UpdateIssuer(int id, Issuer issuer)
    {
      // This overwrites the ID on the caller's object, so the id argument wins over any ID already
      // in issuer, and the caller sees the change.
      issuer.ID = id;
      this.UpdateIssuer(issuer);
    }

    public void UpdateIssuer(Issuer issuer)
    {
      this._dataService.MergeIssuer(issuer);

      // refresh the runtime claims configuration
      this.RefreshClaimsConfig(true);
    }

    public void RemoveIssuer(int id)
    {
      this._dataService.RemoveIssuer(id);

      // refresh the runtime claims configuration
      this.RefreshClaimsConfig(true);
    }

    /// <summary>
    /// Stores the issuer without refreshing, so callers must call RefreshClaimsConfig themselves
    /// for the runtime to see the change.
    /// </summary>
    public int MergeIssuer(Issuer issuer)
    {
      return this._dataService.MergeIssuer(issuer);
    }

    #endregion

    #region Realms

    public int AddRealm(int issuerID, Realm realm)
    {
      // Unlike the realm update, adding a realm triggers no config refresh.
      var realmID = this._dataService.AddRealm(issuerID, realm);

      return realmID;
    }

    public void AddAudienceUri(int realmID, string audienceUri)
    {
      this._dataService.AddAudienceUri(realmID, audienceUri);
    }

    public Realm GetRealm(int id)
    {
      return this._dataService.GetRealm(id);
    }

    public Realm GetRealm(string realmUri)
    {
      return this._dataService.GetRealm(realmUri);
    }

    public Realm GetRealm(string realmUri, string issuerName)
    {
      return this._dataService.GetRealm(realmUri, issuerName);
    }

    public Realm GetRealmForNii(string realmUri, string nameIdentityIssuer)
    {
      return this._dataService.GetRealmForNii(realmUri, nameIdentityIssuer);
    }

    public List<Realm> GetRealms()
    {
      return this._dataService.GetRealms();
    }

    public List<Realm> GetRealmsForIssuer(int issuerID)
    {
      return this._dataService.GetRealmsForIssuer(issuerID);
    }

    public void UpdateRealm(int id, Realm realm)
    {
      realm.ID = id;
      this.UpdateRealm(realm);
    }

    public void UpdateRealm(Realm realm)
    {
      // An ID of 0 or below counts as unset and is rejected before any store or refresh, by an
      // ArgumentNullException.
      if (realm.ID < 1)
        throw new ArgumentNullException("Realm ID cannot be null");

      this._dataService.UpdateRealm(realm);

      // refresh the runtime claims configuration
      this.RefreshClaimsConfig(true);
    }

    public void UpdateAudienceUri(int id, string audienceUri)
    {
      this._dataService.UpdateAudienceUri(id, audienceUri);
    }

    public void RemoveRealm(int id)
    {
      // Removal triggers no config refresh, and neither do the audience and issuer-from-realm
      // calls around it.
      this._dataService.RemoveRealm(id);
    }

    public void RemoveIssuerFromRealm(int realmID, int issuerID)
    {
      this._dataService.RemoveIssuerFromRealm(realmID, issuerID);
    }

    public void RemoveAudience(int id)
    {
      this._dataService.RemoveAudience(id);
    }

    #endregion
    
    #region Session Tokens

    public void SetSessionToken(string key, string endpointId, string contextId, string keyGeneration, byte[] value, DateTime expiryTime)
    {
      // The conversion happens before the checks so the expiry is compared with UtcNow on the same
      // clock. A Local or Unspecified time is treated as local, and a Utc time is kept.
      var utcExpiryTime = expiryTime.ToUniversalTime();

      if (String.IsNullOrEmpty(key))
      {
        throw new System.ArgumentException(string.Format(Resources.ErrorArgumentNullOrEmpty, "key"));
      }

      if (String.IsNullOrEmpty(endpointId))
      {
        throw new System.ArgumentException(string.Format(Resources.ErrorArgumentNullOrEmpty, "endpointId"));
      }

      if (String.IsNullOrEmpty(contextId))
      {
        throw new System.ArgumentException(string.Format(Resources.ErrorArgumentNullOrEmpty, "contextId"));
      }

      if (value == null || value.Length == 0)
      {
        throw new System.ArgumentException(string.Format(Resources.ErrorArgumentNullOrEmpty, "value"));
      }

      // For example, an expiry one minute in the past throws here and nothing is stored.
      // keyGeneration is never checked and passes through as given.
      if (utcExpiryTime < DateTime.UtcNow)
      {
        throw new System.ArgumentOutOfRangeException(string.Format(Resources.ErrorArgumentOutOfRange, "expiryTime"));
      }

      this._dataService.SetSessionToken(key, endpointId, contextId, keyGeneration, value, utcExpiryTime);
    }

    public byte[] GetSessionToken(string key)
    {
      if (string.IsNullOrEmpty(key))
      {
        throw new System.ArgumentException(string.Format(Resources.ErrorArgumentNullOrEmpty, "key"));
      }

      return this._dataService.GetSessionToken(key);
    }

    public IEnumerable<byte[]> GetSessionTokens(string endpointId, string contextId)
    {
      // Arguments pass through unchecked here, unlike the other token calls.
      return this._dataService.GetSessionTokens(endpointId, contextId);
    }

    public void RemoveSessionToken(string key)
    {
      if (string.IsNullOrEmpty(key))
      {
        throw new System.ArgumentException(string.Format(Resources.ErrorArgumentNullOrEmpty, "key"));
      }

      this._dataService.RemoveSessionToken(key);
    }

    public void RemoveSessionTokens(string endpointId)
    {
      if (String.IsNullOrEmpty(endpointId))
      {
        throw new System.ArgumentException(string.Format(Resources.ErrorArgumentNullOrEmpty, "endpointId"));
      }

      this._dataService.RemoveSessionTokens(endpointId);
    }

    public void RemoveSessionTokens(string endpointId, string contextId)
    {
      if (String.IsNullOrEmpty(endpointId))
      {
        throw new System.ArgumentException(string.Format(Resources.ErrorArgumentNullOrEmpty, "endpointId"));
      }

      if (String.IsNullOrEmpty(contextId))
      {
        throw new System.ArgumentException(string.Format(Resources.ErrorArgumentNullOrEmpty, "contextId"));
      }

      this._dataService.RemoveSessionTokens(endpointId, contextId);
    }

    #endregion
  
    #region ClaimTypeMap
    public int AddClaimTypeMap(int claimTypeMappingID, ClaimTypeMap claimTypeMap)
    {
      // This calls the data service's merge directly, so the ClaimMappingType check in
      // MergeClaimTypeMap does not run on this path. Every call ends in its own refresh and
      // broadcast.
      var mapID = this._dataService.MergeClaimTypeMap(claimTypeMappingID, claimTypeMap);

      // refresh the runtime claims configuration
      this.RefreshClaimsConfig(true);

      return mapID;
    }

    public ClaimTypeMap GetClaimTypeMap(int id)
    {
      // Loads every map and then filters. It returns null when none match and throws
      // InvalidOperationException if more than one map has that ID.
      return this.GetClaimTypeMaps().SingleOrDefault(c => c.ID == id);
    }

    public List<ClaimTypeMap> GetClaimTypeMaps()
    {
      return this._dataService.GetClaimTypeMaps();
    }

    public List<ClaimTypeMap> GetClaimTypeMaps(int claimTypeMappingID)
    {
      return this._dataService.GetClaimTypeMaps(claimTypeMappingID);
    }

    public void UpdateClaimTypeMap(int id, ClaimTypeMap claimTypeMap)
    {
      claimTypeMap.ID = id;
      this.UpdateClaimTypeMap(claimTypeMap);
    }

    public void UpdateClaimTypeMap(ClaimTypeMap claimTypeMap)
    {
      // Goes through the type check with -1 as the mapping ID, so an invalid ClaimMappingType
      // throws before the refresh below.
      this.MergeClaimTypeMap(-1, claimTypeMap);

      // refresh the runtime claims configuration
      this.RefreshClaimsConfig(true);
    }

    public int MergeClaimTypeMap(int claimTypeMappingID, ClaimTypeMap claimTypeMap)
    {
      if (!this.hasValidClaimMappingType(claimTypeMap))
        throw new ArgumentOutOfRangeException("ClaimMappingType");

      return this._dataService.MergeClaimTypeMap(claimTypeMappingID, claimTypeMap);
    }

    public bool RemoveClaimTypeMap(int id)
    {
      // The result is returned only after the refresh, whether or not the removal reported
      // success.
      var result = this._dataService.RemoveClaimTypeMap(id);

      // refresh the runtime claims configuration
      this.RefreshClaimsConfig(true);

      return result;
    }

    private bool hasValidClaimMappingType(ClaimTypeMap map)
    {
      // The match is exact and case-sensitive, and a null ClaimMappingType is not among these four
      // values. A null map throws a NullReferenceException when its property is read.
      var types = new string[] { "IdentityClaim", "IdentityProviderClaim", "RoleClaim", "SecurityLabelClaim" };

      return types.Contains(map.ClaimMappingType);
    }

    #endregion

    #region Claims Type Mapping

    public int AddClaimTypeMapping(ClaimTypeMapping claimTypeMapping)
    {
      var ctmID = -1;

      // An Issuer is required, and only a negative ID is rejected, so ID 0 passes.
      if (claimTypeMapping.Issuer == null || claimTypeMapping.Issuer.ID < 0)
        throw new ArgumentOutOfRangeException("Issuer");

      // merge in the mapping
      ctmID = this.MergeClaimTypeMapping(claimTypeMapping);

      // A merge result of -1 skips the maps, but the refresh below still runs.
      if (ctmID != -1)
      {
        // iterate through each of the maps and add the relationship
        foreach (var map in claimTypeMapping.ClaimTypeMaps)
        {
          // Each AddClaimTypeMap also refreshes and broadcasts. With three maps, for example, the
          // config is reloaded four times, once per map plus once at the end.
          this.AddClaimTypeMap(ctmID, map);
        }
      }

      // refresh the runtime claims configuration
      this.RefreshClaimsConfig(true);

      return ctmID;
    }

    public ClaimTypeMapping GetClaimTypeMapping(int id)
    {
      return this._dataService.GetClaimTypeMapping(id);
    }

    public ClaimTypeMapping GetClaimTypeMapping(int issuerID, string securityLabelName, bool claimTypeInfo)
    {
      return this._dataService.GetClaimTypeMapping(issuerID, securityLabelName, claimTypeInfo);
    }

    public List<ClaimTypeMapping> GetClaimTypeMappings()
    {
      return this._dataService.GetClaimTypeMappings();
    }

    public List<ClaimTypeMapping> GetClaimTypeMappings(string securityLabelName)
    {
      return this._dataService.GetClaimTypeMappings(securityLabelName);
    }

    public void UpdateClaimTypeMapping(int id, ClaimTypeMapping claimTypeMapping)
    {
      claimTypeMapping.ID = id;
      this.UpdateClaimTypeMapping(claimTypeMapping);
    }

    public void UpdateClaimTypeMapping(ClaimTypeMapping claimTypeMapping)
    {
      // Unlike AddClaimTypeMapping, there is no Issuer check before this merge.
      var ctmID = this.MergeClaimTypeMapping(claimTypeMapping);

      if (ctmID != -1)
      {
        // iterate through each of the maps and add the relationship
        foreach (var map in claimTypeMapping.ClaimTypeMaps)
        {
          // Each map is merged by its own ID and refreshed. If one map has an invalid
          // ClaimMappingType, it throws mid-loop: earlier maps stay updated and the final refresh
          // is skipped.
          this.UpdateClaimTypeMap(map);
        }
      }

      // refresh the runtime claims configuration
      this.RefreshClaimsConfig(true);
    }

    public void RemoveClaimTypeMapping(int claimTypeMappingID)
    {
      this._dataService.RemoveClaimTypeMapping(claimTypeMappingID);

      // refresh the runtime claims configuration
      this.RefreshClaimsConfig(true);
    }

    public void RemoveClaimTypeMapping(int issuerID, string securityLabelName, bool claimTypeInfo)
    {
      this._dataService.RemoveClaimTypeMapping(issuerID, securityLabelName, claimTypeInfo);

      // refresh the runtime claims configuration
      this.RefreshClaimsConfig(true);
    }

    public int MergeClaimTypeMapping(ClaimTypeMapping claimTypeMapping)
    {
      // Stores the mapping without refreshing and without touching its ClaimTypeMaps.
      return this._dataService.MergeClaimTypeMapping(claimTypeMapping);
    }

    #endregion

    /// <summary>
    /// The default constructor wires in ClaimsDataService as the store.
    /// </summary>
    public ClaimsManagementService()
      : this(new ClaimsDataService())
    {
    }

    internal ClaimsManagementService(IK2DataService dataService)
    {
      if (dataService == null)
      {
        throw new System.ArgumentNullException("dataService");
      }

      this._dataService = dataService;
      // This is a process-wide ServicePointManager setting, so building an instance limits
      // outgoing connections made through it to TLS 1.2 and replaces any protocol choice made
      // earlier.
      System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

    }
  }
}
