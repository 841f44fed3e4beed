/*
 * Defines the contract each token format implements, so a caller can probe a token string or
 * object for a matching format, convert between string and SecurityToken forms, and validate a
 * string into a ValidatedTokenContext.
 */
using System;
using System.IdentityModel.Tokens;
using System.Threading.Tasks;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.IdentityModel.Models;
using SourceCode.Security.OAuth;
using SourceCode.Security.Claims;

namespace SourceCode.IdentityModel.Tokens
{
    /// <summary>
    /// Token validation interface
    /// </summary>
    public interface ITokenValidator
    {
        /// <summary>
        /// Identifies the format a validator handles; TokenValidator.Load looks validators up by
        /// comparing against this value.
        /// </summary>
        ClaimsTokenType ClaimsTokenType { get; }

        /// <summary>
        /// Gets a value indicating whether the type of token can be read. 
        /// </summary>
        /// <param name="tokenString">String containing a token.</param>
        Boolean CanReadToken(string tokenString);

        /// <summary>
        /// Gets a value indicating whether the type of token can be read. 
        /// </summary>
        /// <param name="token">The token to inspect.</param>
        Boolean CanReadToken(SecurityToken token);
        
        /// <summary>
        /// Deserializes a token string into a SecurityToken.
        /// </summary>
        SecurityToken ReadToken(String tokenString);

        /// <summary>
        /// Serializes a SecurityToken to string.
        /// </summary>
        /// <param name="securityToken">Token to be serialized</param>
        String WriteTokenString(SecurityToken securityToken);

        /// <summary>
        /// The implementations shown cast issuersOrResources to their own expected type and throw
        /// InvalidCastException when it does not match.
        /// </summary>
        Task<ValidatedTokenContext> ValidateToken(String tokenString, Object issuersOrResources, Boolean validateAudience = true);
    }
}
