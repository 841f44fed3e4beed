/*
 * Lets the user pick the item that a comparison result's source should map to, shown either as a
 * category tree or as a flat, searchable list. When the control loads, LoadData is queued on the
 * async task manager and then re-posted to the UI thread; it picks the tree when the source's
 * namespace is one that CanBeCategorised accepts, and otherwise fills the list from a wildcard
 * query built by FindRelatedItems. In tree mode, the tree's selection and the selection service's
 * selection are kept in step, and two flags stop each handler from echoing the other. SetProvider
 * must run before the Load event, because SelectTarget_Load reads _provider without a null check.
 * ValidateAccept decides whether the host may accept, and Finish stores the choice in
 * ItemSelected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.Management.Controls.Framework;
using SourceCode.Management.Controls.Tree;
using SourceCode.Management.UIUtilities;
using SourceCode.Management.UIUtilities.Tree;
using SourceCode.Management.UIUtilities.UserControls;
using SourceCode.Text.RegularExpressions;

namespace SourceCode.Management.Controls
{
    [UIResizeOverride]
    public partial class SelectTarget : UserControl, IPage
    {
        #region Member Variables

        ComparisonResult _result;
        /// <summary>
        /// Reference form of the comparison source. It stays null when the source is not a
        /// ComplexType, Property, Method or MemberRefBase.
        /// </summary>
        MemberRefBase _sourceMemberRefBase;
        RefBase _selectedItem;
        /// <summary>
        /// Set only when LoadData chooses the tree. Finish, ValidateAccept and btnOK_Click use it
        /// to decide whether to read the tree or the list.
        /// </summary>
        bool _isCategory;
        /// <summary>
        /// The unfiltered list items, kept so that clearing the search box can restore the full
        /// list.
        /// </summary>
        IEnumerable<MemberRefBase> _possibleSelections;
        /// <summary>
        /// True while the list shows a filtered subset. Searching with empty text rebuilds the full
        /// list only when this is set.
        /// </summary>
        bool _filterApplied;
        IQueryContext _queryContext;
        IServiceProvider _provider;
        IDialogHostService _hostService;
        SelectTargetView _viewModel;
        ISelectionService _selectionService = null;
        /// <summary>
        /// Set while tree selection is being pushed into the selection service, so that
        /// OnSelectionChanged does not reselect the tree.
        /// </summary>
        bool _treeSelectionChanging;
        /// <summary>
        /// Set while OnSelectionChanged selects a tree node, so that
        /// tvCategoryTree_SelectionChanged does not push the same selection back.
        /// </summary>
        bool _runtimeSelectionChanging;

        #endregion

        #region Property Accessors

        /// <summary>
        /// Null until Finish or btnOK_Click assigns it.
        /// </summary>
        public RefBase ItemSelected { get { return (_selectedItem); } }

        #endregion

        #region Constructors

        /// <summary>
        /// Throws ArgumentNullException for any null argument before the designer controls are
        /// built. The search box, list and tree all start hidden until LoadData shows one of them.
        /// </summary>
        public SelectTarget(ComparisonResult result, IQueryContext queryContext, SelectTargetView targetModelView)
        {
            if (result == null) { throw new ArgumentNullException(nameof(result)); }
            if (queryContext == null) { throw new ArgumentNullException(nameof(queryContext)); }
            if (targetModelView == null) { throw new ArgumentNullException(nameof(targetModelView)); }

            InitializeComponent();

            _result = result;
            _queryContext = queryContext;
            _viewModel = targetModelView;

            // The derived types are checked before the general MemberRefBase case, so entities are
            // turned into their references through GetReference.
            if (_result.Source is ComplexType)
            {
                _sourceMemberRefBase = ((ComplexType)_result.Source).GetReference();
            }
            else if (_result.Source is Property)
            {
                _sourceMemberRefBase = ((Property)_result.Source).GetReference();
            }
            else if (_result.Source is Method)
            {
                _sourceMemberRefBase = ((Method)_result.Source).GetReference();
            }
            else if (_result.Source is MemberRefBase)
            {
                _sourceMemberRefBase = (MemberRefBase)_result.Source;
            }

            HelpID = 70008;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Binds the tree to the view model and expands the root. With LoadOnDemand and
        /// AsyncExpanding set, child nodes are fetched as branches expand.
        /// </summary>
        private void LoadCategoryPicker()
        {
            // BeginInvoke re-posts the call to the UI thread and returns at once, so the work
            // below always runs on the control's thread.
            if (InvokeRequired)
            {
                this.BeginInvoke(new MethodInvoker(LoadCategoryPicker));
                return;
            }

            tvCategoryTree.Visible = true;
            Text = string.Format(Resources.lblSelectTarget, UIModelConstants.GetItemType(_result.Source));
            tvCategoryTree.Model = _viewModel;
            tvCategoryTree.AsyncExpanding = true;
            tvCategoryTree.Root.Expand();
        }

        /// <summary>
        /// Matches the namespace exactly and case-sensitively. For example,
        /// "urn:SourceCode/Workflows" returns true, while any longer or differently cased namespace
        /// falls to the default and returns false.
        /// </summary>
        public bool CanBeCategorised(MemberRefBase item)
        {
            switch (item.Namespace)
            {
                case "urn:SourceCode/SmartObjects/SmartObject":
                case "urn:SourceCode/SmartForms/Image":
                case "urn:SourceCode/SmartForms/Form":
                case "urn:SourceCode/SmartForms/View":
                case "urn:SourceCode/SmartForms/ValidationPattern":
                case "urn:SourceCode/Workflows":
                case "urn:SourceCode/WebWorkflows":
                case "urn:SourceCode/EnvironmentSettings/Fields":
                case "urn:SourceCode/EventBus/Events":
                    return (true);

                default:
                    return (false);
            }
        }

        /// <summary>
        /// Rebuilds the list from scratch on every call. Clear removes both items and columns, so
        /// the two columns are added again each time.
        /// </summary>
        private void LoadFlatListForm(IEnumerable<MemberRefBase> dataToDisplay)
        {
            if (InvokeRequired)
            {
                this.BeginInvoke(new MethodInvoker(() => LoadFlatListForm(dataToDisplay)));
                return;
            }

            lvwTarget.Clear();
            lvwTarget.Visible = true;
            Text = string.Format(Resources.lblSelectTarget, UIModelConstants.GetItemType(_result.Source));

            ColumnHeader colHeaderInputName = new ColumnHeader();
            colHeaderInputName.Text = "Name";
            // Each column takes half the list width less one pixel; with the designer width of
            // 318, both columns are 158 wide.
            colHeaderInputName.Width = lvwTarget.Width / 2 - 1;
            lvwTarget.Columns.AddRange(new ColumnHeader[] { colHeaderInputName });
            ColumnHeader colHeaderInputType = new ColumnHeader();
            colHeaderInputType.Width = lvwTarget.Width / 2 - 1;
            colHeaderInputType.Text = "Type";
            lvwTarget.Columns.AddRange(new ColumnHeader[] { colHeaderInputType });

            ListViewItem lstItem = null;
            foreach (MemberRefBase mRef in dataToDisplay)
            {
                lstItem = null;
                if (mRef != null)
                {
                    lstItem = new ListViewItem();
                    lstItem.UseItemStyleForSubItems = false;
                    // For environment fields, the IsDefault property is fetched. When it is true,
                    // the display text is formatted with the default-field resource.
                    if (UIModelConstants.GetItemType(mRef).Equals("Field"))
                    {
                        var prop = _queryContext.GetItem(GetItemOptions.Create(new PropertyRef(mRef, "IsDefault", new TypeRef(DataType.Boolean)))).Result as Property;
                        if (prop != null && (bool)prop.Value.GetValueRefFromReference().Value)
                        {
                            lstItem.Text = string.Format(Resources.EnvironmentFieldDefaultName, mRef.Name);
                        }
                    }

                    // An empty Text here means the item was not a default field, so the plain name
                    // is used.
                    if (string.IsNullOrEmpty(lstItem.Text))
                    {
                        lstItem.Text = mRef.Name;
                    }
                    lstItem.Tag = mRef;
                    // The Type column shows the first non-static ancestor. For example, if the
                    // base B is static and B's base C is not, the loop moves to C and stops. If an
                    // ancestor inside the loop cannot be resolved, the flag keeps its last value
                    // and the walk continues.
                    if (mRef is TypeRef)
                    {
                        TypeRef ctRef = ((TypeRef)mRef).BaseType;
                        var isStaticType = false;

                        var baseType = _queryContext.GetItem(GetItemOptions.CreateInclude(ctRef)).Result as ComplexType;
                        if (baseType != null)
                        {
                            isStaticType = baseType.Flags.Contains(ComplexTypeFlags.Static);
                        }

                        while (ctRef.BaseType != null && isStaticType)
                        {
                            ctRef = ctRef.BaseType;
                            baseType = _queryContext.GetItem(GetItemOptions.CreateInclude(ctRef)).Result as ComplexType;
                            if (baseType != null)
                            {
                                isStaticType = baseType.Flags.Contains(ComplexTypeFlags.Static);
                            }
                        }

                        lstItem.SubItems.Add(ctRef.Name);
                    }
                    else
                    {
                        // Items that are not types show their namespace in the Type column.
                        lstItem.SubItems.Add(mRef.Namespace);
                    }
                    if (lstItem != null)
                    {
                        lvwTarget.Items.Add(lstItem);
                    }
                }
            }
            // Sorts by the item text, which is the Name column.
            lvwTarget.Sorting = SortOrder.Ascending;
            lvwTarget.Sort();
        }

        /// <summary>
        /// Reads the choice directly from the tree node's Tag or from the first selected list item,
        /// whereas Finish reads tree mode through the selection service.
        /// </summary>
        void btnOK_Click(object sender, EventArgs e)
        {
            if (_isCategory)
            {
                _selectedItem = tvCategoryTree.SelectedNode.Tag as RefBase;
            }
            else
            {
                _selectedItem = lvwTarget.SelectedItems[0].Tag as RefBase;
            }
        }

        /// <summary>
        /// Builds a query reference from the source with its name replaced by "*", then returns the
        /// matches. Item types outside the three groups return null, which LoadData turns into an
        /// empty list.
        /// </summary>
        private IEnumerable<TypedItemRefBase> FindRelatedItems()
        {
            switch (_result.Source.ItemType)
            {
                case ItemTypes.BPM:
                case ItemTypes.InputField:
                    PropertyRef field = null;
                    if (_result.Source is Property)
                    {
                        field = ((Property)_result.Source).GetReference();
                    }
                    else
                    {
                        // Cloning keeps the wildcard edits below off the source reference itself.
                        field = ((PropertyRef)_result.Source).CreateClone();
                    }

                    field.Name = "*";
                    // Widens the namespace to the parsed root namespace followed by "*". Field
                    // queries also wildcard the value.
                    field.Namespace = String.Format("{0}*", FormalNamespace.Parse(field.Namespace).RootNamespace);
                    field.Value = new ValueRef("*");

                    return _queryContext.FindItems(QueryItemOptions.Create(field)).Result;
                case ItemTypes.Method:
                case ItemTypes.ObjectMethod:
                    MethodRef method = null;
                    if (_result.Source is Method)
                    {
                        method = ((Method)_result.Source).GetReference();
                    }
                    else
                    {
                        method = ((MethodRef)_result.Source).CreateClone();
                    }

                    method.Name = "*";
                    method.Namespace = String.Format("{0}*", FormalNamespace.Parse(method.Namespace).RootNamespace);

                    return _queryContext.FindItems(QueryItemOptions.Create(method)).Result;
                case ItemTypes.Pattern:
                case ItemTypes.Type:
                    TypeRef type = null;
                    if (_result.Source is ComplexType)
                    {
                        type = ((ComplexType)_result.Source).GetReference();
                    }
                    else
                    {
                        type = ((TypeRef)_result.Source).CreateClone();
                    }

                    // Only the name is wildcarded for types, so the namespace stays as it is
                    // except in the image case below.
                    type.Name = "*";

                    // Images are all SmartForms-based, so they are queried by the image namespace
                    if (type.Namespace.Contains("urn:SourceCode/SmartForms/Image"))
                    {
                        return _queryContext.FindItems(QueryItemOptions.Create(new TypeRef("*", "urn:SourceCode/SmartForms/Image"))).Result;
                    }

                    return _queryContext.FindItems(QueryItemOptions.Create(type)).Result;
            }
            return (null);
        }

        /// <summary>
        /// Filters the flat list by a case-insensitive substring match on Name. Nothing is filtered
        /// while the tree is showing.
        /// </summary>
        private void sbSearchBox_SearchClicked(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(sbSearchBox.Text))
            {
                // The text is wrapped in "*", so typing "ord" matches a name such as
                // "PurchaseOrder".
                var wc = Wildcard.Create("*" + sbSearchBox.Text + "*", WildcardOptions.IgnoreCase | WildcardOptions.Compiled);

                if (lvwTarget.Visible)
                {
                    var filtered = _possibleSelections.Where(x => wc.IsMatch(x.Name));

                    LoadFlatListForm(filtered);
                    _filterApplied = true;
                }
            }
            else if (_filterApplied)
            {
                if (lvwTarget.Visible)
                {
                    LoadFlatListForm(_possibleSelections);
                }

                _filterApplied = false;
            }
        }

        /// <summary>
        /// Finishes the dialog on double-click only when exactly one row is selected and a host
        /// service is known.
        /// </summary>
        void lvwTarget_DoubleClick(object sender, EventArgs e)
        {
            if (lvwTarget.SelectedItems.Count == 1 && _hostService != null)
            {
                _hostService.Finish();
            }
        }

        #endregion

        #region IPage Implementation

        /// <summary>
        /// The host service is required and throws if it is missing. The selection service is
        /// optional and stays unchanged when the provider is null.
        /// </summary>
        public void SetProvider(IServiceProvider parentProvider)
        {
            _provider = parentProvider;
            if (_provider != null)
            {
                _hostService = _provider.GetRequiredService<IDialogHostService>();
                _selectionService = _provider.GetService<ISelectionService>();
            }
            else
            {
                _hostService = null;
            }
        }

        /// <summary>
        /// Subscribes to selection-service changes so that outside selection changes are mirrored
        /// into the tree.
        /// </summary>
        public void Activate()
        {
            if (_selectionService != null)
                _selectionService.SelectionChanged += OnSelectionChanged;
        }

        /// <summary>
        /// Data loads only through the async task manager. If that service is missing or not
        /// available, nothing is enqueued and all views stay hidden.
        /// </summary>
        private void SelectTarget_Load(object sender, EventArgs e)
        {
            IAsyncTaskManagerService asyncOperation = _provider.GetService<IAsyncTaskManagerService>();

            try
            {
                var uiFrameworkService = _provider.GetRequiredService<IUIFrameworkService>();

                if (asyncOperation != null && asyncOperation.IsAvailable)
                {
                    asyncOperation.Enqueue(QueuePriority.Normal,
                                         Resources.AsyncBuildingPackage, () => LoadData());
                }
            }
            catch { throw; }
        }

        /// <summary>
        /// Decides between tree mode and list mode, and shows the wait cursor while doing so.
        /// </summary>
        private void LoadData()
        {
            if (InvokeRequired)
            {
                this.BeginInvoke(new MethodInvoker(LoadData));
                return;
            }

            UseWaitCursor = true;
            if (CanBeCategorised(_sourceMemberRefBase))
            {
                _isCategory = true;
                LoadCategoryPicker();
            }
            else
            {
                // A null query result becomes an empty sequence. OfType keeps only MemberRefBase
                // items and drops nulls.
                _possibleSelections = (FindRelatedItems() ?? Enumerable.Empty<TypedItemRefBase>()).OfType<MemberRefBase>();
                LoadFlatListForm(_possibleSelections);
                sbSearchBox.Visible = true;
            }

            // The search box is enabled in both modes but made visible only in list mode.
            sbSearchBox.Enabled = true;
            UseWaitCursor = false;
        }

        public void Deactivate()
        {
        }

        public bool IsDirty { get { return false; } }

        public bool Cancel()
        {
            return true;
        }

        public bool SetMinimumSizeToInitialSize { get; set; }

        /// <summary>
        /// Stores the chosen item and always returns true. It relies on ValidateAccept having
        /// already required a selection, since neither branch handles an empty selection.
        /// </summary>
        public bool Finish()
        {
            if (_isCategory)
            {
                var node = _selectionService.GetSelectedComponents().Cast<SelectTargetNodeBase>().FirstOrDefault();
                _selectedItem = node.UnderlyingItem as RefBase;
                return true;
            }
            else
            {
                _selectedItem = lvwTarget.SelectedItems[0].Tag as RefBase;
                return true;
            }
        }

        /// <summary>
        /// In tree mode, accepts only a selected node whose item namespace equals the view model's
        /// NamespaceFilter, ignoring case; nodes in any other namespace are rejected. In list mode,
        /// any selected row is enough.
        /// </summary>
        bool IPage.ValidateAccept()
        {
            if (_isCategory)
            {
                var node = _selectionService.GetSelectedComponents().Cast<SelectTargetNodeBase>().FirstOrDefault();

                if (node != null && ((ITypedItem)node.UnderlyingItem).Namespace.Equals(_viewModel.NamespaceFilter, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

                return false;
            }
            else
            {
                if (lvwTarget.SelectedItems.Count > 0)
                {
                    return (true);
                }
            }
            return false;
        }

        /// <summary>
        /// Closing is allowed whenever cancelling is, and ValidateCancel always returns true.
        /// </summary>
        bool IPage.ValidateClose()
        {
            return ((IPage)this).ValidateCancel();
        }

        public bool ValidateCancel()
        {
            return true;
        }

        public string Description { get; set; }

        public int HelpID { get; set; }
        #endregion

        #region IServiceProvider Members

        /// <summary>
        /// Returns null for every service type.
        /// </summary>
        public object GetService(Type serviceType)
        {
            return null;
        }

        #endregion

        /// <summary>
        /// Lets the host re-evaluate its buttons, which track ValidateAccept, whenever the list
        /// selection changes.
        /// </summary>
        private void lvwTarget_SelectedIndexChanged(object sender, EventArgs e)
        {
            _hostService.RefreshButtonState();
        }

        /// <summary>
        /// Pushes the Tags of the selected tree nodes into the selection service. If that call
        /// raises SelectionChanged, OnSelectionChanged sees _treeSelectionChanging and skips
        /// reselecting the tree.
        /// </summary>
        private void tvCategoryTree_SelectionChanged(object sender, EventArgs e)
        {
            if (!_runtimeSelectionChanging)
            {
                try
                {
                    _treeSelectionChanging = true;

                    if (_selectionService != null)
                    {
                        object[] temp = ((TreeViewAdv)sender).SelectedNodes.Select(x => x.Tag).ToArray();
                        _selectionService.SetSelectedComponents(temp);
                    }
                }
                catch (Exception ex)
                {
                    _provider.GetRequiredService<IUIFrameworkService>().ShowError(ex, ex.Message, FindForm());
                }
                finally
                {
                    _treeSelectionChanging = false;
                }
            }
        }

        /// <summary>
        /// Selects the tree node that matches the current selection
        /// of the selection service.
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Arguments associated with the event</param>
        private void OnSelectionChanged(object sender, EventArgs e)
        {
            // Invoke runs the handler synchronously on the UI thread with the same arguments, then
            // the current call returns.
            if (this.InvokeRequired)
            {
                this.Invoke(new EventHandler(OnSelectionChanged), sender, e);
                return;
            }

            try
            {
                if (!_treeSelectionChanging)
                {
                    _runtimeSelectionChanging = true;

                    // Finds the tree node for the first selected component by its path and selects
                    // it. A path with no matching node leaves the tree unchanged.
                    var node = _selectionService.GetSelectedComponents().Cast<SelectTargetNodeBase>().FirstOrDefault();
                    var node1 = tvCategoryTree.FindNode(node.Path);

                    if (node1 != null)
                        node1.IsSelected = true;
                }
            }
            catch (Exception ex)
            {
                _provider.GetRequiredService<IUIFrameworkService>().ShowError(ex, ex.Message, FindForm());
            }
            finally
            {
                // Runs even when the update was skipped or failed, so the flag is cleared and the
                // host's buttons always reflect the new selection.
                _runtimeSelectionChanging = false;

                if (_hostService != null)
                {
                    _hostService.RefreshButtonState();
                }
            }
        }
    }
}
