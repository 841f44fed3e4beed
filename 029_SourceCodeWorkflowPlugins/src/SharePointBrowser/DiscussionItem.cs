/*
 * Models a discussion board node in the object browser and, through a second constructor, the
 * folders beneath it. Board nodes (node type List) carry the list, get a Refresh verb and are
 * draggable. On first load, a board node creates one folder child per folder of the list, sorted
 * by name, and hands each the parent list. Folder nodes show only a name and container icon, are
 * neither draggable nor queryable, and offer no menu verbs. DiscussionRoot creates the board
 * nodes; the board nodes create the folder nodes.
 */
using System;
using System.Linq;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.SharePoint.WebServices;
using SourceCode.Framework;
using SourceCode.Framework.Design;

namespace SourceCode.Workflow.Plugins.SharePointBrowser
{
    public class DiscussionItem : ObjectBrowserItem
    {
        private SharePointBrowserPlugin _sharepointPlugin = null;
        private SourceCode.Workflow.SharePoint.Common.Browser _spBrowser;
        private ObjectBrowserVerb _refreshMenuItem;
        private K2SPFolder _folder;
        private K2SPList _listInstance;
        private SPObjectType _nodeType;

        public DiscussionItem(SharePointBrowserPlugin Plugin, SourceCode.Workflow.SharePoint.Common.Browser Browser, K2SPList K2SPList)
            : base(Plugin)
        {
            _sharepointPlugin = Plugin;
            _spBrowser = Browser;
            _nodeType = SPObjectType.List;
            _listInstance = K2SPList;
            // Only the list constructor creates the refresh verb. QueryMenu adds it for List nodes
            // only, so folder nodes never use this field, which stays null for them.
            _refreshMenuItem = new ObjectBrowserVerb(Resources.Resource.actionRefresh, this.Refresh_Click);
            this.InitializeNameImage();

            AllowDrag = true;
        }

        public DiscussionItem(SharePointBrowserPlugin Plugin, SourceCode.Workflow.SharePoint.Common.Browser Browser, K2SPFolder Folder)
            : base(Plugin)
        {
            _sharepointPlugin = Plugin;
            _spBrowser = Browser;
            _nodeType = SPObjectType.Folder;
            _folder = Folder;
            this.InitializeNameImage();

            AllowDrag = false;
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
                    // The node-type check keeps folder nodes from dragging their parent board's
                    // title, even though OnLoadItems assigns them ListInstance. Only a board node
                    // yields a part holding the list title, and any failure gives null.
                    if (_listInstance != null && _nodeType.Equals(SPObjectType.List))
                    {
                        ValueTypePart part = new ValueTypePart(_listInstance.Title);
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
        internal SourceCode.Workflow.SharePoint.Common.Browser BrowserInstance
        {
            get { return _spBrowser; }
        }
        public K2SPFolder Folder
        {
            get { return _folder; }
        }
        public K2SPList ListInstance
        {
            get { return _listInstance; }
            // Set only within the assembly so a folder child can refer back to the board it came
            // from.
            internal set { _listInstance = value; }
        }

        public SPObjectType NodeType
        {
            get { return _nodeType; }
        }

        public object GetDragData()
        {
            return DragData;
        }

        private void InitializeNameImage()
        {
            if (_nodeType == SPObjectType.Folder)
            {
                this.Text = _folder.Name;
                this.AllowQuery = false;
                this.Image = new ObjectBrowserImage(Properties.Resources.ADContainer);
            }
            else
            {
                // A board with a null or empty folder array is marked not queryable, since it has
                // no folder children to offer.
                if (_listInstance.Folders == null || _listInstance.Folders.Length == 0)
                {
                    AllowQuery = false;
                }

                this.Text = _listInstance.Title;
                this.Image = new ObjectBrowserImage(Properties.Resources.Discussion_Board);
            }
        }

        private void Refresh_Click(object sender, EventArgs e)
        {
            this.Refresh();
        }

        public override void QueryMenu(QueryMenuEventArgs e)
        {
            if (_nodeType == SPObjectType.List)
            {
                e.Verbs.Add(_refreshMenuItem);
            }
        }

        protected override void OnLoadItems()
        {
            try
            {
                // Folder children are built only for board nodes and only while the collection is
                // empty, so repeated loads add nothing. Folders named Old and Archive appear as
                // Archive, Old.
                if (_nodeType == SPObjectType.List && Items.Count <= 0)
                {
                    foreach (K2SPFolder folder in _listInstance.Folders.OrderBy(x => x.Name))
                    {
                        DiscussionItem item = new DiscussionItem(_sharepointPlugin, _spBrowser, folder);
                        item.ListInstance = _listInstance;
                        Items.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors during loading are shown in a modal box titled with the infoError
                // resource and are then swallowed.
                BrowserHelper.ShowSharePointError(_sharepointPlugin.WindowHandle, _sharepointPlugin.Resources.GetString("infoError"), ex.Message.ToString());
            }
        }
    }
}
