using System;
using System.IdentityModel.Services;
using System.IdentityModel.Tokens;
using SourceCode.Security.Claims.Web.Shared;

namespace SourceCode.Security.Claims.Web
{
    /// <summary>
    /// Finds the realm of this site that trusts the given identity provider, as the SharePoint
    /// authorize handler does: Microsoft Online trusts are named per tenant, which the tenant's
    /// federation metadata gives; a Microsoft Online trust without its own realm falls back to the
    /// Active Directory one. The claims are not initialized; the caller does that.
    /// </summary>
    internal class ConfiguredClaimProvider : IConfiguredClaimProvider
    {
        /// <summary>
        /// This site's realm as it trusts the named issuer, which the login page lists; not
        /// initialized.
        /// </summary>
        public ConfiguredClaims GetConfiguredClaims(string issuerName)
        {
            var realm = ConnectionClass.GetClaimsManagement(true).GetRealm(FederatedAuthentication.WSFederationAuthenticationModule.Realm, issuerName);
            return new ConfiguredClaims(realm, false);
        }

        public ConfiguredClaims GetConfiguredClaims(string trust, string upn, string metadataLocation, string microsoftOnlineFederationUrn, string windowsIdentityIssuerUrn)
        {
            var realm = FederatedAuthentication.WSFederationAuthenticationModule.Realm;
            var claimsManagement = ConnectionClass.GetClaimsManagement(true);
            var isMicrosoftOnline = trust.Equals(microsoftOnlineFederationUrn, StringComparison.OrdinalIgnoreCase);

            var nii = trust;
            if (isMicrosoftOnline && !string.IsNullOrEmpty(upn))
            {
                var issuingAuthority = ValidatingIssuerNameRegistry.GetIssuingAuthority(string.Format(metadataLocation, upn.Split('@').GetValue(1)));
                nii = string.Format("{0}@{1}", trust, issuingAuthority.Name.Replace("https://sts.windows.net/", "").Replace("/", ""));
            }

            var rc = claimsManagement.GetRealmForNii(realm, nii);
            if (rc == null && isMicrosoftOnline)
            {
                rc = claimsManagement.GetRealmForNii(realm, windowsIdentityIssuerUrn);
            }

            return new ConfiguredClaims(rc, false);
        }
    }
}
