using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration.Claims;

namespace SourceCode.SharePoint.WebServices.K2SPObjects
{
    /// <summary>
    /// The claim behind a claims login: its type, issuer, value and value type.
    /// </summary>
    [Serializable]
    public class K2SPClaimInfo
    {
        public K2SPClaimInfo()
        {
        }

        public K2SPClaimInfo(string claimType, string originalIssuer, string value, string valueType)
        {
            ClaimType = claimType;
            OriginalIssuer = originalIssuer;
            Value = value;
            ValueType = valueType;
        }

        public string ClaimType { get; set; }
        public string OriginalIssuer { get; set; }
        public string Value { get; set; }
        public string ValueType { get; set; }

        /// <summary>
        /// Null for a login that is not an encoded claim.
        /// </summary>
        public static K2SPClaimInfo CreateObject(SPUser user)
        {
            if (!SPClaimProviderManager.IsEncodedClaim(user.LoginName))
                return null;
            SPClaim claim = SPClaimProviderManager.Local.DecodeClaim(user.LoginName);
            return new K2SPClaimInfo(claim.ClaimType, claim.OriginalIssuer, claim.Value, claim.ValueType);
        }
    }
}
