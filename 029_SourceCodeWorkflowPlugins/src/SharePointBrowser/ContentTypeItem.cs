/*
 * Represents one SharePoint content type as a draggable node in the object browser tree.
 * ContentTypeRoot creates one per content type the shared browser returns. The node shows the
 * type's name with the content-type icon. When dragged, it hands over that name packed as a
 * persistable value part. It adds no menu verbs and is marked not queryable.
 */
using System;
using System.ComponentModel.Design;
using System.Drawing.Design;
using SourceCode.Framework.Design;
using SourceCode.Framework;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Plugins;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.SharePoint.WebServices;

namespace SourceCode.Workflow.Plugins.SharePointBrowser
{
    public class ContentTypeItem : ObjectBrowserItem
    {

        private SharePointBrowserPlugin _sharepointPlugin = null;
        private SourceCode.Workflow.SharePoint.Common.Browser _spBrowser;
        private K2SPContentType _k2SPCType;

        public ContentTypeItem(SharePointBrowserPlugin Plugin, SourceCode.Workflow.SharePoint.Common.Browser Browser, K2SPContentType K2SPCType)
            : base(Plugin)
        {
            _sharepointPlugin = Plugin;
            _spBrowser = Browser;
            _k2SPCType = K2SPCType;
            // The display text is the content type's name, which is also the value DragData
            // carries.
            this.Text = _k2SPCType.Name;
            this.Image = new ObjectBrowserImage(Properties.Resources.Content_type);
            this.AllowDrag = true;
            this.AllowQuery = false;
        }

        public override string DragDataFormat
        {
            get { return ClipBoardFormats.CF_PersistableObjectFormat; }
        }

        public override object DragData
        {
            get
            {
                try
                {
                    // A null content type yields null drag data rather than an empty part. Any
                    // exception while building or serializing the part is swallowed the same way,
                    // so a failed drag carries nothing instead of breaking the designer.
                    if (_k2SPCType != null)
                    {
                        ValueTypePart part = new ValueTypePart(_k2SPCType.Name);
                        return part.CloneToStream();
                    }
                    return null;
                }
                catch (System.Exception ex)
                {
                    return null;
                }
            }
        }

        internal K2SPContentType ContentType
        {
            get { return _k2SPCType; }
        }

        internal SourceCode.Workflow.SharePoint.Common.Browser BrowserInstance
        {
            get { return _spBrowser; }
        }

        private void Refresh_Click(object sender, EventArgs e)
        {
            this.Refresh();
        }

        public override void QueryMenu(QueryMenuEventArgs e)
        {
        }

        protected override void OnLoadItems()
        {
            try
            {
                int cnt = Items.Count;
            }
            catch (Exception ex)
            {
                // Failures are reported in a modal error box owned by the plugin's window, titled
                // with the infoError resource string, and are not rethrown.
                BrowserHelper.ShowSharePointError(_sharepointPlugin.WindowHandle, _sharepointPlugin.Resources.GetString("infoError"), ex.Message.ToString());
            }
        }
        public object GetDragData()
        {
            return DragData;
        }

    }

}
