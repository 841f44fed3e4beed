/*
 * Handles JSON Web Tokens through one shared JwtSecurityTokenHandler: it probes and reads compact
 * token strings, returns a token's raw text, and validates a string against parameters built from
 * a list of OAuth resources.
 */
using System;
using System.IdentityModel.Tokens;
using System.Threading;
using System.Threading.Tasks;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.IdentityModel.Models;
using SourceCode.Security.OAuth;
using System.Collections.Generic;

namespace SourceCode.IdentityModel.Tokens
{
    sealed class JwtTokenValidator : ITokenValidator
    {
        public ClaimsTokenType ClaimsTokenType
        {
            get
            {
                return ClaimsTokenType.JWT;
            }
        }

        /// <summary>
        /// Created once in the static constructor and shared by every instance and every call.
        /// </summary>
        static JwtSecurityTokenHandler _jwtSecurityTokenHandler;

        static JwtTokenValidator()
        {
            _jwtSecurityTokenHandler = new JwtSecurityTokenHandler();
        }

        public Boolean CanReadToken(String tokenString)
        {
            if (_jwtSecurityTokenHandler.CanReadToken(tokenString))
                return true;

            return false;
        }

        public Boolean CanReadToken(SecurityToken token)
        {
            if (token is JwtSecurityToken)
                return true;

            return false;
        }

        public SecurityToken ReadToken(String tokenString)
        {
            return (JwtSecurityToken)_jwtSecurityTokenHandler.ReadToken(tokenString);
        }

        public String WriteTokenString(SecurityToken securityToken)
        {
            // Returns the compact text the token was read from rather than re-encoding it; a token
            // that is not a JwtSecurityToken throws InvalidCastException.
            return ((JwtSecurityToken)securityToken).RawData;
        }

        public async Task<ValidatedTokenContext> ValidateToken(String tokenString, Object resources, Boolean validateAudience = true)
        {
            if (resources is List<OAuthResource>)
            {
                SecurityToken validatedToken = null;
                // The parameters are rebuilt on every call, so each validation retrieves the
                // metadata of every resource again before the handler checks signature, issuer,
                // audience and lifetime.
                var tokenValidationResult = await JwtTokenValidation.GetTokenValidationParametersAsync((List<OAuthResource>)resources, default(CancellationToken));
                // The handler throws when any check fails, so a returned context always holds a
                // validated principal.
                var claimsPrincipal = _jwtSecurityTokenHandler.ValidateToken(tokenString, tokenValidationResult, out validatedToken);
                return new ValidatedTokenContext { ClaimsPrincipal = claimsPrincipal, Token = validatedToken, TokenString = tokenString, TokenType = ClaimsTokenType.JWT };
            }
            
            // Any argument that is not a List<OAuthResource>, including null, ends up here.
            throw new InvalidCastException("resources");
        }
    }
}
