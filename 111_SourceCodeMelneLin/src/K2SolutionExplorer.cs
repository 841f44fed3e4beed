/*
 * Builds and drives a Windows Forms tree that lists the loaded projects with their folders and
 * files, hosted on a Krypton navigator page. ReloadSolutionExplorer rebuilds the whole tree from
 * the environment's projects, places sorted folders before sorted files under each project root,
 * and restores the previously selected file by GUID. Double-clicks, newly created items and some
 * internal paths all end in ActivateProjectItem, which picks a file-type handler by extension,
 * reuses a designer item cached under the file's GUID or opens a new one, and raises the loaded
 * and unloaded events. Services such as the environment, exception manager, host and toolbox are
 * looked up from the application manager on every access. The constructor subscribes to
 * environment changes, so each active-item or active-project change forces a full reload.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using ComponentFactory.Krypton.Toolkit;
using ComponentFactory.Krypton.Navigator;

using SourceCode.Workflow.Client;
using SourceCode.MelneLin.Common;
using SourceCode.MelneLin.Environment;
using SourceCode.MelneLin.Resources;
using SourceCode.EnvironmentSettings.Client;

using SourceCode.ProjectSystem;
using SourceCode.Framework.Design;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using Process = SourceCode.Workflow.Authoring.Process;


namespace SourceCode.MelneLin
{
    /// <summary>
    /// Summary description for SolutionExplorer.
    /// </summary>
    public class K2SolutionExplorer : ISolutionExplorer, IDisposable
    {
        /// <summary>
        /// Node captured by SolutionExplorer_ItemDrag and read by SolutionExplorer_DragDrop to know
        /// what is being moved; it keeps its value after the drop.
        /// </summary>
        private TreeNode sourceNode;
        /// <summary>
        /// Image index given to the node built on drop; it is set to 4 at every drag start.
        /// </summary>
        private int _nodeImageIndex;
        /// <summary>
        /// Scratch state for LoadProject and the two sort helpers. LoadProject creates the lists
        /// and sets them back to null when it finishes, so SortFiles and SortFolders only work
        /// inside that window, where _files.Add has a list to write to.
        /// </summary>
        private TreeView _treesort;
        private List<TreeNode> _folders;
        private List<TreeNode> _files;
        /// <summary>
        /// Holds the rebuilt project root only while AddNodesToSolutionExplorer runs, and is
        /// cleared once the root is in the tree.
        /// </summary>
        private System.Windows.Forms.TreeNode newnode;

        /// <summary>
        /// Built lazily by ParentNodeMenu and reused on every reload, so the click handlers are
        /// attached only once.
        /// </summary>
        ContextMenuStrip _contextStrip;

        private K2ApplicationManager _applicationManager;

        public event System.EventHandler SolutionLoaded;
        public event System.EventHandler ProjectItemLoaded;
        public event System.EventHandler ProjectItemUnLoaded;

        /// <summary>
        /// Set by callers before an item is created. ApplicationManager_ItemCreated searches under
        /// the matching folder node and then sets this back to null, so the next creation searches
        /// the project root.
        /// </summary>
        private SourceCode.ProjectSystem.ProjectFolder _selectedFolder;

        /// <summary>
        /// BuildSolutionExplorer subscribes to application-manager and environment events, so the
        /// manager must be non-null and already able to supply the environment service at
        /// construction time.
        /// </summary>
        public K2SolutionExplorer(K2ApplicationManager ApplicationManager)
        {
            _applicationManager = ApplicationManager;
            BuildSolutionExplorer();
        }
        #region Properties

        /// <summary>
        /// Casts whatever is registered for IToolBoxContainer to the concrete container; a
        /// different implementation would raise InvalidCastException here.
        /// </summary>
        internal K2ToolBoxContainer KryptonNavigatorService
        {
            get
            {
                return (K2ToolBoxContainer)ApplicationManager.GetService(typeof(IToolBoxContainer));
            }
        }

        /// <summary>
        /// Same lookup pattern, with the host registered under IPanelHost and cast to its concrete
        /// type.
        /// </summary>
        private K2Host K2Host
        {
            get
            {
                return (K2Host)_applicationManager.GetService(typeof(IPanelHost));
            }
        }

        public K2ApplicationManager ApplicationManager
        {
            get
            {
                return _applicationManager;

            }
            set
            {
                _applicationManager = value;
            }
        }

        public ProjectFolder SelectedFolder
        {
            get
            {
                return _selectedFolder;
            }
            set
            {
                _selectedFolder = value;
            }
        }
        private TreeView _teeView;

        public TreeView TreeView1
        {
            get
            {
                return _teeView;
            }
            set
            {
                _teeView = value;
            }
        }

        /// <summary>
        /// Resolves the navigator through the toolbox service on each call, so pages added by
        /// BuildSolExplorer go to whichever navigator that service holds at the time.
        /// </summary>
        private KryptonNavigator KryptonNavigator
        {
            get
            {
                IToolBoxContainer panels = (IToolBoxContainer)this.ApplicationManager.GetService(typeof(IToolBoxContainer));
                return panels.KryptonNavigator;
            }
        }

        private K2Environment K2Environment
        {
            get
            {
                return (K2Environment)ApplicationManager.GetService(typeof(IK2Environment));
            }
        }

        private K2ExceptionManager K2ExceptionManager
        {
            get
            {
                return (K2ExceptionManager)ApplicationManager.GetService(typeof(IExceptionManager));
            }
        }
        #endregion
        #region Project Item Methods

        /// <summary>
        /// Switches the editor to the file behind iNode. It validates the file, refreshes the
        /// connection state, skips the work if this same file was the last one activated,
        /// deactivates the previous handler, opens or reuses the designer item, activates it, sets
        /// the header text, caches the item by GUID and raises ProjectItemLoaded. The whole
        /// sequence runs on the UI thread.
        /// </summary>
        private void ActivateProjectItem(object sender, TreeNode iNode, IPlugin plugin)
        {
            ApplicationManager.Wait = "Loading project item";
            // The cast requires a ProjectNodeItem tag; every caller checks for that before
            // calling.
            ProjectNodeItem node = (ProjectNodeItem)iNode.Tag;
            // A missing file ends the call before any handler is switched, so the current item
            // stays active.
            if (!System.IO.File.Exists(node.ProjectFile.FullFileName))
            {
                Shared.ShowErrorMessage(Resource2.String_Env_MsgTitelError, Resource2.String_Env_MsgFileDoesNotExist);
                return;
            }
            System.IO.File.SetLastAccessTime(node.ProjectFile.FullFileName, System.DateTime.Now);

            using (K2ConnectionTest connectionTest = new K2ConnectionTest(ApplicationManager))
            {
                // Comparing the error text before and after the test catches a connection change,
                // for example from an empty string to an error message. Clearing LastActivated
                // then stops the early return below from skipping the reload.
                string oldConnection = ApplicationManager.ConnectionError;
                ApplicationManager.ConnectionError = connectionTest.DoTest();
                // Reset it, because if we change the connection we will want to reload the process to synch it. 
                if (oldConnection != ApplicationManager.ConnectionError)
                {
                    ApplicationManager.LastActivated = string.Empty;
                }
            }

            this.EnableFooterControl(node.ProjectFile.FileName);

            //if this item is the one activated last, there is nothing more to do.
            if (node != null && node.ProjectFile != null && node.ProjectFile.Name != null && ApplicationManager.LastActivated == node.ProjectFile.FullFileName)
                return;


            // The old handler is deactivated and ProjectItemUnLoaded is raised before the new
            // handler replaces it, so subscribers see an unload before the next load.
            if (ApplicationManager != null && ApplicationManager.ActiveFileTypeHandler != null)
            {
                ApplicationManager.ActiveFileTypeHandler.DeActivate();
                ItemHasUnLoaded();
            }
            // The plugin must implement IFileTypeHandler, because the steps below call through
            // ActiveFileTypeHandler without a null check.
            ApplicationManager.ActiveFileTypeHandler = plugin as IFileTypeHandler;

            if (node.ProjectFile != null)
            {
                // DesignerLoaderItems caches designer items keyed by the file GUID as a string. A
                // hit puts the cached item on the node, which sends the flow into the reuse branch
                // below.
                if (ApplicationManager.DesignerLoaderItems.ContainsKey(node.ProjectFile.Guid.ToString()))
                {
                    node.ProjectItem = ApplicationManager.DesignerLoaderItems[node.ProjectFile.Guid.ToString()];
                }
                // The active GUID is set before any open call, so the handler opens with the right
                // file identity.
                this.K2Environment.ActiveProjectFileGuid = node.ProjectFile.Guid;
            }


            //if the item is not already loaded - its ok to create a new one.
            if (node.ProjectItem == null)
            {

                //Okay lets set the active folder 
                if (iNode.Parent.Tag is ProjectFolder)
                {
                    // Matches the parent node's display text against the active project's direct
                    // folder list. The first folder with the same name wins.
                    foreach (ProjectFolder f in this.K2Environment.ActiveProject.Folders)
                    {
                        if (f.Name == iNode.Parent.Text)
                        {
                            ApplicationManager.ActiveFileTypeHandler.ProjectFolder = f;
                            break;
                        }
                    }
                }
                else
                {
                    // A file sitting directly under the project root has no folder.
                    ApplicationManager.ActiveFileTypeHandler.ProjectFolder = null;
                }

                //close the open file
                if (node.ProjectFile.IsOpen)
                {
                    // Closes the file first, so OpenProjectItem starts from a closed file.
                    node.ProjectFile.Close();
                }
                try
                {
                    // In this branch nothing else sets K2Environment.ActiveItem, so the activation
                    // and heading steps below depend on OpenProjectItem having set it.
                    ApplicationManager.ActiveFileTypeHandler.OpenProjectItem(node.ProjectFile);
                }
                catch (Exception ex)
                {
                    // On failure the error is published and shown. LastActivated is not updated,
                    // so the next activation of this file runs the full sequence again.
                    this.K2ExceptionManager.PublishException(ex);
                    ShowError(ex.Message);
                    return;
                }
            }
            else
            {
                //if the project file is not open yet, open it first
                if (!node.ProjectFile.IsOpen)
                {
                    try
                    {
                        ApplicationManager.ActiveFileTypeHandler.OpenProjectItem(node.ProjectFile);
                    }
                    catch (Exception ex)
                    {
                        this.K2ExceptionManager.PublishException(ex);
                        ShowError(ex.Message);
                        return;
                    }
                }
                // A cached designer item becomes the active item without being reloaded from disk.
                this.K2Environment.ActiveItem = node.ProjectItem;
            }

            ApplicationManager.ActiveFileTypeHandler.ActivateProjectItem(this.K2Environment.ActiveItem);

            // change the heading text
            string[] fileType = node.ProjectFile.FileName.Split('.');
            // The heading comes from the text before the last dot. For example, "Orders.sodx"
            // splits into ["Orders","sodx"] and gives "Orders", and "a.b.sodx" gives "b". Any
            // other extension takes the name of the root component, which must be a Process or the
            // cast throws.
            if (fileType[fileType.Length - 1] == "sodx")
            {
                this.K2Host.KryptonHeaderGroup.ValuesPrimary.Heading = fileType[fileType.Length - 2];
            }
            else
            {
                this.K2Host.KryptonHeaderGroup.ValuesPrimary.Heading = ((Process)this.K2Environment.ActiveItem.RootComponent).Name;
            }

            //add the iprojectItem to our hashtable as a key
            if (node.ProjectItem == null)
            {
                // Only newly opened items are cached, and the ContainsKey guard keeps a GUID from
                // being added twice.
                if (!ApplicationManager.DesignerLoaderItems.ContainsKey(node.ProjectFile.Guid.ToString()))
                {
                    this.K2Environment.ActiveProjectFileGuid = node.ProjectFile.Guid;
                    ApplicationManager.DesignerLoaderItems.Add(node.ProjectFile.Guid.ToString(), this.K2Environment.ActiveItem);
                }
            }
            if (this.K2Environment.ActiveItem != null)
            {
                ItemHasLoaded();
            }
            // Records the full path that the early-return check compares against on the next
            // activation.
            ApplicationManager.LastActivated = node.ProjectFile.FullFileName;

            // A freshly activated item starts out unmodified.
            this.K2Environment.IsDirty = false;

            ApplicationManager.MainForm.Refresh();
        }


        /// <summary>
        /// Renames by copying rather than moving. It creates and saves a folder with the new name,
        /// copies every file of the old folder into it through AddExisting, deletes the old files
        /// and the old folder, then saves the project. Folders are looked up by name each time.
        /// Exceptions are published and not rethrown, so steps that already completed stay in
        /// effect.
        /// </summary>
        public void RenameFolder(string OldFolderName, string NewFolderName)
        {
            try
            {
                // Create the new Folder
                ProjectFolder newFolder = new ProjectFolder(NewFolderName);
                this.K2Environment.ActiveProject.Folders.Add(newFolder);
                this.K2Environment.ActiveProject.Folders[NewFolderName].Save();
                // Move the old files to the new folder
                foreach (ProjectFile file in this.K2Environment.ActiveProject.Folders[OldFolderName].Files)
                {
                    // Arguments are the target folder path with a trailing backslash, the file
                    // name, the source folder path and the target folder. The true flag matches
                    // the one drag-drop passes when the target is a folder.
                    ApplicationManager.AddExisting(this.K2Environment.ActiveProject.Folders[NewFolderName].FolderPath + "\\", file.FileName,
                                                     this.K2Environment.ActiveProject.Folders[OldFolderName].FolderPath + "\\", true, this.K2Environment.ActiveProject.Folders[NewFolderName]);
                }
                // Delete all the files i nthe old folder
                for (int x = 0; x <= this.K2Environment.ActiveProject.Folders[OldFolderName].Files.Count - 1; x++)
                {
                    // Deletion starts only after every file has been copied, so a failed copy
                    // stops the loop before any original is removed.
                    this.K2Environment.ActiveProject.Folders[OldFolderName].Files[x].Delete();
                }
                // Remove the old folder
                this.K2Environment.ActiveProject.Folders[OldFolderName].Delete();
                // One project save commits the new folder, the moved files and the removed folder
                // together.
                this.K2Environment.ActiveProject.Save();
            }
            catch (Exception ex)
            {
                this.K2ExceptionManager.PublishException(ex);
            }
        }

        /// <summary>
        /// Wraps TreeView1 in a navigator page with a 200×200 minimum size, so the constructor must
        /// have created the tree first.
        /// </summary>
        public void BuildSolExplorer()
        {
            KryptonPage page = new KryptonPage();

            page.TextTitle = Resource2.String_K2_SolutionExplorerTitel;
            page.Text = Resource2.String_K2_SolutionExplorerTitel;
            page.Controls.Add(this.TreeView1);
            page.MinimumSize = new Size(200, 200);
            page.ImageLarge = Resource2.Image_Environment_16x16;
            page.ImageMedium = Resource2.Image_Environment_16x16;
            page.ImageSmall = Resource2.Image_Environment_16x16;
            page.ToolTipTitle = Resource2.String_K2_SolutionExplorerTitel;
            page.ToolTipBody = Resource2.String_K2_SolutionToolBody;
            KryptonNavigator.Pages.Add(page);
        }

        #endregion

        #region Build Methods
        /// <summary>
        /// Creates the tree, sets a 12-pixel font and docks it to fill the page. It wires the drag,
        /// click and double-click handlers and subscribes to item creation and to active item and
        /// project changes, each of which leads to a forced reload.
        /// </summary>
        private void BuildSolutionExplorer()
        {
            this.TreeView1 = new System.Windows.Forms.TreeView();

            this.TreeView1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.TreeView1.ImageIndex = 0;

            this.TreeView1.AllowDrop = true;

            this.TreeView1.Name = Resource2.String_Enviroment_SolutionTreeName;
            this.TreeView1.Dock = DockStyle.Fill;
            this.TreeView1.Font = new System.Drawing.Font(Resource2.String_Enviroment_FontType, 12, GraphicsUnit.Pixel);
            this.TreeView1.ItemDrag += new ItemDragEventHandler(SolutionExplorer_ItemDrag);
            this.TreeView1.DragEnter += new DragEventHandler(SolutionExplorer_DragEnter);
            this.TreeView1.DragDrop += new DragEventHandler(SolutionExplorer_DragDrop);
            this.TreeView1.MouseDown += new MouseEventHandler(SolutionExplorer_MouseDown);
            this.TreeView1.NodeMouseDoubleClick += new TreeNodeMouseClickEventHandler(SolutionExplorer_NodeMouseDoubleClick);
            this.TreeView1.NodeMouseClick += new TreeNodeMouseClickEventHandler(SolutionExplorer_NodeMouseClick);
            this.ApplicationManager.ItemCreated += new System.EventHandler(this.ApplicationManager_ItemCreated);

            this.K2Environment.ActiveItemChanged += new EventHandler(K2Environment_ActiveItemChanged);
            this.K2Environment.ActiveProjectChanged += new EventHandler(K2Environment_ActiveProjectChanged);
        }

        /// <summary>
        /// Returns false at the first active-project file or folder name that no root node's Name
        /// matches, ignoring case, and true when all of them match. ReloadSolutionExplorer(false)
        /// skips the rebuild when this returns false. A project with no files and no folders
        /// returns true.
        /// </summary>
        public bool HasSolutionExplorerChanged()
        {
            // File names go through the same root-node lookup as folder names.
            foreach (ProjectFile file in this.K2Environment.ActiveProject.Files)
            {
                if (!this.DoesSolutionExplorerHaveFolder(file.Name.ToLower()))
                    return false;
            }

            foreach (ProjectFolder folder in this.K2Environment.ActiveProject.Folders)
            {
                // Look for this folder - a folder is small to do no worries with performance
                if (!this.DoesSolutionExplorerHaveFolder(folder.Name.ToLower()))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Only root nodes are compared, not their children, and both sides are lowercased. An
        /// empty tree returns false.
        /// </summary>
        public bool DoesSolutionExplorerHaveFolder(string name)
        {
            foreach (TreeNode node in TreeView1.Nodes)
            {
                if (node.Name.ToLower().Equals(name.ToLower()))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Takes a treenode and project folder and loads its contents into the treenode.
        /// </summary>
        /// <param name="node">node</param>
        /// <param name="fold">fold</param>
        private void LoadFolder(TreeNode node, ProjectFolder fold, bool IsSubFolder)
        {
            TreeNode folderNode = new TreeNode(fold.Name);

            folderNode.Tag = fold;
            folderNode.ImageKey = Resource2.String_AppMngr_NodeFolderImageKey;
            folderNode.SelectedImageKey = Resource2.String_AppMngr_NodeFolderImageKey;
            folderNode.ToolTipText = Resource2.String_AppMngr_NodeFolderToolTip;
            node.Nodes.Add(folderNode);

            foreach (ProjectFolder subFolder in fold.Folders)
            {
                LoadFolder(folderNode, subFolder, true);
            }
            foreach (ProjectFile projectFile in fold.Files)
            {
                AddProjectItem(folderNode, projectFile);
            }
        }
        /// <summary>
        /// Takes a treenode and project and loads its contents into the treenode.
        /// </summary>
        /// <param name="node">node</param>
        /// <param name="project">project</param>
        private void LoadProject(TreeNode node, Project project)
        {
            foreach (Project subProject in project.SubProjects)
            {
                TreeNode folderNode = new TreeNode(subProject.Name);
                folderNode.Tag = subProject;
                folderNode.ImageKey = Resource2.String_AppMngr_NodeSolutionImageKey;
                folderNode.ToolTipText = Resource2.String_AppMngr_NodeSolutionToolTip;
                node.Nodes.Add(folderNode);

                LoadProject(folderNode, subProject);
                // The name is assigned after the recursion, once the sub-project's own children
                // are built.
                folderNode.Name = folderNode.FullPath;
            }

            _treesort = new TreeView();
            _treesort.Nodes.Clear();

            _files = new List<TreeNode>();
            _folders = new List<TreeNode>();

            foreach (ProjectFolder folder in project.Folders)
            {
                LoadFolder(node, folder, false);
            }
            foreach (ProjectFile file in project.Files)
            {
                AddProjectItem(node, file);
            }

            // Only children tagged ProjectFolder or ProjectNodeItem are carried into the root that
            // goes into the tree.
            this.AddNodesToSolutionExplorer(node);

            // Resetting the scratch state means no later call sees lists from this load.
            _treesort = null;
            _folders = null;
            _files = null;
        }
        /// <summary>
        /// Populates the solution explorer
        /// </summary>
        public void ReloadSolutionExplorer(bool force)
        {
            if(!force && !this.HasSolutionExplorerChanged())
                return;

            ProjectFile last = null;

            // Remember last selected
            if (this.TreeView1.SelectedNode != null && this.TreeView1.SelectedNode.Tag is ProjectNodeItem)
            {
                // The file is remembered by object, and selection is restored by its GUID after
                // the rebuild.
                last = ((ProjectNodeItem)this.TreeView1.SelectedNode.Tag).ProjectFile;
            }
            TreeView1.Nodes.Clear();
            // A new image list is made on each reload. AddProjectItem then adds plugin and status
            // images to it by key.
            ImageList imageList=new ImageList();
            imageList.Images.Add(Resource2.String_AppMngr_TreeNodeProj, (System.Drawing.Image)Resource2.Image_K2Project_16x161);
            imageList.Images.Add(Resource2.String_AppMngr_TreeNodeFolder, (System.Drawing.Image)Resource2.Image_FolderClosed_16x16);
            TreeView1.ImageList = imageList;

            foreach (Project project in this.K2Environment.Projects)
            {
                // This node is only a template. LoadProject adds a sorted copy of it to the tree,
                // not the node itself.
                TreeNode node = new TreeNode(project.Name);
                node.Tag = project;
                node.ImageKey = Resource2.String_AppMngr_NodeSolutionImageKey;
                this.LoadProject(node, project);
            }

            try
            {
                // Only the first root is expanded and given the project menu.
                if (TreeView1.Nodes.Count > 0)
                {
                    // Expand and apply the context menu
                    TreeView1.Nodes[0].Expand();
                    TreeView1.Nodes[0].ContextMenuStrip = this.ParentNodeMenu();
                }
                // The lookup runs by GUID under the first root only, so a file under any other
                // project root is not reselected.
                if (last != null && this.TreeView1.Nodes.Count > 0)
                    this.TreeView1.SelectedNode = Shared.GetSelectedProjectFile(this.TreeView1.Nodes[0], last.Guid);
            }
            catch (Exception ex)
            {
                // Rethrown here, so SolutionLoaded is not raised when restoring the selection
                // fails.
                throw ex;
            }
            
            if (this.SolutionLoaded != null)
                this.SolutionLoaded(this, EventArgs.Empty);
        }

        /// <summary>
        /// Builds the root-node menu once. Index 0 is rename, 1 is add (with new, existing and
        /// folder sub-items), 2 is deploy and 3 is deployment package; later calls return the same
        /// strip.
        /// </summary>
        private ContextMenuStrip ParentNodeMenu()
        {
            if (this._contextStrip != null)
                return this._contextStrip;

            this._contextStrip = new ContextMenuStrip();

            ToolStripMenuItem[] toolBarMenuItems = new ToolStripMenuItem[4];
            for (int i = 0; i <= 3; i++)
            {
                toolBarMenuItems[i] = new ToolStripMenuItem();
            }

            toolBarMenuItems[0].Text = Resource2.String_K2_ContextMenuRename;
            toolBarMenuItems[0].Image = Resource2.Image_Edit_16x16;

            toolBarMenuItems[1].Text = Resource2.String_AppMngr_AddContextItem;
            toolBarMenuItems[1].Image = Resource2.Image_K2Process_16x16;

            toolBarMenuItems[2].Text = Resource2.String_AppMngr_DeployContextItem;
            toolBarMenuItems[2].Image = Resource2.Image_Deploy_16x16;

            toolBarMenuItems[3].Text = Resource2.String_Main_DeploymentPackage;
            toolBarMenuItems[3].Image = Resource2.Image_DeployPackage_16x16;

            ToolStripMenuItem sub;

            //New
            sub = new ToolStripMenuItem();
            sub.Text = Resource2.String_AppMngr_NewProccContextItem;
            sub.Image = Resource2.Image_K2Process_16x16;
            toolBarMenuItems[1].DropDown.Items.Add(sub);
            //Exist
            sub = new ToolStripMenuItem();
            sub.Text = Resource2.String_AppMngr_ExistProccContextItem;
            sub.Image = Resource2.Image_IncludeProcess_16x16;
            toolBarMenuItems[1].DropDown.Items.Add(sub);
            //Folder
            sub = new ToolStripMenuItem();
            sub.Text = Resource2.String_AppMngr_FolderContextItem;
            sub.Image = Resource2.Image_FolderClosed_16x16;
            toolBarMenuItems[1].DropDown.Items.Add(sub);

            this._contextStrip.Items.AddRange(toolBarMenuItems);

            toolBarMenuItems[0].Click += new System.EventHandler(this.Rename_Click);
            // The sub-item indices 0, 1 and 2 follow the order in which the sub-items were added
            // above.
            toolBarMenuItems[1].DropDown.Items[0].Click += new System.EventHandler(this.Add_Project_Item_Click);
            toolBarMenuItems[1].DropDown.Items[1].Click += new System.EventHandler(this.AddExisting_Project_Item_Click);
            toolBarMenuItems[1].DropDown.Items[2].Click += new System.EventHandler(this.Add_Folder_Click);
            toolBarMenuItems[2].Click += new System.EventHandler(this.Deploy_Click);
            toolBarMenuItems[3].Click += new System.EventHandler(this.DeploymentPackage_Click);

            return this._contextStrip;       
        }

        /// <summary>
        /// Reads and writes the tree's own image list, which ReloadSolutionExplorer replaces on
        /// every rebuild.
        /// </summary>
        public ImageList TreeViewImageList
        {
            get { return TreeView1.ImageList; }
            set { TreeView1.ImageList = value; }
        }

        /// <summary>
        /// This method loads the plagin for the project item based on its extension
        /// </summary>
        /// <param name="extenstion"></param>
        /// <returns></returns>
        private IFileTypeHandler GetPluginForExtension(string extenstion)
        {
            extenstion = extenstion.Replace(".", "");


            foreach (IPlugin plugin in this.ApplicationManager.Plugins)
            {
                if (plugin is IFileTypeHandler)
                {
                    if (((IFileTypeHandler)plugin).ProjectItemExtension == extenstion)
                        return plugin as IFileTypeHandler;
                }
            }
            return null;
        }
        /// <summary>
        /// Populates the project
        /// </summary>
        /// <param name="node">node</param>
        /// <param name="file">file</param>
        private void AddProjectItem(TreeNode node, ProjectFile file)
        {
            TreeNode Newnode = new TreeNode(file.Name);
            // The designer item starts out null; ActivateProjectItem fills it from the GUID cache
            // when one exists.
            ProjectNodeItem projectItem = new ProjectNodeItem(file, null);

            Newnode.Tag = projectItem;

            TreeViewImageList.Images.Add(Resource2.String_AppMngr_TreeNodeIPPathDoc, (Image)Resource2.Image_FolderClosed_16x16);
            TreeViewImageList.Images.Add(Resource2.String_AppMngr_TreeNodeGenFile, (Image)Resource2.Image_New_16x16);

            bool fileExists = System.IO.File.Exists(file.FullFileName);
            string strError = "Image_Main_Unavailable16";
            IFileTypeHandler plugin = this.GetPluginForExtension(System.IO.Path.GetExtension(file.FileName));
            if (plugin == null)
            {
                // The test matches "xsn" anywhere in the name, not just in the extension.
                if (file.Name.ToLower().Contains("xsn"))
                {
                    Newnode.SelectedImageKey = Resource2.String_AppMngr_TreeNodeIPPathDoc;
                    Newnode.ImageKey = Resource2.String_AppMngr_TreeNodeIPPathDoc;
                }
                else
                {
                    Newnode.SelectedImageKey = Resource2.String_AppMngr_TreeNodeGenFile;
                    Newnode.ImageKey = Resource2.String_AppMngr_TreeNodeGenFile;
                }
            }
            else
            {
                // For example, a handler for "abc" adds images under the include prefix plus "abc"
                // and the exclude prefix plus "abc".
                TreeViewImageList.Images.Add(Resource2.String_AppMngr_TreeNodeInclude + plugin.ProjectItemExtension, plugin.SolutionIncludeImage);
                TreeViewImageList.Images.Add(Resource2.String_AppMngr_TreeNodeExclude + plugin.ProjectItemExtension, plugin.SolutionExcludeImage);
                TreeViewImageList.Images.Add(strError, (Image)Resource2.Image_Unavailable_16x16);

                // A file present on disk shows its Excluded state, and a missing file shows the
                // unavailable image whatever that flag says.
                if (fileExists)
                {
                    if (file.Excluded)
                    {
                        Newnode.SelectedImageKey = Resource2.String_AppMngr_TreeNodeExclude + plugin.ProjectItemExtension;
                        Newnode.ImageKey = Resource2.String_AppMngr_TreeNodeExclude + plugin.ProjectItemExtension;
                    }
                    else
                    {
                        Newnode.SelectedImageKey = Resource2.String_AppMngr_TreeNodeInclude + plugin.ProjectItemExtension;
                        Newnode.ImageKey = Resource2.String_AppMngr_TreeNodeInclude + plugin.ProjectItemExtension;
                    }
                }
                else
                {
                    Newnode.SelectedImageKey = strError;
                    Newnode.ImageKey = strError;
                }

                // The tooltip shows the handler's extension, such as "abc".
                Newnode.ToolTipText = plugin.ProjectItemExtension;
            }

            node.Nodes.Add(Newnode);
        }

        /// <summary>
        /// Exceptions from splitting the name, such as a null name, are published rather than
        /// thrown to the caller.
        /// </summary>
        private void EnableFooterControl(string ProjectFileName)
        {
            try
            {
                string[] tempString = ProjectFileName.Split(new char[] { '.' });
            }
            catch (Exception ex)
            {
                this.K2ExceptionManager.PublishException(ex);
            }
        }

        /// <summary>
        /// Raises ProjectItemLoaded and then hides the guide panel, so the guide is hidden after
        /// every successful activation.
        /// </summary>
        public void ItemHasLoaded()
        {
            if (this.ProjectItemLoaded != null)
                this.ProjectItemLoaded(this, EventArgs.Empty);
            this.ApplicationManager.K2GuidePanel.Visable = false;
        }

        public void ItemHasUnLoaded()
        {
            if (this.ProjectItemUnLoaded != null)
                this.ProjectItemUnLoaded(this, EventArgs.Empty);
        }

        #endregion

        #region Context Item Logic
        /// <summary>
        /// Acts only when the selected node is a file. It clears Excluded and saves through the
        /// application manager. The node icon is not changed here and is picked again by
        /// AddProjectItem on the next reload.
        /// </summary>
        public void Include()
        {
            TreeNode tNode = TreeView1.SelectedNode;

            if (tNode != null)
            {
                if (tNode.Tag is ProjectNodeItem)
                {
                    ProjectFile pFile = ((ProjectNodeItem)tNode.Tag).ProjectFile;
                    if (pFile != null)
                    {
                        pFile.Excluded = false;
                        ApplicationManager.Save();
                    }

                }
            }
        }

        /// <summary>
        /// Mirrors Include but sets Excluded, with the same save and the same icon update on the
        /// next reload.
        /// </summary>
        public void Exclude()
        {
            TreeNode tNode = TreeView1.SelectedNode;

            if (tNode != null)
            {
                if (tNode.Tag is ProjectNodeItem)
                {
                    ProjectFile pFile = ((ProjectNodeItem)tNode.Tag).ProjectFile;
                    if (pFile != null)
                    {
                        pFile.Excluded = true;
                        ApplicationManager.Save();
                    }
                }
            }
        }

        #endregion

        #region ToolBar Button Methods
        /// <summary>
        /// Method for adding nodes to the project solution explorer
        /// </summary>
        /// <param name="node"></param>
        private void AddNodesToSolutionExplorer(TreeNode node)
        {
            try
            {

                // The new root takes the passed node's project, name and image key.
                newnode = new TreeNode(node.Text);
                newnode.Tag = node.Tag;
                newnode.ImageKey = node.ImageKey;

                // Files are sorted first, but the folders are added to the new root first.
                SortFiles(node);
                SortFolders(node);

                foreach (TreeNode n in this._folders)
                {
                    newnode.Nodes.Add(n);
                }

                foreach (TreeNode n in this._files)
                {
                    newnode.Nodes.Add(n);
                }

                node = newnode;

                TreeView1.Nodes.Add(node);
                newnode = null;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Moves the file children into a throwaway TreeView, sorts them by text with
        /// TreeView.Sort, appends them to _files in that order, then clears the helper tree.
        /// </summary>
        private void SortFiles(TreeNode NodesToAdd)
        {
            try
            {

                _treesort = new System.Windows.Forms.TreeView();
                _treesort.Nodes.Clear();
                foreach (TreeNode Nd in NodesToAdd.Nodes)
                {
                    if (Nd.Tag is ProjectNodeItem)
                    {
                        _treesort.Nodes.Add(Nd);
                    }
                }
                _treesort.Sort();
                foreach (TreeNode Nd in _treesort.Nodes)
                {
                    _files.Add(Nd);
                }
                _treesort.Nodes.Clear();
                _treesort = null;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Same technique for folder children, filling _folders; sub-project nodes match neither
        /// helper.
        /// </summary>
        private void SortFolders(TreeNode NodesToAdd)
        {
            try
            {
                _treesort = new System.Windows.Forms.TreeView();
                _treesort.Nodes.Clear();
                foreach (TreeNode Nd in NodesToAdd.Nodes)
                {
                    if (Nd.Tag is ProjectFolder)
                    {
                        _treesort.Nodes.Add(Nd);
                    }
                }
                _treesort.Sort();
                foreach (TreeNode Nd in _treesort.Nodes)
                {
                    _folders.Add(Nd);
                }
                _treesort.Nodes.Clear();
                _treesort = null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region Context Menu Methods

        private void Add_Folder_Click(object sender, System.EventArgs e)
        {
            this.K2Environment.NewFolder();
        }

        //ADD CALRELIO PROJECT ITEM
        private void Add_Project_Item_Click(object sender, System.EventArgs e)
        {
            // Creation ends in ApplicationManager_ItemCreated, which reloads the tree and
            // activates the new item.
            ApplicationManager.New();
        }

        //ADD EXISTING CALRELIO PROJECT ITEM
        private void AddExisting_Project_Item_Click(object sender, System.EventArgs e)
        {
            ApplicationManager.AddExisting();
        }

        //RENAME 
        private void Rename_Click(object sender, System.EventArgs e)
        {
            //Pop up a form to enter the new name
            using (frmProcessContent dlg = new frmProcessContent(TreeView1.SelectedNode.Text))
            {
                dlg.Titel = Resource2.String_K2_SolutionExplorer_ProjectRename;
                dlg.Function = Resource2.String_K2_SolutionExplorer_ProjectName;
                dlg.ShowDialog();
                if (dlg.DialogResult == DialogResult.OK)
                {
                    this.K2Environment.ActiveProject.Name = dlg.FunctionName;
                    TreeView1.TopNode.Text = dlg.FunctionName;
                    this.K2Environment.ActiveProject.Save();
                }
            }
        }

        //DEPLOY
        private void Deploy_Click(object sender, System.EventArgs e)
        {
            ApplicationManager.Deploy();
        }
        //DEPLOYMENT PACKAGE PROJECT
        private void DeploymentPackage_Click(object sender, System.EventArgs e)
        {
            ApplicationManager.DeployPackage();
        }

        #endregion
        #region Context Item Methods

        /// <summary>
        /// Runs after an item is created. It forces a reload and returns early when the tree is
        /// empty or the read-only check on the first project file fails. Otherwise it finds the
        /// node named NewlyActivatedProjectItemName, either under the selected folder or directly
        /// under the first root, and activates it with each handler whose extension matches.
        /// Finally it surfaces any connection error and records the project in the recent list.
        /// </summary>
        private void ApplicationManager_ItemCreated(object sender, System.EventArgs e)
        {
            //Repopulate our TreeView to make sure its showing right
            this.ReloadSolutionExplorer(true);
           
            ApplicationManager.Wait = "Loading project item";

            if (TreeView1.Nodes.Count == 0)
                return;

            // In order to make sure that the file is not loaded twice, we need to check for a read only flag.
            if (this.K2Environment.ActiveProject != null && this.K2Environment.ActiveProject.Files.Count != 0)
                if (!Shared.CheckReadOnly(this.K2Environment.ActiveProject.Files[0].FullFileName, false))
                    return;


            // An empty new-item name falls back to the first project file's name, so that file is
            // activated.
            if (ApplicationManager.NewlyActivatedProjectItemName != null && this.K2Environment != null && this.K2Environment.ActiveProject != null && this.K2Environment.ActiveProject.Files.Count > 0)
            {
                if (ApplicationManager.NewlyActivatedProjectItemName.Equals(string.Empty))
                    ApplicationManager.NewlyActivatedProjectItemName = this.K2Environment.ActiveProject.Files[0].Name;
            }
            //if a folder is selected, the new item is found below that folder's node
            string[] tempString = null;
            if (_selectedFolder != null)
            {
                //Find parent.
                int ParentIndex = 0;
                // ParentIndex stays 0 when no child of the first root has the folder's name, so
                // the search then looks under the first child instead.
                for (int i = 0; i <= TreeView1.Nodes[0].Nodes.Count - 1; i++)
                {
                    if (TreeView1.Nodes[0].Nodes[i].Text == _selectedFolder.Name)
                    {
                        ParentIndex = i;
                        break;
                    }
                }

                if (TreeView1.Nodes.Count > 0 && TreeView1.Nodes[0].Nodes.Count > 0)
                {
                    for (int i = 0; i <= TreeView1.Nodes[0].Nodes[ParentIndex].Nodes.Count - 1; i++)
                    {
                        TreeNode selNode = TreeView1.Nodes[0].Nodes[ParentIndex].Nodes[i];

                        if (selNode.Text == ApplicationManager.NewlyActivatedProjectItemName && selNode.Tag is ProjectNodeItem)
                        {
                            foreach (IPlugin plugin in this.ApplicationManager.Plugins)
                            {
                                if (plugin is IFileTypeHandler)
                                {
                                    tempString = (((ProjectNodeItem)selNode.Tag).ProjectFile.FileName).Split(new char[] { '.' });
                                    // The extension is the last dot segment, for example "abc"
                                    // from "Order.abc". There is no break, so every handler with
                                    // that extension triggers an activation.
                                    if (((IFileTypeHandler)plugin).ProjectItemExtension == tempString[tempString.Length - 1])
                                        this.ActivateProjectItem(sender, selNode, plugin);
                                }
                            }
                        }
                    }
                }
                // Cleared so the next creation searches the project root unless a folder is chosen
                // again.
                _selectedFolder = null;
            }
            else
            {
                //Get to the current parent node.
                for (int i = 0; i <= TreeView1.Nodes[0].Nodes.Count - 1; i++)
                {
                    TreeNode selNode = TreeView1.Nodes[0].Nodes[i];

                    if (selNode.Text == ApplicationManager.NewlyActivatedProjectItemName && selNode.Tag is ProjectNodeItem)
                    {
                        foreach (IPlugin plugin in this.ApplicationManager.Plugins)
                        {
                            if (plugin is IFileTypeHandler)
                            {
                                tempString = (((ProjectNodeItem)selNode.Tag).ProjectFile.FileName).Split(new char[] { '.' });
                                if (((IFileTypeHandler)plugin).ProjectItemExtension == tempString[tempString.Length - 1])
                                    this.ActivateProjectItem(sender, selNode, plugin);
                            }
                        }
                    }
                }
            }

            // Reports a connection error that a preceding activation stored in ConnectionError.
            if (this.ApplicationManager.ConnectionError != string.Empty)
            {
                this.ApplicationManager.Message = this.ApplicationManager.ConnectionError;
            }

            // Add to the recent projects list
            using (MelneLinConfiguration cobj = new MelneLinConfiguration())
            {
                cobj.AddToRecentProjects(ApplicationManager);
            }
        }

        #endregion

        #region Solution Explorer NODE EVENTS

        private void SolutionExplorer_MouseDown(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Moves the dragged file to the folder or project under the cursor. Pending edits are
        /// saved first. The move is skipped when a same-named node of the same kind already sits
        /// directly under the target. Otherwise it copies through AddExisting to a matching
        /// top-level folder or to the project root. Exceptions are published, not thrown.
        /// </summary>
        private void SolutionExplorer_DragDrop(object sender, DragEventArgs e)
        {
            //This function Handles the program's behavior when we drop anything on the
            //TreeView.  It inserts the Sub-Node into the new node and deletes the old one
            try
            {
                // DragEventArgs gives screen coordinates, so they are converted to client
                // coordinates before hit-testing; a drop on empty space gives a null target and
                // does nothing.
                System.Drawing.Point targetPoint = TreeView1.PointToClient(new System.Drawing.Point(e.X, e.Y));

                System.Windows.Forms.TreeNode targetNode = TreeView1.GetNodeAt(targetPoint);

                ProjectFolder nodeFolder = null;

                bool match = false;
                bool matchFolder = false;

                string targetFileName = string.Empty;
                string sourceFilePath = string.Empty;
                string toPath = string.Empty;
                bool reopen = false;

                // Saving first means unsaved edits are in the file before it is copied.
                if (this.K2Environment.IsDirty)
                {
                    this.ApplicationManager.Save();
                }


                if (targetNode != null)
                {
                    // if the source and the target node are the same do nothing
                    if (targetNode.Tag is ProjectFolder || targetNode.Tag is Project)
                    {
                        foreach (TreeNode node in targetNode.Nodes)
                        {
                            if (node.Text == this.sourceNode.Text)
                            {
                                if (node.Tag is ProjectFolder && this.sourceNode.Tag is ProjectFolder)
                                    match = true;
                                else if (node.Tag is ProjectNodeItem && this.sourceNode.Tag is ProjectNodeItem)
                                    match = true;
                            }
                        }
                    }
                    // A drop on a file node also reaches this branch. It then lands in the project
                    // root, unless the file node's text equals a folder name.
                    if (!match)
                    {
                        //should always do a move.
                        TreeNode newTreeNode = new TreeNode(sourceNode.Text, this._nodeImageIndex, this._nodeImageIndex);
                        // The source must be a file node. A dragged project node fails this cast,
                        // and the catch below publishes the error.
                        targetFileName = ((ProjectNodeItem)sourceNode.Tag).ProjectFile.FileName;
                        // Find the two folders to transer to and from.
                        foreach (ProjectFolder fold in ApplicationManager.K2Environment.ActiveProject.Folders)
                        {
                            if (fold.Name == targetNode.Text)
                            {
                                // The target folder comes from the drop node's tag, and nodeFolder
                                // records the source's parent folder when there is one.
                                toPath = (((ProjectFolder)targetNode.Tag).FolderPath) + "\\";
                                sourceFilePath = (((ProjectNodeItem)sourceNode.Tag).ProjectFile.FolderPath) + "\\";
                                if (sourceNode.Parent.Tag is ProjectFolder)
                                {
                                    nodeFolder = sourceNode.Parent.Tag as ProjectFolder;
                                }
                                matchFolder = true;
                                break;
                            }
                        }
                        // When no top-level folder name matches the drop target, the file goes to
                        // the project's root path.
                        if (!matchFolder)
                        {
                            toPath = (ApplicationManager.K2Environment.ActiveProject.FolderPath) + "\\";
                            sourceFilePath = (((ProjectNodeItem)sourceNode.Tag).ProjectFile.FolderPath) + "\\";
                            if (sourceNode.Parent.Tag is ProjectFolder)
                            {
                                nodeFolder = sourceNode.Parent.Tag as ProjectFolder;
                            }
                        }
                        // The matchFolder flag tells AddExisting whether the destination is a
                        // folder or the project root.
                        ApplicationManager.AddExisting(toPath, targetFileName, sourceFilePath, matchFolder, nodeFolder);
                        TreeView1.SelectedNode = sourceNode;
                        reopen = true;
                    }
                }
                // After a move, the active editor is closed if it holds a file with the moved
                // file's name.
                if (reopen)
                {
                    //first check if it is open
                    if (this.ApplicationManager.ActiveFileTypeHandler != null &&
                        this.ApplicationManager.ActiveFileTypeHandler.ProjectFile != null &&
                        this.ApplicationManager.ActiveFileTypeHandler.ProjectFile.FileName != null &&
                        this.ApplicationManager.ActiveFileTypeHandler.ProjectFile.FileName.Equals(targetFileName))
                    {
                        this.ApplicationManager.ActiveFileTypeHandler.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                this.K2ExceptionManager.PublishException(ex);
            }
        }

        /// <summary>
        /// Only text payloads are accepted, which is what ItemDrag sends. Any other drag shows the
        /// no-drop effect.
        /// </summary>
        private void SolutionExplorer_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.Text))
            {
                e.Effect = DragDropEffects.Move;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Selects the dragged node and ignores untagged and folder nodes. It records sourceNode
        /// for the drop and starts the drag with the node's ToString text as the payload, while the
        /// drop uses sourceNode rather than that text.
        /// </summary>
        private void SolutionExplorer_ItemDrag(object sender, ItemDragEventArgs e)
        {
            TreeView1.SelectedNode = (TreeNode)e.Item;


            if (TreeView1.SelectedNode == null)
                return;
            if (TreeView1.SelectedNode.Tag == null)
                return;

            //if is folder don't drag
            if (TreeView1.SelectedNode.Tag is ProjectFolder)
                return;

            TreeView treeView = (TreeView)sender;
            sourceNode = (TreeNode)e.Item;
            _nodeImageIndex = 4;
            treeView.DoDragDrop(e.Item.ToString(), DragDropEffects.Move | DragDropEffects.Copy);

        }

        /// <summary>
        /// Selects the node on any button, so a right-click selects before the menu shows. File and
        /// folder nodes get a freshly built tree menu. Other tags leave the previous tree menu in
        /// place, and the root node has its own strip from ParentNodeMenu.
        /// </summary>
        private void SolutionExplorer_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            TreeView1.SelectedNode = e.Node;

            using (ContextMenuHandler cmHandler = new ContextMenuHandler(this.ApplicationManager))
            {
                if (TreeView1 != null)
                    if (TreeView1.SelectedNode != null)
                        if (TreeView1.SelectedNode.Tag != null)
                        {
                            object tag = TreeView1.SelectedNode.Tag;
                            if (tag is ProjectNodeItem)
                            {
                                this.TreeView1.ContextMenuStrip = cmHandler.BuildContextMenus((ProjectNodeItem)tag);
                            }
                            else if (tag is ProjectFolder)
                            {
                                this.TreeView1.ContextMenuStrip = cmHandler.BuildContextMenus();
                            }
                        }
            }
        }

        /// <summary>
        /// For file nodes, each handler whose extension matches activates the item, but only when
        /// Shared.CheckReadOnly returns true, and then any connection error is shown as the
        /// message. The navigator page is toggled after every double-click, whatever the node kind.
        /// </summary>
        private void SolutionExplorer_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Node.Tag is ProjectNodeItem)
            {
                foreach (IPlugin plugin in this.ApplicationManager.Plugins)
                {
                    if (plugin is IFileTypeHandler)
                    {

                        if (((IFileTypeHandler)plugin).ProjectItemExtension == Shared.GetFileExtension(((ProjectNodeItem)e.Node.Tag).ProjectFile.FileName))
                        {
                            if (Shared.CheckReadOnly(((ProjectNodeItem)e.Node.Tag).ProjectFile.FullFileName, false))
                            {
                                this.ActivateProjectItem(sender, e.Node, plugin);
                                if (this.ApplicationManager.ConnectionError != string.Empty)
                                {
                                    this.ApplicationManager.Message = this.ApplicationManager.ConnectionError;
                                }
                            }
                        }
                    }
                }
            }

            this.KryptonNavigatorService.TogglePageInNavigationPanel(Resource2.String_K2_SolutionExplorerTitel);
        }
        #endregion
        #region Error Box methods
        /// <summary>
        /// Shows the error as a modal dialog owned by the main form and disposes it on close.
        /// </summary>
        private void ShowError(string error)
        {
            using (frmErrorMsg errorForm = new frmErrorMsg())
            {
                errorForm.Error = error;
                errorForm.MsgTitel = Resource2.String_Process_MelneLin;
                errorForm.MessageType = frmErrorMsg.MesseageboxType.Error.ToString();
                errorForm.ShowDialog(this._applicationManager.MainForm);
            }
        }
        #endregion





        /// <summary>
        /// Any change of the active item rebuilds the tree, bypassing the change check.
        /// </summary>
        private void K2Environment_ActiveItemChanged(object sender, EventArgs e)
        {
            this.ReloadSolutionExplorer(true);
        }

        /// <summary>
        /// Any change of the active project also forces a full rebuild.
        /// </summary>
        private void K2Environment_ActiveProjectChanged(object sender, EventArgs e)
        {
            this.ReloadSolutionExplorer(true);
        }

        #region IDisposable Members
        private bool _disposed = false;

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
            }
        }
        #endregion
    }
      
}
