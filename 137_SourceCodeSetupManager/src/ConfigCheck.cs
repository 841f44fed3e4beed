/*
 * Runs the analysis window: it loads a tree of configuration-check tasks, runs them through an
 * Execution object, and shows each result as a status icon plus a detail view. Load creates the
 * Execution in LoadResources. OnShown, which follows Load, then checks for administrator rights
 * and starts an asynchronous TaskLoader that is given that Execution. The loader and the Execution
 * report back through the ITaskView callbacks, which may arrive off the UI thread and are
 * re-posted with BeginInvoke. _taskTreeNodeMapping ties each Task to its TreeNode, and the node
 * image keys ("unrun", "running", "success", "warning", "failure", "info") serve as status state
 * that GetWorstSubNode and IsWorse fold up the tree. SetButtonState keeps the busy flag and button
 * availability in step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Security.Principal;
using System.Drawing;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Configuration;
using SourceCode.Install.Common;
using SourceCode.Install.Common.Classes;
using SourceCode.Install.SQL;
using SourceCode.Install.VariableStore;
using SourceCode.Install.Windows;
using SourceCode.Install.Licensing;
using SourceCode.Configuration.Authoring;
using SourceCode.SharePoint2013.Common;
using SourceCode.Configuration.Checklist;
using SourceCode.Configuration.Checklist.Controller;
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.Storage;
using SourceCode.Configuration.Checklist.View;

namespace SourceCode.SetupManager
{
	/// <summary>
	/// Borderless, resizable form that acts as the ITaskView for the task loader and the Execution.
	/// </summary>
	public class ConfigCheck : Form, ITaskView
	{
		public static Form fParent = new Form();
		/// <summary>
		/// Signature used to re-post task callbacks onto the UI thread through BeginInvoke.
		/// </summary>
		private delegate void TaskDelegate(Task task);
		private delegate void startDeligate(Form fCurrentForm, bool bShowWheel);
		private delegate void stopDeligate();
		/// <summary>
		/// Task whose result fills contentPanel. UpdateTaskView sets it, TaskUpdated refreshes the
		/// view only for it, and SetButtonState reads its result to decide whether Repair is
		/// available.
		/// </summary>
		private Task _currentTask = null;
		/// <summary>
		/// Last node selected in the tree, set only in tasksTreeView_AfterSelect. Analyze and
		/// Repair act on this node.
		/// </summary>
		private TreeNode _currentNode = null;
		/// <summary>
		/// Filled by CreateTreeNode. Dictionary.Add throws if the same task is added twice, and the
		/// indexer lookups elsewhere throw for a task that was never added.
		/// </summary>
		private Dictionary<Task, TreeNode> _taskTreeNodeMapping = new Dictionary<Task, TreeNode>();
		private TaskLoader _loader;
		private Execution _execution;
		/// <summary>
		/// True in standalone tool mode, and mirrors Instances.ToolOnly. It selects the close-only
		/// button layout and skips the automatic validation after load.
		/// </summary>
		public bool bTool;

		//for moving the form around
		private bool _mouseDown;
		/// <summary>
		/// Offset from the form's top-left corner to the cursor at mouse-down, in screen
		/// coordinates, so the grab point stays under the cursor while dragging.
		/// </summary>
		private int _xOffset;
		private int _yOffset;

		private bool _isExecuting = false;

		private string HelpIndex = string.Empty;
		private string HelpTopic = string.Empty;
		/// <summary>
		/// Only validateAll sets the start time, while both Completed and SingleCompleted set the
		/// end time. For example, a full run started at 10.0 s, followed by a single run that ends
		/// at 25.0 s, gives a duration of 15 s.
		/// </summary>
		private DateTime _execStartTime;
		private DateTime _execEndTime;

		public TimeSpan TotalExecutionDuration
		{
			get { return _execEndTime - _execStartTime; }
		}

		/// <summary>
		/// A Windows Forms timer, so TimerTick runs on the UI thread.
		/// </summary>
		private Timer timer = new Timer();

		public ConfigCheck(bool toolOnly = false)
		{
			InitializeComponent();
			// The handler is attached before the first UpdateImageList so that later theme changes
			// rebuild the icons again.
			SystemColorsChanged += ConfigCheck_SystemColorsChanged;
			UpdateImageList();

			string filePath = Global.GetString("HELP");

			// If the configured help value is not an existing path, it is retried as a file name
			// under the install directory's Help folder. When neither path exists, the info button
			// is hidden.
			if (!File.Exists(filePath))
			{
				filePath = Global.GetString("HELP");
				filePath = Path.Combine(Global.ProductConfig.InstallDir, "Help\\" + filePath);
			}
			if (!File.Exists(filePath))
			{
				btnInfo.Visible = false;
			}

			Text = Global.ProductConfig.Name + " " + Global.GetString("ANALYSIS_TOOL");
			// When the Themes service is not running on this machine, the footer is moved to a
			// fixed position.
			if (!Services.IsServiceRunning(Environment.MachineName, "Themes"))
			{
				pnl_footer.Location = new Point(-20, 429);
			}
			// One assignment sets both the process-wide Instances.ToolOnly flag and this form's
			// copy.
			bTool = Instances.ToolOnly = toolOnly;
		}

		protected override CreateParams CreateParams
		{
			get
			{
				// Removing the caption while keeping the sizing border leaves a resizable window
				// with no title bar. The header panel and the title labels handle dragging
				// instead.
				CreateParams cp = base.CreateParams;
				// clear WS_CAPTION, add WS_SIZEBOX
				cp.Style &= ~0x00C00000;
				cp.Style |= 0x00040000;
				return cp;
			}
		}

		private void ConfigCheck_SystemColorsChanged(object sender, EventArgs e)
		{
			UpdateImageList();
		}

		/// <summary>
		/// Rebuilds the tree's image list by painting each icon over the tree's background colour,
		/// so transparent pixels take that colour. It always reads from the designer's
		/// tasksImageList, so repeated calls start from the original icons, and it keeps the keys
		/// so the status strings still resolve.
		/// </summary>
		private void UpdateImageList()
		{
			var imageList = new ImageList();
			foreach (string imageKey in this.tasksImageList.Images.Keys)
			{
				Image original = this.tasksImageList.Images[imageKey];
				Bitmap bitmap = new Bitmap(this.tasksImageList.ImageSize.Width, this.tasksImageList.ImageSize.Height);
				using (Graphics graphics = Graphics.FromImage(bitmap))
				{
					graphics.Clear(this.tasksTreeView.BackColor);
					graphics.DrawImage(original, 0, 0);
				}
				imageList.Images.Add(imageKey, bitmap);
			}
			this.tasksTreeView.ImageList = imageList;
		}

		/// <summary>
		/// Copies the log files to the log directory.
		/// </summary>
		private void MoveLog()
		{
			// Only copy the logs if this is the Analysis Tool (i.e. the UI loaded in Analysis Tool mode)
			if (Instances.ToolOnly)
			{
				SC_Trace.Write("Analysis tool only run complete, copy logs to log directory");
				SC_Trace.CopyLog(Global.ProductConfig.LogDirectory);
			}
		}

		/// <summary>
		/// Re-registers IIS when either component is present, copies the logs in tool mode, and
		/// then closes. If any step throws, the form still closes.
		/// </summary>
		private void CloseAnalysis()
		{
			try
			{
				if (Global.ProductConfig.GetComponent("WEB_SF").ComponentPresent || Global.ProductConfig.GetComponent("RUNTIME_SF").ComponentPresent)
				{
					IISController.RegIIS();
				}
				MoveLog();
				Close();
			}
			catch // Can be if analysis tool has not been run at least once
			{
				Close();
			}
		}

		/// <summary>
		/// Disables the buttons, then runs three separately guarded steps: the admin check, loader
		/// creation, and the asynchronous load. A failure in one step re-enables the buttons and
		/// shows its message, and the later steps still run.
		/// </summary>
		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			SetButtonState(false);
			try
			{
				// A non-administrator only gets a message and re-enabled buttons; loading
				// continues afterwards.
				if (!Global.CurrentWindowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator))
				{
					SetButtonState(true);
					new Message_Box(Instances.SC_Product.ResourceString).Show(Properties.Resources.AdminError);
				}
			}
			catch (Exception ex)
			{
				SetButtonState(true);
				new Message_Box(Instances.SC_Product.ResourceString).Show(ex.Message);
			}
			try
			{
				_loader = new TaskLoader();
				_loader.AddProducts(Global.ProductConfig);
			}
			catch (Exception ex)
			{
				SetButtonState(true);
				new Message_Box(Instances.SC_Product.ResourceString).Show(ex.Message);
			}

			try
			{
				_loader.MessageForm = new MsgBox();
				_loader.BeginLoad(_execution, EndLoad, null);
			}
			catch (Exception ex)
			{
				SetButtonState(true);
				new Message_Box(Instances.SC_Product.ResourceString).Show(ex.Message);
			}
		}

		/// <summary>
		/// Completion callback for BeginLoad. Off the UI thread it re-posts itself and returns, so
		/// the body below always runs on the UI thread.
		/// </summary>
		private void EndLoad(IAsyncResult result)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new AsyncCallback(EndLoad), new object[] { result });
			}
			else
			{
				//we need to sleep before bringing to front to avooid window ordering races from the msgbox
				try
				{
					System.Threading.Thread.Sleep(300); //Message box needs a few ms to close
					this.BringToFront();

					_loader.EndLoad(result);
					// Passing null means Completed refreshes icons, re-enables buttons and selects
					// the first node without starting the follow-up single validation that full
					// runs trigger.
					Completed(null);
				}
				catch (ObjectDisposedException){ } // Can occur when closing MessageBox, just simple suppress
				catch (Exception ex)
				{
					SetButtonState(true);
					new Message_Box(Instances.SC_Product.ResourceString).Show(ex.Message);
				}
				//Validate tasks / analyse on load
				if(!bTool)
				{
					// In installer mode this runs even if the load above threw, switching to the
					// Back/Next/Cancel layout and starting a full validation.
					ToggleFormMode();
					validateAll();
				}
			}
		}

		private void UpdateCulture()
		{
			UpdateTreeCulture(tasksTreeView.Nodes);
			if (_currentTask != null)
			{
				UpdateTaskView(_currentTask);
			}
		}

		/// <summary>
		/// Depth-first walk that renames children before their parent. It relies on every node's
		/// Tag being a Task, because the cast throws otherwise.
		/// </summary>
		private void UpdateTreeCulture(TreeNodeCollection treeNodeCollection)
		{
			foreach (TreeNode node in treeNodeCollection)
			{
				UpdateTreeCulture(node.Nodes);
				node.Text = ((Task)node.Tag).Title;
			}
		}

		/// <summary>
		/// Loader callback. Each reported task becomes a root node carrying its whole subtree.
		/// </summary>
		public void TaskAdded(Task task)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new TaskDelegate(TaskAdded), new object[] { task });
			}
			else
			{
				CreateTreeNode(tasksTreeView.Nodes, task);
			}
		}

		/// <summary>
		/// New nodes start with the "unrun" icon. The node is added to its parent before its Tag is
		/// set, and children are created recursively under it.
		/// </summary>
		private void CreateTreeNode(TreeNodeCollection parent, Task task)
		{
			var node = new TreeNode(task.Title);
			node.ImageKey = "unrun";
			node.SelectedImageKey = node.ImageKey;
			parent.Add(node);
			node.Tag = task;
			_taskTreeNodeMapping.Add(task, node);
			foreach (var childTask in task.Children)
			{
				CreateTreeNode(node.Nodes, childTask);
			}
		}

		public void TaskDependencyFailed(Task task)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new TaskDelegate(TaskDependencyFailed), new object[] { task });
			}
			else
			{
				UpdateTreeIcons();
			}
		}

		/// <summary>
		/// Marks the task's node and every one of its ancestors as running.
		/// </summary>
		public void TaskStarted(Task task)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new TaskDelegate(TaskStarted), new object[] { task });
			}
			else
			{
				_taskTreeNodeMapping[task].ImageKey = "running";
				_taskTreeNodeMapping[task].SelectedImageKey = "running";
				UpdateParent(_taskTreeNodeMapping[task], "running");
			}
		}

		/// <summary>
		/// Sets the key on the node and on every ancestor. The recursion reaches the root first, so
		/// for leaf C under B under A, the order of assignment is A, B, then C.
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
			// A null task is ignored before any thread hop.
			if (task == null) return;

			if (InvokeRequired)
			{
				BeginInvoke(new TaskDelegate(TaskUpdated), new object[] { task });
			}
			else
			{
				if (task == _currentTask)
				{
					UpdateTaskView(task);
				}

				// If all child tasks are complete, set icon for task
				var node = _taskTreeNodeMapping[task];
				// The task's own icon is set only when no child is still "running" or "unrun". A
				// node with no children always qualifies.
				bool bset = true;
				foreach (TreeNode child in node.Nodes)
				{
					if (child.ImageKey == "running" || child.ImageKey == "unrun")
					{
						bset = false;
					}
				}
				if (bset)
				{
					SetTaskResultIcon(task, node);
				}

				// Because update is recursive, more complex operations required to update icons up the tree
				// Test whether task is a dependant of its children, as is the case for installer tasks
				var children_cascade = false;
				// The cascade is taken when the task depends on its parent's identifier or on any
				// node under the same parent, including itself. A root node never cascades.
				if (task.IsChildDependant)
				{
					foreach (String dependency in task.Dependencies)
					{
						TreeNode parent = node.Parent;
						if (parent != null)
						{
							var taskParent = parent.Tag as Task;

							if (taskParent != null && String.Equals(dependency, taskParent.Identifier))
							{
								children_cascade = true;
								break;
							}
							else
							{
								// Siblings
								foreach (TreeNode sibling in node.Parent.Nodes)
								{
									if (sibling != null)
									{
										var taskSibling = sibling.Tag as Task;
										if (taskSibling != null && String.Equals(dependency, taskSibling.Identifier))
										{
											children_cascade = true;
											break;
										}
									}
								}
							}
						}
					}
				}

				// Children cascading tasks update tree using 'IsWorse' method
				if (children_cascade)
				{
					// A cascading task refolds only its parent from the node's key. Any other
					// update recomputes the icons of the whole tree.
					UpdateIconsUpwards(node.Parent, node.ImageKey);
				}
				else
				{
					UpdateTreeIcons();
				}
			}
		}

		/// <summary>
		/// Folds the children's keys into imageKey and applies the result to this node and its
		/// ancestors. For example, "success" with children "success" and "warning" gives "warning".
		/// A "success" result also collapses the node.
		/// </summary>
		private void UpdateIconsUpwards(TreeNode node, string imageKey)
		{
			var newWorst = GetWorstSubNode(node, imageKey);

			// Do not update parent is result = "unrun", normally because of disabled nodes
			if(newWorst != "unrun")
			{
				node.ImageKey = newWorst;
				node.SelectedImageKey = newWorst;
				UpdateParent(node, newWorst);
			}
			if (newWorst == "success")
			{
				node.Collapse();
			}
		}

		/// <summary>
		/// Callback for the end of a run. Besides refreshing icons and buttons, it stamps the end
		/// time and selects the first root node, which raises AfterSelect and fills the detail
		/// view.
		/// </summary>
		public void Completed(Execution execution)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new System.Action<Execution>(Completed), new object[] { execution });
			}
			else
			{
				// Only if from Analysis tool button Validate or Repair All.
				if (execution != null)
				{
					validateConnectedTask();
				}
				UpdateTreeIcons();
				SetButtonState(true);
				_execEndTime = DateTime.Now;

				// Select the first node in the tasks list
				if (tasksTreeView.Nodes.Count > 0)
				{
					tasksTreeView.Nodes[0].EnsureVisible();
					tasksTreeView.SelectedNode = tasksTreeView.Nodes[0];
				}
			}
		}

		/// <summary>
		/// After one task finishes, its parent node is validated in turn. Results therefore climb
		/// one level per completion until a root is reached, where the buttons are re-enabled, or
		/// until a dependency check stops the chain.
		/// </summary>
		public void SingleCompleted(Execution execution)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new System.Action<Execution>(SingleCompleted), new object[] { execution });
			}
			else
			{
				var node = _taskTreeNodeMapping[execution.SelectedTask];
				if (node != null)
				{
					TreeNode ParentNode = node.Parent;
					if (ParentNode != null)
					{
						if (ParentNode.Tag is Task)
						{
							var parentTask = ParentNode.Tag as Task;
							if (parentTask != null)
							{
								validateSingle(ParentNode);
							}
							else
							{
								SetButtonState(true);
							}
						}
					}
					else
					{
						SetButtonState(true);
					}
				}
				else
				{
					SetButtonState(true);
				}

				// Refreshes the detail view only when the finished node is still the selected one.
				if (_currentNode != null && node != null && _currentNode == node)
				{
					tasksTreeView.SelectedNode = _currentNode;
					if (_currentNode.Tag is Task)
					{
						UpdateTaskView(_currentNode.Tag as Task);
					}
				}
				_execEndTime = DateTime.Now;
			}
		}

		/// <summary>
		/// Builds a new hidden DataView from the task's result, adds help and download links, then
		/// swaps it into contentPanel. If GenerateView throws, an ExceptionResult is created for
		/// the task and the method returns before the swap, so the previous content stays.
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
							// Repair needs a repairable result and no run in progress.
							btnToolRepair.Enabled = task.Result.CanRepair && !_isExecuting;
						}
						else
						{
							btnToolRepair.Enabled = false;
						}
					}
					catch (Exception ex)
					{
						SetButtonState(true);
						new ExceptionResult(task, ex);
						return;
					}
					view.CreateHelpLink(task.HelpFile, task.HelpUrl, task._helpfile_Text);
					view.CreateDownloadLink(task.DownloadLink, task.DownloadText);
					contentPanel.Controls.Clear();
					contentPanel.Controls.Add(view);
					view.Visible = true;
				}
				else {
					btnToolRepair.Enabled = false;
				}
			}
			catch (ObjectDisposedException){ } // Sometimes tries to update too soon, suppress silently
			catch (Exception ex)
			{
				SetButtonState(true);
				new Message_Box(Instances.SC_Product.ResourceString).Show(ex.Message);
			}
		}

		/// <summary>
		/// Disables the buttons before starting, so a second click cannot start another run. A
		/// synchronous throw re-enables them.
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
		/// Same pattern as BeginSingleExecute, but for the whole task set.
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
		/// Takes enabled=false to mean a run is in progress. When idle, Analyze requires a selected
		/// node and Repair requires the current task to have a repairable result. Back and Cancel
		/// are always disabled here, and exceptions from them are ignored.
		/// </summary>
		private void SetButtonState(bool enabled)
		{
			//Only update once
			_isExecuting = !enabled;

			// Analyze All button should always be enabled (it is the only button possible to enable while running)
			btnToolAnalyseAll.Enabled = enabled;

			// Other buttons are enabled/disabled. Repair if disabled if running or no check is selected etc.
			if (_isExecuting)
			{
				lblHeading.Text = Global.GetString("ANALYSIS_TOOL_HEADER_BUSY");
				btnToolRepair.Enabled = false;
				btnToolAnalyze.Enabled = false;
			}
			else
			{
				lblHeading.Text = Global.GetString("ANALYSIS_TOOL_HEADER");
				btnToolRepair.Enabled = false;

				if (_currentNode != null)
				{
					btnToolAnalyze.Enabled = enabled;
				}
				else
				{
					btnToolAnalyze.Enabled = false;
				}

				if (_currentTask != null && _currentTask.Result != null)
				{
					btnToolRepair.Enabled = _currentTask.Result.CanRepair;
				}
				else
				{
					btnToolRepair.Enabled = false;
				}

			}
			btnToolRepairAll.Enabled = enabled;
			btnToolExport.Enabled = enabled;

			btnNext.enabled = enabled;
			try { btnBack.Enabled = false; } catch { }
			btnClose.enabled = enabled;
			try { btnCancel.Enabled = false; } catch { }
			label1.Enabled = enabled;
		}

		/// <summary>
		/// Depth-first export. For each node with a result it writes the result view and then its
		/// duration, for example "Duration: 2.5 seconds". Every node then gets a blank entry before
		/// its children are written.
		/// </summary>
		private void Export(TreeNodeCollection treeNodeCollection, ConfigurationChecklist.IExportView exp)
		{
			foreach (TreeNode node in treeNodeCollection)
			{
				Task task = node.Tag as Task;
				if (task != null && task.Result != null)
				{
					task.Result.GenerateView(exp);
					exp.CreateText("Duration: " + task.ExecDuration.TotalSeconds + " seconds");
				}
				exp.CreateText();
				Export(node.Nodes, exp);
			}
		}

		/// <summary>
		/// Sets the machine variables, then rebuilds Instances.ConfigVariables from
		/// Global.ConfigVariables, keeping the first value seen for each key. Any exception is
		/// swallowed and can leave the dictionary partly filled.
		/// </summary>
		private void InitMachineSpecificVariables()
		{
			try
			{
				Config.setMachineSpecificVariables();

				// Set the variables from the Global Configuration.
				Instances.ConfigVariables.Clear();
				foreach (KeyValuePair<string, string> entry in Global.ConfigVariables)
				{
					if (!Instances.ConfigVariables.ContainsKey(entry.Key))
						Instances.ConfigVariables.Add(entry.Key, entry.Value);
				}
			}
			// No exception is thrown if a variable is already defined
			catch { } // Suppress all errors
		}

		/// <summary>
		/// Load handler, which runs before OnShown. It localises the texts, prepares variables, and
		/// through LoadResources creates the Execution that OnShown later gives to the loader.
		/// </summary>
		private void MainFormLoad(object sender, EventArgs e)
		{
			this.Refresh();
			this.Cursor = Cursors.WaitCursor;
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
			InitMachineSpecificVariables();
			LoadResources();
			lblVersion.Text = Global.GetString("FRIENDLY_VERSION");
			lblTitle.Text = Global.ProductConfig.Name + " " + Global.GetString("ANALYSIS_TOOL");
			this.Cursor = Cursors.Default;

			// Set the buttons
			ToggleFormMode();

			// For terminal server sessions, refresh the form every 5 seconds
			if (SystemInformation.TerminalServerSession)
			{
				timer.Tick += TimerTick;
				timer.Interval = 5000;
				timer.Start();
			}
		}

		private void TimerTick(object sender, EventArgs e)
		{
			this.Refresh();
		}

		/// <summary>
		/// Resets the heading and shows the task area. Tool mode shows only Close; installer mode
		/// shows Back, Next and Cancel.
		/// </summary>
		private void ToggleFormMode()
		{
			lblHeading.Text = Global.GetString("ANALYSIS_TOOL_HEADER");
			mainSplitContainer.BringToFront();
			panelButtons.Visible = true;
			if (bTool) //closing mode
			{
				btnBack.Visible = false;
				btnNext.Visible = false;
				btnCancel.Visible = false;
				btnClose.Visible = true;
				btnClose.ButtonBorderMask = Properties.Resources.whole;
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
		/// If anything before the last line throws, _execution stays null and the error is shown.
		/// </summary>
		private void LoadResources()
		{
			try
			{
				TaskResources.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
				System.Threading.Thread.CurrentThread.CurrentUICulture = TaskResources.CurrentCulture;
				UpdateCulture();
				_execution = new Execution(this);
			}
			catch (Exception ex)
			{
				SetButtonState(true);
				new Message_Box(Instances.SC_Product.ResourceString).Show(ex.Message);
			}
		}

		// Button mouse events
		private void lblCancel_MouseLeave(object sender, EventArgs e)
		{
			lblCancel.BackColor = System.Drawing.Color.Transparent;
		}

		private void lblCancel_MouseEnter(object sender, EventArgs e)
		{
			// Alpha 50 out of 255 gives a faint translucent highlight on hover.
			lblCancel.BackColor = System.Drawing.Color.FromArgb(50, 0x4F, 200, 24);
		}

		// Form mouse events
		private void lblMove_MouseDown(object sender, MouseEventArgs e)
		{
			// For example, with the form's Left at 100 and the cursor at X 130, the offset is 30.
			// Moving the cursor to 200 then puts Left at 170.
			_mouseDown = true;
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

		/// <summary>
		/// Same dragging behaviour as lblMove, sharing the same mouse state.
		/// </summary>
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

		/// <summary>
		/// Next and Close both finish through CloseAnalysis. Cancel is also wired to this handler.
		/// </summary>
		private void btnNext_Click(object sender, EventArgs e)
		{
			CloseAnalysis();
		}

		private void btnClose_Click(object sender, EventArgs e)
		{
			CloseAnalysis();
		}

		/// <summary>
		/// Ignored while a run is active. Otherwise it closes without the IIS or log steps of
		/// CloseAnalysis.
		/// </summary>
		private void lblCancel_Click(object sender, EventArgs e)
		{
			if (_isExecuting) return;
			try
			{
				Close();
			}
			catch // Only in case of error
			{
			}
		}

		/// <summary>
		/// Without a selected node nothing happens.
		/// </summary>
		private void btnToolAnalyze_Click(object sender, EventArgs e)
		{
			if (_currentNode == null) return;
			SetButtonState(false);
			validateSingle(_currentNode);
		}

		private void btnToolRepair_Click(object sender, EventArgs e)
		{
			if (_currentNode == null) return;
			SetButtonState(false);
			repairSingle(_currentNode);
		}

		/// <summary>
		/// Repair-all runs only after the user confirms with Yes.
		/// </summary>
		private void btnToolRepairAll_Click(object sender, EventArgs e)
		{
			if (new Message_Box(Global.ProductConfig.ResourceString).Show(
					Properties.Resources.ANALYSIS_REPAIRALL_MESSAGE,
					Properties.Resources.ANALYSIS_REPAIRALL_TITLE,
					MessageBoxButtons.YesNo) == DialogResult.Yes
				)
			{
				repairAll();
			}
		}

		private void btnToolExport_Click(object sender, EventArgs e)
		{
			var dialog = new SaveFileDialog();
			dialog.Title = Properties.Resources.Export_Title;
			dialog.Filter = Properties.Resources.Export_Filter;
			// Any result other than Cancel writes the file. The using block disposes the export
			// view after the header and the whole tree are written.
			if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.Cancel)
			{
				using (var ev = new ConfigurationChecklist.IExportView(dialog.FileName))
				{
					ev.CreateText("Total Duration: " + TotalExecutionDuration.TotalSeconds + " seconds");
					ev.CreateText();
					Export(tasksTreeView.Nodes, ev);
				}
			}
		}

		/// <summary>
		/// The current node and detail view update even during a run; only the button states wait
		/// until the form is idle. Group nodes can be neither analysed nor repaired.
		/// </summary>
		private void tasksTreeView_AfterSelect(object sender, TreeViewEventArgs e)
		{
			// only select if not running
			Task selectedTask = null;
			if (e.Node != null)
			{
				_currentNode = e.Node;
				selectedTask = _currentNode.Tag as Task;
				UpdateTaskView(selectedTask);
				if (!_isExecuting)
				{
					if (_currentNode == null || selectedTask.GetType() == typeof(SourceCode.Configuration.Checklist.Tasks.Group))
					{
						btnToolAnalyze.Enabled = false;
						btnToolRepair.Enabled = false;
					}
					else
					{
						// Cannot repair task if null
						if (selectedTask.Result == null)
						{
							btnToolRepair.Enabled = false;
						}
						else
						{
							btnToolRepair.Enabled = selectedTask.Result.CanRepair;
						}
						btnToolAnalyze.Enabled = true;
					}
				}
			}
		}

		private void ConfigCheck_GotFocus(object sender, EventArgs e)
		{
			this.Refresh();
		}

		/// <summary>
		/// Resets every icon, then runs validate-and-repair over all tasks. Unlike validateAll, it
		/// leaves the start time unchanged.
		/// </summary>
		private void repairAll()
		{
			try
			{
				SetAllNodesBlank();
				_execution.ExecuteAction = t => t.ValidateAndRepairAll();
				BeginExecute();
			}
			catch (ObjectDisposedException){ } // Sometimes tries to update too soon, suppress silently
			catch (Exception ex)
			{
				SetButtonState(true);
				new Message_Box(Instances.SC_Product.ResourceString).Show(ex.Message);
			}
		}

		/// <summary>
		/// Marks the node running and repairs its task alone. Unlike validateSingle for a node, it
		/// checks no dependencies first.
		/// </summary>
		private void repairSingle(TreeNode CurrentNode)
		{
			if (CurrentNode != null)
			{
				CurrentNode.ImageKey = "running";
				CurrentNode.SelectedImageKey = CurrentNode.ImageKey;
				Task CurrentTask = CurrentNode.Tag as Task;
				if (CurrentTask != null)
				{
					var execution = _execution;
					try
					{
						execution.ExecuteAction = t => t.Repair();
						execution.SelectedTask = CurrentTask;
						BeginSingleExecute();
					}
					catch (ObjectDisposedException) { } // Sometimes tries to update too soon, suppress silently
					catch (Exception ex)
					{
						SetButtonState(true);
						new Message_Box(Instances.SC_Product.ResourceString).Show(ex.Message);
					}
				}
			}
		}

		/// <summary>
		/// Validates the first mapped node whose lower-cased title contains a fixed server-running
		/// text, in whatever order the dictionary yields. With no match, a detached empty node is
		/// passed, whose null Tag means only that node's icon changes.
		/// </summary>
		private void validateConnectedTask()
		{
			TreeNode node = new TreeNode();
			foreach (var el in _taskTreeNodeMapping.Values)
			{
				// Look for the server running task
				if (el.Text.ToLower().Contains("k2 belbera server running"))
				{
					node = el;
					break;
				}
			}
			if (node != null)
				validateSingle(node);
		}

		/// <summary>
		/// Points the shared Execution at one task with a validate action and starts it.
		/// </summary>
		private void validateSingle(Task CurrentTask)
		{
			if (CurrentTask != null)
			{
				var execution = _execution;
				try
				{
					execution.ExecuteAction = t => t.Validate();
					execution.SelectedTask = CurrentTask;
					BeginSingleExecute();
				}
				catch (ObjectDisposedException) { } // Sometimes tries to update too soon, suppress silently
				catch (Exception ex)
				{
					SetButtonState(true);
					new Message_Box(Instances.SC_Product.ResourceString).Show(ex.Message);
				}
			}
		}

		/// <summary>
		/// Marks the node running. Its task is validated only when CheckDependancySuccess passes;
		/// otherwise a NoResultResult is recorded, the view refreshed if selected, and the buttons
		/// re-enabled.
		/// </summary>
		private void validateSingle(TreeNode CurrentNode)
		{
			Task CurrentTask = null;
			if (CurrentNode != null)
			{
				CurrentNode.ImageKey = "running";
				CurrentNode.SelectedImageKey = CurrentNode.ImageKey;

				// TreeNode can contain 'Groups' or 'Tasks'
				if (CurrentNode.Tag is Task)
				{
					CurrentTask = CurrentNode.Tag as Task;
				}

				if (CurrentTask != null)
				{
					// Begin execute
					if (CheckDependancySuccess(CurrentTask))
					{
						validateSingle(CurrentTask);
					}
					else
					{
						new NoResultResult(CurrentTask, true);
						if (CurrentNode == _currentNode)
						{
							UpdateTaskView(CurrentTask);
						}
						SetButtonState(true);
					}
				}
			}
		}

		/// <summary>
		/// Stamps the start time and blanks every icon before validating all tasks.
		/// </summary>
		private void validateAll()
		{
			_execStartTime = DateTime.Now;
			SetAllNodesBlank();
			try
			{
				_execution.ExecuteAction = t => t.Validate();
				BeginExecute();
			}
			catch (ObjectDisposedException) { } // Sometimes tries to update too soon, suppress silently
			catch (Exception ex)
			{
				SetButtonState(true);
				new Message_Box(Instances.SC_Product.ResourceString).Show(ex.Message);
			}
		}

		/// <summary>
		/// Fails when the task depends on its parent task and that parent has no successful result,
		/// or when a child-dependant task has any child without a successful result. The parent
		/// case returns early after recording a NoResultResult; the other path refreshes all tree
		/// icons first.
		/// </summary>
		private bool CheckDependancySuccess(Task CurrentTask)
		{
			bool DependanciesSuccess = true;

			// Find the TreeNode holding the task
			var node = _taskTreeNodeMapping[CurrentTask];
			TreeNode Par = null;
			Task CurrentPar = null;

			// Test whether this task has a parent node, set as new TreeNode
			if (node.Parent != null)
			{
				Par = node.Parent;
				if (Par.Tag is Task)
				{
					CurrentPar = Par.Tag as Task;					
				}
			}

			// if has some result check whether parent task was run, and had success
			if (CurrentPar != null && CurrentTask.Dependencies.Contains(CurrentPar.Identifier))
			{
				if (CurrentPar.Result == null || !CurrentPar.Result.IsSuccess)
				{
					new NoResultResult(CurrentTask, true);
					if (node == _currentNode)
					{
						UpdateTaskView(CurrentTask);
					}
					return false;
				}
			}

			// Check if child nodes are successful, cascaded down
			if (CurrentTask.IsChildDependant && node.Nodes.Count > 0)
			{
				foreach (TreeNode ChildNode in node.Nodes)
				{
					Task ChildTask = ChildNode.Tag as Task;
					// if task has not been run, then dependecy has failed
					if (ChildTask.Result == null)
					{
						DependanciesSuccess = false;
					}
					// if task was run, check result
					else
					{
						if (!ChildTask.Result.IsSuccess)
							DependanciesSuccess = false;
					}
				}
			}

			UpdateTreeIcons();

			return DependanciesSuccess;
		}

		/// <summary>
		/// Each root's key becomes the fold of its subtree, starting from "success". A root with
		/// children ignores its own key, and a root with no children keeps its own key.
		/// </summary>
		private void UpdateTreeIcons(bool ignoreRunning = false, bool ignoreUnrun = false)
		{
			foreach (TreeNode treeNode in tasksTreeView.Nodes)
			{
				var worst = GetWorstSubNode(treeNode, "success", ignoreRunning, ignoreUnrun);
				treeNode.ImageKey = worst;
				treeNode.SelectedImageKey = worst;
				if (worst == "success")
				{
					treeNode.Collapse();
				}
			}
		}

		/// <summary>
		/// Called with no node, it starts from every root; otherwise it blanks the given subtree.
		/// </summary>
		private void SetAllNodesBlank(TreeNode node = null)
		{
			if (node != null)
			{
				node.ImageKey = "unrun";
				node.SelectedImageKey = "unrun";

				foreach (TreeNode childNode in node.Nodes)
				{
					SetAllNodesBlank(childNode);
				}
			}
			else
			{
				foreach (TreeNode prime in tasksTreeView.Nodes)
				{
					SetAllNodesBlank(prime);
				}
			}
		}

		/// <summary>
		/// Folds the keys of the children into currentWorst, rewriting each inner child's key along
		/// the way. For example, a parent with leaf A "success" and a "running" child B whose
		/// children are "warning" and "success": B folds to "warning", is refolded with running and
		/// unrun ignored, and is set to "warning"; the parent's result is then "warning".
		/// </summary>
		public string GetWorstSubNode(TreeNode parent, string currentWorst, bool ignoreRunning = false, bool ignoreUnrun = false)
		{
			if (parent.Nodes.Count > 0)
			{
				foreach (TreeNode childNode in parent.Nodes)
				{
					if (childNode.Nodes.Count > 0)
					{
						string imageKey = childNode.ImageKey;
						imageKey = GetWorstSubNode(childNode, imageKey, ignoreRunning, ignoreUnrun);

						// Bug: cannot set to success if child tasks are of different types and some are unrun
						if(childNode.ImageKey == "running" && imageKey != "running" && imageKey != "unrun")
						{
							imageKey = GetWorstSubNode(childNode, imageKey, true, true);
						}
						else if (childNode.ImageKey == "running" && imageKey == "unrun")
						{
							// Change node back to "running", as unrun child node will not update parent correctly
							imageKey = "running";
						}

						childNode.ImageKey = imageKey;
						childNode.SelectedImageKey = imageKey;
						if (imageKey == "success")
						{
							childNode.Collapse();
						}

						currentWorst = IsWorse(imageKey, currentWorst, ignoreRunning, ignoreUnrun);
					}
					else
					{
						currentWorst = IsWorse(childNode.ImageKey, currentWorst, ignoreRunning, ignoreUnrun);
					}
				}
			}
			else
			{
				// A childless node folds only its own key, and the ignore flags are not passed on.
				currentWorst = IsWorse(parent.ImageKey, currentWorst);
			}
			return currentWorst;
		}

		/// <summary>
		/// "unrun" overrides anything unless ignored, and "running" overrides anything unless
		/// ignored. "failure" overrides everything except "unrun", "warning" overrides only
		/// "success" and "info", and any other key changes nothing. Order matters: "running" then
		/// "failure" gives "failure", while the reverse gives "running".
		/// </summary>
		private string IsWorse(string result, string currentResult, bool ignoreRunning = false, bool ignoreUnrun = false)
		{
			switch (result)
			{
				case "unrun":
					if (!ignoreUnrun) currentResult = "unrun";
					break;
				case "failure":
					if (currentResult != "unrun") currentResult = "failure";
					break;
				case "warning":
					if ((currentResult != "failure") && (currentResult != "unrun")) currentResult = "warning";
					break;
				case "running":
					if (!ignoreRunning) currentResult = "running";
					break;
			}
			return currentResult;
		}

		/// <summary>
		/// The checks run in order: information, warning, success, then failure. No result, or none
		/// of those flags, shows "failure". The node and all its ancestors are then expanded.
		/// </summary>
		private void SetTaskResultIcon(Task task, TreeNode node)
		{
			if (task.Result == null)
			{
				node.ImageKey = "failure";
				node.SelectedImageKey = "failure";
			}
			else if (task.Result.IsInformation)
			{
				node.ImageKey = "info";
				node.SelectedImageKey = "info";
			}
			else if (task.Result.IsWarning)
			{
				node.ImageKey = "warning";
				node.SelectedImageKey = "warning";
			}
			else if (task.Result.IsSuccess)
			{
				node.ImageKey = "success";
				node.SelectedImageKey = "success";
			}
			else if (task.Result.IsFailure)
			{
				node.ImageKey = "failure";
				node.SelectedImageKey = "failure";
			}
			else
			{
				node.ImageKey = "failure";
				node.SelectedImageKey = "failure";
			}
			while (node != null)
			{
				node.Expand();
				node = node.Parent;
			}
		}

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

		private void label1_Click(object sender, EventArgs e)
		{ 
			btnClose_Click(sender, e);
		}

		/// <summary>
		/// Wired to both MouseEnter and MouseHover.
		/// </summary>
		private void pictureBox1_MouseHover(object sender, EventArgs e)
		{
			btnInfo.Image = Properties.Resources.Info32Dark_2;
			btnInfo.SizeMode = PictureBoxSizeMode.Normal;
		}

		private void pictureBox1_MouseLeave(object sender, EventArgs e)
		{
			btnInfo.Image = Properties.Resources.Info32_2;
		}

		/// <summary>
		/// Each activation tells the loading screen that it is done.
		/// </summary>
		private void ConfigCheck_Activated(object sender, EventArgs e)
		{
			Program.LoadingScreen.DoneLoading = true;
		}

		private void lblTitle_Click(object sender, EventArgs e)
		{

		}

		#region Designer

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.SplitContainer mainSplitContainer;
		private toolTipLessTreeView tasksTreeView;
		private System.Windows.Forms.ImageList tasksImageList;
		private System.Windows.Forms.Panel contentPanel;
		public SC_Button.SC_Button btnNext;
		private System.Windows.Forms.Label lblCancel;
		public System.Windows.Forms.Label lblVersion;
		public System.Windows.Forms.Label lblTitle;
		public System.Windows.Forms.Label lblHeading;
		private System.Windows.Forms.ToolTip _toolTip;
		public SC_Button.SC_Button btnCancel;
		public SC_Button.SC_Button btnBack;
		public SC_Button.SC_Button btnClose;
		private System.Windows.Forms.Panel panelButtons;
		private System.Windows.Forms.ToolStrip toolStrip1;
		private System.Windows.Forms.ToolStripButton btnToolAnalyze;
		private System.Windows.Forms.ToolStripButton btnToolRepair;
		private System.Windows.Forms.ToolStripButton btnToolRepairAll;
		private System.Windows.Forms.ToolStripButton btnToolExport;
		private System.Windows.Forms.Label lblWhite;
		private System.Windows.Forms.ToolStripButton btnToolAnalyseAll;
		private System.Windows.Forms.Panel pnl_header;
		private System.Windows.Forms.Panel pnl_footer;
		private System.Windows.Forms.Label lblMove;
		private System.Windows.Forms.PictureBox btnInfo;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel pnl_HeaderStripe;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The image-list keys assigned here are the status strings used throughout the class.
		/// Cancel's click goes to btnNext_Click, and Back has no click handler.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigCheck));
			this.mainSplitContainer = new System.Windows.Forms.SplitContainer();
			this.tasksTreeView = new toolTipLessTreeView();
			this.tasksImageList = new System.Windows.Forms.ImageList(this.components);
			this.contentPanel = new System.Windows.Forms.Panel();
			this.lblCancel = new System.Windows.Forms.Label();
			this.lblVersion = new System.Windows.Forms.Label();
			this.lblTitle = new System.Windows.Forms.Label();
			this.lblHeading = new System.Windows.Forms.Label();
			this._toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.panelButtons = new System.Windows.Forms.Panel();
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.btnToolAnalyseAll = new System.Windows.Forms.ToolStripButton();
			this.btnToolAnalyze = new System.Windows.Forms.ToolStripButton();
			this.btnToolRepairAll = new System.Windows.Forms.ToolStripButton();
			this.btnToolRepair = new System.Windows.Forms.ToolStripButton();
			this.btnToolExport = new System.Windows.Forms.ToolStripButton();
			this.lblWhite = new System.Windows.Forms.Label();
			this.pnl_header = new System.Windows.Forms.Panel();
			this.label1 = new System.Windows.Forms.Label();
			this.lblMove = new System.Windows.Forms.Label();
			this.pnl_footer = new System.Windows.Forms.Panel();
			this.panel1 = new System.Windows.Forms.Panel();
			this.btnClose = new SC_Button.SC_Button();
			this.btnInfo = new System.Windows.Forms.PictureBox();
			this.btnNext = new SC_Button.SC_Button();
			this.btnCancel = new SC_Button.SC_Button();
			this.btnBack = new SC_Button.SC_Button();
			this.pnl_HeaderStripe = new System.Windows.Forms.Panel();
			this.mainSplitContainer.Panel1.SuspendLayout();
			this.mainSplitContainer.Panel2.SuspendLayout();
			this.mainSplitContainer.SuspendLayout();
			this.panelButtons.SuspendLayout();
			this.toolStrip1.SuspendLayout();
			this.pnl_header.SuspendLayout();
			this.pnl_footer.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.btnInfo)).BeginInit();
			this.SuspendLayout();
			//
			// mainSplitContainer
			//
			this.mainSplitContainer.BackColor = System.Drawing.Color.FromArgb(249, 250, 248);
			resources.ApplyResources(this.mainSplitContainer, "mainSplitContainer");
			this.mainSplitContainer.Name = "mainSplitContainer";
			this.mainSplitContainer.Panel1.Controls.Add(this.tasksTreeView);
			this.mainSplitContainer.Panel2.Controls.Add(this.contentPanel);
			//
			// tasksTreeView
			//
			this.tasksTreeView.BackColor = System.Drawing.Color.FromArgb(249, 250, 248);
			this.tasksTreeView.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			resources.ApplyResources(this.tasksTreeView, "tasksTreeView");
			this.tasksTreeView.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
			this.tasksTreeView.ImageList = this.tasksImageList;
			this.tasksTreeView.ItemHeight = 19;
			this.tasksTreeView.Name = "tasksTreeView";
			this.tasksTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tasksTreeView_AfterSelect);
			//
			// tasksImageList
			//
			this.tasksImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("tasksImageList.ImageStream")));
			this.tasksImageList.TransparentColor = System.Drawing.Color.Transparent;
			this.tasksImageList.Images.SetKeyName(0, "running");
			this.tasksImageList.Images.SetKeyName(1, "warning");
			this.tasksImageList.Images.SetKeyName(2, "success");
			this.tasksImageList.Images.SetKeyName(3, "failure");
			this.tasksImageList.Images.SetKeyName(4, "info");
			this.tasksImageList.Images.SetKeyName(5, "unrun");
			//
			// contentPanel
			//
			this.contentPanel.BackColor = System.Drawing.Color.FromArgb(249, 250, 248);
			resources.ApplyResources(this.contentPanel, "contentPanel");
			this.contentPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.contentPanel.CausesValidation = false;
			this.contentPanel.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
			this.contentPanel.Name = "contentPanel";
			//
			// lblCancel
			//
			resources.ApplyResources(this.lblCancel, "lblCancel");
			this.lblCancel.BackColor = System.Drawing.Color.Transparent;
			this.lblCancel.Cursor = System.Windows.Forms.Cursors.Hand;
			this.lblCancel.Name = "lblCancel";
			this.lblCancel.Click += new System.EventHandler(this.lblCancel_Click);
			this.lblCancel.MouseEnter += new System.EventHandler(this.lblCancel_MouseEnter);
			this.lblCancel.MouseLeave += new System.EventHandler(this.lblCancel_MouseLeave);
			//
			// lblVersion
			//
			this.lblVersion.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.lblVersion, "lblVersion");
			this.lblVersion.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
			this.lblVersion.Name = "lblVersion";
			//
			// lblTitle
			//
			resources.ApplyResources(this.lblTitle, "lblTitle");
			this.lblTitle.BackColor = System.Drawing.Color.Transparent;
			this.lblTitle.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
			this.lblTitle.Name = "lblTitle";
			this.lblTitle.Click += new System.EventHandler(this.lblTitle_Click);
			this.lblTitle.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lblTitle_MouseDown);
			this.lblTitle.MouseMove += new System.Windows.Forms.MouseEventHandler(this.lblTitle_MouseMove);
			this.lblTitle.MouseUp += new System.Windows.Forms.MouseEventHandler(this.lblTitle_MouseUp);
			//
			// lblHeading
			//
			resources.ApplyResources(this.lblHeading, "lblHeading");
			this.lblHeading.BackColor = System.Drawing.Color.Transparent;
			this.lblHeading.ForeColor = System.Drawing.Color.FromArgb(0, 106, 113);
			this.lblHeading.Name = "lblHeading";
			//
			// panelButtons
			//
			this.panelButtons.BackColor = System.Drawing.Color.FromArgb(232, 239, 229);
			resources.ApplyResources(this.panelButtons, "panelButtons");
			this.panelButtons.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panelButtons.Controls.Add(this.toolStrip1);
			this.panelButtons.Name = "panelButtons";
			//
			// toolStrip1
			//
			this.toolStrip1.BackColor = System.Drawing.Color.FromArgb(232, 239, 229);
			resources.ApplyResources(this.toolStrip1, "toolStrip1");
			this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.btnToolAnalyseAll,
				this.btnToolAnalyze,
				this.btnToolRepairAll,
				this.btnToolRepair,
				this.btnToolExport});
			this.toolStrip1.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Stretch = true;
			this.toolStrip1.TabStop = true;
			//
			// btnToolAnalyseAll
			//
			this.btnToolAnalyseAll.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
			this.btnToolAnalyseAll.Image = Properties.Resources.Analyze161;
			resources.ApplyResources(this.btnToolAnalyseAll, "btnToolAnalyseAll");
			this.btnToolAnalyseAll.Margin = new System.Windows.Forms.Padding(2, 2, 0, 2);
			this.btnToolAnalyseAll.Name = "btnToolAnalyseAll";
			this.btnToolAnalyseAll.Padding = new System.Windows.Forms.Padding(6, 2, 0, 0);
			this.btnToolAnalyseAll.Click += new System.EventHandler(this.btnToolAnalyseAll_Click);
			//
			// btnToolAnalyze
			//
			resources.ApplyResources(this.btnToolAnalyze, "btnToolAnalyze");
			this.btnToolAnalyze.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
			this.btnToolAnalyze.Image = Properties.Resources.Analyze161;
			this.btnToolAnalyze.Margin = new System.Windows.Forms.Padding(2, 2, 0, 2);
			this.btnToolAnalyze.Name = "btnToolAnalyze";
			this.btnToolAnalyze.Padding = new System.Windows.Forms.Padding(6, 2, 0, 0);
			this.btnToolAnalyze.Click += new System.EventHandler(this.btnToolAnalyze_Click);
			//
			// btnToolRepairAll
			//
			this.btnToolRepairAll.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
			this.btnToolRepairAll.Image = Properties.Resources.RepairAll161;
			resources.ApplyResources(this.btnToolRepairAll, "btnToolRepairAll");
			this.btnToolRepairAll.Margin = new System.Windows.Forms.Padding(2, 2, 0, 2);
			this.btnToolRepairAll.Name = "btnToolRepairAll";
			this.btnToolRepairAll.Padding = new System.Windows.Forms.Padding(6, 2, 0, 0);
			this.btnToolRepairAll.Click += new System.EventHandler(this.btnToolRepairAll_Click);
			//
			// btnToolRepair
			//
			resources.ApplyResources(this.btnToolRepair, "btnToolRepair");
			this.btnToolRepair.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
			this.btnToolRepair.Image = Properties.Resources.Repair161;
			this.btnToolRepair.Margin = new System.Windows.Forms.Padding(2, 2, 0, 2);
			this.btnToolRepair.Name = "btnToolRepair";
			this.btnToolRepair.Padding = new System.Windows.Forms.Padding(6, 2, 0, 0);
			this.btnToolRepair.Click += new System.EventHandler(this.btnToolRepair_Click);
			//
			// btnToolExport
			//
			this.btnToolExport.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
			this.btnToolExport.Image = Properties.Resources.Export162;
			resources.ApplyResources(this.btnToolExport, "btnToolExport");
			this.btnToolExport.Margin = new System.Windows.Forms.Padding(2, 2, 0, 2);
			this.btnToolExport.Name = "btnToolExport";
			this.btnToolExport.Padding = new System.Windows.Forms.Padding(6, 2, 0, 0);
			this.btnToolExport.Click += new System.EventHandler(this.btnToolExport_Click);
			//
			// lblWhite
			//
			this.lblWhite.BackColor = System.Drawing.Color.FromArgb(249, 250, 248);
			this.lblWhite.CausesValidation = false;
			resources.ApplyResources(this.lblWhite, "lblWhite");
			this.lblWhite.Name = "lblWhite";
			this.lblWhite.UseMnemonic = false;
			//
			// pnl_header
			//
			this.pnl_header.BackColor = System.Drawing.Color.FromArgb(232, 239, 229);
			this.pnl_header.Controls.Add(this.label1);
			this.pnl_header.Controls.Add(this.lblVersion);
			this.pnl_header.Controls.Add(this.lblMove);
			this.pnl_header.Controls.Add(this.lblTitle);
			resources.ApplyResources(this.pnl_header, "pnl_header");
			this.pnl_header.Name = "pnl_header";
			this.pnl_header.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lblMove_MouseDown);
			this.pnl_header.MouseMove += new System.Windows.Forms.MouseEventHandler(this.lblMove_MouseMove);
			this.pnl_header.MouseUp += new System.Windows.Forms.MouseEventHandler(this.lblMove_MouseUp);
			//
			// label1
			//
			resources.ApplyResources(this.label1, "label1");
			this.label1.BackColor = System.Drawing.Color.Transparent;
			this.label1.Cursor = System.Windows.Forms.Cursors.Hand;
			this.label1.Image = Properties.Resources.CloseBTN;
			this.label1.Name = "label1";
			this.label1.Click += new System.EventHandler(this.label1_Click);
			//
			// lblMove
			//
			resources.ApplyResources(this.lblMove, "lblMove");
			this.lblMove.BackColor = System.Drawing.Color.Transparent;
			this.lblMove.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
			this.lblMove.Name = "lblMove";
			this.lblMove.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lblMove_MouseDown);
			this.lblMove.MouseMove += new System.Windows.Forms.MouseEventHandler(this.lblMove_MouseMove);
			this.lblMove.MouseUp += new System.Windows.Forms.MouseEventHandler(this.lblMove_MouseUp);
			//
			// pnl_footer
			//
			this.pnl_footer.BackColor = System.Drawing.Color.FromArgb(232, 239, 229);
			this.pnl_footer.Controls.Add(this.panel1);
			this.pnl_footer.Controls.Add(this.btnClose);
			this.pnl_footer.Controls.Add(this.btnInfo);
			this.pnl_footer.Controls.Add(this.btnNext);
			this.pnl_footer.Controls.Add(this.btnCancel);
			this.pnl_footer.Controls.Add(this.btnBack);
			resources.ApplyResources(this.pnl_footer, "pnl_footer");
			this.pnl_footer.Name = "pnl_footer";
			//
			// panel1
			//
			this.panel1.BackColor = System.Drawing.Color.FromArgb(108, 125, 142);
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Name = "panel1";
			//
			// btnClose
			//
			this.btnClose.BackColor = System.Drawing.Color.White;
			resources.ApplyResources(this.btnClose, "btnClose");
			this.btnClose.ButtonBorderMask = null;
			this.btnClose.ButtonDownBottomColour = System.Drawing.Color.FromArgb(206, 231, 247);
			this.btnClose.ButtonDownTopColour = System.Drawing.Color.FromArgb(206, 231, 247);
			this.btnClose.ButtonFocusImage = ((System.Drawing.Image)(resources.GetObject("btnClose.ButtonFocusImage")));
			this.btnClose.ButtonImage = null;
			this.btnClose.ButtonImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnClose.ButtonPressedBottomColour = System.Drawing.Color.FromArgb(232, 239, 229);
			this.btnClose.ButtonPressedTopColour = System.Drawing.Color.FromArgb(232, 239, 229);
			this.btnClose.ButtonUpBottomColour = System.Drawing.Color.White;
			this.btnClose.ButtonUpTopColour = System.Drawing.Color.White;
			this.btnClose.cursor = System.Windows.Forms.Cursors.Hand;
			this.btnClose.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnClose.disabledFontForeColor = System.Drawing.Color.Gray;
			this.btnClose.enabled = true;
			this.btnClose.enabledFontForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
			this.btnClose.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
			this.btnClose.HasBorder = true;
			this.btnClose.imagePadding = new System.Windows.Forms.Padding(0);
			this.btnClose.Name = "btnClose";
			this.btnClose.text = "";
			this.btnClose.SC_Button_Clicked += new SC_Button.SC_Button.SC_Button_ClickEventr(this.btnClose_Click);
			//
			// btnInfo
			//
			resources.ApplyResources(this.btnInfo, "btnInfo");
			this.btnInfo.Name = "btnInfo";
			this.btnInfo.TabStop = false;
			this.btnInfo.Click += new System.EventHandler(this.btnInfo_Click);
			this.btnInfo.MouseEnter += new System.EventHandler(this.pictureBox1_MouseHover);
			this.btnInfo.MouseLeave += new System.EventHandler(this.pictureBox1_MouseLeave);
			this.btnInfo.MouseHover += new System.EventHandler(this.pictureBox1_MouseHover);
			//
			// btnNext
			//
			this.btnNext.BackColor = System.Drawing.Color.White;
			resources.ApplyResources(this.btnNext, "btnNext");
			this.btnNext.ButtonBorderMask = null;
			this.btnNext.ButtonDownBottomColour = System.Drawing.Color.FromArgb(206, 231, 247);
			this.btnNext.ButtonDownTopColour = System.Drawing.Color.FromArgb(206, 231, 247);
			this.btnNext.ButtonFocusImage = ((System.Drawing.Image)(resources.GetObject("btnNext.ButtonFocusImage")));
			this.btnNext.ButtonImage = null;
			this.btnNext.ButtonImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnNext.ButtonPressedBottomColour = System.Drawing.Color.FromArgb(232, 239, 229);
			this.btnNext.ButtonPressedTopColour = System.Drawing.Color.FromArgb(232, 239, 229);
			this.btnNext.ButtonUpBottomColour = System.Drawing.Color.White;
			this.btnNext.ButtonUpTopColour = System.Drawing.Color.White;
			this.btnNext.cursor = System.Windows.Forms.Cursors.Hand;
			this.btnNext.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnNext.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnNext.disabledFontForeColor = System.Drawing.Color.Gray;
			this.btnNext.enabled = true;
			this.btnNext.enabledFontForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
			this.btnNext.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
			this.btnNext.HasBorder = true;
			this.btnNext.imagePadding = new System.Windows.Forms.Padding(0);
			this.btnNext.Name = "btnNext";
			this.btnNext.text = "";
			this.btnNext.SC_Button_Clicked += new SC_Button.SC_Button.SC_Button_ClickEventr(this.btnNext_Click);
			//
			// btnCancel
			//
			this.btnCancel.BackColor = System.Drawing.Color.White;
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.ButtonBorderMask = null;
			this.btnCancel.ButtonDownBottomColour = System.Drawing.Color.FromArgb(206, 231, 247);
			this.btnCancel.ButtonDownTopColour = System.Drawing.Color.FromArgb(206, 231, 247);
			this.btnCancel.ButtonFocusImage = ((System.Drawing.Image)(resources.GetObject("btnCancel.ButtonFocusImage")));
			this.btnCancel.ButtonImage = null;
			this.btnCancel.ButtonImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnCancel.ButtonPressedBottomColour = System.Drawing.Color.FromArgb(232, 239, 229);
			this.btnCancel.ButtonPressedTopColour = System.Drawing.Color.FromArgb(232, 239, 229);
			this.btnCancel.ButtonUpBottomColour = System.Drawing.Color.White;
			this.btnCancel.ButtonUpTopColour = System.Drawing.Color.White;
			this.btnCancel.cursor = System.Windows.Forms.Cursors.Hand;
			this.btnCancel.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.disabledFontForeColor = System.Drawing.Color.Gray;
			this.btnCancel.enabled = true;
			this.btnCancel.enabledFontForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
			this.btnCancel.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
			this.btnCancel.HasBorder = true;
			this.btnCancel.imagePadding = new System.Windows.Forms.Padding(0);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.text = "";
			this.btnCancel.SC_Button_Clicked += new SC_Button.SC_Button.SC_Button_ClickEventr(this.btnNext_Click);
			//
			// btnBack
			//
			this.btnBack.BackColor = System.Drawing.Color.White;
			this.btnBack.ButtonBorderMask = null;
			this.btnBack.ButtonDownBottomColour = System.Drawing.Color.FromArgb(206, 231, 247);
			this.btnBack.ButtonDownTopColour = System.Drawing.Color.FromArgb(206, 231, 247);
			this.btnBack.ButtonFocusImage = ((System.Drawing.Image)(resources.GetObject("btnBack.ButtonFocusImage")));
			this.btnBack.ButtonImage = null;
			this.btnBack.ButtonImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnBack.ButtonPressedBottomColour = System.Drawing.Color.FromArgb(232, 239, 229);
			this.btnBack.ButtonPressedTopColour = System.Drawing.Color.FromArgb(232, 239, 229);
			this.btnBack.ButtonUpBottomColour = System.Drawing.Color.White;
			this.btnBack.ButtonUpTopColour = System.Drawing.Color.White;
			this.btnBack.cursor = System.Windows.Forms.Cursors.Hand;
			this.btnBack.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnBack.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnBack.disabledFontForeColor = System.Drawing.Color.Gray;
			this.btnBack.enabled = true;
			this.btnBack.enabledFontForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
			resources.ApplyResources(this.btnBack, "btnBack");
			this.btnBack.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
			this.btnBack.HasBorder = true;
			this.btnBack.imagePadding = new System.Windows.Forms.Padding(0);
			this.btnBack.Name = "btnBack";
			this.btnBack.text = "";
			//
			// pnl_HeaderStripe
			//
			this.pnl_HeaderStripe.BackColor = System.Drawing.Color.FromArgb(108, 125, 142);
			resources.ApplyResources(this.pnl_HeaderStripe, "pnl_HeaderStripe");
			this.pnl_HeaderStripe.Name = "pnl_HeaderStripe";
			//
			// ConfigCheck
			//
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackColor = System.Drawing.Color.FromArgb(249, 250, 248);
			resources.ApplyResources(this, "$this");
			this.ControlBox = false;
			this.Controls.Add(this.pnl_HeaderStripe);
			this.Controls.Add(this.pnl_footer);
			this.Controls.Add(this.pnl_header);
			this.Controls.Add(this.mainSplitContainer);
			this.Controls.Add(this.panelButtons);
			this.Controls.Add(this.lblHeading);
			this.Controls.Add(this.lblCancel);
			this.Controls.Add(this.lblWhite);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Name = "ConfigCheck";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Activated += new System.EventHandler(this.ConfigCheck_Activated);
			this.Load += new System.EventHandler(this.MainFormLoad);
			this.GotFocus += new System.EventHandler(this.ConfigCheck_GotFocus);
			this.mainSplitContainer.Panel1.ResumeLayout(false);
			this.mainSplitContainer.Panel2.ResumeLayout(false);
			this.mainSplitContainer.ResumeLayout(false);
			this.panelButtons.ResumeLayout(false);
			this.panelButtons.PerformLayout();
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.pnl_header.ResumeLayout(false);
			this.pnl_header.PerformLayout();
			this.pnl_footer.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.btnInfo)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
