/*
 * Holds a token string, an untyped token object and a claims identity together.
 */
using System.Security.Claims;

namespace SourceCode.Security.Claims
{
    public class UnifiedTokenContext
    {
        public string OriginalToken { set; get; }
        public ClaimsIdentity Identity { set; get; }
        public object Token { set; get; }
    }
}
