// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System;
using System.Security.Principal;

namespace Microsoft.SharePoint.Administration.Claims
{
    /// <summary>
    /// Encodes claims as login names and decodes them again, in SharePoint's form:
    /// "i:0#.w|domain\user" is an identity claim ('i', or 'c' for other claims), of the user logon
    /// name type ('#'), a string ('.'), from Windows ('w'), with the value after the bar; trusted and
    /// forms providers put their identifier between two bars ("i:05.t|adfs|user@host").
    /// </summary>
    public class SPClaimProviderManager
    {
        private const string UserLogonName = "http://schemas.microsoft.com/sharepoint/2009/08/claims/userlogonname";
        private const string StringType = "http://www.w3.org/2001/XMLSchema#string";
        private static readonly string[] ClaimTypes =
        {
            UserLogonName, "#",
            "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress", "5",
            "http://schemas.microsoft.com/ws/2008/06/identity/claims/groupsid", "+",
            "http://schemas.microsoft.com/ws/2008/06/identity/claims/role", "-",
            "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/upn", "e"
        };
        private static readonly string IssuerChars = "?wtfs";

        private static readonly SPClaimProviderManager _local = new SPClaimProviderManager();

        public static SPClaimProviderManager Local
        {
            get { return _local; }
        }

        public static bool IsEncodedClaim(string value)
        {
            return value != null && value.Length > 7 && (value[0] == 'i' || value[0] == 'c') && value[1] == ':' && value[2] == '0'
                && value[4] == '.' && IssuerChars.IndexOf(value[5]) > 0 && value[6] == '|';
        }

        public string EncodeClaim(SPClaim claim)
        {
            string typeChar = null;
            for (int i = 0; i < ClaimTypes.Length; i += 2)
            {
                if (ClaimTypes[i] == claim.ClaimType)
                    typeChar = ClaimTypes[i + 1];
            }
            if (typeChar == null)
                throw new ArgumentException("Claim type not registered: " + claim.ClaimType);
            SPOriginalIssuerType issuerType = SPOriginalIssuers.GetIssuerType(claim.OriginalIssuer);
            if (issuerType == SPOriginalIssuerType.Unknown)
                throw new ArgumentException("Unknown original issuer: " + claim.OriginalIssuer);
            string prefix = (typeChar == "+" || typeChar == "-") ? "c" : "i";
            string identifier = SPOriginalIssuers.GetIssuerIdentifier(claim.OriginalIssuer);
            return prefix + ":0" + typeChar + "." + IssuerChars[(int)issuerType] + "|" + (identifier == null ? "" : identifier + "|") + claim.Value;
        }

        public SPClaim DecodeClaim(string encodedClaim)
        {
            if (!IsEncodedClaim(encodedClaim))
                throw new ArgumentException("Not an encoded claim: " + encodedClaim);
            string claimType = null;
            for (int i = 0; i < ClaimTypes.Length; i += 2)
            {
                if (ClaimTypes[i + 1][0] == encodedClaim[3])
                    claimType = ClaimTypes[i];
            }
            SPOriginalIssuerType issuerType = (SPOriginalIssuerType)IssuerChars.IndexOf(encodedClaim[5]);
            string rest = encodedClaim.Substring(7);
            string identifier = null;
            if (issuerType == SPOriginalIssuerType.TrustedProvider || issuerType == SPOriginalIssuerType.Forms)
            {
                int bar = rest.IndexOf('|');
                identifier = rest.Substring(0, bar);
                rest = rest.Substring(bar + 1);
            }
            return new SPClaim(claimType, rest, StringType, SPOriginalIssuers.Format(issuerType, identifier));
        }

        public string GetUserIdentifierEncodedClaim(IIdentity identity)
        {
            // The identity is always encoded as a Windows user logon name claim ("i:0#.w|" plus
            // its name) in this stub, whatever kind of identity it is; SharePoint encodes a claims
            // identity by its own identifier claim instead.
            return EncodeClaim(new SPClaim(UserLogonName, identity.Name, StringType, "Windows"));
        }

        public SPClaim ConvertSPUserToClaim(SPUser user)
        {
            // The login name is always wrapped as a Windows user logon name claim in this stub,
            // even when it is already an encoded claim such as "i:05.t|adfs|user@host"; SharePoint
            // decodes such a name into its own claim.
            return new SPClaim(UserLogonName, user.LoginName, StringType, "Windows");
        }
    }
}
