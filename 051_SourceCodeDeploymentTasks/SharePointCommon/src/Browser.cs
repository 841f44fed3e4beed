using System.Net;

namespace SourceCode.Workflow.SharePoint.Common
{
    /// <summary>
    /// A SharePoint site to browse, with the credentials it is browsed with.
    /// </summary>
    public class Browser
    {
        public Browser(string siteURL)
        {
            SiteURL = siteURL;
        }

        public string SiteURL { get; private set; }

        public CredentialCache CredCache { get; set; }
    }
}
