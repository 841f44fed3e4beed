/*
 * Declares turning an IIdentity or XML claims token into a user name, validated token or thread
 * principal; most calls pair a ClaimsTokenType with the token XML.
 */
using System.Security.Principal;

namespace SourceCode.Hosting.Server.Interfaces
{
    /// <summary>
    /// Interface for new ClaimsAuthenticationManager
    /// </summary>
    public interface ISecurityClaims
    {
        /// <summary>
        /// tokenType is passed by ref, so the implementation can hand a different token type back
        /// to the caller.
        /// </summary>
        string AuthenticateIIdentity(IIdentity identity, ref SourceCode.Hosting.Server.Interfaces.ClaimsTokenType tokenType, string tokenXml);
        object ValidateSamlToken(SourceCode.Hosting.Server.Interfaces.ClaimsTokenType tokenType, string tokenXml, object issuers);
        void SetThreadPrincipal(SourceCode.Hosting.Server.Interfaces.ClaimsTokenType tokenType, string tokenXml, object issuers);
        string ResolveClaimsToUserFullyQualifiedName(SourceCode.Hosting.Server.Interfaces.ClaimsTokenType tokenType, string tokenXml, object issuers, object claimTypeMappings);
        string ResolveClaimsToUserFullyQualifiedName(IIdentity identity, object claimTypeMappings);
    }
}
