using System.Security.Claims;
namespace SourceCode.IdentityModel.Models
{
    /// <summary>
    /// Validated token context
    /// </summary>
    public class ValidatedTokenContext : TokenContext
    {
        /// <summary>
        /// Claims principal
        /// </summary>
        public ClaimsPrincipal ClaimsPrincipal { get; internal set; }
    }
}
