/*
 * Custom WIF security token service. The constructor loads the URIs of the realms registered for
 * the configured issuer. GetScope rejects any AppliesTo that is not one of those URIs, signs with
 * the configuration's credentials, encrypts only when a thumbprint is configured and picks the
 * reply address. GetOutputClaimsIdentity copies the caller's claims, adds standard claims that are
 * missing and splits "label:name" user names into two claims.
 */
#region

using System;
using System.Collections.Generic;
using System.Configuration;
using System.IdentityModel;
using System.IdentityModel.Protocols.WSTrust;
using System.IdentityModel.Tokens;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using System.Web.Configuration;
using System.Xml;

#endregion

namespace SourceCode.Security.Claims.Sts.TokenService
{
    public class TokenService : SecurityTokenService
    {
        /// <summary>
        /// Starts empty and is replaced in the constructor, so until then no AppliesTo is accepted.
        /// </summary>
        readonly string[] _passiveRedirectBasedClaimsAwareWebApps = new string[0];

        public TokenService(System.IdentityModel.Configuration.SecurityTokenServiceConfiguration configuration)
            : base(configuration)
        {
            var tokenServiceConfig = configuration as TokenServiceConfig;
            _passiveRedirectBasedClaimsAwareWebApps = 
                Web.Shared.ConnectionClass.GetClaimsManagement(true)
                .GetRealmsForIssuer(tokenServiceConfig.Issuer.ID)
                .Select(cc => cc.RealmUri)
                .ToArray();
        }

        void ValidateAppliesTo(EndpointReference appliesTo)
        {
            if (appliesTo == null)
            {
                throw new ArgumentNullException("appliesTo");
            }

            var validAppliesTo = false;

            foreach (var passiveRedirectBasedClaimsAwareWebApp in _passiveRedirectBasedClaimsAwareWebApps)
            {
                // Compared as Uri values rather than raw strings, so differences in scheme or host
                // case do not matter.
                if (appliesTo.Uri.Equals(new Uri(passiveRedirectBasedClaimsAwareWebApp)))
                {
                    validAppliesTo = true;
                    break;
                }
            }

            if (!validAppliesTo)
            {
                throw new InvalidRequestException(
                    string.Format("The 'appliesTo' address '{0}' is not valid.", appliesTo.Uri.OriginalString));
            }
        }

        /// <summary>
        /// Called by the base Issue pipeline before claims are built. A rejected AppliesTo stops
        /// issuance here.
        /// </summary>
        protected override Scope GetScope(ClaimsPrincipal principal, RequestSecurityToken request)
        {
            ValidateAppliesTo(request.AppliesTo);

            //Rely on the IssuerCertificate to set the scope properties
            var scope = new Scope(request.AppliesTo.Uri.OriginalString,
                SecurityTokenServiceConfiguration.SigningCredentials);

            var encryptingCertificateThumbprint =
                WebConfigurationManager.AppSettings["EncryptingCertificateThumbprint"];

            // With an EncryptingCertificateThumbprint setting, tokens are encrypted to that
            // certificate from the default store. Without it, encryption is switched off and
            // tokens are only signed.
            if (!String.IsNullOrEmpty(encryptingCertificateThumbprint))
                scope.EncryptingCredentials =
                    new X509EncryptingCredentials(Cryptography.X509Certificates.GetCertificateFromStore(
                        X509FindType.FindByThumbprint,
                        encryptingCertificateThumbprint));
            else
                scope.TokenEncryptionRequired = false;

            // If a valid reply address is present, honor it.
            if (String.IsNullOrEmpty(request.ReplyTo))
            {
                // With no ReplyTo in the request, the response goes back to the AppliesTo address.
                scope.ReplyToAddress = scope.AppliesToAddress;
            }
            else
            {
                scope.ReplyToAddress = request.ReplyTo;
            }

            return scope;
        }

        protected override ClaimsIdentity GetOutputClaimsIdentity(ClaimsPrincipal principal, RequestSecurityToken request, Scope scope)
        {
            if (principal == null)
            {
                throw new ArgumentNullException("principal");
            }

            var sourceIdentity = principal.Identity as ClaimsIdentity;

            // The authentication mode in web.config decides the method claim: Windows mode gives
            // the windows URI, and any other mode gives password.
            var windowsAccountName = WebConfigurationManager.GetSection("system.web/authentication") as System.Web.Configuration.AuthenticationSection;
            var authenticationmethod = windowsAccountName.Mode == System.Web.Configuration.AuthenticationMode.Windows
                ? "http://schemas.microsoft.com/ws/2008/06/identity/authenticationmethod/windows"
                : "http://schemas.microsoft.com/ws/2008/06/identity/authenticationmethod/password";

            List<Claim> claims = sourceIdentity.Claims.ToList();

            // Each of the four standard claims is added only when absent, so values already
            // supplied by the caller's identity are kept.
            if (!claims.Any(cl => cl.Type.Equals("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier")))
            {
                claims.Add(new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier",
                                    sourceIdentity.Name));
            }


            if (!claims.Any(cl => cl.Type.Equals("http://schemas.microsoft.com/identity/claims/identityprovider")))
            {
                claims.Add(new Claim("http://schemas.microsoft.com/identity/claims/identityprovider",
                    TokenServiceConfig.Current.Issuer.IssuerName));
            }

            if (!claims.Any(cl => cl.Type.Equals("http://schemas.microsoft.com/ws/2008/06/identity/claims/authenticationinstant")))
            {
                // Stored as a UTC timestamp with milliseconds and typed as a DateTime claim.
                claims.Add(new Claim("http://schemas.microsoft.com/ws/2008/06/identity/claims/authenticationinstant",
                    XmlConvert.ToString(DateTime.UtcNow, "yyyy-MM-ddTHH:mm:ss.fffZ"),
                    ClaimValueTypes.DateTime));
            }

            if (!claims.Any(cl => cl.Type.Equals("http://schemas.microsoft.com/ws/2008/06/identity/claims/authenticationmethod")))
            {
                claims.Add(new Claim("http://schemas.microsoft.com/ws/2008/06/identity/claims/authenticationmethod",
                    authenticationmethod));
            }

            // Example: "lbl:user" gives a security label claim "lbl" and replaces the name claim
            // with "user". Text after a second colon is dropped. Single throws unless exactly one
            // name claim exists.
            if (sourceIdentity.Name.Contains(":"))
            {
                var nameWithSTS = sourceIdentity.Name.Split(':');
                claims.Add(new Claim("http://schemas.k2.com/identity/claims/securitylabelname",
                    nameWithSTS.GetValue(0).ToString()));

                claims.Remove(
                    claims.Single(
                        cl => cl.Type.Equals("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name")));
                claims.Add(new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name",
                    nameWithSTS.GetValue(1).ToString()));
            }
            // The returned identity holds the adjusted claim list, not the caller's original
            // identity.
            sourceIdentity = new ClaimsIdentity(claims);




            return sourceIdentity;
        }
    }

    public static class Extensions
    {
        /// <summary>
        /// True when exactly one claim of the type exists. Two or more make SingleOrDefault throw
        /// instead of returning true.
        /// </summary>
        public static bool HasAClaim(this ClaimsIdentity identity, string claimType)
        {
            return identity.Claims.SingleOrDefault(c => c.Type.Equals(claimType)) != null;
        }
    }
}
