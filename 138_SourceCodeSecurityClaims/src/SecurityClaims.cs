using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IdentityModel.Tokens;
using System.IO;
using System.Security.Claims;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Xml;

using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Security.Claims
{
    public class SecurityClaims : ISecurityClaims
    {
        private static SamlSecurityTokenRequirement _tokenRequirement = new SamlSecurityTokenRequirement();

        private static SamlSecurityTokenHandler _tokenHandler =
            new SamlSecurityTokenHandler(_tokenRequirement);

        private static Saml2SecurityTokenHandler _token2Handler = new Saml2SecurityTokenHandler();


        /// <summary>
        /// The token the identity was issued with, from its bootstrap context, else the token xml
        /// stored for its user; tokenType is set to the type of that token. Null when there is none.
        /// </summary>
        public string AuthenticateIIdentity(IIdentity identity, ref ClaimsTokenType tokenType, string tokenXml)
        {
            var bootstrapContext = (identity as ClaimsIdentity)?.BootstrapContext as BootstrapContext;
            string token = bootstrapContext?.Token;
            if (String.IsNullOrEmpty(token) && bootstrapContext?.SecurityToken != null)
            {
                var handler = bootstrapContext.SecurityToken is Saml2SecurityToken ? (SecurityTokenHandler)_token2Handler : _tokenHandler;
                var builder = new StringBuilder();
                using (var writer = XmlWriter.Create(builder, new XmlWriterSettings { OmitXmlDeclaration = true }))
                {
                    handler.WriteToken(writer, bootstrapContext.SecurityToken);
                }
                token = builder.ToString();
            }
            if (String.IsNullOrEmpty(token))
                token = tokenXml;
            if (String.IsNullOrEmpty(token))
                return null;

            using (var reader = XmlReader.Create(new StringReader(token)))
            {
                reader.MoveToContent();
                tokenType = _token2Handler.CanReadToken(reader) ? ClaimsTokenType.SAML2 : ClaimsTokenType.SAML11;
            }
            return token;
        }

        public object ValidateSamlToken(ClaimsTokenType tokenType, string tokenXml, object issuers)
        {
            ReadOnlyCollection<ClaimsIdentity> tokenIdentities = null;
            if (tokenType == ClaimsTokenType.SAML11)
            {
                tokenIdentities = ClaimsResolver.ValidateSaml11TokenXml(tokenXml, (List<Issuer>)issuers);
            }
            else if (tokenType == ClaimsTokenType.SAML2)
            {
                tokenIdentities = ClaimsResolver.ValidateSaml2TokenXml(tokenXml, (List<Issuer>)issuers);
            }


            return tokenIdentities;
        }

        public void SetThreadPrincipal(ClaimsTokenType tokenType, string tokenXml, object issuers)
        {
            ReadOnlyCollection<ClaimsIdentity> tokenIdentities = null;
            if (tokenType == ClaimsTokenType.SAML11)
            {
                tokenIdentities = ClaimsResolver.ValidateSaml11TokenXml(tokenXml, (List<Issuer>)issuers);
            }
            else if (tokenType == ClaimsTokenType.SAML2)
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
            if (tokenType == ClaimsTokenType.SAML11)
            {
                fullyQualifiedName = ClaimsResolver.ResolveClaimsToUserFullyQualifiedName(
                    ClaimsResolver.ValidateSaml11TokenXml(tokenXml, (List<Issuer>)issuers),
                    (List<ClaimTypeMapping>)claimTypeMappings);
            }
            else if (tokenType == ClaimsTokenType.SAML2)
            {
                fullyQualifiedName = ClaimsResolver.ResolveClaimsToUserFullyQualifiedName(
                    ClaimsResolver.ValidateSaml2TokenXml(tokenXml, (List<Issuer>)issuers),
                    (List<ClaimTypeMapping>)claimTypeMappings);
            }
            return fullyQualifiedName;
        }
	}
}
