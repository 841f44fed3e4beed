using System;

namespace SourceCode.Security.Claims
{
    /// <summary>
    /// One claim of a token as it is logged when the token's claims cannot be resolved to a user.
    /// </summary>
    [Serializable]
    public class ClaimData
    {
        public string Issuer { get; set; }
        public string OriginalIssuer { get; set; }
        public string ClaimType { get; set; }
        public string Value { get; set; }

        public ClaimData()
        {
        }

        public ClaimData(string issuer, string originalIssuer, string claimType, string value)
        {
            this.Issuer = issuer;
            this.OriginalIssuer = originalIssuer;
            this.ClaimType = claimType;
            this.Value = value;
        }
    }
}
