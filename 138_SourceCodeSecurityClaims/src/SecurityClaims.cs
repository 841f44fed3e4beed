/*
 * Implements ISecurityClaims on top of ClaimsResolver, casting the loosely typed issuers and
 * mappings arguments to List<Issuer> and List<ClaimTypeMapping>, so callers must pass exactly
 * those types. Validation dispatches on ClaimsTokenType to the SAML 1.1 or SAML 2.0 validator, and
 * any other type yields no identities. AuthenticateIIdentity goes the other way: it recovers token
 * XML from an identity's bootstrap context, writing the parsed token back out when no raw string
 * is kept, and tells the SAML version from the root element's namespace.
 */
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
        /// <summary>
        /// Compared with the namespace of the token's root element to tell SAML 2.0 from SAML 1.1.
        /// </summary>
        private const string Saml2Namespace = "urn:oasis:names:tc:SAML:2.0:assertion";

        /// <summary>
        /// The SAML token handlers, in a class of their own: a runtime without them (Mono) still
        /// loads SecurityClaims and runs the members that do not write or validate a token.
        /// </summary>
        private static class Handlers
        {
            /// <summary>
            /// Passed into the SAML 1.1 handler's constructor; the SAML 2.0 handler uses its
            /// defaults.
            /// </summary>
            internal static SamlSecurityTokenRequirement _tokenRequirement = new SamlSecurityTokenRequirement();

            internal static SamlSecurityTokenHandler _tokenHandler =
                new SamlSecurityTokenHandler(_tokenRequirement);

            internal static Saml2SecurityTokenHandler _token2Handler = new Saml2SecurityTokenHandler();
        }


        /// <summary>
        /// The token the identity was issued with, from its bootstrap context, else the token xml
        /// stored for its user; tokenType is set to the type of that token. Null when there is none.
        /// </summary>
        public string AuthenticateIIdentity(IIdentity identity, ref ClaimsTokenType tokenType, string tokenXml)
        {
            // Fallback order is the bootstrap context's raw token string, then its parsed token
            // written back to XML, then the caller's tokenXml; ClaimsResolver sets this context on
            // the first identity it validates.
            var bootstrapContext = (identity as ClaimsIdentity)?.BootstrapContext as BootstrapContext;
            string token = bootstrapContext?.Token;
            if (String.IsNullOrEmpty(token) && bootstrapContext?.SecurityToken != null)
                token = WriteToken(bootstrapContext.SecurityToken);
            if (String.IsNullOrEmpty(token))
                token = tokenXml;
            if (String.IsNullOrEmpty(token))
                return null;

            // A SAML 2.0 assertion is what the SAML2 handler reads; anything else is taken as SAML 1.1.
            using (var reader = XmlReader.Create(new StringReader(token)))
            {
                // Skips any declaration, comments and whitespace so NamespaceURI is that of the
                // root element.
                reader.MoveToContent();
                // tokenType is assigned only when a token is found; on a null return the caller's
                // value is left unchanged.
                tokenType = reader.NamespaceURI == Saml2Namespace ? ClaimsTokenType.SAML2 : ClaimsTokenType.SAML11;
            }
            return token;
        }

        private static string WriteToken(SecurityToken securityToken)
        {
            // A Saml2SecurityToken goes to the SAML2 handler, and any other token goes to the SAML
            // 1.1 handler.
            var handler = securityToken is Saml2SecurityToken ? (SecurityTokenHandler)Handlers._token2Handler : Handlers._tokenHandler;
            var builder = new StringBuilder();
            // Omitting the declaration leaves only the token element in the string, the same shape
            // as token XML passed in directly.
            using (var writer = XmlWriter.Create(builder, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                handler.WriteToken(writer, securityToken);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Returns the identities as object; for a token type other than SAML11 or SAML2 the result
        /// is null.
        /// </summary>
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

        /// <summary>
        /// Replaces the current thread's principal with one holding every validated identity,
        /// including the first one, which carries the bootstrap context.
        /// </summary>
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

        /// <summary>
        /// identity must be a ClaimsIdentity; it is wrapped as a one-element collection for the
        /// resolver.
        /// </summary>
        public string ResolveClaimsToUserFullyQualifiedName(IIdentity identity, object claimTypeMappings)
        {
            return
                ClaimsResolver.ResolveClaimsToUserFullyQualifiedName(new ReadOnlyCollection<ClaimsIdentity>(new List<ClaimsIdentity>() {(ClaimsIdentity) identity}),
                (List<ClaimTypeMapping>)claimTypeMappings);
        }

        /// <summary>
        /// Validates and resolves in one call, and repeating the same token XML reuses
        /// ClaimsResolver's cache until the token's ValidTo; other token types return null.
        /// </summary>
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
