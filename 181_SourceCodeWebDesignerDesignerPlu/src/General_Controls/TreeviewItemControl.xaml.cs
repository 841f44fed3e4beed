/*
 * A single tree node that shows a heading and an icon, holds an arbitrary data object, and keeps
 * child nodes in its own ItemsStack panel and _items list. Each node keeps a reference to the
 * owning TreeviewControl, which all its descendants share, and to its parent node. Selection
 * requests therefore go up to the owner, while expansion can walk up the ParentItem chain. Every
 * node starts collapsed; expanding it shows ItemsStack, swaps the expand glyph and restores the
 * open icon when a collapsed icon was given. A press on the mouse-over rectangle selects the node,
 * and two presses within 300 ms toggle it and raise doubleClick.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.CommonButtonIcons;
using Sourcecode.WebDesigner.Designer.MVC;
using Sourcecode.WebDesigner.Designer.WizardIcons;
using System.Collections.Generic;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer.Loaders;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.General_Controls
{
    public partial class TreeviewItemControl : UserControl, IDisposable, ITreeviewItem
    {
        #region Data members

        object _data;
        /// <summary>
        /// Icon shown while the node is collapsed. An empty name means the open icon is shown in
        /// both states.
        /// </summary>
        string _collapsedIconName;
        List<ITreeviewItem> _items;
        string _heading;
        /// <summary>
        /// Owning tree control, passed down to every child so that selection always goes through
        /// one place.
        /// </summary>
        TreeviewControl _parent;
        TreeviewItemControl _parentItem;
        /// <summary>
        /// Starts true so that the DoCollapse call at the end of setupTreeItem passes its guard and
        /// actually collapses the new node.
        /// </summary>
        bool _isExpanded = true;
        bool _isSelectable = true;
        string _openIconName;
        public string Id { get; set; }
        public string SmartObjectNames;

        public TreeviewItemControl ParentItem
        {
            get { return _parentItem; }
            set { _parentItem = value; }
        }

        #endregion Data members

        #region Constructor

        public TreeviewItemControl(string heading, object data, string icon, TreeviewControl parent
            ,string collapseIconName)
        {
            setupTreeItem(heading, data, icon, parent,collapseIconName);
        }

        public TreeviewItemControl(string heading, object data, string icon, TreeviewControl parent)
        {
            // With an empty collapsed icon name, the node keeps its open icon whether it is
            // expanded or collapsed.
            setupTreeItem(heading, data, icon, parent,"");
        }

        #endregion Constructor

        #region setup
        public void setupTreeItem(string heading, object data, string icon, TreeviewControl parent,
            string collapseIconName)
        {
            _collapsedIconName = collapseIconName;
            _openIconName = icon;
            _parent = parent;
            _heading = heading;

            _items = new List<ITreeviewItem>();

            _data = data;

            // The fields are set first, and the named elements are used only after this call,
            // because they exist only once it has run.
            InitializeComponent();

            GroupHeading.Text = heading;

            UserControl wizardIcon = null;
            // The initial icon is the collapsed one if given, since the node ends setup collapsed.
            if (!string.IsNullOrEmpty(collapseIconName))
            {
                 wizardIcon = new ServerWizardIcon(collapseIconName, ServerWizardIconSizes.s16);
            }
            else
            {
                wizardIcon = new ServerWizardIcon(_openIconName, ServerWizardIconSizes.s16);
            }

            wizardIcon.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            wizardIcon.VerticalContentAlignment = VerticalAlignment.Stretch;
            Icon.Content = wizardIcon;

            SelectionRectangle.Visibility = Visibility.Collapsed;
            HoverSelectionRectangle.Visibility = Visibility.Collapsed;
            // The expand glyph stays hidden until AddItem gives the node a child.
            ExpandIcon.Visibility = Visibility.Collapsed;

            this.MouseLeftButtonDown +=new MouseButtonEventHandler(ContextRuleGroupControl_MouseLeftButtonDown);

            Expand.Completed += new EventHandler(Expand_Completed);
            Collapse.Completed += new EventHandler(Collapse_Completed);

            // Because _isExpanded is still true, this hides ItemsStack and sets the expand glyph,
            // leaving the node collapsed.
            this.DoCollapse();
        }

        /// <summary>
        /// These Completed handlers for the Expand and Collapse storyboards set _isExpanded to
        /// match the storyboard that finished.
        /// </summary>
        void Collapse_Completed(object sender, EventArgs e)
        {
            _isExpanded = false;
        }

        void Expand_Completed(object sender, EventArgs e)
        {
            _isExpanded = true;
        }

        private void DoCollapse()
        {
                if (_isExpanded)
                {
                    _isExpanded = false;
                    ItemsStack.Visibility = Visibility.Collapsed;
                    // The glyph shows the action available next: ExpandIcon while collapsed,
                    // CollapseIcon while expanded.
                    ExpandIcon.Content = new ExpandIcon();


                    if (!string.IsNullOrEmpty(_collapsedIconName))
                    {
                        Icon.Content = new ServerWizardIcon(_collapsedIconName, ServerWizardIconSizes.s16);
                    }
                }
        }
        public void ExpandItem()
        {
            DoExpand();
        }
        /// <summary>
        /// Expands every collapsed ancestor up the ParentItem chain but leaves this node unchanged.
        /// Top-level nodes have no ParentItem, so the walk stops there. For example, with A &gt; B
        /// &gt; C and both A and B collapsed, calling this on C expands B, then A.
        /// </summary>
        public void ExpandAllParentItems()
        {
            TreeviewItemControl parent = this;
            while (parent != null)
            {
                parent =parent.ParentItem;
                if (parent != null && !parent._isExpanded)
                {
                    parent.ExpandIcon.Content = new CollapseIcon();
                    parent._isExpanded = true;
                    parent.ItemsStack.Visibility = Visibility.Visible;
                    if(!string.IsNullOrEmpty(parent._collapsedIconName))
                    {
                    // The open icon is restored only when a collapsed icon was set, because
                    // otherwise the icon never changed.
                    parent.Icon.Content = new ServerWizardIcon(parent._openIconName, ServerWizardIconSizes.s16);}
                }

            }
        }

        /// <summary>
        /// Performs the same steps as DoExpand.
        /// </summary>
        public void ExpandRoot()
        {
            if (!_isExpanded)
            {
                ExpandIcon.Content = new CollapseIcon();
                _isExpanded = true;
                ItemsStack.Visibility = Visibility.Visible;
                if(!string.IsNullOrEmpty(_collapsedIconName)){
                    Icon.Content = new ServerWizardIcon(_openIconName, ServerWizardIconSizes.s16);}

            }
        }
        public void DoExpand()
        {
            if (!_isExpanded)
            {
                ExpandIcon.Content = new CollapseIcon();
                _isExpanded = true;
                ItemsStack.Visibility = Visibility.Visible;
                if (!string.IsNullOrEmpty(_collapsedIconName))
                {
                    Icon.Content = new ServerWizardIcon(_openIconName, ServerWizardIconSizes.s16);
                }

            }
        }


        public void Toggle()
        {
            if (_isExpanded)
            {
                DoCollapse();
            }
            else
            {
                DoExpand();
            }
        }



        void ContextRuleGroupControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }
        #endregion
        #region Add Item


        /// <summary>
        /// The child shares this node's owner, records this node as its ParentItem and starts
        /// collapsed itself. It goes into ItemsStack, which stays hidden while this node is
        /// collapsed. Adding it reveals this node's expand glyph.
        /// </summary>
        public TreeviewItemControl AddItem(string heading, object data, string imageName, string collapsedImageName, XElement secondaryItemRef = null)
        {
            TreeviewItemControl item = new TreeviewItemControl(heading, data, imageName, _parent, collapsedImageName);
            item.SecondaryItemReferences = secondaryItemRef;

            item._parentItem = this;
            _items.Add(item);
            ItemsStack.Children.Add(item);


            Icon.Visibility = Visibility.Visible;
            ExpandIcon.Visibility = Visibility.Visible;

            return item;
        }

        public TreeviewItemControl AddItem(string heading, object data, string imageName, XElement secondaryItemRef = null)
        {
            TreeviewItemControl item = new TreeviewItemControl(heading, data, imageName, _parent);
            item.SecondaryItemReferences = secondaryItemRef;

            item._parentItem = this;
            _items.Add(item);
            ItemsStack.Children.Add(item);


            Icon.Visibility = Visibility.Visible;
            ExpandIcon.Visibility = Visibility.Visible;
            return item;
        }
        #endregion Add Item
        #region Remove Item

        /// <summary>
        /// Detaches the child from both collections without disposing it.
        /// </summary>
        public void RemoveItem(TreeviewItemControl item)
        {
            _items.Remove(item);
            ItemsStack.Children.Remove(item);
        }
        #endregion
        #region expand / collapse
        /// <summary>
        /// Collapses the node and hides its expand glyph, so the node offers no way to open.
        /// </summary>
        public void folderLayoutSetup()
        {
            DoCollapse();
            ExpandIcon.Visibility = Visibility.Collapsed;



        }

        #region Drag Drop

        internal void OnDragDropCompleted(System.Windows.Input.MouseEventArgs e)
        {


        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
        }
        #endregion Drag Drop

        #region Dispose

        /// <summary>
        /// Detaches the handlers attached in setupTreeItem and drops references; children are not
        /// disposed here. Afterwards _items is null, so Clear on this node would fail.
        /// </summary>
        public void Dispose()
        {
            _data = null;
            this.MouseLeftButtonDown -= ContextRuleGroupControl_MouseLeftButtonDown;

            Expand.Completed -= Expand_Completed;
            Collapse.Completed -= Collapse_Completed;

            if (_parent != null)
            {
                _parent = null;
            }

            if (_heading != null)
            {
                _heading = null;
            }

            if (_items != null)
            {
                _items = null;
            }

            if (Icon.Content != null)
            {
                Icon.Content = null;
            }

            if (ExpandIcon != null)
            {
                ExpandIcon = null;
            }
         
        }

        #endregion Dispose

        #endregion expand / collapse
        #region Properties

        public object Data
        {
            get
            {
                return _data;
            }
        }
        #endregion Properties

        internal void SetDragDropPanel(Panel dragDropPanel)
        {
        }

        public XElement SecondaryItemReferences { get; set; }

        public string Heading
        {
            get
            {
                return _heading;
            }
            set
            {
                _heading = value;
                GroupHeading.Text = value;
            }
        }

        public List<ITreeviewItem> Items
        {
            get
            {
                return _items;
            }
        }

        bool _isSelected = false;
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // Ignored on non-selectable nodes and when the value is unchanged. A change also
                // hides the hover highlight, so only the selection rectangle shows.
                if (_isSelectable && value != _isSelected)
                {
                    _isSelected = value;
                    HoverSelectionRectangle.Visibility = Visibility.Collapsed;
                    if (_isSelected)
                    {
                        SelectionRectangle.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        SelectionRectangle.Visibility = Visibility.Collapsed;
                    }
                }

            }
        }

        /// <summary>
        /// The hover highlight appears only on unselected nodes.
        /// </summary>
        private void MouseOverRect_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!_isSelected)
            {
                HoverSelectionRectangle.Visibility = Visibility.Visible;
            }
        }

        private void MouseOverRect_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!_isSelected)
            {
                HoverSelectionRectangle.Visibility = Visibility.Collapsed;
            }
        }

        public event System.EventHandler doubleClick;

        private void MouseOverRect_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the press handled stops it from reaching the enclosing nodes, whose
            // ItemsStack contains this one, so only the innermost node reacts.
            e.Handled = true;
            if (_isSelectable)
            {
                _parent.Select(this);
            }

            // Two presses less than 300 ms apart count as a double click. TickCount wraps, so the
            // difference is read as unsigned.
            if (unchecked((uint)(Environment.TickCount - _previousMouseLeftDownStamp)) < DOUBLECLICK_MAX_DURATION_MS)
            {
                //Its a double click
                Toggle();
                if (doubleClick != null)
                {
                    doubleClick(this, EventArgs.Empty);
                }
            }


            // The stamp is updated on every press. Presses at 1000, 1200 and 1400 ms therefore
            // toggle twice, because each 200 ms gap is under the limit.
            _previousMouseLeftDownStamp = Environment.TickCount;

        }
        /// <summary>
        /// Starts at zero, so the first click counts as a double click only when TickCount is between
        /// 0 and 300.
        /// </summary>
        int _previousMouseLeftDownStamp;
        const int DOUBLECLICK_MAX_DURATION_MS = 300;

        /// <summary>
        /// Clears the selection on this node and, recursively, on every descendant.
        /// </summary>
        internal void Deselect()
        {
            IsSelected = false;

            foreach (TreeviewItemControl item in ItemsStack.Children)
            {
                item.Deselect();
            }
        }

        public bool IsSelectable { get { return _isSelectable; } set { _isSelectable = value; } }

        /// <summary>
        /// Works depth-first: each child's own children are cleared before that child is disposed,
        /// because Dispose nulls the list that Clear uses.
        /// </summary>
        internal void Clear()
        {
            foreach (TreeviewItemControl item in ItemsStack.Children)
            {
                item.Clear();
                item.Dispose();
            }
            ItemsStack.Children.Clear();
            _items.Clear();
        }

        /// <summary>
        /// Pre-order depth-first search using reference equality on the data object. It returns the
        /// first match, or null if there is none.
        /// </summary>
        internal TreeviewItemControl Select(object data)
        {
            if (data == _data) return this;

            TreeviewItemControl findItem = null;

            foreach (TreeviewItemControl item in ItemsStack.Children)
            {
                findItem = item.Select(data);
                if (findItem != null) break;

            }
            return findItem;
        }

        /// <summary>
        /// Goes through the owner so that other nodes are deselected and SelectionChanged can fire.
        /// </summary>
        internal void Select()
        {
            _parent.Select(this);
        }

        public event EventHandler Expanded;
        /// <summary>
        /// With drag and drop allowed, the owner's default, the click only hides the selection
        /// rectangle and changes neither IsSelected nor expansion. Otherwise it toggles the node,
        /// raising Expanded before the children are shown.
        /// </summary>
        private void ExpandCollapse_MouseClick(object sender, MouseButtonEventArgs e)
        {
            if (_parent.AllowDragDrop)
            {
                SelectionRectangle.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (_isExpanded)
                {
                    DoCollapse();
                }
                else
                {
                    if(Expanded != null)
                    {
                        Expanded(this,EventArgs.Empty);
                    }
                    DoExpand();
                   
                }
            }
        }

        public bool IsCheckedOut { get; set; }
    }
}
