/*
 * Represents one node of a tree: a heading with tooltip and icon, plus child nodes stacked in
 * ItemsStack and mirrored in _items. AddItem builds each child, links it through ParentItem and
 * hands it the same owning TreeViewControl, and every node starts collapsed because each
 * constructor calls DoCollapse while _isExpanded is still true. Expanding and collapsing toggle
 * ItemsStack's visibility and the toggle glyph, plus a folder open or closed image for nodes given
 * a collapse icon. Clicks route selection through the owning tree, while Select, Deselect and
 * Clear recurse down ItemsStack.Children; Clear has to precede Dispose, which nulls _items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.CommonButtonIcons;
using Sourcecode.WebDesigner.Designer.WizardIcons;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Client
{
        public partial class TreeViewItemControl : UserControl, IDisposable, ITreeViewItem
    {
        /// <summary>
        /// Payload handed to the constructor; Select compares it by reference to find a node, and
        /// Dispose sets it to null.
        /// </summary>
        object _data;
        string _heading;
        /// <summary>
        /// Child nodes kept in step with ItemsStack.Children: each AddItem overload appends to
        /// both, and Clear empties both.
        /// </summary>
        List<ITreeViewItem> _items;
        /// <summary>
        /// The owning tree, shared by every descendant because AddItem passes this node's _parent
        /// on; selection clicks and the expand toggle consult it.
        /// </summary>
        TreeViewControl _parent;
        /// <summary>
        /// Only whether this is null matters: when set, DoCollapse, DoExpand, ExpandRoot and
        /// ExpandAllParentItems replace Icon.Content with folder-closed or folder-open images, so
        /// the icon given to the constructor is swapped out right away.
        /// </summary>
        UserControl _collapsedIcon;
        private TreeViewItemControl _parentItem;

        public string Id { get; set; }

        /// <summary>
        /// Set by AddItem on each child it creates; ExpandAllParentItems walks this chain upward
        /// until it reaches null.
        /// </summary>
        public TreeViewItemControl ParentItem
        {
            get { return _parentItem; }
            set { _parentItem = value; }
        }

        /// <summary>
        /// Starts true so the DoCollapse call at the end of every constructor passes its guard and
        /// actually hides ItemsStack, which makes each new node begin collapsed.
        /// </summary>
        bool _isExpanded = true;
        bool _isSelectable = true;

        /// <summary>
        /// Only this overload stores a collapse icon, which turns on the folder image swapping
        /// described at _collapsedIcon.
        /// </summary>
        public TreeViewItemControl(string heading,object data,UserControl icon,TreeViewControl parent,UserControl collapseIcon)
        {
           _collapsedIcon = collapseIcon;         
            _parent = parent;
            _heading = heading;
            _items = new List<ITreeViewItem>();
            _data = data;

            InitializeComponent();
            GroupHeading.Text = heading;
            ToolTipService.SetToolTip(GroupHeading, heading);
            icon.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
            icon.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
            Icon.Content = icon;
            // Both highlights start hidden, and the expand toggle stays hidden until AddItem gives
            // this node a child.
            SelectionRectangle.Visibility = System.Windows.Visibility.Collapsed;
            HoverSelectionRectangle.Visibility = System.Windows.Visibility.Collapsed;
            ExpandIcon.Visibility = System.Windows.Visibility.Collapsed;
            this.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(ContextRuleGroupControl_MouseLeftButtonDown);
            this.Expand.Completed += Expand_Completed;
            this.Collapse.Completed += Collapse_Completed;
            // Runs after InitializeComponent because it touches ItemsStack, ExpandIcon and Icon,
            // which exist only once the markup is loaded.
            DoCollapse();
        }
        
        public TreeViewItemControl(string heading, object data, UserControl icon, TreeViewControl parent)
        {
            _parent = parent;
            _heading = heading;
            _items = new List<ITreeViewItem>();
            _data = data;
            
            InitializeComponent();
            GroupHeading.Text = heading;
            ToolTipService.SetToolTip(GroupHeading, heading);
            icon.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
            icon.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
            Icon.Content = icon;
            SelectionRectangle.Visibility = System.Windows.Visibility.Collapsed;
            HoverSelectionRectangle.Visibility = System.Windows.Visibility.Collapsed;
            ExpandIcon.Visibility = System.Windows.Visibility.Collapsed;
            this.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(ContextRuleGroupControl_MouseLeftButtonDown);
            this.Expand.Completed += Expand_Completed;
            this.Collapse.Completed += Collapse_Completed;
            DoCollapse();
        }
       
        public TreeViewItemControl(string heading, object data, UserControl icon, TreeViewControl parent,bool expand)
        {
            _parent = parent;
            _heading = heading;
            _items = new List<ITreeViewItem>();
            _data = data;

            InitializeComponent();
            GroupHeading.Text = heading;
            ToolTipService.SetToolTip(GroupHeading, heading);
            icon.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
            icon.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
            Icon.Content = icon;
            SelectionRectangle.Visibility = System.Windows.Visibility.Collapsed;
            HoverSelectionRectangle.Visibility = System.Windows.Visibility.Collapsed;
            ExpandIcon.Visibility = System.Windows.Visibility.Collapsed;
            this.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(ContextRuleGroupControl_MouseLeftButtonDown);
            this.Expand.Completed += Expand_Completed;
            this.Collapse.Completed += Collapse_Completed;
            DoCollapse();
        }

        /// <summary>
        /// Keep _isExpanded in step when the markup's Collapse or Expand member completes;
        /// DoCollapse and DoExpand set the flag directly instead.
        /// </summary>
        void Collapse_Completed(object sender, EventArgs e)
        {
            _isExpanded = false;
        }

        void Expand_Completed(object sender, EventArgs e)
        {
            _isExpanded = true;
        }

        /// <summary>
        /// Hides the children and shows the expand glyph; the guard makes a call on an already
        /// collapsed node a no-op.
        /// </summary>
        void DoCollapse()
        {
            if (_isExpanded == true)
            {
                _isExpanded = false;
               
                ItemsStack.Visibility = System.Windows.Visibility.Collapsed;
                ExpandIcon.Content = new ExpandIcon();
               
                if (_collapsedIcon != null)
                {
                    Icon.Content = new ServerWizardIcon("FolderClosed16flat.png", ServerWizardIconSizes.s16);
                }
            }
        }

        /// <summary>
        /// Public entry to DoExpand; a node without children still flips its flag and glyph, though
        /// its toggle stays hidden.
        /// </summary>
        public void ExpandItem()
        {
            DoExpand();
        }

        /// <summary>
        /// Opens every collapsed ancestor but not this node itself, repeating DoExpand's steps on
        /// each. For C under B under A, called on C the loop expands B, then A, then stops when
        /// A.ParentItem is null; an ancestor already expanded is left as is, but the walk continues
        /// above it.
        /// </summary>
        public void ExpandAllParentItems()
        {
            TreeViewItemControl current = this;

            while (current != null)
            {
                // Moving up before the test is what skips the starting node.
                current = current.ParentItem;

                if (current != null)
                {
                    if (!current._isExpanded)
                    {
                        current.ExpandIcon.Content = new CollapseIcon();
                        current._isExpanded = true;
                        current.ItemsStack.Visibility = System.Windows.Visibility.Visible;

                        if (current._collapsedIcon != null)
                        {
                            current.Icon.Content = new ServerWizardIcon("FolderOpen16flat.png", ServerWizardIconSizes.s16);
                        }
                    }
                   
                }
            }
        }

        /// <summary>
        /// Performs the same steps as DoExpand, exposed publicly.
        /// </summary>
        public void ExpandRoot()
        {
            if (!_isExpanded)
            {
                ExpandIcon.Content = new CollapseIcon();
                _isExpanded = true;
                ItemsStack.Visibility = System.Windows.Visibility.Visible;

                if (_collapsedIcon != null)
                {
                    Icon.Content = new ServerWizardIcon("FolderOpen16flat.png", ServerWizardIconSizes.s16);
                }
            }
        }

        /// <summary>
        /// Shows the children and swaps the toggle to the collapse glyph, so the glyph offers the
        /// opposite action; a node already expanded is left untouched.
        /// </summary>
        void DoExpand()
        {
            if (!_isExpanded)
            {
                ExpandIcon.Content = new CollapseIcon();
                _isExpanded = true;
                ItemsStack.Visibility = System.Windows.Visibility.Visible;

                if (_collapsedIcon != null)
                {
                    Icon.Content = new ServerWizardIcon("FolderOpen16flat.png", ServerWizardIconSizes.s16);
                }
            }
        }
        
        void ContextRuleGroupControl_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
         
        }
        
        void UserControl_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
           
        }

        /// <summary>
        /// Creates a child that shares this node's tree and has a collapse icon, so it shows the
        /// folder-closed image from the start; the child begins collapsed, and this node's toggle
        /// becomes visible because it now has children.
        /// </summary>
        public TreeViewItemControl AddItem(string heading, object data, string imageName, string collapsedImageName)
        {
            TreeViewItemControl ctrl = new TreeViewItemControl(
                heading,
                data,
                new ServerWizardIcon(imageName, ServerWizardIconSizes.s16),
                _parent,
                new ServerWizardIcon(collapsedImageName, ServerWizardIconSizes.s16));

            ctrl._parentItem = this;

            // Both collections must receive the child: Select, Deselect and Clear walk
            // ItemsStack.Children and cast every element to TreeViewItemControl, while Items
            // exposes _items.
            _items.Add(ctrl);
            ItemsStack.Children.Add(ctrl);
            Icon.Visibility = System.Windows.Visibility.Visible;
            ExpandIcon.Visibility = System.Windows.Visibility.Visible;
            return ctrl;
        }

        /// <summary>
        /// Works like the overload above but without a collapse icon, so the child keeps the image
        /// named by imageName.
        /// </summary>
        public TreeViewItemControl AddItem(string heading, object data, string imageName)
        {
            TreeViewItemControl ctrl = new TreeViewItemControl(
                heading,
                data,
                new ServerWizardIcon(imageName, ServerWizardIconSizes.s16), _parent);

            ctrl._parentItem = this;

            _items.Add(ctrl);
            ItemsStack.Children.Add(ctrl);
            Icon.Visibility = System.Windows.Visibility.Visible;
            ExpandIcon.Visibility = System.Windows.Visibility.Visible;
            return ctrl;
        }

        /// <summary>
        /// Unlike the other overloads, this one does not make ExpandIcon visible, and it sets the
        /// collapse glyph without changing _isExpanded or ItemsStack's visibility.
        /// </summary>
        public TreeViewItemControl AddItem(string heading, object data, string imageName, bool expandRoot)
        {

            TreeViewItemControl ctrl = new TreeViewItemControl(heading, data, new ServerWizardIcon(imageName, ServerWizardIconSizes.s16), _parent, expandRoot);
            ctrl._parentItem = this;

            _items.Add(ctrl);
            ItemsStack.Children.Add(ctrl);
            Icon.Visibility = System.Windows.Visibility.Visible;
            ExpandIcon.Content = new CollapseIcon();

            return ctrl;
        }

        internal void OnDragDropCompleted(System.Windows.Input.MouseEventArgs e)
        {
            
        }

        private void UserControl_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        private void UserControl_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        #region IDisposable Members

        /// <summary>
        /// Releases references and unhooks the handlers the constructors attached; removing a
        /// freshly built delegate works because C# delegates compare equal by target and method.
        /// Child nodes are not disposed here; Clear does that.
        /// </summary>
        public void Dispose()
        {
            _data = null;
            this.MouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(ContextRuleGroupControl_MouseLeftButtonDown);
            this.Expand.Completed -= Expand_Completed;
            this.Collapse.Completed -= Collapse_Completed;

            if (_parent != null)
                _parent = null;

            if (_heading != null)
                _heading = null;

            // Once _items is null, calling Clear on this node throws, which is why Clear clears
            // each child before disposing it.
            if (_items != null)
                _items = null;

            if (Icon.Content != null)
                Icon.Content = null;

            // This nulls the markup field itself, so the node cannot be expanded or collapsed
            // after Dispose.
            if (ExpandIcon != null)
                ExpandIcon = null;
        }

        #endregion

        #region ITreeViewItem Members

        public object Data
        {
            get { return _data; }
        }

        internal void SetDragDropPanel(Panel dragDropPanel)
        {
    
        }

        #endregion

        #region ITreeViewItem Members


        public string Heading
        {
            get { return _heading; }
        }

        public List<ITreeViewItem> Items
        {
            get { return _items; }
        }

        bool _isSelected;
        /// <summary>
        /// Changes only when the node is selectable and the value differs; a selected node later
        /// made unselectable keeps its highlight even through Deselect.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (_isSelectable && value != _isSelected)
                {
                    _isSelected = value;
                    // Any real change hides the hover highlight so it does not stack with the
                    // selection rectangle.
                    this.HoverSelectionRectangle.Visibility = System.Windows.Visibility.Collapsed;

                    if (_isSelected)
                    {   
                        SelectionRectangle.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        SelectionRectangle.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// The hover highlight appears only on nodes that are not selected; MouseLeave applies the
        /// same test before hiding it.
        /// </summary>
        private void MouseOverRect_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!_isSelected)
            {
                HoverSelectionRectangle.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void MouseOverRect_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!_isSelected)
            {
                HoverSelectionRectangle.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void MouseOverRect_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Marked handled so elements further up the visual tree do not act on the same click.
            e.Handled = true;
            if (_isSelectable)
            {
                // Selection is delegated to the owning tree control rather than set here.
                _parent.Select(this);
            }
        }

        /// <summary>
        /// Clears this node and, recursively, every descendant in ItemsStack; each child must be a
        /// TreeViewItemControl or the cast throws.
        /// </summary>
        internal void Deselect()
        {
            IsSelected = false;
            foreach (var item in ItemsStack.Children)
            {
                ((TreeViewItemControl)item).Deselect();
            }
        }
        
        public bool IsSelectable
        {
            get
            {
                return _isSelectable;
            }
            set
            {
                _isSelectable = value;
            }
        }

        #endregion

        /// <summary>
        /// Clears grandchildren before disposing each child, then empties the stack. This node's
        /// _items list is emptied as well.
        /// </summary>
        internal void Clear()
        {
            // Enumerating this stack is fine because each child's Clear changes only its own
            // stack; this stack is emptied after the loop.
            foreach (UIElement item in ItemsStack.Children)
            {
                TreeViewItemControl c = (TreeViewItemControl)item;
                // Clear runs before Dispose because Dispose sets the child's _items to null, and
                // Clear needs it.
                c.Clear();
                c.Dispose();
            }
            ItemsStack.Children.Clear();
            _items.Clear();

        }

        #region ITreeViewItem Members

        /// <summary>
        /// Depth-first, pre-order search that returns the first node whose data is the same object,
        /// or null; it finds a node but does not select it. The == is a reference comparison since
        /// both sides are object, so two separately boxed 5s do not match.
        /// </summary>
        internal TreeViewItemControl Select(object data)
        {
            if (data == _data)
            {
                return this;
            }
            TreeViewItemControl selItem = null;
            foreach (UIElement item in ItemsStack.Children)
            {
                selItem = ((TreeViewItemControl)item).Select(data);
                if (selItem != null)
                {
                    break;
                }
            }
            return selItem;
        }

        private void ExpandCollapse_MouseClick(object sender, MouseButtonEventArgs e)
        {
            // With drag-drop enabled the toggle does not expand or collapse; it only hides the
            // selection rectangle, leaving _isSelected as it was.
            if (_parent.AllowDragDrop)
            {
                SelectionRectangle.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                if (_isExpanded == true)
                {
                    DoCollapse();
                }
                else
                {
                    DoExpand();
                }
            }
        }
        #endregion
    }
}
