using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.MelneLin;
using SourceCode.MelneLin.Environment;
using SourceCode.MelneLin.Environment.Project;
using System.Collections.Generic;
using SourceCode.MelneLin.Common;
using SourceCode.MelneLin.Resources;
using SourceCode.ProjectSystem;
using System.Resources;
namespace SourceCode.MelneLin
{
    /// <summary>
    /// The file type handler for workflow projects. It creates new project files through the
    /// environment, and most of its view and plugin members are left empty.
    /// </summary>
    public class ProjectFileTypeHandler : IFileTypeHandler, IPlugin
    {
        private List<IFileTypeTemplateHandler> _templates;
        private ProjectFolder _prjfolder;
        private IProjectFile _projectFile;
        private K2ApplicationManager _applicationManager;
        private ProjectItemDesignerLoader _projectItemDesignerLoader;
        private string _projectItemName;

        public string View
        {
            get { return null; }
            set
            {
            }
        }

        #region "Properties"
        #region Public Properties
        #region Name
        /// <summary>
        /// Gets the name of the file type handler
        /// </summary>
        public string Name
        {
            get
            {
                return Resource2.String_Enviroment_ProjectTextCaps;
            }
        }
        #endregion

        #region Templates
        /// <summary>
        /// Gets the templates loaded for this file type handler
        /// </summary>
        public List<IFileTypeTemplateHandler> Templates
        {
            get
            {
                return _templates;
            }
            set
            {
                _templates = value;
            }
        }
        #endregion

        #region Text
        /// <summary>
        /// Gets the text descriptiong of the file type handler
        /// </summary>
        public string Text
        {
            get
            {
                return Resource2.String_Enviroment_K2Prj;
            }
        }
        #endregion

        #region Order
        /// <summary>
        /// Gets the order in which the file type handler should be displayed in the UI
        /// </summary>
        public string Order
        {
            get
            {
                // Sort key for the UI, where "A" puts this handler first in string order.
                return "A";
            }
        }
        #endregion

        #region Image
        /// <summary>
        /// Gets the image for the large files
        /// </summary>
        public System.Drawing.Image LargeImage
        {
            get
            {
                return Resource2.Image_K2Project_64x64;
            }
        }
        #endregion

        #region ProjectItemExtension
        /// <summary>
        /// Gets the filename extension for this file type handler
        /// </summary>
        public string ProjectItemExtension
        {
            get
            {
                return Resource2.String_Enviroment_K2PrjExt;
            }
        }
        #endregion

        #region ProjectItemName
        /// <summary>
        /// Gets or sets the project item name
        /// </summary>
        public string ProjectItemName
        {
            get
            {
                return _projectItemName;
            }
            set
            {
                _projectItemName = value;
            }
        }
        #endregion

        #region Resource Manager
        public ResourceManager ResourceManager
        {
            get { return null; }
        }
        #endregion

        #region Guid

        /// <summary>
        /// A new Guid is returned on every read, so two reads never compare equal.
        /// </summary>
        public Guid Guid
        {
            get { return System.Guid.NewGuid(); }
        }

        #endregion

        #region IsActive
        /// <summary>
        /// Gets the Activate status for this plugin
        /// </summary>
        public Boolean IsActive
        {
            get { return true; }
        }
        #endregion

        #region FullFileName
        /// <summary>
        /// Gets the full file name including the file path
        /// </summary>
        public string FullFileName
        {
            get { return ""; }
        }
        #endregion

        #region ProjectFolder
        /// <summary>
        /// Gets or sets the project folder object
        /// </summary>
        public ProjectFolder ProjectFolder
        {
            get
            {
                return _prjfolder;
            }
            set
            {
                _prjfolder = value;
            }
        }
        #endregion

        #region ProjectFile
        /// <summary>
        /// Gets the project file
        /// </summary>
        public IProjectFile ProjectFile
        {
            get
            {
                return _projectFile;
            }
        }
        #endregion

        #region K2Environment
        public K2Environment K2Environment
        {
            get
            {
                // Throws if ApplicationManager has not been set, which Load does.
                return (K2Environment)this.ApplicationManager.GetService(typeof(IK2Environment));
            }
        }
        #endregion

        #region ApplicationManager

        /// <summary>
        /// Gets or sets the Application manger object
        /// </summary>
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

        #endregion

        #region ProjectItemDesignerLoader
        /// <summary>
        /// Gets or sets the process controller
        /// </summary>
        public ProjectItemDesignerLoader ProjectItemDesignerLoader
        {
            get
            {
                return _projectItemDesignerLoader;
            }
            set
            {
                _projectItemDesignerLoader = value;
            }
        }
        #endregion

        #region SolutionIncludeImage
        /// <summary>
        /// Gets  Project item Image(SolutionIncludeImage )  
        /// </summary>
        public System.Drawing.Image SolutionIncludeImage
        {
            get
            {
                return null;
            }
        }
        #endregion

        #region SolutionExcludeImage
        /// <summary>
        /// Gets Project item Image(SolutionExcludeImage )  
        /// </summary>
        public System.Drawing.Image SolutionExcludeImage
        {
            get
            {
                return null;
            }
        }
        #endregion
        #endregion
        #endregion

        #region "Methods"

        #region Public Methods

        #region DesignerType
        /// <summary>
        /// Given a type of object, returns the type of designer to show for that component.
        /// </summary>
        /// <param name="component"></param>
        /// <param name="runbase"></param>
        /// <returns></returns>
        public System.Type DesignerType(object component, out bool runbase)
        {
            runbase = false;
            return null;
        }
        #endregion

        #region Load
        /// <summary>
        /// Method to invoke to perform the loading of the Solution plugins
        /// </summary>
        /// <param name="AppManager"></param>
        public void Load(IApplicationManager AppManager)
        {
            // The cast goes through object so that any IApplicationManager compiles, but anything
            // other than a K2ApplicationManager throws at runtime.
            this.ApplicationManager = (K2ApplicationManager)(object)AppManager;

            this.Templates = new List<IFileTypeTemplateHandler>();
            this.Templates.Add(new ProjectTemplate(this.ApplicationManager));
        }
        #endregion
        #region OleUndoManager
        public SourceCode.Framework.Design.IOleUndoManager OleUndoManager
        {
            get { return null; }
        }
        #endregion
        #region GetDerivedProjectName
        public string GetDerivedProjectName(string path)
        {
            int i = 1;

            foreach (string Folder in Directory.GetDirectories(path))
            {
                if (Shared.FileName(Folder, false).ToLower().Contains(Resource2.String_Enviroment_K2Workflow.ToLower()))
                {
                    i = i + 1;
                }
            }

            return Resource2.String_Enviroment_K2WorkflowPrj + i.ToString().Trim();
        }
        #endregion
        #region Create
        /// <summary>
        /// Create the Project.
        /// </summary>
        /// <param name="ProjectFileName">Project File Name</param>
        /// <param name="ProjectFileLocation">Project File Location</param>
        /// <param name="folder">Project Folder</param>
        /// <returns></returns>
        public bool Create(string ProjectFileName, string ProjectFileLocation, ProjectFolder folder)
        {
            if (ProjectFileLocation != string.Empty)
            {
                //pull out the filename and path
                string FullPath = ProjectFileLocation;
                string Filename = Shared.FileName(FullPath, false);
                string Path = Shared.FilePath(FullPath);

                if (!File.Exists(Path + Filename))
                {
                    //ensure that the folder that is to be used for the new items exists
                    Shared.EnsureFolder(FullPath);

                    //attempt to create the new project file
                    ((IK2Environment)this.ApplicationManager.GetService(typeof(IK2Environment))).NewProject(Filename.Replace(Resource2.String_Enviroment_K2PrjExt, ""), Path);
                }
                else
                {
                    using (frmErrorMsg frmerrormsg = new frmErrorMsg())
                    {
                        frmerrormsg.MsgTitel = Resource2.String_Pearl_NewName;
                        frmerrormsg.MessageType = frmErrorMsg.MesseageboxType.Error.ToString();
                        frmerrormsg.Error = Resource2.String_New_DuplicateFileException1 + ": " + Filename;
                        frmerrormsg.ShowDialog();
                        
                    }
                    return false;
                }
            }
            return true;
        }
        #endregion
        #region K2ExceptionManager
        public K2ExceptionManager K2ExceptionManager
        {
            get
            {
                return (K2ExceptionManager)this.ApplicationManager.GetService(typeof(IExceptionManager));
            }
        }
        #endregion
        #region DeActivate
        /// <summary>
        /// Deactivate the file type handles so the project tree view is set as correctly
        /// </summary>
        public void DeActivate()
        {
        }
        #endregion

        #region Close
        /// <summary>
        /// Attempts to close the selected file
        /// </summary>
        /// <returns>True if the file is correctly closed, false otherwise</returns>
        public bool Close()
        {
            return true;
        }

        /// <summary>
        /// Method to close all the views and release all the associated resources
        /// </summary>
        /// <param name="CancelSave">Cancel the save</param>
        public void Close(bool CancelSave)
        {
        }
        #endregion

        #region Remove
        /// <summary>
        /// Removes the selected project item
        /// </summary>
        public void Remove()
        {

        }
       
    
      
        #endregion

        #region ActivateProjectItem
        public void ActivateProjectItem(ProjectItemDesignerLoader processController)
        {
        }
        #endregion

        #region OpenProjectItem
        public void OpenProjectItem(SourceCode.ProjectSystem.ProjectFile projectFile)
        {
        }
        #endregion
        #endregion
        #endregion
    }

}
