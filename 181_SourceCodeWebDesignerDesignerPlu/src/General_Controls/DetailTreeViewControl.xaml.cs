/*
 * Hosts the top level of a designer tree of DetailTreeViewItemControl nodes, which sit in
 * ItemsStack and are mirrored in the _items list. Selection runs both ways: an item asks the tree
 * to select it, and the tree clears the marks on every top-level item, whose Deselect reaches all
 * descendants. It then marks the item and raises SelectionChanged. Lookups by data, drag-over hit
 * testing and context-menu requests are handed down to the items in stack order. The search stops
 * at the first top-level item that answers. Border chrome follows ShowBorder through CheckBorder,
 * which the constructor also runs once for the default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Sourcecode.WebDesigner.Designer.DragDrop;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer.MVC;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.CommonButtonIcons;
using Sourcecode.WebDesigner.Designer.WizardIcons;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.General_Controls
{
    public partial class DetailTreeViewControl : UserControl, IDisposable, IDragDrop, IContextMenu
    {
        private bool _allowDragDrop = true;
        private List<ITreeViewItem> _items;
        private bool _isDisposed = false;
        private DetailTreeViewItemControl _selectedItem;
        public event EventHandler SelectionChanged;
        private bool _showBorder = true;
        /// <summary>
        /// Scratch result for the recursive ondrag search; OnDragOver resets it to null before each
        /// descent and reads it afterwards.
        /// </summary>
        private IDragDrop findDragData;

        public DetailTreeViewControl()
        {
            InitializeComponent();
            // Applies the default _showBorder of true here, because the ShowBorder setter only
            // calls CheckBorder when the value changes.
            CheckBorder();
            _items = new List<ITreeViewItem>();
            LoaderAnimation.Visibility = System.Windows.Visibility.Collapsed;
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        public bool AllowDragDrop
        {
            get { return _allowDragDrop; }
            set { _allowDragDrop = value; }
        }

        /// <summary>
        /// Compares Id against the text of the Id child element in each top-level item's Data, so
        /// every top-level item must carry an XElement with an Id element. Nested items are not
        /// searched, and an empty stack returns false.
        /// </summary>
        public bool Contains(string Id)
        {
            foreach (var child in this.ItemsStack.Children)
            {
                if (((child as DetailTreeViewItemControl).Data as XElement).Element("Id").Value == Id)
                {
                    return true;
                }
            }
            return false;
        }

        public DetailTreeViewItemControl AddItem(string heading, object data, string smartobject, string imageName)
        {
            DetailTreeViewItemControl item = null;
            // Top-level items get no collapsed icon and no ParentItem, so they are never shown as
            // folders and upward walks such as ExpandAllParentItems end at them.
            item = new DetailTreeViewItemControl(heading, data, smartobject, new ServerWizardIcon(imageName, ServerWizardIconSizes.s16), this);
            // The item goes into both _items and ItemsStack; Clear empties both, while Dispose
            // clears only the stack.
            _items.Add(item);
            ItemsStack.Children.Add(item);
            return item;
        }

        /// <summary>
        /// Removes the expander column from every top-level item by collapsing it and pinning its
        /// width, minimum and maximum to zero; nested items keep theirs.
        /// </summary>
        public void folderLayoutSetup()
        {
            foreach (UIElement ctrl in ItemsStack.Children)
            {
                DetailTreeViewItemControl item = ctrl as DetailTreeViewItemControl;

                item.grdExpand.Visibility = Visibility.Collapsed;
                item.grdExpand.ColumnDefinitions[0].Width = new GridLength(0);
                item.grdExpand.ColumnDefinitions[0].MinWidth = 0;
                item.grdExpand.ColumnDefinitions[0].MaxWidth = 0;
            }
        }

        public List<ITreeViewItem> Items
        {
            get
            {
                return _items;
            }
        }

        #region IDisposable Members

        /// <summary>
        /// This method calls the dispose method on all the child treeview
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;

            // Only top-level items are disposed here; an item's own Dispose does not reach its
            // children.
            foreach (DetailTreeViewItemControl item in ItemsStack.Children)
            {
                item.Dispose();
            }
            ItemsStack.Children.Clear();
        }

        #endregion
        /// <summary>
        /// This method selects the current node and deselects all the other nodes
        /// in the treeview
        /// </summary>
        /// <param name="treeViewGroupItemControl"></param>
        internal void Select(DetailTreeViewItemControl treeViewGroupItemControl)
        {
            // Deselect all items
            foreach (DetailTreeViewItemControl item in ItemsStack.Children)
            {
                // Deselect also walks each item's descendants, so after this loop no node in the
                // tree is marked selected.
                item.Deselect();
                item.SelectionRectangle.Visibility = System.Windows.Visibility.Collapsed;
                item.txtValue.HideBorder();
            }

            // Select the item
            if (treeViewGroupItemControl.IsDraggable)
            {
                // A node that is not draggable is left unmarked and no event is raised.
                // _selectedItem keeps its previous value even though that item's marks were just
                // cleared.
                treeViewGroupItemControl.IsSelected = true;
                _selectedItem = treeViewGroupItemControl;
                _selectedItem.txtValue.ShowBorder();
                if (this.SelectionChanged != null)
                {
                    // Raised on every call with a draggable item, even when it was already
                    // selected; Select(object data) raises only on a change.
                    SelectionChanged(this, EventArgs.Empty);
                }
            }

        }
        /// <summary>
        /// Select the treeviewitemcontrol with the same data;
        /// </summary>
        /// <param name="data"></param>
        public void Select(object data)
        {

            // Same clearing as the other overload; afterwards the tree is searched depth-first for
            // an item whose Data is the same object.
            foreach (DetailTreeViewItemControl item in ItemsStack.Children)
            {

                item.txtValue.HideBorder();
                item.SelectionRectangle.Visibility = System.Windows.Visibility.Collapsed;
                item.Deselect();
            }
            DetailTreeViewItemControl newSelectedItem = null;
            // Stops at the first top-level subtree that holds a match. Example: if data belongs to
            // the second child of the first item, that item's Select returns the child and the
            // loop breaks before the second item is visited.
            foreach (DetailTreeViewItemControl item in ItemsStack.Children)
            {
                newSelectedItem = item.Select(data) ;
                if (newSelectedItem != null)
                    break;
            }

            if (newSelectedItem != null)
            {
                // IsSelected is set even when the match is already _selectedItem, because the
                // clearing loop above removed its marks.
                newSelectedItem.IsSelected = true;
                
                if (_selectedItem != newSelectedItem)
                {
                    _selectedItem = newSelectedItem;
                    if (this.SelectionChanged != null)
                    {
                        SelectionChanged(this, EventArgs.Empty);
                    }
                    // The event and the border both run only when the match differs from the
                    // current selection.
                    _selectedItem.txtValue.ShowBorder();
                }
        
            }
        }
        /// <summary>
        /// The current treeviewcontrol
        /// </summary>
        public DetailTreeViewItemControl SelectedItem
        {
            get
            {
                return _selectedItem;
            }

            set
            {
                if (_selectedItem != value)
                {
                    // An item is selected directly. Null goes to the Select(object data) overload,
                    // which only clears the marks, and then the selection is emptied.
                    if (value != null)
                        Select(value);
                    else
                    {
                        Select((object)value);
                        _selectedItem = null;
                    }
                }
            }
        }
        /// <summary>
        /// This clears the treeview control
        /// </summary>
        internal void Clear()
        {
            // Each item clears its own subtree before it is disposed, so every descendant is
            // disposed, not just the top level.
            foreach (DetailTreeViewItemControl item in ItemsStack.Children)
            {
                item.Clear();
                item.Dispose();
            }
            ItemsStack.Children.Clear();
            _items.Clear();
        }

        /// <summary>
        /// Is the border visible
        /// </summary>
        public bool ShowBorder
        {
            get
            {
                return _showBorder;
            }
            set
            {
                if (value != _showBorder)
                {
                    _showBorder = value;
                    CheckBorder();
                }
            }
        }

        private void CheckBorder()
        {
            if (_showBorder)
            {
                // With the border on, Group_Copy is visible and the scroller is inset by one pixel
                // on each side; with it off, both are removed.
                Group_Copy.Visibility = System.Windows.Visibility.Visible;
                ContentScroller.Margin = new Thickness(1);
            }
            else
            {
                Group_Copy.Visibility = System.Windows.Visibility.Collapsed;
                ContentScroller.Margin = new Thickness(0);
            }
        }

        public void OnContextMenu(ContextMenuEventArgs e)
        {
            // Only top-level items are asked, and an item answers only when its own
            // SelectionRectangle is visible, so a selected nested item gets no menu from here.
            foreach (object item in ItemsStack.Children)
            {
                if (item is IContextMenu)
                {
                    (item as IContextMenu).OnContextMenu(e);
                    if (e.Handled)
                    {
                        return;
                    }
                }
            }
        }

        #region IDragDrop Members

        /// <summary>
        /// This method is called when the mouse is on the current object
        /// </summary>
        /// <param name="dragData"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        public IDragDrop OnDragOver(object dragData, System.Windows.Input.MouseEventArgs e)
        {
            IDragDrop itemDragDrop = null;
            foreach (object item in ItemsStack.Children)
            {
                if (item is DetailTreeViewItemControl)
                {
                    // First asks the top-level item itself; it answers only when its drop field is
                    // visible and no ancestor is collapsed.
                    itemDragDrop = (item as DetailTreeViewItemControl).OnDragOver(dragData, e);
                    if (itemDragDrop != null)
                    {
                        return itemDragDrop;
                    }
                    // Find the last tree object
                    findDragData = null;
                    // Then searches the item's descendants; the result comes back through
                    // findDragData rather than as a return value.
                    ondrag(dragData, e, item as DetailTreeViewItemControl);
                    itemDragDrop = findDragData;
                    if (itemDragDrop != null)
                    {
                        return itemDragDrop;
                    }
                }
            }
            // Null when no item in any subtree accepts the drag.
            return null;
        }
        /// <summary>
        /// Depth-first search beneath currentTreeviewItemCntrl. Once findDragData is set, deeper
        /// recursive calls return at once. The loop at the current level still goes on, so a later
        /// sibling that also accepts replaces the earlier result.
        /// </summary>
        internal void ondrag(object dragData, System.Windows.Input.MouseEventArgs e, DetailTreeViewItemControl currentTreeviewItemCntrl)
        {
            IDragDrop nextOnDragOverDrop = null;
            if (findDragData == null)
            {
                foreach (object itemNext in currentTreeviewItemCntrl.ItemsStack.Children)
                {
                    if (itemNext is DetailTreeViewItemControl)
                    {
                        nextOnDragOverDrop = (itemNext as DetailTreeViewItemControl).OnDragOver(dragData, e);
                        if (nextOnDragOverDrop != null)
                        {
                            findDragData = nextOnDragOverDrop;
                        }
                        ondrag(dragData, e, itemNext as DetailTreeViewItemControl);
                    }
                }
            }
        }
        /// <summary>
        /// This method is called when the current drag is leaving this object
        /// </summary>
        /// <param name="dragdata"></param>
        /// <param name="e"></param>
        public void OnDragLeave(object dragdata, System.Windows.Input.MouseEventArgs e)
        {
        }


        /// <summary>
        /// This method is called when the user drops the tooltip on this control
        /// </summary>
        /// <param name="dragData"></param>
        /// <param name="e"></param>
        public void OnDrop(object dragData, System.Windows.Input.MouseEventArgs e)
        {
        }

        #endregion
    }
}
