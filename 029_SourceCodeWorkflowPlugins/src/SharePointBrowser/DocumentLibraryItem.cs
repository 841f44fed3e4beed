/*
 * Models a document library node in the object browser and, through a second constructor, the
 * folders inside it. Library nodes carry the library and get a Refresh verb. They can be dragged
 * as a value part holding the library title. On first load, a library node adds one folder child
 * per folder, sorted by name. Folder nodes show a name and container icon, are neither draggable
 * nor queryable, and keep a reference back to their library. DocumentLibraryRoot creates the
 * library nodes; each library node creates its folder nodes.
 */
using System;
using System.Linq;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.SharePoint.WebServices;
using SourceCode.Framework.Design;
using SourceCode.Framework;
using System.ComponentModel.Design;

namespace SourceCode.Workflow.Plugins.SharePointBrowser
{
    public class DocumentLibraryItem : ObjectBrowserItem
    {
        private SharePointBrowserPlugin _sharepointPlugin = null;
        private SourceCode.Workflow.SharePoint.Common.Browser _spBrowser;
        private ObjectBrowserVerb _refreshMenuItem;
        private K2SPFolder _folder;
        private K2SPDocumentLibrary _documentLibraryInstance;
        private SPObjectType _nodeType;

        public DocumentLibraryItem(SharePointBrowserPlugin Plugin, SourceCode.Workflow.SharePoint.Common.Browser Browser, K2SPDocumentLibrary DocumentLibraryInstance)
            : base(Plugin)
        {
            _sharepointPlugin = Plugin;
            _spBrowser = Browser;
            _nodeType = SPObjectType.DocumentLibrary;
            _documentLibraryInstance = DocumentLibraryInstance;
            // Only library nodes get the refresh verb. QueryMenu offers it for the DocumentLibrary
            // node type alone, so folder nodes leave this field null.
            _refreshMenuItem = new ObjectBrowserVerb(Resources.Resource.actionRefresh, this.Refresh_Click);
            this.InitializeNameImage();

            AllowDrag = true;
        }

        public DocumentLibraryItem(SharePointBrowserPlugin Plugin, SourceCode.Workflow.SharePoint.Common.Browser Browser, K2SPFolder Folder)
            : base(Plugin)
        {
            _sharepointPlugin = Plugin;
            _spBrowser = Browser;
            _nodeType = SPObjectType.Folder;
            _folder = Folder;
            this.InitializeNameImage();

            // Folder nodes cannot be dragged; DragData would return null for them anyway because
            // of its node-type check.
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
                    // Both checks matter. A folder node has DocumentLibraryInstance set by its
                    // parent, and the node-type check keeps it from passing off the library title
                    // as its own. Any exception also yields null.
                    if (_documentLibraryInstance != null && _nodeType.Equals(SPObjectType.DocumentLibrary))
                    {
                        ValueTypePart part = new ValueTypePart(_documentLibraryInstance.Title);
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
        public K2SPDocumentLibrary DocumentLibraryInstance
        {
            get { return _documentLibraryInstance; }
            // Settable only within the assembly, where OnLoadItems uses it to link each folder
            // child to its library.
            internal set { _documentLibraryInstance = value; }
        }

        public SPObjectType NodeType
        {
            get { return _nodeType; }
        }

        private void InitializeNameImage()
        {
            if (_nodeType == SPObjectType.Folder)
            {
                this.Text = _folder.Name;
                AllowQuery = false;
                this.Image = new ObjectBrowserImage(Properties.Resources.ADContainer);
            }
            else
            {
                // A library whose folder array is null or empty is marked not queryable, matching
                // OnLoadItems, which adds no children in that case.
                if (_documentLibraryInstance.Folders == null || _documentLibraryInstance.Folders.Length == 0)
                {
                    AllowQuery = false;
                }

                this.Text = _documentLibraryInstance.Title;
                this.Image = new ObjectBrowserImage(Properties.Resources.Document_library);
            }
        }

        private void Refresh_Click(object sender, EventArgs e)
        {
            this.Refresh();
        }

        public override void QueryMenu(QueryMenuEventArgs e)
        {
            if (_nodeType == SPObjectType.DocumentLibrary)
            {
                e.Verbs.Add(_refreshMenuItem);
            }
        }

        protected override void OnLoadItems()
        {
            try
            {
                if (_nodeType == SPObjectType.DocumentLibrary && Items.Count <= 0)
                {
                    // A missing library or folder array simply leaves the node without children.
                    if (_documentLibraryInstance != null && _documentLibraryInstance.Folders != null)
                    {
                        // Folders are added in name order: Reports and Drafts become Drafts,
                        // Reports. The empty-collection check above keeps repeated loads from
                        // duplicating them.
                        foreach (K2SPFolder folder in _documentLibraryInstance.Folders.OrderBy(x => x.Name))
                        {
                            DocumentLibraryItem item = new DocumentLibraryItem(_sharepointPlugin, _spBrowser, folder);
                            item.DocumentLibraryInstance = _documentLibraryInstance;
                            Items.Add(item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are shown in a modal box titled with the infoError resource and are not
                // rethrown.
                BrowserHelper.ShowSharePointError(_sharepointPlugin.WindowHandle, _sharepointPlugin.Resources.GetString("infoError"), ex.Message.ToString());
            }
        }
    }
}
