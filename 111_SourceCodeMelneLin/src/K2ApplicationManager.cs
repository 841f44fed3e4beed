/*
 * Manages the studio's project lifecycle for a Krypton main form: creating, opening, adding,
 * deleting, saving, deploying and closing projects and their items. Every UI part it touches, such
 * as the solution explorer, ribbon, guide panel, status strip, host panel and environment, is
 * looked up by type from the shared K2ServiceProvider on each access, so those services must be
 * registered before any file action runs. Opening a project first goes through CloseProject, which
 * lets the active file-type handler veto, unloads the project and disposes the designer loaders
 * kept in _designerLoaderItems. Add and delete actions edit the active project's file lists, hide
 * the guide panel and then call Save. Undo and redo use an OLE undo manager taken from the active
 * handler or the service provider, and CheckUndoRedo sets the ribbon buttons from it.
 */
using System.ComponentModel.Design;
using ComponentFactory.Krypton.Toolkit;
using SourceCode.ProjectSystem;
using SourceCode.MelneLin.Common;
using System.Collections.Generic;
#region Plugins
using SourceCode.Workflow.Plugins;
using SourceCode.Workflow.Plugins.UI;
#endregion
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Authoring;
using System.Windows.Forms;
using SourceCode.MelneLin.Environment.Project;
using SourceCode.Framework.Design;
using System;

namespace SourceCode.MelneLin
{
  using System.ComponentModel.Design;
  using SourceCode.Workflow.Plugins;
  using System.Windows.Forms;
  using SourceCode.MelneLin.Environment;
  using System.Collections.Generic;
  using SourceCode.Workflow.Plugins.UI;
  using System;  

  /// <summary>
  /// Implements IApplicationManager and also acts as a service container: every GetService,
  /// AddService and RemoveService call is passed to the K2ServiceProvider held in ServiceProvider,
  /// and the internal service properties below resolve through it.
  /// </summary>
  public class K2ApplicationManager : IApplicationManager
  {

    #region Events

    /// <summary>
    /// Relays the main form's FormClosing event with the same FormClosingEventArgs instance, so a
    /// handler that casts the arguments and sets Cancel also affects whether the main form closes.
    /// </summary>
    public event EventHandler ApplicationClosing;

    /// <summary>
    /// Raised after a project is opened (including when the open dialog is cancelled) and after the
    /// new-item dialog completes.
    /// </summary>
    public event EventHandler ItemCreated;

    #endregion
    
    #region Fields
    /// <summary>
    /// Cached new-item dialog used by the parameterless New; it is hidden rather than closed on
    /// completion, so the same instance is shown again next time.
    /// </summary>
    private frmNew _frmNew;

    private string _connectionerror = string.Empty;
    /// <summary>
    /// Exists only during Deploy and is set back to null on every path that leaves the try block
    /// normally.
    /// </summary>
    private K2ConnectionTest _k2ConnectionTest;
    private SourceCode.MelneLin.Environment.MelneLinProfileConfiguration _melneLinProfileConfiguration;
    private MelneLinConfiguration _melneLinGuidesConfiguration;
    /// <summary>
    /// Designer loaders keyed by string; CloseProject disposes every value and both Open overloads
    /// replace the map with an empty one.
    /// </summary>
    private Dictionary<string, ProjectItemDesignerLoader> _designerLoaderItems = new Dictionary<string, ProjectItemDesignerLoader>();
    private K2ServiceProvider _serviceProvider = new K2ServiceProvider();
    /// <summary>
    /// Holds a full file path; the Delete overloads compare it with ProjectFile.FullFileName to
    /// decide whether the file being deleted is the one open in the active handler.
    /// </summary>
    private string _lastActivated;
    private IFileTypeHandler _activeFileTypeHandler;
    private KryptonForm _kryptonForm;
    private IPlugin[] _plugins;
    private List<IFileTypeHandler> _fileTypeHandlers = new List<IFileTypeHandler>();
    private KryptonForm _kryptonMainForm;
    /// <summary>
    /// Cleared at the start of both Open overloads.
    /// </summary>
    private string _newlyActivatedProjectItemName = string.Empty;

    private bool _disposed;
    #endregion
    #region Constructor
    /// <summary>
    /// Wires two shutdown paths: closing the main form raises ApplicationClosing, and a Windows
    /// session ending calls Application.Exit.
    /// </summary>
    public K2ApplicationManager(KryptonForm KryptonForm)
    {
      _kryptonMainForm = KryptonForm;
      _kryptonMainForm.FormClosing += new FormClosingEventHandler(KryptonMainForm_FormClosing);
      // SystemEvents.SessionEnding is a static event, so this subscription is not tied to the
      // lifetime of the main form.
      Microsoft.Win32.SystemEvents.SessionEnding += new Microsoft.Win32.SessionEndingEventHandler(SystemEvents_SessionEnding);
    }
    #endregion
    #region Public Methods
    #region File Actions
    /// <summary>
    /// Always returns null; the created item is reported through ItemCreated when the dialog
    /// completes.
    /// </summary>
    public IFileTypeHandler New()
    {
      // The form is built and sized only once, so the +120 width and +10 height adjustment and the
      // OnFormCompleted subscription are not repeated on later calls.
      if (_frmNew == null)
      {
        _frmNew = new frmNew(this);
        _frmNew.FormBorderStyle = FormBorderStyle.SizableToolWindow;
        _frmNew.Size = new System.Drawing.Size(_frmNew.Width + 120, _frmNew.Height + 10);
        _frmNew.OnFormCompleted += new EventHandler(NewForm_OnFormCompleted);
      }
      // Uses frmNew's own ShowDialog(bool) overload rather than the standard parameterless one.
      _frmNew.ShowDialog(true);
      return null;
    }

    /// <summary>
    /// Unlike New(), this builds a fresh dialog on each call and disposes it when the dialog
    /// returns; it always returns null as well.
    /// </summary>
    public IFileTypeHandler New(ProjectFolder ParentFolder)
    {
      using (frmNew NewForm = new frmNew(this))
      {
        // Sets the explorer's selected folder before the dialog opens, so the dialog can read it
        // while it is shown.
        SolutionExplorer.SelectedFolder = ParentFolder;
        NewForm.Size = new System.Drawing.Size(NewForm.Width + 120, NewForm.Height + 10);
        NewForm.FormBorderStyle = FormBorderStyle.SizableToolWindow;
        NewForm.OnFormCompleted += NewForm_OnFormCompleted;
        NewForm.ShowDialog();
      }
      return null;
    }

    /// <summary>
    /// The reset steps after the if block (LastActivated, the loader map, ItemCreated, guide panel,
    /// home tab, solution page) also run when the dialog is cancelled, but not when validation
    /// fails or CloseProject is refused, because those paths return early.
    /// </summary>
    public void Open()
    {
      NewlyActivatedProjectItemName = string.Empty;
      OpenFileDialog OpenFile = new OpenFileDialog();

      OpenFile.InitialDirectory = Resources.Resource2.String_AppMngr_OpenDialogInitDirectory;
      OpenFile.Filter = Resources.Resource2.String_AppMngr_BrowsK2ProjExtension;

      // Validation happens before CloseProject, so choosing an invalid file leaves the current
      // project open.
      if (OpenFile.ShowDialog() != DialogResult.Cancel)
      {
        if (!Shared.IsValidProjectFile(OpenFile.FileName))
        {
          Shared.ShowErrorMessage(Resources.Resource2.String_AppMngr_MainFormText, Resources.Resource2.String_Appmngr_MsgIncorrectPrjFile);
          return;
        }
        // Returns without opening when the active handler refuses to close, for example when the
        // user cancels a pending save.
        if (!CloseProject())
          return;
        Shared.CheckReadOnly(OpenFile.FileName, false);
        // Splits the chosen path into a name (Shared.FileName with false) and a folder
        // (Shared.FilePath) for the environment call.
        this.IK2Environment.OpenProject(Shared.FileName(OpenFile.FileName, false), Shared.FilePath(OpenFile.FileName));

      }
      LastActivated = string.Empty;
      _designerLoaderItems = new Dictionary<string, ProjectItemDesignerLoader>();
      FireOnItemCreated();
      this.K2GuidePanel.Visable = false;
      this.K2RibbonService.ToggleHomeTab(true);
      this.KryptonNavigatorService.TogglePageInNavigationPanel(Resources.Resource2.String_AppMngr_ToggelSolutionPage);
    }

    /// <summary>
    /// Here the order is the reverse of Open(): the current project is closed and state is reset
    /// before the path is validated, so an invalid path still leaves no project open and skips
    /// ItemCreated.
    /// </summary>
    public void Open(string Path)
    {
      if (!CloseProject())
        return;
      LastActivated = string.Empty;
      NewlyActivatedProjectItemName = string.Empty;
      _designerLoaderItems = new Dictionary<string, ProjectItemDesignerLoader>();
      // Runs before IsValidProjectFile; the result of the read-only check is not used here.
      Shared.CheckReadOnly(Path, false);
      if (!Shared.IsValidProjectFile(Path))
      {
        Shared.ShowErrorMessage(Resources.Resource2.String_AppMngr_MainFormText, Resources.Resource2.String_Appmngr_MsgIncorrectPrjFile);
        return;
      }
      this.IK2Environment.OpenProject(Shared.FileName(Path, false), Shared.FilePath(Path));

      FireOnItemCreated();
      this.K2GuidePanel.Visable = false;
      this.K2RibbonService.ToggleHomeTab(true);
      this.KryptonNavigatorService.TogglePageInNavigationPanel(Resources.Resource2.String_AppMngr_ToggelSolutionPage);
    }

    /// <summary>
    /// Takes no copy of the delegate and checks it against null before raising; ItemCreated passes
    /// this manager as the sender.
    /// </summary>
    private void FireOnItemCreated()
    {
      if (ItemCreated != null)
        ItemCreated(this, EventArgs.Empty);
    }

    public void Save()
    {
      this.IK2Environment.SaveProject();
    }

    /// <summary>
    /// Adds the chosen file at project level, then searches each folder for an entry with the same
    /// file name. Each folder stops at its first match: that entry is removed from the folder and
    /// the file picked in the dialog is deleted from disk. Save runs even when the dialog is
    /// cancelled.
    /// </summary>
    public void AddExisting()
    {
      OpenFileDialog OpenFile = new OpenFileDialog();
      OpenFile.Filter = Resources.Resource2.String_AppMngr_ProcssBrowsExtension;
      if (OpenFile.ShowDialog() != DialogResult.Cancel)
      {
        this.IK2Environment.AddFile(Shared.FileName(OpenFile.FileName, false), Shared.FilePath(OpenFile.FileName));
        foreach (ProjectFolder Folder in this.K2Environment.ActiveProject.Folders)
        {
          // Folders are indexed by name through Folders[Folder.Name], so the folder name is used
          // as the lookup key.
          foreach (ProjectFile file in this.K2Environment.ActiveProject.Folders[Folder.Name].Files)
          {
            if (file.FileName == OpenFile.SafeFileName)
            {
              Wait = "Adding project item";
              this.K2Environment.ActiveProject.Folders[Folder.Name].Files.Remove(file);
              System.IO.File.Delete(OpenFile.FileName);
              Wait = string.Empty;
              break;
            }
          }
        }
      }
      this.K2GuidePanel.Visable = false;
      Save();
    }

    /// <summary>
    /// Adds a chosen file into Destination and refuses when a file with the same name already
    /// exists there. When the file already shows in the explorer as a top-level item, this acts as
    /// a move: the project-level entry is removed and the source file is deleted after it has been
    /// added.
    /// </summary>
    public void AddExisting(string Destination)
    {
      OpenFileDialog OpenFile = new OpenFileDialog();
      OpenFile.Filter = Resources.Resource2.String_AppMngr_ProcssBrowsExtension;
      if (OpenFile.ShowDialog() != DialogResult.Cancel)
      {
        // Destination and the file name are joined with a backslash, so Destination should not
        // already end in a separator.
        if (System.IO.File.Exists(Destination + @"\" + OpenFile.SafeFileName))
        {
          frmErrorMsg frmErrorMsg = new frmErrorMsg();
          frmErrorMsg.MessageType = frmErrorMsg.MesseageboxType.Error.ToString();
          frmErrorMsg.Error = Resources.Resource2.String_Enviroment_AddExistingErrMsgP1 + OpenFile.SafeFileName + Resources.Resource2.String_Enviroment_EddExistingErrMsgP2;
          frmErrorMsg.MsgTitel = Resources.Resource2.String_Enviroment_AddExistingErrTitel;
          frmErrorMsg.ShowDialog();
          frmErrorMsg.Dispose();
          return;
        }
        
        #region cleanup unused files
        bool Cleanup = false;
        // Only the text before the first dot is compared with node text; for "Approval.v2.xml" the
        // split gives "Approval", so an item shown as "Approval" matches.
        string[] OpenFileFileSplit = OpenFile.SafeFileName.Split(new char[] { '.' });
        for (int i = 0; i < SolutionExplorer.TreeView1.Nodes[0].Nodes.Count; i++)
        {
          // Looks only at the direct children of the first root node whose Tag is a
          // ProjectNodeItem, and stops at the first match.
          if (SolutionExplorer.TreeView1.Nodes[0].Nodes[i].Text == OpenFileFileSplit[0] && SolutionExplorer.TreeView1.Nodes[0].Nodes[i].Tag is ProjectNodeItem)
          {
            foreach (ProjectFile file in this.K2Environment.ActiveProject.Files)
            {
              if (file.FileName == OpenFile.SafeFileName)
              {
                Wait = "Adding project item";
                this.K2Environment.ActiveProject.Files.Remove(file);
                Wait = string.Empty;
                break;
              }
            }
            Cleanup = true;
            break; 
          }
        }
        #endregion
        // The add happens before the source file is deleted, so the source still exists when
        // AddFile reads it.
        this.IK2Environment.AddFile(Shared.FileName(OpenFile.FileName, false), Shared.FilePath(OpenFile.FileName), Destination);        
        if (Cleanup)
          System.IO.File.Delete(OpenFile.FileName);

      }
      this.K2GuidePanel.Visable = false;
      Save();
    }

    /// <summary>
    /// Used when an item is moved between locations. With IsFolder set, the entry is removed from
    /// sourcefolder (or from the project root when sourcefolder is null) and the file is added into
    /// Destination. Otherwise the file is added at project level and removed from sourcefolder.
    /// Cleanup is set only when a matching entry was actually removed.
    /// </summary>
    public void AddExisting(string Destination, string projectFile, string SourcePath, bool IsFolder, ProjectFolder sourcefolder)
    {      
      bool Cleanup = false;
      string SourceFileName = string.Empty;
      // Stops before any list changes when Destination already holds a file with this name, so a
      // refused move leaves the project unchanged.
      if (System.IO.File.Exists(Destination + @"\" + projectFile))
      {        
        string Error = Resources.Resource2.String_Enviroment_AddExistingErrMsgP1 + projectFile + Resources.Resource2.String_Enviroment_EddExistingErrMsgP2;
        Shared.ShowErrorMessage(Resources.Resource2.String_Enviroment_AddExistingErrTitel, Error);
        return;
      }

      #region cleanup unused files
        if (IsFolder == true)
        {
          if (sourcefolder != null)
          {
            foreach (ProjectFile file in sourcefolder.Files)
            {
              if (file.FileName == projectFile)
              {
                sourcefolder.Files.Remove(file);
                Cleanup = true;
                break;
              }
            }                
          }
          else
          {
            foreach (ProjectFile file in this.K2Environment.ActiveProject.Files)
            {
              if (file.FileName == projectFile)
              {
                this.K2Environment.ActiveProject.Files.Remove(file);
                Cleanup = true;
                break;
              }
            }                
          }
          // projectFile is passed through Shared.FileName with false before AddFile, as in the
          // other add paths.
          SourceFileName = Shared.FileName(projectFile, false);
          
          Wait = string.Empty;
          this.IK2Environment.AddFile(SourceFileName, SourcePath, Destination);
          Wait = string.Empty;
        }
        else
        {
          // In the non-folder branch the file is added before the source entry is removed, which
          // is the reverse order of the folder branch.
          SourceFileName = Shared.FileName(projectFile, false);
          
          this.IK2Environment.AddFile(SourceFileName, SourcePath);

          if (sourcefolder != null)
          {
            foreach (ProjectFile file in sourcefolder.Files)
            {
              if (file.FileName == projectFile)
              {
                sourcefolder.Files.Remove(file);
                Cleanup = true;
                break;
              }
            }
          }
        }
      // Destination and the full file name are joined into the item's path.
      LastActivated = System.IO.Path.Combine(Destination, projectFile);
      #endregion
      // SourcePath and projectFile are joined by plain concatenation, so SourcePath must end with
      // a separator for the path to point at the source file.
      if (Cleanup)
        System.IO.File.Delete(SourcePath + projectFile);
      
      this.K2GuidePanel.Visable = false;
      Save();
    }
   
    public void Delete()
    {
      try
      {
        bool hasReadOnly = false;
        
        // No node selected
        if (SolutionExplorer.TreeView1.SelectedNode == null) return;

        ProjectFile file = new ProjectFile();
        if (!(SolutionExplorer.TreeView1.SelectedNode.Tag is ProjectFolder))
        {
          file = (SolutionExplorer.TreeView1.SelectedNode.Tag as ProjectNodeItem).ProjectFile;
        }

        int I = 0;
        foreach (ProjectFile ProjectFile in this.K2Environment.ActiveProject.Files)
        {
          if (ProjectFile.FileName == file.FileName)
          {
            if (SolutionExplorer.TreeView1.SelectedNode != null && ActiveFileTypeHandler != null)
            {
              // The active handler is closed before deletion, and a refusal aborts the whole
              // delete, including Save.
              if (!ActiveFileTypeHandler.Close()) return;
            }

            if (this.K2Environment.ActiveProject.Files.Count == 0) // Last item being deleted
            {
              break;
            }
            // CheckReadOnly with true decides whether the delete proceeds; when it returns false
            // an error dialog is shown and the file stays.
            if (Shared.CheckReadOnly(this.K2Environment.ActiveProject.Files[I].FullFileName, true))
            {
              Wait = "Delete project item";
              this.K2Environment.ActiveProject.Files[I].Delete();
              Wait = string.Empty;
            }
            else
            {
              using (frmErrorMsg frmErrorMsg = new frmErrorMsg())
              {
                frmErrorMsg.Error = Resources.Resource2.String_msg_Delfailed;
                frmErrorMsg.MsgTitel = Resources.Resource2.String_msg_SavedfailedNotice;
                frmErrorMsg.MessageType = frmErrorMsg.MesseageboxType.Ok.ToString();
                frmErrorMsg.ShowDialog();
              }
            }
            break;
          }
          I++;
        }

        #region Delete Folder
        // The selected node's text is compared against folder names, so a folder is deleted only
        // when its name equals that text and the node is a folder.
        if (SolutionExplorer.TreeView1.SelectedNode != null && SolutionExplorer.TreeView1.SelectedNode.Tag is ProjectFolder)
        {
          string Folder = SolutionExplorer.TreeView1.SelectedNode.Text;
          I = 0;
          foreach (ProjectFolder ProjectFolder in this.K2Environment.ActiveProject.Folders)
          {            
            if (ProjectFolder.Name == Folder)
            {              
              if (this.K2Environment.ActiveProject.Folders[I].Files.Count > 0)
              {
                // Check if any files in the folder are read only first
                #region Delete Files in the folder first
                foreach (ProjectFile SingleFile in this.K2Environment.ActiveProject.Folders[I].Files)
                {
                  // A single read-only file is enough to stop the plain folder delete and ask the
                  // user instead.
                  if ((System.IO.File.GetAttributes(SingleFile.FullFileName) & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly)
                  {
                    frmErrorMsg frmErrorMsg = new frmErrorMsg();
                    frmErrorMsg.Error = Resources.Resource2.String_msg_Readonlyinfolder;
                    frmErrorMsg.MsgTitel = Resources.Resource2.String_msg_SavedfailedNotice;
                    frmErrorMsg.MessageType = frmErrorMsg.MesseageboxType.YesNo.ToString();
                    frmErrorMsg.ShowDialog();
                    // Only an OK answer clears the read-only attribute on every file in the folder
                    // and deletes the folder; any other answer leaves the folder in place.
                    if (frmErrorMsg.DialogResult == DialogResult.OK)
                    {
                      foreach (ProjectFile SingleProjectFile in this.K2Environment.ActiveProject.Folders[I].Files)
                      {
                        System.IO.File.SetAttributes(SingleProjectFile.FullFileName, System.IO.FileAttributes.Normal);
                      }
                      Wait = "Delete project item";
                      this.K2Environment.ActiveProject.Folders[I].Delete();
                      Wait = string.Empty;
                    }
                    // hasReadOnly records that the folder was already handled inside the loop,
                    // so the delete below is skipped.
                    hasReadOnly = true;
                    frmErrorMsg.Dispose();
                    frmErrorMsg = null;
                    break;
                  }
                }
                #endregion

                if (hasReadOnly)
                {
                  break;
                }
              }
              Wait = "Delete project item";
              this.K2Environment.ActiveProject.Folders[I].Delete();
              Wait = string.Empty;
              break;
            }
            I++;
          }
        }
        #endregion
        this.K2GuidePanel.Visable = false;
        Save();
        this.K2RibbonService.HideAllTabs();
      }
      catch (Exception eX)
      {
        throw eX;
      }
    }

    /// <summary>
    /// Deletes the selected file from the named folder. The selected node's Tag is cast to
    /// ProjectNodeItem, so this overload needs a file node, not a folder node. The active handler
    /// is closed only when LastActivated equals the file's full path, so deleting a file that is
    /// not open leaves the current designer alone.
    /// </summary>
    public void Delete(string FolderName)
    {
      try
      {
        // The header button is hidden before the selection check, so it is hidden even when
        // nothing is selected.
        this.K2Host.ButtonSpecHeaderGroup.Visible = false;
        // No node selected
        if (SolutionExplorer.TreeView1.SelectedNode == null) return;

        ProjectFile file = new ProjectFile();
        file = (SolutionExplorer.TreeView1.SelectedNode.Tag as ProjectNodeItem).ProjectFile;

        int I = 0;
        foreach (ProjectFile ProjectFile in this.K2Environment.ActiveProject.Folders[FolderName].Files)
        {
          if (ProjectFile.FileName == file.FileName)
          {
            if (LastActivated == file.FullFileName && ActiveFileTypeHandler != null)
              if (!ActiveFileTypeHandler.Close()) return;
            if (this.K2Environment.ActiveProject.Folders.Count == 0 || this.K2Environment.ActiveProject.Folders[FolderName].Files.Count == 0) // Last item being deleted
            {
              break;
            }

            if (Shared.CheckReadOnly(this.K2Environment.ActiveProject.Folders[FolderName].Files[I].FullFileName, true))
            {
              Wait = "Delete project item";
              this.K2Environment.ActiveProject.Folders[FolderName].Files[I].Delete();
              Wait = string.Empty;
            }
            else
            {
              using (frmErrorMsg frmErrorMsg = new frmErrorMsg())
              {
                frmErrorMsg.Error = Resources.Resource2.String_msg_Delfailed;
                frmErrorMsg.MsgTitel = Resources.Resource2.String_msg_SavedfailedNotice;
                frmErrorMsg.MessageType = frmErrorMsg.MesseageboxType.Ok.ToString();
                frmErrorMsg.ShowDialog();
              }
            }
            break;
          }
          I++;
        }
        this.K2GuidePanel.Visable = false;
        Save();
        this.K2RibbonService.HideAllTabs();
      }
      catch (Exception eX)
      {
        throw eX;
      }
    }

    /// <summary>
    /// Works from a given node instead of the explorer's selection. An empty FolderName means the
    /// file is looked up among the project-level files, and any other value selects that folder.
    /// This path has no read-only check, so files and folders are deleted directly.
    /// </summary>
    public void Delete(TreeNode SelectedNode, string FolderName)
    {
      try
      {
        // No node selected
        if (SelectedNode == null) return;

        ProjectFile file = new ProjectFile();
        if (!(SelectedNode.Tag is ProjectFolder))
        {
          file = (SelectedNode.Tag as ProjectNodeItem).ProjectFile;
        }

        int I = 0;
        if (FolderName == string.Empty)
        {
          foreach (ProjectFile file1 in this.K2Environment.ActiveProject.Files)
          {
            if (file1.FileName == file.FileName)
            {
              // In the project-level branch the active handler is closed whenever the explorer has
              // a selection, while the folder branch closes it only when the file is the last
              // activated one.
              if (SolutionExplorer.TreeView1.SelectedNode != null && ActiveFileTypeHandler != null)
                if (!ActiveFileTypeHandler.Close()) return;
              Wait = "Delete project item";
              this.K2Environment.ActiveProject.Files[I].Delete();
              Wait = string.Empty;
              break;
            }
            I++;
          }
        }
        else
        {
          foreach (ProjectFile file1 in this.K2Environment.ActiveProject.Folders[FolderName].Files)
          {
            if (file1.FileName == file.FileName)
            {
              if (LastActivated == file.FullFileName && ActiveFileTypeHandler != null)
                if (!ActiveFileTypeHandler.Close()) return;
              Wait = "Delete project item";
              this.K2Environment.ActiveProject.Folders[FolderName].Files[I].Delete();
              Wait = string.Empty;
              break;
            }
            I++;
          }
        }

        #region Delete Folder
        if (SelectedNode != null)
        {
          string Folder = SelectedNode.Text;
          I = 0;
          foreach (ProjectFolder ProjectFolder in this.K2Environment.ActiveProject.Folders)
          {            
            // A folder is deleted only when the node's text equals a folder name and its Tag is a
            // ProjectFolder, so a file node whose text matches a folder name deletes no folder.
            if (ProjectFolder.Name == Folder && SelectedNode.Tag is ProjectFolder)
            {              
              Wait = "Delete project item";
              this.K2Environment.ActiveProject.Folders[I].Delete();
              Wait = string.Empty;
              break;
            }
            I++;
          }
        }
        #endregion
        this.K2GuidePanel.Visable = false;
        Save();
        this.K2RibbonService.HideAllTabs();
      }
      catch (Exception eX)
      {
        throw eX;
      }
    }

    /// <summary>
    /// Runs a connection test before deploying. An empty result string from DoTest counts as
    /// connected; any other value stops deployment and shows a status message. Exceptions close the
    /// deploy progress, show the full exception text, set a failure message and publish the
    /// exception.
    /// </summary>
    public void Deploy()
    {
      try
      {
        _k2ConnectionTest = new K2ConnectionTest(this);
        if (_k2ConnectionTest.DoTest() == string.Empty)
        {
          this.IK2Environment.DeployProject();
        }
        else
        {
          this.Message = "Not connected to K2 Server";
          _k2ConnectionTest = null;
          return;
        }
        _k2ConnectionTest = null;
      }
      catch (Exception eX)
      {
        this.IK2Environment.CloseDeployProgress();
        Shared.ShowErrorMessage(Resources.Resource2.String_Env_FileHandlerStatusF, eX.ToString());
        this.Message = "Deployment failed";
        this.K2ExceptionManager.PublishException(eX);
      }
    }

    /// <summary>
    /// Any exception from building the package is published and reported on the status strip
    /// instead of being thrown.
    /// </summary>
    public void DeployPackage()
    {
      try
      {
        this.IK2Environment.CreateDeployPackage();
      }
      catch (Exception ex)
      {
        this.K2ExceptionManager.PublishException(ex);
        this.Message = "Deployment package failed to create";
      }
    }    

    /// <summary>
    /// Closes the current project. Returns false only when the active designer refuses to close.
    /// </summary>
    public bool CloseProject()
    {
      // With no nodes in the explorer tree there is no project to close, so nothing happens and
      // true is returned.
      if (SolutionExplorer.TreeView1.Nodes.Count > 0)
      {
        this.Wait = "Closing project";
        
        // The handler is asked first because it can refuse; nothing has been unloaded at that
        // point, so a refusal leaves the project fully open.
        if (ActiveFileTypeHandler != null)
          if (!ActiveFileTypeHandler.Close())
          {
            return false;
          }
        // tell object browser to unload its stuff
        if (this.K2ObjectBrowser != null)
        {
          this.K2ObjectBrowser.DestroyObjectBrowserContext();
        }

        // Reset Undo/Redo
        if (K2RibbonService != null)
        {
          this.K2RibbonService.UndoButton().Enabled = false;
          this.K2RibbonService.RedoButton().Enabled = false;
        }
        
        if (this.K2Environment.ActiveItem != null)
        {          
          this.K2Environment.ActiveItem = null;
        }
        
        if (this.K2Environment.ActiveProject != null)
        {
          this.K2Environment.ActiveProject.Unload();
          this.K2Environment.ActiveProject = null;
        }

        // Loaders are disposed only after the project is unloaded, and the map is then replaced so
        // that no disposed loader stays reachable through DesignerLoaderItems.
        foreach (KeyValuePair<string, ProjectItemDesignerLoader> DesignerLoader in _designerLoaderItems)
        {
          DesignerLoader.Value.Dispose();
        }
        _designerLoaderItems = new Dictionary<string, ProjectItemDesignerLoader>();

        this.K2GuidePanel.Visable = false;

        // Clearing the host's controls removes the last designer surface from view; the heading
        // and header button are reset with it.
        this.K2Host.ContentPanel.Controls.Clear();
        this.K2Host.KryptonHeaderGroup.ValuesPrimary.Heading = string.Empty;
        this.K2Host.ButtonSpecHeaderGroup.Visible = false;

        this.K2RibbonService.HideAllTabs();

        ActiveFileTypeHandler = null;
        
        
        this.Wait = string.Empty;        
      }
      return true;
    }
    #endregion

    #region Properties

    public string ConnectionError
    {
      get { return _connectionerror; }
      set { _connectionerror = value; }
    }

    /// <summary>
    /// The path is StartupPath with the resource string appended directly. The get loads the file
    /// once, or creates a default configuration when the file is missing, and then writes the
    /// cached configuration back to that file on every read.
    /// </summary>
    public MelneLinConfiguration MelneLinGuidesConfiguration
    {
      get
      {
        string StudioConfigFile = System.Windows.Forms.Application.StartupPath + Resources.Resource2.String_Enviroment_MelneLinConfig;
        if (_melneLinGuidesConfiguration == null)
        {
          if (System.IO.File.Exists(StudioConfigFile))
          {
            _melneLinGuidesConfiguration = new MelneLinConfiguration();
            _melneLinGuidesConfiguration = _melneLinGuidesConfiguration.DeSerialize(Shared.ReadFile(StudioConfigFile));
          }
          else
          {
            _melneLinGuidesConfiguration = new MelneLinConfiguration();
          }
        }
        // save the file
        Shared.WriteStringToFile(_melneLinGuidesConfiguration.Serialize(), StudioConfigFile);

        return _melneLinGuidesConfiguration;
      }
      set
      {
        // The value is written to the config file and the cache is cleared, so the next get reads
        // it back from disk rather than returning this instance.
        _melneLinGuidesConfiguration = value;
        string StudioConfigFile = System.Windows.Forms.Application.StartupPath + Resources.Resource2.String_Enviroment_MelneLinConfig;
        _melneLinGuidesConfiguration = null;
        Shared.WriteStringToFile(value.Serialize(), StudioConfigFile);
      }
    }

    /// <summary>
    /// Created on first read when no instance was set; nothing here loads it from or saves it to a
    /// file.
    /// </summary>
    public MelneLinProfileConfiguration MelneLinProfileConfiguration
    {
      get
      {
        if (_melneLinProfileConfiguration == null)
        {
          _melneLinProfileConfiguration = new MelneLinProfileConfiguration();
        }
        return _melneLinProfileConfiguration;
      }
      set
      {
        _melneLinProfileConfiguration = value;
      }
    }

    public Dictionary<string, ProjectItemDesignerLoader> DesignerLoaderItems
    {
      get { return _designerLoaderItems; }
      set
      {
        _designerLoaderItems = value;
      }
    }

    public K2ServiceProvider ServiceProvider
    {
      get { return _serviceProvider; }
      set
      {
        _serviceProvider = value;
      }
    }

    public string LastActivated
    {
      get
      {
        return _lastActivated;
      }
      set
      {
        _lastActivated = value;
      }
    }

    /// <summary>
    /// Set and cleared by the surrounding code; CloseProject sets it to null and GetUndoManager
    /// reads from it.
    /// </summary>
    public IFileTypeHandler ActiveFileTypeHandler
    {
      get
      {
        return _activeFileTypeHandler;
      }
      set
      {
        _activeFileTypeHandler = value;
      }
    }

    public KryptonForm KryptonForm
    {
      get { return _kryptonForm; }
      set { _kryptonForm = value; }
    }

    public IPlugin[] Plugins
    {
      get { return _plugins; }
      set { _plugins = value; }
    }

    public List<IFileTypeHandler> FileTypeHandlers
    {
      get { return this._fileTypeHandlers; }
      set { this._fileTypeHandlers = value; }
    }

    public KryptonForm MainForm
    {
      get { return _kryptonMainForm; }
    }

    public string NewlyActivatedProjectItemName
    {
      get { return this._newlyActivatedProjectItemName; }
      set { _newlyActivatedProjectItemName = value; }
    }

    /// <summary>
    /// Write-only; each set looks up the status strip service and casts it to K2StatusStrip, and
    /// setting an empty string is how callers clear a wait notice.
    /// </summary>
    public string Wait
    {
      set { ((K2StatusStrip)this.GetService(typeof(IStatusStrip))).Wait = value; }
    }

    public string Message
    {
      set { ((K2StatusStrip)this.GetService(typeof(IStatusStrip))).Message = value; }
    }

    /// <summary>
    /// MainForm is cast through object to frmStudioBaseForm, so these properties work only when the
    /// main form passed to the constructor is of that type; otherwise the cast throws.
    /// </summary>
    public bool DoubleBuffer
    {
      get
      {
        return ((frmStudioBaseForm)(object)this.MainForm).DoubleBuffer;
      }

      set
      {
        ((frmStudioBaseForm)(object)this.MainForm).DoubleBuffer = value;
      }
    }

    public int Theme
    {
      get
      {
        return ((frmStudioBaseForm)(object)this.MainForm).Theme;
      }

      set
      {
        ((frmStudioBaseForm)(object)this.MainForm).Theme = value;
      }
    }
    #endregion
    #endregion
    #region Plugin Services
    /// <summary>
    /// Each of these properties resolves its service again on every access and casts it to the
    /// concrete type, so a registered instance of a different type makes the cast throw.
    /// </summary>
    internal K2ObjectBrowser K2ObjectBrowser
    {
      get { return (K2ObjectBrowser)this.GetService(typeof(IObjectBrowser)); }
    }

    internal IObjectBrowserService ObjectBrowserService
    {
      get { return ((IObjectBrowserService)GetService(typeof(IObjectBrowserService))); }
    }

    internal K2ExceptionManager K2ExceptionManager
    {
      get { return ((K2ExceptionManager)GetService(typeof(IExceptionManager))); }
    }

    internal K2GuidePanel K2GuidePanel
    {
      get
      {
        return (K2GuidePanel)this.GetService(typeof(SourceCode.MelneLin.Common.IGuidePanel));
      }
    }

    internal K2Host K2Host
    {
      get
      {
        return ((K2Host)GetService(typeof(IPanelHost)));
      }
    }

    internal K2Ribbon K2RibbonService
    {
      get
      {
        return (K2Ribbon)this.GetService(typeof(SourceCode.MelneLin.Common.IRibbon));
      }
    }


    internal K2ToolBoxContainer KryptonNavigatorService
    {
      get
      {
        return (K2ToolBoxContainer)this.GetService(typeof(SourceCode.MelneLin.Common.IToolBoxContainer));
      }
    }

    /// <summary>
    /// SolutionExplorer and K2SolutionExplorer resolve the same ISolutionExplorer service and
    /// return the same instance.
    /// </summary>
    internal K2SolutionExplorer SolutionExplorer
    {
      get
      {
        return (K2SolutionExplorer)GetService(typeof(SourceCode.MelneLin.Common.ISolutionExplorer));
      }
    }

    internal K2SolutionExplorer K2SolutionExplorer
    {
      get
      {
        return (K2SolutionExplorer)GetService(typeof(SourceCode.MelneLin.Common.ISolutionExplorer));
      }
    }

    internal Workflow.Plugins.UI.ObjectBrowserTreeView ObjectBrowserTreeView
    {
      get
      {
        return ((IObjectBrowser)GetService(typeof(IObjectBrowser))).ObjectBrowserTreeView;
      }
    }

    internal K2ApplicationMenu K2ApplicationMenuService
    {
      get
      {
        return ((K2ApplicationMenu)GetService(typeof(SourceCode.MelneLin.Common.IAppicationFileMenu)));
      }
    }

    internal K2Environment K2Environment
    {
      get
      {
        return ((K2Environment)this.GetService(typeof(IK2Environment)));
      }
    }

    internal IK2Environment IK2Environment
    {
      get
      {
        return ((IK2Environment)this.GetService(typeof(IK2Environment)));
      }
    }

    internal K2Toolbox K2Toolbox
    {
      get
      {
        return (K2Toolbox)GetService(typeof(System.Drawing.Design.IToolboxService));
      }
    }
    #endregion
    #region Private Methods
    // Called when the dialog form is completed.

    public void NewForm_OnFormCompleted(object sender, EventArgs e)
    {
      FireOnItemCreated();
      if (sender != null && sender is frmNew)
      {
        ((frmNew)sender).Hide();
      }
      K2RibbonService.ToggleHomeTab(true);
    }

    void KryptonMainForm_FormClosing(object sender, FormClosingEventArgs e)
    {
      if (ApplicationClosing != null)
        ApplicationClosing(sender, e);
    }

    /// <summary>
    /// Application.Exit closes the application's forms, which raises FormClosing on the main form
    /// and in turn ApplicationClosing.
    /// </summary>
    void SystemEvents_SessionEnding(object sender, Microsoft.Win32.SessionEndingEventArgs e)
    {
      Application.Exit();
    }

    #endregion
    #region ServiceProvider methods
    /// <summary>
    /// Passes the request to ServiceProvider; what is returned for an unregistered type depends on
    /// K2ServiceProvider.
    /// </summary>
    public object GetService(Type serviceType)
    {
      return (ServiceProvider.GetService(serviceType));
    }

    public void AddService(Type serviceType, object serviceInstance)
    {
      ServiceProvider.AddService(serviceType, serviceInstance);
    }

    public void AddService(Type serviceType, ServiceCreatorCallback callback)
    {
      ServiceProvider.AddService(serviceType, callback);
    }

    public void AddService(Type serviceType, ServiceCreatorCallback callback, bool promote)
    {
      ServiceProvider.AddService(serviceType, callback, promote);
    }

    public void AddService(Type serviceType, object serviceInstance, bool promote)
    {
      ServiceProvider.AddService(serviceType, serviceInstance, promote);
    }

    public void RemoveService(Type serviceType, bool promote)
    {
      ServiceProvider.RemoveService(serviceType, promote);
    }

    public void RemoveService(Type serviceType)
    {
      ServiceProvider.RemoveService(serviceType);
    }
    
    #endregion ServiceProviderMethods

    #region Undo/Redo

    /// <summary>
    /// Undoes through the current undo manager and refreshes the buttons. Exceptions are published
    /// instead of thrown, and the finally block clears the wait text on every path, including the
    /// early return.
    /// </summary>
    public void Undo()
    {
      try
      {
        IOleUndoManager UndoManager = GetUndoManager();
        // Set teh undo/redo buttons
        if (UndoManager != null)
        {
          Wait = "Undoing";
          // For IOleUndoManager, passing null to UndoTo undoes only the most recent undo unit.
          UndoManager.UndoTo(null);
          CheckUndoRedo();
        }
        return;
      }
      catch (Exception ex)
      {
        this.K2ExceptionManager.PublishException(ex);
      }
      finally
      {
        this.Wait = string.Empty;
      }
    }

    public void Redo()
    {
      try
      {
        IOleUndoManager UndoManager = GetUndoManager();
        // Set teh undo/redo buttons
        if (UndoManager != null)
        {
          Wait = "Redoing";
          // Passing null to RedoTo redoes only the most recent redo unit.
          UndoManager.RedoTo(null);
          CheckUndoRedo();
        }
        return;
      }
      catch (Exception ex)
      {
        this.K2ExceptionManager.PublishException(ex);
      }
      finally
      {
        this.Wait = string.Empty;
      }
    }

    /// <summary>
    /// Both buttons are enabled first and then disabled one by one when the manager reports a null
    /// description. If no undo manager is found, both stay enabled. Needs a non-null
    /// ActiveFileTypeHandler, because GetUndoManager reads from it.
    /// </summary>
    public void CheckUndoRedo()
    {

      // Set teh undo/redo buttons
      string UndoDescription = string.Empty, RedoDescription = string.Empty;
      
      // enable the buttons.
      this.K2RibbonService.UndoButton().Enabled = true;
      this.K2RibbonService.RedoButton().Enabled = true;
      
      // Get undomanager
      IOleUndoManager undoManager = GetUndoManager();
      if (undoManager != null)
      {
        // Get strings
        undoManager.GetLastUndoDescription(out UndoDescription);
        undoManager.GetLastRedoDescription(out RedoDescription);
        
        if (UndoDescription == null) this.K2RibbonService.UndoButton().Enabled = false;
        
        if (RedoDescription == null) this.K2RibbonService.RedoButton().Enabled = false;        
      }
    }

    /// <summary>
    /// Prefers the active handler's own undo manager and falls back to the IOleUndoManager
    /// registered with the service provider; it returns null when neither has one.
    /// </summary>
    private IOleUndoManager GetUndoManager()
    {
      IOleUndoManager undoManager = this.ActiveFileTypeHandler.OleUndoManager;
      if (undoManager == null)
      {
        undoManager = (IOleUndoManager)this.GetService(typeof(IOleUndoManager));
      }
      return undoManager;
    }
    #endregion
    #region IDisposable Members

    /// <summary>
    /// Follows the standard dispose pattern: Dispose(true), then finalization is suppressed for
    /// this instance.
    /// </summary>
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
