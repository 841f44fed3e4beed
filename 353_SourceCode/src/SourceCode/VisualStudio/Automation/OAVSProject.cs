/*
 * Exposes a project node to automation clients in two ways. As a VSLangProj project, it answers
 * from the node, its reference container and its DTE solution. Through explicit interface
 * implementations, it acts as the framework's project, build, deployment and container interfaces
 * by forwarding each call to the project system object the node holds. Most of those forwarders
 * cast that object to BuildProject, ProjectItemContainer or an interface and call through. They
 * return null, Guid.Empty, an empty string or an empty array when the object is null. The build
 * manager and events wrapper are created on first read and cached.
 */
using System;
using System.IO;
using System.Reflection;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Project.Automation;
using OleConstants = Microsoft.VisualStudio.OLE.Interop.Constants;
using VsCommands = Microsoft.VisualStudio.VSConstants.VSStd97CmdID;
using EnvDTE;
using VSLangProj;

namespace SourceCode.VisualStudio.Automation
{
    [ComVisible(true)]
    [CLSCompliant(false)]
    public class OAVSProject : OASolutionFolder<Microsoft.VisualStudio.Project.ProjectContainerNode>, SourceCode.Framework.IProject, SourceCode.Framework.IBuildProject, Microsoft.Build.Framework.ITaskHost, SourceCode.Framework.IProjectFoldersContainer, SourceCode.Framework.IProjectFilesContainer, IDisposable, SourceCode.Framework.IUnloadableFileContent, System.IServiceProvider, SourceCode.Framework.Deployment.IDeploymentProperties, SourceCode.Framework.Deployment.IDeploymentContainer, SourceCode.Framework.ISubProjectContainer, VSLangProj.VSProject, SourceCode.Framework.Deployment.IDeployable, SourceCode.Framework.IReferenceContainer
    {
        #region fields
        /// <summary>
        /// Events wrapper, created on the first read of Events and returned on every later read.
        /// </summary>
        private OAVSProjectEvents events;
        /// <summary>
        /// The wrapped node, kept alongside the base class so its project system object, automation
        /// object and save routine can be reached directly.
        /// </summary>
        private ProjectNode _projectNode;
        #endregion

        #region ctors
        public OAVSProject(ProjectNode projectNode)
            : base(projectNode)
        {
            _projectNode = projectNode;
        }
        #endregion

        /// <summary>
        /// Read from the node on every access rather than cached, so it always reflects the node's
        /// current project system object, which may be null.
        /// </summary>
        internal SourceCode.ProjectSystem.Project K2Project
        {
            get { return _projectNode.ProjectSystem; }
        }

        #region VSProject methods
        public ProjectItem AddWebReference(string bstrUrl)
        {
            Debug.Fail("VSProject.CopyProject not implemented");
            throw new Exception("The method or operation is not implemented.");
        }

        private BuildManager _buildManager;
        /// <summary>
        /// Built from the wrapped node on the first read and reused afterwards, so every caller
        /// sees the same OABuildManager instance.
        /// </summary>
        public BuildManager BuildManager
        {
            get
            {
                if (_buildManager == null)
                    _buildManager = new OABuildManager(_projectNode);
                return _buildManager;
            }
        }

        public void CopyProject(string bstrDestFolder, string bstrDestUNCPath, prjCopyProjectOption copyProjectOption, string bstrUsername, string bstrPassword)
        {
            Debug.Fail("VSProject.CopyProject not implemented");
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Hands back whatever the WebReferencesFolder property yields instead of creating a folder
        /// itself.
        /// </summary>
        public ProjectItem CreateWebReferencesFolder()
        {
            return WebReferencesFolder;
        }

        public VSProjectEvents Events
        {
            get
            {
                if (events == null)
                    events = new OAVSProjectEvents(this);
                return events;
            }
        }

        public void Exec(prjExecCommand command, int bSuppressUI, object varIn, out object pVarOut)
        {
            Debug.Fail("VSProject.Exec not implemented");
            throw new Exception("The method or operation is not implemented.");
        }

        public void GenerateKeyPairFiles(string strPublicPrivateFile, string strPublicOnlyFile)
        {
            Debug.Fail("VSProject.GenerateKeyPairFiles not implemented");
            throw new Exception("The method or operation is not implemented.");
        }

        public string GetUniqueFilename(object pDispatch, string bstrRoot, string bstrDesiredExt)
        {
            Debug.Fail("VSProject.GetUniqueFilename not implemented");
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Returns null, so callers must handle a missing imports collection.
        /// </summary>
        public Imports Imports
        {
            get
            {
                return null;
            }
        }

        public EnvDTE.Project Project
        {
            // The as cast yields null when the node's automation object is not an EnvDTE.Project.
            get { return _projectNode.GetAutomationObject() as EnvDTE.Project; }
        }

        public References References
        {
            get
            {
                // Yields null when the node has no reference container or it is not a
                // ReferenceContainerNode; the later as cast yields null again if its automation
                // object is not a VSLangProj.References.
                ReferenceContainerNode referenceContainer = _projectNode.GetReferenceContainer() as ReferenceContainerNode;
                if (null == referenceContainer)
                {
                    return null;
                }

                return referenceContainer.Object as VSLangProj.References;
            }
        }

        public void Refresh()
        {
            _projectNode.Refresh();
        }

        public string TemplatePath
        {
            get
            {
                // Asks the DTE solution for the template path registered for
                // K2ProjectFactory.ProjectTemplate, and falls back to an empty string when the
                // node has no EnvDTE.Project automation object.
                EnvDTE.Project project = this._projectNode.GetAutomationObject() as EnvDTE.Project;
                if (project != null)
                    return project.DTE.Solution.get_TemplatePath(K2ProjectFactory.ProjectTemplate);
                return string.Empty;
            }
        }

        public ProjectItem WebReferencesFolder
        {
            get
            {
                Debug.Fail("VSProject.WorkOffLine not implemented");
                throw new Exception("The method or operation is not implemented.");
            }
        }

        public bool WorkOffline
        {
            get
            {
                Debug.Fail("VSProject.WorkOffLine not implemented");
                throw new Exception("The method or operation is not implemented.");
            }
            set
            {
                Debug.Fail("VSProject.Set_WorkOffLine not implemented");
                throw new Exception("The method or operation is not implemented.");
            }
        }
        #endregion

        #region SourceCode.Framework.IProject Members

        string SourceCode.Framework.IBuildProject.FileName
        {
            // The cast runs before the null-conditional access: a null project system object gives
            // null, while a non-null object that is not a BuildProject throws
            // InvalidCastException. The same rule holds for the casts below.
            get { return ((SourceCode.ProjectSystem.BuildProject)K2Project)?.FileName; }
        }

        Guid SourceCode.Framework.IBuildProject.Guid
        {
            // Guid.Empty stands in for a missing project system object; otherwise the Guid comes
            // from it as a PersistableObject.
            get { return K2Project == null ? System.Guid.Empty : ((SourceCode.Framework.PersistableObject)K2Project).Guid; }
        }

        Guid SourceCode.Framework.IBuildProject.ProjectGuid
        {
            get { return K2Project == null ? System.Guid.Empty : ((SourceCode.ProjectSystem.BuildProject)K2Project).ProjectGuid; }
        }

        string SourceCode.Framework.IBuildProject.FullFileName
        {
            get { return ((SourceCode.ProjectSystem.BuildProject)K2Project)?.FullFileName; }
        }

        SourceCode.Framework.IProjectFolderCollection SourceCode.Framework.IProjectFoldersContainer.Folders
        {
            get { return (K2Project == null) ? null : ((SourceCode.ProjectSystem.ProjectItemContainer)K2Project).Folders; }
        }

        SourceCode.Framework.IProjectFileCollection SourceCode.Framework.IProjectFilesContainer.Files
        {
            get { return (K2Project == null) ? null : ((SourceCode.ProjectSystem.ProjectItemContainer)K2Project).Files; }
        }

        SourceCode.Framework.IEnvironment SourceCode.Framework.IProject.Environment
        {
            get { return K2Project != null ? K2Project.Environment : null; }
        }

        SourceCode.Framework.IReferenceCollection SourceCode.Framework.IBuildProject.References
        {
            // Unlike FileName, this has no null check, so it requires the project system object to
            // be set.
            get { return ((SourceCode.ProjectSystem.BuildProject)K2Project).References; }
        }

        /// <summary>
        /// Both accessors require the project system object to be set; neither guards against null.
        /// </summary>
        SourceCode.Framework.SupportedLanguages SourceCode.Framework.IProject.DefaultLanguage
        {
            get { return K2Project.DefaultLanguage; }
            set { K2Project.DefaultLanguage = value; }
        }

        string SourceCode.Framework.IProject.GetTargetFrameworkVersion()
        {
            return K2Project.GetTargetFrameworkVersion();
        }

        /// <summary>
        /// Saves to the node's current document path by routing through SaveAs, so both overloads
        /// share one write path through the node.
        /// </summary>
        void SourceCode.Framework.IBuildProject.Save()
        {
            ((SourceCode.Framework.IBuildProject)this).SaveAs(_projectNode.GetMkDocument());
        }

        void SourceCode.Framework.IBuildProject.SaveAs(string fileName)
        {
            // Writes through the node rather than the project system object, unlike the TextWriter
            // Save overload further down.
            _projectNode.Save(fileName, 1, 0);
        }

        void SourceCode.Framework.IBuildProject.Load(string path)
        {
            // Loading by path is refused here; LoadFromXml is the load route this wrapper
            // forwards.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Requires the project system object to be set, since the cast result is dereferenced
        /// without a null check.
        /// </summary>
        void SourceCode.Framework.IBuildProject.SaveAll()
        {
            ((SourceCode.ProjectSystem.ProjectItemContainer)K2Project).SaveAll();
        }

        SourceCode.Framework.IProjectFolder SourceCode.Framework.IBuildProject.GetFolderFromPath(string path)
        {
            // Forwards the path with false as the second argument, and returns null when there is
            // no project system object.
            return ((SourceCode.ProjectSystem.BuildProject)K2Project)?.GetFolderFromPath(path, false);
        }

        string SourceCode.Framework.IBuildProject.OutputPath
        {
            get { return K2Project == null ? string.Empty : ((SourceCode.ProjectSystem.BuildProject)K2Project).OutputPath; }
        }

        void SourceCode.Framework.IBuildProject.Remove()
        {
            ((SourceCode.ProjectSystem.BuildProject)K2Project)?.Remove();
        }

        void SourceCode.Framework.IBuildProject.Delete()
        {
            ((SourceCode.ProjectSystem.BuildProject)K2Project)?.Delete();
        }

        void SourceCode.Framework.IBuildProject.LoadFromXml(string fileName, string projectXml)
        {
            ((SourceCode.ProjectSystem.BuildProject)K2Project)?.LoadFromXml(fileName, projectXml);
        }

        void SourceCode.Framework.IBuildProject.Save(TextWriter writer)
        {
            ((SourceCode.ProjectSystem.BuildProject)K2Project)?.Save(writer);
        }

        SourceCode.Framework.Deployment.DeploymentResults SourceCode.Framework.IBuildProject.Compile()
        {
            return ((SourceCode.ProjectSystem.BuildProject)K2Project)?.Compile();
        }

        SourceCode.Framework.IProjectFolder SourceCode.Framework.IProjectFoldersContainer.CreateNewFolder()
        {
            // Creates a new ProjectFolder without consulting the project system object, so this
            // works even when that object is null.
            return new SourceCode.ProjectSystem.ProjectFolder();
        }

        string SourceCode.Framework.IProjectFoldersContainer.FolderPath
        {
            get { return ((SourceCode.ProjectSystem.ProjectItemContainer)K2Project)?.FolderPath; }
        }

        string SourceCode.Framework.ISubProjectContainer.Folder
        {
            // Gives the same value as IProjectFoldersContainer.FolderPath, read from the project
            // system object as a ProjectItemContainer.
            get { return ((SourceCode.ProjectSystem.ProjectItemContainer)K2Project)?.FolderPath; }
        }

        SourceCode.Framework.IProjectFile SourceCode.Framework.IProjectFilesContainer.CreateNewFile()
        {
            // Creates a new ProjectFile without consulting the project system object, so this
            // works even when that object is null.
            return new SourceCode.ProjectSystem.ProjectFile();
        }

        SourceCode.Framework.Deployment.DeploymentResults SourceCode.Framework.Deployment.IDeploymentContainer.Deploy()
        {
            // Returns null instead of results when there is no project system object to deploy.
            return K2Project != null ? K2Project.Deploy() : null;
        }

        string SourceCode.Framework.IProject.Description
        {
            get { return K2Project?.Description; }
            set { if (K2Project != null) K2Project.Description = value; }
        }

        object System.IServiceProvider.GetService(Type requestedType)
        {
            // Requires the project system object to be set; service lookups are answered by it,
            // not by the node or the base class.
            return ((SourceCode.ProjectSystem.BuildProject)K2Project).GetService(requestedType);
        }
        string SourceCode.Framework.IBuildProject.Name
        {
            get { return ((SourceCode.ProjectSystem.BuildProject)K2Project)?.Name; }
            // Assignments are dropped when there is no project system object, while the getter
            // returns null in that case.
            set { if (K2Project != null) ((SourceCode.ProjectSystem.BuildProject)K2Project).Name = value; }
        }

        string SourceCode.Framework.IProject.MetaData
        {
            // As with Description, a missing project system object makes reads return null and
            // writes do nothing.
            get { return K2Project?.MetaData; }
            set { if (K2Project != null) K2Project.MetaData = value; }
        }

        SourceCode.Framework.IProjectFolder[] SourceCode.Framework.IProjectFoldersContainer.GetAllFolders(bool recursive)
        {
            return ((SourceCode.ProjectSystem.ProjectItemContainer)K2Project)?.GetAllFolders(recursive);
        }

        void SourceCode.Framework.Deployment.IDeployable.PrepareForDeployment(SourceCode.Framework.Deployment.DeploymentPackage package)
        {
            ((SourceCode.Framework.Deployment.IDeployable)K2Project)?.PrepareForDeployment(package);
        }

        SourceCode.Framework.Deployment.DeploymentResults SourceCode.Framework.Deployment.IDeploymentContainer.Deploy(SourceCode.Framework.Deployment.DeploymentPackage package)
        {
            // Returns null when there is no project system object; otherwise it deploys the given
            // package through IDeploymentContainer.
            return K2Project != null ? ((SourceCode.Framework.Deployment.IDeploymentContainer)K2Project).Deploy(package) : null;
        }

        void SourceCode.Framework.Deployment.IDeploymentContainer.CreateDeploymentPackage(SourceCode.Framework.Deployment.DeploymentPackage package)
        {
            ((SourceCode.Framework.Deployment.IDeploymentContainer)K2Project)?.CreateDeploymentPackage(package);
        }

        SourceCode.ProjectSystem.ReferenceCollection SourceCode.Framework.IReferenceContainer.References
        {
            get { return K2Project != null ? ((SourceCode.Framework.IReferenceContainer)K2Project).References : null; }
        }

        SourceCode.Framework.Deployment.DeploymentPackage SourceCode.Framework.Deployment.IDeploymentContainer.CreateDeploymentPackage()
        {
            // Null here means there is no project system object to build a package from.
            return K2Project != null ? ((SourceCode.Framework.Deployment.IDeploymentContainer)K2Project).CreateDeploymentPackage() : null;
        }

        void SourceCode.Framework.Deployment.IDeploymentProperties.SetProperty(string name, string value)
        {
            ((SourceCode.Framework.Deployment.IDeploymentProperties)K2Project)?.SetProperty(name, value);
        }

        void SourceCode.Framework.IUnloadableFileContent.Unload()
        {
            ((SourceCode.Framework.IUnloadableFileContent)K2Project)?.Unload();
        }

        string SourceCode.Framework.Deployment.IDeploymentProperties.GetProperty(string name)
        {
            // Returns an empty string rather than null when there is no project system object, so
            // callers can use the result directly.
            if (K2Project != null)
                return ((SourceCode.Framework.Deployment.IDeploymentProperties)K2Project).GetProperty(name);
            return string.Empty;
        }

        #endregion
        #region SourceCode.Framework.ISubProjectContainer Members

        public SourceCode.Framework.ISubProjectCollection SubProjects
        {
            // Null when no project system object is loaded, unlike the file queries below, which
            // return empty arrays.
            get { return K2Project != null ? K2Project.SubProjects : null; }
        }

        #endregion

        public T[] FindFilesOfType<T>(bool recursive)
        {
            // Returns an empty array rather than null when there is no project system object, so
            // callers can iterate the result without a check.
            if (K2Project != null)
            {
                return ((SourceCode.ProjectSystem.ProjectItemContainer)K2Project).FindFilesOfType<T>(recursive);
            }
            return new T[0];
        }

        #region IProjectFilesContainer Members

        public SourceCode.Framework.IProjectFile[] GetAllFiles(string fileExtension, bool recursive)
        {
            // Filters by extension inside the project system object; with no object the result is
            // an empty array, never null.
            if (K2Project != null)
                return ((SourceCode.ProjectSystem.ProjectItemContainer)K2Project).GetAllFiles(fileExtension, recursive);
            return new SourceCode.Framework.IProjectFile[0];
        }

        public SourceCode.Framework.IProjectFile[] GetAllFiles(bool recursive)
        {
            // Same empty-array fallback as the extension overload, returning every file the
            // container reports.
            if (K2Project != null)
                return ((SourceCode.ProjectSystem.ProjectItemContainer)K2Project).GetAllFiles(recursive);
            return new SourceCode.Framework.IProjectFile[0];
        }

        #endregion

        /// <summary>
        /// Disposes only the project system object; the node and the cached events and build
        /// manager wrappers are not touched.
        /// </summary>
        public void Dispose()
        {
            ((SourceCode.Framework.PersistableObject)K2Project)?.Dispose();
        }
    }
}
