// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System;

namespace Microsoft.SharePoint.Administration.Claims
{
    /// <summary>
    /// Reads and writes an original issuer's name: its kind, then a colon and the provider's
    /// identifier for trusted and forms providers ("TrustedProvider:adfs", "Windows").
    /// </summary>
    public static class SPOriginalIssuers
    {
        public static string Format(SPOriginalIssuerType issuerType, string issuerIdentifier)
        {
            return (issuerType == SPOriginalIssuerType.TrustedProvider || issuerType == SPOriginalIssuerType.Forms)
                ? issuerType + ":" + issuerIdentifier
                : issuerType.ToString();
        }

        public static SPOriginalIssuerType GetIssuerType(string originalIssuer)
        {
            string kind = originalIssuer.Split(':')[0];
            foreach (SPOriginalIssuerType type in Enum.GetValues(typeof(SPOriginalIssuerType)))
            {
                if (string.Equals(type.ToString(), kind, StringComparison.OrdinalIgnoreCase))
                    return type;
            }
            return SPOriginalIssuerType.Unknown;
        }

        public static string GetIssuerIdentifier(string originalIssuer)
        {
            int colon = originalIssuer.IndexOf(':');
            return colon < 0 ? null : originalIssuer.Substring(colon + 1);
        }
    }
}
