using System;
using System.IdentityModel.Tokens;
using System.Linq;
using SourceCode.Security.Claims.Web.Shared;

namespace SourceCode.Security.Claims.Web
{
    public class IssuerNameRegistry : ValidatingIssuerNameRegistry
    {
        /// <summary>
        /// Returns true only for a known issuer whose thumbprint is stored, or is found in its
        /// current metadata.
        /// </summary>
        protected override bool IsThumbprintValid(string thumbprint, string issuer)
        {
            var claimsManagement = ConnectionClass.GetClaimsManagement(true);
            // SingleOrDefault throws if two stored issuers share a name that differs only in case.
            var trustedIssuer = claimsManagement.GetIssuers().SingleOrDefault(trusted => trusted.IssuerName.Equals(issuer, StringComparison.OrdinalIgnoreCase));
            if (trustedIssuer == null)
            {
                return false;
            }

            //if we have a matching thumbprint, awesome, no problem
            if (trustedIssuer.Thumbprints.Contains(thumbprint, StringComparer.InvariantCultureIgnoreCase))
            {
                return true;
            }

            //look for a metadataUrl
            //if we have one, we can try loading a new thumbprint from the MetadataUrl
            if(!string.IsNullOrWhiteSpace(trustedIssuer.MetadataUrl))
            {
                //issuers are likely the same as the configured issuer
                //thumpbrints need to match against this list
                bool noRolloverRequired = false;
                // Fetches the metadata on every thumbprint mismatch, so an unknown certificate
                // costs one network call per token.
                System.IdentityModel.Tokens.IssuingAuthority issuingAuthority = GetIssuingAuthority(trustedIssuer.MetadataUrl);
                // Both the thumbprint and the issuer name must appear in the metadata; a
                // thumbprint alone is not enough.
                if (issuingAuthority.Thumbprints.Any(tp => tp.Equals(thumbprint, StringComparison.OrdinalIgnoreCase)) &&
                    issuingAuthority.Issuers.Any(iss => iss.Equals(issuer, StringComparison.OrdinalIgnoreCase)))
                {
                    noRolloverRequired = true;
                }
                else
                {
                    Log.Message(Log.Level.Info, "IssuerNameRegistry.IsThumbprintValid", "Certificate Thumbprint Rollover: issuer\\thumbprint not found: " + issuer + "; thumbprint: " + thumbprint + "; issuingAuthority_Issuers:" + string.Join("|", issuingAuthority.Issuers.ToList()) + "; issuingAuthority_Thumbprints:" + string.Join("|", issuingAuthority.Thumbprints.ToList()));
                }

                //means we have a match...
                if (noRolloverRequired)
                {
                    Log.Message(Log.Level.Info, "IssuerNameRegistry.IsThumbprintValid", "Certificate Thumbprint Rollover: detected");
                    // Replaces the whole stored thumbprint list with the metadata list, so
                    // thumbprints that were rolled off stop being accepted.
                    trustedIssuer.Thumbprints = issuingAuthority.Thumbprints.ToList();

                    //update the stored issuer with the new thumbprints
                    claimsManagement.UpdateIssuer(trustedIssuer);

                    return true;
                }
            }
            else
            {
                Log.Message(Log.Level.Info, "IssuerNameRegistry.IsThumbprintValid", "Certificate Thumbprint Rollover: no MetadataUrl found on issuer " + issuer + "; thumbprint: " + thumbprint + "; configured_Thumbprints:" + string.Join("|", trustedIssuer.Thumbprints.ToList()));
            }

            // Issuers with no metadata URL can never roll over; their stored thumbprints must be
            // updated by hand.
            return false;
        }
    }
}
