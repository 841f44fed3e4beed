/*
 * Models a project folder that is backed both by an MSBuild "Folder" item and by a directory on
 * disk. The folder's full path is never stored independently: LocationChanged rebuilds it from the
 * container's path plus the folder's own name, rewrites the build item's Include as a path
 * relative to the project folder, and then repeats for every child file and folder so the whole
 * subtree stays consistent. Setting Name validates the name against its siblings, may rename the
 * directory on disk when the project owns its MSBuild file, and then recomputes locations. Loading
 * from an existing build item takes the name from the last segment of Include, while Save and
 * build item resolution create the directory when it is missing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections;
using System.IO;
using Microsoft.Build.Evaluation;
using SourceCode.Framework;
using SourceCode.Framework.Design;

namespace SourceCode.ProjectSystem
{
    /// <summary>
    /// Folder that can contain files and other folders
    /// </summary >
    public class ProjectFolder : ProjectItemContainer, IProjectFolder
    {
        /// <summary>
        /// Initializes the container
        /// </summary >
        public ProjectFolder()
        {
            IsPublicCreatable = false;
            // The ItemName setter below rejects anything but the Folder item type, so the constant
            // is the only value that can be assigned here.
            ItemName = MSBuildItemName;
            // Clears the modified state after the initial assignments, so a newly constructed
            // folder starts out unmodified.
            SetModified(false);
        }

        public ProjectFolder(string name) : this()
        {
            // Goes through the full Name setter, so a name longer than 128 characters, an empty
            // name, invalid path characters or a duplicate sibling name throws here.
            Name = name;
        }

        /// <summary>
        /// MSBuild item type for folders; the ItemName setter compares against it
        /// case-insensitively under the current culture.
        /// </summary>
        internal const string MSBuildItemName = "Folder";

        public ProjectFolder(Microsoft.Build.Evaluation.ProjectItem buildItem) : base(buildItem)
        {
        }

        /// <summary>
        /// Derives Name from the Include value of a loaded item. For example, Include "Docs\Images"
        /// gives Name "Images", and Include "Docs" gives Name "Docs".
        /// </summary>
        protected override void OnPopulateFromBuildItem()
        {
            // Include ends with a separator only in the trailing-backslash case, where taking the
            // last segment would give an empty name, so Include is replaced by the item's
            // "Include" metadata value first.
            base.OnPopulateFromBuildItem();
            if (!String.IsNullOrEmpty(ItemInclude))
            {
                //In the event that we save an empty folder, there seems to be a problem entering it again...
                //Therefore we make sure we have the correct path that we want to use.
                if (ItemInclude.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    //It seems that when Include has a backslash we add it...
                    //If we reload we have a bad location.
                    ItemInclude = BuildItem.GetMetadataValue("Include");
                }

                //We need to cut out at all..
                if (ItemInclude.IndexOf(Path.DirectorySeparatorChar.ToString(), StringComparison.OrdinalIgnoreCase) > -1)
                {
                    // Path.GetFileName keeps only the text after the last separator, e.g.
                    // "Docs\Images" becomes "Images".
                    Name = Path.GetFileName(ItemInclude);
                }

                else
                {
                    Name = ItemInclude;
                }
            }
        }

        /// <summary>
        /// Only a file without a name gets one: the name is generated from the item's type name so
        /// that it is unique among this folder's Files.
        /// </summary>
        internal void EnsureName(ProjectFile item)
        {
            if (String.IsNullOrEmpty(item.FileName))
            {
                string ext = Path.GetExtension(item.FileName);
                item.FileName = NameCreationService.GenerateUniqueName((IEnumerable)Files, item.GetType().Name) + ext;
            }
        }

        /// <summary>
        /// Called by ProjectFolderCollection.Add and Insert when the parent is a folder, before the
        /// duplicate-name check, so an unnamed folder receives a generated name that is unique
        /// among this folder's Folders.
        /// </summary>
        internal void EnsureName(ProjectFolder item)
        {
            if (String.IsNullOrEmpty(item.Name))
            {
                item.Name = NameCreationService.GenerateUniqueName((IEnumerable)Folders, item.GetType().Name);
            }
        }


        /// <summary>
        /// The base clone does not carry the name, so it is copied afterwards through the Name
        /// setter, which also validates it and recomputes the clone's location; the result is null
        /// when T is not compatible with ProjectFolder.
        /// </summary>
        public override T Clone<T>()
        {
            ProjectFolder retval;

            retval = base.Clone<ProjectFolder>();
            retval.Name = Name;
            return ((object)retval) as T;
        }

        protected override void Dispose(bool disposing)
        {
            _name = null;
            _folderPath = null;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Detaches the folder from its parent folder's collection, or from the project's top-level
        /// collection when there is no parent folder. It does nothing when the folder has neither,
        /// and it never touches the disk.
        /// </summary>
        public void Remove()
        {
            if (ParentFolder != null)
            {
                ParentFolder.Folders.Remove(this);
            }
            else if (Project != null)
            {
                Project.Folders.Remove(this);
            }
        }

        public void Delete()
        {
            // The path is read before Remove because FolderPath is derived from the container, and
            // it may no longer point at the directory once the folder is detached.
            string path = FolderPath;
            Remove();

            if (System.IO.Directory.Exists(path))
            {
                // Recursive delete, so all files and subfolders on disk go with it.
                System.IO.Directory.Delete(path, true);
            }
        }

        protected internal override string ItemName
        {
            get
            {
                return base.ItemName;
            }
            set
            {
                // Any item type other than "Folder" (case-insensitive) throws, which keeps every
                // ProjectFolder tied to a Folder build item.
                if (String.Compare(value, MSBuildItemName, StringComparison.CurrentCultureIgnoreCase) != 0)
                {
                    throw new System.InvalidOperationException(SourceCode.Framework.Resources.ErrorInvalidBuildItemName);
                }
                base.ItemName = value;
            }
        }

        private string _name;

        public virtual string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // A null name skips all validation; these checks apply only to non-null values.
                if (value != null)
                {
                    if (value.Length > 128)
                    {
                        throw new System.Exception(String.Format(SourceCode.Framework.Resources.ErrorMaximumCharactersReached, 128));
                    }
                    if (value.IndexOfAny(Path.GetInvalidPathChars()) != -1)
                    {
                        throw new System.Exception(SourceCode.Framework.Resources.ErrorNameInvalidChars);
                    }
                    if (value.Length == 0)
                    {
                        throw new System.Exception(SourceCode.Framework.Resources.ErrorNameCannotBeEmpty);
                    }
                    //Check for any duplicate names at this level. Notice we must check this in the construction part,
                    //Since a new folder initially always gets specified Name null. When setting a valid name we have 
                    //to check whether or not it already exists. You cannot have two folders with the same name within the
                    //same folder.
                    if (ContainedList != null)
                    {
                        // ContainedList holds the sibling folders; this folder is skipped by
                        // reference, and the comparison ignores case, so renaming to "src" fails
                        // when a sibling is named "Src".
                        foreach (ProjectFolder itm in ContainedList)
                        {
                            if (!Object.ReferenceEquals(itm, this) && String.Compare(itm.Name, value, StringComparison.CurrentCultureIgnoreCase) == 0)
                            {
                                throw new SourceCode.Framework.DuplicateNameException(SourceCode.Framework.Resources.ErrorDuplicateNameExists);
                            }
                        }
                    }
                }
                if (Project != null)
                {
                    if (Project.IsOwnerOfMSBuildProject)
                    {
                        // The target is a sibling directory with the new name, e.g. FolderPath
                        // "C:\P\Old" with value "New" gives "C:\P\New".
                        string newPath = Path.Combine(Path.GetDirectoryName(FolderPath), value);
                        //Move the folder only if it was already present on the disk
                        if (Directory.Exists(FolderPath))
                        {
                            // The directory is moved only when it exists and the target does not.
                            // When the target already exists, the name still changes but nothing
                            // is moved.
                            if (!Directory.Exists(newPath))
                            {
                                //Check that it is not the same folder, due to case insensitivity for folders and files..
                                if (String.Compare(newPath, FolderPath, StringComparison.CurrentCultureIgnoreCase) != 0)
                                {
                                    //Physically move the folder if it already exists on the disk.... Moving the folder may have a impact on references to files (compilation of .sourcecode for example).
                                    //Furthommore any compile items may have issues correctly compiling items.
                                    System.IO.Directory.Move(FolderPath, newPath);
                                }
                            }
                        }
                    }
                }

                // Stores the value and raises the change notification before LocationChanged,
                // because LocationChanged builds the path from _name and must see the new value.
                OnNotifyPropertyChanged("Name", ref _name, value);
                LocationChanged();
            }
        }

        protected override void OnContainerChanged()
        {
            base.OnContainerChanged();
            // A new container means a new parent path, so this folder's path and those of all its
            // descendants are recomputed.
            LocationChanged();
        }

        /// <summary>
        /// Rebuilds _folderPath from the container's path and the name, updates the build item's
        /// Include when the project owns the MSBuild file, and then propagates to children.
        /// </summary>
        internal override void LocationChanged()
        {
            bool initialized = false;

            if (Container is IProjectFoldersContainer)
            {
                _folderPath = ((IProjectFoldersContainer)Container).FolderPath;
                initialized = true;
            }
            else if (Container is IProjectFileContent)
            {
                _folderPath = ((IProjectFileContent)Container).FolderPath;
                initialized = true;
            }

            // A container without a path, or one of an unrecognised type, leaves the folder with
            // an empty path.
            if (initialized && _folderPath != null)
            {
                // E.g. container path "C:\P\Docs" and name "Img" give "C:\P\Docs\Img".
                _folderPath = System.IO.Path.Combine(_folderPath, _name);

                if (Project != null)
                {
                    if (Project.IsOwnerOfMSBuildProject)
                    {
                        // Strips the project folder and one separator to get a relative Include,
                        // e.g. "C:\P\Docs\Img" under project "C:\P" becomes "Docs\Img"; this
                        // relies on the folder path starting with the project's path.
                        base.ItemInclude = _folderPath.Substring(Project.FolderPath.Length + 1);
                        UpdateBuildItem();
                    }
                }
            }
            else
            {
                _folderPath = String.Empty;
            }

            // Children are updated after this folder's own path is set, because each child builds
            // its path from this FolderPath.
            foreach (ProjectFile file in Files)
            {
                file.LocationChanged();
            }

            foreach (ProjectFolder folder in Folders)
            {
                folder.LocationChanged();
            }
        }

        public override void Save()
        {
            // An empty path (a detached folder) creates nothing on disk, but the build item is
            // still updated.
            if (!String.IsNullOrEmpty(FolderPath))
            {
                if (!Directory.Exists(FolderPath))
                {
                    Directory.CreateDirectory(FolderPath);
                }
            }
            UpdateBuildItem();
        }

        private string _folderPath;

        public override string FolderPath
        {
            get
            {
                return _folderPath;
            }
        }

        /// <summary>
        /// Null when the container is the project rather than another folder.
        /// </summary>
        public ProjectFolder ParentFolder
        {
            get { return Container as ProjectFolder; }
        }

        IProjectFolder IProjectFolder.ParentFolder
        {
            get
            {
                return ParentFolder;
            }
        }

        IBuildProject IProjectFolder.Project
        {
            get { return Project; }
        }

        /// <summary>
        /// Sibling folders used by the Name setter's duplicate check; null when the folder is
        /// attached neither to a folder nor to a project, in which case no duplicate check is done.
        /// </summary>
        protected internal override System.Collections.IEnumerable ContainedList
        {
            get
            {
                if (ParentFolder != null)
                {
                    return ParentFolder.Folders;
                }
                else
                {
                    if (Project != null)
                    {
                        return Project.Folders;
                    }
                }
                return null;
            }
        }

        protected override void OnUpdateBuildItem()
        {
            base.OnUpdateBuildItem();
            ItemInclude = Name;
        }

        protected override void OnBuildItemLoaded()
        {
            base.OnBuildItemLoaded();
        }

        protected override bool OnCanCreateBuildItem()
        {
            // Sets Include to the path relative to the project folder and always allows creation;
            // this requires Project to be non-null and FolderPath to lie under the project's
            // folder.
            ItemInclude = FolderPath.Substring(Project.FolderPath.Length + 1);
            return true;
        }

        protected override void OnResolveBuildItem()
        {
            // Makes sure a directory exists for the build item being resolved.
            if (!Directory.Exists(FolderPath))
            {
                Directory.CreateDirectory(FolderPath);
            }
        }
    }
}
