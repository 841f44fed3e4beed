// Stand-in for Windows Identity Foundation 3.5's signing credentials (not served): hands on to the
// X509 signing credentials of .NET's System.IdentityModel.
using System.Security.Cryptography.X509Certificates;

namespace Microsoft.IdentityModel.SecurityTokenService
{
    public class X509SigningCredentials : System.IdentityModel.Tokens.X509SigningCredentials
    {
        public X509SigningCredentials(X509Certificate2 certificate, string signatureAlgorithm, string digestAlgorithm)
            : base(certificate, signatureAlgorithm, digestAlgorithm)
        {
        }
    }
}
