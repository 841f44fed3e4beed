/*
 * A WinForms user control that lists the running instances of the process set selected in the host
 * tree and drives an edit-and-redeploy cycle for one chosen instance. Selecting a row stores its
 * ProcessInstance. The Open button then pulls that instance's packaged source from the workflow
 * server, unpacks it to a temp folder, opens and compiles the project, and records a baseline
 * revision. A second press builds, compares the edited process against that baseline, shows the
 * differences and deploys on confirmation. Cancel unloads everything instead. _currentState, set
 * only through SetButtonState, tells each button handler which half of that cycle it is in.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

// Framework
using SourceCode.Framework;
using SourceCode.Framework.Management;
using SourceCode.Framework.Configuration;
using SourceCode.Framework.Configuration.Client;
using SourceCode.Framework.Plugins;

// Process & Hosting references
using SourceCode.Workflow.Management;
using SourceCode.Hosting.Client.BaseAPI;

// DevStudio references
using SourceCode.Framework.Design;
using SourceCode.Framework.Design.UI;

using SourceCode.Workflow.Design;

//Other Namespaces
using SourceCode.Framework.Deployment;
using SourceCode.Framework.Authoring;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Authoring.Revision;

using SourceCode.ExtractDefinition;

namespace SourceCode.VisualStudio
{
  public class ucInstanceManagement : System.Windows.Forms.UserControl
  {
    #region Designer generated code
    private System.Windows.Forms.ToolStrip toolStrip1;
    private System.Windows.Forms.ToolStripLabel lblProfile;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
    private System.Windows.Forms.ToolStripButton tbtnRefresh;
    private System.Windows.Forms.Panel panel2;
    private System.Windows.Forms.Button btnOpen;
    private System.Windows.Forms.Button btnCancel;
    private System.Windows.Forms.ToolStripLabel lblSelectedProcess;
    private System.Windows.Forms.Button btnViewFlow;
    private System.Windows.Forms.ListView lvVersionList;
    private System.Windows.Forms.ColumnHeader colFolio;
    private System.Windows.Forms.ColumnHeader colOriginator;
    private System.Windows.Forms.ColumnHeader colProcID;
    private System.Windows.Forms.ColumnHeader colStartDate;
    private System.Windows.Forms.ColumnHeader colStatus;

    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;
    #endregion

    // Private Variables
    private IProcessManagement _procManagement = null;
    /// <summary>
    /// Set from the selected row's Tag, so it is null when the "no instances" placeholder row is
    /// selected. ExtractToTempLocation reads its ProcID, both revisions read its ProcGuid, and View
    /// Flow reads its ID.
    /// </summary>
    private SourceCode.Workflow.Management.ProcessInstance CurrentProcessInstance = null;
    /// <summary>
    /// The single process found in the opened project. It is set by StartUpdate, replaced from the
    /// rebuilt project in EndUpdate, and cleared after deployment or cancel.
    /// </summary>
    private SourceCode.Workflow.Authoring.Process CurrentProcess = null;
    /// <summary>
    /// Project opened from the extracted source. EndUpdate casts it to IProjectFilesContainer to
    /// find the process and to IDeploymentProperties to build the package.
    /// </summary>
    private SourceCode.Framework.IProject CurrentProject = null;
    /// <summary>
    /// Baseline revision taken right after the extracted process compiles, before the user edits
    /// it. EndUpdate compares against it, and CancelUpdate disposes it.
    /// </summary>
    private ProcessRevision sourceProcRev = null;
    /// <summary>
    /// Revision of the edited process. It exists only inside EndUpdate and is disposed as soon as
    /// the comparison has been made.
    /// </summary>
    private ProcessRevision destinationProcRev = null;
    /// <summary>
    /// Last state passed to SetButtonState. btnOpen_Click reads it to choose between starting and
    /// ending an update, and StartUpdate reads it to tell whether Busy was reached.
    /// </summary>
    private UIButtonState _currentState = UIButtonState.Ready;

    // Constant
    private enum UIButtonState
    {
      /// <summary>
      /// Ready means an instance row is selected and can be opened. NoItemsToAction means there is
      /// nothing to act on. Unavailable means work is in progress, with every control disabled and
      /// the host locked. Busy means an extracted project is open for editing, and the Open button
      /// becomes the end-update button.
      /// </summary>
      Ready, NoItemsToAction, Unavailable, Busy
    }
    #region Constructor
    public ucInstanceManagement()
    {
      // This call is required by the Windows.Forms Designer.
      InitializeComponent();
    }

    #endregion
    /// <summary>
    /// Must run before any button or list event. SetButtonState, and so every handler that changes
    /// state, calls _procManagement without a null check.
    /// </summary>
    public void Initialize(IProcessManagement procManagement)
    {
      _procManagement = procManagement;
      InitializeProcesses();
    }

    protected override void OnParentChanged(System.EventArgs e)
    {
      base.OnParentChanged(e);
    }

    /// <summary>
    /// Reading CurrentWorkflowManagementServer sits inside a try, so anything the host throws is
    /// reported through SetErrorInWindow instead of reaching the caller. The method returns the
    /// same way whether the server is set or not.
    /// </summary>
    private void InitializeProcesses()
    {
      try
      {
        // Make sure the server is not null
        if (_procManagement.CurrentWorkflowManagementServer == null) return;
      }
      catch (Exception ex)
      {
        SetErrorInWindow(ex);
      }
    }

    /// <summary>
    /// Switches to Ready first because SetButtonState clears the status message. Setting the error
    /// text after that call keeps it visible, and the Ready state also releases the host locks
    /// taken by Unavailable or Busy.
    /// </summary>
    private void SetErrorInWindow(Exception ex)
    {
      SetButtonState(UIButtonState.Ready);

      _procManagement.SetStatusMessage(SR.GetString("PMIError", ex.Message));
    }

    /// <summary>
    /// Asks the host first and falls back to the control's own site only when the host is missing
    /// or returns null. For example, an IProjectManager from the host wins over one from the base.
    /// </summary>
    protected override object GetService(Type service)
    {
      object retval = null;

      if (_procManagement != null)
        retval = _procManagement.GetService(service);

      if (retval != null)
        return retval;
      else
        return base.GetService(service);
    }

    /// <summary>
    /// Acts only when the host's current tree object is a ProcessSet. It opens a fresh server
    /// connection each time, and clears the list only after that connection opens, so a failed open
    /// leaves the old rows and shows no error. Selecting the first row raises SelectedIndexChanged,
    /// which stores that row's instance and sets Ready.
    /// </summary>
    internal void PopulateProcessInstances()
    {
      try
      {
        if (_procManagement != null && _procManagement.CurrentTreeObject != null)
        {
          ProcessSet treeObject = _procManagement.CurrentTreeObject as ProcessSet;
          if (treeObject != null)
          {
            lblSelectedProcess.Text = treeObject.FullName;

            // Create the server object in order to get a list of all the instances
            WorkflowManagementServer server = new WorkflowManagementServer();
            using (BaseAPIConnection conn = server.CreateConnection())
            {
              // Open returns false rather than throwing when it cannot connect; in that case
              // nothing in the list changes.
              if (conn.Open(_procManagement.CurrentWorkflowManagementServer.Value))
              {
                ProcessInstances procSetInstances = server.GetProcessInstancesProcSet(treeObject.ProcSetID, string.Empty, string.Empty, string.Empty, string.Empty);

                lvVersionList.Items.Clear();

                foreach (ProcessInstance procInst in procSetInstances)
                {
                  // Sub-items are added in the designer's column order: Folio, Originator, ProcID
                  // under the "Version" header, StartDate, then Status. The instance goes into Tag
                  // for the selection handler.
                  ListViewItem item = lvVersionList.Items.Add(procInst.Folio);
                  item.Tag = procInst;

                  item.SubItems.Add(procInst.Originator);
                  item.SubItems.Add(procInst.ProcID.ToString());
                  item.SubItems.Add(procInst.StartDate.ToString());

                  // Maps the status code text to a label. For example, "3" gives "Completed" and
                  // "5" gives "Deleted". A code outside "0" to "6" leaves the column empty, and
                  // each compare runs even after a match.
                  string status = String.Empty;
                  // No constant in the assembly for process status, please update constants accordingly!
                  if (String.Compare(procInst.Status, "0", StringComparison.CurrentCulture) == 0) status = "Error";
                  if (String.Compare(procInst.Status, "1", StringComparison.CurrentCulture) == 0) status = "Running";
                  if (String.Compare(procInst.Status, "2", StringComparison.CurrentCulture) == 0) status = "Active";
                  if (String.Compare(procInst.Status, "3", StringComparison.CurrentCulture) == 0) status = "Completed";
                  if (String.Compare(procInst.Status, "4", StringComparison.CurrentCulture) == 0) status = "Stopped";
                  if (String.Compare(procInst.Status, "5", StringComparison.CurrentCulture) == 0) status = "Deleted";
                  if (String.Compare(procInst.Status, "6", StringComparison.CurrentCulture) == 0) status = "New";
                  item.SubItems.Add(status);
                }

                // Only select the first item if the count is greater than 0
                if (lvVersionList.Items.Count > 0) lvVersionList.Items[0].Selected = true;

                // If there the process does not have any instances at all
                if (lvVersionList.Items.Count == 0)
                {
                  // The placeholder row has no Tag, so selecting it later sends
                  // SelectedIndexChanged into the NoItemsToAction branch.
                  lvVersionList.Items.Add(SR.GetString("PMINoInstancesExists"));
                  SetButtonState(UIButtonState.NoItemsToAction);
                }
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Set the error
        SetErrorInWindow(ex);
      }
    }


    /// <summary>
    /// Fetches the packaged source bytes for the selected instance's ProcID and unpacks them into a
    /// new randomly named folder under the temp path. It returns the first matching project file
    /// found directly in that folder. It returns an empty string when the connection does not open,
    /// no project file is found, or anything throws. StartUpdate treats that empty string as
    /// failure because File.Exists("") is false.
    /// </summary>
    private string ExtractToTempLocation()
    {
      try
      {
        // Open the connection to the server
        WorkflowManagementServer server = new WorkflowManagementServer();

        using (BaseAPIConnection conn = server.CreateConnection())
        {
          if (conn.Open(_procManagement.CurrentWorkflowManagementServer.Value))
          {
            // Extract project to a temporary location
            byte[] processSource = server.GetProcessSource(CurrentProcessInstance.ProcID);

            // Create an extract exe file object
            ExtractExeFile extractFile = new ExtractExeFile();

            // Load the memory stream with
            using (MemoryStream temp = new MemoryStream(processSource))
            {
              // Create the temporary location to exact to
              string tempLocation = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
              // GetRandomFileName gives a fresh name on each call, so each extraction normally
              // gets its own folder.
              if (!Directory.Exists(tempLocation)) Directory.CreateDirectory(tempLocation);

              // Extract file to the temp location
              extractFile.ExtractFromFile(temp, tempLocation, null);

              // Get any files that are project files
              string[] projectFiles = Directory.GetFiles(tempLocation, "*.k2proj");

              // If there are project files then return the first one
              if (projectFiles.Length > 0) return projectFiles[0];
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Get the error and return empty string
        SetErrorInWindow(ex);
      }

      // Reached on every failure path, including after SetErrorInWindow has already reported an
      // exception.
      return string.Empty;
    }

    /// <summary>
    /// Runs with zero selected items while the selection moves from one row to another, and that
    /// call is ignored so CurrentProcessInstance keeps its value until the new row arrives.
    /// </summary>
    private void lvVersionList_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      if (lvVersionList.SelectedItems.Count > 0)
      {
        ListViewItem selItem = lvVersionList.SelectedItems[0];
        CurrentProcessInstance = selItem.Tag as ProcessInstance;

        if (selItem.Tag != null)
          SetButtonState(UIButtonState.Ready);
        else
          SetButtonState(UIButtonState.NoItemsToAction);

      }
    }

    /// <summary>
    /// Records the state, clears the status message, and then enables controls and host locks for
    /// that state. Any status text must therefore be set after this call, as SetErrorInWindow does.
    /// </summary>
    private void SetButtonState(UIButtonState state)
    {
      _currentState = state;

      // Clear status message.
      _procManagement.SetStatusMessage(string.Empty);

      switch (state)
      {
        // Everything is usable and the host is unlocked. The buttons get their default captions
        // back after a Busy period.
        case UIButtonState.Ready:
          btnCancel.Enabled = false;
          btnOpen.Enabled = true;
          btnViewFlow.Enabled = true;

          lvVersionList.Enabled = true;

          lblProfile.Enabled = true;
          tbtnRefresh.Enabled = true;
          lblSelectedProcess.Enabled = true;

          _procManagement.LockEnvironment = false;
          _procManagement.LockNavigation = false;

          btnOpen.Text = SR.GetString("PMIOpenButton");
          btnCancel.Text = SR.GetString("PMICancelButton");
          this.Cursor = Cursors.Default;
          break;
        // The same as Ready except that Open, Cancel and View Flow stay disabled because no real
        // instance is selected.
        case UIButtonState.NoItemsToAction:
          btnCancel.Enabled = false;
          btnViewFlow.Enabled = false;
          btnOpen.Enabled = false;

          tbtnRefresh.Enabled = true;
          lblProfile.Enabled = true;
          lblSelectedProcess.Enabled = true;

          lvVersionList.Enabled = true;

          _procManagement.LockEnvironment = false;
          _procManagement.LockNavigation = false;

          btnOpen.Text = SR.GetString("PMIOpenButton");
          btnCancel.Text = SR.GetString("PMICancelButton");
          this.Cursor = Cursors.Default;
          break;
        // Used around long operations. Every control is disabled, the host cannot switch
        // environment or navigate, and captions are left as they were.
        case UIButtonState.Unavailable:
          btnCancel.Enabled = false;
          btnViewFlow.Enabled = false;
          tbtnRefresh.Enabled = false;
          lblSelectedProcess.Enabled = false;
          lblProfile.Enabled = false;
          btnOpen.Enabled = false;
          lvVersionList.Enabled = false;

          _procManagement.LockEnvironment = true;
          _procManagement.LockNavigation = true;

          // Set wait cursor.
          this.Cursor = Cursors.WaitCursor;
          break;
        // The list is disabled so the selected instance cannot change while its project is open.
        // Open is relabelled to end the update, and Cancel becomes available.
        case UIButtonState.Busy:
          btnCancel.Enabled = true;
          btnViewFlow.Enabled = true;
          btnOpen.Enabled = true;
          lvVersionList.Enabled = false;

          _procManagement.LockEnvironment = true;
          _procManagement.LockNavigation = true;

          lblProfile.Enabled = false;
          tbtnRefresh.Enabled = false;
          lblSelectedProcess.Enabled = false;

          btnOpen.Text = SR.GetString("PMIEndUpdateButton");
          btnCancel.Text = SR.GetString("PMICancelButton");

          this.Cursor = Cursors.Default;
          break;
      }
    }

    /// <summary>
    /// Re-runs InitializeProcesses, not PopulateProcessInstances, and then clears the status line.
    /// </summary>
    private void tbtnRefresh_Click(object sender, System.EventArgs e)
    {
      InitializeProcesses();

      _procManagement.SetStatusMessage(string.Empty);
    }

    /// <summary>
    /// Opens the extracted project through the host's project manager. It returns null when no
    /// manager is available or when the user does not agree to unload the projects already open. On
    /// success it sets the project's environment to Advanced authoring.
    /// </summary>
    private IProject OpenProject(string projectFile)
    {
      // Get the Projects
      IProjectManager projects = GetService(typeof(IProjectManager)) as IProjectManager;
      if (projects != null)
      {
        // Get all the loaded projects
        int cntProjects = projects.GetProjectCount();
        if (cntProjects > 0)
        {
          // Need to unload any open projects
          DialogResult result = MessageBox.Show(String.Format(SR.GetString("ERProjectWillBeUnloaded"), cntProjects),
            SR.GetString("ERErrorMessageBoxSource"), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

          // Any answer other than Yes, including No, Cancel or closing the box, abandons the open.
          if (result != DialogResult.Yes)
            return null;
          else
            // If the user does not mind, then close all!
            projects.UnloadAllProjects();
        }

        // Open the k2 project that has been extracted
        IProject respProject =
          projects.OpenProject(projectFile, SourceCode.VisualStudio.Guids.K2ProjectFactory) as IProject;

        // Set the authoring mode
        IProject retvalProject = ((IProject)respProject);
        // The environment may be null; authoring mode is then simply not set here, and StartUpdate
        // sets it again through the host's IEnvironment.
        if (retvalProject.Environment != null)
          retvalProject.Environment.AuthoringMode = AuthoringMode.Advanced;

        return retvalProject;

      }
      else
        return null;
    }

    /// <summary>
    /// Copies an authoring process into the ViewProcessInstance model: name and description, each
    /// activity with its events and their actions, then the lines. Activities must be added first
    /// because each line resolves its start and finish activities by name through Find on the
    /// already-built activity list.
    /// </summary>
    private ViewProcessInstance.Process GetProcessStructure(SourceCode.Workflow.Authoring.Process proc)
    {
      ViewProcessInstance.Process ret = new ViewProcessInstance.Process(null);

      ret.m_Name = proc.Name;
      ret.m_Description = proc.Description;

      // First create the activities
      foreach (SourceCode.Workflow.Authoring.Activity act in proc.Activities)
      {
        ViewProcessInstance.Activity activity = new ViewProcessInstance.Activity();

        activity.m_Name = act.Name;
        activity.m_Description = act.Description;
        activity.m_bStart = (act is StartActivity);

        ret.m_Activities.Add(activity);

        foreach (SourceCode.Workflow.Authoring.Event evt in act.Events)
        {
          ViewProcessInstance.Event xmlEvent = new ViewProcessInstance.Event();

          xmlEvent.m_Name = evt.Name;
          xmlEvent.m_Description = evt.Description;

          // Only Default, OnError and OnTimeOut are mapped; any other event type leaves m_Type at
          // its initial value.
          if (evt.Type == EventTypes.Default)
            xmlEvent.m_Type = (int)ViewProcessInstance.EventType.STANDARD;
          else if (evt.Type == EventTypes.OnError)
            xmlEvent.m_Type = (int)ViewProcessInstance.EventType.ONERROR;
          else if (evt.Type == EventTypes.OnTimeOut)
            xmlEvent.m_Type = (int)ViewProcessInstance.EventType.TIMEOUT;

          foreach (SourceCode.Workflow.Authoring.EventAction act1 in evt.Actions)
          {
            ViewProcessInstance.Action action = new ViewProcessInstance.Action();

            action.m_Name = act1.Name;
            action.m_Description = act1.Description;

            xmlEvent.m_Actions.Add(action);
          }

          activity.m_Events.Add(xmlEvent);
        }
      }

      // Now that the activities are created create the lines
      foreach (SourceCode.Workflow.Authoring.Line line in proc.Lines)
      {
        ViewProcessInstance.Line xmlLine = new ViewProcessInstance.Line();

        xmlLine.m_Name = line.Name;
        xmlLine.m_Description = line.Description;

        xmlLine.m_StartActivity = ret.m_Activities.Find(line.StartActivity.Name);
        xmlLine.m_FinishActivity = ret.m_Activities.Find(line.FinishActivity.Name);

        ret.m_Lines.Add(xmlLine);
      }

      return ret;
    }

    /// <summary>
    /// Shows Unavailable while it unloads every open project, returns the environment to
    /// Operational and drops the current process, project and baseline revision. The finally block
    /// always restores Ready, even when an exception was reported.
    /// </summary>
    private void CancelUpdate()
    {
      SetButtonState(UIButtonState.Unavailable);

      try
      {
        // Close the project and process
        IProjectManager projects = GetService(typeof(IProjectManager)) as IProjectManager;
        if (projects == null)
          throw new MissingServiceException(typeof(IProjectManager));

        projects.UnloadAllProjects();

        // Ok now reset the environment back to operational mode
        IEnvironment env = GetService(typeof(IEnvironment)) as IEnvironment;
        if (env != null) env.AuthoringMode = AuthoringMode.Operational;

        // Set items to null
        CurrentProcess = null;
        CurrentProject = null;
        if (sourceProcRev != null) sourceProcRev.Dispose();
        sourceProcRev = null;
      }
      catch (Exception ex)
      {
        // Get the error in the window
        SetErrorInWindow(ex);
      }
      finally
      {
        // Enable the buttons gently
        SetButtonState(UIButtonState.Ready);
      }
    }

    /// <summary>
    /// Builds all open projects and, on failure, shows a message and returns to Busy so editing can
    /// continue. Otherwise it takes the project's single process, compares it with the baseline
    /// revision and shows the summary. On OK it deploys and unloads. A cancelled summary, or a
    /// project with zero or several processes, also goes back to Busy.
    /// </summary>
    private void EndUpdate()
    {
      try
      {
        SetButtonState(UIButtonState.Unavailable);

        // Close the project and process
        IProjectManager projects = GetService(typeof(IProjectManager)) as IProjectManager;
        if (projects == null)
          throw new MissingServiceException(typeof(IProjectManager));

        // If the build all projects worked ok
        if (!projects.BuildAllProjects())
        {
          MessageBox.Show(
            SR.GetString("ERCompilationFailed"),
            SR.GetString("ERErrorMessageBoxSource"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
          SetButtonState(UIButtonState.Busy);
          return;
        }

        // Find the process
        IProjectFilesContainer projectFiles = ((IProjectFilesContainer)CurrentProject);

        SourceCode.Workflow.Authoring.Process[] procs = projectFiles.FindFilesOfType<SourceCode.Workflow.Authoring.Process>(true);
        // Process all the processes
        if (procs.Length == 1)
        {
          // Get the process
          CurrentProcess = (SourceCode.Workflow.Authoring.Process)procs[0];
          // Uses the same ProcGuid as the baseline so both revisions describe the same process
          // definition.
          destinationProcRev = new ProcessRevision(CurrentProcess, CurrentProcessInstance.ProcGuid);

          // Compare the two versions
          using (RevisionResult result = sourceProcRev.CompareTo(destinationProcRev))
          {
            // The result is closed and the destination revision released before the dialog opens.
            // The result object itself stays in use by the dialog and the export task until the
            // using block ends.
            result.Close();

            // Do not need the destination anymore
            destinationProcRev.Dispose();
            destinationProcRev = null;

            using (frmRevisionSummary revSummary = new frmRevisionSummary())
            {
              revSummary.RevisionResult = result;
              if (revSummary.ShowDialog() == DialogResult.OK)
              {
                // Objects deployment package uses
                DeploymentPackage package = new DeploymentPackage((IDeploymentProperties)CurrentProject);

                // Create the deployment environment
                DeploymentEnvironment env = package.AddEnvironment(_procManagement.CurrentEnvironment.EnvironmentName);
                // Fields are copied by name, so a later field with the same name overwrites an
                // earlier one.
                foreach (SourceCode.EnvironmentSettings.Client.EnvironmentField field in _procManagement.CurrentEnvironment.EnvironmentFields)
                {
                  // Add the deployment fields
                  env.Properties[field.FieldName] = field.Value;
                }

                // Set the connection strings
                package.WorkflowManagementConnectionString = "$Field=" + _procManagement.CurrentWorkflowManagementServer.FieldName;
                package.SmartObjectConnectionString = string.Empty;

                // Set the actual environment
                package.SelectedEnvironment = _procManagement.CurrentEnvironment.EnvironmentName;

                package.TestOnly = false; // Set test mode

                // The comparison result is handed to the export task, so the package is built from
                // the differences the summary showed.
                CurrentProcess.CreateExportTask(package, result, false);

                // After execution every project is unloaded and the environment returns to
                // Operational, matching the cleanup in CancelUpdate.
                DeploymentResults results = package.Execute();

                // Unload all projects
                projects.UnloadAllProjects();

                CurrentProcess = null;
                CurrentProject = null;

                // Set the environment to operational
                IEnvironment environment = GetService(typeof(IEnvironment)) as IEnvironment;
                if (environment != null) environment.AuthoringMode = AuthoringMode.Operational;

                SetButtonState(UIButtonState.Ready);
              }
              else
              {
                SetButtonState(UIButtonState.Busy);
              }
            }
          }
        }
        else
        {
          SetButtonState(UIButtonState.Busy);
        }
      }
      catch (Exception ex)
      {
        // Get the error in the window
        SetErrorInWindow(ex);
      }
    }

    /// <summary>
    /// Locks the UI, then extracts the instance's source, opens it and requires exactly one process
    /// that compiles. Only then does it take the baseline revision, open the process in the editor,
    /// switch to Advanced authoring and enter Busy. If any check fails after extraction, the
    /// closing test finds the state is not Busy and restores Ready. Exceptions go through
    /// SetErrorInWindow.
    /// </summary>
    private void StartUpdate()
    {
      SetButtonState(UIButtonState.Unavailable);

      try
      {
        // Extract the project into a temporary location
        string projectFile = ExtractToTempLocation();
        // An empty path from a failed extraction fails this test and goes straight to Ready.
        if (File.Exists(projectFile))
        {
          // Get the Project Manger
          IProjectManager projects = GetService(typeof(IProjectManager)) as IProjectManager;
          if (projects != null)
          {
            // Open the project
            IProject updateProject = OpenProject(projectFile);
            if (updateProject != null)
            {
              CurrentProject = updateProject;
              IProjectFilesContainer projectFiles = ((IProjectFilesContainer)updateProject);

              // Find the process
              SourceCode.Workflow.Authoring.Process[] procs = projectFiles.FindFilesOfType<SourceCode.Workflow.Authoring.Process>(true);

              // Process all the processes
              if (procs.Length == 1)
              {
                // Get the process
                CurrentProcess = (SourceCode.Workflow.Authoring.Process)procs[0];

                // Compile Process
                CompileResults retResults = CurrentProcess.Compile();
                if (retResults.Successful)
                {
                  // Taken right after compiling and before the editor window opens, so it records
                  // the process exactly as deployed.
                  sourceProcRev = new ProcessRevision(CurrentProcess, CurrentProcessInstance.ProcGuid);

                  // Load the Process Window
                  IDocumentService docService = GetService(typeof(IDocumentService)) as IDocumentService;
                  if (docService != null)
                    docService.ShowWindow(CurrentProcess.FullFileName);

                  // Set to Authoring Mode
                  IEnvironment env = GetService(typeof(IEnvironment)) as IEnvironment;
                  if (env != null) env.AuthoringMode = AuthoringMode.Advanced;

                  SetButtonState(UIButtonState.Busy);
                }
              }
            }
          }

          // Release the locked window if the update could not be started
          if (_currentState != UIButtonState.Busy)
            SetButtonState(UIButtonState.Ready);
        }
        else
        {
          SetButtonState(UIButtonState.Ready);
        }
      }
      catch (Exception ex)
      {
        // Get the error in the window
        SetErrorInWindow(ex);
      }
    }


    /// <summary>
    /// The same button starts an update from Ready and ends one from Busy.
    /// </summary>
    private void btnOpen_Click(object sender, System.EventArgs e)
    {
      if (_currentState == UIButtonState.Busy)
        EndUpdate();
      else
        StartUpdate();
    }

    private void btnCancel_Click(object sender, System.EventArgs e)
    {
      CancelUpdate();
    }


    /// <summary>
    /// Activating a row, by double-click or Enter, behaves exactly like pressing Open.
    /// </summary>
    private void lvVersionList_ItemActivate(object sender, System.EventArgs e)
    {
      btnOpen_Click(sender, e);
    }

    private void btnViewProcess_Click(object sender, System.EventArgs e)
    {
      using (frmViewProcessFlow viewFlow = new frmViewProcessFlow())
      {
        // Create the server object
        WorkflowManagementServer server = new WorkflowManagementServer();
        using (BaseAPIConnection conn = server.CreateConnection())
        {
          if (conn.Open(_procManagement.CurrentWorkflowManagementServer.Value))
          {
          }
        }
      }
    }

    /// <summary>
    /// Uses a management connection only to read the server's host name and port. It parses the
    /// same connection string into a workflow client setup, overrides the host and port with those
    /// values, opens the client and shows the view data for the selected instance's ID. If the
    /// management connection does not open, no dialog appears.
    /// </summary>
    private void btnViewFlow_Click(object sender, System.EventArgs e)
    {
      using (frmViewProcessFlow viewFlow = new frmViewProcessFlow())
      {
        // Create the server object in order to get the host server data
        WorkflowManagementServer server = new WorkflowManagementServer();
        using (BaseAPIConnection conn = server.CreateConnection())
        {
          if (conn.Open(_procManagement.CurrentWorkflowManagementServer.Value))
          {
            // Create the workflow client connection here as well, we still use the WorkflowManagementServer object 
            // to get the Hostname and Host Server Port to pass on to the client.
            using (SourceCode.Workflow.Client.Connection wrkConn = new SourceCode.Workflow.Client.Connection())
            {
              try
              {
                SourceCode.Workflow.Management.Server host = server.GetServerData();

                SourceCode.Workflow.Client.ConnectionSetup wrkConStup = new SourceCode.Workflow.Client.ConnectionSetup();
                // Parsing keeps the other settings of the configured connection string, and only
                // the host and port are replaced on the next lines.
                wrkConStup.ParseConnectionString(_procManagement.CurrentWorkflowManagementServer.Value);

                wrkConStup.ConnectionParameters[SourceCode.Workflow.Client.ConnectionSetup.ParamKeys.Host] = host.Name;
                wrkConStup.ConnectionParameters[SourceCode.Workflow.Client.ConnectionSetup.ParamKeys.Port] = host.Port;

                // Open the workflow client connection here
                wrkConn.Open(wrkConStup);
               
                viewFlow.SetXmlData(wrkConn.ViewProcessInstance(CurrentProcessInstance.ID));
                viewFlow.ShowDialog();
              }
              catch(Exception ex)
              {
                // Set the error if it bombs here
                SetErrorInWindow(ex);
              }
            }
          }
        }
      }
    }

    #region Dispose
    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // Disposes the designer's component container; the controls themselves are released by
      // base.Dispose.
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }
    #endregion
    #region Windows Forms Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ucInstanceManagement));
      this.toolStrip1 = new System.Windows.Forms.ToolStrip();
      this.lblProfile = new System.Windows.Forms.ToolStripLabel();
      this.lblSelectedProcess = new System.Windows.Forms.ToolStripLabel();
      this.tbtnRefresh = new System.Windows.Forms.ToolStripButton();
      this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
      this.panel2 = new System.Windows.Forms.Panel();
      this.btnViewFlow = new System.Windows.Forms.Button();
      this.btnOpen = new System.Windows.Forms.Button();
      this.btnCancel = new System.Windows.Forms.Button();
      this.lvVersionList = new System.Windows.Forms.ListView();
      this.colFolio = new System.Windows.Forms.ColumnHeader();
      this.colOriginator = new System.Windows.Forms.ColumnHeader();
      this.colProcID = new System.Windows.Forms.ColumnHeader();
      this.colStartDate = new System.Windows.Forms.ColumnHeader();
      this.colStatus = new System.Windows.Forms.ColumnHeader();
      this.toolStrip1.SuspendLayout();
      this.panel2.SuspendLayout();
      this.SuspendLayout();
      // 
      // toolStrip1
      // 
      this.toolStrip1.CanOverflow = false;
      this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
      this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lblProfile,
            this.lblSelectedProcess,
            this.tbtnRefresh,
            this.toolStripSeparator1});
      this.toolStrip1.Location = new System.Drawing.Point(0, 0);
      this.toolStrip1.Name = "toolStrip1";
      this.toolStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
      this.toolStrip1.Size = new System.Drawing.Size(779, 25);
      this.toolStrip1.TabIndex = 5;
      this.toolStrip1.Text = "toolStrip1";
      // 
      // lblProfile
      // 
      this.lblProfile.Name = "lblProfile";
      this.lblProfile.Padding = new System.Windows.Forms.Padding(20, 0, 0, 0);
      this.lblProfile.Size = new System.Drawing.Size(100, 22);
      this.lblProfile.Text = "Select Process:";
      // 
      // lblSelectedProcess
      // 
      this.lblSelectedProcess.Name = "lblSelectedProcess";
      this.lblSelectedProcess.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
      this.lblSelectedProcess.Size = new System.Drawing.Size(0, 22);
      // 
      // tbtnRefresh
      // 
      this.tbtnRefresh.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
      this.tbtnRefresh.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.tbtnRefresh.Image = ((System.Drawing.Image)(resources.GetObject("tbtnRefresh.Image")));
      this.tbtnRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.tbtnRefresh.Name = "tbtnRefresh";
      this.tbtnRefresh.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
      this.tbtnRefresh.Size = new System.Drawing.Size(23, 22);
      this.tbtnRefresh.Text = "Refresh";
      this.tbtnRefresh.Click += new System.EventHandler(this.tbtnRefresh_Click);
      // 
      // toolStripSeparator1
      // 
      this.toolStripSeparator1.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
      this.toolStripSeparator1.Name = "toolStripSeparator1";
      this.toolStripSeparator1.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
      this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
      // 
      // panel2
      // 
      this.panel2.Controls.Add(this.btnViewFlow);
      this.panel2.Controls.Add(this.btnOpen);
      this.panel2.Controls.Add(this.btnCancel);
      this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.panel2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.panel2.Location = new System.Drawing.Point(0, 280);
      this.panel2.Name = "panel2";
      this.panel2.Size = new System.Drawing.Size(779, 32);
      this.panel2.TabIndex = 10;
      // 
      // btnViewFlow
      // 
      this.btnViewFlow.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left))));
      this.btnViewFlow.Enabled = false;
      this.btnViewFlow.Location = new System.Drawing.Point(3, 6);
      this.btnViewFlow.Name = "btnViewFlow";
      this.btnViewFlow.Size = new System.Drawing.Size(75, 23);
      this.btnViewFlow.TabIndex = 2;
      this.btnViewFlow.Text = "View Flow";
      this.btnViewFlow.UseVisualStyleBackColor = true;
      this.btnViewFlow.Click += new System.EventHandler(this.btnViewFlow_Click);
      // 
      // btnOpen
      // 
      this.btnOpen.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right))));
      this.btnOpen.Enabled = false;
      this.btnOpen.Location = new System.Drawing.Point(620, 6);
      this.btnOpen.Name = "btnOpen";
      this.btnOpen.Size = new System.Drawing.Size(75, 23);
      this.btnOpen.TabIndex = 1;
      this.btnOpen.Text = "Open";
      this.btnOpen.UseVisualStyleBackColor = true;
      this.btnOpen.Click += new System.EventHandler(this.btnOpen_Click);
      // 
      // btnCancel
      // 
      this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right))));
      this.btnCancel.Enabled = false;
      this.btnCancel.Location = new System.Drawing.Point(701, 6);
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Size = new System.Drawing.Size(75, 23);
      this.btnCancel.TabIndex = 0;
      this.btnCancel.Text = "Cancel";
      this.btnCancel.UseVisualStyleBackColor = true;
      this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
      // 
      // lvVersionList
      // 
      this.lvVersionList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colFolio,
            this.colOriginator,
            this.colProcID,
            this.colStartDate,
            this.colStatus});
      this.lvVersionList.Dock = System.Windows.Forms.DockStyle.Fill;
      this.lvVersionList.FullRowSelect = true;
      this.lvVersionList.HideSelection = false;
      this.lvVersionList.Location = new System.Drawing.Point(0, 25);
      this.lvVersionList.MultiSelect = false;
      this.lvVersionList.Name = "lvVersionList";
      this.lvVersionList.Size = new System.Drawing.Size(779, 255);
      this.lvVersionList.TabIndex = 12;
      this.lvVersionList.UseCompatibleStateImageBehavior = false;
      this.lvVersionList.View = System.Windows.Forms.View.Details;
      this.lvVersionList.ItemActivate += new System.EventHandler(this.lvVersionList_ItemActivate);
      this.lvVersionList.SelectedIndexChanged += new System.EventHandler(this.lvVersionList_SelectedIndexChanged);
      // 
      // colFolio
      // 
      this.colFolio.Text = "Folio";
      this.colFolio.Width = 219;
      // 
      // colOriginator
      // 
      this.colOriginator.Text = "Originator";
      this.colOriginator.Width = 232;
      // 
      // colProcID
      // 
      this.colProcID.Text = "Version";
      // 
      // colStartDate
      // 
      this.colStartDate.Text = "StartDate";
      this.colStartDate.Width = 164;
      // 
      // colStatus
      // 
      this.colStatus.Text = "Status";
      this.colStatus.Width = 77;
      // 
      // ucInstanceManagement
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.lvVersionList);
      this.Controls.Add(this.panel2);
      this.Controls.Add(this.toolStrip1);
      this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.Name = "ucInstanceManagement";
      this.Size = new System.Drawing.Size(779, 312);
      this.toolStrip1.ResumeLayout(false);
      this.toolStrip1.PerformLayout();
      this.panel2.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion
  }
}
