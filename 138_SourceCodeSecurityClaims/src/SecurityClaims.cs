using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IdentityModel.Tokens;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading;

using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Security.Claims
{
    public class SecurityClaims : ISecurityClaims
    {
        private static SamlSecurityTokenRequirement _tokenRequirement = new SamlSecurityTokenRequirement();

        private static SamlSecurityTokenHandler _tokenHandler =
            new SamlSecurityTokenHandler(_tokenRequirement);

        private static Saml2SecurityTokenHandler _token2Handler = new Saml2SecurityTokenHandler();


        public object ValidateSamlToken(ClaimsTokenType tokenType, string tokenXml, object issuers)
        {
            ReadOnlyCollection<ClaimsIdentity> tokenIdentities = null;
            if (tokenType == ClaimsTokenType.Saml)
            {
                tokenIdentities = ClaimsResolver.ValidateSaml11TokenXml(tokenXml, (List<Issuer>)issuers);
            }
            else if (tokenType == ClaimsTokenType.Saml2)
            {
                tokenIdentities = ClaimsResolver.ValidateSaml2TokenXml(tokenXml, (List<Issuer>)issuers);
            }


            return tokenIdentities;
        }

        public void SetThreadPrincipal(ClaimsTokenType tokenType, string tokenXml, object issuers)
        {
            ReadOnlyCollection<ClaimsIdentity> tokenIdentities = null;
            if (tokenType == ClaimsTokenType.Saml)
            {
                tokenIdentities = ClaimsResolver.ValidateSaml11TokenXml(tokenXml, (List<Issuer>)issuers);
            }
            else if (tokenType == ClaimsTokenType.Saml2)
            {
                tokenIdentities = ClaimsResolver.ValidateSaml2TokenXml(tokenXml, (List<Issuer>)issuers);
            }

            // Make token Indentities and claims accessible in the security context.
            Thread.CurrentPrincipal = new ClaimsPrincipal(tokenIdentities);

        }

        public string ResolveClaimsToUserFullyQualifiedName(IIdentity identity, object claimTypeMappings)
        {
            return
                ClaimsResolver.ResolveClaimsToUserFullyQualifiedName(new ReadOnlyCollection<ClaimsIdentity>(new List<ClaimsIdentity>() {(ClaimsIdentity) identity}),
                (List<ClaimTypeMapping>)claimTypeMappings);
        }

        public string ResolveClaimsToUserFullyQualifiedName(ClaimsTokenType tokenType, string tokenXml, object issuers, object claimTypeMappings)
        {
            string fullyQualifiedName = null;
            if (tokenType == ClaimsTokenType.Saml)
            {
                fullyQualifiedName = ClaimsResolver.ResolveClaimsToUserFullyQualifiedName(
                    ClaimsResolver.ValidateSaml11TokenXml(tokenXml, (List<Issuer>)issuers),
                    (List<ClaimTypeMapping>)claimTypeMappings);
            }
            else if (tokenType == ClaimsTokenType.Saml2)
            {
                fullyQualifiedName = ClaimsResolver.ResolveClaimsToUserFullyQualifiedName(
                    ClaimsResolver.ValidateSaml2TokenXml(tokenXml, (List<Issuer>)issuers),
                    (List<ClaimTypeMapping>)claimTypeMappings);
            }
            return fullyQualifiedName;
        }
	}
}
