// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
namespace Microsoft.SharePoint.Administration.Claims
{
    /// <summary>
    /// One claim: its type, value, value type and the issuer that vouches for it.
    /// </summary>
    public class SPClaim
    {
        public SPClaim(string claimType, string value, string valueType, string originalIssuer)
        {
            ClaimType = claimType;
            Value = value;
            ValueType = valueType;
            OriginalIssuer = originalIssuer;
        }

        public string ClaimType { get; private set; }

        public string Value { get; private set; }

        public string ValueType { get; private set; }

        public string OriginalIssuer { get; private set; }
    }
}
