/*
 * A WinForms user control that shows a view model as a multi-column tree, with a tabbed side panel
 * of property, data, dependency and used-by trees for the current selection, and that finishes a
 * page by saving the underlying model to a package file. The constructor reads display option
 * flags to hide the toolbar, checkboxes, columns and tabs. OnLoad binds the model, and
 * IPage.SetProvider pulls host services and builds menu commands from the handlers passed to
 * RegisterCommandHandlers. Selection flows both ways: clicks in the tree push node tags into the
 * selection service, and selection-service changes refill the active side tab and re-mark the
 * matching tree rows, with two flags keeping each direction from re-triggering the other. Most
 * user and model events end in OnCommandQueryState so handlers can refresh command state. Activate
 * and Deactivate attach and detach the event wiring, and Finish checks deployment intent, shows
 * variables once, and writes the model to disk.
 */
using System;
using System.ComponentModel.Design;
using System.Windows.Forms;
using SourceCode.Management.Controls.Tree;
using System.Linq;
using System.ComponentModel;
using SourceCode.Management.Controls.Framework;
using System.Security.Cryptography.X509Certificates;
using System.Drawing;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using SourceCode.SmartObjects.Client;
using SourceCode.Management.Controls.ComponentModel;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.ComponentModel.Services;
using SourceCode.Deployment.Management;
using SourceCode.Management.Controls.ComponentModel.Models.UsingView;
using SourceCode.Management.Controls.Tree.NodeControls;
using SourceCode.Deployment.Management.Security;

namespace SourceCode.Management.Controls
{
	/// <summary>
	/// The attribute refers by name to the public parameterless ResizeTreeViewColumns method below,
	/// so renaming that method means changing this string too.
	/// </summary>
	[UISizeHandler("ResizeTreeViewColumns")]
	public class ModelTreeControl : UserControl, ISpinnerHost, ITreeViewEventsProvider, IPage
	{
        private List<string> _logged = new List<string>();
		/// <summary>
		/// Starts true; SetModel clears it for a compared model that is not an AddItemView, and
		/// Finish then shows the variables dialog once and sets it back to true.
		/// </summary>
		private bool _variablesSeen = true;
		/// <summary>
		/// The main tree. The constructor addresses its NodeControls and Columns by index, so the
		/// order in which InitializeComponent adds them must not change.
		/// </summary>
		public Tree.TreeViewAdv TreeView;
		private TreeColumn tcName;
		private TreeColumn tcType;
		private TreeColumn tcStatusDescription;
		private TreeColumn tcStatus;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private TreeColumn colPropName;
		private TreeColumn colPropValue;
		private TreeColumn colPropType;
		private ToolStripMenuItem tsbAssignVariable;
		private NodeIcon nodeIcon1;
		private NodeTextBox nodeTextBox1;
		private NodeTextBox nodeTextBox2;
		private NodeTextBox nodeTextBox3;
		/// <summary>
		/// Checkbox node control at index 1 of the main tree's NodeControls; HideCheckboxes removes
		/// it by that index, and Activate attaches the check-state handler to it.
		/// </summary>
		private Tree.NodeControls.NodeCheckBox ncChecked;
		private Tree.NodeControls.NodeIcon ncImage;
		private Tree.NodeControls.NodeTextBox ncName;
		private Tree.NodeControls.NodeTextBox ncType;
		private Tree.NodeControls.NodeTextBox ncStatusDescription;
		private Tree.NodeControls.NodeTextBox ncStatus;
		private Tree.NodeControls.ExpandingIcon ncExpandingIcon;
		private ToolStripSplitButton tsbFilterOptions;
		private ToolStripMenuItem tsbGroupBy;
		private ToolStripMenuItem tsbFilter;
		private ToolStripMenuItem tsbFilterNone;
		private ToolStripMenuItem tsbFilterDepItems;
		private ToolStripMenuItem tsbfilterOnConflicts;
		private ToolStripMenuItem tsbGroupByStructure;
		private ToolStripMenuItem tsbGroupByType;
		private ToolStripSeparator tsbGroupByDiv;
		private ToolStripButton tsbRemove;
		private ToolStripButton tsbRemoveAll;
		private ToolStripSeparator tsbAnalyzeAllDiv;
		private ToolStripButton tsbAddItem;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripButton tsbRefreshAll;
		/// <summary>
		/// Side panel whose pages can be removed by option; when one page with a single child is
		/// left, the constructor hoists that child out and drops the tab control.
		/// </summary>
		public System.Windows.Forms.TabControl PropertiesTabControl;
		private System.Windows.Forms.TabPage PropertiesTabPage;
		public Tree.TreeViewAdv PropertiesTreeView;
		private TreeColumn tcPropName;
		private TreeColumn tcPropType;
		private TreeColumn tcPropValue;
		private Tree.NodeControls.NodeIcon ncPropIcon;
		private Tree.NodeControls.NodeTextBox ncPropName;
		private Tree.NodeControls.NodeTextBox ncPropType;
		private Tree.NodeControls.NodeTextBox ncPropValue;
        private NodeIcon ncStatusImage;
	    private System.Windows.Forms.TabPage DependenciesTabPage;
		private System.Windows.Forms.TabPage UsedByTabPage;
		public Tree.TreeViewAdv DependenciesTreeView;
		public Tree.TreeViewAdv UsedByTreeView;
		private TreeColumn tcDataName;
		private TreeColumn tcDataType;
		private Tree.NodeControls.NodeIcon ncDepIcon;
		private Tree.NodeControls.NodeTextBox ncDepName;
		private Tree.NodeControls.NodeTextBox ncDepType;
		private TreeColumn tcUseName;
		private TreeColumn tcUseType;
		private Tree.NodeControls.NodeTextBox ncUseName;
		private Tree.NodeControls.NodeTextBox ncUseType;
		private Tree.NodeControls.NodeIcon ncUsedIcon;
		private Tree.NodeControls.NodeIcon ncPropStatusImage;
	    private System.Windows.Forms.TabPage DataTabPage;
		public Tree.TreeViewAdv DataTreeView;
		private Tree.NodeControls.NodeIcon ncDataIcon;
		private Tree.NodeControls.NodeCheckBox ncDataChecked;
		private Tree.NodeControls.NodeTextBox ncDataName;
		private Tree.NodeControls.NodeTextBox ncDataType;

		#region Interfaces and Framework Variables

		/// <summary>
		/// Created in the constructor, offered to others as IMenuCommandService, and used to find,
		/// run and show the commands built in SetupCommands.
		/// </summary>
		private ModelViewMenuCommandService _menuCommandService;
		private ViewModel _model;
		private UIDisplayOptions _options;
		/// <summary>
		/// Sender of the last tree selection change; side tabs are refilled only when it is the
		/// main TreeView, so a right-click in a side tree does not rebuild the side tabs.
		/// </summary>
		private object _activeControl;
		/// <summary>
		/// True while a tree click is being pushed into the selection service, so
		/// OnSelectionChanged does not clear and re-mark the rows the user just picked.
		/// </summary>
		private bool _treeSelectionChanging;
		/// <summary>
		/// True while OnSelectionChanged re-marks tree rows, so the resulting tree SelectionChanged
		/// events are ignored by OnTreeSelectionChanged.
		/// </summary>
		private bool _runtimeSelectionChanging;
		private System.ComponentModel.IContainer components;
		public ToolStrip Toolbar;
		private ToolStripButton tsbCheckAll;
		private ToolStripSeparator tsbCheckAllDiv;
		private ToolStripButton tsbUncheckAll;
		private ToolStripSeparator tsbRemoveDiv;
		private ToolStripButton tsbAnalyzeAll;
		private ToolStripSeparator tsbConfigureDiv;
		private ToolStripButton tsbConfigure;
		private ToolStripSeparator tsbVariablesDiv;
		private ToolStripButton tsbShowVariables;
		private System.Windows.Forms.Label lblTopDescr;

		#endregion Interfaces and Framework Varaibles

		#region Private Variables

		/// <summary>
		/// Keeps the model's node events from being subscribed twice; Deactivate clears it after
		/// unsubscribing.
		/// </summary>
		private bool _treeEventsSubscribed;
		/// <summary>
		/// Builds only the designer controls; both public constructors chain here so the controls
		/// exist before the option flags are applied to them.
		/// </summary>
		private ModelTreeControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Same as the three-argument constructor with popupDialog false, so the load handler does
		/// not shrink the parent form.
		/// </summary>
		public ModelTreeControl(ViewModel model, UIDisplayOptions options) : this(model, options, false)
		{ }

		/// <summary>
		/// Applies the option flags to controls only; the model is stored but bound later by
		/// SetModel in OnLoad, once the control is loading.
		/// </summary>
		public ModelTreeControl(ViewModel model, UIDisplayOptions options, bool popupDialog)
			: this()
		{
			_options = options;
			_menuCommandService = new ModelViewMenuCommandService(this);

            // Both spinner properties take the same flag value, so without EnableWaitSpinner the
            // main tree starts with no spinner.
            TreeView.SpinnerActive = TreeView.EnableWaitSpinner = (options & UIDisplayOptions.EnableWaitSpinner) == UIDisplayOptions.EnableWaitSpinner;

		    if ((options & UIDisplayOptions.HideToolbars) == UIDisplayOptions.HideToolbars)
		    {
		        Toolbar.Visible = false;
		    }

		    if ((options & UIDisplayOptions.HideCheckboxes) == UIDisplayOptions.HideCheckboxes)
		    {
		        // Index 1 is ncChecked given the designer order (expanding icon, checkbox, image,
		        // ...); changing that order would remove a different control.
		        TreeView.NodeControls.Remove(TreeView.NodeControls[1]);
            }

		    // Columns 2 and 3 are the Action and Status columns in designer order;
		    // ResizeTreeViewColumns gives their width to the name column when they are hidden.
		    TreeView.Columns[2].IsVisible = !((options & UIDisplayOptions.HideActionColumn) == UIDisplayOptions.HideActionColumn);
            TreeView.Columns[3].IsVisible = !((options & UIDisplayOptions.HideStatusColumn) == UIDisplayOptions.HideStatusColumn);

            if ((options & UIDisplayOptions.HideProperties) == UIDisplayOptions.HideProperties)
            {
                PropertiesTabControl.TabPages.Remove(PropertiesTabPage);
            }

            if ((options & UIDisplayOptions.HideUsedBy) == UIDisplayOptions.HideUsedBy)
            {
                PropertiesTabControl.TabPages.Remove(UsedByTabPage);
            }

            if ((options & UIDisplayOptions.HideDependencies) == UIDisplayOptions.HideDependencies)
            {
                PropertiesTabControl.TabPages.Remove(DependenciesTabPage);
            }

            if ((options & UIDisplayOptions.HideData) == UIDisplayOptions.HideData)
            {
                PropertiesTabControl.TabPages.Remove(DataTabPage);
            }

            // With every page hidden, the right half of the splitter collapses and the main tree
            // takes the full width.
            if (PropertiesTabControl.TabPages.Count == 0)
            {
                splitContainer1.Panel2Collapsed = true;
            }
            else if (PropertiesTabControl.TabPages.Count == 1 && PropertiesTabControl.TabPages[0].Controls.Count == 1)
            {
                // Example: only Properties left; the lone page is removed from the tab control,
                // the tab control from its split panel, and PropertiesTreeView is added to that
                // panel directly, so no tab strip shows.
                var container = PropertiesTabControl.Parent;
                var child = PropertiesTabControl.TabPages[0].Controls[0];
                PropertiesTabControl.Controls.RemoveAt(0);
                container.Controls.Remove(PropertiesTabControl);
                container.Controls.Add(child);
            }

            // Node insert and remove events run through these delegates; both only ask handlers to
            // refresh command state.
            _removeNodesAction = x => RemoveNodes(x);
			_insertNodesAction = x => AddNodes(x);
			// Most handlers below call this field rather than the method; OnCommandQueryState
			// marshals itself to the UI thread.
			_queryCommandStateAction = OnCommandQueryState;
			_model = model;
			_popupDialog = popupDialog;

		    // This is a static event, so the handler is detached again in Dispose.
		    AnalyseCommandHandler.BusyAnalysingChanged += BusyAnalysingChanged;
        }
        
        /// <summary>
        /// Raised by the static analyse handler; recomputes the spinner from both busy sources.
        /// </summary>
        private void BusyAnalysingChanged(object sender, bool e)
        {
            SetSpinner();
        }

	    /// <summary>
	    /// The spinner shows while the registered deployment check handler runs or while any
	    /// analysis is busy; with no deployment handler registered, only the analysis flag counts.
	    /// Setting SpinnerActive also disables the main tree.
	    /// </summary>
	    private void SetSpinner()
	    {
	        SpinnerActive = (_deploymentCheckCommandHandler?.IsRunning ?? false) ||
	                        (AnalyseCommandHandler.BusyAnalysing);
	    }

        #endregion Private Variables


        #region Private Methods

        /// <summary>
        /// base.OnLoad raises Load, so ModelTreeControl_Load sizes the parent form before SetModel
        /// binds the model here.
        /// </summary>
        protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			SetModel(_model);
			foreach (ToolStripSplitButton splitButton in Toolbar.Items.OfType<ToolStripSplitButton>())
			{
				// TopLevel has to be cleared before Parent is set, since WinForms will not parent
				// a top-level control; the drop-downs then render as children of this control.
				splitButton.DropDown.TopLevel = false;
				splitButton.DropDown.Parent = this;
			}
		}

	    public UIDisplayOptions UIOptions
	    {
	        get { return _options; }
	    }

		/// <summary>
		/// A null model skips binding, and a model already on the tree is not rebound; in every
		/// case command state is queried at the end.
		/// </summary>
		public void SetModel(ViewModel model)
		{
			if (model != null)
			{
				if (TreeView.Model != model)
				{
					_model = model;
					if (model != null)
					{
						_queryContext = model.QueryContext;
						_compareContext = model.CompareContext;

						// Without async expansion the whole model is expanded up front, before it
						// is attached to the tree.
						if (!TreeView.AsyncExpanding)
						{
							model.ExpandAll();
						}
						// Clearing the side models makes the populate methods build fresh views
						// for the new model instead of refreshing views of the old one; the data
						// tree is rebuilt each time anyway.
						PropertiesTreeView.Model = null;
						DependenciesTreeView.Model = null;
						UsedByTreeView.Model = null;
						TreeView.Model = model;

						if (model is AddItemView == false && model.CompareContext != null)
						{
							_variablesSeen = false;
						}

                        // The flag stays set until Deactivate, so handlers go only to whichever
                        // model is bound while it is clear.
                        if (!_treeEventsSubscribed && model != null)
						{
							TreeView.Model.NodesInserted += OnTreeModelNodesInserted;
							TreeView.Model.NodesRemoved += OnTreeModelNodesRemoved;
							TreeView.Model.NodesChanged += OnTreeModelNodesChanged;
                            
                            _treeEventsSubscribed = true;
						}

                        if (model != null && model.CompareContext != null && model is AddItemView == false)
                        {
                            // Compared models, other than AddItemView, open with the root
                            // expanded.
                            TreeView.Root.Expand();
                        }
					}
					else
					{
						_compareContext = null;
						_queryContext = null;
					}
				}
			}
            
            _queryCommandStateAction();
        }

		/// <summary>
		/// Marks the tree busy, then queues the build at high priority on the async task service.
		/// The first call creates a UsingView in the given mode and later calls refresh its root;
		/// the spinner clears in finally even if the build throws. If hideFlag is set in the
		/// options, nothing is built, but the spinner still turns on and off.
		/// </summary>
		private void PopulateUsingTreeView(TreeViewAdv treeView, UsingViewMode mode, UIDisplayOptions hideFlag)
		{
			treeView.SpinnerActive = true;
			_asyncService.Enqueue(QueuePriority.High, delegate
			{
				try
				{
					if ((_options & hideFlag) != hideFlag)
					{
						var usingView = (UsingView)treeView.Model;
						if (usingView == null)
						{
							treeView.Model = new UsingView(mode, _provider, _queryContext);
						}
						else
						{
							usingView.RootNode.Refresh();
						}
						treeView.ExpandAll();
					}
				}
				finally
				{
					treeView.SpinnerActive = false;
				}
			});
		}
        
		/// <summary>
		/// Same queued pattern as PopulateUsingTreeView. A PropertyView is built with the compare
		/// context when one exists, otherwise without it. An existing view is refreshed, which
		/// keeps the context chosen when it was first built.
		/// </summary>
		private void PopulatePropertiesTreeView()
		{
			PropertiesTreeView.SpinnerActive = true;
			_asyncService.Enqueue(QueuePriority.High, () =>
			{
				try
                {
					if ((_options & UIDisplayOptions.HideProperties) != UIDisplayOptions.HideProperties)
                    {
                
                        var propertiesView = (PropertyView)PropertiesTreeView.Model;
	                    if (propertiesView == null && _compareContext != null)
	                    {
	                        PropertiesTreeView.Model = new PropertyView(_provider, _queryContext, _compareContext);
	                    }
	                    else if (propertiesView == null)
	                    {
	                        PropertiesTreeView.Model = new PropertyView(_provider, _queryContext);
	                    }
	                    else
	                    {
	                        propertiesView.RootNode.Refresh();
	                    }
	                    PropertiesTreeView.ExpandAll();
	                    foreach (var child in PropertiesTreeView.Root.Children)
	                    {
	                        if (child.Tag is PropertyViewHeaderNode)
	                        {
	                            // Header rows get 18 pixels against the designer row height of 17.
	                            child.Height = 18;
	                        }
	                    }
                    }
				}
				finally
				{
					PropertiesTreeView.SpinnerActive = false;
				}
			});

		}

		/// <summary>
		/// Unlike the other populate methods, this runs on the calling thread and replaces the
		/// DataView on every call. For a ModelView, the data view borrows the check behaviour of
		/// the ContentSmartObjectDataCommandHandler when one is registered and the view has none.
		/// </summary>
		private void PopulateDataViewTreeView()
		{
			DataTreeView.SpinnerActive = true;
			try
			{
				if ((_options & UIDisplayOptions.HideData) != UIDisplayOptions.HideData)
				{
					DataTreeView.Model = new DataView(_provider, _queryContext);
					DataTreeView.ExpandAll();
					if (DataTreeView.Model != null && (TreeView.Model is ModelView))
					{
					    var view = _commandHandlerCommands
					        .Where(x => x.Key is ContentSmartObjectDataCommandHandler)
					        .FirstOrDefault();

						// FirstOrDefault on a dictionary yields a default pair when no handler
						// matches, hence the null Key check.
						if (view.Key != null && ((DataView)DataTreeView.Model).CheckNodeBehaviour == null)
						{
							((DataView)DataTreeView.Model).CheckNodeBehaviour = ((ContentSmartObjectDataCommandHandler)view.Key).DataCheckBehaviour;
						}
					}
				}
			}
			finally
			{
				DataTreeView.SpinnerActive = false;
			}

		}

		private CheckState TestingCheck(ViewModelNode node)
		{
            return CheckState.Checked;
		}

		/// <summary>
		/// Acts only once the handle exists and the model is not loading. Off the UI thread, it
		/// starts the state query through the delegate's BeginInvoke and ends it in the callback,
		/// so the raising thread is not blocked.
		/// </summary>
		private void RemoveNodes(TreeModelEventArgs e)
		{
			if (Created && _model != null)
			{
                if (!_model.IsLoading)
                {
                    if (InvokeRequired)
                    {
                        _queryCommandStateAction.BeginInvoke(x => _queryCommandStateAction.EndInvoke(x), null);
                        return;
                    }

                    _queryCommandStateAction();
                }
			}
		}

		/// <summary>
		/// Same gating and thread handling as RemoveNodes.
		/// </summary>
		private void AddNodes(TreeModelEventArgs e)
		{
			if (Created && _model != null)
			{
                if (!_model.IsLoading)
                {
                    if (InvokeRequired)
                    {
                        _queryCommandStateAction.BeginInvoke(x => _queryCommandStateAction.EndInvoke(x), null);
                        return;
                    }

                    _queryCommandStateAction();
                }
			}
		}

		/// <summary>
		/// Handles selection-service changes and re-enters itself on the UI thread with a blocking
		/// Invoke. Any error is shown when the UI service is available; button state and command
		/// state are refreshed in finally.
		/// </summary>
		private void OnSelectionChanged(object sender, EventArgs e)
		{
			if (InvokeRequired)
			{
				Invoke(new EventHandler(OnSelectionChanged), sender, e);
				return;
			}
			try
			{
				if (_activeControl == TreeView)
				{
				    SetDataTabActive();
				    
                    // With no page selected, Properties is treated as the active page.
                    if (PropertiesTabControl.SelectedTab == null || PropertiesTabControl.SelectedTab == PropertiesTabPage)
					{
					    PopulatePropertiesTreeView();
					}
					else if (PropertiesTabControl.SelectedTab == UsedByTabPage)
					{
						PopulateUsingTreeView(UsedByTreeView, UsingViewMode.UsedBy, UIDisplayOptions.HideUsedBy);
					}
					else if (PropertiesTabControl.SelectedTab == DependenciesTabPage)
					{
						PopulateUsingTreeView(DependenciesTreeView, UsingViewMode.Dependencies, UIDisplayOptions.HideDependencies);
					}
					else if (PropertiesTabControl.SelectedTab == DataTabPage)
					{
						PopulateDataViewTreeView();
					}
				}

                // Skipped when the change came from a tree click; otherwise the tree is made to
                // mirror the selection service, with the flag suppressing the echo.
                if (!_treeSelectionChanging)
                {
                    try
                    {
                        _runtimeSelectionChanging = true;

                        // The loop ends only because clearing IsSelected takes the node out of
                        // SelectedNodes.
                        while (TreeView.SelectedNodes.Count > 0)
                        {
                            TreeView.SelectedNodes[0].IsSelected = false;
                        }

                        // The selection is copied to a list first; components whose path has no
                        // node in the tree are skipped.
                        foreach (var selectedNode in _selectionService.GetSelectedComponents().Cast<ViewModelNode>().ToList())
                        {
                            var node = TreeView.FindNode(selectedNode.Path);
                            if (node != null)
                            {
                                node.IsSelected = true;
                            }
                        }
                    }
                    finally
                    {
                        _runtimeSelectionChanging = false;
                    }
                }
			}
			catch (Exception ex)
			{
			    if (_uiService != null)
			    {
			        _uiService.ShowError(ex, ex.Message, this.FindForm());
			    }
			}
			finally
			{
			    if (_hostService != null)
			    {
			        _hostService.RefreshButtonState();
			    }
				_queryCommandStateAction();
			}
		}

	    /// <summary>
	    /// Switches to the Data page when the first selected node changes and any selected node has
	    /// a data reference child. Add-item nodes are checked first, and when any are selected,
	    /// plain SmartObject nodes are not examined. The first call only records the node, so it
	    /// never switches.
	    /// </summary>
	    private void SetDataTabActive()
	    {
	        if (PropertiesTabControl.TabPages.Contains(DataTabPage))
	        {
	            if (_currentNode == null)
	            {
	                _currentNode = _selectionService.GetSelectedItemsOfType<ViewModelNode>().FirstOrDefault();
	            }

	            var selectedNode = _selectionService.GetSelectedItemsOfType<ViewModelNode>().FirstOrDefault();

	            if (!ReferenceEquals(selectedNode, _currentNode))
	            {
	                _currentNode = selectedNode;

	                var selectedNodes = _selectionService.GetSelectedItemsOfType<ViewModelNode>();
	                if (selectedNodes != null)
	                {
	                    var siNodes = selectedNodes.Where(x => x is AddItemViewSmoNode || x is AddItemViewSmoNodeRef);

	                    if (siNodes.Any())
	                    {
	                        foreach (var node in
	                            siNodes.Where(x => x.Nodes.OfType<AddItemViewSmoDataNodeRef>().Any()))
	                        {
	                            if (node.Nodes.OfType<AddItemViewSmoDataNodeRef>().Any())
	                            {
	                                // Selected is detached during the switch so the page change
	                                // does not run OnTreeSelectionChanged again.
	                                PropertiesTabControl.Selected -= PropertiesTabControl_Selected;
	                                PropertiesTabControl.SelectedTab = DataTabPage;
	                                PropertiesTabControl.Selected += PropertiesTabControl_Selected;
	                            }
	                        }
	                    }
	                    else
	                    {
	                        var smoNodes = selectedNodes.Where(x => x is SmartObjectNode || x is SmartObjectNodeRef);

	                        if (smoNodes.Any())
	                        {
	                            foreach (var node in
	                                smoNodes.Where(x => x.Nodes.OfType<SmartObjectDataNodeRef>().Any()))
	                            {
	                                if (node.Nodes.OfType<SmartObjectDataNodeRef>().Any())
	                                {
	                                    PropertiesTabControl.Selected -= PropertiesTabControl_Selected;
	                                    PropertiesTabControl.SelectedTab = DataTabPage;
	                                    PropertiesTabControl.Selected += PropertiesTabControl_Selected;
	                                }
	                            }
	                        }
	                    }
	                }
	            }
	        }
	    }

	    /// <summary>
	    /// First selected node seen by SetDataTabActive; a change of reference is what allows a
	    /// page switch.
	    /// </summary>
	    private ViewModelNode _currentNode;

	    /// <summary>
	    /// Pushes the sender tree's selected tags into the selection service, then records in
	    /// _scrollRow the row of a neighbouring node used to scroll after a remove. Ignored while
	    /// OnSelectionChanged is re-marking rows.
	    /// </summary>
	    private void OnTreeSelectionChanged(object sender, EventArgs e)
		{
            if (!_runtimeSelectionChanging)
            {
                try
                {
                    _treeSelectionChanging = true;
                    _activeControl = sender;

                    if (_selectionService != null)
                    {
                        var selectedTags = ((TreeViewAdv) sender).SelectedNodes.Select(x => x.Tag).ToArray();
                        _selectionService.SetSelectedComponents(selectedTags);
                        if (selectedTags.Any())
                        {
                            // From the first selected node, walks PreviousNode past shallower
                            // nodes; if there is no previous node, scans forward through visible
                            // nodes for one at the same or a deeper level. _scrollRow is left
                            // unchanged when none is found.
                            var selectedNode = ((TreeViewAdv) sender).SelectedNodes[0];
                            var selectedNodeLevel = selectedNode.Level;
                            var n = selectedNode.PreviousNode;
                            if (n != null)
                            {
                                while (n.Level < selectedNodeLevel)
                                {
                                    n = n.PreviousNode;
                                }
                            }

                            if (n == null)
                            {
                                n = selectedNode.NextVisibleNode;
                                if (n != null)
                                {
                                    while (n != null && n.Level < selectedNodeLevel)
                                    {
                                        n = n.NextVisibleNode;
                                    }

                                    if (n != null)
                                    {
                                        _scrollRow = n.Row;
                                    }
                                }
                            }
                            else
                            {
                                _scrollRow = n.Row;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _uiService.ShowError(ex, ex.Message, this.FindForm());
                }
                finally
                {
                    _treeSelectionChanging = false;
                }
            }
		}
        
		/// <summary>
		/// Hides any open context menu, then reruns the tree selection path with TreeView as
		/// sender, which makes it the active control again.
		/// </summary>
		private void PropertiesTabControl_Selected(object sender, TabControlEventArgs e)
		{
			if (_menuCommandService.Visible)
			{
				_menuCommandService.Hide();
			}
			OnTreeSelectionChanged(TreeView, e);
		}

		/// <summary>
		/// Delete runs the Remove command only when it exists, is enabled and is visible.
		/// </summary>
		private void OnTreeViewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Delete)
			{
				MenuCommand removeCommand = _menuCommandService.FindCommand(UICommands.Remove);
				if (removeCommand != null && removeCommand.Enabled && removeCommand.Visible)
				{
					removeCommand.Invoke();
				}
			}
		}

		/// <summary>
		/// Model events are wrapped so a failing handler shows an error instead of escaping into
		/// the model.
		/// </summary>
		private void OnTreeModelNodesRemoved(object sender, TreeModelEventArgs e)
		{
			try
			{
				_removeNodesAction(e);
			}
			catch (Exception ex)
			{
				_uiService.ShowError(ex, ex.Message, this.FindForm());
			}
		}

		private void OnTreeModelNodesInserted(object sender, TreeModelEventArgs e)
		{
			try
			{
				_insertNodesAction(e);
			}
			catch (Exception ex)
			{
				_uiService.ShowError(ex, ex.Message, this.FindForm());
			}
		}

		/// <summary>
		/// When the model supplies a check behaviour, it receives the nodes at the ends of all
		/// changed paths plus the new state. The control's own toggle is cancelled, so the
		/// behaviour alone decides the checks. Without a behaviour, the checkbox changes normally.
		/// </summary>
		private void OnNodeCheckStateChanging(object sender, CheckStateEventArgs e)
		{
			try
			{
				var behaviour = ((IViewModel)TreeView.Model).CheckNodeBehaviour;
				if (behaviour != null)
				{
				    var viewModelNodes = e.Paths.Select(x => x.LastNode)
				        .Where(n => n != null).Cast<ViewModelNode>();
				    behaviour(viewModelNodes, e.State);
                    e.Cancelled = true;
				}
			}
			catch (Exception ex)
			{
				_uiService.ShowError(ex, ex.Message, this.FindForm());
			}
			finally
			{
			    if (_hostService != null)
			    {
			        _hostService.RefreshButtonState();
			    }
				_queryCommandStateAction();
			}
		}

		/// <summary>
		/// Chooses whose behaviour decides data-tree checks. For an AddItemView, it is the main
		/// model's. For a ModelView with no compare context, it is the data view's, set in
		/// PopulateDataViewTreeView. Otherwise, for example a compared ModelView, the checkbox
		/// toggles by itself.
		/// </summary>
		private void OnDataNodeCheckStateChanging(object sender, CheckStateEventArgs e)
		{
			try
			{
			    var treeModel = TreeView.Model as AddItemView;
			    var modelView = TreeView.Model as ModelView;
				if (treeModel != null)
				{
					var behaviour = ((IViewModel)TreeView.Model).CheckNodeBehaviour;
					if (behaviour != null)
					{
					    var viewModelNodes = e.Paths.Select(x => x.LastNode)
					        .Where(n => n != null).Cast<ViewModelNode>();
					    behaviour(viewModelNodes, e.State);
						e.Cancelled = true;
					}
				}
                else if (modelView != null && modelView.CompareContext == null)
				{
					var behaviour = ((IViewModel)DataTreeView.Model).CheckNodeBehaviour;
					if (behaviour != null)
					{
					    var viewModelNodes = e.Paths.Select(x => x.LastNode)
					        .Where(n => n != null).Cast<ViewModelNode>();
					    behaviour(viewModelNodes, e.State);
						e.Cancelled = true;
					}
				}
			}
			catch (Exception ex)
			{
				_uiService.ShowError(ex, ex.Message, this.FindForm());
			}
			finally
			{
			    if (_hostService != null)
			    {
			        _hostService.RefreshButtonState();
			    }
				_queryCommandStateAction();
			}
		}

		private void OnTreeModelNodesChanged(object sender, TreeModelEventArgs e)
		{
			// The data tree is rebuilt whenever any changed node is one of the four SmartObject
			// node kinds.
			var selectedNodes = e.Children.Where(x => x is SmartObjectNode || x is SmartObjectNodeRef || x is AddItemViewSmoNode || x is AddItemViewSmoNodeRef);
			if (selectedNodes.Any())
			{
				PopulateDataViewTreeView();
            }
		}
		
		/// <summary>
		/// Example with Action and Status both hidden: diff is 120, and Name and Type split the
		/// width. For a 619-pixel tree with zero margin, w = 309, Name = 309 + 120 - 5 = 424 and
		/// Type = 309 - 120 - 5 = 184. Side trees shift 30 pixels from their second column to their
		/// first.
		/// </summary>
		public void ResizeTreeViewColumns()
		{
			int diff = ((_options & UIDisplayOptions.HideActionColumn) == UIDisplayOptions.HideActionColumn ? 60 : 0) + ((_options & UIDisplayOptions.HideStatusColumn) == UIDisplayOptions.HideStatusColumn ? 60 : 0);
			ResizeTreeViewColumns(TreeView, x => x == 0 ? diff : 0, x => x == 1 ? -diff : 0);
			ResizeTreeViewColumns(PropertiesTreeView, x => x == 0 ? 30 : 0, x => x == 1 ? -30 : 0);
			ResizeTreeViewColumns(UsedByTreeView, x => x == 0 ? 30 : 0, x => x == 1 ? -30 : 0);
			ResizeTreeViewColumns(DependenciesTreeView, x => x == 0 ? 30 : 0, x => x == 1 ? -30 : 0);
		}

		/// <summary>
		/// Lays out now and again on each resize; each call adds another Resize handler alongside
		/// those from earlier calls.
		/// </summary>
		private void ResizeTreeViewColumns(TreeViewAdv treeView, params Func<int, int>[] differenceSelectors)
		{
			treeView.Resize += (s, e) => { ResizeTreeViewColumnsImpl(treeView, differenceSelectors); };
			ResizeTreeViewColumnsImpl(treeView, differenceSelectors);
		}

		private static void ResizeTreeViewColumnsImpl(TreeViewAdv treeView, Func<int, int>[] differenceSelectors)
		{
			// Integer division over the visible columns, so at least one column must be visible.
			var w = ((treeView.Width - treeView.Margin.Horizontal) /
					 treeView.Columns.Where(a => a.IsVisible).Count());
			foreach (var column in treeView.Columns)
			{
				if (column.IsVisible)
				{
					var colWidth = w;
					foreach (var selector in differenceSelectors)
					{
						// Each selector receives the column index and returns a signed adjustment;
						// the adjustments are summed before 5 pixels are taken off.
						colWidth += selector(column.Index);
					}
					column.Width = colWidth - 5;
				}
			}
		}

		/// <summary>
		/// True if any node is not fully checked, so indeterminate nodes count; false for an empty
		/// tree.
		/// </summary>
		public bool HasAnyUncheckedNodes()
		{
			return TreeView.AllNodes.Select(n => n.Tag).Cast<ViewModelNode>().Where(x => x.Checked != CheckState.Checked).Any();
		}

		/// <summary>
		/// True if any node is not fully unchecked, so indeterminate nodes count as checked; false
		/// for an empty tree.
		/// </summary>
		public bool HasAnyCheckedNodes()
		{
			return TreeView.AllNodes.Select(n => n.Tag).Cast<ViewModelNode>().Where(x => x.Checked != CheckState.Unchecked).Any();
		}
		#endregion Private Methods

		#region Commands

		#region private fields

		/// <summary>
		/// Commands each handler defines, without duplicates; the dictionary is also the lock for
		/// registration, setup and queries.
		/// </summary>
		private Dictionary<ICommandHandler, List<DefineCommand>> _commandHandlerCommands;

		/// <summary>
		/// For each command ID, the handlers defining it in ascending priority order;
		/// OnCommandExecuted offers the command to them in that order.
		/// </summary>
		private Dictionary<CommandID, List<Tuple<int, ICommandHandler>>> _commandPriorityHandler;

		#endregion

		#region public methods

		/// <summary>
		/// Both maps are created lazily. Registering the same handler twice throws, since
		/// Dictionary.Add rejects the duplicate key. Menu commands are built only when
		/// SetupCommands runs from IPage.SetProvider, so handlers registered after that have no
		/// menu entries.
		/// </summary>
		public void RegisterCommandHandlers(ICommandHandler handler)
		{
			if (_commandHandlerCommands == null)
			{
				_commandHandlerCommands = new Dictionary<ICommandHandler, List<DefineCommand>>();
			}

			if (_commandPriorityHandler == null)
			{
				_commandPriorityHandler = new Dictionary<CommandID, List<Tuple<int, ICommandHandler>>>();
			}

			lock (_commandHandlerCommands)
			{
				var commands = new List<DefineCommand>();
				_commandHandlerCommands.Add(handler, commands);
				foreach (var item in handler.DefinedCommands)
				{
					if (!commands.Contains(item))
					{
						commands.Add(item);
					}

					if (!_commandPriorityHandler.ContainsKey(item.CommandId))
					{
						_commandPriorityHandler[item.CommandId] = new List<Tuple<int, ICommandHandler>>();
					}

					var l = _commandPriorityHandler[item.CommandId];

					l.Add(new Tuple<int, ICommandHandler>(item.Priority, handler));

					// Re-sorted on every add. Example: priorities 10 then 5 give [5, 10], so the
					// priority-5 handler is tried first. List.Sort is unstable, so equal
					// priorities have no guaranteed order.
					l.Sort((x, y) => x.Item1.CompareTo(y.Item1));
				}

				// Only the last deployment check handler registered is tracked for the spinner.
				if (handler is DeploymentCheckCommandHandler)
				{
				    _deploymentCheckCommandHandler = handler as DeploymentCheckCommandHandler;
				    _deploymentCheckCommandHandler.RunningChanged += DeploymentCheckCommandHandlerRunningChanged;
				}
			}
		}

	    private void DeploymentCheckCommandHandlerRunningChanged(object sender, bool e)
	    {
	        SetSpinner();
	    }

	    /// <summary>
	    /// Initializes each handler and creates one property-carrying menu command per new command
	    /// ID. A second pass initializes each handler again for every command ID it appears under,
	    /// so Initialize has to tolerate repeated calls. It ends by querying command state.
	    /// </summary>
	    private void SetupCommands()
		{
			if (_commandHandlerCommands == null)
			{
				return;
			}

			lock (_commandHandlerCommands)
			{
				foreach (var commands in _commandHandlerCommands)
				{
					commands.Key.Initialize(this);
					foreach (var item in commands.Value)
					{
						// The first definition of a command ID supplies its text and image; later
						// definitions of the same ID are routed only through the priority list.
						if (_menuCommandService.FindCommand(item.CommandId) == null)
						{
							var command = new PropertiesAwareMenuCommand(OnCommandExecuted, item.CommandId);
							command.Properties["Text"] = item.Text;
							command.Properties["Description"] = item.Description;
							command.Properties["Image"] = item.Image;
							command.Properties["DefinedCommand"] = item;
							command.Properties["ParentCommand"] = item.ParentCommand;
							command.Properties["ToolTipText"] = item.ToolTipText;
							command.Properties["HasDefaultAction"] = item.HasDefaultAction;
							_menuCommandService.AddCommand(command);
						}
					}
				}
			}

			lock (_commandPriorityHandler)
			{
				foreach (var handlers in _commandPriorityHandler.Values)
				{
					foreach (var item in handlers)
					{
						item.Item2.Initialize(this);
					}
				}
			}
			OnCommandQueryState();
		}

		/// <summary>
		/// Occurs when a command has been invoked
		/// </summary>
		/// <param name="sender">Command service</param>
		/// <param name="e">Event Handler</param>
		private void OnCommandExecuted(object sender, EventArgs e)
		{
			// Runs the invoked command through its priority list with a fresh CommandEventArgs per
			// handler, stopping at the first handler that marks it handled. Command state is
			// re-queried in finally, even if a handler throws.
			var menuCommand = sender as MenuCommand;
			if (menuCommand == null)
			{
				return;
			}

			try
			{
				foreach (var item in _commandPriorityHandler[menuCommand.CommandID].Select(x => x.Item2))
				{
					var eventArgs = new CommandEventArgs(menuCommand);
					item.ExecuteCommand(this, eventArgs);
					if (eventArgs.Handled)
					{
						if (_hostService != null)
						{
							_hostService.RefreshButtonState();
						}

						if (item is RemoveCommandHandler)
						{
							// Example: with _scrollRow 12 and 20 rows left, the node on row 12 is
							// scrolled to; with only 10 rows left, no scroll happens.
							if (_scrollRow < TreeView.RowCount)
							{
								var targetNode = TreeView.AllNodes.FirstOrDefault(x => x.Row == _scrollRow);

								if (targetNode == null)
								{
									targetNode = TreeView.AllNodes.LastOrDefault();
								}

							    TreeView.ScrollTo(targetNode);
							}
						}

					    break;
					}
				}
			}
			finally
			{
				OnCommandQueryState();
			}
		}

		/// <summary>
		/// Removes every registered menu command and empties both maps, so handlers must be
		/// registered and set up again before commands work.
		/// </summary>
		private void TeardownCommands()
		{
			if (_commandHandlerCommands == null)
			{
				return;
			}

			lock (_commandHandlerCommands)
			{
				foreach (var commands in _commandHandlerCommands)
				{
					foreach (var item in commands.Value)
					{
						MenuCommand command = _menuCommandService.FindCommand(item.CommandId);
						if (command != null)
						{
							_menuCommandService.RemoveCommand(command);
						}
					}
				}
				_commandHandlerCommands.Clear();
				_commandPriorityHandler.Clear();
			}
		}

	    /// <summary>
	    /// Returns before a provider is set, marshals to the UI thread with a blocking Invoke, and
	    /// asks each handler to query each of its own commands that has a menu command. A command
	    /// ID shared by two handlers is queried by both.
	    /// </summary>
	    internal void OnCommandQueryState()
		{
		    if (_provider == null)
		    {
		        return;
		    }

			if (InvokeRequired)
			{
				Invoke(new MethodInvoker(OnCommandQueryState));
				return;
			}
			try
			{
			    if (_commandHandlerCommands == null || _commandHandlerCommands.Count == 0)
			    {
			        return;
			    }

				lock (_commandHandlerCommands)
				{
					foreach (var commands in _commandHandlerCommands)
					{
						foreach (var item in commands.Value)
						{

							MenuCommand command = _menuCommandService.FindCommand(item.CommandId);
							if (command != null)
							{
								var eventArgs = new CommandEventArgs(command);
								commands.Key.QueryCommand(this, eventArgs);
							}
						}
					}
				}

			}
			catch (Exception ex)
			{
				_uiService.ShowError(ex, ex.Message, this.FindForm());
			}
		}
		#endregion private methods

		#endregion
		#region Public Variables

		public override string Text
		{
			get
			{
				return base.Text;
			}
			set
			{
				base.Text = value;
			}
		}

		/// <summary>
		/// Finish sets this after showing the variables dialog; the setter is internal.
		/// </summary>
		public bool VariablesSeen
		{
			get { return _variablesSeen; }
			internal set { _variablesSeen = value; }
		}

		/// <summary>
		/// Text of the label docked across the top of the control.
		/// </summary>
		public string Description
		{
			get { return lblTopDescr.Text; }
			set { lblTopDescr.Text = value; }
		}

		/// <summary>
		/// Stored and passed to model.Save when Finish writes the package.
		/// </summary>
		public void SetCertificateFile(X509Certificate2 certificate)
		{
			_signingCertificate = certificate;
		}

		public int HelpID { get; set; }

		/// <summary>
		/// Marshals to the UI thread, then disables the tree and toolbar and shows the wait cursor;
		/// SetUIAvailable reverses this.
		/// </summary>
		public void SetUIBusy()
		{
		    if (InvokeRequired)
		    {
		        Invoke((MethodInvoker)(() => { SetUIBusy(); }));
                return;
            }
            TreeView.Enabled = false;
            Toolbar.Enabled = false;
            Cursor = Cursors.WaitCursor;
		}

		public void SetUIAvailable()
		{
		    if (InvokeRequired)
		    {
		        Invoke((MethodInvoker)(() => { SetUIAvailable(); }));
                return;
            }
            Cursor = Cursors.Default;
            TreeView.Enabled = true;
            Toolbar.Enabled = true;
            // Needs _hostService, which is set by IPage.SetProvider.
            _hostService.RefreshButtonState();
        }

		public ViewModel ViewModel
		{
			get { return TreeView.Model as ViewModel; }
		}

        /// <summary>
        /// Set by the constructor; when true, the load handler shrinks the parent form before
        /// centring it.
        /// </summary>
        private bool _popupDialog;
		private DeploymentCheckCommandHandler _deploymentCheckCommandHandler;

		#endregion Public Variables

		#region Protected Methods

		#endregion Protected Methods

		#region Interface Implementations
		#region IPage

		private IServiceProvider _provider;
		private IQueryContext _queryContext;
		private IQueryContext _compareContext;
		ISelectionService _selectionService;
		private IDialogHostService _hostService;
		private IUIFrameworkService _uiService;
		private IAsyncTaskManagerService _asyncService;
		/// <summary>
		/// Stores the provider and fills only the services not already set, then builds the
		/// commands. A null provider is stored but nothing else happens.
		/// </summary>
		void IPage.SetProvider(IServiceProvider provider)
		{
			_provider = provider;
			if (_provider != null)
			{
				if (_selectionService == null)
				{
					_selectionService = _provider.GetService<ISelectionService>();
				}

				if (_menuCommandService == null)
				{
                    _provider.GetService<IServiceContainer>().AddService(typeof(IMenuCommandService), _menuCommandService);
                }

				if (_uiService == null)
				{
					_uiService = _provider.GetRequiredService<IUIFrameworkService>();
				}

				if (_hostService == null)
				{
					_hostService = _provider.GetRequiredService<IDialogHostService>();
				}

				SetupCommands();
			}
		}
		/// <summary>
		/// Closing is allowed exactly when cancelling is, which ValidateCancel always allows.
		/// </summary>
		bool IPage.ValidateClose()
		{
			return ((IPage)this).ValidateCancel();
		}

		/// <summary>
		/// Needs IPage.SetProvider first, since the async service comes from the provider.
		/// Subscribes the selection and checkbox handlers, activates the services and schedules
		/// analyse-all for the next idle. Calls should alternate with Deactivate, or the handlers
		/// are subscribed twice.
		/// </summary>
		public void Activate()
		{
			if (_asyncService == null)
			{
				_asyncService = _provider.GetService<IAsyncTaskManagerService>();
			}

			if (_selectionService != null)
			{
				_selectionService.SelectionChanged += OnSelectionChanged;
			}

			_menuCommandService.Activate();

			if (ncChecked != null)
			{
				ncChecked.CheckStateChanging += OnNodeCheckStateChanging;
			}
			if (ncDataChecked != null)
			{
				ncDataChecked.CheckStateChanging += OnDataNodeCheckStateChanging;
			}

			_asyncService.Activate();
		    SignalAnalyseOnIdle();
		}

        /// <summary>
        /// True from SignalAnalyseOnIdle until the idle work finishes, so the idle handler is
        /// scheduled at most once at a time.
        /// </summary>
        private bool _analayseAllSignalOnIdle;
	    private Action<TreeModelEventArgs> _removeNodesAction;
	    private Action<TreeModelEventArgs> _insertNodesAction;
        /// <summary>
        /// Runs once: it unsubscribes itself first, pumps pending messages, then on a pool thread
        /// waits one second, marks initialization complete and invokes AnalyzeAll for a ModelView
        /// unless the session excludes all. If the model or async service is unavailable, the flag
        /// stays true and later signals are ignored.
        /// </summary>
        private void Application_Idle(object sender, EventArgs e)
	    {
            Application.Idle -= Application_Idle;

            Application.DoEvents();

	        if (_model != null && _asyncService != null && _asyncService.IsAvailable)
            {
                //Fire the analyze all
                var svcModel = this.GetService<Session>();
                           
                // The AnalyzeAll command is invoked from this pool thread, not the UI thread.
                ThreadPool.QueueUserWorkItem(x =>
	            {
                    try
                    {
                        Thread.Sleep(1000);
                        if (_asyncService != null && _asyncService.IsAvailable)
                        {
                            _initializeComplete = true;
                        }
                        if (_model is ModelView && !svcModel.ExcludeAll)
                        {
                            var analyseCommand = _menuCommandService.FindCommand(UICommands.AnalyzeAll);
                            if (analyseCommand != null)
                            {
                                analyseCommand.Invoke();
                            }
                        }
                        _analayseAllSignalOnIdle = false;
                    }
                    catch (Exception ex)
                    {
                        _uiService.ShowError(ex, ex.Message, this.FindForm());
                    }
                });
	        }
	    }

	    public bool SetMinimumSizeToInitialSize { get; set; }

        public bool AnalyseAllSignalOnIdle
        {
            get { return _analayseAllSignalOnIdle; }
        }

	    /// <summary>
	    /// Schedules Application_Idle once; repeated calls before it runs change nothing.
	    /// </summary>
	    public void SignalAnalyseOnIdle()
	    {
	        if (_analayseAllSignalOnIdle)
	        {
	            return;
	        }

	        _analayseAllSignalOnIdle = true;

	        Application.Idle += Application_Idle;
	    }

	    /// <summary>
	    /// Undoes Activate. It cancels the pending idle work, withdraws the menu command service
	    /// from the container and detaches model events. It also clears the subscription flag so
	    /// the next SetModel subscribes again. Needs Activate to have run, since it uses the async
	    /// service.
	    /// </summary>
	    public void Deactivate()
		{
            Application.Idle -= Application_Idle;

			_asyncService.Deactivate();

            if (_selectionService != null)
			{
				_selectionService.SelectionChanged -= OnSelectionChanged;
			}

            if (_menuCommandService != null)
            {
                _menuCommandService.Deactivate();
				_provider.GetService<IServiceContainer>().RemoveService(typeof(IMenuCommandService), false);
            }

			if (ncChecked != null)
			{
				ncChecked.CheckStateChanging -= OnNodeCheckStateChanging;
			}
			if (ncDataChecked != null)
			{
				ncDataChecked.CheckStateChanging -= OnDataNodeCheckStateChanging;
			}
			if (_treeEventsSubscribed && TreeView.Model != null)
			{
				TreeView.Model.NodesInserted -= OnTreeModelNodesInserted;
				TreeView.Model.NodesRemoved -= OnTreeModelNodesRemoved;
				TreeView.Model.NodesChanged -= OnTreeModelNodesChanged;
				_treeEventsSubscribed = false;
			}
			TreeView.SpinnerActive = false;
		}

		/// <summary>
		/// Dirty when the root wraps an underlying item and has at least one child.
		/// </summary>
		bool IPage.IsDirty
		{
			get 
			{
			    return _model.RootNode.UnderlyingItem != null && _model.RootNode.Nodes.Count > 0;
			}
		}

		/// <summary>
		/// Optional accept check; ValidateAccept returns its result, or true when it is not set.
		/// </summary>
		public Func<bool> ValidatetFunc;
		private Action _queryCommandStateAction;
		
		public bool ValidateAccept()
		{
			if (ValidatetFunc != null)
				return ValidatetFunc();
			
				return true;
		}

		/// <summary>
		/// Cancels any running comparison and validation, showing a message in the host spinner for
		/// each, then clears the text, cancels queued async work and stops the spinner. It always
		/// allows the cancel.
		/// </summary>
		public bool Cancel()
		{
			this.InvokeLostFocus(this, EventArgs.Empty);
			IDialogHostService hostService = this.GetService<IDialogHostService>();
			if (_model != null)
			{
				var session = this.GetService<Session>();
				if (session != null)
				{
					if (session.ComparisonInProgress)
					{
						if (hostService != null)
						{
							hostService.SpinnerText = Properties.Resources.CancelComparisonMessage;
						}
						session.CancelCompare();
					}
					if (session.ValidationInProgress)
					{
						if (hostService != null)
						{
							hostService.SpinnerText = Properties.Resources.CancelValidationMessage;
						}
						session.CancelValidate();
					}
					if (hostService != null)
					{
						hostService.SpinnerText = String.Empty;
					}
				}
			}
			_asyncService.Cancel();
			if (hostService != null)
			{
				hostService.SpinnerActive = false;
			}
			return true;
		}
		public bool ValidateCancel()
		{
			return true;
		}

		/// <summary>
		/// For a compared ModelView, it publishes the model under "ModelView" and aborts if the
		/// deployment intent is not confirmed. Next it may show the variables dialog. Then, when
		/// packaging settings name a file, it prepares the model and saves it. The session is
		/// synchronized in finally on every path, including aborts and throws.
		/// </summary>
		public bool Finish()
		{
			this.InvokeLostFocus(this, EventArgs.Empty);

			try
			{
			    if (TreeView.Model is ModelView && ((ModelView)TreeView.Model).CompareContext != null)
			    {
                    var dictionaryService = _provider.GetService<IDictionaryService>();
			        if (dictionaryService != null)
			        {
			            dictionaryService.SetValue("ModelView", (ModelView)TreeView.Model);
			        }

			        if (this.GetService<Session>() != null)
			        {
			            if (!CheckDeploymentIntentions())
			            {
			                return false;
			            }
			        }
                }
                // Only on the first Finish after a compared bind, and only if the model has
                // Variable members. The dialog's result is returned directly, so that call does
                // not save the package.
                if (!_variablesSeen)
				{
				    _variablesSeen = true;
					Model queryModel = (Model)ViewModel.QueryContext;
				    if (queryModel.Where(x => x is Variable).Any())
					{
						using (IDialogHostService hostDialog = UIManagerService.CreateDialog(_provider))
						{
							Variables variablesControl = new Variables(queryModel, true, true);
							hostDialog.Page = variablesControl;

							if (hostDialog.ShowDialog(this.FindForm()) == DialogResult.OK)
							{
							    return true;
							}

							return false;
						}
					}
				}


				// With no packaging settings or no file name, Finish succeeds without writing
				// anything.
				var settings = _provider.GetService<PackagingSettings>();

				if (settings != null)
				{

					var fileName = settings.FileName;
					if (fileName != null)
					{
						var model = (Model)_model.QueryContext;
						// The package name is the file name without extension, so a file named
						// Orders.pkg gives the name Orders.
						model.Name = Path.GetFileNameWithoutExtension(fileName);
						model.Description = settings.Description;
                        RemoveAssociationBetweenAbstractSmo(model);
					    ApplyActionToServiceInstance(model);

						var session = this.GetService<Deployment.Management.Session>();
					    // Session validation results are copied only when the model has none yet.
					    // If any are errors, the user must confirm; OK marks the model as advanced
					    // mode, and Cancel aborts before saving.
					    if (session != null && 
                            session.ValidationResults != null && 
                            session.ValidationResults.Any() &&
							!model.ValidationResults.Any()
                            )
                        {
                            if (session.ValidationResults.ErrorCount > 0)
                            {
                                    var userChoice = _uiService.ShowMessage(
	                                    Properties.Resources.BrokenSourcePackagingMessage,
	                                    Properties.Resources.BrokenSourceTitle,
	                                    MessageBoxIcon.Exclamation,
	                                    ExtendedMessageBoxButtons.OKCancel,
	                                    this.FindForm()
	                                    );

                                    if (userChoice == DialogResult.Cancel)
	                                    return false;

                                model.ModelProperties["AdvancedMode"] = "1";
                            }
                            foreach (var validationResult in session.ValidationResults)
                            {
                                model.ValidationResults.Add(validationResult);
                            }
                        }

				        if (_model is ModelView)
				        {
				            var defaultNode = ((ModelView) _model).DefaultNode;
                            // "0" stands for no default page; otherwise the default node's
                            // underlying item ID is stored.
                            model.ModelProperties[Resources.DefaultPageSettingName] = defaultNode == null ? "0" : defaultNode.UnderlyingItem.Id.ToString();
				        }
                        
                        // FileMode.Create overwrites an existing file of the same name.
                        using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite))
						{
							model.Save(stream, _signingCertificate);
						}

						try
						{
							// Ctrl+Alt held at finish writes a graph with DgmlWriter, Ctrl alone
							// uses DgmlWriter2, and no Ctrl writes no graph. A missing or
							// unloadable assembly shows an error and closes all forms; any other
							// error propagates.
							if ((ModifierKeys & Keys.Control) == Keys.Control &&
								(ModifierKeys & Keys.Alt) == Keys.Alt)
							{
								DgmlWriter.WriteDgml(model, fileName);
							}

							if ((ModifierKeys & Keys.Control) == Keys.Control &&
								(ModifierKeys & Keys.Alt) != Keys.Alt)
							{
								DgmlWriter2.WriteDgml(model, fileName);
							}
						}
						catch (Exception ex)
						{

							if (ex is FileNotFoundException || ex is FileLoadException)
							{
								var uiService = _provider.GetService<IUIFrameworkService>();
								uiService.ShowError(Properties.Resources.FileNotFoundExceptionErrorMessageTitle, Properties.Resources.MissingDGMLErrorMessage, String.Empty, uiService.OpenForms.FirstOrDefault());
								//Close all the forms since we dont want to allow the user to continue with a dependency.
								uiService.SetUIDirty(false);
								uiService.CloseAllForms();
							}
							else
							{
								throw;
							}
						}

						// Remembers the package's folder in the data store.
						var dataStoreService = _provider.GetService<IDataStoreService>();
						if (dataStoreService != null)
						{
							dataStoreService.SetValue(Resources.LocationStoreConstant, Path.GetDirectoryName(fileName));
						}
						return true;
					}

					return true;
				}

				return true;
			}
			finally
			{
				var session = this.GetService<Deployment.Management.Session>();
				if (session != null)
				{
					session.Synchronize();
				}
			}
		}


		/// <summary>
		/// Finish calls this only when a Session service exists. With no stored option, the intent
		/// defaults to DeployNewAndInvalidButMergeOthers, which passes. The other two intents warn
		/// when a deployable item's comparison result contradicts them, and only OK lets Finish
		/// continue.
		/// </summary>
		private bool CheckDeploymentIntentions()
		{
			var session = this.GetService<Deployment.Management.Session>();
			Model mod = (Model)session.Model;
			DeploymentIntent deploymentIntent = session.GetOption("DeploymentIntent", DeploymentIntent.DeployNewAndInvalidButMergeOthers);
			var deployableItems = GetDeployableNonAbstractArtifacts(mod);
			switch (deploymentIntent)
			{
				case (DeploymentIntent.DeployAsNewOnly):


					// Deploy-as-new warns when an item set to create or overwrite already has a
					// target, or when any item is unresolved.
					if (deployableItems.Select(z => session.ComparisonResults[z.Id]).Where(x => ((x.Resolution == ConflictResolution.CreateNew || x.Resolution == ConflictResolution.Overwrite) && x.Target != null) || x.Resolution == ConflictResolution.NotResolved).Any())
					{
						if (_uiService.ShowMessage(Properties.Resources.ExistingArtifactsForNewWarning, Properties.Resources.PleaseConfirm, MessageBoxIcon.None, ExtendedMessageBoxButtons.OKCancel, FindForm()) == DialogResult.OK)
						{
							return true;
						}

						return false;
					}

				    return true;

				case (DeploymentIntent.DeployAsSelectivelyOverwriteOnly):

					// Selective overwrite warns when an item set to create or overwrite has no
					// existing target.
					if (deployableItems.Select(z => session.ComparisonResults[z.Id]).Where(x => (x.Resolution == ConflictResolution.CreateNew || x.Resolution == ConflictResolution.Overwrite) && x.Target == null).Any())
					{
						if (_uiService.ShowMessage(Properties.Resources.NewArtifactsForExistingWarning, Properties.Resources.PleaseConfirm, MessageBoxIcon.None, ExtendedMessageBoxButtons.OKCancel, FindForm()) == DialogResult.OK)
						{
							return true;
						}

						return false;
					}

				    return true;

				case (DeploymentIntent.DeployNewAndInvalidButMergeOthers):
					return true;

				default:
					return true;
			}
		}

		/// <summary>
		/// Members flagged AlwaysDeploy, not Abstract, and inheriting from one of the eight named
		/// base types in their namespaces.
		/// </summary>
		private IEnumerable<ComplexType> GetDeployableNonAbstractArtifacts(Model model)
		{
			return model.Members.OfType<ComplexType>()
				.Where(x => x.Flags.Contains(ComplexTypeFlags.AlwaysDeploy) && !x.Flags.Contains(ComplexTypeFlags.Abstract)
				&& (x.IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects")
				|| x.IsInheritedFrom("ServiceObject", "urn:SourceCode/SmartObjects")
				|| x.IsInheritedFrom("SmartObjectData", "urn:SourceCode/SmartObjects")
				|| x.IsInheritedFrom("Form", "urn:SourceCode/SmartForms")
				|| x.IsInheritedFrom("View", "urn:SourceCode/SmartForms")
				|| x.IsInheritedFrom("Style Profile", "urn:SourceCode/SmartForms")
				|| x.IsInheritedFrom("Workflow", "urn:SourceCode/Workflow")
				|| x.IsInheritedFrom("Process", "urn:SourceCode/Workflow")));
		}


		/// <summary>
		/// The three view-model service types all resolve to the bound model, and the menu service
		/// to this control's own. Anything else goes to the host provider, or resolves to null
		/// before one is set.
		/// </summary>
		object IServiceProvider.GetService(Type serviceType)
		{
			if (typeof(IViewModel) == serviceType)
			{
				return _model;
			}

			if (typeof(ViewModel) == serviceType)
			{
				return _model;
			}

			if (typeof(IModelView) == serviceType)
			{
				return _model;
			}

			if (typeof(ITreeViewEventsProvider) == serviceType)
			{
				return this;
			}

			if (typeof(IMenuCommandService) == serviceType)
			{
				return _menuCommandService;
			}

			if (_provider != null)
			{
			    return _provider.GetService(serviceType);
			}

		    return null;
		}

		/// <summary>
		/// Node clicks and double-clicks in the side trees take the same path as plain mouse
		/// clicks.
		/// </summary>
		private void SecondaryTreeView_NodeMouseClick(object sender, TreeNodeAdvMouseEventArgs e)
		{
			SecondaryTreeView_MouseClick(sender, e);
		}
		
		private void SecondaryTreeView_NodeMouseDoubleClick(object sender, TreeNodeAdvMouseEventArgs e)
		{
			SecondaryTreeView_MouseClick(sender, e);
		}

		/// <summary>
		/// A right-click or double-click makes the side tree the selection source, so the side
		/// pages are not refilled. TreeView_MouseClick then opens the context menu on a
		/// right-click.
		/// </summary>
		private void SecondaryTreeView_MouseClick(object sender, MouseEventArgs e)
		{
			if (_menuCommandService.Visible)
			{
				_menuCommandService.Hide();
			}

			if (e.Button == MouseButtons.Right || e.Clicks == 2)
			{
				OnTreeSelectionChanged(sender, e);
				TreeView_MouseClick(sender, e);
			}
		}

		/// <summary>
		/// Bounds of the last context menu shown; TreeView_MouseClick hides the menu when a later
		/// click lands outside them.
		/// </summary>
		private Rectangle _contextMenuBounds;

		/// <summary>
		/// Uses the screen cursor position for the menu and stores its bounds for the hide test
		/// above.
		/// </summary>
		private void TreeView_MouseClick(object sender, MouseEventArgs e)
		{
			if (_menuCommandService.Visible)
			{
				if (e.X < _contextMenuBounds.X
					|| e.X > _contextMenuBounds.X + _contextMenuBounds.Width
					|| e.Y < _contextMenuBounds.Y
					|| e.Y > _contextMenuBounds.Y + _contextMenuBounds.Height)
					_menuCommandService.Hide();
			}

			if (e.Button == MouseButtons.Right)
			{
				var mousePos = Control.MousePosition;
				_menuCommandService.ShowContextMenu(StandardCommands.PropertiesWindow, mousePos.X, mousePos.Y);
				_contextMenuBounds = _menuCommandService.Bounds;
			}
		}

		#region ITreeViewEventsProvider
		/// <summary>
		/// Each subscription is fanned out to the main, properties, used-by and dependencies trees;
		/// the data tree is not included.
		/// </summary>
		event MouseEventHandler ITreeViewEventsProvider.MouseClick
		{
			add
			{
				TreeView.MouseClick += value;
				PropertiesTreeView.MouseClick += value;
				UsedByTreeView.MouseClick += value;
				DependenciesTreeView.MouseClick += value;
			}
			remove
			{
				TreeView.MouseClick -= value;
				PropertiesTreeView.MouseClick -= value;
				UsedByTreeView.MouseClick -= value;
				DependenciesTreeView.MouseClick -= value;
			}
		}

		event MouseEventHandler ITreeViewEventsProvider.MouseDoubleClick
		{
			add
			{
				TreeView.MouseDoubleClick += value;
				PropertiesTreeView.MouseDoubleClick += value;
				UsedByTreeView.MouseDoubleClick += value;
				DependenciesTreeView.MouseDoubleClick += value;
			}
			remove
			{
				TreeView.MouseDoubleClick -= value;
				PropertiesTreeView.MouseDoubleClick -= value;
				UsedByTreeView.MouseDoubleClick -= value;
				DependenciesTreeView.MouseDoubleClick -= value;
			}
		}

		event EventHandler<TreeNodeAdvMouseEventArgs> ITreeViewEventsProvider.NodeMouseClick
		{
			add
			{
				TreeView.NodeMouseClick += value;
				PropertiesTreeView.NodeMouseClick += value;
				UsedByTreeView.NodeMouseClick += value;
				DependenciesTreeView.NodeMouseClick += value;
			}
			remove
			{
				TreeView.NodeMouseClick -= value;
				PropertiesTreeView.NodeMouseClick -= value;
				UsedByTreeView.NodeMouseClick -= value;
				DependenciesTreeView.NodeMouseClick -= value;
			}
		}

		event EventHandler<TreeNodeAdvMouseEventArgs> ITreeViewEventsProvider.NodeMouseDoubleClick
		{
			add
			{
				TreeView.NodeMouseDoubleClick += value;
				PropertiesTreeView.NodeMouseDoubleClick += value;
				UsedByTreeView.NodeMouseDoubleClick += value;
				DependenciesTreeView.NodeMouseDoubleClick += value;
			}
			remove
			{
				TreeView.NodeMouseDoubleClick -= value;
				PropertiesTreeView.NodeMouseDoubleClick -= value;
				UsedByTreeView.NodeMouseDoubleClick -= value;
				DependenciesTreeView.NodeMouseDoubleClick -= value;
			}
		}

		/// <summary>
		/// Key events fan out to the same four trees, so a Delete in a side tree also reaches
		/// subscribers.
		/// </summary>
		event KeyEventHandler ITreeViewEventsProvider.KeyDown
		{
			add
			{
				TreeView.KeyDown += value;
				PropertiesTreeView.KeyDown += value;
				UsedByTreeView.KeyDown += value;
				DependenciesTreeView.KeyDown += value;
			}
			remove
			{
				TreeView.KeyDown -= value;
				PropertiesTreeView.KeyDown -= value;
				UsedByTreeView.KeyDown -= value;
				DependenciesTreeView.KeyDown -= value;
			}
		}

		event KeyPressEventHandler ITreeViewEventsProvider.KeyPress
		{
			add
			{
				TreeView.KeyPress += value;
				PropertiesTreeView.KeyPress += value;
				UsedByTreeView.KeyPress += value;
				DependenciesTreeView.KeyPress += value;
			}
			remove
			{
				TreeView.KeyPress -= value;
				PropertiesTreeView.KeyPress -= value;
				UsedByTreeView.KeyPress -= value;
				DependenciesTreeView.KeyPress -= value;
			}
		}

		event KeyEventHandler ITreeViewEventsProvider.KeyUp
		{
			add
			{
				TreeView.KeyUp += value;
				PropertiesTreeView.KeyUp += value;
				UsedByTreeView.KeyUp += value;
				DependenciesTreeView.KeyUp += value;
			}
			remove
			{
				TreeView.KeyUp -= value;
				PropertiesTreeView.KeyUp -= value;
				UsedByTreeView.KeyUp -= value;
				DependenciesTreeView.KeyUp -= value;
			}
		}


		#endregion

		#endregion Interface Implementations


		/// <summary>
		/// Records the parent form's centre, and for popup dialogs shrinks the form, pumping
		/// messages in between, and re-lays columns before re-centring. Example: an 800x600 form at
		/// (100, 50) has centre (500, 350). It becomes 760x575 and moves to Left 500 - 380 = 120,
		/// Top 350 - 287 = 63.
		/// </summary>
		private void ModelTreeControl_Load(object sender, EventArgs e)
		{
			// Let Winforms do its sizing.
			var parentForm = FindForm();
			var parentCenterX = parentForm.DesktopBounds.Left + (parentForm.Width / 2);
			var parentCenterY = parentForm.DesktopBounds.Top + (parentForm.Height / 2);

			if (_popupDialog)
			{
				parentForm.Width = parentForm.Width - 15;

				Application.DoEvents();

				parentForm.Width = parentForm.Width - 25;
				parentForm.Height = parentForm.Height - 25;

				ResizeTreeViewColumns();
			}

			var parentHalfWidth = parentForm.Width / 2;
			var parentHalfHeight = parentForm.Height / 2;
			parentForm.Left = parentCenterX - parentHalfWidth;
			parentForm.Top = parentCenterY - parentHalfHeight;

		}

		/// <summary>
		/// Expanding can change which commands apply, so state is re-queried.
		/// </summary>
		private void TreeView_Expanded(object sender, TreeViewAdvEventArgs e)
		{
			_queryCommandStateAction();
		}
		
		public string SpinnerText
		{
			get { return TreeView.SpinnerText; }
			set { TreeView.SpinnerText = value; }
		}


		/// <summary>
		/// The setter also disables the main tree while the spinner shows.
		/// </summary>
		public bool SpinnerActive
		{
			get
			{
				return TreeView.SpinnerActive;
			}
			set
			{
				TreeView.SpinnerActive = value;
                TreeView.Enabled = !value;
			}
		}

		/// <summary>
		/// Clicks on the properties tree, toolbar and top label all just close an open context
		/// menu.
		/// </summary>
		private void PropertiesTreeView_Click(object sender, EventArgs e)
		{
			if (_menuCommandService.Visible)
			{
				_menuCommandService.Hide();
			}
		}

		private void Toolbar_Click(object sender, EventArgs e)
		{
			if (_menuCommandService.Visible)
			{
				_menuCommandService.Hide();
			}
		}

		private void lblTopDescr_Click(object sender, EventArgs e)
		{
			if (_menuCommandService.Visible)
			{
				_menuCommandService.Hide();
			}
		}

        /// <summary>
        /// Set by the idle analyse thread once the async service is available, or directly through
        /// the property.
        /// </summary>
        private bool _initializeComplete;
        public bool InitializationComplete
        {
			get { return _initializeComplete; }
			set { _initializeComplete = value; }
		}


		/// <summary>
		/// Lets the host re-evaluate its buttons once the tree finishes its first load.
		/// </summary>
		private void TreeView_InitialLoadComplete(object sender, EventArgs e)
		{
			if (_hostService != null)
			{
				_hostService.RefreshButtonState();
			}
		}

        /// <summary>
        /// Row recorded on each tree selection and used to scroll after a remove command.
        /// </summary>
        private int _scrollRow = 0;

        private X509Certificate2 _signingCertificate;
        /// <summary>
        /// Reacts only to clicks on a hyperlinked Status cell. For a compared model node, it shows
        /// the comparison message, taking a member reference's linked node when present. Otherwise
        /// it opens a dialog with the node's validation results.
        /// </summary>
        private void TreeView_NodeMouseClick(object sender, TreeNodeAdvMouseEventArgs e)
        {
            Session session = _provider.GetService<Session>();
            if (e.Control == ncStatus && e.Node != null && e.Node.Tag is ViewModelNode && ((ViewModelNode)e.Node.Tag).StatusIsHyperlink)
            {
                if (e.Node.Tag is ModelViewNodeBase)
                {
                    ModelViewNodeBase target = (ModelViewNodeBase)e.Node.Tag;
                    if (target.Model != null && target.Model.CompareContext != null)
                    {
                        ComparisonResult comparison = null;
                        if (target is MemberRefNode && ((MemberRefNode)target).LinkedNode != null)
                        {
                            comparison = ((MemberRefNode)target).LinkedNode.ComparisonResult;
                        }
                        else
                        {
                            comparison = target.ComparisonResult;
                        }
                        if (comparison != null)
                        {
                            _uiService.ShowError(target.Status, comparison.Message, string.Empty, this.FindForm());
                        }
                    }
                    else
                    {
                        using (IDialogHostService dialog = UIManagerService.CreateDialog(this._provider))
                        {
                            dialog.DialogButtons = DialogButtons.OK;
                            dialog.BorderStyle = FormBorderStyle.Sizable;
                            dialog.CalculateSize = true;
                            IValidationResults results = null;
                            if (target is MemberRefNode && ((MemberRefNode)target).LinkedNode != null)
                            {
                                results = ((MemberRefNode)target).LinkedNode.ValidationResults;
                            }
                            else
                            {
                                results = target.ValidationResults;
                            }
                            if (results != null)
                            {
                                // One result gets a detail page and several get a list page; with
                                // zero results, the dialog opens with no page.
                                if (results.Count == 1)
                                {
                                    dialog.Page = new AdditionalErrorDetailsPage(results.First());
                                }
                                else if (results.Count > 0)
                                {
                                    dialog.Page = new ErrorsWarningsPage(new ValidationDetailsView(target.UnderlyingItem as ITypedItem, results));
                                }
                                dialog.ShowDialog(this.FindForm());
                            }
                        }
                    }
                }
                else if (e.Node.Tag is AddItemViewNodeBase)
                {
                    AddItemViewNodeBase target = (AddItemViewNodeBase)e.Node.Tag;
                    using (IDialogHostService dialog = UIManagerService.CreateDialog(this._provider))
                    {
                        dialog.DialogButtons = DialogButtons.OK;
                        dialog.BorderStyle = FormBorderStyle.Sizable;
                        dialog.CalculateSize = true;
                        IValidationResults results = target.ValidationResults;
                        if (results.Count == 1)
                        {
                            dialog.Page = new AdditionalErrorDetailsPage(results.First());
                        }
                        else if (results.Count > 0)
                        {
                            dialog.Page = new ErrorsWarningsPage(new ValidationDetailsView(target.UnderlyingItem as ITypedItem, results));
                        }
                        dialog.ShowDialog(this.FindForm());
                    }
                }
            }
        }

        /// <summary>
        /// Drops association types whose typed property references all fail to resolve to a
        /// non-abstract member with the same name and namespace. An association with no typed
        /// references is also dropped. Removal happens after the scan, so Members is not changed
        /// while it is being read.
        /// </summary>
        private void RemoveAssociationBetweenAbstractSmo(Model model)
        {
            var removeModelItems = new List<ComplexType>();
            var items = model.Members.OfType<ComplexType>().Where(item => item.IsInheritedFrom("SmartObject Association", "urn:SourceCode/SmartObjects")).ToList();
            foreach (var item in items)
            {
                var remove = true;
                foreach (var propertyRef in item.References.OfType<PropertyRef>().Where(x => x.Target is ITypedItem).ToList())
                {
                    var refTarget = propertyRef.Target as ITypedItem;
                    if (refTarget != null)
                    {
                        var complexType = model.Members.OfType<ComplexType>().Where(complex => complex.Name == refTarget.Name && complex.Namespace == refTarget.Namespace).FirstOrDefault();
                        if (complexType != null && !complexType.Flags.Contains(ComplexTypeFlags.Abstract))
                        {
                            remove = false;
                            break;
                        }
                    }
                }

                if (remove)
                {
                    removeModelItems.Add(item);
                }
            }

            foreach (var item in removeModelItems)
            {
                model.Members.Remove(item);
            }
        }

        protected void ApplyActionToServiceInstance(Model model)
        {
            //Removes the necessity of needing a host asssembly path to resolve the service type.

            var applicableItems =
                model.Members.OfType<ComplexType>()
                    .Where(x => x.IsInheritedFrom("Service Instance", "urn:SourceCode/SmartObjects"));

            // Returns before opening a changeset when no member inherits from Service Instance;
            // otherwise all matches are flagged in one committed changeset.
            if (!applicableItems.Any())
            {
                return;
            }

            using (var changeset = model.CreateChangeset("Package by reference SI update."))
            {
                foreach (var item in applicableItems)
                {
                    item.Flags |= ComplexTypeFlags.PackageByReference;
                }
                changeset.Commit();
            }
        }
	    #endregion IPage

	    /// <summary>
	    /// Detaching the static event matters because a static publisher keeps every subscriber
	    /// reachable. The control also disposes the view model, so a model passed in should not be
	    /// reused afterwards. The fields are nulled whether or not disposing is true.
	    /// </summary>
	    protected override void Dispose(bool disposing)
	    {
	        if (disposing)
	        {
	            
	            if (_menuCommandService != null)
	            {
	                _menuCommandService.Dispose();
	            }

	            AnalyseCommandHandler.BusyAnalysingChanged -= BusyAnalysingChanged;

	            if (components != null)
	            {
	                components.Dispose();
	            }

	            if (Toolbar != null)
	            {
	                Toolbar.Dispose();
	            }

	            if (TreeView != null)
	            {
	                TreeView.Dispose();
	            }

	            if (PropertiesTreeView != null)
	            {
	                PropertiesTreeView.Dispose();
	            }

	            if (UsedByTreeView != null)
	            {
	                UsedByTreeView.Dispose();
	            }

	            if (DependenciesTreeView != null)
	            {
	                DependenciesTreeView.Dispose();
	            }

	            TeardownCommands();

	            if (_model != null)
	            {
                    _model.Dispose();
	            }
	        }

	        _selectionService = null;
	        _menuCommandService = null;
	        _asyncService = null;
	        _model = null;
	        _provider = null;
	        _queryContext = null;
	        _compareContext = null;
	        _menuCommandService = null;

	        base.Dispose(disposing);
	    }

	    #region InitializeComponent

        /// <summary>
        /// Designer-generated layout. The order of Columns.Add and NodeControls.Add calls fixes the
        /// indices the constructor uses, and the data and dependencies trees share the same two
        /// TreeColumn objects.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModelTreeControl));
            this.tsbAssignVariable = new System.Windows.Forms.ToolStripMenuItem();
            this.Toolbar = new System.Windows.Forms.ToolStrip();
            this.tsbAddItem = new System.Windows.Forms.ToolStripButton();
            this.tsbCheckAllDiv = new System.Windows.Forms.ToolStripSeparator();
            this.tsbCheckAll = new System.Windows.Forms.ToolStripButton();
            this.tsbUncheckAll = new System.Windows.Forms.ToolStripButton();
            this.tsbRemoveDiv = new System.Windows.Forms.ToolStripSeparator();
            this.tsbRemove = new System.Windows.Forms.ToolStripButton();
            this.tsbRemoveAll = new System.Windows.Forms.ToolStripButton();
            this.tsbAnalyzeAllDiv = new System.Windows.Forms.ToolStripSeparator();
            this.tsbAnalyzeAll = new System.Windows.Forms.ToolStripButton();
            this.tsbConfigureDiv = new System.Windows.Forms.ToolStripSeparator();
            this.tsbConfigure = new System.Windows.Forms.ToolStripButton();
            this.tsbVariablesDiv = new System.Windows.Forms.ToolStripSeparator();
            this.tsbShowVariables = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbRefreshAll = new System.Windows.Forms.ToolStripButton();
            this.tsbFilterOptions = new System.Windows.Forms.ToolStripSplitButton();
            this.tsbGroupBy = new System.Windows.Forms.ToolStripMenuItem();
            this.tsbGroupByStructure = new System.Windows.Forms.ToolStripMenuItem();
            this.tsbGroupByType = new System.Windows.Forms.ToolStripMenuItem();
            this.tsbGroupByDiv = new System.Windows.Forms.ToolStripSeparator();
            this.tsbFilter = new System.Windows.Forms.ToolStripMenuItem();
            this.tsbFilterNone = new System.Windows.Forms.ToolStripMenuItem();
            this.tsbFilterDepItems = new System.Windows.Forms.ToolStripMenuItem();
            this.tsbfilterOnConflicts = new System.Windows.Forms.ToolStripMenuItem();
            this.lblTopDescr = new System.Windows.Forms.Label();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.TreeView = new SourceCode.Management.Controls.Tree.TreeViewAdv();
            this.PropertiesTabControl = new System.Windows.Forms.TabControl();
            this.PropertiesTabPage = new System.Windows.Forms.TabPage();
            this.PropertiesTreeView = new SourceCode.Management.Controls.Tree.TreeViewAdv();
            this.DataTabPage = new System.Windows.Forms.TabPage();
            this.DataTreeView = new SourceCode.Management.Controls.Tree.TreeViewAdv();
            this.DependenciesTabPage = new System.Windows.Forms.TabPage();
            this.DependenciesTreeView = new SourceCode.Management.Controls.Tree.TreeViewAdv();
            this.UsedByTabPage = new System.Windows.Forms.TabPage();
            this.UsedByTreeView = new SourceCode.Management.Controls.Tree.TreeViewAdv();
            this.tcName = new SourceCode.Management.Controls.Tree.TreeColumn();
            this.tcType = new SourceCode.Management.Controls.Tree.TreeColumn();
            this.tcStatusDescription = new SourceCode.Management.Controls.Tree.TreeColumn();
            this.tcStatus = new SourceCode.Management.Controls.Tree.TreeColumn();
            this.ncExpandingIcon = new SourceCode.Management.Controls.Tree.NodeControls.ExpandingIcon();
            this.colPropName = new SourceCode.Management.Controls.Tree.TreeColumn();
            this.colPropValue = new SourceCode.Management.Controls.Tree.TreeColumn();
            this.colPropType = new SourceCode.Management.Controls.Tree.TreeColumn();
            this.nodeIcon1 = new SourceCode.Management.Controls.Tree.NodeControls.NodeIcon();
            this.nodeTextBox1 = new SourceCode.Management.Controls.Tree.NodeControls.NodeTextBox();
            this.nodeTextBox2 = new SourceCode.Management.Controls.Tree.NodeControls.NodeTextBox();
            this.nodeTextBox3 = new SourceCode.Management.Controls.Tree.NodeControls.NodeTextBox();
            this.ncChecked = new SourceCode.Management.Controls.Tree.NodeControls.NodeCheckBox();
            this.ncImage = new SourceCode.Management.Controls.Tree.NodeControls.NodeIcon();
            this.ncName = new SourceCode.Management.Controls.Tree.NodeControls.NodeTextBox();
            this.ncType = new SourceCode.Management.Controls.Tree.NodeControls.NodeTextBox();
            this.ncStatusDescription = new SourceCode.Management.Controls.Tree.NodeControls.NodeTextBox();
            this.ncStatusImage = new SourceCode.Management.Controls.Tree.NodeControls.NodeIcon();
            this.ncStatus = new SourceCode.Management.Controls.Tree.NodeControls.NodeTextBox();
            this.tcPropName = new SourceCode.Management.Controls.Tree.TreeColumn();
            this.tcPropType = new SourceCode.Management.Controls.Tree.TreeColumn();
            this.tcPropValue = new SourceCode.Management.Controls.Tree.TreeColumn();
            this.ncPropStatusImage = new SourceCode.Management.Controls.Tree.NodeControls.NodeIcon();
            this.ncPropIcon = new SourceCode.Management.Controls.Tree.NodeControls.NodeIcon();
            this.ncPropName = new SourceCode.Management.Controls.Tree.NodeControls.NodeTextBox();
            this.ncPropType = new SourceCode.Management.Controls.Tree.NodeControls.NodeTextBox();
            this.ncPropValue = new SourceCode.Management.Controls.Tree.NodeControls.NodeTextBox();
            this.tcUseName = new SourceCode.Management.Controls.Tree.TreeColumn();
            this.tcUseType = new SourceCode.Management.Controls.Tree.TreeColumn();
            this.ncUsedIcon = new SourceCode.Management.Controls.Tree.NodeControls.NodeIcon();
            this.ncUseName = new SourceCode.Management.Controls.Tree.NodeControls.NodeTextBox();
            this.ncUseType = new SourceCode.Management.Controls.Tree.NodeControls.NodeTextBox();
            this.tcDataName = new SourceCode.Management.Controls.Tree.TreeColumn();
            this.tcDataType = new SourceCode.Management.Controls.Tree.TreeColumn();
            this.ncDataChecked = new SourceCode.Management.Controls.Tree.NodeControls.NodeCheckBox();
            this.ncDataIcon = new SourceCode.Management.Controls.Tree.NodeControls.NodeIcon();
            this.ncDataName = new SourceCode.Management.Controls.Tree.NodeControls.NodeTextBox();
            this.ncDataType = new SourceCode.Management.Controls.Tree.NodeControls.NodeTextBox();
            this.ncDepIcon = new SourceCode.Management.Controls.Tree.NodeControls.NodeIcon();
            this.ncDepName = new SourceCode.Management.Controls.Tree.NodeControls.NodeTextBox();
            this.ncDepType = new SourceCode.Management.Controls.Tree.NodeControls.NodeTextBox();
            this.Toolbar.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.PropertiesTabControl.SuspendLayout();
            this.PropertiesTabPage.SuspendLayout();
            this.DataTabPage.SuspendLayout();
            this.DependenciesTabPage.SuspendLayout();
            this.UsedByTabPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // tsbAssignVariable
            // 
            this.tsbAssignVariable.Image = ((System.Drawing.Image)(resources.GetObject("tsbAssignVariable.Image")));
            this.tsbAssignVariable.Name = "tsbAssignVariable";
            this.tsbAssignVariable.Size = new System.Drawing.Size(162, 22);
            this.tsbAssignVariable.Text = global::SourceCode.Management.Controls.Properties.Resources.ButtonAssignVariableTitle;
            // 
            // Toolbar
            // 
            this.Toolbar.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.Toolbar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbAddItem,
            this.tsbCheckAllDiv,
            this.tsbCheckAll,
            this.tsbUncheckAll,
            this.tsbRemoveDiv,
            this.tsbRemove,
            this.tsbRemoveAll,
            this.tsbAnalyzeAllDiv,
            this.tsbAnalyzeAll,
            this.tsbConfigureDiv,
            this.tsbConfigure,
            this.tsbVariablesDiv,
            this.tsbShowVariables,
            this.toolStripSeparator1,
            this.tsbRefreshAll,
            this.tsbFilterOptions});
            this.Toolbar.Location = new System.Drawing.Point(0, 26);
            this.Toolbar.Name = "Toolbar";
            this.Toolbar.Size = new System.Drawing.Size(964, 25);
            this.Toolbar.TabIndex = 0;
            this.Toolbar.TabStop = true;
            this.Toolbar.Text = "toolStrip1";
            this.Toolbar.Click += new System.EventHandler(this.Toolbar_Click);
            // 
            // tsbAddItem
            // 
            this.tsbAddItem.Image = global::SourceCode.Management.Controls.Properties.Resources.Add;
            this.tsbAddItem.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbAddItem.Name = "tsbAddItem";
            this.tsbAddItem.Size = new System.Drawing.Size(71, 22);
            this.tsbAddItem.Text = global::SourceCode.Management.Controls.Properties.Resources.ButtonAddItemTitle;
            this.tsbAddItem.ToolTipText = "Add items to the package";
            // 
            // tsbCheckAllDiv
            // 
            this.tsbCheckAllDiv.Name = "tsbCheckAllDiv";
            this.tsbCheckAllDiv.Size = new System.Drawing.Size(6, 25);
            // 
            // tsbCheckAll
            // 
            this.tsbCheckAll.Image = global::SourceCode.Management.Controls.Properties.Resources.SellectAll16;
            this.tsbCheckAll.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbCheckAll.Name = "tsbCheckAll";
            this.tsbCheckAll.Size = new System.Drawing.Size(70, 22);
            this.tsbCheckAll.Text = global::SourceCode.Management.Controls.Properties.Resources.ButtonSelectAllTitle;
            this.tsbCheckAll.ToolTipText = "Select all items in the package";
            // 
            // tsbUncheckAll
            // 
            this.tsbUncheckAll.Image = ((System.Drawing.Image)(resources.GetObject("tsbUncheckAll.Image")));
            this.tsbUncheckAll.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbUncheckAll.Name = "tsbUncheckAll";
            this.tsbUncheckAll.Size = new System.Drawing.Size(66, 22);
            this.tsbUncheckAll.Text = global::SourceCode.Management.Controls.Properties.Resources.ButtonClearAllTitle;
            this.tsbUncheckAll.ToolTipText = "Clear all items in the package";
            // 
            // tsbRemoveDiv
            // 
            this.tsbRemoveDiv.Name = "tsbRemoveDiv";
            this.tsbRemoveDiv.Size = new System.Drawing.Size(6, 25);
            // 
            // tsbRemove
            // 
            this.tsbRemove.Image = global::SourceCode.Management.Controls.Properties.Resources.Remove16;
            this.tsbRemove.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbRemove.Name = "tsbRemove";
            this.tsbRemove.Size = new System.Drawing.Size(66, 22);
            this.tsbRemove.Text = global::SourceCode.Management.Controls.Properties.Resources.ButtonRemoveItemTitle;
            this.tsbRemove.ToolTipText = "Remove selected items from the package";
            // 
            // tsbRemoveAll
            // 
            this.tsbRemoveAll.Image = global::SourceCode.Management.Controls.Properties.Resources.RemoveAll16;
            this.tsbRemoveAll.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbRemoveAll.Name = "tsbRemoveAll";
            this.tsbRemoveAll.Size = new System.Drawing.Size(80, 22);
            this.tsbRemoveAll.Text = global::SourceCode.Management.Controls.Properties.Resources.ButtonRemoveAllTitle;
            this.tsbRemoveAll.ToolTipText = "Removes all items from the package";
            // 
            // tsbAnalyzeAllDiv
            // 
            this.tsbAnalyzeAllDiv.Name = "tsbAnalyzeAllDiv";
            this.tsbAnalyzeAllDiv.Size = new System.Drawing.Size(6, 25);
            // 
            // tsbAnalyzeAll
            // 
            this.tsbAnalyzeAll.Image = global::SourceCode.Management.Controls.Properties.Resources.Analyze16;
            this.tsbAnalyzeAll.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbAnalyzeAll.Name = "tsbAnalyzeAll";
            this.tsbAnalyzeAll.Size = new System.Drawing.Size(65, 22);
            this.tsbAnalyzeAll.Text = global::SourceCode.Management.Controls.Properties.Resources.ButtonAnalyzeAllTitle;
            this.tsbAnalyzeAll.ToolTipText = "Analyze all items in the package";
            // 
            // tsbConfigureDiv
            // 
            this.tsbConfigureDiv.Name = "tsbConfigureDiv";
            this.tsbConfigureDiv.Size = new System.Drawing.Size(6, 25);
            // 
            // tsbConfigure
            // 
            this.tsbConfigure.Enabled = false;
            this.tsbConfigure.Image = global::SourceCode.Management.Controls.Properties.Resources.Configure16;
            this.tsbConfigure.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbConfigure.Name = "tsbConfigure";
            this.tsbConfigure.Size = new System.Drawing.Size(74, 22);
            this.tsbConfigure.Text = global::SourceCode.Management.Controls.Properties.Resources.ButtonConfigureTitle;
            this.tsbConfigure.ToolTipText = "Configure item to resolve conflict(s)";
            // 
            // tsbVariablesDiv
            // 
            this.tsbVariablesDiv.Name = "tsbVariablesDiv";
            this.tsbVariablesDiv.Size = new System.Drawing.Size(6, 25);
            // 
            // tsbShowVariables
            // 
            this.tsbShowVariables.Image = global::SourceCode.Management.Controls.Properties.Resources.Variable16;
            this.tsbShowVariables.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbShowVariables.Name = "tsbShowVariables";
            this.tsbShowVariables.Size = new System.Drawing.Size(70, 22);
            this.tsbShowVariables.Text = global::SourceCode.Management.Controls.Properties.Resources.ButtonVariablesTitle;
            this.tsbShowVariables.ToolTipText = "Add, Edit or Delete variables from the package";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // tsbRefreshAll
            // 
            this.tsbRefreshAll.Image = global::SourceCode.Management.Controls.Properties.Resources.RefreshGreen16;
            this.tsbRefreshAll.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbRefreshAll.Name = "tsbRefreshAll";
            this.tsbRefreshAll.Size = new System.Drawing.Size(65, 22);
            this.tsbRefreshAll.Text = "Refresh";
            this.tsbRefreshAll.ToolTipText = "Refresh all items in the package";
            // 
            // tsbFilterOptions
            // 
            this.tsbFilterOptions.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tsbFilterOptions.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.None;
            this.tsbFilterOptions.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbGroupBy,
            this.tsbGroupByDiv,
            this.tsbFilter});
            this.tsbFilterOptions.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbFilterOptions.Name = "tsbFilterOptions";
            this.tsbFilterOptions.Size = new System.Drawing.Size(16, 22);
            this.tsbFilterOptions.Text = "Options";
            // 
            // tsbGroupBy
            // 
            this.tsbGroupBy.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbGroupByStructure,
            this.tsbGroupByType});
            this.tsbGroupBy.Name = "tsbGroupBy";
            this.tsbGroupBy.Size = new System.Drawing.Size(118, 22);
            this.tsbGroupBy.Text = global::SourceCode.Management.Controls.Properties.Resources.ButtonGroupByTitle;
            // 
            // tsbGroupByStructure
            // 
            this.tsbGroupByStructure.Checked = true;
            this.tsbGroupByStructure.CheckState = System.Windows.Forms.CheckState.Checked;
            this.tsbGroupByStructure.Enabled = false;
            this.tsbGroupByStructure.Name = "tsbGroupByStructure";
            this.tsbGroupByStructure.Size = new System.Drawing.Size(119, 22);
            this.tsbGroupByStructure.Text = global::SourceCode.Management.Controls.Properties.Resources.ButtonStructureTitle;
            // 
            // tsbGroupByType
            // 
            this.tsbGroupByType.Enabled = false;
            this.tsbGroupByType.Name = "tsbGroupByType";
            this.tsbGroupByType.Size = new System.Drawing.Size(119, 22);
            this.tsbGroupByType.Text = global::SourceCode.Management.Controls.Properties.Resources.ButtonTypeTitle;
            // 
            // tsbGroupByDiv
            // 
            this.tsbGroupByDiv.Name = "tsbGroupByDiv";
            this.tsbGroupByDiv.Size = new System.Drawing.Size(115, 6);
            // 
            // tsbFilter
            // 
            this.tsbFilter.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbFilterNone,
            this.tsbFilterDepItems,
            this.tsbfilterOnConflicts});
            this.tsbFilter.Name = "tsbFilter";
            this.tsbFilter.Size = new System.Drawing.Size(118, 22);
            this.tsbFilter.Text = global::SourceCode.Management.Controls.Properties.Resources.ButtonFilterTitle;
            // 
            // tsbFilterNone
            // 
            this.tsbFilterNone.Enabled = false;
            this.tsbFilterNone.Name = "tsbFilterNone";
            this.tsbFilterNone.Size = new System.Drawing.Size(157, 22);
            this.tsbFilterNone.Text = global::SourceCode.Management.Controls.Properties.Resources.ButtonNoneTitle;
            // 
            // tsbFilterDepItems
            // 
            this.tsbFilterDepItems.Checked = true;
            this.tsbFilterDepItems.CheckState = System.Windows.Forms.CheckState.Checked;
            this.tsbFilterDepItems.Enabled = false;
            this.tsbFilterDepItems.Name = "tsbFilterDepItems";
            this.tsbFilterDepItems.Size = new System.Drawing.Size(157, 22);
            this.tsbFilterDepItems.Text = global::SourceCode.Management.Controls.Properties.Resources.ButtonDeployableItemsTitle;
            // 
            // tsbfilterOnConflicts
            // 
            this.tsbfilterOnConflicts.Enabled = false;
            this.tsbfilterOnConflicts.Name = "tsbfilterOnConflicts";
            this.tsbfilterOnConflicts.Size = new System.Drawing.Size(157, 22);
            this.tsbfilterOnConflicts.Text = global::SourceCode.Management.Controls.Properties.Resources.ButtonConflictingItemsTitle;
            // 
            // lblTopDescr
            // 
            this.lblTopDescr.AccessibleName = "";
            this.lblTopDescr.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblTopDescr.Location = new System.Drawing.Point(0, 0);
            this.lblTopDescr.Name = "lblTopDescr";
            this.lblTopDescr.Size = new System.Drawing.Size(964, 26);
            this.lblTopDescr.TabIndex = 0;
            this.lblTopDescr.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblTopDescr.Click += new System.EventHandler(this.lblTopDescr_Click);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainer1.Location = new System.Drawing.Point(0, 54);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.TreeView);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.PropertiesTabControl);
            this.splitContainer1.Size = new System.Drawing.Size(964, 469);
            this.splitContainer1.SplitterDistance = 619;
            this.splitContainer1.TabIndex = 10;
            this.splitContainer1.TabStop = false;
            // 
            // TreeView
            // 
            this.TreeView.AllowDrop = true;
            this.TreeView.BackColor = System.Drawing.SystemColors.Window;
            this.TreeView.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.TreeView.Columns.Add(this.tcName);
            this.TreeView.Columns.Add(this.tcType);
            this.TreeView.Columns.Add(this.tcStatusDescription);
            this.TreeView.Columns.Add(this.tcStatus);
            this.TreeView.DefaultToolTipProvider = null;
            this.TreeView.DisplayDraggingNodes = true;
            this.TreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TreeView.DragDropMarkColor = System.Drawing.Color.Black;
            this.TreeView.EnableWaitSpinner = false;
            this.TreeView.FullRowSelect = true;
            this.TreeView.LineColor = System.Drawing.SystemColors.ControlDark;
            this.TreeView.LoadOnDemand = true;
            this.TreeView.Location = new System.Drawing.Point(0, 0);
            this.TreeView.Name = "TreeView";
            this.TreeView.NodeControls.Add(this.ncExpandingIcon);
            this.TreeView.NodeControls.Add(this.ncChecked);
            this.TreeView.NodeControls.Add(this.ncImage);
            this.TreeView.NodeControls.Add(this.ncName);
            this.TreeView.NodeControls.Add(this.ncType);
            this.TreeView.NodeControls.Add(this.ncStatusDescription);
            this.TreeView.NodeControls.Add(this.ncStatusImage);
            this.TreeView.NodeControls.Add(this.ncStatus);
            this.TreeView.RowHeight = 17;
            this.TreeView.SelectedNode = null;
            this.TreeView.SelectionMode = SourceCode.Management.Controls.Tree.TreeSelectionMode.Multi;
            this.TreeView.ShowNodeToolTips = true;
            this.TreeView.Size = new System.Drawing.Size(619, 469);
            this.TreeView.SpinnerActive = false;
            this.TreeView.SpinnerText = null;
            this.TreeView.TabIndex = 1;
            this.TreeView.UseColumns = true;
            this.TreeView.InitialLoadComplete += new System.EventHandler<System.EventArgs>(this.TreeView_InitialLoadComplete);
            this.TreeView.NodeMouseClick += new System.EventHandler<SourceCode.Management.Controls.Tree.TreeNodeAdvMouseEventArgs>(this.TreeView_NodeMouseClick);
            this.TreeView.SelectionChanged += new System.EventHandler(this.OnTreeSelectionChanged);
            this.TreeView.Expanded += new System.EventHandler<SourceCode.Management.Controls.Tree.TreeViewAdvEventArgs>(this.TreeView_Expanded);
            this.TreeView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnTreeViewKeyDown);
            this.TreeView.MouseClick += new System.Windows.Forms.MouseEventHandler(this.TreeView_MouseClick);
            // 
            // PropertiesTabControl
            // 
            this.PropertiesTabControl.Controls.Add(this.PropertiesTabPage);
            this.PropertiesTabControl.Controls.Add(this.DataTabPage);
            this.PropertiesTabControl.Controls.Add(this.DependenciesTabPage);
            this.PropertiesTabControl.Controls.Add(this.UsedByTabPage);
            this.PropertiesTabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PropertiesTabControl.Location = new System.Drawing.Point(0, 0);
            this.PropertiesTabControl.Name = "PropertiesTabControl";
            this.PropertiesTabControl.SelectedIndex = 0;
            this.PropertiesTabControl.Size = new System.Drawing.Size(341, 469);
            this.PropertiesTabControl.TabIndex = 4;
            this.PropertiesTabControl.Selected += new System.Windows.Forms.TabControlEventHandler(this.PropertiesTabControl_Selected);
            // 
            // PropertiesTabPage
            // 
            this.PropertiesTabPage.Controls.Add(this.PropertiesTreeView);
            this.PropertiesTabPage.Location = new System.Drawing.Point(4, 22);
            this.PropertiesTabPage.Name = "PropertiesTabPage";
            this.PropertiesTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.PropertiesTabPage.Size = new System.Drawing.Size(333, 443);
            this.PropertiesTabPage.TabIndex = 0;
            this.PropertiesTabPage.Text = "Properties";
            this.PropertiesTabPage.UseVisualStyleBackColor = true;
            // 
            // PropertiesTreeView
            // 
            this.PropertiesTreeView.AllowDrop = true;
            this.PropertiesTreeView.BackColor = System.Drawing.SystemColors.Window;
            this.PropertiesTreeView.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.PropertiesTreeView.Columns.Add(this.tcPropName);
            this.PropertiesTreeView.Columns.Add(this.tcPropType);
            this.PropertiesTreeView.Columns.Add(this.tcPropValue);
            this.PropertiesTreeView.DefaultToolTipProvider = null;
            this.PropertiesTreeView.DisplayDraggingNodes = true;
            this.PropertiesTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PropertiesTreeView.DragDropMarkColor = System.Drawing.Color.Black;
            this.PropertiesTreeView.EnableWaitSpinner = false;
            this.PropertiesTreeView.FullRowSelect = true;
            this.PropertiesTreeView.Indent = 15;
            this.PropertiesTreeView.LineColor = System.Drawing.SystemColors.ControlDark;
            this.PropertiesTreeView.Location = new System.Drawing.Point(3, 3);
            this.PropertiesTreeView.Name = "PropertiesTreeView";
            this.PropertiesTreeView.NodeControls.Add(this.ncPropStatusImage);
            this.PropertiesTreeView.NodeControls.Add(this.ncPropIcon);
            this.PropertiesTreeView.NodeControls.Add(this.ncPropName);
            this.PropertiesTreeView.NodeControls.Add(this.ncPropType);
            this.PropertiesTreeView.NodeControls.Add(this.ncPropValue);
            this.PropertiesTreeView.RowHeight = 17;
            this.PropertiesTreeView.SelectedNode = null;
            this.PropertiesTreeView.ShowLines = false;
            this.PropertiesTreeView.ShowNodeToolTips = true;
            this.PropertiesTreeView.ShowPlusMinus = false;
            this.PropertiesTreeView.Size = new System.Drawing.Size(327, 437);
            this.PropertiesTreeView.SpinnerActive = false;
            this.PropertiesTreeView.SpinnerText = null;
            this.PropertiesTreeView.TabIndex = 3;
            this.PropertiesTreeView.UseColumns = true;
            this.PropertiesTreeView.NodeMouseClick += new System.EventHandler<SourceCode.Management.Controls.Tree.TreeNodeAdvMouseEventArgs>(this.SecondaryTreeView_NodeMouseClick);
            this.PropertiesTreeView.NodeMouseDoubleClick += new System.EventHandler<SourceCode.Management.Controls.Tree.TreeNodeAdvMouseEventArgs>(this.SecondaryTreeView_NodeMouseDoubleClick);
            this.PropertiesTreeView.MouseClick += new System.Windows.Forms.MouseEventHandler(this.SecondaryTreeView_MouseClick);
            this.PropertiesTreeView.Click += new System.EventHandler(this.PropertiesTreeView_Click);
            // 
            // DataTabPage
            // 
            this.DataTabPage.Controls.Add(this.DataTreeView);
            this.DataTabPage.Location = new System.Drawing.Point(4, 22);
            this.DataTabPage.Name = "DataTabPage";
            this.DataTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.DataTabPage.Size = new System.Drawing.Size(333, 443);
            this.DataTabPage.TabIndex = 3;
            this.DataTabPage.Text = "Data";
            this.DataTabPage.UseVisualStyleBackColor = true;
            // 
            // DataTreeView
            // 
            this.DataTreeView.BackColor = System.Drawing.SystemColors.Window;
            this.DataTreeView.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.DataTreeView.Columns.Add(this.tcDataName);
            this.DataTreeView.Columns.Add(this.tcDataType);
            this.DataTreeView.DefaultToolTipProvider = null;
            this.DataTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.DataTreeView.DragDropMarkColor = System.Drawing.Color.Black;
            this.DataTreeView.EnableWaitSpinner = false;
            this.DataTreeView.FullRowSelect = true;
            this.DataTreeView.LineColor = System.Drawing.SystemColors.ControlDark;
            this.DataTreeView.Location = new System.Drawing.Point(3, 3);
            this.DataTreeView.Name = "DataTreeView";
            this.DataTreeView.NodeControls.Add(this.ncDataChecked);
            this.DataTreeView.NodeControls.Add(this.ncDataIcon);
            this.DataTreeView.NodeControls.Add(this.ncDataName);
            this.DataTreeView.NodeControls.Add(this.ncDataType);
            this.DataTreeView.RowHeight = 17;
            this.DataTreeView.SelectedNode = null;
            this.DataTreeView.ShowLines = false;
            this.DataTreeView.ShowPlusMinus = false;
            this.DataTreeView.Size = new System.Drawing.Size(327, 437);
            this.DataTreeView.SpinnerActive = false;
            this.DataTreeView.SpinnerText = null;
            this.DataTreeView.TabIndex = 1;
            this.DataTreeView.UseColumns = true;
            this.DataTreeView.NodeMouseClick += new System.EventHandler<SourceCode.Management.Controls.Tree.TreeNodeAdvMouseEventArgs>(this.SecondaryTreeView_NodeMouseClick);
            this.DataTreeView.NodeMouseDoubleClick += new System.EventHandler<SourceCode.Management.Controls.Tree.TreeNodeAdvMouseEventArgs>(this.SecondaryTreeView_NodeMouseDoubleClick);
            // 
            // DependenciesTabPage
            // 
            this.DependenciesTabPage.Controls.Add(this.DependenciesTreeView);
            this.DependenciesTabPage.Location = new System.Drawing.Point(4, 22);
            this.DependenciesTabPage.Name = "DependenciesTabPage";
            this.DependenciesTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.DependenciesTabPage.Size = new System.Drawing.Size(333, 443);
            this.DependenciesTabPage.TabIndex = 1;
            this.DependenciesTabPage.Text = "Dependencies";
            this.DependenciesTabPage.UseVisualStyleBackColor = true;
            // 
            // DependenciesTreeView
            // 
            this.DependenciesTreeView.BackColor = System.Drawing.SystemColors.Window;
            this.DependenciesTreeView.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.DependenciesTreeView.Columns.Add(this.tcDataName);
            this.DependenciesTreeView.Columns.Add(this.tcDataType);
            this.DependenciesTreeView.DefaultToolTipProvider = null;
            this.DependenciesTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.DependenciesTreeView.DragDropMarkColor = System.Drawing.Color.Black;
            this.DependenciesTreeView.EnableWaitSpinner = false;
            this.DependenciesTreeView.FullRowSelect = true;
            this.DependenciesTreeView.LineColor = System.Drawing.SystemColors.ControlDark;
            this.DependenciesTreeView.Location = new System.Drawing.Point(3, 3);
            this.DependenciesTreeView.Name = "DependenciesTreeView";
            this.DependenciesTreeView.NodeControls.Add(this.ncDepIcon);
            this.DependenciesTreeView.NodeControls.Add(this.ncDepName);
            this.DependenciesTreeView.NodeControls.Add(this.ncDepType);
            this.DependenciesTreeView.RowHeight = 17;
            this.DependenciesTreeView.SelectedNode = null;
            this.DependenciesTreeView.ShowLines = false;
            this.DependenciesTreeView.ShowPlusMinus = false;
            this.DependenciesTreeView.Size = new System.Drawing.Size(327, 437);
            this.DependenciesTreeView.SpinnerActive = false;
            this.DependenciesTreeView.SpinnerText = null;
            this.DependenciesTreeView.TabIndex = 0;
            this.DependenciesTreeView.UseColumns = true;
            this.DependenciesTreeView.NodeMouseClick += new System.EventHandler<SourceCode.Management.Controls.Tree.TreeNodeAdvMouseEventArgs>(this.SecondaryTreeView_NodeMouseClick);
            this.DependenciesTreeView.NodeMouseDoubleClick += new System.EventHandler<SourceCode.Management.Controls.Tree.TreeNodeAdvMouseEventArgs>(this.SecondaryTreeView_NodeMouseDoubleClick);
            this.DependenciesTreeView.MouseClick += new System.Windows.Forms.MouseEventHandler(this.SecondaryTreeView_MouseClick);
            // 
            // UsedByTabPage
            // 
            this.UsedByTabPage.Controls.Add(this.UsedByTreeView);
            this.UsedByTabPage.Location = new System.Drawing.Point(4, 22);
            this.UsedByTabPage.Name = "UsedByTabPage";
            this.UsedByTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.UsedByTabPage.Size = new System.Drawing.Size(333, 443);
            this.UsedByTabPage.TabIndex = 2;
            this.UsedByTabPage.Text = "Used By";
            this.UsedByTabPage.UseVisualStyleBackColor = true;
            // 
            // UsedByTreeView
            // 
            this.UsedByTreeView.BackColor = System.Drawing.SystemColors.Window;
            this.UsedByTreeView.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.UsedByTreeView.Columns.Add(this.tcUseName);
            this.UsedByTreeView.Columns.Add(this.tcUseType);
            this.UsedByTreeView.DefaultToolTipProvider = null;
            this.UsedByTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.UsedByTreeView.DragDropMarkColor = System.Drawing.Color.Black;
            this.UsedByTreeView.EnableWaitSpinner = false;
            this.UsedByTreeView.FullRowSelect = true;
            this.UsedByTreeView.LineColor = System.Drawing.SystemColors.ControlDark;
            this.UsedByTreeView.Location = new System.Drawing.Point(3, 3);
            this.UsedByTreeView.Name = "UsedByTreeView";
            this.UsedByTreeView.NodeControls.Add(this.ncUsedIcon);
            this.UsedByTreeView.NodeControls.Add(this.ncUseName);
            this.UsedByTreeView.NodeControls.Add(this.ncUseType);
            this.UsedByTreeView.RowHeight = 17;
            this.UsedByTreeView.SelectedNode = null;
            this.UsedByTreeView.ShowLines = false;
            this.UsedByTreeView.ShowPlusMinus = false;
            this.UsedByTreeView.Size = new System.Drawing.Size(327, 437);
            this.UsedByTreeView.SpinnerActive = false;
            this.UsedByTreeView.SpinnerText = null;
            this.UsedByTreeView.TabIndex = 0;
            this.UsedByTreeView.UseColumns = true;
            this.UsedByTreeView.NodeMouseClick += new System.EventHandler<SourceCode.Management.Controls.Tree.TreeNodeAdvMouseEventArgs>(this.SecondaryTreeView_NodeMouseClick);
            this.UsedByTreeView.NodeMouseDoubleClick += new System.EventHandler<SourceCode.Management.Controls.Tree.TreeNodeAdvMouseEventArgs>(this.SecondaryTreeView_NodeMouseDoubleClick);
            this.UsedByTreeView.MouseClick += new System.Windows.Forms.MouseEventHandler(this.SecondaryTreeView_MouseClick);
            // 
            // tcName
            // 
            this.tcName.Header = "Name";
            this.tcName.SortOrder = System.Windows.Forms.SortOrder.None;
            this.tcName.TooltipText = null;
            this.tcName.Width = 250;
            // 
            // tcType
            // 
            this.tcType.Header = "Type";
            this.tcType.SortOrder = System.Windows.Forms.SortOrder.None;
            this.tcType.TooltipText = null;
            this.tcType.Width = 85;
            // 
            // tcStatusDescription
            // 
            this.tcStatusDescription.Header = "Action";
            this.tcStatusDescription.SortOrder = System.Windows.Forms.SortOrder.None;
            this.tcStatusDescription.TooltipText = null;
            this.tcStatusDescription.Width = 125;
            // 
            // tcStatus
            // 
            this.tcStatus.Header = "Status";
            this.tcStatus.SortOrder = System.Windows.Forms.SortOrder.None;
            this.tcStatus.TooltipText = null;
            this.tcStatus.Width = 155;
            // 
            // ncExpandingIcon
            // 
            this.ncExpandingIcon.LeftMargin = 0;
            this.ncExpandingIcon.ParentColumn = this.tcName;
            // 
            // colPropName
            // 
            this.colPropName.Header = "Name";
            this.colPropName.SortOrder = System.Windows.Forms.SortOrder.None;
            this.colPropName.TooltipText = null;
            this.colPropName.Width = 100;
            // 
            // colPropValue
            // 
            this.colPropValue.Header = "Value";
            this.colPropValue.SortOrder = System.Windows.Forms.SortOrder.None;
            this.colPropValue.TooltipText = null;
            this.colPropValue.Width = 75;
            // 
            // colPropType
            // 
            this.colPropType.Header = "Type";
            this.colPropType.SortOrder = System.Windows.Forms.SortOrder.None;
            this.colPropType.TooltipText = null;
            // 
            // nodeIcon1
            // 
            this.nodeIcon1.DataPropertyName = "Image";
            this.nodeIcon1.LeftMargin = 1;
            this.nodeIcon1.ParentColumn = null;
            this.nodeIcon1.ScaleMode = SourceCode.Management.Controls.Tree.ImageScaleMode.Clip;
            // 
            // nodeTextBox1
            // 
            this.nodeTextBox1.DataPropertyName = "Name";
            this.nodeTextBox1.IncrementalSearchEnabled = true;
            this.nodeTextBox1.LeftMargin = 3;
            this.nodeTextBox1.ParentColumn = this.colPropName;
            this.nodeTextBox1.TooltipTextPropertyName = null;
            // 
            // nodeTextBox2
            // 
            this.nodeTextBox2.DataPropertyName = "Value";
            this.nodeTextBox2.IncrementalSearchEnabled = true;
            this.nodeTextBox2.LeftMargin = 3;
            this.nodeTextBox2.ParentColumn = this.colPropValue;
            this.nodeTextBox2.TooltipTextPropertyName = null;
            // 
            // nodeTextBox3
            // 
            this.nodeTextBox3.DataPropertyName = "Type";
            this.nodeTextBox3.IncrementalSearchEnabled = true;
            this.nodeTextBox3.LeftMargin = 3;
            this.nodeTextBox3.ParentColumn = this.colPropType;
            this.nodeTextBox3.TooltipTextPropertyName = null;
            // 
            // ncChecked
            // 
            this.ncChecked.CheckboxEnabledPropertyName = "HasCheckbox";
            this.ncChecked.DataPropertyName = "Checked";
            this.ncChecked.EditEnabled = true;
            this.ncChecked.LeftMargin = 0;
            this.ncChecked.ParentColumn = this.tcName;
            // 
            // ncImage
            // 
            this.ncImage.DataPropertyName = "Image";
            this.ncImage.LeftMargin = 1;
            this.ncImage.ParentColumn = this.tcName;
            this.ncImage.ScaleMode = SourceCode.Management.Controls.Tree.ImageScaleMode.AlwaysScale;
            // 
            // ncName
            // 
            this.ncName.DataPropertyName = "Name";
            this.ncName.ForeColorPropertyName = " ";
            this.ncName.IncrementalSearchEnabled = true;
            this.ncName.LeftMargin = 2;
            this.ncName.ParentColumn = this.tcName;
            this.ncName.TooltipTextPropertyName = null;
            this.ncName.Trimming = System.Drawing.StringTrimming.EllipsisCharacter;
            // 
            // ncType
            // 
            this.ncType.DataPropertyName = "Type";
            this.ncType.ForeColorPropertyName = " ";
            this.ncType.IncrementalSearchEnabled = true;
            this.ncType.LeftMargin = 1;
            this.ncType.ParentColumn = this.tcType;
            this.ncType.TooltipTextPropertyName = null;
            this.ncType.Trimming = System.Drawing.StringTrimming.EllipsisCharacter;
            // 
            // ncStatusDescription
            // 
            this.ncStatusDescription.DataPropertyName = "StatusDescription";
            this.ncStatusDescription.ForeColorPropertyName = "StatusTextColor";
            this.ncStatusDescription.IncrementalSearchEnabled = true;
            this.ncStatusDescription.LeftMargin = 3;
            this.ncStatusDescription.ParentColumn = this.tcStatusDescription;
            this.ncStatusDescription.TooltipTextPropertyName = null;
            this.ncStatusDescription.Trimming = System.Drawing.StringTrimming.EllipsisCharacter;
            // 
            // ncStatusImage
            // 
            this.ncStatusImage.DataPropertyName = "StatusImage";
            this.ncStatusImage.LeftMargin = 1;
            this.ncStatusImage.ParentColumn = this.tcStatus;
            this.ncStatusImage.ScaleMode = SourceCode.Management.Controls.Tree.ImageScaleMode.AlwaysScale;
            // 
            // ncStatus
            // 
            this.ncStatus.DataPropertyName = "Status";
            this.ncStatus.ForeColorPropertyName = "StatusTextColor";
            this.ncStatus.IncrementalSearchEnabled = true;
            this.ncStatus.IsHyperlinkPropertyName = "StatusIsHyperlink";
            this.ncStatus.LeftMargin = 2;
            this.ncStatus.ParentColumn = this.tcStatus;
            this.ncStatus.TooltipTextPropertyName = null;
            this.ncStatus.Trimming = System.Drawing.StringTrimming.EllipsisCharacter;
            // 
            // tcPropName
            // 
            this.tcPropName.Header = "Name";
            this.tcPropName.SortOrder = System.Windows.Forms.SortOrder.None;
            this.tcPropName.TooltipText = null;
            this.tcPropName.Width = 125;
            // 
            // tcPropType
            // 
            this.tcPropType.Header = "Type";
            this.tcPropType.SortOrder = System.Windows.Forms.SortOrder.None;
            this.tcPropType.TooltipText = null;
            // 
            // tcPropValue
            // 
            this.tcPropValue.Header = "Value";
            this.tcPropValue.SortOrder = System.Windows.Forms.SortOrder.None;
            this.tcPropValue.TooltipText = null;
            this.tcPropValue.Width = 160;
            // 
            // ncPropStatusImage
            // 
            this.ncPropStatusImage.DataPropertyName = "StatusImage";
            this.ncPropStatusImage.LeftMargin = 1;
            this.ncPropStatusImage.ParentColumn = this.tcPropName;
            this.ncPropStatusImage.ScaleMode = SourceCode.Management.Controls.Tree.ImageScaleMode.Fit;
            // 
            // ncPropIcon
            // 
            this.ncPropIcon.DataPropertyName = "Image";
            this.ncPropIcon.LeftMargin = 1;
            this.ncPropIcon.ParentColumn = this.tcPropName;
            this.ncPropIcon.ScaleMode = SourceCode.Management.Controls.Tree.ImageScaleMode.Clip;
            // 
            // ncPropName
            // 
            this.ncPropName.DataPropertyName = "Name";
            this.ncPropName.IncrementalSearchEnabled = true;
            this.ncPropName.LeftMargin = 3;
            this.ncPropName.ParentColumn = this.tcPropName;
            this.ncPropName.TooltipTextPropertyName = "TooltipText";
            // 
            // ncPropType
            // 
            this.ncPropType.DataPropertyName = "Type";
            this.ncPropType.IncrementalSearchEnabled = true;
            this.ncPropType.LeftMargin = 3;
            this.ncPropType.ParentColumn = this.tcPropType;
            this.ncPropType.TooltipTextPropertyName = null;
            // 
            // ncPropValue
            // 
            this.ncPropValue.DataPropertyName = "DisplayValue";
            this.ncPropValue.IncrementalSearchEnabled = true;
            this.ncPropValue.LeftMargin = 3;
            this.ncPropValue.ParentColumn = this.tcPropValue;
            this.ncPropValue.TooltipTextPropertyName = null;
            // 
            // tcUseName
            // 
            this.tcUseName.Header = "Name";
            this.tcUseName.SortOrder = System.Windows.Forms.SortOrder.None;
            this.tcUseName.TooltipText = null;
            this.tcUseName.Width = 200;
            // 
            // tcUseType
            // 
            this.tcUseType.Header = "Type";
            this.tcUseType.SortOrder = System.Windows.Forms.SortOrder.None;
            this.tcUseType.TooltipText = null;
            this.tcUseType.Width = 120;
            // 
            // ncUsedIcon
            // 
            this.ncUsedIcon.DataPropertyName = "Image";
            this.ncUsedIcon.LeftMargin = 1;
            this.ncUsedIcon.ParentColumn = this.tcUseName;
            this.ncUsedIcon.ScaleMode = SourceCode.Management.Controls.Tree.ImageScaleMode.Clip;
            // 
            // ncUseName
            // 
            this.ncUseName.DataPropertyName = "Name";
            this.ncUseName.IncrementalSearchEnabled = true;
            this.ncUseName.LeftMargin = 3;
            this.ncUseName.ParentColumn = this.tcUseName;
            this.ncUseName.TooltipTextPropertyName = null;
            // 
            // ncUseType
            // 
            this.ncUseType.DataPropertyName = "Type";
            this.ncUseType.IncrementalSearchEnabled = true;
            this.ncUseType.LeftMargin = 3;
            this.ncUseType.ParentColumn = this.tcUseType;
            this.ncUseType.TooltipTextPropertyName = null;
            // 
            // tcDataName
            // 
            this.tcDataName.Header = "Name";
            this.tcDataName.SortOrder = System.Windows.Forms.SortOrder.None;
            this.tcDataName.TooltipText = null;
            this.tcDataName.Width = 200;
            // 
            // tcDataType
            // 
            this.tcDataType.Header = "Type";
            this.tcDataType.SortOrder = System.Windows.Forms.SortOrder.None;
            this.tcDataType.TooltipText = null;
            this.tcDataType.Width = 120;
            // 
            // ncDataChecked
            // 
            this.ncDataChecked.CheckboxEnabledPropertyName = "HasCheckbox";
            this.ncDataChecked.DataPropertyName = "Checked";
            this.ncDataChecked.EditEnabled = true;
            this.ncDataChecked.LeftMargin = 0;
            this.ncDataChecked.ParentColumn = this.tcDataName;
            // 
            // ncDataIcon
            // 
            this.ncDataIcon.DataPropertyName = "Image";
            this.ncDataIcon.LeftMargin = 1;
            this.ncDataIcon.ParentColumn = this.tcDataName;
            this.ncDataIcon.ScaleMode = SourceCode.Management.Controls.Tree.ImageScaleMode.Clip;
            // 
            // ncDataName
            // 
            this.ncDataName.DataPropertyName = "Name";
            this.ncDataName.IncrementalSearchEnabled = true;
            this.ncDataName.LeftMargin = 3;
            this.ncDataName.ParentColumn = this.tcDataName;
            this.ncDataName.TooltipTextPropertyName = null;
            // 
            // ncDataType
            // 
            this.ncDataType.DataPropertyName = "Type";
            this.ncDataType.IncrementalSearchEnabled = true;
            this.ncDataType.LeftMargin = 3;
            this.ncDataType.ParentColumn = this.tcDataType;
            this.ncDataType.TooltipTextPropertyName = null;
            // 
            // ncDepIcon
            // 
            this.ncDepIcon.DataPropertyName = "Image";
            this.ncDepIcon.LeftMargin = 1;
            this.ncDepIcon.ParentColumn = this.tcDataName;
            this.ncDepIcon.ScaleMode = SourceCode.Management.Controls.Tree.ImageScaleMode.Clip;
            // 
            // ncDepName
            // 
            this.ncDepName.DataPropertyName = "Name";
            this.ncDepName.IncrementalSearchEnabled = true;
            this.ncDepName.LeftMargin = 3;
            this.ncDepName.ParentColumn = this.tcDataName;
            this.ncDepName.TooltipTextPropertyName = null;
            // 
            // ncDepType
            // 
            this.ncDepType.DataPropertyName = "Type";
            this.ncDepType.IncrementalSearchEnabled = true;
            this.ncDepType.LeftMargin = 3;
            this.ncDepType.ParentColumn = this.tcDataType;
            this.ncDepType.TooltipTextPropertyName = null;
            // 
            // ModelTreeControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.Toolbar);
            this.Controls.Add(this.lblTopDescr);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "ModelTreeControl";
            this.Size = new System.Drawing.Size(964, 523);
            this.Load += new System.EventHandler(this.ModelTreeControl_Load);
            this.Toolbar.ResumeLayout(false);
            this.Toolbar.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.PropertiesTabControl.ResumeLayout(false);
            this.PropertiesTabPage.ResumeLayout(false);
            this.DataTabPage.ResumeLayout(false);
            this.DependenciesTabPage.ResumeLayout(false);
            this.UsedByTabPage.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

    }
}
