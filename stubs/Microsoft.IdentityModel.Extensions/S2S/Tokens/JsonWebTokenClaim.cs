// Stand-in for SharePoint's server-to-server token library (not served): one claim of a JSON web token.
namespace Microsoft.IdentityModel.S2S.Tokens
{
    public class JsonWebTokenClaim
    {
        public JsonWebTokenClaim(string claimType, string value)
        {
            ClaimType = claimType;
            Value = value;
        }

        public string ClaimType { get; private set; }

        public string Value { get; private set; }
    }
}
