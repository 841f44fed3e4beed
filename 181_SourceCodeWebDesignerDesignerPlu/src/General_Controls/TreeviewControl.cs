/*
 * Hosts the top-level tree items in the ItemsStack panel and coordinates selection for the whole
 * tree. Each item is tracked twice, in _items and as a child of ItemsStack, so adding, removing
 * and clearing touch both. Nested TreeviewItemControl instances keep a reference back to this
 * control, and their clicks come back through Select. Select deselects every item recursively,
 * marks the new one and raises SelectionChanged. Context-menu notifications are pushed depth-first
 * to each item in the tree that implements IContextMenu.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.CommonButtonIcons;
using Sourcecode.WebDesigner.Designer.Loaders;
using Sourcecode.WebDesigner.Designer.MVC;
using Sourcecode.WebDesigner.Designer.WizardIcons;
using System.Xml.Linq;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.General_Controls
{
    public partial class TreeviewControl : UserControl, IDisposable, IContextMenu
    {
        #region Data members

        /// <summary>
        /// Mirrors ItemsStack.Children for the top-level items. AddItem and RemoveItem keep the two
        /// in step.
        /// </summary>
        List<ITreeviewItem> _items;
        /// <summary>
        /// Holds the last item passed to or found by Select. It is compared before SelectionChanged
        /// is raised, so reselecting the current item raises nothing.
        /// </summary>
        TreeviewItemControl _selectedItem;

        /// <summary>
        /// Read by each item's expand/collapse click handler. While this is true, that click
        /// neither expands nor collapses the item.
        /// </summary>
        bool _allowDragDrop = true;

        #endregion Data members

        public bool AllowDragDrop
        {
            get { return _allowDragDrop; }
            set { _allowDragDrop = value; }
        }

        /// <summary>
        /// Checks only top-level items, reading the text of the Id child element of each item's
        /// Data. It therefore expects every top-level item to carry an XElement.
        /// </summary>
        public bool Contains(string Id)
        {
            foreach (TreeviewItemControl item in ItemsStack.Children)
            {
                if ((item.Data as XElement).Element("Id").Value == Id)
                {
                    return true;
                }
            }
            return false;
        }

        public TreeviewControl()
        {
            InitializeComponent();
            // Runs after InitializeComponent because it sets the border element and the scroller
            // margin, which are created there. With the default _showBorder of true, the border
            // starts visible.
            CheckBorder();

            _items = new List<ITreeviewItem>();
            LoaderAnimation.Visibility = Visibility.Collapsed;
        }

        #region Add Item


        /// <summary>
        /// The new item is created with this control as its owner, so its selection clicks come
        /// back here. It has no ParentItem, which is where ExpandAllParentItems stops walking
        /// upward.
        /// </summary>
        public TreeviewItemControl AddItem(string heading, object data, string imageName, string collapsedIcon)
        {
            TreeviewItemControl item = null;

            item = new TreeviewItemControl(heading, data, imageName, this, collapsedIcon);
            
            _items.Add(item);
            ItemsStack.Children.Add(item);

            return item;
        }

        public TreeviewItemControl AddItem(string heading, object data, string imageName)
        {
            TreeviewItemControl item = null;

            item = new TreeviewItemControl(heading, data, imageName, this);

            _items.Add(item);
            ItemsStack.Children.Add(item);

            return item;
        }
        #endregion Add Item

        #region Remove Item

        /// <summary>
        /// The item is only detached from both collections; it is not disposed.
        /// </summary>
        public void RemoveItem(TreeviewItemControl item)
        {
            _items.Remove(item);
            ItemsStack.Children.Remove(item);
        }
        #endregion
        #region expand / collapse
        /// <summary>
        /// Hides the expander column of top-level items by setting its width, min width and max
        /// width to zero, so the column takes no space.
        /// </summary>
        public void folderLayoutSetup()
        {
            foreach (TreeviewItemControl item in ItemsStack.Children)
            {
                item.grdExpand.Visibility = Visibility.Collapsed;
                item.grdExpand.ColumnDefinitions[0].Width = new GridLength(0);
                item.grdExpand.ColumnDefinitions[0].MinWidth = 0;
                item.grdExpand.ColumnDefinitions[0].MaxWidth = 0;
            }
        }

        #endregion

        #region Properties

        public List<ITreeviewItem> Items
        {
            get
            {
                return _items;
            }
        }

        #endregion Properties

        #region Dispose

        /// <summary>
        /// Disposes each top-level item, then empties the panel.
        /// </summary>
        public void Dispose()
        {
            foreach (TreeviewItemControl item in ItemsStack.Children)
            {
                item.Dispose();
            }
            ItemsStack.Children.Clear();
        }

        #endregion Dispose

        #region Selection
        public event EventHandler SelectionChanged;

        /// <summary>
        /// Deselect recurses, so this clears the selection across the whole tree, not just the top
        /// level. Setting IsSelected has no effect on an item that is not selectable, but
        /// _selectedItem is still updated and the event still fires.
        /// </summary>
        public void Select(TreeviewItemControl treeViewGroupItemControl)
        {
            foreach (TreeviewItemControl item in ItemsStack.Children)
            {
                item.Deselect();
            }

            treeViewGroupItemControl.IsSelected = true;

            if (_selectedItem != treeViewGroupItemControl)
            {
                _selectedItem = treeViewGroupItemControl;
                if (SelectionChanged != null)
                {
                    SelectionChanged(this, System.EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Searches depth-first for the item whose Data is the same object reference as data. If
        /// nothing matches, every item stays deselected and SelectionChanged is not raised.
        /// </summary>
        public void Select(object data)
        {   
            foreach (TreeviewItemControl item in ItemsStack.Children)
            {
                item.Deselect();
            }

            TreeviewItemControl found_item = null;

            foreach (TreeviewItemControl item in ItemsStack.Children)
            {
                found_item = item.Select(data);
                if (found_item != null) 
                    break;
            }

            if (found_item != null)
            {
                found_item.IsSelected = true;
                
                if (_selectedItem != found_item )
                {
                    _selectedItem = found_item;
                    if (SelectionChanged!=null)
                    {
                        SelectionChanged(this,EventArgs.Empty);
                    }
                }
            }


        }
        public TreeviewItemControl SelectedItem
        {
            get { return _selectedItem; }
            // Selects only selectable items and skips the current one. It goes through Select so
            // that the event fires.
            set { if (value.IsSelectable && _selectedItem != value) { Select(value); } }
        }

        #endregion Selection

        #region Clear
        public void Clear()
        {
            foreach (TreeviewItemControl item in ItemsStack.Children)
            {
                // Clear must run before Dispose: the item's Dispose sets its child list to null,
                // and Clear calls Clear on that list.
                item.Clear();
                item.Dispose();
            }
            ItemsStack.Children.Clear();
            _items.Clear();
            // The selection is reset here without raising SelectionChanged.
            _selectedItem = null;

        }
        #endregion Clear

        #region Border


        private bool _showBorder = true;
        public bool ShowBorder
        {
            get
            {
                return _showBorder;
            }
            set
            {
                // The border is re-applied only when the value changes, so repeating the same
                // assignment does nothing.
                if (value != _showBorder)
                {
                    _showBorder = value;
                    CheckBorder();
                }
            }
        }
        private void CheckBorder()
        {
            if (ShowBorder)
            {
                Group_Copy.Visibility = Visibility.Visible;
                ContentScroller.Margin = new Thickness(1);
            }
            else
            {
                Group_Copy.Visibility = Visibility.Collapsed;
                ContentScroller.Margin = new Thickness(0);
            }
        }

        #endregion Border

        #region Context Menu

        /// <summary>
        /// Walks the tree depth-first, notifying each item before its children. Levels below the
        /// top are handled by OnContextMenuChildren.
        /// </summary>
        public void OnContextMenu(ContextMenuEventArgs e)
        {
            foreach (object o in ItemsStack.Children)
            { 
                if(o is IContextMenu) 
                {
                    (o as IContextMenu).OnContextMenu(e); 
                }
                if (o is TreeviewItemControl && (o as TreeviewItemControl).ItemsStack.Children.Count>0)
                {
                    OnContextMenuChildren(e, (o as TreeviewItemControl).ItemsStack);
                }

            }
        }

        private void OnContextMenuChildren(ContextMenuEventArgs e, StackPanel itemStack)
        {
            foreach (object o in itemStack.Children)
            {
                if (o is IContextMenu)
                {
                    (o as IContextMenu).OnContextMenu(e);
                }

                if ((o as TreeviewItemControl).ItemsStack.Children.Count > 0)
                {
                    OnContextMenuChildren(e, (o as TreeviewItemControl).ItemsStack);
                }

            }
        }

        #endregion
    }


}
