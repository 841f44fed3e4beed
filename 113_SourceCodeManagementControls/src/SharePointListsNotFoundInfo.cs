/*
 * Info item for a site with no lists found; it reuses the site's reference and keeps the site.
 */
using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
    public class SharePointListsNotFoundInfo : SharePointInfo
    {
        public SharePointListsNotFoundInfo(SharePointSiteInfo siteInfo)
            : base(siteInfo.Reference)
        {
            SiteInfo = siteInfo;
        }

        public SharePointSiteInfo SiteInfo
        {
            get; private set;
        }
    }
}
