/*
 * Shows the subsites of a SharePoint site under a "Site workspaces" node. Each load asks the
 * shared Browser for its sub-webs and sorts them by name. It then rebuilds the children as
 * SiteCollectionRoot nodes of type SiteWorkspace, one per sub-web URL, so expanding one of them
 * browses a further level. The context menu carries Add and Refresh verbs.
 */
using System;
using System.Text;
using System.ComponentModel.Design;
using System.Linq;
using SourceCode.Workflow.SharePoint.Common;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.SharePointBrowser.Resources;

namespace SourceCode.Workflow.Plugins.SharePointBrowser
{
    public class SiteCollectionItem : ObjectBrowserItem
    {
        private SharePointBrowserPlugin _SharePointPlugin;
        private ObjectBrowserVerb AddMenuItem;
        private ObjectBrowserVerb RefreshMenuItem;

        private SourceCode.Workflow.SharePoint.Common.Browser _spBrowser = null;

        #region "Ctor, Init"
        public SiteCollectionItem(SharePointBrowserPlugin Plugin, SourceCode.Workflow.SharePoint.Common.Browser Browser) : base(Plugin)
        {
            _SharePointPlugin = Plugin;
            _spBrowser = Browser;
            Text = Resource.labelSiteWorkspaces;
            AllowDrag = false;

            // Set the correct image
            this.Image = new ObjectBrowserImage(global::SourceCode.Workflow.Plugins.Properties.Resources.Site_instance);

            AddMenuItem = new ObjectBrowserVerb(Resource.actionAdd, new EventHandler(Add_Click));
            RefreshMenuItem = new ObjectBrowserVerb(Resource.actionRefresh, new EventHandler(Refresh_Click));
        }

        private void Add_Click(object sender, EventArgs e)
        {
        }

        private void Refresh_Click(object sender, EventArgs e)
        {
            this.Refresh();
        }
        #endregion
        #region "ObjectBrowserItem Implementation"

        /// <summary>
        /// Both verb objects are created once in the constructor and reused on every menu request.
        /// </summary>
        public override void QueryMenu(QueryMenuEventArgs e)
        {
            e.Verbs.Add(AddMenuItem);
            e.Verbs.Add(RefreshMenuItem);
        }

        /// <summary>
        /// Each load replaces the existing subsite nodes with a fresh set.
        /// </summary>
        protected override void OnLoadItems()
        {
            try
            {
                // Sub-webs are fetched and sorted before Clear, so if the call throws, the old
                // children stay in place and only the error is shown.
                SourceCode.SharePoint.WebServices.K2SPWeb[] webs = _spBrowser.GetSubWebs().OrderBy(x => x.Name).ToArray();
                Items.Clear();
                foreach (SourceCode.SharePoint.WebServices.K2SPWeb spweb in webs)
                {
                    // Each child builds its own Browser from the sub-web URL rather than sharing
                    // this node's _spBrowser.
                    Items.Add(new SiteCollectionRoot(_SharePointPlugin, spweb.Url, SPObjectType.SiteWorkspace));
                }
            }
            catch (Exception ex)
            {
                BrowserHelper.ShowSharePointError(_SharePointPlugin.WindowHandle, _SharePointPlugin.Resources.GetString("infoError"), ex.Message.ToString());			
            }
        }
        #endregion
    }
}
