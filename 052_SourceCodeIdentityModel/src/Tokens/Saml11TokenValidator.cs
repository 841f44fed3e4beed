/*
 * Handles SAML 1.1 tokens and owns the settings shared with the SAML 2 validator: one handler
 * configuration whose issuer name registry is built from a static list of issuing authorities.
 * Validation merges the caller's issuers into that list, then reads and validates the XML token,
 * all under _issuersLock. It then stores the original string as the first identity's bootstrap
 * context.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IdentityModel.Selectors;
using System.IdentityModel.Tokens;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.IdentityModel.Models;
using SourceCode.Security.Claims;
using System.Text;
using System.Diagnostics;

namespace SourceCode.IdentityModel.Tokens
{
    sealed class Saml11TokenValidator : ITokenValidator
    {
        /// <summary>
        /// Name given to the single issuing authority that CombineIssuers creates and fills.
        /// </summary>
        public const String K2Issuers = "K2Issuers";

        static SamlSecurityTokenHandler _samlSecurityTokenHandler;
        static List<IssuingAuthority> _issuingAuthorities;
        /// <summary>
        /// Internal so the SAML 2 validator can take the same lock; it guards the shared issuer
        /// list while the list is changed and used.
        /// </summary>
        internal static readonly Object _issuersLock = new Object();
        /// <summary>
        /// The handlers capture the object held here when they are built, so assigning a new
        /// configuration later does not change handlers that already exist.
        /// </summary>
        public static SecurityTokenHandlerConfiguration SamlSecurityTokenHandlerConfiguration { get; set; }

        public ClaimsTokenType ClaimsTokenType
        {
            get
            {
                return ClaimsTokenType.SAML11;
            }
        }

        static Saml11TokenValidator()
        {
            _samlSecurityTokenHandler = null;
            _issuingAuthorities = new List<IssuingAuthority>();

            // Audience checks are turned off and the certificate validator performs no checks; the
            // ValidatingIssuerNameRegistry built from _issuingAuthorities decides which issuers
            // are accepted.
            SamlSecurityTokenHandlerConfiguration = new SecurityTokenHandlerConfiguration
            {
                AudienceRestriction = new AudienceRestriction(AudienceUriMode.Never),
                CertificateValidator = X509CertificateValidator.None,
                IssuerNameRegistry = new ValidatingIssuerNameRegistry(_issuingAuthorities)
            };

            _samlSecurityTokenHandler = new SamlSecurityTokenHandler(new SamlSecurityTokenRequirement()) { Configuration = SamlSecurityTokenHandlerConfiguration };
        }

        internal Saml11TokenValidator()
        {
        }

        public Boolean CanReadToken(String tokenString)
        {
            if (String.IsNullOrWhiteSpace(tokenString))
                throw new ArgumentNullException("tokenString");

            // Only text that starts with '<' after trimming is parsed, so a compact JWT returns
            // false without parsing. The reader has no XmlResolver, so probing does not fetch
            // external resources.
            if (tokenString.Trim().StartsWith("<"))
            {
                using (var textReader = new StringReader(tokenString))
                using (var xmlReader = new XmlTextReader(textReader) { XmlResolver = null })
                {
                    if (_samlSecurityTokenHandler.CanReadToken(xmlReader))
                        return true;
                }
            }
            else
            {
                Trace.TraceInformation("");
            }

            return false;
        }

        public Boolean CanReadToken(SecurityToken securityToken)
        {
            if (securityToken is SamlSecurityToken)
                return true;

            return false;
        }

        public SecurityToken ReadToken(String tokenString)
        {
            using (var textReader = new StringReader(tokenString))
            using (var xmlReader = XmlReader.Create(textReader))
            {
                return _samlSecurityTokenHandler.ReadToken(xmlReader);
            }
        }

        public String WriteTokenString(SecurityToken securityToken)
        {
            var serializedTokenBuilder = new StringBuilder();

            if (securityToken != null)
            {
                // The writer must be disposed before ToString so its buffered output reaches the
                // builder; a null token yields an empty string.
                using (var xmlWriter = XmlWriter.Create(serializedTokenBuilder, new XmlWriterSettings { OmitXmlDeclaration = true }))
                {
                    _samlSecurityTokenHandler.WriteToken(xmlWriter, securityToken);
                }
            }

            return serializedTokenBuilder.ToString();
        }

        public Task<ValidatedTokenContext> ValidateToken(String tokenString, Object issuers, Boolean validateAudience = true)
        {
            SecurityToken validatedToken;
            System.Collections.ObjectModel.ReadOnlyCollection<System.Security.Claims.ClaimsIdentity> claimsIdentity;
            lock (_issuersLock)
            {
                // A null issuers argument passes the cast and is rejected by CombineIssuers; any
                // other wrong type fails the cast with InvalidCastException.
                CombineIssuers((IEnumerable<Issuer>)issuers);
                validatedToken = ReadToken(tokenString);
                claimsIdentity = _samlSecurityTokenHandler.ValidateToken(validatedToken);
            }
            // Stores the raw string so TokenValidator.GetTokenContext can later rebuild the token
            // from the identity.
            claimsIdentity[0].BootstrapContext = new BootstrapContext(tokenString);
            var claimsPrincipal = new System.Security.Claims.ClaimsPrincipal(claimsIdentity);
            return Task.FromResult(new ValidatedTokenContext { ClaimsPrincipal = claimsPrincipal, Token = validatedToken, TokenString = tokenString, TokenType = this.ClaimsTokenType });
        }

        /// <summary>
        /// Add issuers
        /// </summary>
        public static void CombineIssuers(IEnumerable<Issuer> issuers)
        {
            if (issuers == null)
                throw new ArgumentNullException("issuers", Properties.Resources.exTrustedIssuersConfigNotExist);

            // Always works on the first authority, creating it under the K2Issuers name on the
            // first call, so issuers from all calls collect in one authority.
            var issuingAuthority = _issuingAuthorities.FirstOrDefault();

            if (issuingAuthority == null)
                _issuingAuthorities.Add(issuingAuthority = new IssuingAuthority(K2Issuers));

            foreach (var issuer in issuers)
            {
                issuingAuthority.Issuers.Add(issuer.IssuerName);

                foreach (var thumbprint in issuer.Thumbprints)
                {
                    issuingAuthority.Thumbprints.Add(thumbprint);
                }
            }
        }
    }
}
