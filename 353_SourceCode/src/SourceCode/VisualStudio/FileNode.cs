/*
 * Binds a project-hierarchy file node to a SourceCode.ProjectSystem.ProjectFile model object and
 * keeps the two in step in both directions. The constructor reads the Link and Visible metadata,
 * caches an absolute URL and starts a selection listener. Assigning ProjectFile moves the
 * PropertyChanged, AnyItemAdded and AnyItemRemoving subscriptions to the new model object
 * (EnableEvents/DisableEvents, guarded by _isSubscribed). Model changes then drive renames, icon
 * updates, visibility, reparenting and the mirroring of extender sub projects and their references
 * as NestedProjectNode children. Renames set IsRenaming so AddChild and the model handler skip
 * their work, and include/exclude swap the ItemNode between a real MSBuild item and a virtual
 * element.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Project;
using OleConstants = Microsoft.VisualStudio.OLE.Interop.Constants;
using SourceCode.Framework;
using SourceCode.ProjectSystem;
using SourceCode.Workflow.Authoring;
using Microsoft.VisualStudio.Designer.Interfaces;
using System.CodeDom.Compiler;

namespace SourceCode.VisualStudio
{
    /// <summary>
    /// Represents a file that is part of the project.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "float")]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [ComVisible(true)]
    public class FileNode : Microsoft.VisualStudio.Project.FileNode
    {
        /// <summary>
        /// Chains to the two-argument constructor first, so the URL, linked/hidden flags and
        /// selection listener already exist; a dependent node also has HasParentNodeNameRelation
        /// turned off.
        /// </summary>
        public FileNode(ProjectNode root, ProjectElement e, bool treatAsDependentNode) : this(root,e)
        {
            _treatAsDependentNode = treatAsDependentNode;
            if (_treatAsDependentNode)
                this.HasParentNodeNameRelation = false;
        }

        #region Fields
        /// <summary>
        /// Created on first read of VSProjectItem and dropped in Close.
        /// </summary>
        private VSLangProj.VSProjectItem vsProjectItem;
        /// <summary>
        /// Set from the Visible metadata in the constructor and by
        /// SetProperty(VSHPROPID_IsHiddenItem); reported back through GetProperty.
        /// </summary>
        private bool _isHiddenItem = false;
        
        /// <summary>
        /// Created and initialised in the constructor, disposed in Close.
        /// </summary>
        SelectionElementValueChangedListener selectionChangedListener;

        /// <summary>
        /// Node properties exposed when a file node is selected in the UI (e.g. solution explorer).
        /// </summary>
        private Microsoft.VisualStudio.Project.NodeProperties nodeProperties;

        /// <summary>
        /// Unique file node url
        /// </summary>
        private String fileUrl;
        /// <summary>
        /// True when the evaluated Link metadata is non-empty; a linked node gets the shortcut
        /// overlay and cannot be deleted from storage.
        /// </summary>
        private bool _isLinked = false;

        /// <summary>
        /// If Node is in IsRenaming state.
        /// </summary>
        private bool _isRenaming = false;
        /// <summary>
        /// True while the node is excluded from the project and backed by a virtual element; it
        /// picks the excluded icon, the blank state icon and the include/exclude commands, and
        /// makes Remove skip project-file edits.
        /// </summary>
        private bool _isNonMember = false;
        /// <summary>
        /// Assign only through the ProjectFile property so the event subscriptions move with the
        /// object.
        /// </summary>
        private SourceCode.ProjectSystem.ProjectFile _projectFile;
        /// <summary>
        /// True from EnableEvents until the next DisableEvents, even when no project file was
        /// present; it keeps the handlers from being attached twice.
        /// </summary>
        private bool _isSubscribed = false;
        /// <summary>
        /// Fixed at construction; selects the dependent icons and the QueryStatusOnDependentNode
        /// command path.
        /// </summary>
        private bool _treatAsDependentNode;
        /// <summary>
        /// Cached by GetDocumentManager and cleared in Close.
        /// </summary>
        private FileDocumentManager _manager;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor for the FileNode
        /// </summary>
        public FileNode(ProjectNode root, ProjectElement e) : base(root,e)
        {
            // Any non-empty Link value marks the node as linked.
            this._isLinked = !String.IsNullOrEmpty(ItemNode.GetEvaluatedMetadata(ProjectFileConstants.Link));
            // Visible only counts when it parses as a bool, so missing or unparsable metadata
            // leaves the node visible; "False" hides it.
            if (bool.TryParse(ItemNode.GetEvaluatedMetadata("Visible"),out bool foundVisible))
            {
                _isHiddenItem = !foundVisible;
            }

            // The URL is built from the raw Include metadata, resolved against the project base
            // when relative.
            this.ResetUrl(ItemNode.GetMetadata(ProjectFileConstants.Include));

            // The listener gets a service provider wrapped around the root's OLE provider and is
            // started at once, so it runs for the node's whole lifetime until Close.
            selectionChangedListener = new SelectionElementValueChangedListener(new ServiceProvider((Microsoft.VisualStudio.OLE.Interop.IServiceProvider)(root.GetService(typeof(Microsoft.VisualStudio.OLE.Interop.IServiceProvider)))),root);
            selectionChangedListener.Init();
        }

        #endregion

        /// <summary>
        /// Unloads all extender projects from the VS solution (and thus KO solution) for the FileNode
        /// </summary>
        public void UnloadExtenderProjects()
        {
            // Only a project file whose loaded content is an ISubProjectContainer owns extender
            // sub projects; a null ProjectFile or other content does nothing. Each sub project's
            // nested node is removed, then the hierarchy is refreshed once.
            if (ProjectFile != null && ProjectFile.Content is ISubProjectContainer)
            {
                foreach (SubProject subProject in ((ISubProjectContainer)ProjectFile.Content).SubProjects)
                {
                    this.RemoveSubProject(subProject);
                }

                this.OnInvalidateItems(this);
            }
        }

        /// <summary>
        /// Tries a recursive delete of the folder; if that throws, it falls back to deleting each
        /// file under it one by one, ignoring per-file failures, so folders may remain. Nothing
        /// happens when the folder is absent or ProjectFile is null.
        /// </summary>
        private void ClearDirectory(string dirPath)
        {
            if (Directory.Exists(dirPath))
            {
                try
                {
                    if (ProjectFile == null)
                        return;
                    var currentDirectory = Directory.GetCurrentDirectory();
                    // When the process's current directory is the folder itself (compared ignoring
                    // case), it is moved to the project file's folder before the delete.
                    if (string.Compare(currentDirectory, dirPath, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        Directory.SetCurrentDirectory(ProjectFile.FolderPath);
                    }
                    currentDirectory = null;
                    Directory.Delete(dirPath, true);
                }
                catch
                {
                    var files = Directory.GetFiles(dirPath, "*.*", SearchOption.AllDirectories);
                    foreach (var file in files)
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch
                        { }
                    }
                }
            }
        }

        /// <summary>
        /// Loads all extender projects from the VS solution (and thus KO solution) for the FileNode
        /// </summary>
        public void LoadExtenderProjects()
        {
            // AddSubProject skips sub projects that already have a nested node, so calling this
            // again adds no duplicates.
            if (ProjectFile != null && ProjectFile.Content is ISubProjectContainer)
            {
                foreach (SubProject subProject in ((ISubProjectContainer)ProjectFile.Content).SubProjects)
                {
                    this.AddSubProject(subProject);
                }
            }
        }

        /// <summary>
        /// A rooted name is used as is; a relative one is resolved against the project's BaseURI,
        /// so "Forms\A.kprx" becomes the full path under the project folder. Every rename path must
        /// call this, because Url returns only the stored value.
        /// </summary>
        internal void ResetUrl(String newName)
        {
            Url url;
            if (Path.IsPathRooted(newName))
            {
                url = new Url(newName);
            }
            else
            {
                url = new Url(ProjectMgr.BaseURI, newName);
            }

            this.fileUrl = url.AbsoluteUrl;
        }

        #region Overridden Methods

        /// <summary>
        /// Returns the value cached by ResetUrl, not one derived again from ItemNode.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
        public override string Url
        {
            get { return this.fileUrl; }
        }

        /// <summary>
        /// Reloads the file node.
        /// </summary>
        protected internal override void ReloadItem(uint reservered)
        {
            // The cached properties object is dropped so NodeProperties rebuilds it from the
            // reloaded item.
            base.ReloadItem(reservered);
            this.nodeProperties = null;
        }

        /// <summary>
        /// Gets the sort priority of the node.
        /// </summary>
        public override int SortPriority
        {
            // Every file node sorts with the same fixed priority of 1000.
            get
            {
                return 1000;
            }
        }

        /// <summary>
        /// Gets the icon handle to be displayed in the hierarchy.
        /// </summary>
        /// <param name="open">Flag determining open or closed icon</param>
        /// <returns>Icon handle.</returns>
        public override object GetIconHandle(bool open)
        {
            // The icon is chosen in this order: excluded files get the ExcludedFile icon,
            // dependent nodes use ImageIndex whether or not the file is on disk, files missing on
            // disk get MissingFile, and only then does the base choose.
            if (_isNonMember)
                return ProjectMgr.ImageHandler.GetIconHandle((int)ProjectNode.ImageName.ExcludedFile);

            if (this._treatAsDependentNode)
                return ProjectMgr.ImageHandler.GetIconHandle(this.ImageIndex);

            if (!File.Exists(this.Url))
                return ProjectMgr.ImageHandler.GetIconHandle((int)ProjectNode.ImageName.MissingFile);

            return base.GetIconHandle(open);
        }

        /// <summary>
        /// Gets an image index that is based on file extension.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA1806")]
        public override int ImageIndex
        {
            get
            {
                // Non-members return -1. Dependent nodes show DependentFile or MissingFile
                // depending on CanShowDefaultIcon. Otherwise the extension is lower-cased first,
                // so "A.KPRX" gives ImageOffset + 3 and ".sodx" gives ImageOffset + 2; any other
                // extension falls to the base.
                if (!this._isNonMember)
                {
                    if (_treatAsDependentNode)
                    {
                        if (CanShowDefaultIcon())
                        {
                            return (int)ProjectNode.ImageName.DependentFile;
                        }

                        return (int)ProjectNode.ImageName.MissingFile;
                    }

                    string strFileExt = Path.GetExtension(this.FileName);
                    if (!string.IsNullOrEmpty(strFileExt))
                    {
                        switch (strFileExt.ToLower())
                        {
                            case ".kprx":
                                return ProjectNode.ImageOffset + 3;

                            case ".sodx":
                                return ProjectNode.ImageOffset + 2;
                        }
                    }
                    // ask the project manager for the icon to use.
                    return base.ImageIndex;
                }
                return -1;
            }
        }
        #endregion

        #region Additional properties
        /// <summary>
        /// The model container of this node's ProjectFile, only when it implements
        /// IProjectFilesContainer; null when there is no ProjectFile or the container is of another
        /// type.
        /// </summary>
        internal IProjectFilesContainer ProjectFileContainer
        {
            get
            {
                if (ProjectFile != null)
                    return ProjectFile.Container as IProjectFilesContainer;

                return null;
            }
        }

        /// <summary>
        /// After the base adds the child, the child is bound to the model unless a rename is
        /// running or this file has no files container. During a rename the nodes are moved by the
        /// base, and RenameFileNode carries the binding over itself.
        /// </summary>
        public override void AddChild(Microsoft.VisualStudio.Project.HierarchyNode node)
        {
            base.AddChild(node);

            if (!IsRenaming && ProjectFileContainer != null)
            {
                //node is a file? file is part of project structure?
                if (node is FileNode && ((FileNode)node).ProjectFile == null && !((FileNode)node).IsRenaming && !node.ItemNode.IsVirtual)
                {
                    // The child file is looked up in the container by file name only. An existing
                    // entry is reused and pointed at the child's MSBuild item; otherwise a file
                    // that exists on disk gets a new ProjectFile added to the container. Either
                    // way the child's model is made to depend on this file.
                    var fileNode = node as FileNode; //who added nested file node
                    string fileName = System.IO.Path.GetFileName(fileNode.Url);

                    //part of only if exist in container
                    if (ProjectFileContainer.Files.Contains(fileName))
                    {
                        fileNode.ProjectFile = ProjectFileContainer.Files[fileName] as SourceCode.ProjectSystem.ProjectFile;
                        if (fileNode.ProjectFile != null)
                            fileNode.ProjectFile.BuildItem = node.ItemNode.Item;
                    }
                    else if (File.Exists(fileNode.Url))
                    {
                        // This node's project file is opened only when its content is not loaded,
                        // and only then closed again, so an already open file stays open.
                        bool needToClose = false;

                        fileNode.ProjectFile = new SourceCode.ProjectSystem.ProjectFile(fileNode.ItemNode.Item);
                        if (ProjectFile.Content == null)
                        {
                            ProjectFile.Open(false);
                            needToClose = true;
                        }

                        ProjectFileContainer.Files.Add(fileNode.ProjectFile);

                        if (needToClose)
                            ProjectFile.Close();
                    }

                    if (fileNode.ProjectFile != null)
                        fileNode.ProjectFile.DependsOn = ProjectFile;

                }
                //container added to project structure node , extender?
                else if (node is NestedProjectNode && ((NestedProjectNode)node).SubProject == null && !node.ItemNode.IsVirtual)
                {
                    // The nested node's caption is the sub project key. A sub project with that
                    // name is reused; otherwise a new one is loaded from the nested node's Url and
                    // added to this file's container.
                    NestedProjectNode nestedProjectNode = node as NestedProjectNode;
                    string newProjectName = nestedProjectNode.Caption;

                    bool needToClose = false;

                    // ProjectFile is non-null here because ProjectFileContainer, checked above, is
                    // derived from it.
                    if (ProjectFile.Content == null)
                    {
                        ProjectFile.Open(false);
                        needToClose = true;
                    }

                    ISubProjectContainer subProjectContainer = ProjectFile.Content as ISubProjectContainer;
                    if (subProjectContainer != null)
                    {
                        //nested project node is still in subproject -> just update
                        if (subProjectContainer.SubProjects.Contains(newProjectName))
                        {
                            nestedProjectNode.SubProject = (SubProject)subProjectContainer.SubProjects[newProjectName];
                            Debug.Assert(nestedProjectNode.SubProject.Container != null, "Sub Project has no container");
                        }
                        else
                        {
                            nestedProjectNode.SubProject = new SubProject();
                            nestedProjectNode.SubProject.Load(nestedProjectNode.Url);
                            subProjectContainer.SubProjects.Add(nestedProjectNode.SubProject);
                            Debug.Assert(nestedProjectNode.SubProject.Container != null, "Sub Project has no container");
                        }
                    }
                    if (needToClose)
                        ProjectFile.Close();
                }
            }
        }

        /// <summary>
        /// The document window is closed first; if the user aborts, nothing is removed. Otherwise
        /// the project file is checked out (members only, a cancel throws), children and the parent
        /// link are removed, then the MSBuild item, then the file on disk when requested, then the
        /// tracker and the model are updated.
        /// </summary>
        public override void Remove(bool removeFromStorage)
        {
            //if this project was opened in doc window - close
            DocumentManager manager = this.GetDocumentManager();

            const __FRAMECLOSE closeDocument = (__FRAMECLOSE)0x10100;
            const __FRAMECLOSE closeDocumentPreserveDirty = (__FRAMECLOSE)0x10400;

            // Close the document window
            if (manager != null)
            {
                // Removing from storage uses the close flag named closeDocument; otherwise
                // closeDocumentPreserveDirty is used.
                int close = manager.Close(removeFromStorage ? closeDocument : closeDocumentPreserveDirty);
                if (close == VSConstants.E_ABORT)
                {
                    return;
                }
            }

            if (!_isNonMember && !this.ProjectMgr.QueryEditProjectFile(false))
            {
                throw Marshal.GetExceptionForHR(OleConstants.OLE_E_PROMPTSAVECANCELLED);
            }

            this.OnItemDeleted();

            // The moniker is taken before the node is detached, for the tracker notification
            // below.
            string path = this.GetMkDocument();

            // Remove children
            HierarchyNode child = this.FirstChild;
            while (child != null)
            {
                child.Remove(false);

                child = child.NextSibling;
            }

            if (this.Parent != null)
            {
                this.Parent.RemoveChild(this);
            }

            string documentPath = this.GetMkDocument();
            if (!_isNonMember)
                this.ItemNode.RemoveFromProjectFile();

            if (removeFromStorage)
            {
                this.DeleteFromStorage(documentPath);
            }

            CloseDocumentWindow(this);

            // GetRemoveFileFlags returns one flag per path passed, so the single path here uses
            // flags[0].
            string[] dummy = new string[] { path };
            VSREMOVEFILEFLAGS[] flags = this.GetRemoveFileFlags(dummy);
            Debug.Assert(flags != null, "At least an empty array should be returned for the GetRemoveFileFlags");
            if (!_isNonMember)
                this.ProjectMgr.Tracker.OnItemRemoved(path, flags[0]);
            OnInvalidateItems(this.Parent);
            // The model is deleted when removing from storage and it still has a container;
            // otherwise it is only removed. Setting ProjectFile to null then unsubscribes this
            // node from it.
            if (ProjectFile != null)
            {
                if (removeFromStorage && ProjectFile.Container != null)
                    ProjectFile.Delete();
                else
                    ProjectFile.Remove();
                ProjectFile = null;
            }
        }

        public override void RemoveChild(HierarchyNode node)
        {
            base.RemoveChild(node);
        }

        /// <summary>
        /// Gets the automation object for the file node
        /// </summary>
        public override Microsoft.VisualStudio.Project.NodeProperties NodeProperties
        {
            // Built on first read by CreatePropertiesObject; ReloadItem and Close clear it so it
            // is built again.
            get
            {
                if (null == nodeProperties)
                {
                    nodeProperties = this.CreatePropertiesObject();
                }
                return nodeProperties;
            }
        }

        /// <summary>
        /// Creates the properties object for the file node. Subclasses can override this method to return customized properties.
        /// </summary>
        /// <returns></returns>
        protected override NodeProperties CreatePropertiesObject()
        {
            // Returns a FileNodeProperties over this node.
            return new FileNodeProperties(this);
        }

        /// <summary>
        /// Sets properties for the FileNode.
        /// </summary>
        /// <param name="propid">ID of the property</param>
        /// <param name="value">Value to set</param>
        public override int SetProperty(int propid, object value)
        {
            // For VSHPROPID_IsNonMemberItem, a null or false value includes the node and true
            // excludes it; IncludeInProject and ExcludeFromProject pass their state to children
            // this way.
            switch ((__VSHPROPID)propid)
            {
                case __VSHPROPID.VSHPROPID_IsNonMemberItem:
                    var include = value == null || !(Boolean)value;
                    if (include)
                        return IncludeInProject();
                    else
                        return ExcludeFromProject();
                case __VSHPROPID.VSHPROPID_IsHiddenItem:
                    // The value is parsed from its string form. Hiding writes Visible="False",
                    // while showing removes the Visible metadata so the default applies; the
                    // parent is invalidated to redraw. The ProjectFile setter also goes through
                    // here, so assigning a model writes this metadata.
                    _isHiddenItem = bool.Parse(value.ToString());
                    if (_isHiddenItem)
                        this.ItemNode.SetMetadata(@"Visible", (!_isHiddenItem).ToString());
                    else if (this.ItemNode.Item.HasMetadata(@"Visible"))
                    {
                        this.ItemNode.Item.RemoveMetadata(@"Visible");
                    }
                    OnInvalidateItems(Parent);
                    return VSConstants.S_OK;
                    
            }
            return base.SetProperty(propid, value);
        }

        /// <summary>
        /// Gets the value of a property based on an int propid.
        /// </summary>
        /// <param name="propId"></param>
        /// <returns></returns>
        public override object GetProperty(int propId)
        {
            // The state icon is blank for non-members; all other cases not returned here fall to
            // the base.
            switch ((__VSHPROPID)propId)
            {
                case __VSHPROPID.VSHPROPID_CanBuildFromMemory:
                    return false;
                case __VSHPROPID.VSHPROPID_StateIconIndex:
                    if (this._isNonMember)
                        return (int)VsStateIcon.STATEICON_BLANK;

                    break;
                case __VSHPROPID.VSHPROPID_OverlayIconIndex:
                    // A linked file shows the shortcut overlay. Because CanBeExcludedFromBuild is
                    // false whenever the file is excluded, the disconnected overlay appears for
                    // any excluded file that is not linked.
                    if (this.IsLinked)
                        return (int)VSOVERLAYICON.OVERLAYICON_SHORTCUT;

                    if (!CanBeExcludedFromBuild() && ((this.ProjectFile != null && this.ProjectFile.Excluded)))
                        return (int)VSOVERLAYICON.OVERLAYICON_DISCONNECTED;

                    break;
                case __VSHPROPID.VSHPROPID_NextVisibleSibling:
                    // Visible navigation skips hidden items through the project's
                    // FindNextVisibleChildID; a result of uint.MaxValue means there is no visible
                    // child, which makes the node not expandable.
                    return (int)((ProjectNode)ProjectMgr).FindNextVisibleChildID(this.NextSibling);
                case __VSHPROPID.VSHPROPID_FirstVisibleChild:
                    return (int)((ProjectNode)ProjectMgr).FindNextVisibleChildID(this.FirstChild);
                case __VSHPROPID.VSHPROPID_IsHiddenItem:
                    return _isHiddenItem;
                case __VSHPROPID.VSHPROPID_IsNonMemberItem:
                    return _isNonMember;
                case __VSHPROPID.VSHPROPID_Expandable:
                    return !(((ProjectNode)ProjectMgr).FindNextVisibleChildID(this.FirstChild) == uint.MaxValue);
                case __VSHPROPID.VSHPROPID_Expanded:
                case __VSHPROPID.VSHPROPID_ExpandByDefault:
                    // Both Expanded and ExpandByDefault report the current IsExpanded.
                    return IsExpanded;
                default:
                    break;
            }
            return base.GetProperty(propId);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets wheter or not the item is linked within the project.
        /// </summary>
        public bool IsLinked
        {
            // Setting true writes the file name of the evaluated include as Link, so
            // "..\Shared\A.cs" gives "A.cs"; setting false passes null to SetMetadata.
            get { return this._isLinked; }
            set
            {
                this._isLinked = value;
                if (this._isLinked)
                    this.ItemNode.SetMetadata(ProjectFileConstants.Link, Path.GetFileName(this.ItemNode.Item.EvaluatedInclude));
                else
                    this.ItemNode.SetMetadata(ProjectFileConstants.Link, null);
            }
        }

        #endregion


        #region virtual methods

        /// <summary>
        /// Left empty, so a file's children are not renamed along with it.
        /// </summary>
        protected override void RenameChildNodes(Microsoft.VisualStudio.Project.FileNode parentNode)
        {
        }

        /// <summary>
        /// Handle the setting of the Caption on the General property page. The project name is an
        /// exception and should be handled through the VSHPROPID_EditLabel. The Caption on the
        /// General property page corresponds to file name. So we need to compute relative path
        /// and call SetEditLabel.
        /// </summary>
        protected internal override int SetEditLabel(string label, string strRelPath)
        {
            // The target path is resolved against the project folder when strRelPath is relative.
            // If it names the same path as the current Url, which happens when only the letter
            // case differs, the MSBuild item is renamed directly and its properties refreshed;
            // otherwise the base does the rename. The URL is reset only on success.
            int returnValue = VSConstants.S_OK;
            string existingDir = Path.GetDirectoryName(strRelPath);

            string path = this.Url;

            // Built from the unresolved directory, so the item keeps a project-relative include.
            string newName = Path.Combine(existingDir, label);

            string include = this.ItemNode.GetMetadata(ProjectFileConstants.Include);

            if (!Path.IsPathRooted(strRelPath))
            {
                existingDir = Path.Combine(Path.GetDirectoryName(ProjectMgr.BaseURI.Uri.LocalPath), existingDir);
            }

            string tempNewName = Path.Combine(existingDir, label);

            if (NativeMethods.IsSamePath(tempNewName, this.Url))
            {
                // Handle case change rename: work around the project system renmae behaviour 
                // which does not do anyting if names are the same.
                this.ItemNode.Rename(newName);
                this.ItemNode.RefreshProperties();
            }
            else
            {
                returnValue = base.SetEditLabel(label, strRelPath);
            }

            if (ErrorHandler.Succeeded(returnValue))
                ResetUrl(strRelPath);

            return returnValue;
        }

        /// <summary>
        /// Rename the item that the node represents.
        /// </summary>
        /// <param name="label">The new label of the node</param>
        /// <returns></returns>
        public override int SetEditLabel(string label)
        {
            // Model events are off during the rename so the model's own name change does not come
            // back through OnPropertyChanged and start another rename. On failure the model's
            // FileName is set back to the node's current name before rethrowing; the overlay is
            // refreshed in every case.
            int returnValue = VSConstants.S_OK;
            this.DisableEvents();
            try
            {
                label = label.Trim();

                returnValue = base.SetEditLabel(label);
            }
            catch
            {
                if (ProjectFile != null)
                    ProjectFile.FileName = FileName;
                throw;
            }
            finally
            {
                this.EnableEvents();
                this.OnPropertyChanged(this, (int)__VSHPROPID.VSHPROPID_OverlayIconIndex, 0);
            }
            return returnValue;
        }

        /// <summary>
        /// Moves the file only when the old name exists on disk; a missing source is not an error.
        /// </summary>
        protected override void RenameInStorage(string oldName, string newName)
        {
            if (System.IO.File.Exists(oldName))
                System.IO.File.Move(oldName, newName);
        }

        /// <summary>
        /// Gets and Sets if Node is in IsRenaming state.
        /// </summary>
        public bool IsRenaming
        {
            // The value is mirrored onto the project node as IsRenamingInProgress whenever a
            // project manager is present.
            get { return this._isRenaming; }
            set
            {
                this._isRenaming = value;
                if (this.ProjectMgr != null)
                    ((ProjectNode)this.ProjectMgr).IsRenamingInProgress = value;
            }
        }

        /// <summary>
        /// Renames the node from the oldFileName to the newFileName.
        /// The actual file name is changed and the node URL is updated.
        /// </summary>
        /// <param name="oldFileName">Old name of the file.</param>
        /// <param name="newFileName">New name of the file.</param>
        /// <param name="newParentId">Parent id of the old fileName.</param>
        protected override Microsoft.VisualStudio.Project.FileNode RenameFileNode(string oldFileName, string newFileName, uint newParentId)
        {
            // IsRenaming stays true for the whole call and is reset in finally, so AddChild and
            // OnPropertyChanged ignore the nodes and events the base rename produces.
            this.IsRenaming = true;
            FileNode newFile = null;
            try
            {
                newFile = base.RenameFileNode(oldFileName, newFileName, newParentId) as FileNode;

                // The model object is handed to the new node, whose ProjectFile setter subscribes
                // it, and the Excluded state is written into the new item's metadata; clearing
                // this node's ProjectFile afterwards drops this node's subscription.
                newFile.ProjectFile = ProjectFile;
                if (newFile.ProjectFile != null)
                    newFile.ItemNode.SetMetadata("Excluded", newFile.ProjectFile.Excluded.ToString());
                // Events stay off on the new node while its project file takes the new name, and
                // are turned on again afterwards.
                newFile.DisableEvents();
                ProjectFile = null;

                // Content that implements IProjectFileContent takes the name without extension
                // ("C:\p\Order.kprx" gives "Order"); other files take the file name with extension
                // ("Order.kprx").
                if (newFile.ProjectFile != null)
                {
                    if (newFile.ProjectFile.Content is IProjectFileContent)
                        ((IProjectFileContent)newFile.ProjectFile.Content).Name = Path.GetFileNameWithoutExtension(newFileName);
                    else
                        newFile.ProjectFile.FileName = Path.GetFileName(newFileName);
                }
                newFile.EnableEvents();
                ResetUrl(newFileName);
            }
            catch
            {
                throw;
            }
            finally
            {
                this.IsRenaming = false;
            }

            return newFile;
        }

        /// <summary>
        /// True when the SubType metadata equals Form ignoring case, or when the model's content
        /// type implements IProjectFileContent.
        /// </summary>
        public bool IsFormSubType
        {
            get
            {
                var result = this.ItemNode.GetMetadata(ProjectFileConstants.SubType);
                if (String.Compare(result, ProjectFileConstants.Form, true, CultureInfo.InvariantCulture) == 0)
                    return true;

                if (ProjectFile != null && typeof(IProjectFileContent).IsAssignableFrom(ProjectFile.ContentType))
                    return true;

                return false;
            }
        }

     
        /// <summary>
        /// Releases the resources held by the node.
        /// </summary>
        public override int Close()
        {
            // DisableEvents must run before _projectFile is cleared, since it needs the object to
            // detach the handlers; the listener, manager and cached automation and property
            // objects are released before the base closes.
            if (selectionChangedListener != null)
                selectionChangedListener.Dispose();
            _manager = null;
            this.DisableEvents();
            _projectFile = null;
            vsProjectItem = null;
            nodeProperties = null;
            return base.Close();
        }

        /// <summary>
        /// Gets or Sets the sub type of the node
        /// </summary>
        public string SubType
        {
            // Reads and writes the SubType metadata of the item directly.
            get { return ItemNode.GetMetadata(ProjectFileConstants.SubType); }
            set { ItemNode.SetMetadata(ProjectFileConstants.SubType, value); }
        }
        #endregion

        #region IVsProjectItemEvents methods

        /// <summary>
        /// Retrieves the VSProjectItem interface that is used for the FileItem COM object's Object property.
        /// </summary>
        protected internal VSLangProj.VSProjectItem VSProjectItem
        {
            // Created on first use and returned by Object; Close clears it.
            get
            {
                if (null == this.vsProjectItem)
                {
                    this.vsProjectItem = new Automation.OAProjectFile(this);
                }
                return this.vsProjectItem;
            }
        }

        internal override object Object
        {
            get
            {
                return this.VSProjectItem;
            }
        }

        /// <summary>
        /// A new automation object is made on each call, unlike the cached VSProjectItem.
        /// </summary>
        public override object GetAutomationObject()
        {
            return new Automation.OAFileItem(ProjectMgr.GetAutomationObject() as SourceCode.VisualStudio.Automation.OAProject, this);
        }
        #endregion

        #region helper methods
        /// <summary>
        /// File nodes cannot be deleted if they are linked.
        /// </summary>
        /// <returns></returns>
        protected override bool CanDeleteItem(__VSDELETEITEMOPERATION deleteOperation)
        {
            // Only deletion from storage is refused for linked files; removing them from the
            // project is left to the base.
            if (this.IsLinked && deleteOperation == __VSDELETEITEMOPERATION.DELITEMOP_DeleteFromStorage)
            {
                return false;
            }

            return base.CanDeleteItem(deleteOperation);
        }

        /// <summary>
        /// Opens the file represented by the node.
        /// </summary>
        protected override void DoDefaultAction()
        {
            // Opens the file in its default view and shows the frame; GetDocumentManager in this
            // class always returns a FileDocumentManager.
            FileDocumentManager manager = this.GetDocumentManager() as FileDocumentManager;
            Debug.Assert(manager != null, "Could not get the FileDocumentManager");
            IVsWindowFrame frame;
            Guid logicalViewGuid = Guid.Empty;
            manager.Open(false, false, logicalViewGuid, out frame, WindowFrameShowAction.Show);
        }

        #endregion

        /// <summary>
        /// The setter unsubscribes from the old model, stores the new one, copies its Visible state
        /// into the node (hidden is not Visible, which also writes metadata), takes Excluded from
        /// the item metadata when it parses as a bool, and subscribes again. Null just
        /// unsubscribes.
        /// </summary>
        internal SourceCode.ProjectSystem.ProjectFile ProjectFile
        {
            get { return _projectFile; }
            set
            {
                DisableEvents();
                _projectFile = value;
                if (_projectFile != null)
                {
                    SetProperty((int)__VSHPROPID.VSHPROPID_IsHiddenItem, (object)(!_projectFile.Visible));
                    if (bool.TryParse(ItemNode.GetEvaluatedMetadata("Excluded"), out var isExcluded))
                    {
                        _projectFile.Excluded = isExcluded;
                    }
                        
                }
                EnableEvents();
            }
        }

        /// <summary>
        /// No-op when already subscribed; with no project file it still marks the node subscribed.
        /// </summary>
        private void EnableEvents()
        {
            if (!_isSubscribed)
            {
                if (_projectFile != null)
                {
                    _projectFile.PropertyChanged += OnPropertyChanged;
                    _projectFile.AnyItemAdded += OnAnyItemAdded;
                    _projectFile.AnyItemRemoving += OnAnyItemRemoving;
                }
                _isSubscribed = true;
            }
        }

        /// <summary>
        /// The nested node is found by the copy path from GetFileNameFromSubProject; if it exists,
        /// its sub project is marked owner of its MSBuild project, it is removed inside an
        /// automation function scope, and its folder is cleared. A missing IVsExtensibility3
        /// service throws MissingServiceException.
        /// </summary>
        private void RemoveSubProject(SubProject item)
        {
            var projectMgr = ProjectMgr as ProjectNode;
            string fileName = GetFileNameFromSubProject(item);
            HierarchyNode removedNode = FindChild(fileName);
            if (removedNode is NestedProjectNode)
            {
                NestedProjectNode hasBeenRemovedNode = (NestedProjectNode)removedNode;
                // The folder path is read before the node is removed, for ClearDirectory below.
                string rmPrjFolderPath = hasBeenRemovedNode.SubProject.FolderPath;

                if(hasBeenRemovedNode.SubProject != null)
                    hasBeenRemovedNode.SubProject.IsOwnerOfMSBuildProject = true;
                IVsExtensibility3 ivsExtensibility = GetService(typeof(EnvDTE.IVsExtensibility)) as IVsExtensibility3;
                if (ivsExtensibility == null)
                    throw new MissingServiceException(typeof(IVsExtensibility3));
                ivsExtensibility.EnterAutomationFunction();

                projectMgr.RemoveNestedProjectNode(hasBeenRemovedNode);

                ivsExtensibility.ExitAutomationFunction();
                //force release of building project, so that we can delete associated directory
                ClearDirectory(rmPrjFolderPath);
            }
        }

        /// <summary>
        /// Prefixes the sub project's file name with "VS" in the same folder, so
        /// "C:\p\Ext\Ext.csproj" becomes "C:\p\Ext\VSExt.csproj"; this is where GetCopyOfSubProject
        /// writes the copy and the key FindChild uses.
        /// </summary>
        public string GetFileNameFromSubProject(SubProject item)
        {
            string fullProjectPath = item.FullFileName;
            return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(fullProjectPath), "VS" + System.IO.Path.GetFileName(fullProjectPath));
        }
        
        /// <summary>
        /// Depth-first search over this node's descendants; a null or empty name returns null. A
        /// child matches on its virtual node name ignoring case, or, when it has no virtual name or
        /// is a folder, on its moniker or Url as the same path; each child's subtree is searched
        /// before its next sibling.
        /// </summary>
        public HierarchyNode FindChild(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            HierarchyNode child = this.FirstChild;
            while (child != null)
            {
                if (!string.IsNullOrEmpty(child.VirtualNodeName) && string.Compare(child.VirtualNodeName, name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return child;
                }
                if ((string.IsNullOrEmpty(child.VirtualNodeName) || child is FolderNode) && (NativeMethods.IsSamePath(child.GetMkDocument(), name) || NativeMethods.IsSamePath(child.Url, name)))
                {
                    return child;
                }

                HierarchyNode found = child.FindChild(name);
                if (found != null)
                {
                    return found;
                }

                child = child.NextSibling;
            }
            return null;

        }

        /// <summary>
        /// Writes the sub project to the "VS"-prefixed path as UTF-8, overwriting it, and loads
        /// that copy. Debug symbols are turned off for Debug and Release, and all files and folders
        /// are cleared.
        /// </summary>
        private SubProject GetCopyOfSubProject(SubProject item)
        {
            var prj = new SubProject();
            string key = GetFileNameFromSubProject(item);
            using (StreamWriter wtr = new StreamWriter(key, false, System.Text.Encoding.UTF8))
                item.Save(wtr);
            prj.Load(key);
            prj.SetMSBuildProperty("DebugSymbols", "false", " '$(Configuration)' == 'Debug' ");
            prj.SetMSBuildProperty("DebugSymbols", "false", " '$(Configuration)' == 'Release' ");
            prj.SetMSBuildProperty("DebugType", "none", " '$(Configuration)' == 'Debug' ");
            prj.SetMSBuildProperty("DebugType", "none", " '$(Configuration)' == 'Release' ");
            SourceCode.ProjectSystem.ProjectFile contextFile = null;
            // The only file kept is a clone of the file named KOServerContext. Without one, and
            // with a Language property set, a new KOServerContext file is created using that
            // language's CodeDom extension, so C# gives "KOServerContext.cs".
            foreach (SourceCode.ProjectSystem.ProjectFile file in item.Files)
            {
                if (file.Name == "KOServerContext")
                {
                    contextFile = file.Clone<SourceCode.ProjectSystem.ProjectFile>();
                    break;
                }
            }

            prj.Files.Clear();
            prj.Folders.Clear();
            if (contextFile != null)
                prj.Files.Add(contextFile);
            else
            {
                var language = prj.GetMSBuildProperty("Language");
                if (!String.IsNullOrEmpty(language))
                {
                    CodeDomProvider serviceProvider = CodeDomProvider.CreateProvider(language);
                    contextFile = prj.CreateNewFile() as SourceCode.ProjectSystem.ProjectFile;
                    contextFile.FileName = String.Format("KOServerContext.{0}", serviceProvider.FileExtension);
                    contextFile.Type = FileTypes.Class; // C#/VB Source Code files
                    prj.Files.Add(contextFile);
                    contextFile.Save();
                }

            }
            return prj;
        }

        /// <summary>
        /// A reference added to a sub project is cloned into the matching nested copy's references;
        /// nothing happens when the parent is not a SubProject or no nested node exists.
        /// </summary>
        private void AddReference(Reference reference)
        {
            if (reference.Parent is SubProject)
            {
                string fileName = GetFileNameFromSubProject((SubProject)reference.Parent);

                var childProject = FindChild(fileName) as NestedProjectNode;
                if (childProject != null)
                {
                    childProject.SubProject.References.Add(reference.Clone<Reference>());
                }

            }
        }

        /// <summary>
        /// Removes the reference with the same name from the nested copy, if present.
        /// </summary>
        private void RemoveReference(Reference reference)
        {
            if (reference.Parent is SubProject)
            {
                string fileName = GetFileNameFromSubProject((SubProject)reference.Parent);

                var childProject = FindChild(fileName) as NestedProjectNode;
                if (childProject != null)
                {
                    if (childProject.SubProject.References.Contains(reference.Name))
                        childProject.SubProject.References.Remove(childProject.SubProject.References[reference.Name]);
                }

            }
        }
        /// <summary>
        /// Only runs when no nested node exists at the copy path. The copy is saved, wrapped in a
        /// nested node that does not own the MSBuild project, initialised, added as a child,
        /// registered with the reloader by full path and item id, and given its virtual project.
        /// </summary>
        private void AddSubProject(SubProject subProject)
        {
            ProjectNode projectMgr = ProjectMgr as ProjectNode;
            var childProject = FindChild(GetFileNameFromSubProject(subProject)) as NestedProjectNode;
            if (childProject == null)
            {
                var prjRef = new ProjectElement((ProjectNode)projectMgr, null, true);
                __VSCREATEPROJFLAGS flags =
                    __VSCREATEPROJFLAGS.CPF_OPENFILE |
                    __VSCREATEPROJFLAGS.CPF_OVERWRITE |
                    __VSCREATEPROJFLAGS.CPF_NONLOCALSTORE;

                var prj = GetCopyOfSubProject(subProject);

                prj.Save();
                childProject = new NestedProjectNode(projectMgr, prjRef);
                childProject.SubProject = prj;
                prj.IsOwnerOfMSBuildProject = false;
                childProject.Init(prj.FullFileName, prj.FolderPath, prj.FileName, flags);
                // SubProject is already set, so this class's AddChild skips its nested-project
                // branch and does not create another sub project.
                AddChild(childProject);

                projectMgr.NestedProjectNodeReloader.ObserveItem(prj.FullFileName, childProject.ID);

                childProject.AddVirtualProject();
            }
        }

        /// <summary>
        /// ExtenderProject items are treated as sub projects and Reference items as references; any
        /// other removed item is ignored. OnAnyItemAdded dispatches the same way for added items.
        /// </summary>
        void OnAnyItemRemoving(object sender, ItemChangeEventArgs e)
        {
            if (e.Item is ExtenderProject)
            {
                RemoveSubProject((ExtenderProject)e.Item);
            }
            else if (e.Item is Reference)
            {
                RemoveReference((Reference)e.Item);
            }
        }

        void OnAnyItemAdded(object sender, ItemChangeEventArgs e)
        {
            if (e.Item is ExtenderProject)
            {
                AddSubProject((ExtenderProject)e.Item);
            }
            else if (e.Item is Reference)
            {
                AddReference((Reference)e.Item);
            }
        }

        /// <summary>
        /// Mirrors EnableEvents; no-op when not subscribed.
        /// </summary>
        private void DisableEvents()
        {
            if (_isSubscribed)
            {
                if (_projectFile != null)
                {
                    _projectFile.PropertyChanged -= OnPropertyChanged;
                    _projectFile.AnyItemAdded -= OnAnyItemAdded;
                    _projectFile.AnyItemRemoving -= OnAnyItemRemoving;
                }
                _isSubscribed = false;
            }
        }

        #region event handlers

        /// <summary>
        /// Ignored while a rename runs. A Name change lacks the extension, so it is taken from the
        /// current file: Name "Order" on "...\Old.kprx" renames the node to "Order.kprx".
        /// </summary>
        private void OnPropertyChanged(object sender, SourceCode.Framework.PropertyChangedEventArgs e)
        {
            if (!IsRenaming)
            {
                if (e.PropertyName == "Name" || e.PropertyName == "FileName")
                {
                    //for name enter extension
                    var newName = e.NewValue.ToString();
                    if (e.PropertyName == "Name")
                        newName += Path.GetExtension(ProjectFile.FullFileName);
                    SetEditLabel(newName);
                }
                
                else if (e.PropertyName == "Excluded")
                {
                    // An Excluded change refreshes the overlay and redraws icon, source-control
                    // state and caption.
                    OnPropertyChanged(this, (int)__VSHPROPID.VSHPROPID_OverlayIconIndex, 0);
                    ReDraw(UIHierarchyElement.Icon | UIHierarchyElement.SccState | UIHierarchyElement.Caption);
                }
                else if (e.PropertyName == "Visible")
                {
                    // The hidden state is the inverse of the new Visible value.
                    SetProperty((int)__VSHPROPID.VSHPROPID_IsHiddenItem, (object)(!(bool)e.NewValue));
                }
                else if (e.PropertyName == "DependsOn")
                {
                    // The new parent is the node for the new DependsOn file, searched from this
                    // node's subtree outward through its ancestors; with no match or a null value
                    // it is the nearest folder or project ancestor. The node leaves its old
                    // parent, is registered in ItemIdMap again and is added under the new one.
                    if (!ReferenceEquals(e.OldValue, e.NewValue))
                    {
                        HierarchyNode oldParent = Parent;
                        HierarchyNode newParent = null;
                        if (e.NewValue != null)
                            newParent = FindDependantNode(this, ((IProjectFile)e.NewValue).FullFileName);
                        if (newParent == null)
                            newParent = GetParentFilesContainer();
                        if (newParent != null)
                        {
                            oldParent.RemoveChild(this);
                            OnInvalidateItems(oldParent);
                            ProjectMgr.ItemIdMap.Add(this);
                            newParent.AddChild(this);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks up the parents and returns the first FolderNode or ProjectNode, or null when there
        /// is none.
        /// </summary>
        private HierarchyNode GetParentFilesContainer()
        {
            HierarchyNode node = Parent;
            //while node represents another node that is not project nor file
            while (node != null && (!(node is FolderNode) && !(node is ProjectNode)))
                node = node.Parent;
            return node;
        }

        /// <summary>
        /// Searches the given node's subtree for the path, then each ancestor's in turn; null once
        /// the root has been passed without a match.
        /// </summary>
        private HierarchyNode FindDependantNode(HierarchyNode parent, string fullPath)
        {
            //parent is null indicates that recursion reach the root node, and found node does not construct any dependant relationship.
            if (parent == null)
                return null;
            //recursion
            HierarchyNode child = parent.FindChild(fullPath);
            if (child == null)
                return FindDependantNode(parent.Parent, fullPath);
            return child;
        }
        #endregion

        /// <summary>
        /// One FileDocumentManager is created per node and reused until Close.
        /// </summary>
        protected internal override Microsoft.VisualStudio.Project.DocumentManager GetDocumentManager()
        {
            if (_manager == null)
                _manager = new FileDocumentManager(this);
            return _manager;
        }

        /// <summary>
        /// Copy, Cut, Paste, Rename and exclude-from-project return S_OK without setting any flags;
        /// Open, OpenWith and ViewCode are supported and enabled. Other command groups return
        /// OLECMDERR_E_UNKNOWNGROUP rather than going to the base.
        /// </summary>
        protected virtual int QueryStatusOnDependentNode(Guid cmdGroup, uint cmd, IntPtr pCmdText, ref Microsoft.VisualStudio.Project.QueryStatusResult result)
        {
            if (cmdGroup == Microsoft.VisualStudio.Project.VsMenus.guidStandardCommandSet97)
            {
                switch ((VSConstants.VSStd97CmdID)cmd)
                {
                    case VSConstants.VSStd97CmdID.Copy:
                    case VSConstants.VSStd97CmdID.Cut:
                    case VSConstants.VSStd97CmdID.Paste:
                    case VSConstants.VSStd97CmdID.Rename:
                        return VSConstants.S_OK;
                    case VSConstants.VSStd97CmdID.OpenWith:
                    case VSConstants.VSStd97CmdID.Open:
                    case VSConstants.VSStd97CmdID.ViewCode:
                        result |= Microsoft.VisualStudio.Project.QueryStatusResult.SUPPORTED | Microsoft.VisualStudio.Project.QueryStatusResult.ENABLED;
                        return VSConstants.S_OK;
                }

            }
            else if (cmdGroup == Microsoft.VisualStudio.Project.VsMenus.guidStandardCommandSet2K)
            {
                switch ((VSConstants.VSStd2KCmdID)cmd)
                {
                    case VSConstants.VSStd2KCmdID.EXCLUDEFROMPROJECT:
                        return VSConstants.S_OK;
                }

            }
            else
            {
                return (int)OleConstants.OLECMDERR_E_UNKNOWNGROUP;
            }

            return base.QueryStatusOnNode(cmdGroup, cmd, pCmdText,ref result);        
        }

        /// <summary>
        /// Dependent nodes get their own command status; all others use the file rules.
        /// </summary>
        protected override int QueryStatusOnNode(Guid guidCmdGroup, uint cmd, IntPtr pCmdText, ref Microsoft.VisualStudio.Project.QueryStatusResult result)
        {
            if (this._treatAsDependentNode)
                return QueryStatusOnDependentNode(guidCmdGroup, cmd, pCmdText, ref result);

            return QueryStatusOnFileNode(guidCmdGroup, cmd, pCmdText, ref result);
        }

        /// <summary>
        /// For a linked file Delete returns S_OK without flags and command 168 is supported and
        /// enabled; AddNewItem, AddExistingItem, ViewForm and ViewCode return S_OK without flags.
        /// </summary>
        protected virtual int QueryStatusOnFileNode(Guid guidCmdGroup, uint cmd, IntPtr pCmdText,
    ref Microsoft.VisualStudio.Project.QueryStatusResult result)
        {
            if (guidCmdGroup == Microsoft.VisualStudio.Shell.VsMenus.guidStandardCommandSet97)
            {
                switch ((VSConstants.VSStd97CmdID)cmd)
                {
                    case VSConstants.VSStd97CmdID.Delete:
                        if (this.IsLinked)
                        {
                            return VSConstants.S_OK;
                        }
                        break;
                    case (VSConstants.VSStd97CmdID)168:
                        if (this.IsLinked)
                        {
                            result |= Microsoft.VisualStudio.Project.QueryStatusResult.SUPPORTED | Microsoft.VisualStudio.Project.QueryStatusResult.ENABLED;
                            return VSConstants.S_OK;
                        }
                        break;
                    case VSConstants.VSStd97CmdID.AddNewItem:
                    case VSConstants.VSStd97CmdID.AddExistingItem:
                    case VSConstants.VSStd97CmdID.ViewForm:
                    case VSConstants.VSStd97CmdID.ViewCode:
                        return VSConstants.S_OK;
                }
            }
            else if (guidCmdGroup == StandardCommandIdentifiers.guidStandardCommandsProjectSystem)
            {
                switch (cmd)
                {
                    // A member file with IProjectFileContent content that is not excluded shows
                    // exclude-from-build and hides include; an excluded one shows the reverse, and
                    // both are hidden for non-members.
                    case StandardCommandIdentifiers.cmdidExcludeFileFromBuild:
                        if (CanBeExcludedFromBuild() && !_isNonMember)
                            result |= Microsoft.VisualStudio.Project.QueryStatusResult.SUPPORTED | Microsoft.VisualStudio.Project.QueryStatusResult.ENABLED;
                        else
                            result |= Microsoft.VisualStudio.Project.QueryStatusResult.INVISIBLE;
                        return VSConstants.S_OK;
                    case StandardCommandIdentifiers.cmdidIncludeFile:
                        if (!CanBeExcludedFromBuild() && !_isNonMember)
                            result |= Microsoft.VisualStudio.Project.QueryStatusResult.SUPPORTED | Microsoft.VisualStudio.Project.QueryStatusResult.ENABLED;
                        else
                            result |= Microsoft.VisualStudio.Project.QueryStatusResult.INVISIBLE;
                        return VSConstants.S_OK;
                }
            }
            else if (guidCmdGroup == Microsoft.VisualStudio.Project.VsMenus.guidStandardCommandSet2K)
            {
                switch ((VSConstants.VSStd2KCmdID)cmd)
                {
                    // Exclude-from-project is enabled only for members and include-in-project only
                    // for non-members.
                    case VSConstants.VSStd2KCmdID.EXCLUDEFROMPROJECT:
                        if (!_isNonMember)
                            result |= Microsoft.VisualStudio.Project.QueryStatusResult.SUPPORTED | Microsoft.VisualStudio.Project.QueryStatusResult.ENABLED;
                        return VSConstants.S_OK;

                    case VSConstants.VSStd2KCmdID.INCLUDEINPROJECT:
                        if (_isNonMember)
                            result |= Microsoft.VisualStudio.Project.QueryStatusResult.SUPPORTED | Microsoft.VisualStudio.Project.QueryStatusResult.ENABLED;
                        return VSConstants.S_OK;
                }
            }

            return base.QueryStatusOnNode(guidCmdGroup, cmd, pCmdText, ref result);
        }

        /// <summary>
        /// Build exclusion and project inclusion commands are handled here; everything else goes to
        /// the base.
        /// </summary>
        protected override int ExecCommandOnNode(Guid guidCmdGroup, uint cmd, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            if (guidCmdGroup == StandardCommandIdentifiers.guidStandardCommandsProjectSystem)
            {
                switch (cmd)
                {
                    case StandardCommandIdentifiers.cmdidExcludeFileFromBuild:
                        ExcludedFromBuild();
                        return VSConstants.S_OK;
                    case StandardCommandIdentifiers.cmdidIncludeFile:
                        IncludedInBuild();
                        return VSConstants.S_OK;
                }
            }
            else if (guidCmdGroup == Microsoft.VisualStudio.Project.VsMenus.guidStandardCommandSet2K)
            {
                switch ((VSConstants.VSStd2KCmdID)cmd)
                {

                    case VSConstants.VSStd2KCmdID.EXCLUDEFROMPROJECT:
                        return ExcludeFromProject();
                    case VSConstants.VSStd2KCmdID.INCLUDEINPROJECT:
                        return IncludeInProject();
                }
            }

            return base.ExecCommandOnNode(guidCmdGroup, cmd, nCmdexecopt, pvaIn, pvaOut);
        }

        /// <summary>
        /// True only when the model's content type implements IProjectFileContent and the file is
        /// not already excluded; false when there is no ProjectFile.
        /// </summary>
        internal bool CanBeExcludedFromBuild()
        {
            if (ProjectFile != null && typeof(IProjectFileContent).IsAssignableFrom(ProjectFile.ContentType))
                return !ProjectFile.Excluded;

            return false;
        }

        /// <summary>
        /// Create the corresponding project element
        /// </summary>
        protected virtual ProjectElement CreateMsBuildFileElement(string file)
        {
            // The include is made relative to the project base. Code files become Compile items
            // with SubType Code, embedded resources become EmbeddedResource items, and anything
            // else becomes a Content item with SubType Content.
            ProjectElement newItem;
            string include = PackageUtilities.MakeRelativeIfRooted(file, ProjectMgr.BaseURI);
            Debug.Assert(!Path.IsPathRooted(include), "Cannot add item with full path.");

            if (ProjectMgr.IsCodeFile(include))
            {
                newItem = ProjectMgr.CreateMsBuildFileItem(include, ProjectFileConstants.Compile);
                newItem.SetMetadata(ProjectFileConstants.SubType, ProjectFileConstants.Code);
            }
            else if (ProjectMgr.IsEmbeddedResource(include))
            {
                newItem = ProjectMgr.CreateMsBuildFileItem(include, ProjectFileConstants.EmbeddedResource);
            }
            else
            {
                newItem = ProjectMgr.CreateMsBuildFileItem(include, ProjectFileConstants.Content);
                newItem.SetMetadata(ProjectFileConstants.SubType, ProjectFileConstants.Content);
            }

            return newItem;
        }

        /// <summary>
        /// No-op for members. The project file is checked out (a cancel throws), the window is
        /// closed, and the tracker is told the item was added.
        /// </summary>
        protected virtual int IncludeInProject()
        {
            if (!_isNonMember)
                return VSConstants.S_OK;

            // Check out the project file
            if (!ProjectMgr.QueryEditProjectFile(false))
            {
                throw Marshal.GetExceptionForHR(OleConstants.OLE_E_PROMPTSAVECANCELLED);
            }

            // The flag is cleared only once checkout has succeeded.
            this._isNonMember = false;

            //Update the project file and project tracker
            string path = this.GetMkDocument();

            CloseDocumentWindow(this);

            //Update the project tracker for the new state of this node.
            string[] dummy = new string[] { path };
            VSADDFILEFLAGS[] flags = this.GetAddFileFlags(dummy);
            this.ProjectMgr.Tracker.OnItemAdded(path, flags[0]);

            //Create the new ProjectElement based on the FileNode, and add that to the project
            ProjectElement newItem = CreateMsBuildFileElement(Url);
            // A file under another file becomes DependentUpon that parent's include.
            if (Parent is FileNode)
            {
                newItem.SetMetadata(ProjectFileConstants.DependentUpon, Parent.ItemNode.Item.EvaluatedInclude);
            }

            // A new model object is created for the new item and added to the parent's
            // ProjectSystem or ProjectFolder with that container's events off, so the addition
            // does not come back into the hierarchy. A folder parent is first included itself; for
            // any other parent the model is not added to a container.
            HierarchyNode oldParent = this.Parent;
            ItemNode = newItem;
            // now that the project file contains the new project element the node .is isnonmember anymore
            // and we can add it to the ui
            var newFile = new SourceCode.ProjectSystem.ProjectFile(ItemNode.Item);
            
            if (oldParent is ProjectNode)
            {
                ((ProjectNode)oldParent).ProjectSystem.DisableEvents();
                ((ProjectNode)oldParent).ProjectSystem.Files.Add(newFile);
                ((ProjectNode)oldParent).ProjectSystem.EnableEvents();
            }
            else if (oldParent is FolderNode)
            {
                ((FolderNode)oldParent).IncludeInProject(false);
                ((FolderNode)oldParent).ProjectFolder.DisableEvents();
                ((FolderNode)oldParent).ProjectFolder.Files.Add(newFile);
                ((FolderNode)oldParent).ProjectFolder.EnableEvents();
            }
            // Assigning ProjectFile subscribes the node, and then each child is included through
            // SetProperty.
            ProjectFile = newFile;
            //call properties for child that will set dependent files to show
            for (var child = FirstChild; child != null; child = child.NextSibling)
            {
                child.SetProperty((int)__VSHPROPID.VSHPROPID_IsNonMemberItem, (object)false);
            }
            //return to incl state
            OnPropertyChanged(this, (int)__VSHPROPID.VSHPROPID_IsNonMemberItem, 0);
            ReDraw(UIHierarchyElement.Icon | UIHierarchyElement.SccState);
            return VSConstants.S_OK;
        }

        /// <summary>
        /// No-op for non-members. The flag is set first, then the window is closed; an aborted
        /// close returns E_ABORT.
        /// </summary>
        protected override int ExcludeFromProject()
        {
            if (this._isNonMember)
                return VSConstants.S_OK;

            this._isNonMember = true;

            // Ask the document manager to close the window frame (if any).
            DocumentManager manager = this.GetDocumentManager();
            if (manager != null)
            {
                // Uses the same close flag value that Remove names closeDocumentPreserveDirty.
                int close = manager.Close((__FRAMECLOSE)0x10400);
                if (close == VSConstants.E_ABORT)
                {
                    return VSConstants.E_ABORT;
                }
            }

            // Check out the project file.
            if (!ProjectMgr.QueryEditProjectFile(false))
            {
                throw Marshal.GetExceptionForHR(OleConstants.OLE_E_PROMPTSAVECANCELLED);
            }

            // Children are excluded, the tracker is told of the removal, and the MSBuild item is
            // replaced by a virtual element whose include and Name are this node's Url.
            string path = this.GetMkDocument();
            for (HierarchyNode child = this.FirstChild; child != null; child = child.NextSibling)
            {
                child.SetProperty((int)__VSHPROPID.VSHPROPID_IsNonMemberItem, (object)(true));
            }

            CloseDocumentWindow(this);

            //Update the project file and project tracker
            string[] dummy = new string[] { path };
            VSREMOVEFILEFLAGS[] flags = this.GetRemoveFileFlags(dummy);
            this.ProjectMgr.Tracker.OnItemRemoved(path, flags[0]);
            ProjectElement newItem = new ProjectElement(ProjectMgr, null, true);
            newItem.Rename(this.Url);
            newItem.SetMetadata(ProjectFileConstants.Name, this.Url);

            this.ItemNode.RemoveFromProjectFile();
            HierarchyNode oldParent = this.Parent;
            this.ItemNode = newItem;
            // The model is removed from its container with that container's events off, so the
            // removal does not come back into the hierarchy.
            if (ProjectFile != null)
            {
                if (oldParent is ProjectNode)
                    ((ProjectNode)oldParent).ProjectSystem.DisableEvents();
                else if (oldParent is FolderNode)
                    ((FolderNode)oldParent).ProjectFolder.DisableEvents();
                ProjectFile.Remove();
                if (oldParent is ProjectNode)
                    ((ProjectNode)oldParent).ProjectSystem.EnableEvents();
                else if (oldParent is FolderNode)
                    ((FolderNode)oldParent).ProjectFolder.EnableEvents();
            }
            ProjectFile = null;
            OnPropertyChanged(this, (int)__VSHPROPID.VSHPROPID_IsNonMemberItem, 0);
            ReDraw(UIHierarchyElement.Icon | UIHierarchyElement.SccState);
            // The parent is invalidated only when non-member files are not shown, so the node
            // disappears from view; otherwise it stays with the excluded icon.
            if (oldParent != null && (((ProjectNode)ProjectMgr).ViewMode & (ProjectNode.EnumViewMode.ShowNonMemberFiles)) != ProjectNode.EnumViewMode.ShowNonMemberFiles)
                OnInvalidateItems(oldParent);
            return VSConstants.S_OK;
        }

        /// <summary>
        /// The model is marked excluded and "True" is written as the Excluded metadata.
        /// </summary>
        internal void ExcludedFromBuild()
        {
            ItemNode.ItemName = ProjectFileConstants.None;//MSBBUILD does not like empty element names
            if (ProjectFile != null)
            {
                ProjectFile.Excluded = true;
                ItemNode.SetMetadata("Excluded", ProjectFile.Excluded.ToString());
            }
        }

        internal void IncludedInBuild()
        {
            // The item type always becomes Content, whatever it was before exclusion, so a Compile
            // item excluded and included again comes back as Content; Excluded metadata is set to
            // an empty string.
            ItemNode.ItemName = ProjectFileConstants.Content; //step back to saved file type
            if (ProjectFile != null)
            {
                ProjectFile.Excluded = false;
                ItemNode.SetMetadata("Excluded", String.Empty);
            }
        }

        /// <summary>
        /// Starts from the file name of the Include metadata and prefixes each ancestor's caption
        /// up to, but not including, the project node: "A.kprx" under "Sub" under "Forms" gives
        /// "Forms\Sub\A.kprx".
        /// </summary>
        protected string GetRelativePath()
        {
            string relPath = Path.GetFileName(ItemNode.GetMetadata(ProjectFileConstants.Include));
            for (HierarchyNode parent = this.Parent; parent != null && !(parent is ProjectNode); parent = parent.Parent)
            {
                relPath = Path.Combine(parent.Caption, relPath);
            }
            return relPath;
        }
    }
}
