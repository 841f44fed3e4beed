/*
 * Builds the right-click menus for the solution explorer tree and carries out their items against
 * the application manager and its services. BuildContextMenus chooses items from the tree's
 * currently selected node. A project file gets include, exclude and remove, a file-less item gets
 * a remove-folder entry, and a project folder gets rename, remove and add. Include_Click and
 * Exclude_Click record the node and set the ContextMenuClicked and EnableInclude flags, so the
 * next menu built shows the toggled state before the file's own Excluded flag is read again.
 * Add_Click tells its items apart by their lowercase text.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using SourceCode.MelneLin.Common;
using SourceCode.MelneLin.Environment;
using SourceCode.Framework;
using SourceCode.Workflow;
using SourceCode.ProjectSystem;
using SourceCode.MelneLin.Resources;
using SourceCode.MelneLin.Environment.Resources;
namespace SourceCode.MelneLin
{
    public class ContextMenuHandler : IDisposable
    {

        /// <summary>
        /// Set by Include_Click and Exclude_Click and cleared by the next BuildContextMenus call,
        /// so it affects exactly one menu build.
        /// </summary>
        bool _contextMenuClicked = false;
        /// <summary>
        /// Only read while ContextMenuClicked is true. True means the last action was exclude, so
        /// include is the item to enable next.
        /// </summary>
        bool _enableInclude = false;
        K2ApplicationManager _applicationManager;
        bool _disposed;
        /// <summary>
        /// Selected node
        /// </summary>
        TreeNode node = new TreeNode();
        #region .Constructor
        public ContextMenuHandler(K2ApplicationManager ApplicationManager)
        {
            _applicationManager = ApplicationManager;
        }
        #endregion
        #region Properties
        #region ApplicationManager
        public K2ApplicationManager ApplicationManager
        {
            get { return _applicationManager; }
            set { _applicationManager = value; }
        }
        #endregion
        #region SolutionExplorer
        public K2SolutionExplorer SolutionExplorer
        {
            get
            {
                // Resolved through the manager on each access, so ApplicationManager must be set.
                // Every click handler reaches the tree through this property.
                return (K2SolutionExplorer)ApplicationManager.GetService(typeof(ISolutionExplorer));
            }
        }
        #endregion
        #region K2Environment
        public K2Environment K2Environment
        {
            get
            {
                return (K2Environment)ApplicationManager.GetService(typeof(IK2Environment));
            }

        }
        #endregion
        
        #region EnableInclude
        public bool EnableInclude
        {
            get
            {
                return this._enableInclude;
            }
            set
            {
                this._enableInclude = value;
            }
        }
        #endregion
        #region ContextMenuClicked
        public bool ContextMenuClicked
        {
            get
            {
                return this._contextMenuClicked;
            }
            set
            {
                this._contextMenuClicked = value;
            }
        }
        #endregion
        #region node

        public TreeNode SelectedNode
        {
            get { return node; }
            set { node = value; }
        }
        #endregion
        #endregion
        #region .Event Handler
        #region Add_Click
        /// <summary>
        /// Enable the user to add new project item to project using context menu 
        /// </summary>
        /// <param name="sender">Seleted node</param>
        /// <param name="e">Null value</param>
        private void Add_Click(object sender, EventArgs e)
        {
            // ToolStripItem.ToString returns the item's Text, so the branch depends on the clicked
            // item's label in lowercase. A label matching no case does nothing.
            switch (sender.ToString().ToLower())
            {

                case "add item":
                    this.ApplicationManager.AddExisting();
                    break;
                case "folder":
                    // Passes the selected node's text as the parent for the new folder.
                    ApplicationManager.K2Environment.NewFolder(this.SolutionExplorer.TreeView1.SelectedNode.Text);
                    break;
                case "new project item":
                    // Picks the first folder of the active project whose Name equals the selected
                    // node's text exactly, case included. If none matches, nothing is created.
                    foreach (ProjectFolder folder in ApplicationManager.K2Environment.ActiveProject.Folders)
                    {
                        if (folder.Name == this.SolutionExplorer.TreeView1.SelectedNode.Text)
                        {

                            ApplicationManager.New(folder);
                            break;
                        }
                    }
                    break;
                case "new process":
                    // Uses the same folder lookup and call as the new project item case.
                    foreach (ProjectFolder folder in ApplicationManager.K2Environment.ActiveProject.Folders)
                    {
                        if (folder.Name == this.SolutionExplorer.TreeView1.SelectedNode.Text)
                        {

                            ApplicationManager.New(folder);
                            break;
                        }
                    }
                    break;
                case "existing project item":
                    // Finds the matching folder the same way and hands its FolderPath to
                    // AddExisting; if no folder matches, nothing is added.
                    foreach (ProjectFolder folder in ApplicationManager.K2Environment.ActiveProject.Folders)
                    {
                        if (folder.Name == this.SolutionExplorer.TreeView1.SelectedNode.Text)
                        {
                            this.ApplicationManager.AddExisting(folder.FolderPath);
                            break;
                        }
                    }
                    break;
                case "existing process":
                    foreach (ProjectFolder folder in ApplicationManager.K2Environment.ActiveProject.Folders)
                    {
                        if (folder.Name == this.SolutionExplorer.TreeView1.SelectedNode.Text)
                        {
                            ApplicationManager.AddExisting(folder.FolderPath);
                            break;
                        }
                    }
                    break;
            }
        }
        #endregion
        #region indldue_Click
        /// <summary>
        /// Enable include Item
        /// </summary>
        /// <param name="sender"> Selected Node</param>
        /// <param name="e"> null</param>
        private void Include_Click(object sender, EventArgs e)
        {
            // Setting EnableInclude to false before Include tells the next menu build to enable
            // exclude, since the file is now included.
            this.EnableInclude = false;
            this.SelectedNode = SolutionExplorer.TreeView1.SelectedNode;
            this.ContextMenuClicked = true;
            this.SolutionExplorer.Include();
        }
        #endregion
        #region Exclude_Click
        /// <summary>
        /// Enable Exclude Item
        /// </summary>
        /// <param name="sender">Selected Node</param>
        /// <param name="e">Null</param>
        private void Exclude_Click(object sender, EventArgs e)
        {
            // Records the node first, then sets EnableInclude to true so the next menu enables
            // include for the now excluded file.
            this.SelectedNode = this.SolutionExplorer.TreeView1.SelectedNode;
            this.EnableInclude = true;
            this.ContextMenuClicked = true;
            this.SolutionExplorer.Exclude();
        }
        #endregion
        #region Delete_Click
        private void Delete_Click(object sender, EventArgs e)
        {
            // Returns without asking when there is no manager or no active file type handler.
            if (ApplicationManager == null)
                return;
            if (ApplicationManager.ActiveFileTypeHandler == null)
                return;
            // Answering No stops here; only Yes goes on to delete.
            if (MessageBox.Show(Resource2.String_K2_DeleteMsgBody, Resource2.String_K2_DeleteMsgTitel, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                return;
            // When the selected node's parent holds a ProjectFolder, the deletion is given the
            // parent's text, which is the folder name. Otherwise the active item is deleted
            // through Delete() with no argument.
            if (this.SolutionExplorer.TreeView1.SelectedNode.Parent.Tag is ProjectFolder)
            {
                ApplicationManager.Delete(this.SolutionExplorer.TreeView1.SelectedNode.Parent.Text);
            }
            else
            {
                // if active diagram is dirty save it
                if (this.K2Environment.IsDirty)
                {
                    this.ApplicationManager.Save();
                }

                ApplicationManager.Delete();
            }
        }
        #endregion
        #region CreateTemplate_Click

        private void CreateTemplate_Click(object sender, EventArgs e)
        {
            // The dialog is modal, so Dispose runs only after it closes.
            frmCreateTemplate ct = new frmCreateTemplate(this.ApplicationManager);
            ct.ShowDialog();
            ct.Dispose();
        }
        #endregion
        #region renameFolder_Click

        private void Rename_Click(object sender, EventArgs e)
        {
            // The dialog starts with the current folder name. On OK, RenameFolder gets the old
            // name from the tree and the new one from FunctionName, which is read before Dispose.
            frmProcessContent renameFolder = new frmProcessContent(this.SolutionExplorer.TreeView1.SelectedNode.Text);
            renameFolder.Titel = Resource2.String_Enviroment_FolderRename;
            renameFolder.Function = Resource2.String_Enviroment_NewFolderName;
            renameFolder.ShowDialog();
            if (renameFolder.DialogResult == DialogResult.OK)
            {
                this.SolutionExplorer.RenameFolder(this.SolutionExplorer.TreeView1.SelectedNode.Text, renameFolder.FunctionName);
            }
            renameFolder.Dispose();
            renameFolder = null;
        }
        #endregion
        #endregion
        #region .Functions
        /// <summary>
        /// This function will build the context menu
        /// </summary>
        public ContextMenuStrip BuildContextMenus(ProjectNodeItem ProjectNodeItem)
        {
            // Six items are created in fixed slots: 0 include, 1 exclude, 2 remove, 3 add item, 4
            // properties and 5 create template. Slots 3 to 5 end up invisible, so adding all six
            // shows at most three.
            ContextMenuStrip contextMenu = new ContextMenuStrip();
            ToolStripMenuItem[] menus = new ToolStripMenuItem[6];
            for (int i = 0; i <= 5; i++)
            {
                menus[i] = new ToolStripMenuItem();
            }

            menus[0].Text = Resource2.String_K2_ContextItemInclude;
            menus[0].Image = Resource2.Image_Include_16x16;
            menus[1].Text = Resource2.String_K2_ContextItemExclude;
            menus[1].Image = Resource2.Image_Exclude_16x16;
            menus[2].Text = Resource2.String_K2_ContextItemRemove;
            menus[2].Image = Resource2.Image_Delete_16x16;
            menus[3].Text = Resource2.String_K2_ContextItemAddItem;
            menus[3].Image = Resource2.Image_IncludeProcess_16x16;
            menus[3].Visible = false;
            menus[4].Text = Resource2.String_K2_ContextItemProperties;
            menus[4].Image = Resource2.Image_Environment_16x16;
            menus[4].Visible = false;
            menus[5].Text = Resource2.String_K2_ContextItemCreateTemplate;
            menus[5].Image = Resource2.Image_IncludeProcess_16x16;
            // The file name of the ProjectNodeItem argument is read here, so the argument and its
            // ProjectFile must not be null, even though the tree selection decides the rest of the
            // menu.
            if (Shared.GetFileType(ProjectNodeItem.ProjectFile.FileName).ToLower().Equals("sodx"))
            {
                menus[5].Visible = false;
            }
            menus[5].Visible = false;//Disaling option for create Template
                        
            // After an include or exclude click, the enabled state comes from EnableInclude rather
            // than from the file. The flag is then cleared, so later builds read the file again.
            if (ContextMenuClicked)
            {
                if (EnableInclude)
                {
                    menus[0].Enabled = true;
                    menus[1].Enabled = false;
                }
                else
                {
                    menus[0].Enabled = false;
                    menus[1].Enabled = true;
                }

                contextMenu.Items.AddRange(menus);
                ContextMenuClicked = false;


                menus[0].Click += new EventHandler(Include_Click);
                menus[1].Click += new EventHandler(Exclude_Click);
                menus[2].Click += new EventHandler(Delete_Click);
                menus[3].Click += new EventHandler(Add_Click);
                menus[5].Click += new EventHandler(CreateTemplate_Click);
            }
            else
            {
                // With no selected node, the empty strip is returned.
                if (this.SolutionExplorer.TreeView1.SelectedNode != null)
                {
                    if (this.SolutionExplorer.TreeView1.SelectedNode.Tag is ProjectNodeItem)
                    {
                        ProjectFile projectFile = ((ProjectNodeItem)SolutionExplorer.TreeView1.SelectedNode.Tag).ProjectFile;
                        if (projectFile != null)
                        {
                            // An excluded file can only be included and an included one only
                            // excluded, so exactly one of the two items is enabled.
                            if (projectFile.Excluded)
                            {
                                menus[0].Enabled = true;
                                menus[1].Enabled = false;
                            }
                            else
                            {
                                menus[0].Enabled = false;
                                menus[1].Enabled = true;
                            }

                            // The extension is the text after the last dot; a name without a dot
                            // has none. xsn files get only the remove item.
                            if (System.IO.Path.GetExtension(projectFile.FileName) == ".xsn")
                            {
                                contextMenu.Items.Add(menus[2]);
                            }
                            else
                            {
                                contextMenu.Items.AddRange(menus);
                            }

                            menus[0].Click += new EventHandler(Include_Click);
                            menus[1].Click += new EventHandler(Exclude_Click);
                            menus[2].Click += new EventHandler(Delete_Click);
                            menus[3].Click += new EventHandler(Add_Click);
                            menus[5].Click += new EventHandler(CreateTemplate_Click);
                        }
                        else
                        {
                            // A file-less node other than the tree's first root gets a single
                            // remove-folder item; the first root node gets an empty menu.
                            if (!(SolutionExplorer.TreeView1.SelectedNode == SolutionExplorer.TreeView1.Nodes[0]))
                            {
                                contextMenu.Items.Clear();
                                ToolStripMenuItem deleteMenu = new ToolStripMenuItem();
                                deleteMenu.Text = Resource2.String_K2_RemoveFolderName;
                                deleteMenu.Image = Resource2.Image_Delete_16x16;
                                deleteMenu.Click += new EventHandler(Delete_Click);
                                contextMenu.Items.Add(deleteMenu);
                            }
                        }
                    }
                    else if (this.SolutionExplorer.TreeView1.SelectedNode.Tag is ProjectFolder)
                    {
                        // A folder node discards the six items and gets a new strip with rename,
                        // remove and an add item. The add item's two dropdown entries both go to
                        // Add_Click, which tells them apart by their text.
                        contextMenu = new ContextMenuStrip();
                        menus = new ToolStripMenuItem[3];

                        for (int i = 0; i <= 2; i++)
                        {
                            menus[i] = new ToolStripMenuItem();
                        }


                        menus[0].Text = Resource2.String_K2_ContextMenuRename;
                        menus[0].Image = Resource2.Image_Edit_16x16;
                        menus[0].Click += new EventHandler(Rename_Click);
                        menus[1].Text = Resource2.String_K2_ContextItemRemove;
                        menus[1].Image = Resource2.Image_Delete_16x16;
                        menus[1].Click += new EventHandler(Delete_Click);
                        menus[2].Text = Resource2.String_K2_ContextItemAddItem;
                        menus[2].Image = Resource2.Image_IncludeProcess_16x16;
                        menus[2].DropDown.Items.Add(Resource2.String_AppMngr_NewProccContextItem);
                        menus[2].DropDown.Items.Add(Resource2.String_AppMngr_ExistProccContextItem);
                        menus[2].DropDown.Items[0].Click += new EventHandler(Add_Click);
                        menus[2].DropDown.Items[1].Click += new EventHandler(Add_Click);
                        contextMenu.Items.AddRange(menus);


                    }
                }

            }


            // A selected node whose Tag is neither a ProjectNodeItem nor a ProjectFolder also gets
            // an empty menu.
            return contextMenu;
        }

        /// <summary>
        /// Builds the same three-item folder menu as the ProjectFolder branch above, without
        /// looking at any selection.
        /// </summary>
        public ContextMenuStrip BuildContextMenus()
        {
            ContextMenuStrip contextMenu = new ContextMenuStrip();
            ToolStripMenuItem[] menus = new ToolStripMenuItem[6];
            contextMenu = new ContextMenuStrip();
            menus = new ToolStripMenuItem[3];

            for (int i = 0; i <= 2; i++)
            {
                menus[i] = new ToolStripMenuItem();
            }


            menus[0].Text = Resource2.String_K2_ContextMenuRename;
            menus[0].Image = Resource2.Image_Edit_16x16;
            menus[0].Click += new EventHandler(Rename_Click);
            menus[1].Text = Resource2.String_K2_ContextItemRemove;
            menus[1].Image = Resource2.Image_Delete_16x16;
            menus[1].Click += new EventHandler(Delete_Click);
            menus[2].Text = Resource2.String_K2_ContextItemAddItem;
            menus[2].Image = Resource2.Image_IncludeProcess_16x16;
            menus[2].DropDown.Items.Add(Resource2.String_AppMngr_NewProccContextItem);
            menus[2].DropDown.Items.Add(Resource2.String_AppMngr_ExistProccContextItem);
            menus[2].DropDown.Items[0].Click += new EventHandler(Add_Click);
            menus[2].DropDown.Items[1].Click += new EventHandler(Add_Click);
            contextMenu.Items.AddRange(menus);

            return contextMenu;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
            }
        }
        #endregion
    }

}
