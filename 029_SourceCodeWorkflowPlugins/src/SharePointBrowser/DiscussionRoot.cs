/*
 * Root node listing a site's discussion boards in the object browser. On first load it asks the
 * shared browser for the boards and sorts them by title. It adds a DiscussionItem per board, and
 * those items in turn expand into folders. It offers no menu verbs.
 */
using System;
using System.Linq;
using SourceCode.SharePoint.WebServices;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Plugins.ObjectBrowser;

namespace SourceCode.Workflow.Plugins.SharePointBrowser
{
    public class DiscussionRoot : ObjectBrowserItem
    {
        private SharePointBrowserPlugin _sharepointPlugin = null;
        private SourceCode.Workflow.SharePoint.Common.Browser _spBrowser;
        public DiscussionRoot(SharePointBrowserPlugin Plugin, SourceCode.Workflow.SharePoint.Common.Browser Browser)
            : base(Plugin)
        {
            _sharepointPlugin = Plugin;
            _spBrowser = Browser;
            this.Text = Resources.Resource.labelDiscussionBoards;
            this.Image = new ObjectBrowserImage(Properties.Resources.Discussion_Board);
        }

        internal SourceCode.Workflow.SharePoint.Common.Browser BrowserInstance
        {
            get { return _spBrowser; }
        }

        private void Refresh_Click(object sender, EventArgs e)
        {
            Refresh();
        }

        public override void QueryMenu(QueryMenuEventArgs e)
        {
        }

        protected override void OnLoadItems()
        {
            try
            {
                // The empty check makes loading a one-time fill; boards titled Team and General
                // appear in the order General, Team.
                if (Items.Count <= 0)
                {
                    foreach (K2SPList list in _spBrowser.GetDicussionBoards().OrderBy(x => x.Title))
                    {
                        DiscussionItem item = new DiscussionItem(_sharepointPlugin, _spBrowser, list);
                        Items.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the fill, leaving boards already added in place, and its
                // message is shown in an error box owned by the plugin window.
                BrowserHelper.ShowSharePointError(_sharepointPlugin.WindowHandle, _sharepointPlugin.Resources.GetString("infoError"), ex.Message.ToString());
            }
        }
    }
}
