// Stand-in for Windows Identity Foundation 3.5's claims identity (not served): the claims the web
// designer's connection class reads a name identifier from.
using System.Collections.Generic;
using System.Security.Principal;

namespace Microsoft.IdentityModel.Claims
{
    public interface IClaimsIdentity : IIdentity
    {
        IEnumerable<Claim> Claims { get; }
    }
}
