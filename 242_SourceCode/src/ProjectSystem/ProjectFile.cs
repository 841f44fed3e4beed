/*
 * Represents one file inside a project tree and keeps four things in step: its name and on-disk
 * location, its MSBuild item, its in-memory content, and any editor window opened through
 * IDocumentService. Renaming through FileName checks the new name, moves the physical file,
 * recomputes paths in LocationChanged and renames the files that depend on it. Content comes in
 * through the Open overloads and goes out through Save. Both use SerializationInfoProvider when
 * the registry-mapped ContentType implements IProjectFileContent, and plain text otherwise, and
 * both prefer an open editor window over the in-memory copy. ProjectFileCollection holds the files
 * of a folder or project and finds them by case-insensitive file name.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Framework;
using Microsoft.Win32;
using System.IO.Compression;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using Microsoft.Build.Exceptions;
using Microsoft.Build.Evaluation;

namespace SourceCode.ProjectSystem
{
    /// <summary>
    /// A project file whose derived values are recomputed together by LocationChanged: Name,
    /// FolderPath, FullFileName, ItemInclude and the cached ContentType. Each rename or container
    /// change must go through it to keep them consistent.
    /// </summary>
    public class ProjectFile : ProjectBuildItem, IProjectFile
    {
        /// <summary>
        /// Defaults to true, and OnUpdateBuildItem writes Visible metadata only when it is false,
        /// so a visible file adds nothing to the project.
        /// </summary>
        private bool _visible = true;
        /// <summary>
        /// Cached resolved dependency. It is looked up again from _dependsOn whenever it is null or
        /// has left its container.
        /// </summary>
        private ProjectFile _dependsOnFile; // this is a ProjectFile
        /// <summary>
        /// Name of the file this one depends on. It survives loading and is used to resolve
        /// _dependsOnFile lazily, because the target may not be in the container yet.
        /// </summary>
        private string _dependsOn;
        private bool _excluded;
        private bool _hasLockingOwner;
        private FileTypes _type;
        /// <summary>
        /// Holds a string for plain files, or the deserialized object when ContentType implements
        /// IProjectFileContent.
        /// </summary>
        private object _content;
        /// <summary>
        /// Cached result of the registry lookup in ContentType. LocationChanged resets it to null
        /// so an extension change is looked up again.
        /// </summary>
        private Type _contentType;
        /// <summary>
        /// Set only while an Open overload runs, so the Content setter just stores the value and
        /// does not push it back into an editor window.
        /// </summary>
        private bool isLoading;

        #region Constructors and Destructor

        /// <summary>
        /// Type is set first because its setter also sets ItemName. SetModified(false) comes last
        /// so that applying these defaults does not leave a new file marked as changed.
        /// </summary>
        public ProjectFile() : base()
        {
            // set the property to its default value
            this.Type = FileTypes.Content;
            this.IsPublicCreatable = false;
            this.SetModified(false);
        }

        /// <summary>
        /// Wraps an existing MSBuild item. Unlike the parameterless constructor, it applies no
        /// defaults here.
        /// </summary>
        public ProjectFile(ProjectItem buildItem)
            : base(buildItem) { }

        /// <summary>
        /// The content is disposed only on an explicit Dispose, but every reference is dropped in
        /// both cases. Derived path fields are nulled as well, so a later FullFileName read would
        /// call LocationChanged again.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && _content is IDisposable)
                ((IDisposable)_content).Dispose();
            _content = null;
            _dependsOn = null;
            _dependsOnFile = null;
            _fileName = null;
            _fullFileName = null;
            _name = null;
            _folderPath = null;
            _contentType = null;
            base.Dispose(disposing);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Raises its change notification under the MSBuild metadata name "Visible", the same key
        /// that OnUpdateBuildItem writes.
        /// </summary>
        public bool Visible
        {
            get{ return this._visible; }
            set{ this.OnNotifyPropertyChanged(MSBuildMetadataVisible, ref this._visible, value); }
        }

        /// <summary>
        /// With a document service, "open" means an editor window exists for the full path. Without
        /// one, only PersistableContainerObject contents count as open once loaded, so plain text
        /// files report false.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                IDocumentService documentService = null;
                try
                {
                    if (this.Project != null)
                        documentService = this.Project.GetService(typeof(IDocumentService)) as IDocumentService;

                    if (documentService != null)
                        return documentService.IsWindowOpen(this.FullFileName);
                    else
                        return (typeof(PersistableContainerObject).IsAssignableFrom(this.ContentType) ? this.Content != null : false);
                }
                finally
                {
                    // Clearing the local in finally does not change the returned value; the return
                    // expression has already been evaluated.
                    documentService = null;
                }
            }
        }

        public bool Excluded
        {
            get { return _excluded; }
            set
            {
                // The old value is captured before OnNotifyPropertyChanged overwrites the field,
                // so typed content hears about real changes only, not repeated sets.
                bool oldValue = _excluded;
                this.OnNotifyPropertyChanged(MSBuildMetadataExclude, ref _excluded, value);
                // notify the content
                if (oldValue != value && this.Content is IProjectFileContent)
                    ((IProjectFileContent)this.Content).ExcludedChanged(value);
            }
        }

        public bool HasLockingOwner
        {
            get { return _hasLockingOwner; }
            set { this.OnNotifyPropertyChanged("HasLockingOwner", ref _hasLockingOwner, value); }
        }

        #endregion

        #region Public Nested Classes/Structures/Enums

        #endregion

        #region Public Events & Delegates

        #endregion

        #region Public Methods

        /// <summary>
        /// The argument may be a path; only its last segment is kept as FileName. The extension
        /// match is exact and case-sensitive: "x/Rule1.rules" becomes EmbeddedResource, but
        /// "Form1.CS" falls to Content. SetModified(false) runs again because setting FileName and
        /// Type raises change notifications.
        /// </summary>
        public ProjectFile(string name):this()
        {
            // intelligently set the file type according to the file extension
            this.FileName = Path.GetFileName(name);
            switch (Path.GetExtension(name))
            {
                case ".cs":
                case ".vb":
                    this.Type = FileTypes.Compile;
                    break;
                case ".resx":
                    this.Type = FileTypes.Resource;
                    break;
                case ".rules":
                    this.Type = FileTypes.EmbeddedResource;
                    break;
                default : 
                    this.Type = FileTypes.Content;
                    break;
            }
            this.SetModified(false);
        }

        /// <summary>
        /// Derived in LocationChanged as the file name without its extension. It stays null until
        /// LocationChanged runs with a non-empty file name.
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        string _fileName;
        /// <summary>
        /// The order matters. Validation comes first, then the disk move, then the field update,
        /// then path recomputation, then dependent renames. If File.Move throws, the stored name
        /// stays as it was.
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            set
            {
                // A null name skips every check and still goes on to the field update below.
                if (value != null)
                {
                    // make sure the name passed in is in accordance with the flows name requirements.
                    if (value.Length > 254)
                    {
                        // this is a 260 character filename limitation in the file system. 
                        throw new Exception(String.Format(Resources.ErrorMaximumCharactersReached, 254));
                    }

                    if (value.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
                    {
                        throw new Exception(Resources.ErrorNameInvalidChars);
                    }

                    // Rejects names whose base part is blank. For example, " .txt" trims to an
                    // empty base name and throws.
                    if (Path.GetFileNameWithoutExtension(value).Trim().Length == 0)
                    {
                        throw new Exception(Resources.ErrorNameCannotBeEmpty);
                    }

                    // Rejects names with no extension, such as "readme". ContentType and the
                    // constructor's type guess both rely on the extension.
                    if (!Path.HasExtension(value))
                    {
                        throw new Exception(Resources.ErrorFileExtensionRequired);
                    }

                    // Checks siblings in the parent folder, or at project root, using
                    // current-culture case-insensitive comparison. The reference check excludes
                    // this file, so setting its own name again passes.
                    if (this.ContainedList != null)
                    {
                        foreach (ProjectFile vLevelFile in this.ContainedList)
                        {
                            // eexlude myself from the list
                            if ((object)vLevelFile != (object)this && String.Compare(vLevelFile.FileName, value, StringComparison.CurrentCultureIgnoreCase) == 0)
                                throw new DuplicateNameException(Resources.ErrorDuplicateNameExists);
                        }
                    }
                }

                // if the current physical file is renamed, then we move the physical files
                if (this.Project != null && this.Project.IsOwnerOfMSBuildProject)
                {
                    // The new path keeps the current directory. Because the comparison ignores
                    // case, a change of case only, such as "a.txt" to "A.txt", does not move the
                    // file on disk.
                    string newName = Path.Combine(Path.GetDirectoryName(this.FullFileName), value);
                    if (String.Compare(newName, this.FullFileName, StringComparison.CurrentCultureIgnoreCase) != 0)
                        File.Move(this.FullFileName, newName);
                }

                // The old name is kept so dependent file names can be rewritten after this file's
                // name changes.
                string oldFileName = _fileName;

                // notify the property is changed only if the name is right.
                this.OnNotifyPropertyChanged("FileName", ref _fileName, value);
                // Recomputes Name, FullFileName and ItemInclude, and clears the ContentType cache,
                // since the extension may have changed.
                this.LocationChanged();

                // update all files which depend on me :-)
                if (this.Project != null)
                {
                    // Only files in the same files container are scanned, which matches the
                    // DependsOn setter's rule that dependents share this file's folder.
                    IProjectFilesContainer container = this.FindContainerOfType<IProjectFilesContainer>();
                    if (container != null)
                    {
                        foreach (IProjectFile file in container.Files)
                        {
                            if ((object)file != (object)this && (object)file.DependsOn == (object)this)
                            {
                                // Replaces every occurrence of the old name inside the dependent's
                                // name. For example, renaming "Data.xml" to "Info.xml" turns
                                // dependent "Data.xml.cs" into "Info.xml.cs". Assigning FileName
                                // then repeats this whole process for that dependent's own
                                // dependents.
                                string newFileName = file.FileName.Replace(oldFileName, value);
                                file.FileName = newFileName;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads content from XML without touching any editor window, because isLoading is set. A
        /// reader already at EOF clears Content to null.
        /// </summary>
        public void Open(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");
            this.isLoading = true;
            try
            {
                if (!reader.EOF)
                {
                    if (typeof(IProjectFileContent).IsAssignableFrom(this.ContentType))
                    {
                        // must create a serialization provider to load the object
                        using (SerializationInfoProvider provider = new SerializationInfoProvider(this))
                        {
                            // The provider is given the file's own folder as its current directory
                            // before loading.
                            provider.CurrentDirectory = this.FolderPath;
                            this.Content = provider.Load(reader);
                        }
                    }
                    else
                        this.Content = reader.ReadContentAsString();
                }
                else
                    this.Content = null;
            }
            finally
            {
                this.isLoading = false;
            }
        }

        /// <summary>
        /// Loads content from text. For typed content, an empty reader (Peek returns -1) leaves
        /// Content unchanged. If anything throws, Content is reset to null and the exception is
        /// rethrown.
        /// </summary>
        public void Open(TextReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");
            this.isLoading = true;
            try
            {
                if (typeof(IProjectFileContent).IsAssignableFrom(this.ContentType))
                {
                    // must create a serialization provider to load the object
                    using (SerializationInfoProvider provider = new SerializationInfoProvider(this))
                    {
                        provider.CurrentDirectory = this.FolderPath;
                        if (reader.Peek() != -1)
                        {
                            object obj = provider.Load(reader);
                            (obj as PersistableObject).SetIntLoading(true);
                            this.Content = obj;
                            (obj as PersistableObject).SetIntLoading(false);
                        }
                    }
                }
                else
                    this.Content = reader.ReadToEnd();
            }
            catch
            {
                this.Content = null;
                throw;
            }
            finally
            {
                this.isLoading = false;
            }
        }

        /// <summary>
        /// Opens the file and shows the designer, if a document service is available.
        /// </summary>
        public void Open()
        {
            this.Open(true);
        }

        /// <summary>
        /// Requires a container and throws if the file is already open. When a document service is
        /// available and showDesigner is true, only the window is shown and Content is not loaded
        /// here. Otherwise the file is read from disk if it exists. Without a Project, nothing
        /// happens.
        /// </summary>
        public virtual void Open(bool showDesigner)
        {
            if (this.Container == null)
                throw new Exception(Resources.ErrorParentCannotBeNull);

            if (IsOpen)
                throw new Exception(Resources.ErrorProjectFileAlreadyOpened);

            if (this.Project != null)
            {
                IDocumentService documentService = this.Project.GetService(typeof(IDocumentService)) as IDocumentService;
                if (documentService != null  & showDesigner)
                {
                    documentService.ShowWindow(this.FullFileName);
                }
                else
                {
                    if (File.Exists(this.FullFileName))
                        using (StreamReader reader = File.OpenText(this.FullFileName))
                        {
                            this.Open(reader);
                            reader.Close();
                        }
                }
            }
        }

        /// <summary>
        /// Copies the reader to the writer in 1024-char blocks. The loop runs while full blocks
        /// come back, and the last partial block is written after it. For example, 2500 chars go
        /// out as 1024, 1024 and 452; an empty reader writes a zero-length block.
        /// </summary>
        public static void WriteFile(XmlWriter writer, TextReader reader)
        {
            // to avoid allocating large buffers, read 1024 chars and keep rewritting to the output stream
            char[] buffer = new char[1024];
            int offSet = 0; // which starting point...
            int charsRead = reader.ReadBlock(buffer, offSet, 1024);
            while (charsRead == 1024)
            {
                writer.WriteRaw(buffer, 0, charsRead);
                offSet += charsRead;
                charsRead = reader.ReadBlock(buffer, 0, 1024);
            }
            // write the rest
            writer.WriteRaw(buffer, 0, charsRead);
            buffer = null;
        }

        /// <summary>
        /// Same block copy as the XmlWriter overload, but it writes ordinary text instead of raw
        /// XML.
        /// </summary>
        public static void WriteFile(TextWriter writer, TextReader reader)
        {
            // to avoid allocating large buffers, read 1024 chars and keep rewritting to the output stream
            char[] buffer = new char[1024];
            int offSet = 0; // which starting point...
            int charsRead = reader.ReadBlock(buffer, offSet, 1024);
            while (charsRead == 1024)
            {
                writer.Write(buffer, 0, charsRead);
                offSet += charsRead;
                charsRead = reader.ReadBlock(buffer, 0, 1024);
            }
            // write the rest
            writer.Write(buffer, 0, charsRead);
            buffer = null;

        }

        /// <summary>
        /// Only for plain-text files; typed content must go through Save instead. Opens the file
        /// for overwrite as UTF-8, and the caller must dispose the writer.
        /// </summary>
        public TextWriter GetWriter()
        {
            if (typeof(IProjectFileContent).IsAssignableFrom(this.ContentType))
                throw new InvalidOperationException();
            return new StreamWriter(this.FullFileName, false, Encoding.UTF8);
        }

        /// <summary>
        /// Only for plain-text files. The caller must dispose the returned reader.
        /// </summary>
        public TextReader GetReader()
        {
            if (typeof(IProjectFileContent).IsAssignableFrom(this.ContentType))
                throw new InvalidOperationException();
            return new StreamReader(this.FullFileName);
        }

        /// <summary>
        /// With null content nothing is written and the modified flag is left as it is. Typed
        /// content serializes itself. Otherwise the content is written as text.
        /// </summary>
        public void Save(TextWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (this.Content != null)
            {
                if (typeof(IProjectFileContent).IsAssignableFrom(this.ContentType))
                    ((IProjectFileContent)this.Content).Save(writer);
                else if (this.Content is IProjectFileContent)
                    throw new InvalidOperationException(
                        string.Format(Resources.ErrorInvalidRegistrySettings, Path.GetFileName(this._fileName)));
                else
                    writer.Write(this.Content);

                this.SetModified(false);
            }
        }

        /// <summary>
        /// Only detaches the file from its containing collection. The file on disk is left in
        /// place.
        /// </summary>
        public void Remove()
        {
            IProjectFilesContainer container = this.FindContainerOfType<IProjectFilesContainer>();

            if (container != null)
                container.Files.Remove(this);
        }

        /// <summary>
        /// Typed content gets a chance to run its own Delete. To do so it is opened without the
        /// designer, and closed again only if it was not open before. After that, the file leaves
        /// the collection and is deleted from disk.
        /// </summary>
        public void Delete()
        {
            // WARNING: this will automatically open the content for operation
            if (typeof(IProjectFileContent).IsAssignableFrom(this.ContentType))
            {
                bool hadToOpen = false;
                if (!IsOpen)
                {
                    this.Open(false);
                    hadToOpen = true;
                }
                if (this.Content is IProjectFileContent)
                    ((IProjectFileContent)this.Content).Delete();

                if (hadToOpen)
                    this.Close();
            }

            // The path is read before Remove, because it is derived from the container that Remove
            // takes away.
            string fullFileName = this.FullFileName; // save it because we are removing it.
            this.Remove();

            if (File.Exists(fullFileName))
                File.Delete(fullFileName);
        }

        /// <summary>
        /// Closes the editor window if one is open, then disposes and drops the in-memory content.
        /// Because the window is closed first, setting Content to null no longer pushes anything
        /// into it.
        /// </summary>
        public void Close()
        {
            if (this.Project != null)
            {
                IDocumentService service = this.Project.GetService(typeof(IDocumentService)) as IDocumentService;
                if (service != null && IsOpen)
                    service.CloseWindow(this.FullFileName, false);
            }

            if (this.Content is IDisposable)
            {
                ((IDisposable)this.Content).Dispose();
            }
            this.Content = null;
        }

        /// <summary>
        /// The editor window wins over the in-memory copy. If the document is open, the window
        /// saves itself. Otherwise Content is written to disk as UTF-8, or an empty file is created
        /// when there is no content. Without a Project, only the parent folder is saved.
        /// </summary>
        public virtual void Save()
        {
            if (this.Container == null)
                throw new Exception(Resources.ErrorParentCannotBeNull);

            // The parent folder is saved first so its directory exists before the file is written.
            if (this.ParentFolder != null)
                this.ParentFolder.Save(); // needed to create the phisical directory in case modified/created

            // maintain the visual studio logic... we save which ever is opened in the environment
            if (this.Project != null)
            {
                // Pushes name, type and metadata into the MSBuild item before any disk write.
                if (BuildItem != null) UpdateBuildItem();

                bool saved = false;
                IDocumentService debugger = this.Project.GetService(typeof(IDocumentService)) as IDocumentService;
                if (debugger != null)
                {
                    // A document that is not editable is checked out before it is saved.
                    if (!debugger.IsDocumentEditable(this.FullFileName))
                        debugger.CheckOutDocument(this.FullFileName);

                    if (debugger.IsWindowOpen(this.FullFileName))
                    {
                        debugger.SaveWindow(this.FullFileName);
                        saved = true;
                    }
                }

                if (!saved)
                {
                    // make sure the physical directory is created
                    if (!Directory.Exists(this.FolderPath))
                    {
                        Directory.CreateDirectory(this.FolderPath);
                    }

                    if (this.Content != null)
                    {
                        // write the content to file
                        try
                        {
                            // Overwrites the whole file. Save(TextWriter) then clears the modified
                            // flag.
                            using (StreamWriter writer = new StreamWriter(this._fullFileName, false, Encoding.UTF8))
                            {
                                this.Save(writer);
                            }
                        }
                        catch (IOException)
                        {
                            throw;
                        }
                    }
                    else
                    {
                        // just create it if it doesn't exist
                        if (!File.Exists(this.FullFileName))
                        {
                            using (StreamWriter writer = new StreamWriter(this.FullFileName, false, Encoding.UTF8))
                            { }
                        }
                    }
                }
                debugger = null;
            }
        }

        /// <summary>
        /// Moving the file to another container changes its folder, so every derived path is
        /// recomputed.
        /// </summary>
        protected override void OnContainerChanged()
        {
            base.OnContainerChanged();
            LocationChanged();
        }

        /// <summary>
        /// FolderPath comes from the nearest folders container and is empty if there is none.
        /// Without a project, folder or file name, FullFileName becomes empty. Each FullFileName
        /// read then calls this again.
        /// </summary>
        internal override void LocationChanged()
        {
            IProjectFoldersContainer folder = this.FindContainerOfType<IProjectFoldersContainer>();
            if (folder != null)
                _folderPath = folder.FolderPath;
            else
                _folderPath = String.Empty;

            // determine the name
            if (!string.IsNullOrEmpty(_fileName))
                _name = Path.GetFileNameWithoutExtension(_fileName);

            // update the full file name
            if (this.Project != null && !String.IsNullOrEmpty(_folderPath) && !String.IsNullOrEmpty(_fileName))
            {
                // The full path is resolved against the project folder. If the project owns the
                // MSBuild file, ItemInclude becomes the path relative to the project folder.
                _fullFileName = BuildProject.GetFullPathFromProject(this.Project.FolderPath, Path.Combine(_folderPath, _fileName));
                if (this.Project.IsOwnerOfMSBuildProject)
                {
                    // The check decides whether a separator must also be stripped. For example,
                    // project folder "C:\P" (length 4) and full path "C:\P\Docs\a.txt" give
                    // Substring(5) = "Docs\a.txt"; "C:\P\" gives the same result through
                    // Substring(4).
                    if (this.Project.FolderPath.EndsWith("\\"))
                        base.ItemInclude = _fullFileName.Substring(this.Project.FolderPath.Length);
                    else
                        base.ItemInclude = _fullFileName.Substring(this.Project.FolderPath.Length + 1);
                    this.UpdateBuildItem();
                }
            }
            else
                _fullFileName = String.Empty;

            // Clears the cache so the next ContentType read uses the current extension.
            _contentType = null;
        }

        string _folderPath;
        public string FolderPath
        {
            get { return _folderPath; }
        }

        #endregion

        #region Overridden Methods

        /// <summary>
        /// Serializes the file name, the content under the "Content" key, Excluded (only when true)
        /// and the DependsOn target's file name. A file that is not open is opened from disk
        /// without the designer, stored, then closed, and Close disposes that content.
        /// </summary>
        protected internal override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            content.SetProperty("FileName", this.FileName);
            if (!IsOpen)
            {
                this.Open(false); // this way we always save the latest version
                if (typeof(PersistableContainerObject).IsAssignableFrom(this.ContentType))
                    content.SetProperty(MSBuildContentType, this.Content as PersistableObject);
                else
                    content.SetProperty(MSBuildContentType, this.Content as string, true);
                this.Close();
            }
            else
            {
                if (typeof(PersistableContainerObject).IsAssignableFrom(this.ContentType))
                    content.SetProperty(MSBuildContentType, this.Content as PersistableObject);
                else
                    content.SetProperty(MSBuildContentType, this.Content as string, true);
            }

            // Only a true value is written; a missing key means the file is not excluded.
            if (this.Excluded)
                content.SetProperty(MSBuildMetadataExclude, this.Excluded);

            if (this.DependsOn != null)
                content.SetProperty("DependsOn", this.DependsOn.FileName);

            this.SetModified(false);
        }

        /// <summary>
        /// The copy gets the same name, type and flags. Content is cloned when it implements
        /// ICloneable and shared otherwise. Assigning DependsOn null last clears both the resolved
        /// file and the stored dependency name on the copy.
        /// </summary>
        public override T Clone<T>()
        {
            ProjectFile copy = base.Clone<ProjectFile>();
            // Setting FileName on the copy goes through the full setter, including validation and
            // any rename on disk.
            copy.FileName = this.FileName;
            if (Content is ICloneable)
                copy.Content = ((ICloneable)Content).Clone();
            else
                copy.Content = Content;
            copy.Type = Type;
            copy.HasLockingOwner = this.HasLockingOwner;
            copy._dependsOn = this._dependsOn;
            copy.Excluded = this.Excluded;
            copy.DependsOn = null;
            return copy as T;
        }

        #endregion

        #region MSBuildFile Related

        /// <summary>
        /// These item type names match the FileTypes member names. Type writes them through
        /// Enum.GetName, and OnPopulateFromBuildItem parses them back. "Content" is also the
        /// serialization key and the change-notification name for Content.
        /// </summary>
        internal const string MSBuildContentType = "Content";
        internal const string MSBuildNoneType = "None";
        internal const string MSBuildCompileType = "Compile";
        internal const string MSBuildResourceType = "Resource";
        internal const string MSBuildEmbeddedResourceType = "EmbeddedResource";
        internal const string MSBuildMetadataExclude = "Excluded";
        internal const string MSBuildMetadataDependentUpon = "DependentUpon";
        internal const string MSBuildMetadataVisible = "Visible";

        /// <summary>
        /// Each piece of metadata is written only when it differs from the default (excluded,
        /// hidden or dependent) and removed otherwise. For example, Excluded true becomes the value
        /// "True", while false removes the entry.
        /// </summary>
        protected override void OnUpdateBuildItem()
        {
            base.OnUpdateBuildItem();

            // fix all the metadata of the file
            if (this.Excluded)
            {
                this.BuildItem.SetMetadataValue(MSBuildMetadataExclude, this.Excluded.ToString());
            }
            else if (this.BuildItem.HasMetadata(MSBuildMetadataExclude))
            {
                this.BuildItem.RemoveMetadata(MSBuildMetadataExclude);
            }

            if (!this.Visible)
            {
                this.BuildItem.SetMetadataValue(MSBuildMetadataVisible, this.Visible.ToString());
            }
            else if (this.BuildItem.HasMetadata(MSBuildMetadataVisible))
            {
                this.BuildItem.RemoveMetadata(MSBuildMetadataVisible);
            }

            if (this.DependsOn != null)
            {
                this.BuildItem.SetMetadataValue(MSBuildMetadataDependentUpon, this.DependsOn.FileName);
            }
            else if (this.BuildItem.HasMetadata(MSBuildMetadataDependentUpon))
            {
                this.BuildItem.RemoveMetadata(MSBuildMetadataDependentUpon);
            }
        }

        internal protected override string ItemName
        {
            get { return base.ItemName; }
            set
            {
                if(String.Compare(value, ProjectFile.MSBuildNoneType, StringComparison.CurrentCultureIgnoreCase)
                    != 0 && String.Compare(value, ProjectFile.MSBuildCompileType, StringComparison.CurrentCultureIgnoreCase)
                    == 0 && String.Compare(value, ProjectFile.MSBuildContentType, StringComparison.CurrentCultureIgnoreCase)
                    == 0 && String.Compare(value, ProjectFile.MSBuildEmbeddedResourceType, StringComparison.CurrentCultureIgnoreCase)
                    == 0 && String.Compare(value, ProjectFile.MSBuildResourceType, StringComparison.CurrentCultureIgnoreCase)
                    == 0)
                    throw new InvalidOperationException(Resources.ErrorInvalidBuildItemName);
                base.ItemName = value;
            }
        }

        /// <summary>
        /// The file name is taken from the last segment of ItemInclude. Type is parsed from the
        /// item type with case-sensitive Enum.Parse, which throws for names that are not FileTypes
        /// members.
        /// </summary>
        protected override void OnPopulateFromBuildItem()
        {
            base.OnPopulateFromBuildItem();

            this.FileName = Path.GetFileName(this.ItemInclude);

            // read the file type from the item type
            this.Type = (FileTypes)Enum.Parse(typeof(FileTypes), this.ItemName);

            if (BuildItem.HasMetadata(MSBuildMetadataExclude))
            {
                // An empty Excluded value is ignored. Any other value must parse as a boolean, or
                // Boolean.Parse throws.
                if (!String.IsNullOrEmpty(BuildItem.GetMetadataValue(MSBuildMetadataExclude)))
                    this.Excluded = Boolean.Parse(BuildItem.GetMetadataValue(MSBuildMetadataExclude));
            }

            if (BuildItem.HasMetadata(MSBuildMetadataVisible))
            {
                // Unlike Excluded, an empty Visible value is not skipped, so Boolean.Parse throws
                // on it.
                this.Visible = Boolean.Parse(BuildItem.GetMetadataValue(MSBuildMetadataVisible));
            }

            if (BuildItem.HasMetadata(MSBuildMetadataDependentUpon))
            {
                // The dependency name is always kept. It is resolved now only if the target is
                // already in the container; otherwise the DependsOn getter resolves it later.
                _dependsOn = BuildItem.GetMetadataValue(MSBuildMetadataDependentUpon);
                if (Container is IProjectFilesContainer)
                {
                    IProjectFilesContainer container = (IProjectFilesContainer)Container;
                    if (container.Files.Contains(_dependsOn))
                    {
                        ProjectFile file = container.Files[_dependsOn] as ProjectFile;
                        if (file != null)
                            this.DependsOn = file;
                    }
                }
            }

        }
        #endregion

        #region Protected Fields/Properties/Methods

        /// <summary>
        /// FileName is loaded first because ContentType is derived from its extension. That decides
        /// whether content is read as a persisted object or as a string.
        /// </summary>
        protected internal override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content); // loads both the name and the image
            this.FileName = content.GetPropertyAsString("FileName");

            if (content.HasProperty(MSBuildContentType))
            {
                // load the content from the stream
                if (typeof(IProjectFileContent).IsAssignableFrom(this.ContentType))
                {
                    this.Content = (content.GetPropertyAsPersistableObject(MSBuildContentType));
                }
                else
                    this.Content = (content.GetPropertyAsString(MSBuildContentType));
            }

            if (content.HasProperty(MSBuildMetadataExclude))
            {
                this.Excluded = content.GetPropertyAsBoolean(MSBuildMetadataExclude);
            }

            // Only the name is stored; the DependsOn getter resolves it on first access.
            if (content.HasProperty("DependsOn"))
                _dependsOn = content.GetPropertyAsString("DependsOn");

            // Assigning loaded values raises change notifications, so the modified flag is cleared
            // at the end.
            this.SetModified(false);
        }

        /// <summary>
        /// Null when the file sits directly under the project, or under any container that is not a
        /// ProjectFolder.
        /// </summary>
        public ProjectFolder ParentFolder
        {
            get { return (this.Container as ProjectFolder); }
        }

        /// <summary>
        /// The sibling list that the FileName setter checks for duplicates. It is the folder's
        /// files, else the project's files, else null, in which case no check runs.
        /// </summary>
        protected internal override System.Collections.IEnumerable ContainedList
        {
            get 
            {
                if (this.ParentFolder != null)
                    return this.ParentFolder.Files;
                if (this.Project != null)
                    return this.Project.Files;
                return null;
            }
        }
        #endregion

        #region Private Fields/Properties/Methods

        private string _name;
        private string _fullFileName;

        #endregion

        /// <summary>
        /// For plain text with an open editor window, every read reloads the window text into
        /// _content, so callers see unsaved edits. Typed content and files with no window return
        /// the cached value.
        /// </summary>
        public object Content
        {
            get
            {
                if (!typeof(IProjectFileContent).IsAssignableFrom(this.ContentType))
                {
                    IDocumentService documentService = null;
                    if (this.Project != null)
                    {
                        documentService = this.Project.GetService(typeof(IDocumentService)) as IDocumentService;
                        if (documentService != null && documentService.IsWindowOpen(this.FullFileName))
                            using (System.IO.TextReader reader = documentService.GetWindowContent(this.FullFileName))
                            {
                                _content = reader.ReadToEnd();
                                reader.Close();
                            }
                    }
                }
                return _content;
            }
            set
            {
                // The setter mirrors the new value into an open editor window. While loading, or
                // without a project, it only stores the value.
                bool windowOpened = false;
                bool canBeSaved = false;
                IDocumentService documentService = null;

                if (this.Project != null && !this.isLoading)
                {
                    documentService = this.Project.GetService(typeof(IDocumentService)) as IDocumentService;
                    if (documentService != null)
                    {
                        windowOpened = documentService.IsWindowOpen(this.FullFileName);
                        canBeSaved = documentService.IsDocumentEditable(this.FullFileName);
                    }

                    if (value is IProjectFileContent && value is PersistableObject)
                    {
                        // Typed persistable content is pushed into the window only when the window
                        // is open and the document is editable. It is first serialized to a string
                        // by the provider.
                        if (windowOpened & canBeSaved)
                        {
                            // must create a serialization provider to load the object
                            using (SerializationInfoProvider provider = new SerializationInfoProvider(this))
                            {
                                using (StringWriter writer = new StringWriter())
                                {
                                    provider.Save((PersistableObject)value, writer);
                                    writer.Flush();
                                    writer.Close();
                                    documentService.SetWindowContent(this.FullFileName, writer.ToString());
                                }
                            }
                        }

                        if (((IProjectFileContent)value).ContainedByProjectFile)
                            this.OnNotifyPropertyChanged(MSBuildContentType, ref _content, (PersistableObject)value);
                        else
                            this.OnNotifyPropertyChanged(MSBuildContentType, ref _content, (PersistableObject)value, true);
                    }
                    else
                    {
                        this.OnNotifyPropertyChanged(MSBuildContentType, ref _content, value);
                        // After a plain value is stored, an open window is refreshed with it. A
                        // null value leaves the window text unchanged.
                        if (windowOpened && _content != null)
                            documentService.SetWindowContent(this.FullFileName, (String)_content);
                    }
                }
                else
                {
                    this.OnNotifyPropertyChanged(MSBuildContentType, ref _content, value);
                }

            }
        }

        IProjectFolder IProjectFile.ParentFolder
        {
            get { return this.ParentFolder; }
        }

        /// <summary>
        /// Setting Type also sets the MSBuild item type to the enum member's name. For example,
        /// Compile gives ItemName "Compile".
        /// </summary>
        public FileTypes Type
        {
            get { return _type; }
            set 
            { 
                this.OnNotifyPropertyChanged("Type", ref _type, value);
                this.ItemName = Enum.GetName(typeof(FileTypes), _type);
            }
        }

        #region IFileObject Members

        /// <summary>
        /// Computed lazily. An empty value triggers LocationChanged again on every read, until a
        /// project, folder and file name are all available.
        /// </summary>
        public string FullFileName
        {
            get 
            {
                if (String.IsNullOrEmpty(_fullFileName))
                    LocationChanged();

                return _fullFileName; 
            }
        }

        #endregion

        /// <summary>
        /// Reads the default value of a per-extension key under HKLM and resolves it with
        /// Type.GetType without throwing. A missing key, a non-string value or an unresolvable name
        /// all fall back to String. The result is cached until LocationChanged clears it.
        /// </summary>
        public Type ContentType
        {
            get 
            {
                if (_contentType == null)
                {
                    // now pull out the type based on the file extension from the registry
                    string registryKey = String.Format(@"SOFTWARE\SourceCode\ContentTypes\{0}", System.IO.Path.GetExtension(FileName));
                    using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registryKey, false))
                    {
                        if (key != null)
                        {
                            object value = key.GetValue("");
                            if (value != null && value is string)
                                _contentType = System.Type.GetType(value.ToString(), false);
                            if (_contentType == null)
                                _contentType = typeof(String);
                        }
                        else
                            _contentType = typeof(String);
                    }
                }
                return _contentType; 
            }
        }

        /// <summary>
        /// The getter re-resolves when nothing is cached or the cached file has left its container.
        /// It looks the stored name up in this file's own container and clears the link when the
        /// name is not found.
        /// </summary>
        public ProjectFile DependsOn
        {
            get
            {
                if (_dependsOnFile == null || _dependsOnFile.Container == null)
                {
                    if (!string.IsNullOrEmpty(_dependsOn) && Container is IProjectFilesContainer)
                    {
                        IProjectFilesContainer container = (IProjectFilesContainer)Container;
                        if (container.Files.Contains(_dependsOn))
                        {
                            ProjectFile file = container.Files[_dependsOn] as ProjectFile;
                            this.OnNotifyPropertyChanged("DependsOn", ref _dependsOnFile, file, true);
                        }
                        else
                            _dependsOnFile = null;
                    }
                }
                return _dependsOnFile;
            }
            set
            {
                // must have same parents when set.
                if (value != null && Project != null && String.Compare(value.FolderPath, FolderPath, StringComparison.OrdinalIgnoreCase) != 0)
                    throw new Exception(Resources.ErrorDependantFilesMustBeInSameFolder);
                this.OnNotifyPropertyChanged("DependsOn", ref _dependsOnFile, value, true);
                // The name is stored too, so the link can be rebuilt after the target is removed
                // and re-added.
                if (value != null)
                    _dependsOn = value.FileName;
                else
                    _dependsOn = null;
            }
        }

        IProjectFile IProjectFile.DependsOn
        {
            get { return DependsOn;  }
            // Implementations that are not ProjectFile become null, which clears the dependency.
            set { DependsOn = value as ProjectFile; }
        }

        IBuildProject IProjectFile.Project
        {
            get { return this.Project; }
        }


        #region MSBuild Methods

        /// <summary>
        /// Inside a folder, ItemInclude is made relative to the project folder; at the project root
        /// it is the bare file name. It always allows the item to be created.
        /// </summary>
        protected override bool OnCanCreateBuildItem()
        {
            // make the item Include to be relative if the folder exists
            if (this.ParentFolder != null)
                ItemInclude = BuildProject.MakeRelativePath(this.FullFileName, this.Project.FolderPath);
            else
                ItemInclude = _fileName;
            return true;
        }

        /// <summary>
        /// Makes sure the item points at a real file. Missing directories and an empty UTF-8 file
        /// are created, and an existing file is never touched.
        /// </summary>
        protected override void OnResolveBuildItem()
        {
            // we need to make sure the file exists, because otherwise the user will not be able
            // to add a file that doesn't already exist
            string fullFileName = this.FullFileName;
            if (!File.Exists(fullFileName))
            {
                // make sure all the needed folders are there...
                if (!Directory.Exists(Path.GetDirectoryName(fullFileName)))
                    Directory.CreateDirectory(Path.GetDirectoryName(fullFileName));

                // and now create the file
                using (StreamWriter writer = new StreamWriter(this.FullFileName, false, Encoding.UTF8))
                { }
            }
        }

        #endregion
    }

    /// <summary>
    /// Files of one folder or project, each looked up by name. Names are compared ordinal
    /// case-insensitively here, while the FileName setter uses current-culture comparison.
    /// </summary>
    public class ProjectFileCollection : PersistableObjectCollectionBase<PersistableContainerObject, ProjectFile>, IProjectFileCollection
    {
        internal ProjectFileCollection(PersistableContainerObject parent)
            : base(parent) {}

        /// <summary>
        /// The owning folder, project or sub-project first applies EnsureName to the item. The
        /// item's name is then checked against existing entries, and a null name skips that check.
        /// </summary>
        public override int Add(ProjectFile item)
        {
            if (Parent is ProjectFolder)
                ((ProjectFolder)Parent).EnsureName(item);
            else if(Parent is Project)
                ((BuildProject)(Project)Parent).EnsureName(item);
            else if(Parent is SubProject)
                ((SubProject)Parent).EnsureName(item);
            
            // make sure there isn't a duplicate name
            if(item.FileName != null && this.GetItemIndexByName(item.FileName) > -1)
                throw new DuplicateNameException(Resources.ErrorDuplicateNameExists);

            return base.Add(item);
        }

        /// <summary>
        /// Matches by file name, so a different instance with the same name counts as contained.
        /// </summary>
        public override bool Contains(ProjectFile item)
        {
            return base.Contains(item.FileName);
        }


        public override void Remove(ProjectFile item)
        {
            int count = this.Count;
            base.Remove(item);
        }

        /// <summary>
        /// Same name check as Add, but here only ProjectFolder and Project parents run EnsureName
        /// before it.
        /// </summary>
        public override void Insert(int index, ProjectFile item)
        {
            if (Parent is ProjectFolder)
                ((ProjectFolder)Parent).EnsureName(item);
            else if (Parent is Project)
                ((BuildProject)(Project)Parent).EnsureName(item);

            // make sure there isn't a duplicate name
            if (item.FileName != null && this.GetItemIndexByName(item.FileName) > -1)
                throw new DuplicateNameException(Resources.ErrorDuplicateNameExists);

            base.Insert(index, item);
        }

        /// <summary>
        /// Returns the position of the first entry with the same file name, not necessarily this
        /// instance.
        /// </summary>
        public override int IndexOf(ProjectFile item)
        {
            return GetItemIndexByName(item.FileName);
        }

        /// <summary>
        /// Linear scan that returns the first case-insensitive ordinal match, or -1 when no entry
        /// has the name.
        /// </summary>
        protected override int GetItemIndexByName(string name)
        {
            for (int i = 0; i < this.InnerList.Count; i++)
            {
                if (String.Compare(((ProjectFile)InnerList[i]).FileName, name, StringComparison.OrdinalIgnoreCase) == 0)
                    return i;
            }
            return -1;
        }


        #region IProjectFileCollection Members

        /// <summary>
        /// The cast throws InvalidCastException for IProjectFile implementations that are not
        /// ProjectFile.
        /// </summary>
        int IProjectFileCollection.Add(IProjectFile item)
        {
            return this.Add((ProjectFile)item);
        }

        void IProjectFileCollection.Remove(IProjectFile item)
        {
            this.Remove((ProjectFile)item);
        }

        bool IProjectFileCollection.Contains(IProjectFile item)
        {
            return this.Contains((ProjectFile)item);
        }

        IProjectFile IProjectFileCollection.this[int index]
        {
            get { return this[index]; }
        }

        /// <summary>
        /// Lookup by name goes through the base indexer.
        /// </summary>
        IProjectFile IProjectFileCollection.this[string name]
        {
            get { return this[name]; }
        }

        #endregion
    }
}
