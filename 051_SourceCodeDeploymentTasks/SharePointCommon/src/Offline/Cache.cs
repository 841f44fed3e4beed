using System.Collections.Generic;
using SourceCode.SharePoint.WebServices;

namespace SourceCode.Workflow.SharePoint.Offline
{
    /// <summary>
    /// Whether a SharePoint site is worked with online or offline; a site taken offline is kept
    /// (by its URL) until it is taken online again, for every cache of that site.
    /// </summary>
    public class Cache
    {
        private static readonly Dictionary<string, K2SPSite> OfflineSites = new Dictionary<string, K2SPSite>(System.StringComparer.OrdinalIgnoreCase);

        public Cache(string siteURL)
        {
            SiteURL = siteURL;
        }

        public string SiteURL { get; private set; }

        public bool IsOnline()
        {
            lock (OfflineSites)
                return !OfflineSites.ContainsKey(SiteURL);
        }

        public void TakeSiteOffline(K2SPSite site)
        {
            lock (OfflineSites)
                OfflineSites[SiteURL] = site;
        }

        public void TakeSiteOnline(K2SPSite site)
        {
            lock (OfflineSites)
                OfflineSites.Remove(SiteURL);
        }
    }
}
