/*
 * Implements one node of the designer tree: a heading, an icon, a drop-only expression field
 * (txtValue) and a nested ItemsStack holding child nodes built through AddItem. Each node keeps a
 * reference to the owning DetailTreeViewControl, which arbitrates selection, and to its
 * ParentItem, which the expand and drag code walk upward. Expansion state lives in _isExpanded and
 * in the visibility of ItemsStack. Nodes start collapsed, and a node given a collapsed icon
 * switches between fixed open and closed folder images. Selection, lookups by data, clearing and
 * deselection recurse down through ItemsStack.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using Sourcecode.WebDesigner.Designer.DragDrop;
using System.Collections.Generic;
using Sourcecode.WebDesigner.Designer.MVC;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.CommonButtonIcons;
using Sourcecode.WebDesigner.Designer.WizardIcons;
using System.Windows.Browser;
using System.Windows.Media;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;


namespace SourceCode.WebDesigner.DesignerPlugin.Forms.General_Controls
{
    public partial class DetailTreeViewItemControl : UserControl, IDisposable, ITreeViewItem, IContextMenu, IDragDrop
    {
        private object _data;
        private string _smartobjects;
        /// <summary>
        /// Only tested for null: a non-null value marks the node as a folder, whose Icon then shows
        /// fixed open and closed folder images instead of this control.
        /// </summary>
        private UserControl _collapsedIcon;



        private List<ITreeViewItem> _items;
        private string _heading;
        private DetailTreeViewControl _parent;
        private DetailTreeViewItemControl _parentItem;
        private bool _isDisposed = false;
        protected bool _isDraggable = true;
        /// <summary>
        /// Turning this off disables and hides txtValue, and the tree's Select then ignores the
        /// node. Turning it back on does not show txtValue again; SetDropFieldVisible does that.
        /// </summary>
        public bool IsDraggable
        {
            get 
            {
                return _isDraggable; 
            }
            set
            {
                if (value == false)
                {
                    txtValue.IsEnabled = false;
                    txtValue.Visibility = System.Windows.Visibility.Collapsed;
                }
                _isDraggable = value;
            }
        }

        public void SetDropFieldVisible()
        {
            txtValue.Visibility = System.Windows.Visibility.Visible;
        }

        //This method is used to pass and Id to so the according property is dragged onto the drawing area to know what
        //the Id of the element being dragged from.
        public string Id
        {
            get;
            set;
        }
        private bool _isSelected = false;
        /// <summary>
        /// Starts true so that the DoCollapse call at construction passes its guard and actually
        /// collapses the new node. The storyboards' Completed handlers also write it.
        /// </summary>
        public bool _isExpanded = true;

        public DetailTreeViewItemControl ParentItem { get { return _parentItem; } set { _parentItem = value; }}

        public DetailTreeViewItemControl(string heading, object data, string smartobject, UserControl icon, DetailTreeViewControl parent, UserControl collapseIcon)
        {
            // Stored before setup because the DoCollapse at the end of setup reads it.
            _collapsedIcon = collapseIcon;
            setupTreeViewItemControl(heading, data, smartobject, icon, parent);
        }

        public DetailTreeViewItemControl(string heading, object data, string smartobject, UserControl icon, DetailTreeViewControl parent)
        {
            setupTreeViewItemControl(heading, data, smartobject, icon, parent);
        }
        public string Tooltip { set { ToolTipService.SetToolTip(GroupHeading, value); } }

        protected void setupTreeViewItemControl(string heading, object data, string smartobjects, UserControl icon, DetailTreeViewControl parent)
        {                  
            _parent = parent;
            _heading = heading;
            _items = new List<ITreeViewItem>();
            _data = data;
            _smartobjects = smartobjects;
           
            // Fields are assigned first; the named elements used below exist only after
            // InitializeComponent.
            this.InitializeComponent();
            txtValue.DropOnly(); 
            this.GroupHeading.Text = heading;
            ToolTipService.SetToolTip(GroupHeading, heading);
            icon.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
            icon.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
            // For folder nodes, DoCollapse at the end of setup replaces this icon straight away
            // with the closed folder image.
            this.Icon.Content = icon;
            
            SelectionRectangle.Visibility = System.Windows.Visibility.Collapsed;
            HoverSelectionRectangle.Visibility = System.Windows.Visibility.Collapsed;
            // The expander stays hidden until the first child is added through AddItem, so leaf
            // nodes show none.
            ExpandIcon.Visibility = System.Windows.Visibility.Collapsed;
            Expand.Completed += new EventHandler(Expand_Completed);
            Collapse.Completed += new EventHandler(Collapse_Completed);
            // Collapses without animation; only ItemsStack, the expander glyph and the folder
            // image change.
            DoCollapse();
        }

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
                ItemsStack.Visibility = System.Windows.Visibility.Collapsed;
                ItemsStack.UpdateLayout();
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
        /// We need to expand all of the parents before we expand the item we want
        /// </summary>
        public void ExpandAllParentItems()
        {
            // Walks the ParentItem chain upward and opens each collapsed ancestor without
            // animation; the node itself is left as it is. Example: for C under B under A, with A
            // collapsed and B open, only A is expanded, and the walk ends when A's ParentItem is
            // null.
            DetailTreeViewItemControl currentItem = this;

            while (currentItem != null)
            {
                currentItem = currentItem.ParentItem;
                if (currentItem != null)
                {
                    if (currentItem._isExpanded == false)
                    {
                        currentItem.ExpandIcon.Content = new CollapseIcon();
                        currentItem._isExpanded = true;
                        currentItem.ItemsStack.Visibility = System.Windows.Visibility.Visible;
                        if (currentItem._collapsedIcon != null)
                        {
                            currentItem.Icon.Content = new ServerWizardIcon("FolderOpen16flat.png", ServerWizardIconSizes.s16);
                        }
                    }
                }
            }
        }

        public void ExpandRoot()
        {
            // Same steps as DoExpand, without the storyboards; nothing happens when the node is
            // already open.
            if (_isExpanded == false)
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

        private void DoExpand()
        {
            if (_isExpanded == false)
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

        public DetailTreeViewItemControl AddItem(string heading, object data, string smartobject, string imageName, string collapsedImageName)
        {
            // The child shares this node's tree, so its selection and drag requests go to the same
            // DetailTreeViewControl. Its ParentItem is set so that upward walks reach this node.
            DetailTreeViewItemControl item = new DetailTreeViewItemControl(heading, data, smartobject,new ServerWizardIcon(imageName, ServerWizardIconSizes.s16), _parent, new ServerWizardIcon(collapsedImageName, ServerWizardIconSizes.s16));
            item._parentItem = this;
            _items.Add(item);
            ItemsStack.Children.Add(item);
            // Adding a child reveals the expander, but the node stays collapsed until it is
            // expanded.
            Icon.Visibility = System.Windows.Visibility.Visible;
            ExpandIcon.Visibility = System.Windows.Visibility.Visible;
            return item;
        }

        public DetailTreeViewItemControl AddItem(string heading, object data, string smartobject, string imageName)
        {
            DetailTreeViewItemControl item = new DetailTreeViewItemControl(heading, data, smartobject, new ServerWizardIcon(imageName, ServerWizardIconSizes.s16), _parent);
            item._parentItem = this;
            _items.Add(item);
            ItemsStack.Children.Add(item);
            Icon.Visibility = System.Windows.Visibility.Visible;
            ExpandIcon.Visibility = System.Windows.Visibility.Visible;
            return item;
        }

     
        internal void OnDragDropCompleted(MouseEventArgs e)
        {
          
        }

        #region IDisposable Members
        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }
        /// <summary>
        /// Dispose this treeview
        /// </summary>
        public void Dispose()
        {
            // Clears references only; children in ItemsStack are not disposed here, because Clear
            // does that for them.
            _isDisposed = true;
            _data = null;
           
            // A new EventHandler over the same method and target compares equal to the one added
            // in setup, so these lines remove the original subscriptions.
            Expand.Completed -= new EventHandler(Expand_Completed);
            Collapse.Completed -= new EventHandler(Collapse_Completed);
            if (_parent != null)
            {
                _parent = null;
            }

            if(_heading != null)
            {
                _heading = null;
            }

            if(_items != null)
            {
                // Clear must run before Dispose, since Dispose drops the list that Clear empties;
                // both Clear methods keep that order for their children.
                _items = null;
            }

            if (Icon.Content != null)
            {
                Icon.Content = null;
            }

            if(ExpandIcon != null)
            {
                ExpandIcon = null;
            }
        }
        #endregion

        /// <summary>
        /// Get the data object
        /// </summary>
        public object Data
        {
            get
            {
                return _data;
            }
        }

        public string SmartObjects
        {
            get { return _smartobjects; }
        }

        internal void SetDragDropPanel(Panel dragDropPanel)
        {
        }

        /// <summary>
        /// Get the heading
        /// </summary>
        public string Heading
        {
            get
            {
                return _heading;
            }
        }
        /// <summary>
        /// Get the items of the treeview item
        /// </summary>
        public List<ITreeViewItem> Items
        {
            get
            {
                return _items;
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }

            // Only a real change touches the visuals. The hover highlight is dropped either way,
            // so it never shows together with the selection mark.
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    HoverSelectionRectangle.Visibility = System.Windows.Visibility.Collapsed;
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
        /// This method is called when the mouse is ontop of the control
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MouseOverRect_MouseEnter(object sender, System.EventArgs e)
        {
            // Hover is shown only on an unselected node whose selection mark is hidden.
            if (_isSelected == false)
            {
                if (SelectionRectangle.Visibility == System.Windows.Visibility.Collapsed)
                {
                    HoverSelectionRectangle.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// This method is called when the mouse is leaving the mouseover rectangle
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MouseOverRect_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_isSelected == false)
            {
                HoverSelectionRectangle.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// This method is called when the left mousebutton is down on the treeview items rectangle
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MouseOverRect_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Non-draggable nodes let the press through and cannot be selected by clicking.
            // Draggable ones mark the event handled, ask the tree to select them and move focus to
            // txtValue.
            if (_isDraggable)
            {
                e.Handled = true;
                generateTempControl(true);
            }
        }

        /// <summary>
        /// Whenever the watermark expression gets focus, this item is selected.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WatermarkTextbox_GotFocus(object sender, RoutedEventArgs e)
        {            
            // Selects this node without moving focus.
            generateTempControl(false);
        }
        /// <summary>
        /// The tree's Select deselects every item first, so the IsSelected it then sets shows
        /// SelectionRectangle.
        /// </summary>
        public void generateTempControl( bool focus)
        {
            // The tree's Select also records the node as SelectedItem and raises SelectionChanged.
            // For a node that is not draggable, the call ends with nothing selected and
            // SelectedItem unchanged.
            Deselect();
            _isSelected = true;
            _parent.Select(this);
            if (focus)
                txtValue.Focus();
        }
        /// <summary>
        /// This method deselects the current treeview node and all its child nodes
        /// </summary>
        internal void Deselect()
        {
            // Runs depth-first through every descendant and hides each child's drop-field border.
            // The node's own border is left to the caller, as the tree does for top-level items.
            this.IsSelected = false;
            foreach (DetailTreeViewItemControl item in ItemsStack.Children)
            {
                item.txtValue.HideBorder();
                item.Deselect();
                SelectionRectangle.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Clears the current treeview item
        /// </summary>
        internal void Clear()
        {
            // Each child empties its own subtree before it is disposed, because Dispose drops the
            // _items list its Clear needs.
            foreach (DetailTreeViewItemControl item in ItemsStack.Children)
            {
                item.Clear();
                item.Dispose();
            }

            ItemsStack.Children.Clear();
            _items.Clear();
        }
       

        /// <summary>
        /// Select the item associated with the given data
        /// </summary>
        /// <param name="data"></param>
        internal DetailTreeViewItemControl Select(object data)
        {
            // == on object compares references, so only the very instance given as Data matches.
            // The node is checked first, then each child subtree in stack order; the first match
            // is returned, and null means no match.
            if (data == _data)
            {
                return this;
            }
            DetailTreeViewItemControl item = null;
            foreach (DetailTreeViewItemControl child in ItemsStack.Children)
            {
                item = child.Select(data);
                if (item!=null)
                {
                    return item;
                }
            }
            return item;
        }
        /// <summary>
        /// This method is called when the user wants to open or close the treeview
        /// nodes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExpandCollapse_MouseClick(object sender, MouseButtonEventArgs e)
        {
            // With drag-drop allowed, the tree's default, a click only hides this node's selection
            // mark and never opens or closes it. Toggling happens only when AllowDragDrop is
            // false, and then without the Expand and Collapse storyboards.
            if(this._parent.AllowDragDrop )
            { 
                this.SelectionRectangle.Visibility = System.Windows.Visibility.Collapsed;      
            }
            else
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
        }

        #region IContextMenu Members

        public void OnContextMenu(ContextMenuEventArgs e)
        {
            // Only a node whose selection mark is showing opens the right-click popup at the
            // pointer position. Marking the event handled stops the tree from asking the remaining
            // items.
            if (SelectionRectangle.Visibility == Visibility.Visible)
            {
                Sourcecode.WebDesigner.Designer.RightClickControl r = new Sourcecode.WebDesigner.Designer.RightClickControl();
                Sourcecode.WebDesigner.Designer.Page.MainPage.ShowPopup(r, null, false, e.Location);
                e.Handled = true;
            }        
        }
        #endregion

        #region IDragDrop Members

        // Checks recursively up the parent chain whether any parent is collapsed
        private bool parentVisible;
        /// <summary>
        /// Visits every ancestor up to the top and clears the shared parentVisible flag if any of
        /// them has a collapsed ItemsStack. The flag is never set back to true here, so the caller
        /// must reset it first.
        /// </summary>
        private void checkIfParentExpanded( DetailTreeViewItemControl currentItem)
        {
            if (currentItem.ParentItem != null)
            {
                if (currentItem.ParentItem.ItemsStack.Visibility == Visibility.Collapsed)
                {
                    parentVisible = false;
                }
                checkIfParentExpanded(currentItem.ParentItem);
            }                    
        }
        public IDragDrop OnDragOver(object dragData, System.Windows.Input.MouseEventArgs e)
        {
            IDragDrop drag = null;
            // Reset before the walk, because checkIfParentExpanded only ever clears it.
            parentVisible = true;
            checkIfParentExpanded(this);
            // The drag is offered to txtValue only when the node can be seen: every ancestor open,
            // the drop field visible and the node itself visible. Example: a node under a
            // collapsed folder returns null, so the tree's search passes over it.
            if (parentVisible && txtValue.Visibility == System.Windows.Visibility.Visible && this.Visibility == System.Windows.Visibility.Visible)
            {
                 drag = this.txtValue.OnDragOver(dragData, e);
            }
   
            return drag;

        }


        /// <summary>
        /// This is called when the dragData is leaving this control
        /// </summary>
        /// <param name="dragdata"></param>
        /// <param name="e"></param>
        public void OnDragLeave(object dragdata, System.Windows.Input.MouseEventArgs e)
        {
        }


        /// <summary>
        /// This is called when the user drops dragdrop on this object
        /// </summary>
        /// <param name="dragData"></param>
        /// <param name="e"></param>
        public void OnDrop(object dragData, System.Windows.Input.MouseEventArgs e)
        {
        }

        #endregion
    }




    
}
