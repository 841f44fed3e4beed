/*
 * Acts as the root node that lists a site's content types in the object browser. On first load it
 * asks the shared browser for every content type and sorts them by name. It adds one
 * ContentTypeItem per type, passing on the same plugin and browser.
 */
using System;
using System.Linq;
using SourceCode.SharePoint.WebServices;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Plugins.ObjectBrowser;

namespace SourceCode.Workflow.Plugins.SharePointBrowser
{
    public class ContentTypeRoot : ObjectBrowserItem
    {
        private SharePointBrowserPlugin _sharepointPlugin = null;
        private SourceCode.Workflow.SharePoint.Common.Browser _spBrowser;

        public ContentTypeRoot(SharePointBrowserPlugin Plugin, SourceCode.Workflow.SharePoint.Common.Browser Browser)
            : base(Plugin)
        {
            _sharepointPlugin = Plugin;
            _spBrowser = Browser;
            this.Text = Resources.Resource.labelContentTypes;
            this.Image = new ObjectBrowserImage(Properties.Resources.Content_type);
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
                // Children are added only while the collection is empty, so repeated loads do not
                // duplicate them; types named Task, Item and Document appear as Document, Item,
                // Task.
                if (Items.Count <= 0)
                {
                    foreach (var item in _spBrowser.GetContentTypes().OrderBy(x => x.Name))
                    {
                        Items.Add(new ContentTypeItem(_sharepointPlugin, _spBrowser, item));
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops the loop, so types already added stay in place, and its
                // message is shown in an error box.
                BrowserHelper.ShowSharePointError(_sharepointPlugin.WindowHandle, _sharepointPlugin.Resources.GetString("infoError"), ex.Message.ToString());
            }
        }
    }
}
