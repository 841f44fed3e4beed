/*
 * A tree node user control that shows a heading and an icon, holds child nodes in a stack panel,
 * and switches between expanded and collapsed states. Each node keeps its child list and the stack
 * panel's children in step through AddItem and RemoveItem. It records its parent node and shares
 * one TreeviewControl, which handles selection, with every node below it. Selection clearing,
 * disposal and lookup by data recurse through the stack panel's children. Presses on the hover
 * rectangle select the node and raise doubleClick when two presses fall within 300 ms, and a
 * context menu request over the heading row opens a popup menu.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Sourcecode.WebDesigner.Designer.CommonButtonIcons;
using Sourcecode.WebDesigner.Designer.MVC;
using Sourcecode.WebDesigner.Designer.WizardIcons;
using System.Windows.Media;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class TreeviewItemControl: UserControl, IDisposable , ITreeviewItem , IContextMenu
    {
        /// <summary>
        /// The payload that Select(object) matches by reference to find this node.
        /// </summary>
        private Object _data;
        private String _smartobjectnames;
        /// <summary>
        /// When non-empty, the icon swaps between this name while collapsed and _openIconName while
        /// expanded; an empty name keeps the open icon at all times.
        /// </summary>
        private String _collapsedIconName;
        private List<ITreeviewItem> _items;
        private String _heading;
        private TreeviewControl _parent;
        /// <summary>
        /// Starts true only so that the DoCollapse call at the end of setupTreeItem takes effect,
        /// because DoCollapse does nothing when the node is already collapsed.
        /// </summary>
        private bool _isExpanded = true;
        private TreeviewItemControl _parentItem;
        private bool _isSelectable = true ;
        private String _openIconName;
        private bool _isSelected;
        public String Id { get; set; }
        public TreeviewItemControl ParentItem
        {
             get { return _parentItem; } 
             set { _parentItem = value; } 
        }

        /// <summary>
        /// The constructors differ only in whether smartobjectnames and a collapsed icon are given;
        /// the forms without a collapsed icon pass an empty string, so the icon never swaps.
        /// </summary>
        public TreeviewItemControl(String heading, String smartobjectnames, Object data, String icon, TreeviewControl parent, String collapseIconName)
        {
            _smartobjectnames = smartobjectnames;
            setupTreeItem(heading, data, icon, parent, collapseIconName);
        }
        public TreeviewItemControl(String heading, Object data, String icon, TreeviewControl parent, String collapseIconName)
        {
            setupTreeItem(heading, data, icon, parent, collapseIconName);
        }

        public TreeviewItemControl(String heading, String smartobjectnames, Object data, String icon, TreeviewControl parent)
        {
            _smartobjectnames = smartobjectnames;
            setupTreeItem(heading, data, icon, parent, "");
        }
        public TreeviewItemControl(String heading, Object data, String icon, TreeviewControl parent)
        {
            setupTreeItem(heading, data, icon, parent, "");
        }
        /// <summary>
        /// The fields are set before InitializeComponent, but GroupHeading, Icon and the other
        /// named elements exist only after it runs, so all visual setup must follow that call.
        /// </summary>
        public void setupTreeItem(String heading, Object data, String icon , TreeviewControl parent , String collapseIconName )
        {
            _collapsedIconName = collapseIconName;
            _openIconName = icon;
            _parent = parent;
            
            _heading = heading;
            _items   = new List<ITreeviewItem>();
            _data    = data;
            
            InitializeComponent();

            GroupHeading.Text = heading;

            // The collapsed icon is preferred here because the node finishes construction
            // collapsed.
            UserControl icontoUse = null;
            if (!string.IsNullOrEmpty(collapseIconName))
                icontoUse = new ServerWizardIcon(collapseIconName, ServerWizardIconSizes.s16);
            else
                icontoUse = new ServerWizardIcon(_openIconName, ServerWizardIconSizes.s16);

            

            icontoUse.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
            icontoUse.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
            Icon.Content = icontoUse;

            // Selection, hover and the expand arrow start hidden; the arrow becomes visible only
            // when AddItem gives this node a child.
            SelectionRectangle.Visibility = System.Windows.Visibility.Collapsed;
            HoverSelectionRectangle.Visibility = System.Windows.Visibility.Collapsed;
            ExpandIcon.Visibility = System.Windows.Visibility.Collapsed;

            MouseLeftButtonDown += new MouseButtonEventHandler(ContextRuleGroupControl_MouseLeftButtonDown);
            
            // When these storyboards complete, they set the expanded flag to match.
            Expand.Completed += new EventHandler(Expand_Completed);
            Collapse.Completed += new EventHandler(Collapse_Completed);

            DoCollapse();
        }

        /// <summary>
        /// The child is removed from both collections so that the list and the visual children stay
        /// in step.
        /// </summary>
        public void RemoveItem(TreeviewItemControl item)
        {
            _items.Remove(item);
            ItemsStack.Children.Remove(item);
        }

        private void Collapse_Completed(object sender, EventArgs e)
        {
            _isExpanded = false;
        }

        private void Expand_Completed(object sender, EventArgs e)
        {
            _isExpanded = true;
        }

        /// <summary>
        /// Hides the children, shows the expand glyph and, if a collapsed icon is set, swaps to it;
        /// a second call does nothing because the flag is already false.
        /// </summary>
        private void DoCollapse()
        {
            if (_isExpanded)
            {
                _isExpanded = false;
                ItemsStack.Visibility = Visibility.Collapsed;

                ExpandIcon.Content   = new ExpandIcon();
                if (!string.IsNullOrEmpty(_collapsedIconName))
                        Icon.Content = new ServerWizardIcon(_collapsedIconName, ServerWizardIconSizes.s16);
            }

        }
        
        
        public void ExpandItem()
        {
            DoExpand();
        }

        /// <summary>
        /// Collapses the node and hides the arrow; a later AddItem call makes the arrow visible
        /// again.
        /// </summary>
        public void folderLayoutSetup()
        {
            DoCollapse();
            ExpandIcon.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Walks up the ParentItem chain and expands each collapsed ancestor but not this node
        /// itself. Example: leaf C under B under A expands B, then A, and stops at A's null parent.
        /// The steps repeat DoExpand but do not raise Expanded.
        /// </summary>
        public void ExpandAllParentItems()
        {
            TreeviewItemControl parentItem = this;
            while (parentItem != null)
            {
                parentItem = parentItem.ParentItem;
                if (parentItem != null && !parentItem._isExpanded)
                {
                    
                    parentItem.ExpandIcon.Content = new CollapseIcon();
                    parentItem._isExpanded = true;
                    parentItem.ItemsStack.Visibility = Visibility.Visible;
                    if (!string.IsNullOrEmpty(parentItem._collapsedIconName))
                        parentItem.Icon.Content = new ServerWizardIcon(parentItem._openIconName ,  ServerWizardIconSizes.s16);
                }
            }
        }

        /// <summary>
        /// The same steps as DoExpand, applied to this node only.
        /// </summary>
        public void ExpandRoot()
        {
            if (!_isExpanded)
            {
                ExpandIcon.Content = new CollapseIcon();
                _isExpanded = true;
                ItemsStack.Visibility = Visibility.Visible;

                if (!string.IsNullOrEmpty(_collapsedIconName))
                    Icon.Content = new ServerWizardIcon(_openIconName, ServerWizardIconSizes.s16);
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
                    Icon.Content = new ServerWizardIcon(_openIconName, ServerWizardIconSizes.s16);
            }
        }

        public void Toggle()
        {
            if (_isExpanded)
                DoCollapse();
            else
                DoExpand();
        }

        private void ContextRuleGroupControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// The child receives this node's TreeviewControl, so the whole tree shares one selection
        /// owner. The child starts collapsed, and this node's own expanded state is left unchanged.
        /// </summary>
        public TreeviewItemControl AddItem(String heading, String smartobjectnames, Object data, String imageName, String collapsedImageName)
        {
            
            TreeviewItemControl groupControl = new TreeviewItemControl(heading, smartobjectnames, data, imageName, _parent, collapsedImageName);
            
            groupControl._parentItem = this;
            _items.Add(groupControl);
            ItemsStack.Children.Add(groupControl);

            // A node with at least one child shows both its icon and the expand arrow.
            Icon.Visibility = System.Windows.Visibility.Visible;
            ExpandIcon.Visibility = System.Windows.Visibility.Visible;
            return groupControl;
        }
        public TreeviewItemControl AddItem(String heading,   Object data, String imageName, String collapsedImageName)
        {
            TreeviewItemControl groupControl = new TreeviewItemControl(heading, data, imageName, _parent, collapsedImageName);
            groupControl._parentItem = this;
            _items.Add(groupControl);
            ItemsStack.Children.Add(groupControl);
            
            Icon.Visibility = System.Windows.Visibility.Visible;
            ExpandIcon.Visibility = System.Windows.Visibility.Visible;

            return groupControl;
        }
        public TreeviewItemControl AddItem(String heading, Object data, String imageName)
        {
            TreeviewItemControl groupControl = new TreeviewItemControl(heading, data, imageName, _parent);
            groupControl._parentItem = this;
            _items.Add(groupControl);
            ItemsStack.Children.Add(groupControl);

            Icon.Visibility = System.Windows.Visibility.Visible;
            ExpandIcon.Visibility = System.Windows.Visibility.Visible;

            return groupControl;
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

        #region IDisposable Members

        /// <summary>
        /// Unsubscribing with a new delegate works because delegates compare equal by target and
        /// method. After this call _items and ExpandIcon are null, so the node must not be
        /// expanded, collapsed or given children again.
        /// </summary>
        public void Dispose()
        {
            _data = null;
            _smartobjectnames = null;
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

        #endregion

        public Object Data
        {
            get
            {
                return _data;
            }
        }
        public String SmartObjectNames
        {
            get
            {
                return _smartobjectnames;
            }
        }
        
        internal void SetDragDropPanel(Panel dragDropPanel)
        {
              
        }

        #region ITreeviewItem Members

        public String Heading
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

        #endregion

        #region ITreeviewItem Members

        public List<ITreeviewItem> Items
        {
            get
            {
                return _items;
            }
        }

        #endregion

        #region ITreeviewItem Members

        /// <summary>
        /// Setting has no effect on a node that is not selectable or when the value is unchanged;
        /// the hover highlight is always hidden here so it never shows together with the selection
        /// highlight.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (IsSelectable )
                    if (value != _isSelected)
                    {
                        _isSelected = value;
                        HoverSelectionRectangle.Visibility = Visibility.Collapsed;
                        if (_isSelected)
                            SelectionRectangle.Visibility = Visibility.Visible;
                        else
                            SelectionRectangle.Visibility = Visibility.Collapsed;
                    }
            }
        }
        /// <summary>
        /// Hover highlighting is skipped while the node is selected, so the selection rectangle
        /// stays the only highlight.
        /// </summary>
        private void MouseOverRect_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!_isSelected)
                HoverSelectionRectangle.Visibility = Visibility.Visible;
            
            
        }

        private void MouseOverRect_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!_isSelected)
                HoverSelectionRectangle.Visibility = Visibility.Collapsed;
            
            
        }
        public event EventHandler doubleClick;
        int _previousMouseLeftDownStamp;

        private void MouseOverRect_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled keeps enclosing nodes from also treating this press as a
            // press on themselves.
            e.Handled = true;
            // Selection goes through the shared tree rather than setting IsSelected directly; the
            // double-click check below still runs for nodes that are not selectable.
            if (_isSelectable)
                _parent.Select(this);
            if (unchecked((uint)(Environment.TickCount - _previousMouseLeftDownStamp)) < 300)
            {
                // we have a double click
                if (doubleClick != null)
                    doubleClick(this, new EventArgs());
            }
            // The stamp is taken after the check so the current press is compared with the
            // previous one. Environment.TickCount is in milliseconds and wraps, and the
            // difference is read as unsigned. Example: presses at 1000 and 1250 give 250, which is
            // under 300, so doubleClick fires.
            _previousMouseLeftDownStamp = Environment.TickCount;
        }

        /// <summary>
        /// Clears this node and, depth first, every descendant. The cast in the loop relies on the
        /// stack panel holding only TreeviewItemControl children, as AddItem ensures.
        /// </summary>
        internal void Deselect()
        {
          IsSelected = false;
          foreach (TreeviewItemControl groupItem in ItemsStack.Children)
            groupItem.Deselect();
        }

        #endregion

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
        /// Clears and disposes the grandchildren before disposing each child, then empties both
        /// collections so the list and the panel stay in step.
        /// </summary>
        internal void Clear()
        {
            foreach (TreeviewItemControl groupItem in ItemsStack.Children)
            {
                groupItem.Clear();
                groupItem.Dispose();
            }
            ItemsStack.Children.Clear();
            _items.Clear();
        }

        /// <summary>
        /// Searches depth first in pre-order and returns the first node whose data is the same
        /// reference, or null if no node matches. A null argument matches a node whose data is
        /// null.
        /// </summary>
        internal TreeviewItemControl Select(object data)
        {
            if (data == _data)
                return this;
            TreeviewItemControl selectedItem = null;
            foreach (TreeviewItemControl groupItem in ItemsStack.Children)
            {
                selectedItem = groupItem.Select(data);
                if (selectedItem != null)
                    break;
            }
            return selectedItem;
        }
        internal void Select()
        {
         _parent.Select(this);
        }
        public event EventHandler Expanded;
        private void ExpandCollapse_MouseClick(object sender, MouseButtonEventArgs e)
        {
            // While drag and drop is enabled, a click only hides the selection rectangle and never
            // expands or collapses the node.
            if (_parent.AllowDragDrop)
            {
                SelectionRectangle.Visibility = Visibility.Collapsed;
                return;
            }
            if (_isExpanded)
                DoCollapse();
            else 
            {
                // Expanded is raised before DoExpand, so handlers see the node still collapsed and
                // can add children before it opens; no event is raised on collapse.
                if (Expanded != null)
                    Expanded(this, new EventArgs());
                DoExpand();
            }
        }

        #region IContextMenu Members

        public void OnContextMenu(ContextMenuEventArgs e)
        {
            // The offset of the transform from this control to the main page converts e.Location
            // into local coordinates.
            MatrixTransform matrix = this.TransformToVisual(Designer.Page.MainPage) as MatrixTransform;
            Point currentPos = new Point(e.Location.X - matrix.Matrix.OffsetX ,e.Location.Y - matrix.Matrix.OffsetY);
            // Only points strictly inside the control's width and its top 22 pixels, the heading
            // row, open the menu. Example: with the control at page offset (100,200), a location
            // of (150,210) gives (50,10), which is accepted if the control is wider than 50.
            if (currentPos.X > 0 && currentPos.X < this.ActualWidth && currentPos.Y > 0 && currentPos.Y < 22)
            {
                e.Handled = true;
                _parent.Select(this);
                RightClickControl rightClickControl = new RightClickControl();
                rightClickControl.SetAddCategoryMenu(this);

                System.Windows.Controls.Primitives.Popup pop = Page.MainPage.ShowPopup(rightClickControl, null, false, e.Location);
                // The handler is declared as null first so that the lambda can refer to itself and
                // unsubscribe.
                EventHandler del = null;

                // When the menu closes, this handler closes the popup, disposes the menu and
                // unhooks itself, leaving no references behind.
                del = (a, b) =>
                {
                    pop.IsOpen = false;

                    rightClickControl.Dispose();
                    rightClickControl.Closed -= del;
                    rightClickControl = null;
                    pop = null;
                    del = null;
                };
                rightClickControl.Closed += del;
            }
        }

        #endregion
    }
}
