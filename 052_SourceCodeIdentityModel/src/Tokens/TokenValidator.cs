/*
 * Keeps one instance of each token validator and chooses among them, either by probing a string or
 * token for the first validator that can read it, or by token type through Load. The
 * GetTokenContext overloads turn a claims identity's bootstrap context, a raw string, or a
 * SecurityToken into a TokenContext holding the token, its serialized text and its type.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens;
using System.Linq;
using System.Security.Claims;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.IdentityModel.Models;
using System.Globalization;

namespace SourceCode.IdentityModel.Tokens
{
    public static class TokenValidator
    {
        static List<ITokenValidator> _tokenValidators;

        static TokenValidator()
        {
            // Order matters because the first validator whose CanReadToken returns true wins; JWT
            // is tried before the SAML validators, whose string probes throw ArgumentNullException
            // for a blank string.
            _tokenValidators = new List<ITokenValidator>
            {
                new JwtTokenValidator(),
                new Saml11TokenValidator(),
                new Saml2TokenValidator()
            };
        }

        /// <summary>
        /// Build trust context for specific token type
        /// </summary>
        public static TokenContext GetTokenContext(ClaimsIdentity claimsIdentity)
        {
            if (claimsIdentity == null)
                throw new ArgumentNullException("claimsIdentity");

            if (claimsIdentity.BootstrapContext == null)
                throw new ArgumentNullException("BootstrapContext");

            var bootstrapContext = claimsIdentity.BootstrapContext as BootstrapContext;

            if (String.IsNullOrWhiteSpace(bootstrapContext.Token) && bootstrapContext.SecurityToken == null)
                throw new ArgumentException(Properties.Resources.exBootstrapContextCannotBeEmtpy);

            try
            {
                // The string is preferred when it is non-empty; only a null or empty string falls
                // back to SecurityToken, so a whitespace-only string paired with a token still
                // takes the string path.
                return String.IsNullOrEmpty(bootstrapContext.Token) ? GetTokenContext(bootstrapContext.SecurityToken) : GetTokenContext(bootstrapContext.Token);
            }
            catch (Exception error)
            {
                // The failure is traced with the UTC time, the identity name and the error message
                // in a fixed en-US format, then rethrown unchanged with its original stack.
                System.Diagnostics.Trace.Write(String.Format(new CultureInfo("en-US"), Properties.Resources.exReadTokenError, DateTime.UtcNow, claimsIdentity.Name, error.Message), "SourceCode.IdentityModel.TokenValidator");
                throw;
            }
        }

        /// <summary>
        /// Build trust context for specific token type
        /// </summary>
        public static TokenContext GetTokenContext(String tokenString)
        {
            var tokenValidator = _tokenValidators.FirstOrDefault(tv => tv.CanReadToken(tokenString));
            
            if (tokenValidator == null)
                throw new Exception(Properties.Resources.exUnableToLoadValidator);

            var token = tokenValidator.ReadToken(tokenString);

            // TokenString comes from WriteTokenString rather than the input: for JWT it is the raw
            // text, while for SAML the token is reserialized without an XML declaration.
            return new TokenContext
            {
                Token = token,
                TokenString = tokenValidator.WriteTokenString(token),
                TokenType = tokenValidator.ClaimsTokenType
            };
        }

        /// <summary>
        /// Build trust context for specific token type
        /// </summary>
        public static TokenContext GetTokenContext(SecurityToken securityToken)
        {
            if (securityToken == null)
                throw new ArgumentNullException("securityToken");

            var tokenValidator = _tokenValidators.FirstOrDefault(tv => tv.CanReadToken(securityToken));

            if (tokenValidator == null)
                throw new Exception(Properties.Resources.exUnableToLoadValidator);

            return new TokenContext
            {
                Token = securityToken,
                TokenString = tokenValidator.WriteTokenString(securityToken),
                TokenType = tokenValidator.ClaimsTokenType
            };
        }

        public static ITokenValidator Load(ClaimsTokenType tokenType)
        {
            // None is rejected outright; any other type without a registered validator throws
            // ArgumentException.
            if (tokenType.Equals(ClaimsTokenType.None))
                throw new ArgumentOutOfRangeException("tokenType");

            var tokenValidator = _tokenValidators.FirstOrDefault(tv => tv.ClaimsTokenType.Equals(tokenType));

            if (tokenValidator == null)
                throw new ArgumentException(Properties.Resources.exUnableToLoadValidator);

            return tokenValidator;
        }
    }
}
