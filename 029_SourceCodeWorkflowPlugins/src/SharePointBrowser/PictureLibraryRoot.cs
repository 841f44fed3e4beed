/*
 * Provides the "Picture Libraries" grouping node that SiteCollectionRoot adds under each reachable
 * site, sharing that site's SharePoint Browser. It sets a fixed label and image and exposes the
 * Browser through BrowserInstance. Its context menu gets no verbs, and its load step adds no child
 * nodes; Refresh_Click calls the base Refresh.
 */
using System;
using System.Text;
using SourceCode.Workflow.SharePoint.Common;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.SharePoint.SmoWebReference;
using SourceCode.Workflow.Plugins.SharePointBrowser.Resources;

namespace SourceCode.Workflow.Plugins.SharePointBrowser
{
    public class PictureLibraryRoot : ObjectBrowserItem
    {
        private SharePointBrowserPlugin _sharepointPlugin;
        private SourceCode.Workflow.SharePoint.Common.Browser _spBrowser;

        #region "Ctor, Init"
        public PictureLibraryRoot(SharePointBrowserPlugin Plugin, SourceCode.Workflow.SharePoint.Common.Browser Browser)
            : base(Plugin)
        {
            _sharepointPlugin = Plugin;
            _spBrowser = Browser;
            this.Text = Resource.labelPictureLibraries;
            // Only the open image is assigned here; no CollapsedImage is set, unlike
            // PeopleGroupRoot.
            this.Image = new ObjectBrowserImage(global::SourceCode.Workflow.Plugins.Properties.Resources.Picture_Library);
        }

        internal SourceCode.Workflow.SharePoint.Common.Browser BrowserInstance
        {
            get
            {
                return _spBrowser;
            }
        }

        private void Refresh_Click(object sender, EventArgs e)
        {
            this.Refresh();
        }

        #endregion

        #region "ObjectBrowserItem Implementation"
        public override void QueryMenu(QueryMenuEventArgs e)
        {
        }

        /// <summary>
        /// Errors during loading are reported through ShowSharePointError with the plugin's
        /// "infoError" title, not rethrown to the tree.
        /// </summary>
        protected override void OnLoadItems()
        {
            try
            {
                if (this.Items.Count <= 0)
                {
                }
            }
            catch (Exception ex)
            {
                BrowserHelper.ShowSharePointError(_sharepointPlugin.WindowHandle, _sharepointPlugin.Resources.GetString("infoError"), ex.Message.ToString());			
            }
        }
        #endregion
    }
}
