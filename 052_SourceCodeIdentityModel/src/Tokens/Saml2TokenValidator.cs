/*
 * Handles SAML 2 tokens the same way the SAML 1.1 validator handles its format. It reuses that
 * validator's handler configuration, issuer list and lock, so issuers registered through either
 * validator are trusted by both handlers.
 */
using System;
using System.IO;
using System.IdentityModel.Tokens;
using System.Threading.Tasks;
using System.Xml;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.IdentityModel.Models;
using SourceCode.Security.Claims;
using System.Collections.Generic;
using System.Text;

namespace SourceCode.IdentityModel.Tokens
{
    sealed class Saml2TokenValidator : ITokenValidator
    {
        static Saml2SecurityTokenHandler _saml2SecurityTokenHandler;
        static List<IssuingAuthority> _issuingAuthorities;

        public ClaimsTokenType ClaimsTokenType
        {
            get
            {
                return ClaimsTokenType.SAML2;
            }
        }

        static Saml2TokenValidator()
        {
            _saml2SecurityTokenHandler = null;
            _issuingAuthorities = new List<IssuingAuthority>();
            // Reading the SAML 1.1 configuration property runs that class's static constructor
            // first if it has not yet run, so the configuration is already built here.
            _saml2SecurityTokenHandler = new Saml2SecurityTokenHandler { Configuration = Saml11TokenValidator.SamlSecurityTokenHandlerConfiguration };
        }

        public Boolean CanReadToken(String tokenString)
        {
            if (String.IsNullOrWhiteSpace(tokenString))
                throw new ArgumentNullException("tokenString");

            // Text that does not start with '<' after trimming returns false without parsing, and
            // a blank string throws before that; probing resolves no external XML resources
            // because XmlResolver is null.
            if (tokenString.Trim().StartsWith("<"))
            {
                using (var textReader = new StringReader(tokenString))
                using (var xmlReader = new XmlTextReader(textReader) { XmlResolver = null })
                {
                    if (_saml2SecurityTokenHandler.CanReadToken(xmlReader))
                        return true;
                }
            }

            return false;
        }

        public Boolean CanReadToken(SecurityToken securityToken)
        {
            if (securityToken is Saml2SecurityToken)
                return true;

            return false;
        }

        public SecurityToken ReadToken(String tokenString)
        {
            using (var textReader = new StringReader(tokenString))
            using (var xmlReader = XmlReader.Create(textReader))
            {
                // No format check comes first; text that is not a SAML 2 assertion makes the
                // reader or handler throw.
                return _saml2SecurityTokenHandler.ReadToken(xmlReader);
            }
        }

        public String WriteTokenString(SecurityToken securityToken)
        {
            var serializedTokenBuilder = new StringBuilder();

            if (securityToken != null)
            {
                // Disposing the writer flushes it into the builder before ToString; the XML
                // declaration is left out, so the text starts at the assertion element.
                using (var xmlWriter = XmlWriter.Create(serializedTokenBuilder, new XmlWriterSettings { OmitXmlDeclaration = true }))
                {
                    _saml2SecurityTokenHandler.WriteToken(xmlWriter, securityToken);
                }
            }

            return serializedTokenBuilder.ToString();
        }

        public Task<ValidatedTokenContext> ValidateToken(String tokenString, Object issuers, Boolean validateAudience = true)
        {
            SecurityToken validatedToken;
            System.Collections.ObjectModel.ReadOnlyCollection<System.Security.Claims.ClaimsIdentity> claimsIdentity;
            // The issuers are shared with the SAML 1.1 validator, so they are combined and read
            // under its lock.
            lock (Saml11TokenValidator._issuersLock)
            {
                // Merging issuers, reading and validating happen under one lock, so no other
                // thread changes the shared issuer list in between; issuers must be an
                // IEnumerable<Issuer> or the cast throws InvalidCastException.
                Saml11TokenValidator.CombineIssuers((IEnumerable<Issuer>)issuers);
                validatedToken = ReadToken(tokenString);
                claimsIdentity = _saml2SecurityTokenHandler.ValidateToken(validatedToken);
            }
            // The original string becomes the first identity's bootstrap context; all the work is
            // synchronous and is returned as a completed task.
            claimsIdentity[0].BootstrapContext = new BootstrapContext(tokenString);
            var claimsPrincipal = new System.Security.Claims.ClaimsPrincipal(claimsIdentity);
            return Task.FromResult(new ValidatedTokenContext { ClaimsPrincipal = claimsPrincipal, Token = validatedToken, TokenString = tokenString, TokenType = this.ClaimsTokenType });
        }
    }
}
