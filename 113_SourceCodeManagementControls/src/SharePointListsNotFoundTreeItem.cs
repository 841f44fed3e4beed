/*
 * Tree item for a SharePointListsNotFoundInfo, exposing SiteUrl made by concatenating the site's
 * server name and site name with no separator.
 */
namespace SourceCode.Management.Controls
{
    class SharePointListsNotFoundTreeItem : TreeItem
    {
        #region Constructor
        public SharePointListsNotFoundTreeItem(SharePointListsNotFoundInfo info)
            : base(info)
        {
            var site = info.SiteInfo;
            SiteUrl = site.Server.Name + site.Name;
        }

        public string SiteUrl { get; private set; }

        #endregion
    }
}
