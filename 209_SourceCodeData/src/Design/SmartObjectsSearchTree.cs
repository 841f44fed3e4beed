/*
 * A WinForms control that loads categories and SmartObjects from a server on a background worker
 * and shows them as a checkable tree, with a name search and a Select All box. It reports the
 * checked objects as a comma-separated list of object names. WorkerDoWork fills _categories,
 * _smartObjects and the per-category row cache under the writer lock, and WorkerCompleted then
 * builds the tree on the UI thread. _signal is reset when a load starts and set when it ends or
 * fails. The public getters and selectors pump messages until it is set. _inCheckState stops
 * check-box changes made by the code itself from cascading again.
 */
using System;
using System.Data;
using System.Text;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.ComponentModel;

using SourceCode.Common;
using SourceCode.Data.Common;
using SourceCode.Data.Properties;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.SmartObjects.Management;

namespace SourceCode.Data.Design
{
	internal class SmartObjectsSearchTree : UserControl
	{
		/// <summary>
		/// Cached selection list; the getter returns it unchanged while it is non-empty, and it is
		/// emptied when the user changes a check or the tree is rebuilt.
		/// </summary>
		private string _selectedSmartObjects;
		private DataTable _categories;
		private DataTable _smartObjects;
		/// <summary>
		/// Rows keyed by CategoryId; built after the MethodName sort, so each list keeps that
		/// order.
		/// </summary>
		private Dictionary<Int32, List<DataRow>> _smartObjectsData;
		private BackgroundWorker _worker;
		private ReaderWriterLock _rwLock = new ReaderWriterLock();
		private bool _inCheckState;
		/// <summary>
		/// Starts signalled so that waits before any load return at once; LoadSmartObjects resets
		/// it.
		/// </summary>
		private ManualResetEvent _signal = new ManualResetEvent(true);

		// event handlers
		public event EventHandler OkClicked;
		public event EventHandler CancelClicked;

		public SmartObjectsSearchTree()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Starts loading right away from the given server and port.
		/// </summary>
		public SmartObjectsSearchTree(String server, Int32 port)
			: this()
		{
			LoadSmartObjects(server, port);
		}

		#region Properties

		public String ErrorMessage
		{
			get
			{
				// Polls once a second and pumps messages in between, so the completion handler can
				// run on this thread while the caller waits.
				while (!this._signal.WaitOne(1000, false))
					Application.DoEvents();

				// The error path writes the failure into lblLoading behind this prefix; the prefix
				// is the only way a failed load is recognised here.
				if (lblLoading.Text.StartsWith(Resources.ADP_LBL_Error))
					return lblLoading.Text;

				return String.Empty;
			}
		}

		public void LoadSmartObjects(String server, Int32 port)
		{
			// Reset before the worker starts, so every wait blocks until this load finishes or
			// fails.
			this._signal.Reset();
			// The worker is created once, so its handlers are attached only once even across
			// repeated loads.
			if (this._worker == null)
			{
				this._worker = new BackgroundWorker();
				this._worker.WorkerReportsProgress = true;
				this._worker.WorkerSupportsCancellation = true;
				this._worker.RunWorkerCompleted += WorkerCompleted;
				this._worker.DoWork += WorkerDoWork;
			}

			// The timer's Tag counts the dots appended to the loading text; it restarts at zero
			// for each load.
			this.loadTimer.Tag = 0;
			this.Cursor = Cursors.WaitCursor;
			this.cmdCancel.Cursor = Cursors.Arrow;
			// WorkerDoWork unpacks this array by position: index 0 is the server, index 1 is the
			// port.
			this._worker.RunWorkerAsync(new Object[] { server, port });
			Application.DoEvents();
		}

		public String SelectedSmartObjects
		{
			get
			{
				// A stored list wins over the tree, for example one set before the load finished.
				if (!String.IsNullOrEmpty(this._selectedSmartObjects))
					return this._selectedSmartObjects;

				while (!this._signal.WaitOne(1000, false))
					Application.DoEvents();

				this._rwLock.AcquireReaderLock(-1);
				// The leading comma frames every entry, so the check for ",name," only matches
				// whole names: with ",A,B," present, "A" is found and "AB" is not.
				var sb = new StringBuilder(",", 1024);
				try
				{
					foreach (TreeNode root in this.soObjectsTree.Nodes)
					{
						if (root.Checked)
						{
							DataRow row = (DataRow)root.Tag;
							if ((row != null) && row.Table.Columns.Contains("MethodName"))
							{
								// The object name is the text before the first dot of the unquoted
								// MethodName, so "X.Y" yields "X".
								var cols = StrUtils.RemoveQuotes(row["MethodName"].ToString()).Split('.');
								//Adding the object name to the list (only if not already added)
								if (!String.IsNullOrEmpty(cols[0]) && !sb.ToString().Contains("," + cols[0] + ","))
								{
									sb.Append(cols[0]);
									sb.Append(',');
								}
							}
						}

						// Children are scanned whether or not the root itself is checked.
						if (root.Nodes.Count > 0)
							ProcessSelection(root, ref sb);
					}
				}
				finally
				{
					this._rwLock.ReleaseReaderLock();
				}

				// Strips both framing commas: ",A,B," has length 5, and Substring(1, 3) gives
				// "A,B". A length of 1 means nothing was added; the result is cached.
				Int32 size = sb.Length;
				if (size > 2)
				{
					this._selectedSmartObjects = sb.ToString().Substring(1, size - 2);
					return this._selectedSmartObjects;
				}

				return String.Empty;
			}

			set
			{
				this._selectedSmartObjects = value;
			}
		}

		#endregion

		/// <summary>
		/// Clearing the search text fires TextChanged, which rebuilds the full tree when nodes
		/// exist. Checking the root then fires AfterCheck, which cascades the state to every
		/// descendant.
		/// </summary>
		public void SelectRootObject(Boolean checkedStatus)
		{
			while (!this._signal.WaitOne(1000, false))
				Application.DoEvents();

			this._rwLock.AcquireWriterLock(-1);
			this.searchBox.Text = String.Empty;
			// Acts only on the unfiltered tree (one root with children) and only when the state
			// differs, so no redundant AfterCheck is raised.
			if ((this.soObjectsTree.Nodes.Count == 1) &&
				(this.soObjectsTree.Nodes[0].Nodes.Count > 0) &&
				(this.soObjectsTree.Nodes[0].Checked != checkedStatus))
				this.soObjectsTree.Nodes[0].Checked = checkedStatus;
			this._rwLock.ReleaseWriterLock();
		}

		public void SelectSmartObjects(String selectedObjects)
		{
			// An empty list means nothing is selected, so the whole tree is unchecked.
			if (String.IsNullOrEmpty(selectedObjects))
			{
				SelectRootObject(false);
				return;
			}

			while (!this._signal.WaitOne(1000, false))
				Application.DoEvents();

			// Each name is looked up under every root that has children; checking a node fires
			// AfterCheck, which also updates its ancestors.
			foreach (String soObject in Regex.Split(selectedObjects, ","))
			{
				foreach (TreeNode root in this.soObjectsTree.Nodes)
					if (root.Nodes.Count > 0)
						foreach (TreeNode node in FindNode(root, soObject))
							if (!node.Checked)
								node.Checked = true;
			}

			// Each AfterCheck above empties the cached list, so it is stored again only after all
			// checks are done.
			this._selectedSmartObjects = selectedObjects;
		}

		public BackgroundWorker Worker
		{
			get
			{
				return _worker;
			}
		}

		private void CheckAll(Boolean checkStatus)
		{
			// Re-entry guard: while the flag is set, AfterCheck ignores the changes made here.
			if (this._inCheckState)
				return;

			this._inCheckState = true;

			// make sure all root nodes are at the same check state
			foreach (TreeNode node in this.soObjectsTree.Nodes)
			{
				if (node.Checked != checkStatus)
					node.Checked = checkStatus;

				// dealing with root children
				if (node.Nodes.Count > 0)
					CheckChildren(node, checkStatus);
			}

			this._inCheckState = false;
		}

		/// <summary>
		/// Recurses through every level but leaves the flag alone; callers set _inCheckState first.
		/// </summary>
		private void CheckChildren(TreeNode rootNode, Boolean checkStatus)
		{
			foreach (TreeNode node in rootNode.Nodes)
			{
				if (node.Checked != checkStatus)
					node.Checked = checkStatus;

				if (node.Nodes.Count > 0)
					CheckChildren(node, checkStatus);
			}
		}

		/// <summary>
		/// Restores the full unfiltered tree and drops the cached selection before rebuilding.
		/// </summary>
		private void Clear()
		{
			soObjectsTree.Nodes.Clear();
			this._selectedSmartObjects = String.Empty;
			PopulateCategories();
		}

		/// <summary>
		/// Depth first, this collects every descendant whose object name equals nodeName, ignoring
		/// case. Nodes without a MethodName column are skipped. A level's scan stops at the first
		/// larger name, which relies on its siblings being ordered by that name.
		/// </summary>
		private TreeNode[] FindNode(TreeNode rootNode, String nodeName)
		{
			List<TreeNode> result = new List<TreeNode>();
			foreach (TreeNode node in rootNode.Nodes)
			{
				if (node.Nodes.Count > 0)
				{
					var results = FindNode(node, nodeName);
					if (results.Length > 0)
						result.AddRange(results);
				}

				DataRow row = (DataRow)node.Tag;
				if ((row != null) && row.Table.Columns.Contains("MethodName"))
				{
					Int32 comp = String.Compare(StrUtils.RemoveQuotes(row["MethodName"].ToString()).Split('.')[0], nodeName, StringComparison.CurrentCultureIgnoreCase);
					if (comp == 0)
						result.Add(node);
					else if (comp > 0)
						break;
				}
			}

			return result.ToArray();
		}

		/// <summary>
		/// Returns null when the connection has no category server. On failure, the partly loaded
		/// rows are rejected and load mode is ended before the exception is rethrown.
		/// </summary>
		private static DataTable GetCategories(SOConnection connection)
		{
			var dataTable = SOUtils.CreateCategoriesTable();
			var categoryServer = connection.SOCategoryServer;
			if (categoryServer != null)
			{
				dataTable.BeginLoadData();
				try
				{
					SOUtils.AddCategories(dataTable, categoryServer);
					dataTable.AcceptChanges();
					dataTable.EndLoadData();
					return dataTable;
				}
				catch
				{
					dataTable.RejectChanges();
					dataTable.EndLoadData();
					throw;
				}
			}

			return null;
		}

		/// <summary>
		/// Same pattern as GetCategories, but it uses the management server and reads category data
		/// from the category server.
		/// </summary>
		private static DataTable GetSmartObjects(SOConnection connection)
		{
			var dataTable = SOUtils.CreateObjectsTable();
			var managementServer = connection.SOManagementServer;
			if (managementServer != null)
			{
				dataTable.BeginLoadData();
				try
				{
					var explorer = managementServer.GetSmartObjects();
					SOUtils.AddObjects(dataTable, connection.SOCategoryServer, explorer, false, true);
					dataTable.AcceptChanges();
					dataTable.EndLoadData();
					return dataTable;
				}
				catch
				{
					dataTable.RejectChanges();
					dataTable.EndLoadData();
					throw;
				}
			}

			return null;
		}

		/// <summary>
		/// Applies the getter's rule to every level below parent, appending each new object name
		/// followed by a comma.
		/// </summary>
		private void ProcessSelection(TreeNode parent, ref StringBuilder listOfObjects)
		{
			foreach (TreeNode node in parent.Nodes)
			{
				if (node.Checked)
				{
					DataRow row = (DataRow)node.Tag;
					if ((row != null) && row.Table.Columns.Contains("MethodName"))
					{
						//Splitting method name to get the object name
						var cols = StrUtils.RemoveQuotes(row["MethodName"].ToString()).Split('.');
						//Adding the object name to the list (only if not already added)
						if (!String.IsNullOrEmpty(cols[0]) && !listOfObjects.ToString().Contains("," + cols[0] + ","))
						{
							listOfObjects.Append(cols[0]);
							listOfObjects.Append(',');
						}
					}
				}

				if (node.Nodes.Count > 0)
					ProcessSelection(node, ref listOfObjects);
			}
		}

		/// <summary>
		/// Walks from the node's parent up to the root. Each ancestor is checked only if all its
		/// direct children are checked, otherwise it is unchecked. For example, a parent with two
		/// of three children checked ends up unchecked.
		/// </summary>
		private static void ValidateParent(TreeNode curNode)
		{
			// bubble up, checking that it is checked or not
			for (TreeNode parent = curNode.Parent; parent != null; parent = parent.Parent)
			{
				Boolean allChecked = true;
				foreach (TreeNode child in parent.Nodes)
				{
					if (!child.Checked)
					{
						allChecked = false;
						break;
					}
				}

				if (allChecked)
				{
					if (!parent.Checked)
						parent.Checked = true;
				}
				else if (parent.Checked)
					parent.Checked = false;
			}
		}

		private void ValidateSelectAll()
		{
			// Select All is visible only while search results are shown.
			if (chkSelectAll.Visible)
			{
				Boolean allChecked = true;
				foreach (TreeNode node in soObjectsTree.Nodes)
				{
					if (!node.Checked)
					{
						allChecked = false;
						break;
					}
				}

				// The flag makes the CheckedChanged-driven CheckAll return, so syncing the box
				// does not re-check every node.
				this._inCheckState = true;
				if (allChecked)
					this.chkSelectAll.Checked = true;
				else
					this.chkSelectAll.Checked = false;
				this._inCheckState = false;
			}
		}

		#region Worker Events

		/// <summary>
		/// Runs on the worker thread, and any exception here reaches WorkerCompleted as args.Error.
		/// The writer lock covers the whole load, so readers of the tables wait for it to finish.
		/// </summary>
		private void WorkerDoWork(Object sender, DoWorkEventArgs args)
		{
			this._worker.ReportProgress(00);
			String server = (String)((Object[])args.Argument)[0];
			Int32 port = (Int32)((Object[])args.Argument)[1];
			SOConnection connection = new SOConnection(server, port);
			connection.Open();

			this._worker.ReportProgress(10);

			this._rwLock.AcquireWriterLock(-1);
			try
			{
				this._categories = GetCategories(connection);
				this._worker.ReportProgress(35);
				this._smartObjects = GetSmartObjects(connection);
				this._worker.ReportProgress(70);

				//Sorting by name
				this._smartObjects.DefaultView.Sort = "MethodName";
				// ToTable replaces the table with a copy in MethodName order, which the cache
				// lists and the search results inherit.
				this._smartObjects = this._smartObjects.DefaultView.ToTable();

				this._worker.ReportProgress(80);
				//Caching SmartObject names in a dictionary for quick search
				this._smartObjectsData = new Dictionary<Int32, List<DataRow>>();
				foreach (DataRow row in this._smartObjects.Rows)
				{
					// Key 0 is read by PopulateCategories as objects that go directly under the
					// root category.
					Int32 id = (Int32)row["CategoryId"];
					if (!this._smartObjectsData.ContainsKey(id))
						this._smartObjectsData.Add(id, new List<DataRow>());
					this._smartObjectsData[id].Add(row);
				}

				this._worker.ReportProgress(99);
			}
			finally
			{
				this._rwLock.ReleaseWriterLock();
			}
		}

		private void WorkerCompleted(Object sender, RunWorkerCompletedEventArgs args)
		{
			// Failure path: stops the dot animation, shows the prefixed error that ErrorMessage
			// looks for, leaves only Cancel usable and releases waiters.
			if (args.Error != null)
			{
				this.loadTimer.Enabled = false;
				this.lblLoading.Text = Resources.ADP_LBL_Error + ": " + args.Error.Message;
				this.cmdOK.Enabled = false;
				this.cmdCancel.Enabled = true;
				this.searchBox.Enabled = false;
				this.Cursor = Cursors.Default;
				this._signal.Set();
			}
			else
			{
				// Building the tree touches controls, so it must run on the UI thread.
				if (base.InvokeRequired)
					base.Invoke(new ObjectsLoadedDelegate(this.WorkerLoadObjects));
				else
					this.WorkerLoadObjects();
			}
		}

		private delegate void ObjectsLoadedDelegate();
		private void WorkerLoadObjects()
		{
			this._rwLock.AcquireWriterLock(-1);
			// Set before PopulateCategories, because that can call SelectSmartObjects, which waits
			// on this signal on the same thread.
			this._signal.Set();
			PopulateCategories();
			this._rwLock.ReleaseWriterLock();

			this.lblLoading.Visible = false;
			this.loadTimer.Enabled = false;
			this.cmdOK.Enabled = true;
			this.cmdCancel.Enabled = true;
			this.searchBox.Enabled = true;
			this.Cursor = Cursors.Default;
		}

		#endregion Worker Events

		private void PopulateCategories()
		{
			// Select All belongs to search results, so it is hidden for the full tree.
			chkSelectAll.Visible = false;

			if (this._categories == null)
				return;

			//Creating the root category
			var rootCategories = this._categories.Select("ParentId IS NULL");
			if ((rootCategories != null) && (rootCategories.Length > 0))
			{
				TreeNode rootCategoryNode = new TreeNode(rootCategories[0]["Name"].ToString(), 1, 1);
				rootCategoryNode.Tag = rootCategories[0];

				List<TreeNode> nodes = PopulateSubCategories(rootCategoryNode);

				if (this._smartObjectsData.ContainsKey(0))
				{
					foreach (DataRow smartObject in this._smartObjectsData[0])
					{
						TreeNode node = new TreeNode(smartObject["DisplayName"].ToString(), 0, 0);
						node.Tag = smartObject;
						nodes.Add(node);
					}
				}

				if (nodes.Count > 0)
				{
					nodes.Sort(new TreeNodeComparer());
					rootCategoryNode.Nodes.AddRange(nodes.ToArray());
				}

				this.soObjectsTree.Nodes.Add(rootCategoryNode);
			}

			// Clear empties the stored list beforehand, so this mainly reapplies a selection
			// stored before the first load finished.
			if (!String.IsNullOrEmpty(_selectedSmartObjects))
				SelectSmartObjects(this._selectedSmartObjects);
		}

		/// <summary>
		/// Recursively attaches the child category nodes directly to parentNode, dropping any that
		/// end up with no objects and no subcategories. It returns the sorted object nodes of
		/// parentNode's own category without attaching them; the caller adds them.
		/// </summary>
		private List<TreeNode> PopulateSubCategories(TreeNode parentNode)
		{
			Int32 parentId = (Int32)((DataRow)parentNode.Tag)["Id"];

			//Get SubCategories
			var subCategoryRows = this._categories.Select("ParentId = " + parentId);
			if ((subCategoryRows != null) && (subCategoryRows.Length > 0))
			{
				foreach (DataRow subCategory in subCategoryRows)
				{
					TreeNode subCategoryNode = new TreeNode(subCategory["Name"].ToString(), 1, 1);
					subCategoryNode.Tag = subCategory;
					//Getting its Sub Categories
					List<TreeNode> nodes = PopulateSubCategories(subCategoryNode);
					//If there was SubCaterogies of current Category attach them.
					if (nodes.Count > 0)
						subCategoryNode.Nodes.AddRange(nodes.ToArray());
					//Attach the Category node only if it has SmartObjects in it or Sub Categories.
					if (subCategoryNode.Nodes.Count > 0)
						parentNode.Nodes.Add(subCategoryNode);
				}
			}

			//Get SmartObjects in this Category
			List<TreeNode> objects = new List<TreeNode>();
			if (this._smartObjectsData.ContainsKey(parentId))
			{
				foreach (DataRow smartObject in this._smartObjectsData[parentId])
				{
					TreeNode objectNode = new TreeNode(smartObject["DisplayName"].ToString(), 0, 0);
					objectNode.Tag = smartObject;
					objects.Add(objectNode);
				}
			}

			if (objects.Count > 0)
				objects.Sort(new TreeNodeComparer());

			return objects;
		}

		/// <summary>
		/// Makes text literal inside a DataTable LIKE pattern. Wildcards and brackets are wrapped
		/// in brackets, and single quotes are doubled to stay inside the quoted literal: "50%'s"
		/// becomes "50[%]''s".
		/// </summary>
		private static String EscapeLikeValue(String value)
		{
			var sb = new StringBuilder(value.Length);
			foreach (Char c in value)
			{
				switch (c)
				{
					case '[':
					case ']':
					case '*':
					case '%':
						sb.Append('[').Append(c).Append(']');
						break;
					case '\'':
						sb.Append("''");
						break;
					default:
						sb.Append(c);
						break;
				}
			}
			return sb.ToString();
		}

		#region Events

		private void treeView_AfterCheck(object sender, TreeViewEventArgs args)
		{
			// Ignores changes made by the cascades themselves; only a direct change passes this
			// point.
			if (this._inCheckState)
				return;

			this._inCheckState = true;

			// any children to check/uncheck?
			CheckChildren(args.Node, args.Node.Checked);

			// validate parent?
			ValidateParent(args.Node);

			// Cleared before ValidateSelectAll, which sets and clears the flag itself.
			this._inCheckState = false;

			// any of the root nodes "select-all" as far as check status?
			ValidateSelectAll();

			// The cached list no longer matches the tree, so the getter will rebuild it from the
			// checks.
			if (!String.IsNullOrEmpty(this._selectedSmartObjects))
				this._selectedSmartObjects = String.Empty;
		}

		private void searchBox_TextChanged(Object sender, EventArgs args)
		{
			if (searchBox.Text.Trim().Length > 0)
				cmdSearch.Enabled = true;
			else
			{
				// Emptying the box restores the full tree, but only when the tree currently has
				// nodes.
				if (soObjectsTree.Nodes.Count > 0)
					Clear();
				cmdSearch.Enabled = false;
			}
		}

		private void searchBox_KeyPress(object sender, KeyPressEventArgs args)
		{
			if (args.KeyChar == (Char)Keys.Enter)
			{
				// Marking the key handled keeps the TextBox from processing Enter itself.
				args.Handled = true;
				btnGo_Clicked(null, null);
			}
		}

		private void btnGo_Clicked(Object sender, EventArgs args)
		{
			//Turn off Select All Checkbox.  Must do this first, since it uncheck all the elements in the tree
			//witch will mess up the analysis below
			this.chkSelectAll.Checked = false;

			if (searchBox.Text.Trim().Length == 0)
			{
				Clear();
				return;
			}
			// Results replace the whole tree and the old selection list is discarded.
			soObjectsTree.Nodes.Clear();

			this._selectedSmartObjects = String.Empty;

			String searchText = EscapeLikeValue(searchBox.Text);

			//User searching for a Category
			var categoryRows = this._categories.Select("Name LIKE '*" + searchText + "*'");
			foreach (DataRow category in categoryRows)
			{
				TreeNode rootCategoryNode = new TreeNode(category["Name"].ToString(), 1, 1);
				rootCategoryNode.Tag = category;
				List<TreeNode> nodes = PopulateSubCategories(rootCategoryNode);
				if (nodes.Count > 0)
					rootCategoryNode.Nodes.AddRange(nodes.ToArray());
				if (rootCategoryNode.Nodes.Count > 0)
					soObjectsTree.Nodes.Add(rootCategoryNode);
			}

			//User searching for SmartObjects
			var objectRows = this._smartObjects.Select("DisplayName LIKE '*" + searchText + "*'");
			foreach (DataRow smartObject in objectRows)
			{
				TreeNode objectNode = new TreeNode(smartObject["DisplayName"].ToString(), 0, 0);
				objectNode.Tag = smartObject;
				soObjectsTree.Nodes.Add(objectNode);
			}
			chkSelectAll.Visible = true;
		}

		private void btnOk_Clicked(object sender, EventArgs e)
		{
			if (this.OkClicked != null)
				this.OkClicked(this, EventArgs.Empty);
		}

		private void btnCancel_Clicked(object sender, EventArgs e)
		{
			if (this.CancelClicked != null)
				this.CancelClicked(this, EventArgs.Empty);
		}

		private void chkSelectAll_CheckChanged(Object sender, EventArgs e)
		{
			// Both the Click and CheckedChanged handlers call CheckAll with the same state; the
			// second call only finds nodes already in that state.
			CheckAll(this.chkSelectAll.Checked);
		}

		private void chkSelectAll_Clicked(Object sender, EventArgs e)
		{
			CheckAll(this.chkSelectAll.Checked);
		}

		/// <summary>
		/// Runs every second from construction on. Each tick appends a dot until three are shown;
		/// the fourth tick restores the base loading text and the count starts over.
		/// </summary>
		private void loadTimer_Tick(Object sender, EventArgs e)
		{
			if (this.loadTimer.Tag != null)
			{
				Int32 index = (Int32)this.loadTimer.Tag;
				if (index == 3)
				{
					this.lblLoading.Text = Resources.ADP_LBL_SOLoading;
					index = 0;
				}
				else
				{
					this.lblLoading.Text = this.lblLoading.Text + ".";
					index++;
				}
				this.loadTimer.Tag = index;
			}
		}

		#endregion

		#region OnLoad

		private void OnLoad(Object sender, EventArgs e)
		{
			this.cmdCancel.Text = Resources.ADP_BTN_Cancel;
			this.cmdOK.Text = Resources.ADP_BTN_OK;
			this.cmdSearch.Text = Resources.ADP_BTN_Search;
			this.chkSelectAll.Text = Resources.ADP_LBL_SelectAll;
			this.lblSearch.Text = Resources.ADP_LBL_SearchFor + ":";

			this.lblLoading.Text = Resources.ADP_LBL_SOLoading;
		}

		#endregion OnLoad

		private void SmartObjectsSearchTree_SizeChanged(Object sender, EventArgs e)
		{
			// The tree is kept 6 px narrower and 66 px shorter than the control. For example,
			// widening the control by 20 px moves the search, OK and Cancel buttons right by 20
			// and widens the box, the tree and the label by 20.
			Int32 widthDiff = this.Width - (this.soObjectsTree.Width + 6);
			if (widthDiff != 0)
			{
				this.cmdSearch.Left += widthDiff;
				this.searchBox.Width += widthDiff;
				this.soObjectsTree.Width += widthDiff;
				this.lblLoading.Width += widthDiff;
				this.cmdCancel.Left += widthDiff;
				this.cmdOK.Left += widthDiff;
			}

			Int32 heightDiff = this.Height - (this.soObjectsTree.Height + 66);
			if (heightDiff != 0)
			{
				this.chkSelectAll.Top += heightDiff;
				this.cmdOK.Top += heightDiff;
				this.cmdCancel.Top += heightDiff;
				this.soObjectsTree.Height += heightDiff;
				this.lblLoading.Height += heightDiff;
			}
		}

		#region Component Designer

		private IContainer components;
		private TreeView soObjectsTree;
		private Label lblSearch;
		private TextBox searchBox;
		private Button cmdSearch;
		private Button cmdCancel;
		private Button cmdOK;
		private ImageList imageList;
		private Label lblLoading;
		private CheckBox chkSelectAll;
		private System.Windows.Forms.Timer loadTimer;

		protected override void Dispose(bool disposing)
		{
			// The components container owns the image list and the timer.
			if (disposing && (this.components != null))
				this.components.Dispose();

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(SmartObjectsSearchTree));
			this.soObjectsTree = new TreeView();
			this.imageList = new ImageList(this.components);
			this.lblSearch = new Label();
			this.searchBox = new TextBox();
			this.cmdSearch = new Button();
			this.cmdCancel = new Button();
			this.cmdOK = new Button();
			this.chkSelectAll = new CheckBox();
			this.loadTimer = new System.Windows.Forms.Timer(this.components);
			this.lblLoading = new Label();
			this.SuspendLayout();
			// 
			// soObjectsTree
			// 
			this.soObjectsTree.CheckBoxes = true;
			resources.ApplyResources(this.soObjectsTree, "soObjectsTree");
			this.soObjectsTree.ImageList = this.imageList;
			this.soObjectsTree.ItemHeight = 17;
			this.soObjectsTree.Name = "soObjectsTree";
			this.soObjectsTree.AfterCheck += new TreeViewEventHandler(this.treeView_AfterCheck);
			// 
			// imageList
			// 
			this.imageList.ImageStream = (ImageListStreamer)resources.GetObject("imageList.ImageStream");
			this.imageList.TransparentColor = Color.Transparent;
			this.imageList.Images.SetKeyName(0, "SmartObject16x16.gif");
			this.imageList.Images.SetKeyName(1, "FolderClosed.ico");
			this.imageList.Images.SetKeyName(2, "FolderOpen.ico");
			// 
			// lblSearch
			// 
			resources.ApplyResources(this.lblSearch, "lblSearch");
			this.lblSearch.Name = "lblSearch";
			this.lblSearch.UseMnemonic = false;
			// 
			// searchBox
			// 
			resources.ApplyResources(this.searchBox, "searchBox");
			this.searchBox.Name = "searchBox";
			this.searchBox.KeyPress += new KeyPressEventHandler(this.searchBox_KeyPress);
			this.searchBox.TextChanged += new EventHandler(this.searchBox_TextChanged);
			// 
			// cmdSearch
			// 
			resources.ApplyResources(this.cmdSearch, "cmdSearch");
			this.cmdSearch.Name = "cmdSearch";
			this.cmdSearch.UseVisualStyleBackColor = true;
			this.cmdSearch.Click += new EventHandler(this.btnGo_Clicked);
			// 
			// cmdCancel
			// 
			this.cmdCancel.DialogResult = DialogResult.Cancel;
			resources.ApplyResources(this.cmdCancel, "cmdCancel");
			this.cmdCancel.Name = "cmdCancel";
			this.cmdCancel.UseVisualStyleBackColor = true;
			this.cmdCancel.Click += new EventHandler(this.btnCancel_Clicked);
			// 
			// cmdOK
			// 
			this.cmdOK.DialogResult = DialogResult.OK;
			resources.ApplyResources(this.cmdOK, "cmdOK");
			this.cmdOK.Name = "cmdOK";
			this.cmdOK.UseVisualStyleBackColor = true;
			this.cmdOK.Click += new EventHandler(this.btnOk_Clicked);
			// 
			// chkSelectAll
			// 
			resources.ApplyResources(this.chkSelectAll, "chkSelectAll");
			this.chkSelectAll.Name = "chkSelectAll";
			this.chkSelectAll.UseVisualStyleBackColor = true;
			this.chkSelectAll.Click += new EventHandler(this.chkSelectAll_Clicked);
			this.chkSelectAll.CheckedChanged += new EventHandler(this.chkSelectAll_CheckChanged);
			// 
			// loadTimer
			// 
			this.loadTimer.Enabled = true;
			this.loadTimer.Interval = 1000;
			this.loadTimer.Tick += new EventHandler(this.loadTimer_Tick);
			// 
			// lblLoading
			// 
			this.lblLoading.BackColor = SystemColors.Window;
			resources.ApplyResources(this.lblLoading, "lblLoading");
			this.lblLoading.Name = "lblLoading";
			// 
			// SmartObjectsSearchTree
			// 
			this.AutoScaleMode = AutoScaleMode.None;
			this.Controls.Add(this.chkSelectAll);
			this.Controls.Add(this.lblLoading);
			this.Controls.Add(this.cmdOK);
			this.Controls.Add(this.cmdCancel);
			this.Controls.Add(this.cmdSearch);
			this.Controls.Add(this.searchBox);
			this.Controls.Add(this.lblSearch);
			this.Controls.Add(this.soObjectsTree);
			this.MinimumSize = new Size(404, 262);
			this.Name = "SmartObjectsSearchTree";
			resources.ApplyResources(this, "$this");
			this.Load += new EventHandler(this.OnLoad);
			this.SizeChanged += new EventHandler(this.SmartObjectsSearchTree_SizeChanged);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion Component Designer
	}
}
