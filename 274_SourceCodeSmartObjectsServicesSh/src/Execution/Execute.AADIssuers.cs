/*
 * Writes the Azure AD claim setup into ClaimsManagement: an issuer, a claim type mapping for a
 * security label under that issuer, identity claim maps under that mapping, and the issuer's
 * realms. Values come from app settings, several of them format strings that take the realm. The
 * issuer's ID keys the mapping lookup and the mapping's ID keys its maps, so they must be handled
 * in that order. Each step looks for a stored entry first and updates it, adding one only when the
 * lookup returns nothing.
 */
using SourceCode.Security.Claims;
using System;
using System.Linq;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    /// <summary>
    /// Microsoft Azure Active Directory AAD
    /// </summary>
    public partial class Execute
    {
        private Issuer ManageAADIssuer(ClaimsManagement claimsManagement, string realm)
        {
            Issuer issuerMatching = null;
            Issuer issuer = null;
            string issuerIssuer = GetAppSetting("AADIssuerIssuer", false);
            string issuerThumbPrint = GetAppSetting("AADIssuerThumbprint", false);
            try
            {
                issuerMatching = claimsManagement.GetIssuer(issuerIssuer, issuerThumbPrint);
                // The Uri setting is a format string: a setting of "sts/{0}" with realm "r1" gives
                // "sts/r1".
                issuer = new Issuer
                {
                    Name = GetAppSetting("AADIssuerName", false),
                    Description = GetAppSetting("AADIssuerDescription", false),
                    IssuerName = issuerIssuer,
                    Thumbprint = issuerThumbPrint,
                    Uri = string.Format(GetAppSetting("AADIssuerUri", false), realm),
                    UseForLogin = true
                };

                // With no match, the new issuer is stored and returned carrying the ID that
                // AddIssuer reports.
                if (issuerMatching == null)
                {
                    issuer.ID = claimsManagement.AddIssuer(issuer);
                    return issuer;
                }

                // The stored UseForLogin value is carried over so an update never resets it to
                // true; the match is returned as read before the update, and its ID identifies the
                // stored issuer.
                issuer.UseForLogin = issuerMatching.UseForLogin;
                claimsManagement.UpdateIssuer(issuerMatching.ID, issuer);
                return issuerMatching;
            }
            finally
            {
                issuerMatching = null;
                issuer = null;
            }
        }

        private ClaimTypeMapping ManageAADClaimTypeMapping(Issuer issuer, string securityLabelName, ClaimsManagement claimsManagement, string realm)
        {
            ClaimTypeMapping claimTypeMappingMatching = null;
            ClaimTypeMapping claimTypeMapping = null;
            // A setting of "app" with realm "r1" gives "app@r1".
            string claimTypeMappingNameIdentityIssuer = GetAppSetting("AADClaimTypeMappingNameIdentityIssuer", false) + "@" + realm;
            try
            {
                // The issuer must already carry its stored ID, since the lookup is by issuer ID
                // and label name.
                claimTypeMappingMatching = claimsManagement.GetClaimTypeMapping(issuer.ID, securityLabelName, true);
                claimTypeMapping = new ClaimTypeMapping
                {
                    Issuer = issuer,
                    SecurityLabel = securityLabelName,
                    ClaimTypeInfo = true,
                    NameIdentityIssuer = claimTypeMappingNameIdentityIssuer,
                    GroupSPStsRstr = GetAppSetting("AADGroupSPSTSRSTR", false),
                    UserSPStsRstr = GetAppSetting("AADUserSPSTSRSTR", false)
                };

                if (claimTypeMappingMatching == null)
                {
                    // AddClaimTypeMapping returns an ID, and the mapping is read back by it so the
                    // result is the stored entry, not the local object.
                    claimTypeMappingMatching = claimsManagement.GetClaimTypeMapping(claimsManagement.AddClaimTypeMapping(claimTypeMapping));
                }
                else
                {
                    claimsManagement.UpdateClaimTypeMapping(claimTypeMappingMatching.ID, claimTypeMapping);
                }

                return claimTypeMappingMatching;
            }
            finally
            {
                claimTypeMappingMatching = null;
                claimTypeMapping = null;
            }
        }

        private void ManageAADClaimTypeMaps(ClaimTypeMapping claimTypeMapping, string spSiteUrl, ClaimsManagement claimsManagement, string realm)
        {
            System.Collections.Generic.List<ClaimTypeMap> claimTypeMapsToAdd = new System.Collections.Generic.List<ClaimTypeMap>();
            string identityClaim = "IdentityClaim";
            string aadOriginalIssuer = string.Format(GetAppSetting("AADClaimTypeMapOriginalIssuer", false), realm);
            string aadExternalUserOriginalIssuer = GetAppSetting("AADClaimTypeMapAADExternalUserOriginalIssuer", false);
            try
            {
                // Three identity claim maps are wanted: the identity claim type for the realm's
                // issuer, the same type for the external-user issuer, and the LiveID external-user
                // type for the realm's issuer.
                claimTypeMapsToAdd.Add(new ClaimTypeMap { ClaimMappingType = identityClaim, OriginalIssuer = aadOriginalIssuer, ClaimType = GetAppSetting("AADClaimTypeMapIdentityClaimClaimType", false) });
                claimTypeMapsToAdd.Add(new ClaimTypeMap { ClaimMappingType = identityClaim, OriginalIssuer = aadExternalUserOriginalIssuer, ClaimType = GetAppSetting("AADClaimTypeMapIdentityClaimClaimType", false) });
                claimTypeMapsToAdd.Add(new ClaimTypeMap { ClaimMappingType = identityClaim, OriginalIssuer = aadOriginalIssuer, ClaimType = GetAppSetting("AADClaimTypeMapLiveIDExternalUserIdentityClaimClaimType", false) });

                // Stored maps come first, so when a wanted map shares the type, claim type and
                // issuer key of a stored one, First keeps the stored one; stored maps with other
                // keys stay in the loop and are updated unchanged.
                foreach (ClaimTypeMap claimTypeMap in claimTypeMapping.ClaimTypeMaps.Concat(claimTypeMapsToAdd).GroupBy(claim => claim.ClaimMappingType + "|" + claim.ClaimType + "|" + claim.OriginalIssuer).Select(claim => claim.First()))
                {
                    // The maps built above set no ID, so zero marks an entry not yet stored, which
                    // is added under the mapping.
                    if (claimTypeMap.ID.Equals(0))
                    {
                        claimsManagement.AddClaimTypeMap(claimTypeMapping.ID, claimTypeMap);
                    }
                    else
                    {
                        claimsManagement.UpdateClaimTypeMap(claimTypeMap.ID, claimTypeMap);
                    }
                }
            }
            finally
            {
                claimTypeMapsToAdd = null;
            }
        }

        /// <summary>
        /// Adds every realm from GetRealms to the issuer and returns their RealmUri values: realms
        /// r1 and r2 build "r1, r2, ", trimmed to "r1, r2"; no realms give an empty string.
        /// </summary>
        private string ManageAADIssuerRealms(int issuerId, ClaimsManagement claimsManagement)
        {
            string realms = string.Empty;
            foreach (Realm realm in claimsManagement.GetRealms())
            {
                claimsManagement.AddRealm(issuerId, realm);
                realms += $"{realm.RealmUri}, ";
            }

            return realms.TrimEnd(' ').TrimEnd(',');
        }
    }
}
