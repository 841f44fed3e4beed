/*
 * A borderless, resizable WinForms window that runs a tree of configuration-check tasks, shows
 * each task's result, and lets the user re-analyse, repair or export the results. OnShown stores
 * the post-deploy flag and the joined target URLs in the shared Instances dictionaries, then
 * starts an asynchronous load through SPAppTaskLoader whose callback ends in a full validation
 * unless bTool is set. The Execution controller reports progress through the ITaskView callbacks,
 * which are marshalled onto the UI thread and roll task states up the tree as "worst status"
 * icons. SetButtonState and _isExecuting together decide which toolbar and footer buttons work
 * while a run is in progress. The Load handler must run before OnShown, because LoadResources
 * creates the _execution that loading and validation use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ConfigurationChecklist;
using SourceCode.Configuration.Checklist;
using SourceCode.Configuration.Checklist.Controller;
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.Storage;
using SourceCode.Configuration.Checklist.View;
using SourceCode.Install.Common;
using SourceCode.Install.IO;
using SourceCode.SetupManager.Properties;
using SourceCode.SharePoint2013.Common;
  using System.IO;

namespace SourceCode.SetupManager
{
      /// <summary>
      /// Implements ITaskView so the Execution created in LoadResources can call back into the form
      /// with TaskAdded, TaskStarted, TaskUpdated, Completed and SingleCompleted, often from a
      /// non-UI thread.
      /// </summary>
      public class SPConfigCheck : Form, ITaskView
  {
        public static Form fParent = new Form();

    /// <summary>
    /// Set only by the two-argument constructor and copied into the shared flags each time OnShown
    /// runs.
    /// </summary>
    private bool _isPostDeploy;
    /// <summary>
    /// The task whose result is currently rendered in contentPanel; TaskUpdated re-renders the
    /// panel when this task changes.
    /// </summary>
    private Task _currentTask;
    /// <summary>
    /// The tree node last selected by the user; the Analyze and Repair buttons act on this node.
    /// </summary>
    private TreeNode _currentNode;
    private SPAppTaskLoader _loader;
    /// <summary>
    /// When true the form runs stand-alone: ToggleFormMode shows only Close, and EndLoad does not
    /// start a validation. It has to be set before Load and before loading finishes.
    /// </summary>
    public bool bTool;
    /// <summary>
    /// Always the inverse of the last value passed to SetButtonState, so it is true while controls
    /// are disabled for a run.
    /// </summary>
    private bool _isExecuting;
    /// <summary>
    /// Created in LoadResources during Load and reused for every run; each run replaces its
    /// ExecuteAction and, for single runs, its SelectedTask.
    /// </summary>
    private Execution _execution;
    private string HelpIndex = string.Empty;
    private string HelpTopic = string.Empty;

    private IContainer components;
    private SplitContainer mainSplitContainer;
    private toolTipLessTreeView tasksTreeView;
    private ImageList tasksImageList;
    private Panel contentPanel;
    public SC_Button.SC_Button btnNext;
    private Label lblCancel;
    public Label lblVersion;
    public Label lblTitle;
    public Label lblHeading;
    private ToolTip _toolTip;
    public SC_Button.SC_Button btnCancel;
    public SC_Button.SC_Button btnBack;
    public SC_Button.SC_Button btnClose;
    private Panel panelButtons;
    private ToolStrip toolStrip1;
    private ToolStripButton btnToolAnalyze;
    private ToolStripButton btnToolRepair;
    private ToolStripButton btnToolRepairAll;
    private ToolStripButton btnToolExport;
    private Label lblWhite;
    private ToolStripButton btnToolAnalyseAll;
    private Panel pnl_header;
    private Panel pnl_footer;
    private Label lblMove;
    private PictureBox btnInfo;
    private Label label1;
    private Panel panel1;
    private Panel pnl_HeaderStripe;

    private delegate void startDeligate(Form fCurrentForm, bool bShowWheel);
    private delegate void stopDeligate();

    #region Configuration.Checklist

    /// <summary>
    /// Start time is set by validateAll and end time by Completed and SingleCompleted; when neither
    /// has been set both are default values and the result is zero.
    /// </summary>
    public TimeSpan TotalExecutionDuration
    {
      get { return _execEndTime - _execStartTime; }
    }

    #region Construction

    /// <summary>
    /// Shared by both constructors. The help file name is first tried as given, then under the
    /// install directory's Help folder; if neither file exists the info button is hidden.
    /// </summary>
    private void ConstructorInitialize()
    {
      InitializeComponent();
      SystemColorsChanged += ConfigCheck_SystemColorsChanged;
      UpdateImageList();

      string HelpPageName = Global.GetString("HELP");
      if (!File.Exists(HelpPageName))
      {
        HelpPageName = Global.GetString("HELP");
        HelpPageName = Path.Combine(Global.ProductConfig.InstallDir, @"Help\" + HelpPageName);
      }
      if (!File.Exists(HelpPageName))
      {
        btnInfo.Visible = false;
      }

      Text = Global.GetString("WELCOME_TITLE");

      // When the Themes service is not running, the footer panel is moved to a fixed position.
      if (SourceCode.Install.Common.Services.IsServiceRunning(Environment.MachineName, "Themes") == false)
      {
        pnl_footer.Location = new Point(-20, 429);
      }    
    }

    private List<string> _targetUrls = new List<string>();
    /// <summary>
    /// The URL list is kept as given and joined into a configuration variable later, in OnShown.
    /// </summary>
    public SPConfigCheck(bool isPostDeploy, List<string> targetUrls)
    {
      _isPostDeploy = isPostDeploy;
      _targetUrls = targetUrls;
      ConstructorInitialize();
    }

    /// <summary>
    /// Leaves the URL list empty and post-deploy false, so OnShown stores an empty URL string and a
    /// false flag.
    /// </summary>
    public SPConfigCheck()
    {
      ConstructorInitialize();
    }

    #endregion

    #region Override

    /// <summary>
    /// Removes the caption and keeps a sizing border, so the custom header panel stands in for the
    /// title bar and the lblMove/lblTitle mouse handlers do the dragging.
    /// </summary>
    protected override CreateParams CreateParams
    {
      get
      {
        CreateParams cp = base.CreateParams;
        cp.Style = cp.Style & ~0xC00000; // WS_CAPTION
        cp.Style |= 0x40000; // WS_SIZEBOX 
        return cp;
      }
    }

        #endregion

    #region Events

    private void ConfigCheck_SystemColorsChanged(object sender, EventArgs e)
    {
      UpdateImageList();
    }

    #endregion

    #region Display

    /// <summary>
    /// Rebuilds the tree's image list by painting each icon onto a same-size bitmap filled with the
    /// tree's background colour, which flattens transparency against that colour. Keys are kept so
    /// the "running", "unrun", "success" and other key strings still resolve; it reruns whenever
    /// system colours change.
    /// </summary>
    private void UpdateImageList()
    {
      var imageList = new ImageList();
      foreach (string imageKey in tasksImageList.Images.Keys)
      {
        Image image = tasksImageList.Images[imageKey];
        var curBmp = new Bitmap(tasksImageList.ImageSize.Width,
                       tasksImageList.ImageSize.Height);

        using (Graphics g = Graphics.FromImage(curBmp))
        {
          g.Clear(tasksTreeView.BackColor);
          g.DrawImage(image, 0, 0);
        }

        imageList.Images.Add(imageKey, curBmp);
      }
      tasksTreeView.ImageList = imageList;
    }

    #endregion

    #region Actions

    /// <summary>
    /// Hides rather than closes, so the form instance and its task results stay alive; any
    /// exception from Hide is swallowed.
    /// </summary>
    private void CloseAnalysis()
    {
      try
      {
        Hide();
      }
      catch
      {
      }
    }

    #endregion

    #region Events

        /// <summary>
        /// Used only in terminal server sessions, where MainFormLoad starts it to repaint the form
        /// periodically.
        /// </summary>
        private System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
    protected override void OnShown(EventArgs e)
    {
      base.OnShown(e);
      // Controls stay disabled while loading; they come back through Completed after EndLoad, or
      // through any of the error paths below.
      SetButtonState(false);


            try
            {
                // A non-administrator gets buttons re-enabled and an error message, but loading
                // still continues with the steps below.
                if (!Global.CurrentWindowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator))
                {
                    SetButtonState(true);
                    new Message_Box(Instances.SC_Product.ResourceString).Show(Resources.AdminError);
                }
            }
            catch (Exception ex)
            {
                SetButtonState(true);
                new Message_Box(Instances.SC_Product.ResourceString).Show(ex.Message);
            }
    

      

      // load the currently installed configurables
      try
      {
        _loader = new SPAppTaskLoader();
        _loader.AddProducts(Global.ProductConfig);

        // Writing the flag on every show replaces any value left from an earlier show, so the
        // tasks read the current mode.
        if (!Instances.Flags.ContainsKey("K2APPPOSTDEPLOY"))
        {
          Instances.Flags.Add("K2APPPOSTDEPLOY", _isPostDeploy);
        }
        else
        {
          Instances.Flags["K2APPPOSTDEPLOY"] = _isPostDeploy;
        }

        // Joins the URLs with semicolons and drops the trailing one, e.g. ["a","b"] gives "a;b;"
        // and then "a;b"; an empty list gives an empty string.
        var builder = new StringBuilder();
        foreach (string url in _targetUrls)
        {
          builder.Append(url);
          builder.Append(";");
        }
        if (!Instances.ConfigVariables.ContainsKey("K2APPTARGETURLS"))
        {
          Instances.ConfigVariables.Add("K2APPTARGETURLS", builder.ToString().TrimEnd(';'));
        }
        else
        {
          Instances.ConfigVariables["K2APPTARGETURLS"] = builder.ToString().TrimEnd(';');
        }
      }
      catch (Exception ex)
      {
        SetButtonState(true);
        new Message_Box(Instances.SC_Product.ResourceString).Show(ex.Message);
      }

      try
      {
        _loader.MessageForm = new MsgBox();
        // _execution comes from LoadResources, and EndLoad is the completion callback, which may
        // arrive on another thread.
        _loader.BeginLoad(_execution, EndLoad, null);
      }
      catch (Exception ex)
      {
        SetButtonState(true);
        new Message_Box(Instances.SC_Product.ResourceString).Show(ex.Message);
      }
    }

    /// <summary>
    /// Reposts itself onto the UI thread when needed. It then finishes the load and calls
    /// Completed(null), which skips the connected-task check, refreshes icons and re-enables
    /// buttons. Unless bTool is set, it then switches to wizard buttons and validates every task;
    /// this last step runs even if the load reported an exception. ObjectDisposedException is
    /// ignored when the form has already gone.
    /// </summary>
    private void EndLoad(IAsyncResult result)
    {
      if (InvokeRequired)
      {
        BeginInvoke(new AsyncCallback(EndLoad), result);
        return;
      }

      try
      {
        Thread.Sleep(300); // try and give the done loading a chance
        BringToFront();

        _loader.EndLoad(result);
        Completed(null);
      }
      catch (ObjectDisposedException)
      {
      }
      catch (Exception ex)
      {
        SetButtonState(true);
        new Message_Box(Instances.SC_Product.ResourceString).Show(ex.Message);
      }
      if (!bTool)
      {
        ToggleFormMode();
        validateAll();
      }
    }

    /// <summary>
    /// Re-reads every node title from its Task, then re-renders the open task, so text follows the
    /// current UI culture.
    /// </summary>
    private void UpdateCulture()
    {
      UpdateTreeCulture(tasksTreeView.Nodes);
      if (_currentTask != null)
      {
        UpdateTaskView(_currentTask);
      }
    }

    private void UpdateTreeCulture(TreeNodeCollection treeNodeCollection)
    {
      foreach (TreeNode treeNode in treeNodeCollection)
      {
        // Children are retitled before their parent; each node's Tag must hold a Task or the cast
        // throws.
        UpdateTreeCulture(treeNode.Nodes);
        treeNode.Text = (string)((Task)treeNode.Tag).Title;
      }
    }

    /// <summary>
    /// Links each Task to its tree node; it is filled by CreateTreeNode. Adding the same task twice
    /// makes Dictionary.Add throw, and looking up a task never added throws KeyNotFoundException.
    /// </summary>
    private Dictionary<Task, TreeNode> _taskTreeNodeMapping =
      new Dictionary<Task, TreeNode>();

    private delegate void TaskDelegate(Task task);

    /// <summary>
    /// Each task reported here becomes a root node, and its Children are added beneath it
    /// recursively.
    /// </summary>
    public void TaskAdded(Task task)
    {
      if (InvokeRequired)
      {
        BeginInvoke(new TaskDelegate(TaskAdded), task);
        return;
      }
      CreateTreeNode(tasksTreeView.Nodes, task);
    }

    /// <summary>
    /// New nodes start with the "unrun" icon, and the Task is stored in Tag, where every later
    /// lookup casts it back.
    /// </summary>
    private void CreateTreeNode(TreeNodeCollection parent, Task task)
    {
      var node = new TreeNode((string)task.Title);
      node.ImageKey = @"unrun";
      node.SelectedImageKey = node.ImageKey;
      parent.Add(node);
      node.Tag = task;
      _taskTreeNodeMapping.Add(task, node);
      foreach (Task child in task.Children)
      {
        CreateTreeNode(node.Nodes, child);
      }
    }

    /// <summary>
    /// Recomputes the whole tree's icons without ignoring running or unrun states.
    /// </summary>
    public void TaskDependencyFailed(Task task)
    {
      if (InvokeRequired)
      {
        BeginInvoke(new TaskDelegate(TaskDependencyFailed), task);
        return;
      }
      UpdateTreeIcons(false, false);
    }

    /// <summary>
    /// Marks the task's node and every ancestor as running, so a collapsed branch still shows
    /// activity.
    /// </summary>
    public void TaskStarted(Task task)
    {
      if (InvokeRequired)
      {
        BeginInvoke(new TaskDelegate(TaskStarted), task);
        return;
      }
      _taskTreeNodeMapping[task].ImageKey = @"running";
      _taskTreeNodeMapping[task].SelectedImageKey = @"running";
      UpdateParent(_taskTreeNodeMapping[task], @"running");
    }

    /// <summary>
    /// Recurses to the root first and then sets the key on the way back, so the node and all its
    /// ancestors end up with the same key.
    /// </summary>
    private void UpdateParent(TreeNode treeNode, string imageKey)
    {
      TreeNode parent = treeNode.Parent;
      if (parent != null)
      {
        UpdateParent(parent, imageKey);
      }

      treeNode.ImageKey = imageKey;
      treeNode.SelectedImageKey = imageKey;
    }

    public void TaskUpdated(Task task)
    {
      // Null is checked before marshalling, so a null task never gets posted to the UI thread.
      if (task == null)
        return;

      if (InvokeRequired)
      {
        BeginInvoke(new TaskDelegate(TaskUpdated), task);
        return;
      }

      if (task == _currentTask)
        UpdateTaskView(task);

      TreeNode treeNode = _taskTreeNodeMapping[task];
      // A result icon is only set once no direct child still shows running or unrun; a leaf has no
      // children, so it gets its icon at once.
      bool allChildrenFinishedExecuting = true;
      foreach (TreeNode subNode in treeNode.Nodes)
      {
        if (subNode.ImageKey == @"running" || subNode.ImageKey == @"unrun")
          allChildrenFinishedExecuting = false;
      }
      if (allChildrenFinishedExecuting == true)
        SetTaskResultIcon(task, treeNode);

      // For a child-dependant task, this looks for any dependency identifier equal to the parent's
      // identifier or to that of any node under the parent, including the task's own node. The
      // inner break leaves only the sibling loop, but the flag stays set.
      bool childDependant = false;
      if (task.IsChildDependant == true)
      {
        foreach (string dependancy in task.Dependencies)
        {
          if (treeNode.Parent != null)
          {
            var dependantTask = treeNode.Parent.Tag as Task;
            if (dependantTask != null && string.Equals(dependancy, dependantTask.Identifier))
            {
              childDependant = true;
              break;
            }

            foreach (TreeNode subNode in treeNode.Parent.Nodes)
            {
              if (subNode != null)
              {
                var mytask = subNode.Tag as Task;
                if (mytask != null && string.Equals(dependancy, mytask.Identifier))
                {
                  childDependant = true;
                  break;
                }
              }
            }
          }
        }
      }
      // A match refreshes only this node's parent chain; otherwise every root is recomputed.
      if (childDependant == true)
      {
        UpdateIconsUpwards(treeNode.Parent, treeNode.ImageKey);
      }
      else
      {
        UpdateTreeIcons();
      }
    }

    /// <summary>
    /// Folds the given key with all descendants of node; any result other than "unrun" is written
    /// to node and all its ancestors, and a fully successful branch is collapsed.
    /// </summary>
    private void UpdateIconsUpwards(TreeNode node, string imageKey)
    {
      string worst = GetWorstSubNode(node, imageKey);
      if (worst != @"unrun")
      {
        node.ImageKey = worst;
        node.SelectedImageKey = worst;
        UpdateParent(node, worst);
      }
      if (worst == @"success")
      {
        node.Collapse();
      }
    }

    /// <summary>
    /// EndLoad passes null, which skips the connected-task re-check that follows a real run.
    /// Selecting the first root node raises AfterSelect, which renders that task.
    /// </summary>
    public void Completed(Execution execution)
    {
      if (InvokeRequired)
      {
        BeginInvoke(new System.Action<Execution>(Completed), execution);
        return;
      }

      if (execution != null)
      {
        validateConnectedTask();
      }
      UpdateTreeIcons();
      SetButtonState(true);
             _execEndTime = DateTime.Now;
      if (tasksTreeView.Nodes.Count > 0)
      {
        tasksTreeView.Nodes[0].EnsureVisible();
        tasksTreeView.SelectedNode = tasksTreeView.Nodes[0];
      }
    }

    /// <summary>
    /// After one task is validated or repaired, its parent node is validated next through the
    /// dependency-checking overload, so the run walks upward. For example, leaf finishes, then its
    /// parent is validated, then the root; the root has no parent, so buttons are re-enabled there.
    /// Then the view is refreshed if the finished node is still selected.
    /// </summary>
    public void SingleCompleted(Execution execution)
    {
      if (InvokeRequired)
      {
        BeginInvoke(new System.Action<Execution>(SingleCompleted), execution);
        return;
      }

      TreeNode expectedParent = null;
      TreeNode foundNode = _taskTreeNodeMapping[execution.SelectedTask];
      if (foundNode == null)
      {
        SetButtonState(true);
      }
      else
      {
        expectedParent = foundNode.Parent;
        if (expectedParent == null)
        {
          SetButtonState(true);
        }
        else if (expectedParent.Tag is Task)
        {
          var parentTask = expectedParent.Tag as Task;
          if (parentTask == null)
          {
            SetButtonState(true);
          }
          else
          {
            validateSingle(expectedParent);
          }
        }
      }
          if (_currentNode != null && foundNode != null && _currentNode == foundNode)
          {
              tasksTreeView.SelectedNode = _currentNode;
              if (_currentNode.Tag is Task)
                  UpdateTaskView(_currentNode.Tag as Task);
          }
          _execEndTime = DateTime.Now;
    }

    #endregion

    #region View

    /// <summary>
    /// Builds a new hidden DataView, lets the result render into it, and only then swaps it into
    /// contentPanel. If rendering throws, an ExceptionResult is constructed for the task and the
    /// old panel content stays. Repair is enabled only when the result can repair and nothing is
    /// running.
    /// </summary>
    private void UpdateTaskView(Task task)
    {
      try
      {
        if (task != null)
        {
          _currentTask = task;
          var view = new DataView();
          view.Dock = DockStyle.Fill;
          view.Visible = false;
          try
          {
            if (task.Result != null)
            {
              task.Result.GenerateView(view);
              btnToolRepair.Enabled = task.Result.CanRepair && !_isExecuting;
            }
            else
              btnToolRepair.Enabled = false;
          }
          catch (Exception ex)
          {
            SetButtonState(true);
            new ExceptionResult(task, ex);
            return;
          }
          // Help and download links are added after the result content, whether or not the task
          // has a result.
          view.CreateHelpLink((string)task.HelpFile, task.HelpUrl, task._helpfile_Text);
          view.CreateDownloadLink((string)task.DownloadLink, (string)task.DownloadText);
          contentPanel.Controls.Clear();
          contentPanel.Controls.Add(view);
          view.Visible = true;
        }
        else
        {
          btnToolRepair.Enabled = false;
        }
      }
      catch (ObjectDisposedException)
      {
        // Can occur when the form is closed, but the wizard has 
        // some tasks that are being executed.
      }
      catch (Exception ex)
      {
        SetButtonState(true);
        new Message_Box(Instances.SC_Product.ResourceString).Show(ex.Message);
      }
    }

    #endregion

    #region Controller

    #region Execution

    /// <summary>
    /// Callers must set ExecuteAction and SelectedTask first; the outcome comes back through
    /// SingleCompleted.
    /// </summary>
    private void BeginSingleExecute()
    {
      SetButtonState(false);
      try
      {
        _execution.ExecuteSingle();
      }
      catch (Exception ex)
      {
        SetButtonState(true);
        new Message_Box(Instances.SC_Product.ResourceString).Show(ex.Message);
      }
    }

    /// <summary>
    /// Callers must set ExecuteAction first; progress arrives through the Task callbacks and the
    /// end through Completed.
    /// </summary>
    private void BeginExecute()
    {
      SetButtonState(false);
      try
      {
        _execution.Execute();
      }
      catch (Exception ex)
      {
        SetButtonState(true);
        new Message_Box(Instances.SC_Product.ResourceString).Show(ex.Message);
      }
    }

    /// <summary>
    /// Passing false marks the form busy: heading shows the busy text and Analyze and Repair are
    /// off. Passing true enables Analyze only if a node is selected and Repair only if the current
    /// result can repair. Back and Cancel are disabled either way, and Repair All is not touched
    /// here.
    /// </summary>
    private void SetButtonState(bool enabled)
    {
      _isExecuting = !enabled;
      btnToolAnalyseAll.Enabled = enabled;
      if (_isExecuting == true)
      {//checking
        lblHeading.Text = Global.GetString("ANALYSIS_TOOL_HEADER_BUSY");
        btnToolRepair.Enabled = false;
        btnToolAnalyze.Enabled = false;
      }
      else
      {//finished checking
        lblHeading.Text = Global.GetString("ANALYSIS_TOOL_HEADER");
        btnToolRepair.Enabled = false;
        btnToolAnalyze.Enabled = false;
        if (_currentNode != null)
          btnToolAnalyze.Enabled = enabled;
        if (_currentTask != null && _currentTask.Result != null)
          btnToolRepair.Enabled = _currentTask.Result.CanRepair;
      }

      btnToolExport.Enabled = enabled;
      btnNext.enabled = enabled;
      try
      {
        btnBack.Enabled = false;
      }
      catch
      { }

      btnClose.enabled = enabled;
      try
      {
        btnCancel.Enabled = false;
      }
      catch { }

      label1.Enabled = enabled;
    }

    /// <summary>
    /// Walks the tree depth-first, parent before children; a node with a result writes its view and
    /// duration, and every node adds a blank line.
    /// </summary>
    private void Export(TreeNodeCollection treeNodeCollection, IExportView exp)
    {
      foreach (TreeNode treeNode in treeNodeCollection)
      {
        var task = treeNode.Tag as Task;
        if (task != null && task.Result != null)
        {
          task.Result.GenerateView(exp);
          exp.CreateText("Duration: " + task.ExecDuration.TotalSeconds + " seconds");
        }
        exp.CreateText();
        Export(treeNode.Nodes, exp);
      }
    }

    #endregion

    #region Loading

    /// <summary>
    /// Refreshes machine-specific values, then clears the shared variables and copies the global
    /// ones in, keeping the first value for a duplicate key. Any failure is swallowed. This runs
    /// during Load, before OnShown adds the target-URL variable, so the clear does not remove that
    /// variable.
    /// </summary>
    private void InitMachineSpecificVariables()
    {
      try
      {
        Config.setMachineSpecificVariables();

        Instances.ConfigVariables.Clear();
        foreach (KeyValuePair<string, string> kvP in Global.ConfigVariables)
        {
          if (!Instances.ConfigVariables.ContainsKey(kvP.Key))
            Instances.ConfigVariables.Add(kvP.Key, kvP.Value);
        }
      }
      catch
      {
      }
    }

    #endregion

    #endregion

    #region Events
    /// <summary>
    ///   Event handler for the main form load event,
    ///   initializes the tool texts
    /// </summary>
    private void MainFormLoad(object sender, EventArgs e)
    {
      Refresh();
      Cursor = Cursors.WaitCursor;

      //============   Initializing tool strings ========
      btnToolAnalyze.Text = Global.GetString("BTN_ANALYZE");
      btnToolRepair.Text = Global.GetString("BTN_REPAIR");
      btnToolRepairAll.Text = Global.GetString("BTN_REPAIRALL");
      btnToolExport.Text = Global.GetString("BTN_EXPORT");
      btnBack.text = Global.GetString("BTN_BACK");
      btnCancel.text = Global.GetString("BTN_CANCEL");
      btnNext.text = Global.GetString("BTN_NEXT");
      btnClose.text = Global.GetString("BTN_CLOSE");
      HelpTopic = Global.GetString("ANALYSISTOOL_HELP");
      HelpIndex = Global.GetString("ANALYSISTOOL_INDEX");
      // Variables are initialised before LoadResources creates the Execution that tasks will run
      // under.
      InitMachineSpecificVariables();

      LoadResources();
      lblVersion.Text = Global.GetString("FRIENDLY_VERSION");
      lblTitle.Text = Global.GetString("WELCOME_TITLE");
      Cursor = Cursors.Default;
      // Shows the button set for the current bTool value; EndLoad calls it again once loading
      // finishes.
      ToggleFormMode();

      // In a remote session the form is repainted every 5000 ms, i.e. every five seconds.
      if (SystemInformation.TerminalServerSession)
      {
        timer.Tick += TimerTick;
        timer.Interval = 5000;
        timer.Start();
      }
      
    }

    private void TimerTick(object sender, EventArgs e)
    {
      Refresh();
    }

    /// <summary>
    ///   In stand-alone analysis mode only show the Close button, otherwise show the wizard buttons.
    /// </summary>
    private void ToggleFormMode()
    {
      lblHeading.Text = Global.GetString("ANALYSIS_TOOL_HEADER");
      mainSplitContainer.BringToFront();
      panelButtons.Visible = true;
      if (bTool)
      {
        // Then we are doing a standalone Analysis run
        btnBack.Visible = false;
        btnNext.Visible = false;
        btnCancel.Visible = false;
        btnClose.Visible = true;
        btnClose.ButtonBorderMask = Resources.whole;
      }
      else
      {
        btnClose.Visible = false;
        btnBack.Visible = true;
        btnNext.Visible = true;
        btnCancel.Visible = true;
      }
    }

    /// <summary>
    ///   Applies the current UI culture and creates the execution controller
    /// </summary>
    private void LoadResources()
    {
      try
      {
        // The current UI culture is read into TaskResources and written back to the thread, then
        // the tree is retitled and the Execution is created with this form as its view.
        TaskResources.CurrentCulture = Thread.CurrentThread.CurrentUICulture;
        Thread.CurrentThread.CurrentUICulture = TaskResources.CurrentCulture;
        UpdateCulture();
        _execution = new Execution(this);
      }
      catch (Exception ex)
      {
        SetButtonState(true);
        new Message_Box(Instances.SC_Product.ResourceString).Show(ex.Message);
      }
    }

    private void lblCancel_MouseLeave(object sender, EventArgs e)
    {
      lblCancel.BackColor = Color.Transparent;
    }

    private void lblCancel_MouseEnter(object sender, EventArgs e)
    {
      lblCancel.BackColor = Color.FromArgb(50, 79, 200, 24);
    }

    /// <summary>
    /// Shared by the header panel, lblMove and lblTitle drag handlers, since any of them can start
    /// a drag.
    /// </summary>
    private bool _mouseDown;
    private int _xOffset, _yOffset;

    private void lblMove_MouseDown(object sender, MouseEventArgs e)
    {
      _mouseDown = true;
      // Stores the cursor offset from the form's corner; e.g. cursor x 500 with Left 300 gives
      // offset 200, so a later move to 520 puts Left at 320.
      _xOffset = MousePosition.X - Left;
      _yOffset = MousePosition.Y - Top;
    }

    private void lblMove_MouseUp(object sender, MouseEventArgs e)
    {
      _mouseDown = false;
    }

    private void lblMove_MouseMove(object sender, MouseEventArgs e)
    {
      if (_mouseDown)
      {
        Left = MousePosition.X - _xOffset;
        Top = MousePosition.Y - _yOffset;
      }
    }


    private void lblTitle_MouseDown(object sender, MouseEventArgs e)
    {
      _mouseDown = true;
      _xOffset = MousePosition.X - Left;
      _yOffset = MousePosition.Y - Top;
    }

    private void lblTitle_MouseUp(object sender, MouseEventArgs e)
    {
      _mouseDown = false;
    }

    private void lblTitle_MouseMove(object sender, MouseEventArgs e)
    {
      if (_mouseDown)
      {
        Left = MousePosition.X - _xOffset;
        Top = MousePosition.Y - _yOffset;
      }
    }

    private void btnNext_Click(object sender, EventArgs e)
    {
      CloseAnalysis();
    }

    private void btnClose_Click(object sender, EventArgs e)
    {
      CloseAnalysis();
    }

    /// <summary>
    /// Ignored while a run is active; otherwise the form is closed rather than hidden as the Next
    /// and Close buttons do.
    /// </summary>
    private void lblCancel_Click(object sender, EventArgs e)
    {
      if (_isExecuting)
      {
        return;
      }
      try
      {
        Close();
      }
      catch
      {
      }
    }

    /// <summary>
    /// The selected node is checked against its dependencies before it is validated; see
    /// validateSingle(TreeNode).
    /// </summary>
    private void btnToolAnalyze_Click(object sender, EventArgs e)
    {
      if (_currentNode == null)
        return;
      SetButtonState(false);
      validateSingle(_currentNode);
    }

    /// <summary>
    /// Repair goes straight to the controller without the dependency check that Analyze performs.
    /// </summary>
    private void btnToolRepair_Click(object sender, EventArgs e)
    {
      if (_currentNode == null)
      {
        return;
      }


      SetButtonState(false);
      repairSingle(_currentNode);
    }

    /// <summary>
    /// Runs repairAll only when the user answers Yes.
    /// </summary>
    private void btnToolRepairAll_Click(object sender, EventArgs e)
    {
      if (new Message_Box(Global.ProductConfig.ResourceString).Show(
            Resources.ANALYSIS_REPAIRALL_MESSAGE,
            Resources.ANALYSIS_REPAIRALL_TITLE,
            MessageBoxButtons.YesNo) == DialogResult.Yes)
        repairAll();
    }

    /// <summary>
    /// Writes the total duration and a blank line first, then the tree; cancelling the dialog
    /// writes nothing.
    /// </summary>
    private void btnToolExport_Click(object sender, EventArgs e)
    {
      var saveFileDialog = new SaveFileDialog();

      saveFileDialog.Title = Resources.Export_Title;
      saveFileDialog.Filter = Resources.Export_Filter;

      if (saveFileDialog.ShowDialog() != DialogResult.Cancel)
      {
        using (var view = new IExportView(saveFileDialog.FileName))
        {
          view.CreateText("Total Duration: " + TotalExecutionDuration.TotalSeconds + " seconds");
          view.CreateText();
          Export(tasksTreeView.Nodes, view);
        }
      }
    }

    /// <summary>
    /// Always renders the selected task. When idle, Group tasks get Analyze and Repair disabled,
    /// and other tasks get Analyze on and Repair following CanRepair of their result.
    /// </summary>
    private void tasksTreeView_AfterSelect(object sender, TreeViewEventArgs e)
    {
      Task CurrentTask = null;
      

      if (e.Node != null)
      {
        _currentNode = e.Node;
        CurrentTask = _currentNode.Tag as Task;
        UpdateTaskView(CurrentTask);
        if (!_isExecuting)
        {   
          if (_currentNode == null || CurrentTask.GetType() == typeof(Tasks.Group))
          {//Group Task
            btnToolAnalyze.Enabled = false;
            btnToolRepair.Enabled = false;
            return;
          }
          else
          {
            if (CurrentTask.Result == null)
              btnToolRepair.Enabled = false;
            else
              btnToolRepair.Enabled = CurrentTask.Result.CanRepair;
            btnToolAnalyze.Enabled = true;
          }
        }
      }
    }
    #endregion

    private void ConfigCheck_GotFocus(object sender, EventArgs e)
    {
      Refresh();
    }

    #region Execution functions

    /// <summary>
    /// Resets every icon to "unrun", then runs ValidateAndRepairAll for each task through the
    /// shared controller.
    /// </summary>
    private void repairAll()
    {
      try
      {
        SetAllNodesBlank(null);
        _execution.ExecuteAction = t => t.ValidateAndRepairAll();
        BeginExecute();
      }
      catch (ObjectDisposedException)
      {
      }
      catch (Exception ex)
      {
        SetButtonState(true);
        new Message_Box(Instances.SC_Product.ResourceString).Show(ex.Message);
      }
    }

    /// <summary>
    /// The node shows "running" straight away, before the controller reports TaskStarted.
    /// </summary>
    private void repairSingle(TreeNode CurrentNode)
    {

      if (CurrentNode != null)
      {
        CurrentNode.ImageKey = @"running";
        CurrentNode.SelectedImageKey = CurrentNode.ImageKey;
        if (CurrentNode.Tag is Task)
        {
          var currentTask = CurrentNode.Tag as Task;
          if (currentTask != null)
          {
            Execution execution = _execution;
            try
            {
              execution.ExecuteAction = t => t.Repair();
              execution.SelectedTask = currentTask;
              BeginSingleExecute();
            }
            catch (ObjectDisposedException)
            {
            }
            catch (Exception ex)
            {
              SetButtonState(true);
              new Message_Box(Instances.SC_Product.ResourceString).Show(ex.Message);
            }
          }
        }
      }
    }

    /// <summary>
    /// After a full run, looks for the first mapped node whose lower-cased title contains a fixed
    /// phrase and re-validates it. If none matches, the new detached node has no Task tag, so
    /// validateSingle only changes that node's icon.
    /// </summary>
    private void validateConnectedTask()
    {
      var connectedNode = new TreeNode();
      foreach (TreeNode node in _taskTreeNodeMapping.Values)
      {
        if (node.Text.ToLower().Contains("k2 belbera server running"))
        {
          connectedNode = node;
          break;
        }
      }
      if (connectedNode != null)
        validateSingle(connectedNode);
    }

    /// <summary>
    /// Sets the Validate action on the shared controller and runs it for this task alone.
    /// </summary>
    private void validateSingle(Task CurrentTask)
    {
      if (CurrentTask != null)
      {
        Execution execution = _execution;
        try
        {
          execution.ExecuteAction = t => t.Validate();
          execution.SelectedTask = CurrentTask;
          BeginSingleExecute();
        }
        catch (ObjectDisposedException)
        {
        }
        catch (Exception ex)
        {
          SetButtonState(true);
          new Message_Box(Instances.SC_Product.ResourceString).Show(ex.Message);
        }
      }
    }

    /// <summary>
    /// Marks the node running and validates its task only when CheckDependancySuccess passes;
    /// otherwise a NoResultResult is constructed for the task, the view refreshes if the node is
    /// selected, and buttons are re-enabled.
    /// </summary>
    private void validateSingle(TreeNode CurrentNode)
    {
      Task CurrentTask = null;

      if (CurrentNode != null)
      {
        CurrentNode.ImageKey = @"running";
        CurrentNode.SelectedImageKey = CurrentNode.ImageKey;
        if (CurrentNode.Tag is Task)
          CurrentTask = CurrentNode.Tag as Task;
        if (CurrentTask != null)
        {
          if (CheckDependancySuccess(CurrentTask))
          {
            validateSingle(CurrentTask);
          }
          else
          {
            new NoResultResult(CurrentTask, true);
            if (CurrentNode == _currentNode)
              UpdateTaskView(CurrentTask);
            SetButtonState(true);
          }
        }
      }
    }

    /// <summary>
    /// Records the start time that TotalExecutionDuration and the export use, then resets every
    /// icon before validating all tasks.
    /// </summary>
    private void validateAll()
    {
            _execStartTime = DateTime.Now;
      SetAllNodesBlank(null);
      try
      {
        _execution.ExecuteAction = t => t.Validate();
        BeginExecute();
      }
      catch (ObjectDisposedException)
      {
      }
      catch (Exception ex)
      {
        SetButtonState(true);
        new Message_Box(Instances.SC_Product.ResourceString).Show(ex.Message);
      }
    }

        private DateTime _execStartTime;
        private DateTime _execEndTime;

    /// <summary>
    /// Fails when the task lists its parent's identifier and the parent has no result or an
    /// unsuccessful one. For a child-dependant task with children, every child must have a
    /// successful result; e.g. children success and failure give false. A task that is not
    /// child-dependant passes once the parent check passes.
    /// </summary>
    private bool CheckDependancySuccess(Task CurrentTask)
    {
      bool childrenPassed = true;

      // Parent dependencies
      TreeNode currentNode = _taskTreeNodeMapping[CurrentTask];
      TreeNode ParentNode = null;
      Task ParentTask = null;
      if (currentNode.Parent != null)
      {
        ParentNode = currentNode.Parent;
        if (ParentNode.Tag is Task)
          ParentTask = ParentNode.Tag as Task;
        if (ParentTask != null && CurrentTask.Dependencies.Contains(ParentTask.Identifier))
        {
          if (ParentTask.Result == null || ParentTask.Result.IsSuccess == false)
          {
            new NoResultResult(CurrentTask, true);
            if (currentNode == _currentNode)
              UpdateTaskView(CurrentTask);
            return false;
          }
        }
      }

      // Child dependencies
      if (CurrentTask.IsChildDependant == true && currentNode.Nodes.Count > 0)
      {
        foreach (object subNode in currentNode.Nodes)
        {
          var task = ((TreeNode)subNode).Tag as Task;
          if (task.Result == null)
            childrenPassed = false;
          else if (task.Result.IsSuccess == true)
            childrenPassed = childrenPassed;
          else
            childrenPassed = false;
        }
      }
      UpdateTreeIcons();
      return childrenPassed;
    }

    #endregion

    #region Tree node icons

    /// <summary>
    /// Starts each root at "success" and folds in all descendants, rewriting internal node icons on
    /// the way and collapsing fully successful roots.
    /// </summary>
    private void UpdateTreeIcons(bool ignoreRunning = false, bool ignoreUnrun = false)
    {
      foreach (TreeNode node in tasksTreeView.Nodes)
      {
        string nodeWorst = GetWorstSubNode(node, @"success", ignoreRunning, ignoreUnrun);
        node.ImageKey = nodeWorst;
        node.SelectedImageKey = nodeWorst;
        if (nodeWorst == @"success")
        {
          node.Collapse();
        }
      }
    }

    /// <summary>
    /// A null argument resets every root and its descendants; any other node resets just its own
    /// subtree.
    /// </summary>
    private void SetAllNodesBlank(TreeNode node = null)
    {
      if (node != null)
      {
        node.ImageKey = @"unrun";
        node.SelectedImageKey = @"unrun";
        foreach (TreeNode subNode in node.Nodes)
        {
          SetAllNodesBlank(subNode);
        }
      }
      else
      {
        foreach (TreeNode subNode in tasksTreeView.Nodes)
        {
          SetAllNodesBlank(subNode);
        }
      }
    }

    /// <summary>
    /// Leaf children are folded into currentWorst through IsWorse. A child with children is first
    /// resolved recursively from its own key and has its icon rewritten. If that child shows
    /// "running" but its subtree has settled, it is resolved again ignoring running and unrun so
    /// finished children decide; if the subtree is still unrun, it stays "running". A node with no
    /// children folds its own key without the ignore flags.
    /// </summary>
    public string GetWorstSubNode(TreeNode parent, string currentWorst, bool ignoreRunning = false,
                                  bool ignoreUnrun = false)
    {
      if (parent.Nodes.Count > 0)
      {
        foreach (TreeNode node in parent.Nodes)
        {
          if (node.Nodes.Count > 0)
          {
            string treeWorst = node.ImageKey;
            treeWorst = GetWorstSubNode(node, treeWorst, ignoreRunning, ignoreUnrun);
            if (node.ImageKey == @"running" &&
                treeWorst != @"running" &&
                treeWorst != @"unrun")
              treeWorst = GetWorstSubNode(node, treeWorst, true, true);
            else if (node.ImageKey == @"running" && treeWorst == @"unrun")
              treeWorst = @"running";
            node.ImageKey = treeWorst;
            node.SelectedImageKey = treeWorst;
            if (treeWorst == @"success")
            {
              node.Collapse();
            }
            currentWorst = IsWorse(treeWorst, currentWorst, ignoreRunning, ignoreUnrun);
          }
          else
          {
            currentWorst = IsWorse(node.ImageKey, currentWorst, ignoreRunning, ignoreUnrun);
          }
        }
      }
      else
      {
        currentWorst = IsWorse(parent.ImageKey, currentWorst);
      }
      return currentWorst;
    }

    /// <summary>
    /// Running and unrun replace the current value unless ignored. Failure replaces anything except
    /// unrun, and warning replaces anything except failure and unrun. Success and info never change
    /// it; e.g. ("warning","success") gives "warning", ("failure","unrun") gives "unrun" and
    /// ("success","failure") gives "failure".
    /// </summary>
    private string IsWorse(string result, string currentResult, bool ignoreRunning = false, bool ignoreUnrun = false)
    {
      switch (result)
      {
        case @"running":
          if (!ignoreRunning)
            currentResult = @"running";
          break;
        case @"unrun":
          if (!ignoreUnrun)
            currentResult = @"unrun";
          break;
        case @"failure":
          if (currentResult != @"unrun")
            currentResult = @"failure";
          break;
        case @"warning":
          if (currentResult != @"failure" && currentResult != @"unrun")
            currentResult = @"warning";
          break;
      }
      return currentResult;
    }

    /// <summary>
    /// Precedence is information, then warning, then success, with a null or unsuccessful result
    /// shown as failure. Afterwards the node and every ancestor are expanded so the result is
    /// visible.
    /// </summary>
    private void SetTaskResultIcon(Task task, TreeNode node)
    {
      if (task.Result == null)
      {
        node.ImageKey = @"failure";
        node.SelectedImageKey = @"failure";
      }
      else if (task.Result.IsInformation == true)
      {
        node.ImageKey = @"info";
        node.SelectedImageKey = @"info";
      }
      else if (task.Result.IsWarning == true)
      {
        node.ImageKey = @"warning";
        node.SelectedImageKey = @"warning";
      }
      else if (task.Result.IsSuccess == true)
      {
        node.ImageKey = @"success";
        node.SelectedImageKey = @"success";
      }
      else
      {
        node.ImageKey = @"failure";
        node.SelectedImageKey = @"failure";
      }
      while (node != null)
      {
        node.Expand();
        node = node.Parent;
      }
    }

        #endregion

        private void btnToolAnalyseAll_Click(object sender, EventArgs e)
        {
            validateAll();
        }

        private void btnInfo_Click(object sender, EventArgs e)
        {
            showHelp();
        }
        private void showHelp()
        {
            Global.ShowHelp(this, HelpIndex, HelpTopic);
        }

        /// <summary>
        /// label1 shows the close image, so clicking it hides the form just like Close.
        /// </summary>
        private void label1_Click(object sender, EventArgs e)
        {
            btnClose_Click(sender, e);
        }

        /// <summary>
        /// Also wired to MouseEnter, so the dark image appears as soon as the cursor enters the
        /// info icon.
        /// </summary>
        private void pictureBox1_MouseHover(object sender, EventArgs e)
        {
            btnInfo.Image = Resources.Info32Dark_2;
            btnInfo.SizeMode = PictureBoxSizeMode.Normal;
        }

        private void pictureBox1_MouseLeave(object sender, EventArgs e)
        {
            btnInfo.Image = Resources.Info32_2;
            
        }

        /// <summary>
        /// Tells the loading screen to finish once this window becomes active.
        /// </summary>
        private void ConfigCheck_Activated(object sender, EventArgs e)
        {
            Program.LoadingScreen.DoneLoading = true;
        }

        #endregion

        private void lblTitle_Click(object sender, EventArgs e)
        {

        }

    #region Windows Form Designer generated code

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// The image list keys set here must match the icon strings used throughout the class.
    /// btnCancel's click is wired to btnNext_Click, so Cancel also hides the form.
    /// </summary>
    private void InitializeComponent()
    {
      components = new Container();
      ComponentResourceManager resources = new ComponentResourceManager(typeof(SPConfigCheck));
      mainSplitContainer = new SplitContainer();
      tasksTreeView = new toolTipLessTreeView();
      tasksImageList = new ImageList(components);
      contentPanel = new Panel();
      lblCancel = new Label();
      lblVersion = new Label();
      lblTitle = new Label();
      lblHeading = new Label();
      _toolTip = new ToolTip(components);
      panelButtons = new Panel();
      toolStrip1 = new ToolStrip();
      btnToolAnalyseAll = new ToolStripButton();
      btnToolAnalyze = new ToolStripButton();
      btnToolRepairAll = new ToolStripButton();
      btnToolRepair = new ToolStripButton();
      btnToolExport = new ToolStripButton();
      lblWhite = new Label();
      pnl_header = new Panel();
      label1 = new Label();
      lblMove = new Label();
      pnl_footer = new Panel();
      panel1 = new Panel();
      btnClose = new SC_Button.SC_Button();
      btnInfo = new PictureBox();
      btnNext = new SC_Button.SC_Button();
      btnCancel = new SC_Button.SC_Button();
      btnBack = new SC_Button.SC_Button();
      pnl_HeaderStripe = new Panel();
      ((ISupportInitialize)(mainSplitContainer)).BeginInit();
      mainSplitContainer.Panel1.SuspendLayout();
      mainSplitContainer.Panel2.SuspendLayout();
      mainSplitContainer.SuspendLayout();
      panelButtons.SuspendLayout();
      toolStrip1.SuspendLayout();
      pnl_header.SuspendLayout();
      pnl_footer.SuspendLayout();
      ((ISupportInitialize)(btnInfo)).BeginInit();
      SuspendLayout();
      // 
      // mainSplitContainer
      // 
      mainSplitContainer.BackColor = Color.FromArgb(249, 250, 248);
      resources.ApplyResources(mainSplitContainer, "mainSplitContainer");
      mainSplitContainer.Name = "mainSplitContainer";
      mainSplitContainer.Panel1.Controls.Add(tasksTreeView);
      mainSplitContainer.Panel2.Controls.Add(contentPanel);
      // 
      // tasksTreeView
      // 
      tasksTreeView.BackColor = Color.FromArgb(249, 250, 248);
      tasksTreeView.BorderStyle = BorderStyle.FixedSingle;
      resources.ApplyResources(tasksTreeView, "tasksTreeView");
      tasksTreeView.ForeColor = Color.FromArgb(51, 63, 76);
      tasksTreeView.ImageList = tasksImageList;
      tasksTreeView.ItemHeight = 19;
      tasksTreeView.Name = "tasksTreeView";
      tasksTreeView.AfterSelect += new TreeViewEventHandler(tasksTreeView_AfterSelect);
      // 
      // tasksImageList
      // 
      tasksImageList.ImageStream = (ImageListStreamer)resources.GetObject("tasksImageList.ImageStream");
      tasksImageList.TransparentColor = Color.Transparent;
      tasksImageList.Images.SetKeyName(0, "running");
      tasksImageList.Images.SetKeyName(1, "warning");
      tasksImageList.Images.SetKeyName(2, "success");
      tasksImageList.Images.SetKeyName(3, "failure");
      tasksImageList.Images.SetKeyName(4, "info");
      tasksImageList.Images.SetKeyName(5, "unrun");
      // 
      // contentPanel
      // 
      contentPanel.BackColor = Color.FromArgb(249, 250, 248);
      resources.ApplyResources(contentPanel, "contentPanel");
      contentPanel.BorderStyle = BorderStyle.FixedSingle;
      contentPanel.CausesValidation = false;
      contentPanel.ForeColor = Color.FromArgb(51, 63, 76);
      contentPanel.Name = "contentPanel";
      // 
      // lblCancel
      // 
      resources.ApplyResources(lblCancel, "lblCancel");
      lblCancel.BackColor = Color.Transparent;
      lblCancel.Cursor = Cursors.Hand;
      lblCancel.Name = "lblCancel";
      lblCancel.Click += new EventHandler(lblCancel_Click);
      lblCancel.MouseEnter += new EventHandler(lblCancel_MouseEnter);
      lblCancel.MouseLeave += new EventHandler(lblCancel_MouseLeave);
      // 
      // lblVersion
      // 
      lblVersion.BackColor = Color.Transparent;
      resources.ApplyResources(lblVersion, "lblVersion");
      lblVersion.ForeColor = Color.FromArgb(51, 63, 76);
      lblVersion.Name = "lblVersion";
      // 
      // lblTitle
      // 
      resources.ApplyResources(lblTitle, "lblTitle");
      lblTitle.BackColor = Color.Transparent;
      lblTitle.ForeColor = Color.FromArgb(51, 63, 76);
      lblTitle.Name = "lblTitle";
      lblTitle.Click += new EventHandler(lblTitle_Click);
      lblTitle.MouseDown += new MouseEventHandler(lblTitle_MouseDown);
      lblTitle.MouseMove += new MouseEventHandler(lblTitle_MouseMove);
      lblTitle.MouseUp += new MouseEventHandler(lblTitle_MouseUp);
      // 
      // lblHeading
      // 
      resources.ApplyResources(lblHeading, "lblHeading");
      lblHeading.BackColor = Color.Transparent;
      lblHeading.ForeColor = Color.FromArgb(0, 106, 113);
      lblHeading.Name = "lblHeading";
      // 
      // panelButtons
      // 
      panelButtons.BackColor = Color.FromArgb(232, 239, 229);
      resources.ApplyResources(panelButtons, "panelButtons");
      panelButtons.BorderStyle = BorderStyle.FixedSingle;
      panelButtons.Controls.Add(toolStrip1);
      panelButtons.Name = "panelButtons";
      // 
      // toolStrip1
      // 
      toolStrip1.BackColor = Color.FromArgb(232, 239, 229);
      resources.ApplyResources(toolStrip1, "toolStrip1");
      toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
      toolStrip1.Items.AddRange(new ToolStripItem[] {
        btnToolAnalyseAll,
        btnToolAnalyze,
        btnToolRepairAll,
        btnToolRepair,
        btnToolExport});
      toolStrip1.LayoutStyle = ToolStripLayoutStyle.HorizontalStackWithOverflow;
      toolStrip1.Name = "toolStrip1";
      toolStrip1.Stretch = true;
      toolStrip1.TabStop = true;
      // 
      // btnToolAnalyseAll
      // 
      btnToolAnalyseAll.ForeColor = Color.FromArgb(51, 63, 76);
      btnToolAnalyseAll.Image = Resources.Analyze161;
      resources.ApplyResources(btnToolAnalyseAll, "btnToolAnalyseAll");
      btnToolAnalyseAll.Margin = new Padding(2, 2, 0, 2);
      btnToolAnalyseAll.Name = "btnToolAnalyseAll";
      btnToolAnalyseAll.Padding = new Padding(6, 2, 0, 0);
      btnToolAnalyseAll.Click += new EventHandler(btnToolAnalyseAll_Click);
      // 
      // btnToolAnalyze
      // 
      resources.ApplyResources(btnToolAnalyze, "btnToolAnalyze");
      btnToolAnalyze.ForeColor = Color.FromArgb(51, 63, 76);
      btnToolAnalyze.Image = Resources.Analyze161;
      btnToolAnalyze.Margin = new Padding(2, 2, 0, 2);
      btnToolAnalyze.Name = "btnToolAnalyze";
      btnToolAnalyze.Padding = new Padding(6, 2, 0, 0);
      btnToolAnalyze.Click += new EventHandler(btnToolAnalyze_Click);
      // 
      // btnToolRepairAll
      // 
      resources.ApplyResources(btnToolRepairAll, "btnToolRepairAll");
      btnToolRepairAll.ForeColor = Color.FromArgb(51, 63, 76);
      btnToolRepairAll.Image = Resources.RepairAll161;
      btnToolRepairAll.Margin = new Padding(2, 2, 0, 2);
      btnToolRepairAll.Name = "btnToolRepairAll";
      btnToolRepairAll.Padding = new Padding(6, 2, 0, 0);
      btnToolRepairAll.Click += new EventHandler(btnToolRepairAll_Click);
      // 
      // btnToolRepair
      // 
      resources.ApplyResources(btnToolRepair, "btnToolRepair");
      btnToolRepair.ForeColor = Color.FromArgb(51, 63, 76);
      btnToolRepair.Image = Resources.Repair161;
      btnToolRepair.Margin = new Padding(2, 2, 0, 2);
      btnToolRepair.Name = "btnToolRepair";
      btnToolRepair.Padding = new Padding(6, 2, 0, 0);
      btnToolRepair.Click += new EventHandler(btnToolRepair_Click);
      // 
      // btnToolExport
      // 
      btnToolExport.ForeColor = Color.FromArgb(51, 63, 76);
      btnToolExport.Image = Resources.Export162;
      resources.ApplyResources(btnToolExport, "btnToolExport");
      btnToolExport.Margin = new Padding(2, 2, 0, 2);
      btnToolExport.Name = "btnToolExport";
      btnToolExport.Padding = new Padding(6, 2, 0, 0);
      btnToolExport.Click += new EventHandler(btnToolExport_Click);
      // 
      // lblWhite
      // 
      lblWhite.BackColor = Color.FromArgb(249, 250, 248);
      lblWhite.CausesValidation = false;
      resources.ApplyResources(lblWhite, "lblWhite");
      lblWhite.Name = "lblWhite";
      lblWhite.UseMnemonic = false;
      // 
      // pnl_header
      // 
      pnl_header.BackColor = Color.FromArgb(232, 239, 229);
      pnl_header.Controls.Add(label1);
      pnl_header.Controls.Add(lblVersion);
      pnl_header.Controls.Add(lblMove);
      pnl_header.Controls.Add(lblTitle);
      resources.ApplyResources(pnl_header, "pnl_header");
      pnl_header.Name = "pnl_header";
      pnl_header.MouseDown += new MouseEventHandler(lblMove_MouseDown);
      pnl_header.MouseMove += new MouseEventHandler(lblMove_MouseMove);
      pnl_header.MouseUp += new MouseEventHandler(lblMove_MouseUp);
      // 
      // label1
      // 
      resources.ApplyResources(label1, "label1");
      label1.BackColor = Color.Transparent;
      label1.Cursor = Cursors.Hand;
      label1.Image = Resources.CloseBTN;
      label1.Name = "label1";
      label1.Click += new EventHandler(label1_Click);
      // 
      // lblMove
      // 
      resources.ApplyResources(lblMove, "lblMove");
      lblMove.BackColor = Color.Transparent;
      lblMove.ForeColor = Color.FromArgb(51, 63, 76);
      lblMove.Name = "lblMove";
      lblMove.MouseDown += new MouseEventHandler(lblMove_MouseDown);
      lblMove.MouseMove += new MouseEventHandler(lblMove_MouseMove);
      lblMove.MouseUp += new MouseEventHandler(lblMove_MouseUp);
      // 
      // pnl_footer
      // 
      pnl_footer.BackColor = Color.FromArgb(232, 239, 229);
      pnl_footer.Controls.Add(panel1);
      pnl_footer.Controls.Add(btnClose);
      pnl_footer.Controls.Add(btnInfo);
      pnl_footer.Controls.Add(btnNext);
      pnl_footer.Controls.Add(btnCancel);
      pnl_footer.Controls.Add(btnBack);
      resources.ApplyResources(pnl_footer, "pnl_footer");
      pnl_footer.Name = "pnl_footer";
      // 
      // panel1
      // 
      panel1.BackColor = Color.FromArgb(108, 125, 142);
      resources.ApplyResources(panel1, "panel1");
      panel1.Name = "panel1";
      // 
      // btnClose
      // 
      btnClose.BackColor = Color.White;
      resources.ApplyResources(btnClose, "btnClose");
      btnClose.ButtonBorderMask = null;
      btnClose.ButtonDownBottomColour = Color.FromArgb(206, 231, 247);
      btnClose.ButtonDownTopColour = Color.FromArgb(206, 231, 247);
      btnClose.ButtonFocusImage = (Image)resources.GetObject("btnClose.ButtonFocusImage");
      btnClose.ButtonImage = null;
      btnClose.ButtonImageAlign = ContentAlignment.MiddleLeft;
      btnClose.ButtonPressedBottomColour = Color.FromArgb(232, 239, 229);
      btnClose.ButtonPressedTopColour = Color.FromArgb(232, 239, 229);
      btnClose.ButtonUpBottomColour = Color.White;
      btnClose.ButtonUpTopColour = Color.White;
      btnClose.cursor = Cursors.Hand;
      btnClose.Cursor = Cursors.Hand;
      btnClose.DialogResult = DialogResult.Cancel;
      btnClose.disabledFontForeColor = Color.Gray;
      btnClose.enabled = true;
      btnClose.enabledFontForeColor = Color.FromArgb(51, 63, 76);
      btnClose.ForeColor = Color.FromArgb(51, 63, 76);
      btnClose.HasBorder = true;
      btnClose.imagePadding = new Padding(0);
      btnClose.Name = "btnClose";
      btnClose.text = "";
      btnClose.SC_Button_Clicked += new SC_Button.SC_Button.SC_Button_ClickEventr(btnClose_Click);
      // 
      // btnInfo
      // 
      resources.ApplyResources(btnInfo, "btnInfo");
      btnInfo.Name = "btnInfo";
      btnInfo.TabStop = false;
      btnInfo.Click += new EventHandler(btnInfo_Click);
      btnInfo.MouseEnter += new EventHandler(pictureBox1_MouseHover);
      btnInfo.MouseLeave += new EventHandler(pictureBox1_MouseLeave);
      btnInfo.MouseHover += new EventHandler(pictureBox1_MouseHover);
      // 
      // btnNext
      // 
      btnNext.BackColor = Color.White;
      resources.ApplyResources(btnNext, "btnNext");
      btnNext.ButtonBorderMask = null;
      btnNext.ButtonDownBottomColour = Color.FromArgb(206, 231, 247);
      btnNext.ButtonDownTopColour = Color.FromArgb(206, 231, 247);
      btnNext.ButtonFocusImage = (Image)resources.GetObject("btnNext.ButtonFocusImage");
      btnNext.ButtonImage = null;
      btnNext.ButtonImageAlign = ContentAlignment.MiddleLeft;
      btnNext.ButtonPressedBottomColour = Color.FromArgb(232, 239, 229);
      btnNext.ButtonPressedTopColour = Color.FromArgb(232, 239, 229);
      btnNext.ButtonUpBottomColour = Color.White;
      btnNext.ButtonUpTopColour = Color.White;
      btnNext.cursor = Cursors.Hand;
      btnNext.Cursor = Cursors.Hand;
      btnNext.DialogResult = DialogResult.None;
      btnNext.disabledFontForeColor = Color.Gray;
      btnNext.enabled = true;
      btnNext.enabledFontForeColor = Color.FromArgb(51, 63, 76);
      btnNext.ForeColor = Color.FromArgb(51, 63, 76);
      btnNext.HasBorder = true;
      btnNext.imagePadding = new Padding(0);
      btnNext.Name = "btnNext";
      btnNext.text = "";
      btnNext.SC_Button_Clicked += new SC_Button.SC_Button.SC_Button_ClickEventr(btnNext_Click);
      // 
      // btnCancel
      // 
      btnCancel.BackColor = Color.White;
      resources.ApplyResources(btnCancel, "btnCancel");
      btnCancel.ButtonBorderMask = null;
      btnCancel.ButtonDownBottomColour = Color.FromArgb(206, 231, 247);
      btnCancel.ButtonDownTopColour = Color.FromArgb(206, 231, 247);
      btnCancel.ButtonFocusImage = (Image)resources.GetObject("btnCancel.ButtonFocusImage");
      btnCancel.ButtonImage = null;
      btnCancel.ButtonImageAlign = ContentAlignment.MiddleLeft;
      btnCancel.ButtonPressedBottomColour = Color.FromArgb(232, 239, 229);
      btnCancel.ButtonPressedTopColour = Color.FromArgb(232, 239, 229);
      btnCancel.ButtonUpBottomColour = Color.White;
      btnCancel.ButtonUpTopColour = Color.White;
      btnCancel.cursor = Cursors.Hand;
      btnCancel.Cursor = Cursors.Hand;
      btnCancel.DialogResult = DialogResult.Cancel;
      btnCancel.disabledFontForeColor = Color.Gray;
      btnCancel.enabled = true;
      btnCancel.enabledFontForeColor = Color.FromArgb(51, 63, 76);
      btnCancel.ForeColor = Color.FromArgb(51, 63, 76);
      btnCancel.HasBorder = true;
      btnCancel.imagePadding = new Padding(0);
      btnCancel.Name = "btnCancel";
      btnCancel.text = "";
      btnCancel.SC_Button_Clicked += new SC_Button.SC_Button.SC_Button_ClickEventr(btnNext_Click);
      // 
      // btnBack
      // 
      btnBack.BackColor = Color.White;
      btnBack.ButtonBorderMask = null;
      btnBack.ButtonDownBottomColour = Color.FromArgb(206, 231, 247);
      btnBack.ButtonDownTopColour = Color.FromArgb(206, 231, 247);
      btnBack.ButtonFocusImage = (Image)resources.GetObject("btnBack.ButtonFocusImage");
      btnBack.ButtonImage = null;
      btnBack.ButtonImageAlign = ContentAlignment.MiddleLeft;
      btnBack.ButtonPressedBottomColour = Color.FromArgb(232, 239, 229);
      btnBack.ButtonPressedTopColour = Color.FromArgb(232, 239, 229);
      btnBack.ButtonUpBottomColour = Color.White;
      btnBack.ButtonUpTopColour = Color.White;
      btnBack.cursor = Cursors.Hand;
      btnBack.Cursor = Cursors.Hand;
      btnBack.DialogResult = DialogResult.None;
      btnBack.disabledFontForeColor = Color.Gray;
      btnBack.enabled = true;
      btnBack.enabledFontForeColor = Color.FromArgb(51, 63, 76);
      resources.ApplyResources(btnBack, "btnBack");
      btnBack.ForeColor = Color.FromArgb(51, 63, 76);
      btnBack.HasBorder = true;
      btnBack.imagePadding = new Padding(0);
      btnBack.Name = "btnBack";
      btnBack.text = "";
      // 
      // pnl_HeaderStripe
      // 
      pnl_HeaderStripe.BackColor = Color.FromArgb(108, 125, 142);
      resources.ApplyResources(pnl_HeaderStripe, "pnl_HeaderStripe");
      pnl_HeaderStripe.Name = "pnl_HeaderStripe";
      // 
      // SPConfigCheck
      // 
      AutoScaleMode = AutoScaleMode.None;
      BackColor = Color.FromArgb(249, 250, 248);
      resources.ApplyResources(this, "$this");
      ControlBox = false;
      Controls.Add(pnl_HeaderStripe);
      Controls.Add(pnl_footer);
      Controls.Add(pnl_header);
      Controls.Add(mainSplitContainer);
      Controls.Add(panelButtons);
      Controls.Add(lblHeading);
      Controls.Add(lblCancel);
      Controls.Add(lblWhite);
      FormBorderStyle = FormBorderStyle.SizableToolWindow;
      Name = "SPConfigCheck";
      SizeGripStyle = SizeGripStyle.Hide;
      Activated += new EventHandler(ConfigCheck_Activated);
      Load += new EventHandler(MainFormLoad);
      GotFocus += new EventHandler(ConfigCheck_GotFocus);
      mainSplitContainer.Panel1.ResumeLayout(false);
      mainSplitContainer.Panel2.ResumeLayout(false);
      ((ISupportInitialize)(mainSplitContainer)).EndInit();
      mainSplitContainer.ResumeLayout(false);
      panelButtons.ResumeLayout(false);
      panelButtons.PerformLayout();
      toolStrip1.ResumeLayout(false);
      toolStrip1.PerformLayout();
      pnl_header.ResumeLayout(false);
      pnl_header.PerformLayout();
      pnl_footer.ResumeLayout(false);
      ((ISupportInitialize)(btnInfo)).EndInit();
      ResumeLayout(false);
      PerformLayout();
    }

    #endregion
  }
}
