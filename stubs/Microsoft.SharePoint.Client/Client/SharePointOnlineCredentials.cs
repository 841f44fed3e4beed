// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System;
using System.Net;
using System.Security;
using System.Threading.Tasks;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// A SharePoint Online account's sign-in. The sign-in service is not rebuilt here: signing in
    /// is refused.
    /// </summary>
    public class SharePointOnlineCredentials : ICredentials
    {
        public SharePointOnlineCredentials(string username, SecureString password)
        {
            UserName = username;
        }

        public string UserName { get; }

        public NetworkCredential GetCredential(Uri uri, string authType) => null;

        public Task<SharePointOnlineAuthenticationResult> AuthenticateAsync(Uri url, bool alwaysThrowOnFailure)
        {
            throw new NotSupportedException("SharePoint Online sign-in is not available here.");
        }
    }
}
