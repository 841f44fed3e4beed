/*
 * Represents one node of the tree: a heading with a tooltip, an icon, an expander, a nested
 * ItemsStack of child nodes and a Data payload. Each node keeps the owning TreeViewControl, and
 * each child node also keeps its parent node. Clicks are therefore routed to the tree's Select,
 * and ExpandAllParentItems can walk toward the root. Expansion state lives in _isExpanded and is
 * flipped by DoExpand and DoCollapse or when the Expand and Collapse animations complete.
 * Selection is drawn with SelectionRectangle and HoverSelectionRectangle, and Deselect,
 * Select(data) and Clear recurse through ItemsStack.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Sourcecode.WebDesigner.Designer.CommonButtonIcons;
using Sourcecode.WebDesigner.Designer.WizardIcons;
using System.Collections.Generic;
using Sourcecode.WebDesigner.Designer;
using SourceCode.WebDesigner.DesignerPlugin.General.Client;

namespace SourceCode.WebDesigner.Designer.Events.Controls
{
    public partial class TreeViewItemControl : UserControl, IDisposable, ITreeViewItem
    {
        /// <summary>
        /// Starts true so that the DoCollapse call at the end of each constructor actually runs;
        /// every node therefore starts collapsed with its children hidden.
        /// </summary>
        bool _isExpanded = true;
        object _data;
        bool _isSelectable = true;
        /// <summary>
        /// The object itself is never shown: when it is non-null, expanding and collapsing swap
        /// Icon to fixed open-folder and closed-folder images.
        /// </summary>
        private UserControl _collapsedIcon; //used to determine if to change the icon on expand/collapse
        /// <summary>
        /// Mirrors ItemsStack.Children for this node's direct children. Dispose sets it to null, so
        /// Items returns null afterward.
        /// </summary>
        List<ITreeViewItem> _items;
        string _heading;

        public string Id { get; set; }

        /// <summary>
        /// The owning tree, shared by every node created through AddItem; it receives Select calls
        /// and supplies AllowDragDrop.
        /// </summary>
        TreeViewControl _parent;

        /// <summary>
        /// Null for top-level nodes. This node's AddItem sets it on each child, and
        /// ExpandAllParentItems follows it upward.
        /// </summary>
        TreeViewItemControl _parentItem;

        public TreeViewItemControl ParentItem
        {
            get
            {
                return _parentItem;
            }
            set
            {
                _parentItem = value;
            }
        }

        //--------  constructors  ------------

        public TreeViewItemControl(string heading, object data, UserControl icon, TreeViewControl parent, UserControl collapseIcon)
        {
            // Stored before DoCollapse runs below, so a node built with a collapse icon starts out
            // showing the closed-folder image instead of the passed icon.
            _collapsedIcon = collapseIcon;
            _parent = parent;
            _heading = heading;
            _items = new List<ITreeViewItem>();
            _data = data;

            InitializeComponent();

            this.GroupHeading.Text = heading;
            ToolTipService.SetToolTip(this.GroupHeading, heading);
            icon.HorizontalContentAlignment = HorizontalAlignment.Left;
            icon.VerticalContentAlignment = VerticalAlignment.Center;
            this.Icon.Content = icon;
            this.SelectionRectangle.Visibility = Visibility.Collapsed;
            this.HoverSelectionRectangle.Visibility = Visibility.Collapsed;
            // A leaf node has no visible expander; the first two AddItem overloads make it visible
            // when a child is added.
            this.ExpandIcon.Visibility = System.Windows.Visibility.Collapsed;

            MouseLeftButtonDown += new MouseButtonEventHandler(ContextRuleGroupControl_MouseLeftButtonDown);

            // These completion handlers keep _isExpanded in step when the Expand or Collapse
            // animation runs to its end.
            Expand.Completed += new EventHandler(Expand_Completed);
            Collapse.Completed += new EventHandler(Collapse_Completed);

            DoCollapse();
        }

        /// <summary>
        /// Does the same setup as the collapse-icon constructor but leaves _collapsedIcon null, so
        /// Icon keeps the passed icon through expand and collapse.
        /// </summary>
        public TreeViewItemControl(string heading, object data, UserControl icon, TreeViewControl parent)
        {
            _parent = parent;
            _heading = heading;
            _items = new List<ITreeViewItem>();
            _data = data;

            InitializeComponent();

            this.GroupHeading.Text = heading;
            ToolTipService.SetToolTip(this.GroupHeading, heading);
            icon.HorizontalContentAlignment = HorizontalAlignment.Left;
            icon.VerticalContentAlignment = VerticalAlignment.Center;
            this.Icon.Content = icon;
            this.SelectionRectangle.Visibility = Visibility.Collapsed;
            this.HoverSelectionRectangle.Visibility = Visibility.Collapsed;
            this.ExpandIcon.Visibility = System.Windows.Visibility.Collapsed;

            MouseLeftButtonDown += new MouseButtonEventHandler(ContextRuleGroupControl_MouseLeftButtonDown);

            Expand.Completed += new EventHandler(Expand_Completed);
            Collapse.Completed += new EventHandler(Collapse_Completed);

            DoCollapse();
        }

        public TreeViewItemControl(string heading, object data, UserControl icon, TreeViewControl parent, bool expand)
        {
            _parent = parent;
            _heading = heading;
            _items = new List<ITreeViewItem>();
            _data = data;

            InitializeComponent();

            this.GroupHeading.Text = heading;
            ToolTipService.SetToolTip(this.GroupHeading, heading);
            icon.HorizontalContentAlignment = HorizontalAlignment.Left;
            icon.VerticalContentAlignment = VerticalAlignment.Center;
            this.Icon.Content = icon;
            this.SelectionRectangle.Visibility = Visibility.Collapsed;
            this.HoverSelectionRectangle.Visibility = Visibility.Collapsed;
            this.ExpandIcon.Visibility = System.Windows.Visibility.Collapsed;

            MouseLeftButtonDown += new MouseButtonEventHandler(ContextRuleGroupControl_MouseLeftButtonDown);

            Expand.Completed += new EventHandler(Expand_Completed);
            Collapse.Completed += new EventHandler(Collapse_Completed);

            DoCollapse();
        }

        //---  constructors end  ---

        #region ITreeViewItem Members

        void Collapse_Completed(object sender, EventArgs e)
        {
            _isExpanded = false;
        }

        void Expand_Completed(object sender, EventArgs e)
        {
            _isExpanded = true;
        }

        /// <summary>
        /// Does nothing when already collapsed. Otherwise it hides the children and shows the
        /// expand glyph; if a collapse icon is set, Icon becomes the closed-folder image.
        /// </summary>
        void DoCollapse()
        {
            if (_isExpanded)
            {
                _isExpanded = false;
                this.ItemsStack.Visibility = Visibility.Collapsed;
                ExpandIcon.Content = new ExpandIcon();

                if (_collapsedIcon != null)
                {
                    Icon.Content = new ServerWizardIcon("FolderClosed16flat.png", ServerWizardIconSizes.s16);
                }
            }
        }

        public void ExpandItem()
        {
            DoExpand();
        }

        /// <summary>
        /// Expands every ancestor but not this node itself. For a node C under B under A, the loop
        /// moves to B and expands it if it is collapsed, then does the same for A, then reaches
        /// null and stops. Ancestors that are already expanded are left as they are.
        /// </summary>
        public void ExpandAllParentItems()
        {
            var item = this;

            while (item != null)
            {
                item = item.ParentItem;

                if (item != null)
                {
                    if (!item._isExpanded)
                    {
                        item.ExpandIcon.Content = new CollapseIcon();
                        item._isExpanded = true;
                        item.ItemsStack.Visibility = Visibility.Visible;

                        if (item._collapsedIcon != null)
                        {
                            item.Icon.Content = new ServerWizardIcon("FolderOpen16flat.png", ServerWizardIconSizes.s16);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes the same steps as DoExpand: it does nothing when already expanded; otherwise it
        /// shows the children and the collapse glyph, and the open-folder image if a collapse icon
        /// is set.
        /// </summary>
        public void ExpandRoot()
        {
            if (!_isExpanded)
            {
                ExpandIcon.Content = new CollapseIcon();
                _isExpanded = true;
                this.ItemsStack.Visibility = Visibility.Visible;

                if (_collapsedIcon != null)
                {
                    Icon.Content = new ServerWizardIcon("FolderOpen16flat.png", ServerWizardIconSizes.s16);
                }
            }
        }

        void DoExpand()
        {
            if (!_isExpanded)
            {
                ExpandIcon.Content = new CollapseIcon();
                _isExpanded = true;
                this.ItemsStack.Visibility = Visibility.Visible;

                if (_collapsedIcon != null)
                {
                    Icon.Content = new ServerWizardIcon("FolderOpen16flat.png", ServerWizardIconSizes.s16);
                }
            }
        }

        void ContextRuleGroupControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// The child shares this node's owning tree, records this node as ParentItem and is added
        /// to both _items and ItemsStack, so Select, Deselect and Clear reach it. Showing
        /// ExpandIcon makes this node expandable; the new child itself starts collapsed.
        /// </summary>
        public TreeViewItemControl AddItem(string heading, object data, string imageName, string collapsedImageName)
        {
            TreeViewItemControl treeViewItemControl = new TreeViewItemControl(heading, data, new ServerWizardIcon(imageName, ServerWizardIconSizes.s16), _parent, new ServerWizardIcon(collapsedImageName, ServerWizardIconSizes.s16));
            treeViewItemControl.ParentItem = this;
            _items.Add(treeViewItemControl);
            this.ItemsStack.Children.Add(treeViewItemControl);
            this.Icon.Visibility = System.Windows.Visibility.Visible;
            this.ExpandIcon.Visibility = System.Windows.Visibility.Visible;

            return treeViewItemControl;
        }

        public TreeViewItemControl AddItem(string heading, object data, string imageName)
        {
            TreeViewItemControl treeViewItemControl = new TreeViewItemControl(heading, data, new ServerWizardIcon(imageName, ServerWizardIconSizes.s16), _parent);
            treeViewItemControl.ParentItem = this;
            _items.Add(treeViewItemControl);
            this.ItemsStack.Children.Add(treeViewItemControl);
            this.Icon.Visibility = System.Windows.Visibility.Visible;
            this.ExpandIcon.Visibility = System.Windows.Visibility.Visible;

            return treeViewItemControl;
        }

        /// <summary>
        /// Unlike the other overloads, this one sets the expander's content to the collapse glyph
        /// rather than making the expander visible. This node's _isExpanded and its ItemsStack
        /// visibility stay as they were.
        /// </summary>
        public TreeViewItemControl AddItem(string heading, object data, string imageName, bool expandRoot)
        {
            TreeViewItemControl treeViewItemControl = new TreeViewItemControl(heading, data, new ServerWizardIcon(imageName, ServerWizardIconSizes.s16), _parent, expandRoot);
            treeViewItemControl.ParentItem = this;
            _items.Add(treeViewItemControl);
            this.ItemsStack.Children.Add(treeViewItemControl);
            this.Icon.Visibility = System.Windows.Visibility.Visible;
            this.ExpandIcon.Content = new CollapseIcon();

            return treeViewItemControl;
        }

        internal void OnDragDropCompleted(MouseEventArgs e)
        {

        }

        void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {

        }

        #endregion ITreeViewISelectable Members

        #region ITreeViewItem Members

        /// <summary>
        /// Removing handlers through new delegate instances works because delegates compare equal
        /// by target and method. Afterward Items and Data return null, so Clear must run before
        /// Dispose on the same node.
        /// </summary>
        public void Dispose()
        {
            _data = null;
            MouseLeftButtonDown -= new MouseButtonEventHandler(ContextRuleGroupControl_MouseLeftButtonDown);

            Expand.Completed -= new EventHandler(Expand_Completed);
            Collapse.Completed -= new EventHandler(Collapse_Completed);

            if (_parent != null)
                _parent = null;
            if (_heading != null)
                _heading = null;
            if (_items != null)
                _items = null;
            if (Icon.Content != null)
                Icon.Content = null;
            if (ExpandIcon != null)
                ExpandIcon = null;
        }


        public object Data
        {
            get { return _data; }
        }

        internal void SetDragDropPanel(Panel dragDropPanel)
        {
        }

        public string Heading
        {
            get
            {
                return _heading;
            }
        }

        public List<ITreeViewItem> Items
        {
            get
            {
                return _items;
            }
        }

        bool _isSelected = false;

        /// <summary>
        /// Has no effect on non-selectable nodes, and setting the current value again does nothing.
        /// A real change hides the hover highlight and shows or hides SelectionRectangle.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (_isSelectable)
                {
                    if (value != _isSelected)
                    {
                        _isSelected = value;
                        this.HoverSelectionRectangle.Visibility = Visibility.Collapsed;

                        if (_isSelected)
                        {
                            this.SelectionRectangle.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.SelectionRectangle.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The hover highlight is suppressed while the node is selected, so it and
        /// SelectionRectangle are not shown together.
        /// </summary>
        private void MouseOverRect_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!_isSelected)
            {
                this.HoverSelectionRectangle.Visibility = Visibility.Visible;
            }
        }

        private void MouseOverRect_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!_isSelected)
            {
                this.HoverSelectionRectangle.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Marking the event handled stops it from bubbling up to enclosing elements. The tree then
        /// clears the whole selection and selects this node.
        /// </summary>
        private void MouseOverRect_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;

            if (_isSelectable)
                _parent.Select(this);
        }

        /// <summary>
        /// Recurses through ItemsStack, so the whole subtree is deselected, including children of
        /// non-selectable nodes.
        /// </summary>
        internal void Deselect()
        {
            IsSelected = false;

            foreach (TreeViewItemControl item in this.ItemsStack.Children)
            {
                item.Deselect();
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

        /// <summary>
        /// Clears each child's subtree before disposing the child, because Dispose nulls the
        /// child's item list, which Clear needs.
        /// </summary>
        public void Clear()
        {
            foreach (TreeViewItemControl item in this.ItemsStack.Children)
            {
                item.Clear();
                item.Dispose();
            }

            this.ItemsStack.Children.Clear();
            _items.Clear();
        }

        /// <summary>
        /// Compares by reference, because both operands are typed object. It checks this node
        /// first, then its children depth-first in order, and returns the first match or null.
        /// </summary>
        internal TreeViewItemControl Select(object data)
        {
            if (data == _data)
                return this;

            TreeViewItemControl treeViewItemControl = null;

            foreach (TreeViewItemControl item in ItemsStack.Children)
            {
                treeViewItemControl = item.Select(data);
                if (treeViewItemControl != null)
                    break;
            }

            return treeViewItemControl;
        }

        #endregion ITreeViewItem Members

        /// <summary>
        /// While the tree allows drag and drop, which is its default, a click only hides the
        /// selection rectangle and returns without toggling, selecting or marking the event
        /// handled. Otherwise the click toggles expansion, marks the event handled and selects the
        /// node if it is selectable.
        /// </summary>
        private void ExpandCollapse_MouseClick(object sender, MouseButtonEventArgs e)
        {
            if (_parent.AllowDragDrop)
            {
                this.SelectionRectangle.Visibility = Visibility.Collapsed;
                return;
            }

            if (_isExpanded)
            {
                DoCollapse();
            }
            else
            {
                DoExpand();
            }

            e.Handled = true;

            if (_isSelectable)
                _parent.Select(this);
        }
    }
}
