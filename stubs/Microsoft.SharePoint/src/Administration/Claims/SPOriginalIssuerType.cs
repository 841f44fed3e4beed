// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
namespace Microsoft.SharePoint.Administration.Claims
{
    /// <summary>
    /// The kinds of issuer a claim comes from.
    /// </summary>
    public enum SPOriginalIssuerType
    {
        Unknown,
        Windows,
        TrustedProvider,
        Forms,
        SecurityTokenService
    }
}
