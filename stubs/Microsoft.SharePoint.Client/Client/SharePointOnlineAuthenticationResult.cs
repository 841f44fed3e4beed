// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System.Net;

namespace Microsoft.SharePoint.Client
{
    /// <summary>What a SharePoint Online sign-in leaves: the cookies that carry it.</summary>
    public class SharePointOnlineAuthenticationResult
    {
        public CookieContainer CookieContainer { get; set; }
    }
}
