/*
 * Wraps an MSBuild evaluation project so that a tree of references, folders and files can be
 * loaded from a project file, kept in step with it, saved back to it and built. Load(fileName)
 * loads the project into this instance's own ProjectCollection. Load(project, loadItems) then
 * fills References, Folders and Files from the MSBuild items and runs the reference-resolve
 * targets. When this instance owns the MSBuild project, later adds and removals in the tree are
 * written back as MSBuild items through OnAnyItemAdding and OnAnyItemRemoving. SetFileName keeps
 * the path fields consistent whenever the location changes, and most MSBuild access first goes
 * through EnsureMSBuildProject, which loads lazily or throws. Compile raises BeforeCompilation,
 * saves, builds and then raises AfterCompilation, using either the shared build manager or a
 * private one when the shared one is busy.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using SourceCode.Framework;

using Microsoft.Build.Framework;
using MSEvaluation = Microsoft.Build.Evaluation;

using System.IO;
using System.Xml;
using SourceCode.Framework.Deployment;
using System.ComponentModel;
using SourceCode.Framework.Serialization;
using SourceCode.Framework.Design;
using SourceCode.Framework.Utilities;
using Microsoft.Win32;
using Microsoft.Build.Execution;

namespace SourceCode.ProjectSystem
{
    /// <summary>
    /// Represents an IBuildProject with the base functionality to implement a Project
    /// </summary>
    public abstract class BuildProject : ProjectItemContainer, IBuildProject, IServiceProvider
    {
        /// <summary>
        /// Evaluated MSBuild project behind this instance; it stays null until a Load or a lazy
        /// load through EnsureMSBuildProject, and Unload sets it back to null.
        /// </summary>
        private MSEvaluation.Project _msBuildProject;
        private SerializationInfoProvider _provider;
        private string _projectFile;
        /// <summary>
        /// When false, adding, removing and renaming only change the in-memory tree and leave the
        /// MSBuild items and project file untouched. The parameterless and file-name constructors
        /// set it true, while the build-item constructor leaves it false.
        /// </summary>
        private bool _isOwnerOfMSBuildProject;
        private ReferenceCollection _references;
        private string _name;
        private bool _includeDebugInformation;
        private string _folderPath;
        private string _fileName;
        private string _fullFileName;
        /// <summary>
        /// Targets that Load(project, true) builds right after reading the items, so that assembly,
        /// project and COM references get resolved; Dispose clears the entries and the array.
        /// </summary>
        private string[] MSBuildResolveAll = new string[] { "ResolveAssemblyReferences", "ResolveProjectReferences", "ResolveComReferences" };
        /// <summary>
        /// Per-instance collection created by InitializeBuildEngine with the global collection's
        /// toolset locations and default tools version; Load(fileName) loads into it rather than
        /// into the global collection.
        /// </summary>
        protected MSEvaluation.ProjectCollection BuildEngine;
        /// <summary>
        /// When set, InvokeMSBuild reads its DeploymentResults instead of creating a temporary
        /// ProjectLogger, and Compile registers it on BuildEngine before building.
        /// </summary>
        private IEngineProxy _buildLogger;
        private LoggerVerbosity _verbosity = LoggerVerbosity.Normal;

        /// <summary>
        /// Constructor
        /// </summary>
        protected BuildProject()
        {
            // Top-level projects start hidden from public creation, with debug information on and
            // ownership of the MSBuild project, so tree changes are written back to the project
            // file.
            this.IsPublicCreatable = false;
            this.IncludeDebugInformation = true;
            // BuildEngine has to exist before any Load call, because Load(fileName) asks it for
            // already loaded projects and loads through it.
            this.InitializeBuildEngine();

            _isOwnerOfMSBuildProject = true;
        }
        public bool IsOwnerOfMSBuildProject
        {
            get { return _isOwnerOfMSBuildProject; }
            set { _isOwnerOfMSBuildProject = value; }
        }
        /// <summary>
        /// Creates the collection only once, so calling it from several constructors does no harm.
        /// </summary>
        private void InitializeBuildEngine()
        {
            if (BuildEngine == null)
            {
                BuildEngine = new MSEvaluation.ProjectCollection(MSEvaluation.ProjectCollection.GlobalProjectCollection.ToolsetLocations);
                BuildEngine.DefaultToolsVersion = MSEvaluation.ProjectCollection.GlobalProjectCollection.DefaultToolsVersion;
            }
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="buildItem"></param>
        protected BuildProject(MSEvaluation.ProjectItem buildItem)
            : base(buildItem)
        {
            // This constructor leaves _isOwnerOfMSBuildProject false, so a project created from a
            // build item does not write its own items unless the flag is set later.
            this.InitializeBuildEngine();
            // EvaluatedInclude is usually relative to the containing project, which leaves
            // _folderPath and _fullFileName empty until OnContainerChanged can make it rooted.
            SetFileName(buildItem.EvaluatedInclude);
        }
        /// <summary>
        /// Once the item sits in a project, a relative _projectFile is resolved against that
        /// project's FolderPath; for example, FolderPath "C:\Work" and "Sub\A.proj" give
        /// "C:\Work\Sub\A.proj".
        /// </summary>
        protected override void OnContainerChanged()
        {
            base.OnContainerChanged();
            if (Project != null)
            {
                if (!Path.IsPathRooted(_projectFile))
                {
                    _projectFile = BuildProject.GetFullPathFromProject(Project.FolderPath, _projectFile);
                    // The other path fields are refreshed only when the resolved file exists;
                    // otherwise only _projectFile holds the rooted path.
                    if (File.Exists(_projectFile))
                        SetFileName(_projectFile);
                }
            }
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="fileName"></param>
        protected BuildProject(string fileName)
            : this()
        {
            this.SetFileName(fileName);
        }

        /// <summary>
        /// Created on first use and disposed in Dispose.
        /// </summary>
        protected SerializationInfoProvider SerializationProvider
        {
            get
            {
                if (_provider == null)
                    _provider = new SerializationInfoProvider();

                return _provider;
            }
        }

        /// <summary>
        /// Called after SaveAs moves the project file, so that each reference can react to the new
        /// location.
        /// </summary>
        internal override void LocationChanged()
        {
            foreach (Reference reference in References)
                reference.LocationChanged();
        }

        public event EventHandler BeforeCompilation;
        public event EventHandler<AfterCompilationEventArgs> AfterCompilation;

        /// <summary>
        /// When the project is being prepared for deployment this method is called
        /// </summary>
        /// <param name="package"></param>
        protected virtual void OnPrepareForDeployment(DeploymentPackage package)
        {
        }
        protected override void OnPopulateFromBuildItem()
        {
            base.OnPopulateFromBuildItem();

            this.SetFileName(this.ItemInclude);
        }
        /// <summary>
        /// Runs the virtual hook first, then visits every non-excluded file in the whole tree whose
        /// content type implements IDeployable.
        /// </summary>
        void IDeployable.PrepareForDeployment(DeploymentPackage package)
        {
            this.OnPrepareForDeployment(package);

            foreach (IProjectFile file in this.GetAllFiles(true))
            {
                if (!file.Excluded && typeof(IDeployable).IsAssignableFrom(file.ContentType))
                {
                    // Content that is already open is used as it is and stays open; closed files
                    // are opened only for this call.
                    if (file.IsOpen)
                    {
                        ((IDeployable)file.Content).PrepareForDeployment(package);
                    }
                    else
                        try
                        {
                            // Opening can leave Content null, so the null check guards the cast;
                            // the finally block closes the file even when PrepareForDeployment
                            // throws.
                            file.Open(false);
                            if (file.Content != null)
                                ((IDeployable)file.Content).PrepareForDeployment(package);
                        }
                        finally
                        {
                            file.Close();
                        }
                }
            }
        }

        /// <summary>
        /// Creates the underlying MSBuild Project
        /// </summary>
        /// <returns></returns>
        protected virtual MSEvaluation.Project CreateBuildProject()
        {
            // The base type supplies no MSBuild project here, so derived types that need one must
            // override this.
            return null;
        }
        /// <summary>
        /// Retrieves the instance of the service passed as an argument
        /// </summary>
        /// <param name="serviceType"></param>
        /// <returns></returns>
        public object GetService(Type serviceType)
        {
            // Looks up the nearest IEnvironment among the containers and delegates to it; the
            // result is null when there is no environment or the service is unknown.
            object service = null;

            IEnvironment env = FindContainerOfType<IEnvironment>();
            if (env != null)
                service = env.GetService(serviceType);

            return service;
        }

        protected override void OnResolveBuildItem()
        {
        }

        protected string ProjectFile
        {
            get { return _projectFile; }
        }

        /// <summary>
        /// Loads only when no project is held and FullFileName names an existing file; Load(string)
        /// then fills the whole tree as well. An empty FullFileName, which a relative path gives,
        /// never loads.
        /// </summary>
        protected virtual void OnLoadMSBuildProject()
        {
            if (_msBuildProject == null && File.Exists(FullFileName))
                this.Load(FullFileName);
        }
        /// <summary>
        /// After this returns, _msBuildProject is non-null, so callers can dereference
        /// MSBuildProject without checking; otherwise it throws a plain Exception.
        /// </summary>
        protected internal void EnsureMSBuildProject()
        {
            if (_msBuildProject == null)
                this.OnLoadMSBuildProject();

            if (_msBuildProject == null)
                throw new Exception(Resources.ErrorProjectNotInitialized);
        }

        protected MSEvaluation.Project MSBuildProject
        {
            get { return _msBuildProject; }
        }

        public void LoadFromXml(string fileName, string projectXml)
        {
            if (string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(projectXml))
                return;

            throw new Exception("Load From Xml not implemented");
        }

        /// <summary>
        /// Loads a build project from filesystem
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="loadItems"></param>
        public void Load(string fileName, bool loadItems)
        {
            // Refuses a path that this instance's collection already holds a project for, instead
            // of sharing that project.
            ICollection<MSEvaluation.Project> loadedProjects = BuildEngine.GetLoadedProjects(fileName);
            if (loadedProjects != null && loadedProjects.Count > 0)
            {
                // Project file already loaded in the Build Engine so we throw an exception
                throw new Exception(Resources.ErrorProjectAlreadyLoaded);
            }

            // Events are switched on before the tree is filled; Load(project, loadItems) keeps the
            // fills from being written back by setting IsLoading.
            this.EnableEvents();

            _msBuildProject = BuildEngine.LoadProject(fileName);
            this.SetFileName(fileName);
            this.Load(_msBuildProject, loadItems);
        }
        /// <summary>
        /// Splits one path into all the cached parts. "C:\P\App.proj" gives folder "C:\P", file
        /// "App.proj", name "App" and full name "C:\P\App.proj". A relative "App.proj" gives an
        /// empty folder and an empty full name, which stops OnLoadMSBuildProject from loading.
        /// </summary>
        protected void SetFileName(string fileName)
        {
            _projectFile = fileName;
            if (Path.IsPathRooted(fileName))
                _folderPath = Path.GetDirectoryName(fileName);
            else
                _folderPath = string.Empty;
            _fileName = Path.GetFileName(fileName);
            _name = Path.GetFileNameWithoutExtension(fileName);

            if (!string.IsNullOrEmpty(_folderPath) && !string.IsNullOrEmpty(_fileName))
                _fullFileName = Path.Combine(_folderPath, _fileName);
            else
                _fullFileName = string.Empty;
        }
        public void Load(string fileName)
        {
            this.Load(fileName, true);
        }

        /// <summary>
        /// Searches only the items of the given type, compares EvaluatedInclude without regard to
        /// case, and returns the first match; a null type or include returns null without loading
        /// the project.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public MSEvaluation.ProjectItem GetMSBuildItem(string itemTypeName, string include)
        {
            if (itemTypeName != null && include != null)
            {
                foreach (MSEvaluation.ProjectItem buildItem in GetMSBuildItemsByName(itemTypeName))
                {
                    if (string.Compare(buildItem.EvaluatedInclude, include, StringComparison.OrdinalIgnoreCase) == 0)
                        return buildItem;
                }
            }

            return null;
        }
        /// <summary>
        /// Returns a collection of ProjectItems with the specified name
        /// </summary>
        /// <param name="itemTypeName"></param>
        /// <returns></returns>
        protected internal ICollection<MSEvaluation.ProjectItem> GetMSBuildProjectItemsByName(string itemTypeName)
        {
            // Uses MSBuild's own GetItems lookup for the type, while GetMSBuildItemsByName below
            // filters all items by hand.
            this.EnsureMSBuildProject();
            return _msBuildProject.GetItems(itemTypeName);
        }
        /// <summary>
        /// Returns a new array of the items whose ItemType equals itemTypeName under a
        /// case-sensitive culture comparison, so "compile" does not match "Compile".
        /// </summary>
        public MSEvaluation.ProjectItem[] GetMSBuildItemsByName(string itemTypeName)
        {
            List<MSEvaluation.ProjectItem> buildItems = new List<MSEvaluation.ProjectItem>();
            try
            {
                this.EnsureMSBuildProject();
                foreach (MSEvaluation.ProjectItem buildItem in _msBuildProject.Items)
                {
                    if (string.Compare(buildItem.ItemType, itemTypeName, StringComparison.CurrentCulture) == 0)
                        buildItems.Add(buildItem);
                }

                // The array is copied before the finally block clears the list, so the caller's
                // result is not emptied.
                return buildItems.ToArray();
            }
            finally
            {
                if (buildItems != null)
                    buildItems.Clear();
                buildItems = null;
            }
        }
        protected internal bool ItemExistsInMSBuild(string itemTypeName, string include)
        {
            return GetMSBuildItem(itemTypeName, include) != null;
        }

        /// <summary>
        /// Walks basePath up one directory at a time, adding "..\" for each step, until it is a
        /// prefix of fullPath. For example, "C:\A\C\f.txt" against "C:\A\B" gives "..\C\f.txt", and
        /// "C:\A\B\f.txt" against "C:\A\B" gives ".\f.txt". A path on another drive, a UNC base or
        /// a null argument returns fullPath unchanged.
        /// </summary>
        public static string MakeRelativePath(string fullPath, string basePath)
        {
            // Sometimes this can fail, like when fullPath is on one machine and basePath is on another
            if (basePath != null && basePath.StartsWith(@"\\")) return fullPath;

            if (basePath == null || fullPath == null)
                return fullPath;

            string directorySeparatorString = Path.DirectorySeparatorChar.ToString();

            string currentBasePath = basePath;
            string currentFullPath = fullPath;
            string baseRelative = null;

            // The trailing separator keeps "C:\AB" from counting as being inside "C:\A".
            if (!currentBasePath.EndsWith(directorySeparatorString, StringComparison.OrdinalIgnoreCase))
                currentBasePath += directorySeparatorString;

            if (!basePath.EndsWith(directorySeparatorString, StringComparison.OrdinalIgnoreCase))
                basePath += directorySeparatorString;

            while (!string.IsNullOrEmpty(currentBasePath))
            {
                if (currentFullPath.StartsWith(currentBasePath, StringComparison.OrdinalIgnoreCase))
                {
                    // baseRelative already holds the "..\" steps from earlier passes, and the part
                    // of fullPath below the common prefix is appended to them.
                    baseRelative += fullPath.Remove(0, currentBasePath.Length);
                    if (baseRelative == directorySeparatorString)
                        baseRelative = "";
                    // We need to append .\ at the beginning of the relative path to tell that it is at the same level as the base path
                    if (string.IsNullOrEmpty(Path.GetDirectoryName(baseRelative)))
                        baseRelative = @".\" + baseRelative;
                    return baseRelative;
                }
                else
                {
                    // Drops the trailing separator and cuts back to the previous one; "C:\A\B\"
                    // becomes "C:\A\". When only "C:" is left there is no separator and the loop
                    // ends with the full path.
                    currentBasePath = currentBasePath.Remove(currentBasePath.Length - 1);
                    int n = currentBasePath.LastIndexOf(directorySeparatorString, StringComparison.OrdinalIgnoreCase);
                    if (n != -1)
                    {
                        currentBasePath = currentBasePath.Remove(n + 1);
                        baseRelative += @"..";
                        baseRelative += directorySeparatorString;
                    }
                    else
                    {
                        // There is no common base path, so we don't have much to do aside from returning the full path
                        return fullPath;
                    }
                }
            }
            return fullPath;
        }
        /// <summary>
        /// Returns null for an empty path and returns a rooted path unchanged. A relative path is
        /// made rooted against basePath through Path.GetFullPath, so "..\x" is collapsed; when
        /// basePath does not exist, it is only combined and not normalized.
        /// </summary>
        internal static string GetFullPathFromProject(string basePath, string path)
        {
            if (string.IsNullOrEmpty(path))
                return null;
            string fullPath = path;
            if (!Path.IsPathRooted(fullPath))
            {
                //Make sure the Directory of the BuildProject is set in the current Directory
                if (Directory.Exists(basePath))
                {
                    string currentPath = Directory.GetCurrentDirectory();
                    if (string.Compare(currentPath, basePath, StringComparison.CurrentCultureIgnoreCase) != 0)
                    {
                        // Path.GetFullPath resolves against the process-wide current directory, so
                        // that directory is switched to basePath for the call and restored
                        // afterwards, which affects every thread for that moment.
                        Directory.SetCurrentDirectory(basePath);
                        fullPath = Path.GetFullPath(fullPath);
                        Directory.SetCurrentDirectory(currentPath);
                    }
                    else
                    {
                        fullPath = Path.GetFullPath(fullPath);
                    }
                }
                else
                {
                    return Path.Combine(basePath, path);
                }
            }
            return fullPath;
        }


        /// <summary>
        /// Finds the MSBuild item by the tree item's type name and include and removes it if
        /// present; this does nothing when this instance does not own the MSBuild project.
        /// </summary>
        private void RemoveMSBuildItem(ProjectBuildItem buildItem)
        {
            if (_isOwnerOfMSBuildProject)
            {
                this.EnsureMSBuildProject();

                MSEvaluation.ProjectItem item = this.GetMSBuildItem(buildItem.ItemName, buildItem.ItemInclude);
                if (item != null)
                    this.MSBuildProject.RemoveItem(item);
            }
        }
        /// <summary>
        /// Removes the given item directly without looking it up; like the private overload, it
        /// does nothing when this instance is not the owner.
        /// </summary>
        public void RemoveMSBuildItem(MSEvaluation.ProjectItem buildItem)
        {
            if (_isOwnerOfMSBuildProject)
            {
                this.EnsureMSBuildProject();

                if (MSBuildProject != null)
                    MSBuildProject.RemoveItem(buildItem);
            }
        }
        /// <summary>
        /// AddItem can return several items, and only the first one is returned. MSBuildProject
        /// must already be loaded, because this path does not call EnsureMSBuildProject; the result
        /// is null when this instance is not the owner.
        /// </summary>
        internal MSEvaluation.ProjectItem AddMSBuildItem(string itemName, string itemInclude)
        {
            if (_isOwnerOfMSBuildProject)
            {
                foreach (MSEvaluation.ProjectItem buildItem in MSBuildProject.AddItem(itemName, itemInclude))
                    return buildItem;
            }

            return null;
        }
        /// <summary>
        /// The item itself creates, resolves and updates its MSBuild counterpart, in that order.
        /// When it reports that it cannot create one, the include already exists and an exception
        /// naming it is thrown.
        /// </summary>
        private void AddMSBuildItem(ProjectBuildItem buildItem)
        {
            if (_isOwnerOfMSBuildProject)
            {
                this.EnsureMSBuildProject();

                if (buildItem.CanCreateBuildItem())
                {
                    buildItem.CreateBuildItem();
                    buildItem.ResolveBuildItem();
                    buildItem.UpdateBuildItem();
                }
                else
                    throw new Exception(string.Format(Resources.ErrorItemAlreadyExistInTheProject, buildItem.ItemInclude));
            }
        }

        protected internal override void OnAnyItemPropertyChanged(SourceCode.Framework.PropertyChangedEventArgs e)
        {
            base.OnAnyItemPropertyChanged(e);
        }
        /// <summary>
        /// While loading, the added items come from existing MSBuild items, so returning early
        /// keeps them from being added to the project file a second time.
        /// </summary>
        protected internal override void OnAnyItemAdding(ItemChangeEventArgs e)
        {
            base.OnAnyItemAdding(e);

            if (this.IsLoading)
                return;

            if (e.Item is ProjectBuildItem)
            {
                ProjectBuildItem buildItem = e.Item as ProjectBuildItem;

                // Only items that belong to this project are written. Sub-projects and references
                // must also be direct children, so nested ones are left to the project that holds
                // them.
                bool addMSBuildItem = (buildItem.Project == this);
                if (buildItem is SubProject || buildItem is Reference)
                {
                    if (buildItem.Parent != this)
                        addMSBuildItem = false;
                }

                if (addMSBuildItem)
                    AddMSBuildItem(buildItem);
            }
        }

        /// <summary>
        /// Detaches from a persistable parent list before unloading, so the parent no longer lists
        /// this project.
        /// </summary>
        public virtual void Remove()
        {
            //Removes the item from the list its sitting on
            if (ContainedList is IPersistableList)
                ((IPersistableList)ContainedList).Remove(this);

            this.Unload();
        }
        /// <summary>
        /// Counting down keeps the indexes valid if a Delete removes its entry from the collection.
        /// The project file on disk is deleted last, after the tree has been removed and unloaded.
        /// </summary>
        public virtual void Delete()
        {
            //Removes all the items
            for (int i = this.Files.Count - 1; i >= 0; i--)
                this.Files[i].Delete();

            for (int i = this.Folders.Count - 1; i >= 0; i--)
                this.Folders[i].Delete();

            // The path is read before Remove, so the file can still be deleted afterwards.
            string fileName = this.FullFileName;

            this.Remove();

            if (File.Exists(fileName))
                File.Delete(fileName);
        }
        /// <summary>
        /// Only items of this project are removed from MSBuild; a folder's direct subfolders and
        /// files are removed before the folder itself.
        /// </summary>
        protected internal override void OnAnyItemRemoving(ItemChangeEventArgs e)
        {
            base.OnAnyItemRemoving(e);

            if (e.Item is ProjectBuildItem)
            {
                ProjectBuildItem buildItem = e.Item as ProjectBuildItem;
                if (buildItem.Project == this)
                {
                    if (buildItem is ProjectFolder)
                    {
                        ProjectFolder folder = buildItem as ProjectFolder;
                        foreach (ProjectFolder subFolder in folder.Folders)
                            RemoveMSBuildItem(subFolder);

                        foreach (ProjectFile file in folder.Files)
                            RemoveMSBuildItem(file);
                    }

                    RemoveMSBuildItem(buildItem);
                }
            }
        }

        /// <summary>
        /// Sets the target for the specified Task, forcing it to call the right method in the object
        /// </summary>
        /// <param name="project"></param>
        /// <param name="targetName"></param>
        /// <param name="taskName"></param>
        /// <param name="hostObject"></param>
        protected void SetHostObject(MSEvaluation.Project project, string targetName, string taskName, object hostObject)
        {
            // The arguments are checked against this instance's project, but the search runs over
            // the targets of the given project. The host object is registered only when that
            // target contains a task of that name, both compared without regard to case; otherwise
            // nothing happens.
            this.EnsureMSBuildProject();

            ITaskHost host = hostObject as ITaskHost;
            // A null target or task name, or a project with no targets, throws ArgumentException
            // before any search.
            if (targetName == null || taskName == null || MSBuildProject == null || MSBuildProject.Targets == null)
                throw new ArgumentException();
            foreach (KeyValuePair<string, ProjectTargetInstance> kvp in project.Targets)
            {
                if (string.Compare(kvp.Key, targetName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    foreach (ProjectTaskInstance task in kvp.Value.Tasks)
                    {
                        if (string.Compare(task.Name, taskName, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            project.ProjectCollection.HostServices.RegisterHostObject(project.FullPath, targetName, taskName, host);
                            return;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Sets the host object for the specified task
        /// </summary>
        /// <param name="targetName"></param>
        /// <param name="taskName"></param>
        /// <param name="hostObject"></param>
        public void SetHostObject(string targetName, string taskName, object hostObject)
        {
            // Uses this instance's own MSBuild project, which is loaded on demand.
            this.EnsureMSBuildProject();
            this.SetHostObject(MSBuildProject, targetName, taskName, hostObject);
        }

        /// <summary>
        /// Replaces the held project. When one was already held, references, folders and files are
        /// cleared with events suppressed, and the earlier event state is restored afterwards.
        /// </summary>
        public virtual void Load(MSEvaluation.Project buildProject, bool loadItems)
        {
            if (buildProject == null)
                throw new ArgumentNullException("buildProject");

            try
            {
                if (_msBuildProject != null)
                {
                    bool enableEvents = IsEventsEnabled;
                    try
                    {
                        if (enableEvents)
                            DisableEvents();

                        this.References.Clear();
                        this.Folders.Clear();
                        this.Files.Clear();
                    }
                    finally
                    {
                        if (enableEvents)
                            EnableEvents();
                    }
                }
                // IsLoading stays true until the finally block, so the add handlers skip
                // write-back and BuildTarget skips MarkDirty during the fill.
                IsLoading = true;
                _msBuildProject = buildProject;
                // A project without a file on disk keeps its existing paths and only recomputes
                // the name from _projectFile.
                if (File.Exists(_msBuildProject.FullPath))
                {
                    SetFileName(_msBuildProject.FullPath);
                }
                else
                    _name = Path.GetFileNameWithoutExtension(_projectFile);
                
                if (loadItems)
                {
                    // References come first, then folders, so that LoadFiles finds the folders
                    // that exist; the resolve targets run only after all three are loaded, and
                    // then each reference is told that its build item has been loaded.
                    this.LoadReferences();
                    this.LoadFolders();
                    this.LoadFiles();

                    BuildTarget(MSBuildResolveAll);

                    //Loads the build items on all the references
                    foreach (Reference reference in References)
                        reference.BuildItemLoaded();
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                IsLoading = false;
            }
        }
        /// <summary>
        /// Reads assembly, project and COM references in that order. A name already present is
        /// skipped, so the first one wins, and an exception from Add is swallowed so that one bad
        /// reference does not stop the load.
        /// </summary>
        private void LoadReferences()
        {
            //load assembly references
            foreach (MSEvaluation.ProjectItem buildItem in this.GetMSBuildItemsByName("Reference"))
            {
                AssemblyReference reference = new AssemblyReference(buildItem);
                if (!this.References.Contains(reference.Name))
                {
                    try
                    {
                        this.References.Add(reference);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            //load project references
            foreach (MSEvaluation.ProjectItem buildItem in this.GetMSBuildItemsByName("ProjectReference"))
            {
                ProjectReference reference = new ProjectReference(buildItem);
                if (!this.References.Contains(reference.Name))
                {
                    try
                    {
                        this.References.Add(reference);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            //load com references
            foreach (MSEvaluation.ProjectItem buildItem in this.GetMSBuildItemsByName("COMReference"))
            {
                COMReference reference = new COMReference(buildItem);
                if (!this.References.Contains(reference.Name))
                {
                    try
                    {
                        this.References.Add(reference);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Returns the path of the instance, in a the different instances is returned as follows:
        /// BuildProject - returns the folder path where this project is sitting
        /// BuildProjectFolder - returns the full path for this folder
        /// BuildProjectFile - returns the full path for the file containing the build project item
        /// </summary>
        public override string FolderPath
        {
            get
            {
                return _folderPath;
            }
        }
        IProjectFolder IBuildProject.GetFolderFromPath(string path)
        {
            // The interface version only looks folders up and never creates them.
            return this.GetFolderFromPath(path, false);
        }
        /// <summary>
        /// Returns a project folder based on an specific path
        /// </summary>
        /// <param name="path">Path of the folder</param>
        /// <param name="create">Creates the requested folder if it's not found</param>
        /// <returns></returns>
        public ProjectFolder GetFolderFromPath(string path, bool create)
        {
            // Splits a path into folder names and walks the tree from the project root. For
            // example, "C:\P\Src\Util\" with FolderPath "C:\P" becomes "Src\Util", which is looked
            // up as Src and then Util. With create false, a missing folder gives null.
            string completePath = path;
            if (completePath.EndsWith("\\", StringComparison.Ordinal))
                completePath = completePath.Substring(0, completePath.Length - 1);
            // A relative path such as "Src\Util" has no common prefix with a rooted FolderPath, so
            // MakeRelativePath returns it unchanged.
            completePath = BuildProject.MakeRelativePath(completePath, this.FolderPath);

            string[] folders = completePath.Split(Path.DirectorySeparatorChar);

            ProjectFolder requestedFolder = null;
            for (int i = 0; i <= folders.Length - 1; i++)
            {
                if (requestedFolder == null)
                {
                    if (this.Folders.Contains(folders[i]))
                        requestedFolder = this.Folders[folders[i]];
                    else if (create)
                    {
                        // The new folder is added to the project root, and an exception from Add
                        // is swallowed.
                        requestedFolder = new ProjectFolder(folders[i]);
                        try
                        {
                            this.Folders.Add(requestedFolder);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                else
                {
                    if (requestedFolder.Folders.Contains(folders[i]))
                        requestedFolder = requestedFolder.Folders[folders[i]];
                    else if (create)
                    {
                        ProjectFolder newFolder = new ProjectFolder(folders[i]);
                        try
                        {
                            requestedFolder.Folders.Add(newFolder);
                            // The walk moves into the new subfolder only when Add succeeded, so a
                            // failure leaves the remaining names under the parent.
                            requestedFolder = newFolder;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            return requestedFolder;
        }
        private void LoadFolders()
        {
            // Creates the whole chain for each Folder item and attaches the MSBuild item to the
            // deepest folder, so that empty folders survive the load.
            foreach (MSEvaluation.ProjectItem folderFile in this.GetMSBuildItemsByName("Folder"))
            {
                ProjectFolder folder = this.GetFolderFromPath(folderFile.EvaluatedInclude, true);
                folder.BuildItem = folderFile;
            }
        }
        protected override void Dispose(bool disposing)
        {
            // Managed members are released only when disposing, while the fields below are set to
            // null on both paths.
            if (disposing)
            {
                Unload();

                if (this._provider != null)
                    this._provider.Dispose();

                if (_references != null)
                {
                    foreach (IReference reference in _references)
                        reference.Dispose();
                    _references.Clear();
                }

                if (MSBuildResolveAll != null)
                {
                    for (int i = 0; i < MSBuildResolveAll.Length; i++)
                        MSBuildResolveAll[i] = null;
                }
            }
            _references = null;
            _name = null;
            _projectFile = null;
            _folderPath = null;
            _fullFileName = null;
            _fileName = null;
            BeforeCompilation = null;
            AfterCompilation = null;
            _provider = null;
            BuildEngine = null;
            _msBuildProject = null;
            BuildLogger = null;
            MSBuildResolveAll = null;
            base.Dispose(disposing);
        }

        private void LoadFiles()
        {
            // Items are gathered in the order Content, Compile, Resource, EmbeddedResource and
            // None, so when two items share a file name in one folder, the earlier type is kept.
            List<MSEvaluation.ProjectItem> msbuildItems = new List<MSEvaluation.ProjectItem>(this.GetMSBuildItemsByName("Content"));
            msbuildItems.AddRange(this.GetMSBuildItemsByName("Compile"));
            msbuildItems.AddRange(this.GetMSBuildItemsByName("Resource"));
            msbuildItems.AddRange(this.GetMSBuildItemsByName("EmbeddedResource"));
            msbuildItems.AddRange(this.GetMSBuildItemsByName("None"));

            foreach (MSEvaluation.ProjectItem buildItem in msbuildItems)
            {
                ProjectFile file = new ProjectFile(buildItem);
                // "Src\A.cs" goes into folder Src, which is created if needed; "A.cs" has no
                // directory and goes to the project root.
                string folderPath = Path.GetDirectoryName(buildItem.EvaluatedInclude);

                ProjectFolder folder = null;
                if (string.IsNullOrEmpty(folderPath))
                {
                    if (!Files.Contains(file.FileName))
                    {
                        try
                        {
                            this.Files.Add(file);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                else
                {
                    folder = this.GetFolderFromPath(folderPath, true);
                    if (!folder.Files.Contains(file.FileName))
                    {
                        try
                        {
                            folder.Files.Add(file);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A non-null name must have 1 to 128 characters, no invalid file-name characters, and no
        /// match among sibling projects compared without regard to case.
        /// </summary>
        public virtual string Name
        {
            get { return _name; }
            set
            {
                if (value != null)
                {
                    if (value.Length > 128)
                        throw new Exception(string.Format(Resources.ErrorMaximumCharactersReached, 128));

                    if (value.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
                        throw new Exception(Resources.ErrorNameInvalidChars);

                    if (value.Length == 0)
                        throw new Exception(Resources.ErrorNameCannotBeEmpty);

                    if (this.ContainedList != null)
                    {
                        foreach (IBuildProject project in this.ContainedList)
                        {
                            if (project != this)
                                if (string.Compare(project.Name, value, StringComparison.CurrentCultureIgnoreCase) == 0)
                                    throw new DuplicateNameException(Resources.ErrorDuplicateNameExists);
                        }
                    }
                }
                // When this instance owns a loaded project, AssemblyName follows the rename only
                // if it equals the old name. The project file is also saved under the new name and
                // the old file deleted; for example, "C:\P\App.proj" renamed to "Core" becomes
                // "C:\P\Core.proj".
                if (_msBuildProject != null && IsOwnerOfMSBuildProject)
                {
                    if (!IsLoading && string.Compare(MSBuildProject.GetPropertyValue("AssemblyName"), Name, StringComparison.CurrentCultureIgnoreCase) == 0)
                        MSBuildProject.SetProperty("AssemblyName", value);

                    string oldFullFileName = FullFileName;
                    string newFullFileName = Path.Combine(FolderPath, value + Path.GetExtension(FileName));
                    if (!string.IsNullOrEmpty(FolderPath) && string.Compare(oldFullFileName, newFullFileName, StringComparison.CurrentCultureIgnoreCase) != 0)
                    {
                        SaveAs(newFullFileName);
                        if (File.Exists(oldFullFileName))
                            File.Delete(oldFullFileName);
                    }
                }
                OnNotifyPropertyChanged("Name", ref _name, value);
                // Rebuilds all the path fields from the new name and the old extension.
                if (!string.IsNullOrEmpty(FolderPath) && !string.IsNullOrEmpty(FileName))
                    SetFileName(Path.Combine(FolderPath, value + Path.GetExtension(FileName)));
            }
        }
        /// <summary>
        /// Gives an unnamed file a name from the name service, based on its type name and unique
        /// among the project's top-level files.
        /// </summary>
        internal void EnsureName(ProjectFile item)
        {
            if (string.IsNullOrEmpty(item.FileName))
                item.FileName = SourceCode.Framework.Design.NameCreationService.GenerateUniqueName(this.Files, item.GetType().Name);
        }
        /// <summary>
        /// Does the same for an unnamed folder among the project's top-level folders.
        /// </summary>
        internal void EnsureName(ProjectFolder item)
        {
            if (string.IsNullOrEmpty(item.Name))
                item.Name = SourceCode.Framework.Design.NameCreationService.GenerateUniqueName(this.Folders, item.GetType().Name);
        }

        public LoggerVerbosity Verbosity
        {
            get { return _verbosity; }
            set { _verbosity = value; }
        }

        /// <summary>
        /// Compiles the Build Project
        /// </summary>
        private static DeploymentResults InvokeMSBuild(BuildProject project, string targetName)
        {
            // Without an external logger, a temporary ProjectLogger collects the results; the
            // finally block unregisters every logger on BuildEngine, including one that Compile
            // registered.
            DeploymentResults result = null;
            bool success = false;
            ProjectLogger projectLogger = null;
            try
            {
                if (project.BuildLogger == null)
                {
                    projectLogger = new ProjectLogger();
                    project.BuildEngine.RegisterLogger(projectLogger);
                }

                success = project.BuildTarget(targetName);
            }
			finally
			{
			    project.BuildEngine.UnregisterAllLoggers();

			    result = project.BuildLogger != null ? project.BuildLogger.DeploymentResults : projectLogger.DeploymentResults;
			    // ANDing in the build result marks the results unsuccessful when the build fails,
			    // even if the logger saw no error. If BuildTarget throws, the exception still
			    // propagates after this runs.
			    result.Successful &= success;
			}
			return result;
		}
        private DeploymentResults InvokeMSBuild(string targetName)
        {
            return (InvokeMSBuild(this, targetName));
        }

        public IEngineProxy BuildLogger
        {
            get { return _buildLogger; }
            protected set { _buildLogger = value; }
        }
        public void SetOutputLogger(IEngineProxy logger)
        {
            this.BuildLogger = logger;
        }
        /// <summary>
        /// The lock on this serializes builds of the same instance, and IsBuildEnabled is true only
        /// for the duration of the call.
        /// </summary>
        protected internal bool BuildTarget(string[] targetName)
        {
            EnsureMSBuildProject();

            bool success = false;
            lock (this)
            {
                try
                {
                    this.BuildEngine.IsBuildEnabled = true;
                    // FullPath is set to the current file location, and outside loading the
                    // project is marked dirty so that MSBuild evaluates it again before building.
                    this._msBuildProject.FullPath = this.FullFileName;
                    if(!IsLoading)
                        this._msBuildProject.MarkDirty();
                    // The project's own Build runs through the default build manager, so that path
                    // is used only when that manager is idle; otherwise a private BuildManager is
                    // used.
                    if (IsBuildManagerIdle())
                        success = this._msBuildProject.Build(targetName);
                    else
                        success = this.BuildProjectInOwnBuildManager(targetName, this._msBuildProject);
                }
                finally
                {
                    BuildEngine.IsBuildEnabled = false;
                }
            }
            return success;
        }
        /// <summary>
        /// "ProjectCompilation" is not a target name here: it builds the default targets after the
        /// same FullPath and dirty handling as the array overload. Any other name is built directly
        /// without them.
        /// </summary>
        protected internal bool BuildTarget(string targetName)
        {
            EnsureMSBuildProject();

            lock (this)
            {
                try
                {
                    this.BuildEngine.IsBuildEnabled = true;

                    if (targetName != "ProjectCompilation")
                    {
                        if (IsBuildManagerIdle())
                            return this._msBuildProject.Build(targetName);
                        else
                            return this.BuildProjectInOwnBuildManager(new string[] { targetName }, this._msBuildProject);
                    }
                    else
                    {
                        if (!IsLoading)
                            this._msBuildProject.MarkDirty();
                        this._msBuildProject.FullPath = this.FullFileName;
                        if (IsBuildManagerIdle())
                            return this._msBuildProject.Build();
                        else
                            return this.BuildProjectInOwnBuildManager(null, this._msBuildProject);
                    }
                }
                finally
                {
                    BuildEngine.IsBuildEnabled = false;
                }
            }
        }
        /// <summary>
        /// A null target list becomes an empty array, which builds the project's default targets.
        /// The private manager uses the global collection's loggers and the host services of the
        /// project's collection, so host objects set by SetHostObject still apply.
        /// </summary>
        private bool BuildProjectInOwnBuildManager(string[] target, MSEvaluation.Project project)
        {
            BuildManager manager = new BuildManager();

            string[] targets = target == null ? new string[] { } : target;
            BuildParameters parameters = new Microsoft.Build.Execution.BuildParameters(project.ProjectCollection ?? MSEvaluation.ProjectCollection.GlobalProjectCollection);
            parameters.Loggers = MSEvaluation.ProjectCollection.GlobalProjectCollection.Loggers;
            manager.BeginBuild(parameters);
            // The request builds a fresh ProjectInstance snapshot of the evaluated project, and
            // ReplaceExistingProjectInstance makes this snapshot the one the manager uses.
            BuildRequestData data = new BuildRequestData(project.CreateProjectInstance(), targets, project.ProjectCollection.HostServices, BuildRequestDataFlags.ReplaceExistingProjectInstance);
            bool result = manager.PendBuildRequest(data).Execute().OverallResult == BuildResultCode.Success;
            manager.EndBuild();
            return result;
        }
        private bool IsBuildManagerIdle()
        {
            try
            {
                // Reads the default manager's non-public state field through reflection and
                // compares its text with "Idle". Any failure, such as a missing field, counts as
                // busy, which sends the build to a private manager.
                return typeof(BuildManager).GetField("buildManagerState", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(BuildManager.DefaultBuildManager).ToString().Equals("Idle", StringComparison.CurrentCultureIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Asks the container as a project, a folder and then file content, in that order; a
        /// container that is none of these gives an empty string.
        /// </summary>
        protected string GetFolderPath(PersistableContainerObject container)
        {
            if (container is IProject)
                return ((IProject)container).FolderPath;
            if (container is IProjectFolder)
                return ((IProjectFolder)container).FolderPath;
            if (container is IProjectFileContent)
                return ((IProjectFileContent)container).FolderPath;

            return string.Empty;
        }
        protected string GetFolderPath()
        {
            return GetFolderPath(this.Container);
        }
        protected internal override void OnLoad(ISerializationInfo content)
        {
            // The stored "ProjectFile" is usually relative to the container's folder, so the path
            // fields stay partly empty until OnContainerChanged makes it rooted.
            base.OnLoad(content);

            this.SetFileName(content.GetPropertyAsString("ProjectFile"));
        }

        protected internal override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            // Stores the project file relative to the container's folder; for example,
            // "C:\Sln\App\App.proj" under "C:\Sln" becomes "App\App.proj".
            content.SetProperty("ProjectFile", MakeRelativePath(FullFileName, GetFolderPath()));
        }
        /// <summary>
        /// Performs a deep copy of an object.
        /// </summary>
        /// <typeparam name="T">The type of object to be cloned.</typeparam>
        /// <returns>A deep copy of T</returns>
        public override T Clone<T>()
        {
            // IsLoading is set on the copy so that adding the cloned references does not write
            // MSBuild items, and the finally block resets it even if cloning a reference throws.
            BuildProject newCopy = base.Clone<BuildProject>();

            try
            {
                newCopy.IsLoading = true;

                newCopy.SetFileName(this._projectFile);

                foreach (Reference reference in this.References)
                    newCopy.References.Add(reference.Clone<Reference>());
                
                // The result is null when T is not a BuildProject type.
                return newCopy as T;
            }
            finally
            {
                newCopy.IsLoading = false;
            }
        }

        protected internal override string SerializationName
        {
            get
            {
                return "Project";
            }
        }

        public string FileName
        {
            get { return _fileName; }
        }

        /// <summary>
        /// Maps the element names used in serialized content to empty instances and passes unknown
        /// names to the base class.
        /// </summary>
        protected internal override PersistableObject CreateNonPublicInstance(string name)
        {
            switch (name)
            {
                case "ProjectFile": return new ProjectFile();
                case "ProjectFolder": return new ProjectFolder();
                case "ProjectReference": return new ProjectReference();
                case "AssemblyReference": return new AssemblyReference();
                case "COMReference": return new COMReference();
            }
            return base.CreateNonPublicInstance(name);
        }

        public bool IncludeDebugInformation
        {
            get { return _includeDebugInformation; }
            set
            {
                OnNotifyPropertyChanged("IncludeDebugInformation", ref _includeDebugInformation, value);
            }
        }

        /// <summary>
        /// Returns Guid.Empty when nothing is loaded, when the property is empty, or when it is the
        /// literal "$guid1$" compared without regard to case. Any other value is parsed and throws
        /// if it is not a valid GUID.
        /// </summary>
        public Guid ProjectGuid
        {
            get
            {
                if (MSBuildProject != null)
                {
                    string projectGuidProperty = MSBuildProject.GetPropertyValue("ProjectGuid");
                    if (!string.IsNullOrEmpty(projectGuidProperty) && string.Compare(projectGuidProperty, "$guid1$", StringComparison.OrdinalIgnoreCase) != 0)
                        return new Guid(projectGuidProperty);
                }
                return Guid.Empty;
            }
        }

        public virtual string FullFileName
        {
            get { return _fullFileName; }
        }

        public override void Unload()
        {
            base.Unload();

            // The references are dropped and not disposed; the References getter builds a new
            // empty collection on next use.
            if (_references != null)
                _references.Clear();
            _references = null;

            if (this._msBuildProject != null)
            {
                // File contents that can unload are released before the MSBuild project goes away.
                foreach (IUnloadableFileContent content in FindFilesOfType<IUnloadableFileContent>(true, true))
                    content.Unload();

                // Only the first matching project in each collection is unloaded, first in
                // BuildEngine and then in the global collection.
                foreach (MSEvaluation.Project buildProject in BuildEngine.GetLoadedProjects(FullFileName))
                {
                    BuildEngine.UnloadProject(buildProject);
                    break;
                }

                foreach (MSEvaluation.Project project in MSEvaluation.ProjectCollection.GlobalProjectCollection.GetLoadedProjects(FullFileName))
                {
                    MSEvaluation.ProjectCollection.GlobalProjectCollection.UnloadProject(project);
                    break;
                }
            }
            // The next EnsureMSBuildProject reloads from FullFileName.
            this._msBuildProject = null;
        }

        public ReferenceCollection References
        {
            get
            {
                // Created on first use, and again after Unload or Dispose has set it to null.
                if (_references == null)
                    _references = new ReferenceCollection(this);
                return _references;
            }
        }

        public override void Save()
        {
            // The project's own build item, if it has one, is updated before the file is written.
            if (BuildItem != null)
                UpdateBuildItem();
            bool documentSaved = false;
            IDocumentService docService = GetService(typeof(IDocumentService)) as IDocumentService;
            // A project file open in an editor window is saved through that window, so the
            // editor's contents win; otherwise SaveAs writes the MSBuild project to its current
            // file.
            if ((docService != null) && docService.IsWindowOpen(FullFileName))
            {
                docService.SaveWindow(FullFileName);
                documentSaved = true;
            }
            if (!documentSaved)
            {
                this.SaveAs(FullFileName);
            }
        }

        public virtual void Save(TextWriter writer)
        {
            // Writes the MSBuild XML to the writer only; the project's paths and the files on disk
            // are not changed.
            this.EnsureMSBuildProject();
            MSBuildProject.Save(writer);
        }
        private void SaveAllFiles(string newBaseDir, ProjectFileCollection files)
        {
            foreach (ProjectFile file in files)
            {
                string newFullFileName = Path.Combine(newBaseDir, file.FileName);
                // Copies only when the source exists and the target does not, so existing files at
                // the destination are never overwritten; every file is told that its location
                // changed, whether or not it was copied.
                if (File.Exists(file.FullFileName) && !File.Exists(newFullFileName))
                    File.Copy(file.FullFileName, newFullFileName);
                file.LocationChanged();
            }
        }
        private void SaveAllFolders(string newBaseDir, ProjectFolderCollection folders)
        {
            foreach (ProjectFolder folder in folders)
            {
                // Creates each folder under the new base and recurses depth-first into its files
                // and then its subfolders.
                string newFolderName = Path.Combine(newBaseDir, folder.Name);
                if (!Directory.Exists(newFolderName))
                    Directory.CreateDirectory(newFolderName);
                folder.LocationChanged();
                SaveAllFiles(newFolderName, folder.Files);
                SaveAllFolders(newFolderName, folder.Folders);
            }
        }
        public virtual void SaveAll(string fileName)
        {
            string newBaseDir = Path.GetDirectoryName(fileName);

            // The project file is saved first, so that SetFileName has moved FolderPath to the new
            // directory before the files and folders are told their location changed.
            this.SaveAs(fileName);

            SaveAllFiles(newBaseDir, Files);
            SaveAllFolders(newBaseDir, Folders);
        }

        public virtual void SaveAs(string fileName)
        {
            // An empty name saves over the current project file.
            if (string.IsNullOrEmpty(fileName))
                fileName = _projectFile;

            this.EnsureMSBuildProject();

            if (!Directory.Exists(Path.GetDirectoryName(fileName)))
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));

            IDocumentService docService = null;

            // The document service is found through this project, or for a sub-project through its
            // container, so the file can be checked out before it is written.
            if (this is Project)
                docService = ((Project)this).GetService(typeof(IDocumentService)) as IDocumentService;
            else if (this is SubProject && this.Container != null)
                docService = ((IServiceProvider)this.Container).GetService(typeof(IDocumentService)) as IDocumentService;

            if (docService != null && !docService.IsDocumentEditable(fileName))
                docService.CheckOutDocument(fileName);

            // The paths are updated only after a successful save, and the references are then told
            // about the new location.
            MSBuildProject.Save(fileName);
            SetFileName(fileName);
            LocationChanged();
        }

        public string OutputPath
        {
            get
            {
                // Combines the output directory, the AssemblyName property and ".dll". For
                // example, OutputPath "bin\Debug\", AssemblyName "Core" and FolderPath "C:\P" give
                // "C:\P\bin\Debug\Core.dll"; a rooted OutputPath ignores FolderPath.
                if (MSBuildProject != null)
                {
                    string targetPath = MSBuildProject.GetPropertyValue("AssemblyName");
                    string otp = MSBuildProject.GetPropertyValue("OutputPath");
                    if (otp == null)
                        return string.Empty;
                    if (Path.IsPathRooted(otp))
                        targetPath = Path.Combine(otp, targetPath);
                    else
                        targetPath = Path.Combine(Path.Combine(FolderPath, otp), targetPath);
                    return targetPath + ".dll";
                }

                // The result is an empty string when no MSBuild project is loaded.
                return (string.Empty);
            }
        }

        protected virtual void OnBeforeCompile()
        {
            if (BeforeCompilation != null)
                BeforeCompilation(this, EventArgs.Empty);
        }

        /// <summary>
        /// BeforeCompilation is raised, BuildLogger is registered, and the project is saved before
        /// building. AfterCompilation is raised in the finally block, so it fires even when saving
        /// or building throws, in which case its result is null.
        /// </summary>
        private static DeploymentResults Compile(BuildProject project)
        {
            DeploymentResults result = null;

            try
            {
                project.OnBeforeCompile();

                if (project.BuildLogger != null)
                    project.BuildEngine.RegisterLogger(project.BuildLogger);

                project.SaveAll();
                result = project.InvokeMSBuild("ProjectCompilation");
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (project.AfterCompilation != null)
                    project.AfterCompilation(project, new AfterCompilationEventArgs(result));
            }
            return result;
        }

        public DeploymentResults Compile()
        {
            return BuildProject.Compile(this);
        }

        IReferenceCollection IBuildProject.References
        {
            get { return References; }
        }

        #region IDeploymentProperties Members

        /// <summary>
        /// Writes an unconditional property directly, without the change notification or checkout
        /// that the two-argument overload performs.
        /// </summary>
        public void SetMSBuildProperty(string name, string value, string condition)
        {
            this.EnsureMSBuildProject();

            this.MSBuildProject.SetProperty(name, value);
        }
        /// <summary>
        /// Routes through the IDeploymentProperties implementation, so a change also checks out the
        /// file and raises a change notification.
        /// </summary>
        public void SetMSBuildProperty(string name, string value)
        {
            ((IDeploymentProperties)this).SetProperty(name, value);
        }
        public string GetMSBuildProperty(string name)
        {
            return ((IDeploymentProperties)this).GetProperty(name);
        }
        void IDeploymentProperties.SetProperty(string name, string value)
        {
            // Reading the old value first also makes sure the project is loaded.
            string oldValue = ((IDeploymentProperties)this).GetProperty(name);

            this.EnsureMSBuildProject();
            MSBuildProject.SetProperty(name, value);
            // Keeps Guid in step with the ProjectGuid property; a value that is not a valid GUID
            // throws after the property has already been set.
            if (string.Compare(name, "ProjectGuid", StringComparison.OrdinalIgnoreCase) == 0)
                Guid = new Guid(value);

            // The checkout and notification happen only when the value really changes; the
            // notification uses the MSBuild property name as the property name.
            if (oldValue != value)
            {
                IDocumentService docService = (IDocumentService)GetService(typeof(IDocumentService));
                if (docService != null && !docService.IsDocumentEditable(FullFileName))
                    docService.CheckOutDocument(FullFileName);
                OnNotifyPropertyChanged(name, ref oldValue, value);
            }
        }

        string IDeploymentProperties.GetProperty(string name)
        {
            this.EnsureMSBuildProject();
            // MSBuild returns an empty string rather than null for a property that is not defined.
            return MSBuildProject.GetPropertyValue(name);
        }

        #endregion
    }
}
