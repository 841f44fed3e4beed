namespace SourceCode.SharePoint15.Client.Authentication
{
    using System.Net;

    /// <summary>
    /// Plain stand-in for the sign-in to SharePoint Online, whose sign-in service these machines
    /// cannot reach: it signs no one in, so its cookie container holds no sign-in cookies and no
    /// credentials are valid.
    /// </summary>
    public class MsOnlineClaimsHelper
    {
        public MsOnlineClaimsHelper(string username, string password, string siteUrl)
        {
            CookieContainer = new CookieContainer();
        }

        public CookieContainer CookieContainer { get; }

        public bool IsValidCredentials => false;
    }
}
