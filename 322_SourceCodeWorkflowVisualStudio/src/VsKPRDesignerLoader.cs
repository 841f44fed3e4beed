/*
 * Loads a process document into a Visual Studio designer and keeps the code files of extenders on
 * its executable items tied to their editor windows. Two caches, keyed by the lower-cased file
 * path, hold the CodeFile resolved for a window and a LockedDocData wrapping that window's
 * running-document-table entry. GetCodeFile is the resolver used by the show, hide, save and
 * document-service handlers; it either reuses a cached entry or finds the code file from a GUID in
 * its file name, and caches what it finds. Showing a window adds the extender's files to its
 * nested project and sets the window caption. Hiding removes them again, saving copies editor text
 * back into the CodeFile, and unloading or disposing clears both caches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;

using System.Workflow.Design;
using System.Workflow.ComponentModel;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Designer.Interfaces;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Design;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell.Design.Serialization;
using Microsoft.VisualStudio.TextManager.Interop;
using VsDesigner = Microsoft.VisualStudio.Designer.Interfaces;
using VsTextManager = Microsoft.VisualStudio.TextManager.Interop;

using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Project.Deploy;
using SourceCode.ProjectSystem;
using SourceCode.VisualStudio;
using SourceCode.VisualStudio.Design;
using SourceCode.VisualStudio.Design.Serialization;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Authoring.Design;
using SourceCode.Workflow.Authoring.Design.Serialization;
using SourceCode.Workflow.Common.Extenders;
using SourceCode.Workflow.Utilities;
using SourceCode.Workflow.VisualDesigners;

namespace SourceCode.Workflow.VisualStudio
{
    public class VsKPRDesignerLoader : VsDesignerLoader
    {
        #region Fields
        /// <summary>
        /// Set in Initialize only when the IDocumentService is a DocumentService; otherwise it
        /// stays null and the two show events are never hooked.
        /// </summary>
        private DocumentService _documentService;
        /// <summary>
        /// A null value counts as absent; HasRunningDocument removes such an entry when it meets
        /// it.
        /// </summary>
        private Dictionary<string, CodeFile> _runningDocuments;
        /// <summary>
        /// Each value is disposed whenever it is removed or the cache is cleared.
        /// </summary>
        private Dictionary<string, PrivateDocData> _runningDocDatas;
        #endregion

        #region Constructors / Destructor
        public VsKPRDesignerLoader() : base()
        {
            _runningDocuments = new Dictionary<string, CodeFile>();
            _runningDocDatas = new Dictionary<string, PrivateDocData>();
        }
        #endregion

        #region Methods
        #region Initialization
        protected override void Initialize()
        {
            base.Initialize();
            // The "as" cast yields null for any other IDocumentService implementation, so the
            // hooks below are skipped in that case.
            _documentService = GetService(typeof(IDocumentService)) as DocumentService;
            if (_documentService != null)
            {
                // Both handlers are detached again in Dispose.
                _documentService.BeforeDocumentShow += documentService_BeforeDocumentShow;
                _documentService.AfterDocumentShow += documentService_AfterDocumentShow;
            }
            SaveOptions = SaveOptions.DefaultFileEncoding;
        }
        #endregion

        #region Document Service Event Handlers
        /// <summary>
        /// GetCodeFile already tries to lock the doc data, and SetRunningDocData skips paths it
        /// already holds. This call therefore only adds an entry when an earlier attempt found no
        /// running document for the path.
        /// </summary>
        void documentService_AfterDocumentShow(object sender, DocumentEventArgs e)
        {
            CodeFile codeFile = GetCodeFile(e.FileName);
            if (codeFile != null)
                SetRunningDocData(e.FileName);
        }

        void documentService_BeforeDocumentShow(object sender, DocumentEventArgs e)
        {
            // Trap references with the document service back to the extender project nodes.  This is done 
            // with the document service because we need to create the open tabs for the project node.
            // When the document service is used the caller has already determined this is a valid write;
            // Hence this is valid entry into the virtual filesystem.
            CodeFile codeFile = GetCodeFile(e.FileName);
            if (codeFile != null)
            {
                // The extender project name is reduced to its name without extension because that
                // is the key used in Process.ExtenderProjects.
                string projectName = Path.GetFileNameWithoutExtension(codeFile.Extender.ExtenderProjectName);
                if (Process.ExtenderProjects.Contains(projectName))
                {
                    string nestedProjectNodeName = FileNode.GetFileNameFromSubProject(Process.ExtenderProjects[projectName]);

                    NestedProjectNode childNode = FileNode.FindChild(nestedProjectNodeName) as NestedProjectNode;
                    if (childNode != null)
                    {
                        SubProject nestedProject = childNode.SubProject;
                        if (nestedProject != null)
                        {
                            // Every code file of the extender gets a ProjectFile in the nested
                            // subproject. Existing entries are reused, so showing the window again
                            // adds no duplicates.
                            foreach (CodeFile codeFile1 in codeFile.Extender.CodeFiles)
                            {
                                ProjectFile projectFile = null;
                                if (nestedProject.Files.Contains(codeFile1.FileName))
                                    projectFile = nestedProject.Files[codeFile1.FileName];
                                else
                                {
                                    projectFile = new ProjectFile(codeFile1.FileName);
                                    nestedProject.Files.Add(projectFile);
                                }

                                // Non-primary files are linked through DependsOn to the entry
                                // of the extender's primary file.
                                if (!codeFile1.Primary)
                                {
                                    foreach (CodeFile primaryFile in codeFile.Extender.CodeFiles)
                                    {
                                        // A primary file can serve as a DependsOn target only once
                                        // it is in the subproject's Files, either from an earlier
                                        // show or from an earlier pass of the outer loop.
                                        if (primaryFile.Primary && nestedProject.Files.Contains(primaryFile.FileName))
                                        {
                                            ProjectFile dependsOn = nestedProject.Files[primaryFile.FileName];
                                            if (dependsOn != null)
                                                projectFile.DependsOn = dependsOn;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reaches the designer host behind the window frame through its VSFPROPID_SPFrame service
        /// provider. If the root component is a WorkflowContext, it attaches the extender and the
        /// extender's full display name to it.
        /// </summary>
        private void SetExtenderContextOnDocument(Extender extender, string fileName, IVsWindowFrame frame)
        {
            object objectValue;
            frame.GetProperty((int)__VSFPROPID.VSFPROPID_SPFrame, out objectValue);

            IServiceProvider provider = objectValue as IServiceProvider;
            if (provider != null)
            {
                IDesignerHost host = provider.GetService(typeof(IDesignerHost)) as IDesignerHost;
                if (host != null && host.RootComponent is WorkflowContext)
                {
                    WorkflowContext workflow = host.RootComponent as WorkflowContext;
                    // A missing "Extender" key reads back as null, so the assignment happens only
                    // when no extender is stored yet. A later show of the same window keeps the
                    // first extender and display name.
                    if (workflow != null && !workflow.UserData.Contains("Extender") && workflow.UserData["Extender"] != extender)
                    {
                        workflow.UserData["Extender"] = extender;
                        workflow.SetDisplayName(extender.GetFullDisplayValue());
                    }
                }
            }
        }

        /// <summary>
        /// The doc-data wrappers are disposed before the dictionary is cleared, so each of them is
        /// released as well as forgotten.
        /// </summary>
        private void ClearRunningDocuments()
        {
            if (_runningDocuments != null && _runningDocuments.Count > 0)
                _runningDocuments.Clear();
            if (_runningDocDatas != null && _runningDocDatas.Count > 0)
            {
                foreach (PrivateDocData data in _runningDocDatas.Values)
                    data.Dispose();
                _runningDocDatas.Clear();
            }
        }

        /// <summary>
        /// Returns false when the cache has been set to null by Dispose. A key that maps to null is
        /// removed and reported as absent.
        /// </summary>
        private bool HasRunningDocument(string filename)
        {
            if (_runningDocuments == null)
                return false;
            // Every helper lower-cases the path the same way, so "C:\A.cs" and "c:\a.cs" share one
            // entry; a helper that skipped this step would miss entries.
            string fn = filename.ToLower(CultureInfo.CurrentCulture);
            bool result = _runningDocuments.ContainsKey(fn);
            if (result && _runningDocuments[fn] == null) {
                _runningDocuments.Remove(fn);
                return false;
            }
            return result;
        }
        /// <summary>
        /// Removing a path that is not cached does nothing.
        /// </summary>
        private void RemoveRunningDocument(string filename)
        {
            string fn = filename.ToLower(CultureInfo.CurrentCulture);
            if (_runningDocuments.ContainsKey(fn))
                _runningDocuments.Remove(fn);
        }

        /// <summary>
        /// Disposes the wrapper before removing it, so the entry is not simply dropped while still
        /// holding its running-document data.
        /// </summary>
        private void RemoveRunningLockedData(string filename)
        {
            string fn = filename.ToLower(CultureInfo.CurrentCulture);
            if (_runningDocDatas.ContainsKey(fn))
            {
                _runningDocDatas[fn].Dispose();
                _runningDocDatas.Remove(fn);
            }
        }

        /// <summary>
        /// Returns null when the path has no locked doc data. Callers use this to tell whether a
        /// window belongs to an extender code file.
        /// </summary>
        private PrivateDocData GetRunningLockedDocData(string filename)
        {
            string fn = filename.ToLower(CultureInfo.CurrentCulture);
            if (_runningDocDatas.ContainsKey(fn))
                return _runningDocDatas[fn];
            return null;
        }

        private CodeFile GetRunningDocumentCodeFile(string filename)
        {
            string fn = filename.ToLower(CultureInfo.CurrentCulture);
            if (_runningDocuments.ContainsKey(fn))
                return _runningDocuments[fn];
            return null;
        }

        /// <summary>
        /// Adds an entry only the first time for a path. The running document table is searched
        /// with the path as given, not the lower-cased key. If the document is not open there,
        /// nothing is stored and a later call retries.
        /// </summary>
        private void SetRunningDocData(string filename)
        {
            string fn = filename.ToLower(CultureInfo.CurrentCulture);
            if (!_runningDocDatas.ContainsKey(fn))
            {
                uint itemID = 0;
                object docData = RunningDocumentTable.FindDocument(filename, ref itemID);
                if (docData != null)
                {
                    // When the doc data supports IVsUserData and holds no value under the key
                    // typeof(IVsUserData).GUID, the file name is stored there.
                    if (docData is VsTextManager.IVsUserData)
                    {
                        Guid filePath = typeof(VsTextManager.IVsUserData).GUID;
                        object data;
                        ((VsTextManager.IVsUserData)docData).GetData(ref filePath, out data);
                        if (data == null)
                            ((VsTextManager.IVsUserData)docData).SetData(ref filePath, filename);
                    }

                    // The wrapper takes no lock of its own (RDT_NoLock) and is tied to the process
                    // file node's doc cookie.
                    LockedDocData tempData = new LockedDocData(LoaderHost, docData, _VSRDTFLAGS.RDT_NoLock, FileNode.DocCookie, true);
                    _runningDocDatas[fn] = tempData;
                }
            }
        }

        /// <summary>
        /// Overwrites any existing entry for the same lower-cased path.
        /// </summary>
        private void SetRunningDocument(string filename, CodeFile file)
        {
            string fn = filename.ToLower(CultureInfo.CurrentCulture);
            _runningDocuments[fn] = file;
        }
        #endregion

        #region Component Event Handlers
        /// <summary>
        /// When an executable item is removed, every cached code file of its extender has its
        /// window closed and is dropped from both caches. Code files that were never resolved are
        /// left alone.
        /// </summary>
        protected override void OnAnyItemRemoving(object sender, ItemChangeEventArgs e)
        {
            base.OnAnyItemRemoving(sender, e);
            if (e.Item is ExecutableItem)
            {
                ExecutableItem executableItem = e.Item as ExecutableItem;
                if (executableItem.Extender != null)
                {
                    foreach (CodeFile codeFile in executableItem.Extender.CodeFiles)
                    {
                        string fileName = codeFile.FullFileName;
                        if (HasRunningDocument(fileName))
                        {
                            if (_documentService != null)
                                _documentService.CloseWindow(fileName, false);            
                            RemoveRunningDocument(fileName);
                            RemoveRunningLockedData(fileName);
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Processes get the KPR editor and CALRELIO objects get the trimmed property designer.
        /// Views get no designer at all. The order matters if a process is also a K2Object.
        /// </summary>
        protected override Type GetDesignerType(object component)
        {
            // Process is tested before K2Object so that a process that is also a K2Object still
            // gets the KPR editor.
            if (component is Workflow.Authoring.Process)
                return typeof(KPREditor);
            else if (component is K2Object)
                return typeof(K2ObjectDesigner);
            else if (component is View)
                return null;
            // Components that match none of the checks fall back to the base loader's designer
            // choice.
            return base.GetDesignerType(component);
        }
        #endregion

        #region Properties
        public Workflow.Authoring.Process Process
        {
            // Null whenever the root component is not a Process, for example before loading has
            // created the root.
            get { return RootComponent as Workflow.Authoring.Process; }
        }

        /// <summary>
        /// Returns null at once for an empty name and for monikers starting with "RDT_PROJ_MK:". A
        /// cached entry is returned only while the file still exists on disk; if the file is gone,
        /// the entry is dropped from both caches before the lookup below runs.
        /// </summary>
        private CodeFile GetCodeFile(string fileName)
        {
            CodeFile cf = null;
            if (string.IsNullOrEmpty(fileName) || fileName.StartsWith("RDT_PROJ_MK:"))
                return null;
            cf = GetRunningDocumentCodeFile(fileName);
            if (cf != null)
            {
                if (File.Exists(fileName))
                    return cf;
                else
                {
                    RemoveRunningDocument(fileName);
                    RemoveRunningLockedData(fileName);
                }
            }

            try
            {
                // The name of the containing folder must match an extender project of the process.
                string nestedProjectNodeName = Path.GetFileNameWithoutExtension(Path.GetDirectoryName(fileName));
                string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
                // A name longer than 33 characters that contains "_" can hold a prefix, an
                // underscore and a 32-digit GUID. For example, "A_" plus 32 hex digits is 34
                // characters long.
                if (fileNameWithoutExtension.Length > 33 && fileNameWithoutExtension.IndexOf("_") > -1 && Process != null && Process.ExtenderProjects.Contains(nestedProjectNodeName))
                {
                    // Takes the 32 characters after the first underscore. With a first underscore
                    // at index 1, they run from index 2 to index 33. They must be hex digits, or
                    // the Guid constructor throws, and fewer than 32 of them make Substring throw.
                    fileNameWithoutExtension = fileNameWithoutExtension.Substring(fileNameWithoutExtension.IndexOf("_") + 1, 32);
                    Guid guid = Guid.Empty;
                    if (fileNameWithoutExtension.Length == 32)
                    {
                        guid = new Guid(fileNameWithoutExtension);
                        // Searches every execution layer for an item whose extender has this GUID.
                        // Within that extender, the code file whose FullFileName matches the path
                        // ignoring case is the one found; the breaks stop at the first hit.
                        foreach (ExecutionLayer layer in Process.ExecutionLayers)
                        {
                            foreach (ExecutableItem executableItem in layer.ExecutableItems)
                            {
                                if (executableItem.Extender != null && Guid.Equals(executableItem.Extender.Guid, guid))
                                {
                                    foreach (CodeFile cf2 in executableItem.Extender.CodeFiles)
                                    {
                                        if (string.Compare(cf2.FullFileName, fileName, StringComparison.OrdinalIgnoreCase) == 0)
                                        {
                                            cf = cf2;
                                            break;
                                        }
                                    }
                                    if (cf != null)
                                        break;
                                }
                            }
                            if (cf != null)
                                break;
                        }
                    }
                }
            }
            finally
            {
                // A code file found by the search is cached, and its doc data is locked if the
                // document is already running. The early return for a valid cached entry never
                // reaches this block.
                if (cf != null)
                {
                    SetRunningDocument(fileName, cf);
                    SetRunningDocData(fileName);
                }
            } 
            return cf;
        }

        /// <summary>
        /// For an extender code file, the window caption becomes the extender's display value plus
        /// the file name from its first dot. For example, "Foo.Designer.cs" contributes
        /// ".Designer.cs". The extender is then attached to the window's workflow root.
        /// </summary>
        protected override void OnBeforeDesignerDocumentShow(RunningDocumentInfo info,
  bool firstShow, IVsWindowFrame frame)
        {
            base.OnBeforeDesignerDocumentShow(info, firstShow, frame);

            CodeFile codeFile = GetCodeFile(info.Moniker);
            if (codeFile != null)
            {
                string temp = codeFile.Extender.GetDisplayValue();
                temp += codeFile.FileName.Substring(codeFile.FileName.IndexOf("."));
                IDocumentService service = GetService(typeof(IDocumentService)) as IDocumentService;
                if (service != null)
                    service.UpdateWindowCaption(info.Moniker, temp);
                SetExtenderContextOnDocument(codeFile.Extender, codeFile.FileName, frame);
            }
        }

        /// <summary>
        /// Acts only when the hidden document has no edit or read locks left and a root component
        /// is loaded. Hiding a primary file removes all of the extender's files from the nested
        /// subproject, which undoes what documentService_BeforeDocumentShow added. Hiding any other
        /// file closes its ProjectFile. In both cases the path leaves both caches.
        /// </summary>
        protected override void OnAfterDesignerDocumentHide(RunningDocumentInfo info)
        {
            base.OnAfterDesignerDocumentHide(info);

            if (info.EditLocks != 0 || info.ReadLocks != 0)
                return;

            if (LoaderHost.RootComponent == null)
                return;

            string fileName = info.Moniker;
            CodeFile codeFile = GetCodeFile(fileName);
            if (codeFile != null)
            {
                if (codeFile.Primary)
                {
                    string projectName = Path.GetFileNameWithoutExtension(codeFile.Extender.ExtenderProjectName);
                    if (Process.ExtenderProjects.Contains(projectName))
                    {
                        string nestedProjectNodeName = FileNode.GetFileNameFromSubProject(Process.ExtenderProjects[projectName]);
                        NestedProjectNode childNode = FileNode.FindChild(nestedProjectNodeName) as NestedProjectNode;
                        if (childNode != null)
                        {
                            SubProject nestedProject = childNode.SubProject;
                            if (nestedProject != null)
                            {
                                foreach (CodeFile codeFile1 in codeFile.Extender.CodeFiles)
                                {
                                    ProjectFile projectFile = null;
                                    if (nestedProject.Files.Contains(codeFile1.FileName))
                                        projectFile = nestedProject.Files[codeFile1.FileName];
                                    if (projectFile != null)
                                        nestedProject.Files.Remove(projectFile);
                                }
                            }
                        }
                    }
                }
                else if (codeFile.ProjectFile != null)
                    codeFile.ProjectFile.Close();
                RemoveRunningDocument(fileName);
                RemoveRunningLockedData(fileName);
            }
        }

        /// <summary>
        /// Reads the whole editor text of the doc data into CodeFile.Content inside one designer
        /// transaction named after the extender. If any step throws, the transaction is cancelled
        /// and the exception rethrown, so no partial change is kept.
        /// </summary>
        private void UpdateCodeFile(PrivateDocData data)
        {
            CodeFile codeFile = GetCodeFile(data.Name);
            try
            {
                if (codeFile != null && codeFile.ProjectFile != null)
                {
                    using (DesignerTransaction transaction = LoaderHost.CreateTransaction(string.Format(Resources.UndoMessage_ChangeCode, codeFile.Extender.GetDisplayValue())))
                    {
                        try
                        {
                            using (DocDataTextReader reader = new DocDataTextReader(data))
                            {
                                // The ProjectFile is set to null and later put back, each time
                                // with events disabled. The Content assignment between those steps
                                // runs with events enabled while no ProjectFile is attached.
                                IProjectFile projectFile = codeFile.ProjectFile;
                                try
                                {
                                    codeFile.DisableEvents();
                                    codeFile.ProjectFile = null;
                                }
                                finally
                                {
                                    codeFile.EnableEvents();
                                }
                                codeFile.Content = reader.ReadToEnd();
                                try
                                {
                                    codeFile.DisableEvents();
                                    codeFile.ProjectFile = projectFile;
                                }
                                finally
                                {
                                    codeFile.EnableEvents();
                                }

                                transaction.Commit();
                            }
                        }
                        catch
                        {
                            transaction.Cancel();
                            throw;
                        }
                    }
                }
            }
            finally
            {
                // Don't want this hanging around in memory any longer than possible.
                codeFile = null;
            }
        }

        /// <summary>
        /// A dirty flag on an extender code file's window marks this loader as Modified, so the
        /// next Flush regenerates the process code. The test uses a bit mask, so other attributes
        /// set in the same call do not affect it.
        /// </summary>
        protected override void OnDesignerDocumentPropertyChanged(RunningDocumentInfo info, __VSRDTATTRIB properties)
        {
            if (!this.Modified && (properties & __VSRDTATTRIB.RDTA_DocDataIsDirty) == __VSRDTATTRIB.RDTA_DocDataIsDirty &&
                GetRunningLockedDocData(info.Moniker) != null)
                this.Modified = true;
            base.OnDesignerDocumentPropertyChanged(info, properties);
        }

        /// <summary>
        /// Before an extender code file is saved, its editor text is copied into the CodeFile so
        /// that the process picks up the change.
        /// </summary>
        protected override void OnBeforeDesignerDocumentSave(RunningDocumentInfo info)
        {
            base.OnBeforeDesignerDocumentSave(info);
            PrivateDocData data = GetRunningLockedDocData(info.Moniker);
            if (data != null)
                UpdateCodeFile(data);
        }

        /// <summary>
        /// Does nothing, including the base flush, unless the debugger is in design mode. Otherwise
        /// it regenerates the process's custom context code when the document is modified and not
        /// closing. While saving, it also flushes every locked code-file doc data. The base flush
        /// runs last in all of these cases, even when one of the steps throws.
        /// </summary>
        public override void Flush()
        {
            if (DebuggingMode != DBGMODE.DBGMODE_Design)
                return;
            try
            {
                if (!DocDataClosing && Process != null)
                {
                    // Only need to update if modified; otherwise we are wasting time
                    if (this.Modified)
                        Process.UpdateCustomContextCode(GenerationOptions.IncludeCode);
                }
                if (IsSaving)
                {
                    foreach (PrivateDocData codeFile in _runningDocDatas.Values)
                        codeFile.Flush();
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                base.Flush();
            }
        }

        /// <summary>
        /// Extender projects are loaded only after a successful load and only when a file node
        /// exists.
        /// </summary>
        protected override void OnEndLoad(bool successful, ICollection errors)
        {
            base.OnEndLoad(successful, errors);
            if (successful && FileNode != null)
                FileNode.LoadExtenderProjects();
        }

        /// <summary>
        /// Both caches are cleared first, which disposes every locked doc data. Extender projects
        /// are unloaded next, and the base unload runs last.
        /// </summary>
        protected override void OnBeginUnload()
        {
            ClearRunningDocuments();
            if (FileNode != null)
            {
                for (Microsoft.VisualStudio.Project.HierarchyNode childNode = FileNode.FirstChild; childNode != null; childNode = childNode.NextSibling)
                {
                    if (childNode is NestedProjectNode)
                    {
                        // Clear out running locked data as it references the extender project.
                        RemoveRunningLockedData(childNode.Url);
                    }
                }
                FileNode.UnloadExtenderProjects();
            }
            base.OnBeginUnload();
        }

        /// <summary>
        /// Detaches the document-service handlers, clears both caches and unloads extender
        /// projects. It then sets the fields to null, so that HasRunningDocument reports false from
        /// then on.
        /// </summary>
        public override void Dispose()
        {
            if (_documentService != null)
            {
                _documentService.BeforeDocumentShow -= documentService_BeforeDocumentShow;
                _documentService.AfterDocumentShow -= documentService_AfterDocumentShow;
            }
            
            ClearRunningDocuments();
            if (FileNode != null) {
                FileNode.UnloadExtenderProjects();
            }
            
            _runningDocuments = null;
            _documentService = null;
            _runningDocDatas = null;
            base.Dispose();
        }

        /// <summary>
        /// Before a Process joins the container, it is given WorkflowView views. A process that
        /// contains a view named "ShapesView" is then rejected with NotSupportedException, so it is
        /// never added.
        /// </summary>
        protected override void AddComponentToContainer(System.ComponentModel.IComponent component)
        {
            if (component is Workflow.Authoring.Process)
            {
                EnsureComponentHasViews<Workflow.Authoring.Process, WorkflowView>(component as Workflow.Authoring.Process);
                // We don't want to allow the ShapesView as it is no longer supported by CALRELIO Studio
                if (((Workflow.Authoring.Process)component).Views.Contains("ShapesView"))
                    throw new NotSupportedException(Resources.ShapeNotSupportedError);
            }
            base.AddComponentToContainer(component);
        }
        #endregion

        #region DesignSurface Event Handlers
        protected override void PerformLoad(IDesignerSerializationManager serializationManager)
        {
            base.PerformLoad(serializationManager);
        }

        protected override void OnAnyItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnAnyItemPropertyChanged(sender, e);
            // We need for K2Object (entire non-item) name updates & the executable items of that container (LayoutProvider)
            if (!LoaderHost.Loading && e.PropertyName == "Name" && e.Item is K2Object && e.Item is IExecutableItemContainer) 
            {
                // Only extenders whose code window is open get their display value refreshed.
                foreach (ExecutableItem executableItem in (e.Item as IExecutableItemContainer).ExecutableItems)
                {
                    Extender extender = executableItem.Extender;
                    if (extender != null && extender.IsWindowOpen)
                        extender.UpdateDisplayValue();
                }
            }
        }
        #endregion

        #region Serialization Helper Methods
        /// <summary>
        /// Removes a sited K2 object from the designer container, then recurses into those of its
        /// children that are IK2Object and have no site.
        /// </summary>
        private void RemoveChild(PersistableContainerObject child)
        {
            // We need to check that the object has been sited before we remove it
            // This is because some of the items (executable items for example) will
            // be sited, and a component for them will exist in the designer, but when we 
            // call remove it fails as the site and component is created at deserialization time 
            if (child.Site != null && child is IK2Object)
                LoaderHost.Container.Remove(child);
            if (child.SitedChildren != null)
            {
                for (int i = 0; i < child.SitedChildren.Count; i++)
                {
                    if (child.SitedChildren[i].Site == null && child.SitedChildren[i] is IK2Object)
                        RemoveChild((PersistableContainerObject)child.SitedChildren[i]);
                }
            }
        }

        /// <summary>
        /// Sites an unsited K2 object through the base container call, which skips the Process
        /// checks in this class's override. It then recurses into its unsited IK2Object children.
        /// </summary>
        private void AddChild(PersistableContainerObject child)
        {
            if (child.Site == null && child is IK2Object)
                base.AddComponentToContainer(child);
            if (child.SitedChildren != null)
            {
                for (int i = 0; i < child.SitedChildren.Count; i++)
                {
                    if (child.SitedChildren[i].Site == null && child.SitedChildren[i] is IK2Object)
                    {
                        PersistableContainerObject item = (PersistableContainerObject)child.SitedChildren[i];
                        AddChild(item);
                    }
                }
            }
        }
        #endregion

        #region Overrides
        /// <summary>
        /// A new document starts with a DefaultProcess as its root component.
        /// </summary>
        protected override PersistableContainerObject CreateRootComponentInstance()
        {
            return new SourceCode.Workflow.Design.DefaultProcess();
        }

        /// <summary>
        /// The pane provider is built on the loader host and the primary doc data, and it creates
        /// VsKPRWindowPane instances.
        /// </summary>
        protected override VsWindowPaneProviderService CreateProviderServiceInstance()
        {
            return new VsKPRWindowPaneProviderService(LoaderHost, base.PrimaryDocData);
        }
        #endregion
    }
}
