// Stand-in for Windows Identity Foundation 3.5's claim (not served): its type and value.
namespace Microsoft.IdentityModel.Claims
{
    public class Claim
    {
        public Claim(string claimType, string value)
        {
            ClaimType = claimType;
            Value = value;
        }

        public string ClaimType { get; }

        public string Value { get; }
    }
}
