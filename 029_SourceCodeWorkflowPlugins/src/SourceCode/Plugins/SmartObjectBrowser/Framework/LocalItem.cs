/*
 * Shows the SmartObjects of the current design project under a local node. On expansion,
 * OnLoadItems takes the project from the plugin context when that context is project file content,
 * and otherwise from the first project of the IEnvironment service. It then subscribes to the
 * project's item added and removed events and lists every SmartObject definition. A definition
 * inside a folder appears only through its top-level folder, and the others appear directly. An
 * added file reloads everything, a removed file drops one matching child, and the Refresh verb
 * also clears and reloads. The subscriptions are removed when the context changes or the node is
 * disposed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using SourceCode.Categories.DesignObjects;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using Forms = System.Windows.Forms;
using SourceCode.Workflow.Authoring;
using SourceCode.SmartObjects.Authoring;
using WizardHost = SourceCode.Workflow.VisualDesigners.WizardHost;
using Resources = SourceCode.Workflow.Plugins.SmartObjectBrowser.Framework.Resources;

namespace SourceCode.Plugins.SmartObjectBrowser.Framework
{
    public abstract partial class LocalItem : ObjectBrowserItem
    {
        /// <summary>
        /// Kept so that the event handlers can later be unhooked from the same project; it is only
        /// reassigned when a project is found, so a load that finds none keeps the earlier value.
        /// </summary>
        private IProject _project;

        /// <summary>
        /// Folders and root-level SmartObjects get separate child types from the subclass;
        /// SmartObjects are created with a null environment field and the local flag set to true.
        /// </summary>
        protected abstract FolderItem CreateFolderItemInstance(ObjectBrowserPlugin plugin, IProjectFolder folder);
        protected abstract SmartObjectItem CreateSmartObjectItemInstance(ObjectBrowserPlugin plugin, SmartObjectField environmentfield, SmartObjectDefinition smartobjectdefinition, bool localSmartObject);

        public LocalItem(ObjectBrowserPlugin plugin)
            : base(plugin)
        {
            this.Text = Resources.Resource.LocalsTreeViewItem;
            this.Image = plugin.Images["LocalItem"];
            this.AllowDrag = false;
            this.AllowQuery = true;
        }
        /// <summary>
        /// The only verb is Refresh, which clears the children and reloads them.
        /// </summary>
        public override void QueryMenu(QueryMenuEventArgs e)
        {
            e.Verbs.Add(new ObjectBrowserVerb(Resources.Resource.MenuItemText_Refresh, new EventHandler(RefreshClick)));
        }

        protected override void OnLoadItems()
        {
            try
            {
                // The context's own project takes precedence; the environment's first project is
                // only a fallback.
                if (this.ObjectBrowserPlugin.Context is IProjectFileContent &&
                    (this.ObjectBrowserPlugin.Context as IProjectFileContent).Project != null)
                {
                    _project = (this.ObjectBrowserPlugin.Context as IProjectFileContent).Project as IProject;
                }
                else
                {
                    IEnvironment environment = this.ObjectBrowserPlugin.GetService(typeof(IEnvironment)) as IEnvironment;
                    if (environment != null && environment.Projects.Count > 0)
                    {
                        _project = environment.Projects[0];
                    }
                }


                if (_project != null)// if this item is hooked up to a project, then show the local items
                {
                    // The handlers are removed before they are added so that repeated loads, which
                    // happen on every refresh, leave exactly one subscription; removing a handler
                    // that is not attached does nothing.
                    if (_project is PersistableContainerObject)
                    {
                        (_project as PersistableContainerObject).AnyItemAdded -= LocalItem_AnyItemAdded;
                        (_project as PersistableContainerObject).AnyItemRemoved -= LocalItem_AnyItemRemoved;
                        (_project as PersistableContainerObject).AnyItemAdded += LocalItem_AnyItemAdded;
                        (_project as PersistableContainerObject).AnyItemRemoved += LocalItem_AnyItemRemoved;
                    }

                    SmartObjectDefinition[] smartobjects = _project.FindFilesOfType<SmartObjectDefinition>(true);

                    // These are untyped lists; folders can repeat across SmartObjects and are
                    // de-duplicated below.
                    ArrayList folders = new ArrayList();
                    ArrayList items = new ArrayList();

                    foreach (SmartObjectDefinition smartobject in smartobjects)
                    {
                        if (smartobject.ProjectFile.ParentFolder == null)
                        {
                            items.Add(smartobject);
                        }
                        else
                        {
                            IProjectFolder folder = smartobject.ProjectFile.ParentFolder;
                            // Walks up to the outermost folder, so a SmartObject in A/B/C
                            // contributes only folder A.
                            while (folder.ParentFolder != null)
                            {
                                folder = folder.ParentFolder;
                            }

                            // ArrayList.Contains compares with Equals, so several SmartObjects
                            // under the same top folder produce a single folder node.
                            if (!folders.Contains(folder))
                            {
                                folders.Add(folder);
                            }
                        }
                    }

                    // Folder nodes are added first and root-level SmartObjects after them, each
                    // group in the order it was found.
                    foreach (IProjectFolder folder in folders)
                    {
                        this.Items.Add(this.CreateFolderItemInstance(this.ObjectBrowserPlugin, folder));
                    }

                    foreach (SmartObjectDefinition smartobject in items)
                    {
                        this.Items.Add(this.CreateSmartObjectItemInstance(this.ObjectBrowserPlugin, null, smartobject, true));
                    }
                }

                // Reached only when loading succeeds; an exception skips this call and shows the
                // message instead.
                base.OnLoadItems();
            }
            catch (Exception ex)
            {
                WizardHost.ModalWindow.ShowMessage(this.ObjectBrowserPlugin.WindowHandle,
                                                    SourceCode.Framework.ModalWindowIconTypes.Error,
                                                    Resources.Resource.MessageBoxTitle_General,
                                                    ex.Message,
                                                    new SourceCode.Framework.ModalWindowButtonTypes[] { SourceCode.Framework.ModalWindowButtonTypes.OK });
            }
        }

        public override string DragDataFormat
        {
            get
            {
                return ClipBoardFormats.CF_PersistableObjectFormat;
            }
        }

        /// <summary>
        /// A file added to the project reloads the children, so a new SmartObject shows up.
        /// </summary>
        private void LocalItem_AnyItemAdded(object sender, ItemChangeEventArgs e)
        {
            // Items that are not files, such as folders, are ignored.
            if (e.Item is IProjectFile)
            {
                OnLocalItemRefresh();
            }
        }

        /// <summary>
        /// Removes the first direct child whose text equals the removed file's name up to its first
        /// dot; for example, "Customer.ext" matches a child titled "Customer", and the loop stops
        /// after that one removal. Children under folder nodes are not compared.
        /// </summary>
        private void LocalItem_AnyItemRemoved(object sender, ItemChangeEventArgs e)
        {
            if (e.Item is IProjectFile)
            {
                IProjectFile file = e.Item as IProjectFile;
                for (int i = 0; i < Items.Count; i++)
                {
                    IObjectBrowserItem item = Items[i];
                    // Split always returns at least one element, so a name with no dot is compared
                    // whole.
                    string[] name = file.Name.Split('.');
                    if (name.Length > 0 && name[0].Equals(item.Text))
                    {
                        Items.Remove(item as ObjectBrowserItem);
                        return;
                    }
                }
            }
        }

        private void RefreshClick(object sender, EventArgs e)
        {
            OnLocalItemRefresh();
        }

        /// <summary>
        /// Used by both the Refresh verb and the item-added handler, so both discard every child
        /// before Refresh runs; virtual so subclasses can extend it.
        /// </summary>
        protected virtual void OnLocalItemRefresh()
        {
            this.Items.Clear();
            this.Refresh();
        }

        /// <summary>
        /// Only the handlers are detached here; _project keeps its value until the next OnLoadItems
        /// reassigns it and subscribes again.
        /// </summary>
        protected override void OnContextChanged(object oldContext, object newContext)
        {
            base.OnContextChanged(oldContext, newContext);

            if (oldContext != newContext)
            {
                //unregister if it does not stop and restart
                if (_project is PersistableContainerObject)
                {
                    (_project as PersistableContainerObject).AnyItemAdded -= LocalItem_AnyItemAdded;
                    (_project as PersistableContainerObject).AnyItemRemoved -= LocalItem_AnyItemRemoved;
                }
            }
        }
        protected override void Dispose(bool disposing)
        {
            // Handlers are removed only on explicit disposal, but the project reference is
            // released in both cases.
            if (disposing)
            {
                //unregister if it does not stop and restart
                if (_project is PersistableContainerObject)
                {
                    (_project as PersistableContainerObject).AnyItemAdded -= LocalItem_AnyItemAdded;
                    (_project as PersistableContainerObject).AnyItemRemoved -= LocalItem_AnyItemRemoved;
                }
            }
            _project = null;
            base.Dispose(disposing);
        }
    }
}
