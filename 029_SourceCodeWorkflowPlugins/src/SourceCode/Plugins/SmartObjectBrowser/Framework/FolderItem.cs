/*
 * Shows a project folder as an expandable node in the object browser's local view. When the node
 * is expanded, it searches the folder and the folders below it for SmartObject definitions.
 * Definitions stored directly in the folder become SmartObject nodes. For definitions stored
 * deeper, one node is added for each immediate subfolder that leads to them, so subfolders with no
 * SmartObject at any depth get no node. Concrete node types come from the abstract factory
 * methods, and load errors appear in a modal error box.
 */
using System;
using System.Collections;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.SmartObjectBrowser.Framework.Resources;
using SourceCode.Framework;
using SourceCode.SmartObjects.Authoring;
using SourceCode.Workflow.VisualDesigners.WizardHost;

namespace SourceCode.Plugins.SmartObjectBrowser.Framework
{
	public abstract class FolderItem : ObjectBrowserItem
	{
		IProjectFolder _folder;

        protected abstract FolderItem CreateFolderItemInstance(ObjectBrowserPlugin plugin, IProjectFolder folder);
        protected abstract SmartObjectItem CreateSmartObjectItemInstance(ObjectBrowserPlugin plugin, SmartObjectField environmentfield, SmartObjectDefinition smartobjectdefinition, bool localSmartObject);

        /// <summary>
        /// Assumes folder is non-null, since its Name is read at once; the node reuses the category
        /// images.
        /// </summary>
        public FolderItem(ObjectBrowserPlugin plugin, IProjectFolder folder) : base(plugin)
		{
            this.Folder = folder;
			Text = folder.Name;
            Image = ObjectBrowserPlugin.Images["CategoryItem"];
            CollapsedImage = ObjectBrowserPlugin.CollapsedImages["CategoryItemCollapsed"];
			AllowDrag = false;
			AllowQuery = true;
		}

        public IProjectFolder Folder
        {
            get { return _folder; }
            private set { _folder = value; }
        }

		protected override void OnLoadItems()
		{
            try
            {
                // With a null Folder no child nodes are built, and only the base loader runs.
                if (this.Folder != null)
                {
                    // The code below relies on each returned definition lying in this folder or
                    // somewhere below it.
                    SmartObjectDefinition[] smartObjectCollection = this.Folder.FindFilesOfType<SmartObjectDefinition>(true);
                    ArrayList foldersInView = new ArrayList();
                    ArrayList smartObjectsInView = new ArrayList();

                    foreach (SmartObjectDefinition smartObject in smartObjectCollection)
                    {
                        if (smartObject.ProjectFile.ParentFolder == this.Folder)
                        {
                            smartObjectsInView.Add(smartObject);
                        }
                        else
                        {
                            // Walks up from the file's folder to the child of this folder on that
                            // path. For example, a file in this/A/B starts at B; B's parent A is
                            // not this folder, so it moves to A, whose parent is this folder, and
                            // stops at A.
                            IProjectFolder parentFolder = smartObject.ProjectFile.ParentFolder;

                            while (parentFolder.ParentFolder != this.Folder)
                            {
                                parentFolder = parentFolder.ParentFolder;
                            }

                            // Several files under the same subfolder must produce one node, so
                            // each subfolder is recorded once.
                            if (!foldersInView.Contains(parentFolder))
                            {
                                foldersInView.Add(parentFolder);
                            }
                        }
                    }

                    // Folder nodes are added before SmartObject nodes, each in the order first
                    // met.
                    foreach (IProjectFolder folder in foldersInView)
                    {
                        this.Items.Add(CreateFolderItemInstance(ObjectBrowserPlugin, folder));
                    }

                    foreach (SmartObjectDefinition smartObject in smartObjectsInView)
                    {
                        // Local items carry no environment field, so null is passed and they are
                        // marked as local.
                        this.Items.Add(CreateSmartObjectItemInstance(ObjectBrowserPlugin, null, smartObject, true));
                    }
                }

                // The base loader runs after this folder's own nodes have been added.
                base.OnLoadItems();
            }
            catch (Exception ex)
            {
                ModalWindow.ShowMessage(this.ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Error, Resource.MessageBoxTitle_General, ex.Message, ModalWindowButtonTypes.OK);
            }
		}

        public override void QueryMenu(QueryMenuEventArgs e)
        {
            e.Verbs.Add(new ObjectBrowserVerb(Resource.MenuItemText_Refresh, new EventHandler(RefreshClick)));
        }

        protected override void Dispose(bool disposing)
        {
            _folder = null;

            base.Dispose(disposing);
        }

        private void RefreshClick(object sender, EventArgs e)
        {
            OnCategoryRefresh();
        }

        /// <summary>
        /// Children are cleared so that Refresh rebuilds them from the folder contents.
        /// </summary>
        protected virtual void OnCategoryRefresh()
        {
            Items.Clear();
            Refresh();
        }
	}
}
