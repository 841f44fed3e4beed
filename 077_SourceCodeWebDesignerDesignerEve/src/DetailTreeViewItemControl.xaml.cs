/*
 * Shows one node of a detail tree: a heading, an icon, an expand/collapse toggle, a value box
 * (txtValue) and a stack of child nodes of the same type. Children are built through AddItem,
 * which links each one back to this node as ParentItem and hands it the same
 * DetailTreeViewControl; every node starts collapsed. A click or a focused value box clears
 * selection in this node's subtree, then asks the owning tree to save pending edits and select
 * this node. Select, Deselect and Clear recurse depth-first over ItemsStack.Children. Dispose
 * drops references and unhooks the storyboard handlers.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.CommonButtonIcons;
using Sourcecode.WebDesigner.Designer.DragDrop;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;
using Sourcecode.WebDesigner.Designer.WizardIcons;

namespace SourceCode.WebDesigner.Designer.Events
{
    public partial class DetailTreeViewItemControl : UserControl, IDisposable, ITreeViewItem, IContextMenu, IDragDrop
    {
        // The view's Expand and Collapse storyboards, which WPF keeps in the resources and gives no field.
        private System.Windows.Media.Animation.Storyboard Expand { get { return (System.Windows.Media.Animation.Storyboard)Resources["Expand"]; } }
        private System.Windows.Media.Animation.Storyboard Collapse { get { return (System.Windows.Media.Animation.Storyboard)Resources["Collapse"]; } }

        #region Fields
        /// <summary>
        /// Payload given at construction. Select compares it by reference to find a node, and
        /// Dispose nulls it.
        /// </summary>
        private object _data;
        /// <summary>
        /// Only tested for null: when set, collapsing and expanding put fixed closed and open
        /// folder images into Icon in place of the icon passed in.
        /// </summary>
        private UserControl _collapsedIcon;
        /// <summary>
        /// Mirrors ItemsStack.Children: AddItem appends to both and Clear empties both.
        /// </summary>
        private List<ITreeViewItem> _items;
        private string _heading;
        /// <summary>
        /// The owning tree control, shared by every node created through AddItem. Selection, edit
        /// saving and the drag-drop setting go through it.
        /// </summary>
        private DetailTreeViewControl _parent;
        private DetailTreeViewItemControl _parentItem;
        private bool _isDisposed;
        private bool _isSelected;
        #endregion

        public string Id { get; set; }

        public DetailTreeViewItemControl ParentItem { get { return _parentItem; } set { _parentItem = value; } }

        /// <summary>
        /// Starts true so that the DoCollapse call at the end of setup actually runs and leaves
        /// every new node collapsed. ExpandAllParentItems also reads and writes it on other nodes.
        /// </summary>
        public bool _isExpanded = true;

        #region Constructor
        public DetailTreeViewItemControl(string heading, object data, UserControl icon, DetailTreeViewControl parent, UserControl collapseIcon)
        {
            // Stored before setup runs, because the DoCollapse call inside setup already reads it
            // to pick the closed folder image.
            _collapsedIcon = collapseIcon;
            setupTreeViewItemControl(heading, data, icon, parent);

        }

        /// <summary>
        /// Without a collapse icon, the node keeps the icon passed in through every expand and
        /// collapse.
        /// </summary>
        public DetailTreeViewItemControl(string heading, object data, UserControl icon, DetailTreeViewControl parent)
        {
            setupTreeViewItemControl(heading, data, icon, parent);

        }

        /// <summary>
        /// Shared body of both constructors. InitializeComponent must run before any named element
        /// such as GroupHeading, Icon or ItemsStack is touched.
        /// </summary>
        protected void setupTreeViewItemControl(string heading, object data, UserControl icon, DetailTreeViewControl parent)
        {
            _parent = parent;

            _heading = heading;
            _items = new List<ITreeViewItem>();

            _data = data;

            InitializeComponent();

            GroupHeading.Text = heading;

            ToolTipService.SetToolTip(GroupHeading, heading);

            // Stretching lets the supplied icon fill the Icon host.
            icon.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            icon.VerticalContentAlignment = VerticalAlignment.Stretch;

            Icon.Content = icon;

            SelectionRectangle.Visibility = Visibility.Collapsed;
            HoverSelectionRectangle.Visibility = Visibility.Collapsed;

            // Hidden until AddItem gives the node a child, so leaf nodes show no toggle.
            ExpandIcon.Visibility = Visibility.Collapsed;


            // These handlers set _isExpanded when a storyboard completes. DoCollapse and DoExpand
            // below change visibility and state directly without playing them.
            Expand.Completed += new EventHandler(Expand_Completed);
            Collapse.Completed += new EventHandler(Collapse_Completed);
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
        #endregion

        #region Collpasing and expanding
        /// <summary>
        /// Does nothing if already collapsed. For example, a new node calling this from setup moves
        /// _isExpanded from true to false, hides its children and shows the expand glyph.
        /// </summary>
        private void DoCollapse()
        {
            if(_isExpanded)
            {
                _isExpanded = false;
                ItemsStack.Visibility = Visibility.Collapsed;
                ExpandIcon.Content = new ExpandIcon();
                if(_collapsedIcon!=null)
                {
                    Icon.Content = new ServerWizardIcon("FolderClosed16flat.png", ServerWizardIconSizes.Size16);
                }                
            }

        }
        public void ExpandItem()
        {
            DoExpand();
        }
        /// <summary>
        /// Walks the ParentItem chain upward and opens every collapsed ancestor so this node can be
        /// seen. The node itself is left as it is, because the loop steps to the parent before
        /// testing it. The walk stops at the top node, whose ParentItem is null.
        /// </summary>
        public void ExpandAllParentItems()
        {
            DetailTreeViewItemControl parent = this;

            while (parent != null)
            {
                parent = parent.ParentItem;

                if (parent != null && !parent._isExpanded)
                {
                    parent.ExpandIcon.Content = new CollapseIcon();
                    parent._isExpanded = true;
                    parent.ItemsStack.Visibility = Visibility.Visible;
                    if (parent._collapsedIcon != null)
                    {
                        parent.Icon.Content = new ServerWizardIcon("FolderOpen16flat.png", ServerWizardIconSizes.Size16);
                    }
                }
            }
        }


        /// <summary>
        /// Same steps as DoExpand, exposed publicly; a node that is already expanded is left
        /// untouched.
        /// </summary>
        public void ExpandRoot()
        {
            if (!_isExpanded)
            {
                ExpandIcon.Content = new CollapseIcon();
                _isExpanded = true;
                ItemsStack.Visibility = Visibility.Visible;
                
                if (_collapsedIcon != null)
                {
                    Icon.Content = new ServerWizardIcon("FolderOpen16flat.png", ServerWizardIconSizes.Size16);
                }
            }            
        }


        private void DoExpand()
        {
            if(!_isExpanded)
            {
                ExpandIcon.Content = new CollapseIcon();
                _isExpanded = true;
                ItemsStack.Visibility = Visibility.Visible;

                if (_collapsedIcon != null)
                {
                    Icon.Content = new ServerWizardIcon("FolderOpen16flat.png", ServerWizardIconSizes.Size16);
                }
            }
        }
        #endregion

        #region Adding Items
        /// <summary>
        /// Creates a child that shares this node's tree control and links back through ParentItem;
        /// the child starts collapsed. Adding reveals this node's expand toggle but does not change
        /// whether this node is expanded.
        /// </summary>
        public DetailTreeViewItemControl AddItem(string heading, object data, string imageName, string collapsedImageName)
        {
            DetailTreeViewItemControl treeViewItem = new DetailTreeViewItemControl(heading, data, new ServerWizardIcon(imageName, ServerWizardIconSizes.Size16),  _parent, new ServerWizardIcon(collapsedImageName, ServerWizardIconSizes.Size16));
            treeViewItem.ParentItem = this;

            _items.Add(treeViewItem);
            this.ItemsStack.Children.Add(treeViewItem);

            Icon.Visibility = Visibility.Visible;
            ExpandIcon.Visibility = Visibility.Visible;

            return treeViewItem;
        }

     

        /// <summary>
        /// Same as the four-argument overload but without a collapse icon, so the child keeps the
        /// icon it was given.
        /// </summary>
        public DetailTreeViewItemControl AddItem(string heading, object data, string imageName)
        {
            DetailTreeViewItemControl treeViewItem = new DetailTreeViewItemControl(heading, data, new ServerWizardIcon(imageName, ServerWizardIconSizes.Size16),  _parent);
            treeViewItem.ParentItem = this;

            _items.Add(treeViewItem);
            this.ItemsStack.Children.Add(treeViewItem);

            Icon.Visibility = Visibility.Visible;
            ExpandIcon.Visibility = Visibility.Visible;
            
            return treeViewItem;
        }
        #endregion

        #region Public Methods

        internal void OnDragDropCompleted(MouseEventArgs e)
        {
            

        }
        #endregion

        #region IDisposable Members

        public bool IsDisposed { get { return _isDisposed; } }
        /// <summary>
        /// Marks the node disposed and drops its references to the tree, data, heading and
        /// children. The Completed handlers are removed with new delegates, which works because
        /// delegates to the same method on the same instance compare equal. After this call, Items
        /// returns null and ExpandIcon is null.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;

            _data = null;


            Expand.Completed -= new EventHandler(Expand_Completed);
            Collapse.Completed -= new EventHandler(Collapse_Completed);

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

        #endregion

        #region ITreeViewItem Members
        public object Data
        {
            get { return _data; }
        }

        internal void SetDragDropPanel(Panel dragDropPanel)
        {


        }

        public string Heading { get { return _heading; } }

        public List<ITreeViewItem> Items { get { return _items; } }

        /// <summary>
        /// Setting the current value does nothing. Any change hides the hover rectangle and shows
        /// or hides the selection rectangle to match.
        /// </summary>
        public bool IsSelected
        {
            set
            {
                if (value != _isSelected)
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
            get
            {
                return _isSelected;
            }
        }
        #endregion


        #region Mouse Handling
        /// <summary>
        /// The hover highlight shows only on a node that is neither flagged selected nor showing
        /// its selection rectangle.
        /// </summary>
        private void MouseOverRect_MouseEnter(object sender, EventArgs e)
        {
            if(!_isSelected && SelectionRectangle.Visibility==Visibility.Collapsed)
            {
                HoverSelectionRectangle.Visibility = Visibility.Visible;
            }
            
        }

        private void MouseOverRect_MouseLeave(object sender, MouseEventArgs e)
        {
            if(!_isSelected)
            {
                HoverSelectionRectangle.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Marking the event handled stops it from bubbling to enclosing elements, such as the
        /// ancestor nodes that contain this one.
        /// </summary>
        private void MouseOverRect_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            generateTempControl(true);
        }

        /// <summary>
        /// Focus is already in the value box here, so selection runs without moving focus again.
        /// </summary>
        private void WatermarkTextbox_GotFocus(object sender, RoutedEventArgs e)
        {
            generateTempControl(false);
        }


        /// <summary>
        /// Clears selection in this node's subtree, then sets _isSelected through the field rather
        /// than the IsSelected setter, so the selection rectangle is not toggled here. The owning
        /// tree then saves and clears pending edit values before it selects this node.
        /// </summary>
        public void generateTempControl(bool focus)
        {
            Deselect();
            _isSelected = true;
            _parent.saveAndClearEditValues();
            _parent.Select(this);

            if (focus)
            {
                txtValue.Focus();
            }
        }


        /// <summary>
        /// Clears the selection flag on this node and on every descendant, and hides each child's
        /// value-box border along the way. The cast in the loop relies on ItemsStack holding only
        /// nodes of this type, which AddItem keeps true.
        /// </summary>
        internal void Deselect()
        {
            IsSelected = false;

            foreach (DetailTreeViewItemControl item in ItemsStack.Children)
            {
                item.txtValue.HideBorder();
                item.Deselect();
                SelectionRectangle.Visibility = Visibility.Collapsed;

            }
        }

        /// <summary>
        /// Depth-first teardown: each child clears its own children and is then disposed. The panel
        /// and list are emptied only after the loop, because removing children inside it would
        /// change the collection being enumerated.
        /// </summary>
        internal void Clear()
        {
            foreach (DetailTreeViewItemControl item in ItemsStack.Children)
            {
                item.Clear();
                item.Dispose();
            }

            ItemsStack.Children.Clear();
            _items.Clear();
        }

        /// <summary>
        /// Pre-order search by reference equality on the data: this node first, then each child
        /// subtree in order, returning the first match or null. For example, with children A and B
        /// where B holds the data, A's whole subtree is searched and returns null before B returns
        /// itself.
        /// </summary>
        internal DetailTreeViewItemControl Select(object data)
        {
            if (data == _data)
            {
                return this;
            }

            DetailTreeViewItemControl selecteditem = null;
            foreach (DetailTreeViewItemControl item in ItemsStack.Children)
            {
                selecteditem = item.Select(data);
                if (selecteditem != null)
                {
                    break;
                }
            }

            return selecteditem;
        }

        /// <summary>
        /// While the tree allows drag-drop, the toggle only hides the selection rectangle and the
        /// node neither expands nor collapses. Otherwise it switches between DoCollapse and
        /// DoExpand.
        /// </summary>
        private void ExpandCollapse_MouseClick(object sender, MouseButtonEventArgs e)
        {
            if (_parent.AllowDragDrop)
            {
                SelectionRectangle.Visibility = Visibility.Collapsed;
            }
            else if (_isExpanded)
            {
                DoCollapse();
            }
            else
            {
                DoExpand();
            }

        }


        #endregion

        #region Context Menu Handling

        #region IContextMenu Members
        public void OnContextMenu(ContextMenuEventArgs e)
        {

        }

        #endregion
        #endregion

        #region IDragDrop Members

        /// <summary>
        /// Drag-over is answered by the value box, and this returns whatever drop target the box
        /// reports.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
           return txtValue.OnDragOver(dragData, e);
        }

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
           
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {
        }

        #endregion
    }
}
