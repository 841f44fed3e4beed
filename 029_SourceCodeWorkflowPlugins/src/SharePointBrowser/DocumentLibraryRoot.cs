/*
 * Root node listing a site's document libraries in the object browser, with a Refresh verb in its
 * context menu. On first load it asks the shared browser for document libraries, passing null as
 * the argument, and sorts them by title. It adds a DocumentLibraryItem for each, and those items
 * then expand into folders.
 */
using System;
using System.Linq;
using System.ComponentModel.Design;
using SourceCode.SharePoint.WebServices;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Plugins.ObjectBrowser;

namespace SourceCode.Workflow.Plugins.SharePointBrowser
{
    public class DocumentLibraryRoot : ObjectBrowserItem
    {
        private SharePointBrowserPlugin _sharepointPlugin = null;
        private SourceCode.Workflow.SharePoint.Common.Browser _spBrowser;
        private ObjectBrowserVerb _refreshMenuItem;
        public DocumentLibraryRoot(SharePointBrowserPlugin Plugin, SourceCode.Workflow.SharePoint.Common.Browser Browser)
            : base(Plugin)
        {
            _sharepointPlugin = Plugin;
            _spBrowser = Browser;
            _refreshMenuItem = new ObjectBrowserVerb(Resources.Resource.actionRefresh, this.Refresh_Click);
            this.Text = Resources.Resource.labelDocumentLibraries;
            this.Image = new ObjectBrowserImage(Properties.Resources.Document_library);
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
            // The same verb instance is added on every menu query, and it calls Refresh on this
            // node.
            e.Verbs.Add(_refreshMenuItem);
        }

        protected override void OnLoadItems()
        {
            try
            {
                // Only an empty collection is filled, so loading again adds no duplicates.
                if (this.Items.Count <= 0)
                {
                    foreach (K2SPDocumentLibrary docLibrary in _spBrowser.GetDocumentLibraries(null).OrderBy(x => x.Title))
                    {
                        DocumentLibraryItem item = new DocumentLibraryItem(_sharepointPlugin, _spBrowser, docLibrary);
                        this.Items.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure ends the loop and shows its message in an error box owned by the
                // plugin window; libraries added before it remain.
                BrowserHelper.ShowSharePointError(_sharepointPlugin.WindowHandle, _sharepointPlugin.Resources.GetString("infoError"), ex.Message.ToString());
            }
        }
    }
}
