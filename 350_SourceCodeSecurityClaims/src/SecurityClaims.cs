/*
 * Exposes ClaimsResolver through the ISecurityClaims interface, whose issuer and mapping
 * parameters arrive as object and are cast to lists here. Each method picks the SAML 1.1 or SAML
 * 2.0 path from ClaimsTokenType and hands validation and name resolution to ClaimsResolver. Token
 * expiry instead reads the token with the handlers from the federated authentication
 * configuration.
 */
using System;
using System.Collections.Generic;
using SourceCode.Hosting.Server.Interfaces;
using Microsoft.IdentityModel.Tokens;
using Microsoft.IdentityModel.Tokens.Saml11;
using Microsoft.IdentityModel.Web;
using System.IdentityModel.Tokens;
using System.IO;
using System.Security.Principal;
using Microsoft.IdentityModel.Tokens.Saml2;
using System.Xml;
using Microsoft.IdentityModel.Claims;
using System.Threading;

namespace SourceCode.Security.Claims
{
    public class SecurityClaims : ISecurityClaims
    {
        private static SamlSecurityTokenRequirement _tokenRequirement;
        private static Saml11SecurityTokenHandler _tokenHandler;
        private static Saml2SecurityTokenHandler _token2Handler;

        static SecurityClaims()
        {
            _tokenRequirement = new SamlSecurityTokenRequirement();
            _tokenHandler = new Saml11SecurityTokenHandler(_tokenRequirement);
            _token2Handler = new Saml2SecurityTokenHandler();
        }

        /// <summary>
        /// Any token type other than Xml11 or Xml20 returns null. The direct cast throws
        /// InvalidCastException when issuers is not a List&lt;Issuer&gt;.
        /// </summary>
        public object ValidateToken(ClaimsTokenType tokenType, string tokenXml, object issuers)
        {
            ClaimsIdentityCollection identity = null;

            if (tokenType == ClaimsTokenType.Xml11)
            {
                identity = ClaimsResolver.ValidateSaml11TokenXml(tokenXml, (List<Issuer>)issuers);
            }
            else if (tokenType == ClaimsTokenType.Xml20)
            {
                identity = ClaimsResolver.ValidateSaml2TokenXml(tokenXml, (List<Issuer>)issuers);
            }

            return identity;
        }

        /// <summary>
        /// Validation errors from ClaimsResolver propagate, and in that case the thread principal
        /// is left unchanged.
        /// </summary>
        public void SetThreadPrincipal(ClaimsTokenType tokenType, string tokenXml, object issuers)
        {
            ClaimsIdentityCollection identity = null;

            if (tokenType == ClaimsTokenType.Xml11)
            {
                identity = ClaimsResolver.ValidateSaml11TokenXml(tokenXml, (List<Issuer>)issuers);
            }
            else if (tokenType == ClaimsTokenType.Xml20)
            {
                identity = ClaimsResolver.ValidateSaml2TokenXml(tokenXml, (List<Issuer>)issuers);
            }

            // Set ClaimsPrincipal
            Thread.CurrentPrincipal = new ClaimsPrincipal(identity);
        }

        public string ResolveClaimsToUserFullyQualifiedName(IIdentity identity, object claimTypeMappings)
        {
            var claimsIdentity = identity as Microsoft.IdentityModel.Claims.ClaimsIdentity;
            // Both a null identity and a non-claims identity end up here, so both are reported as
            // ArgumentNullException.
            if (claimsIdentity == null) throw new ArgumentNullException("identity");

            // The single identity is wrapped in a one-item collection so the resolver's
            // per-identity matching applies; a mappings object of the wrong type becomes null
            // through the as cast.
            return ClaimsResolver.ResolveClaimsToUserFullyQualifiedName(new ClaimsIdentityCollection(new List<IClaimsIdentity>(new[] { claimsIdentity })), claimTypeMappings as List<ClaimTypeMapping>);
        }

        /// <summary>
        /// Returns null for any other token type. Issuers and mappings use as casts here, so a
        /// wrong type becomes null instead of throwing at the cast.
        /// </summary>
        public string ResolveClaimsToUserFullyQualifiedName(ClaimsTokenType tokenType, string tokenXml, object issuers, object claimTypeMappings)
        {
            string fqn = null;

            if (tokenType == ClaimsTokenType.Xml11)
            {
                fqn = ClaimsResolver.ResolveClaimsToUserFullyQualifiedName(ClaimsResolver.ValidateSaml11TokenXml(tokenXml, issuers as List<Issuer>), claimTypeMappings as List<ClaimTypeMapping>);
            }
            else if (tokenType == ClaimsTokenType.Xml20)
            {
                fqn = ClaimsResolver.ResolveClaimsToUserFullyQualifiedName(ClaimsResolver.ValidateSaml2TokenXml(tokenXml, issuers as List<Issuer>), claimTypeMappings as List<ClaimTypeMapping>);
            }

            return fqn;
        }

        public DateTime GetTokenExpiration(ClaimsTokenType tokenType, string tokenString)
        {
            if (string.IsNullOrEmpty(tokenString))
                throw new ArgumentNullException("tokenString");

            DateTime? expires = null;

            if (tokenType == ClaimsTokenType.Xml11 || tokenType == ClaimsTokenType.Xml20)
            {
                using (StringReader sr = new StringReader(tokenString))
                {
                    using (XmlTextReader xtr = new XmlTextReader(sr))
                    {
                        // This reads the token with the configured handler collection; it checks
                        // no issuer list and uses no cache.
                        SecurityToken token = FederatedAuthentication.ServiceConfiguration.SecurityTokenHandlers.ReadToken(xtr);
                        expires = token?.ValidTo.ToUniversalTime();
                    }
                }
            }

            // The result is in UTC; an unsupported token type or a null token yields the current
            // UTC time.
            return expires ?? DateTime.UtcNow;
        }
    }
}
