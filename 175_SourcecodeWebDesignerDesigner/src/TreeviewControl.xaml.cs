using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Sourcecode.WebDesigner.Designer.MVC;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class TreeviewControl : UserControl, IDisposable, IContextMenu
    {
        /// <summary>
        /// This list mirrors the top-level children of ItemsStack. Each AddItem adds to both, and
        /// Clear empties both.
        /// </summary>
        private List<ITreeviewItem> _items;
        private TreeviewItemControl _selectedItem;

        private bool _allowDragDrop = true;
        private bool _showBorder = true;

        public TreeviewControl()
        {
            InitializeComponent();
            CheckBorder();
            _items = new List<ITreeviewItem>();
            LoaderAnimation.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [allow drag drop].
        /// </summary>
        /// <value><c>true</c> if [allow drag drop]; otherwise, <c>false</c>.</value>
        public bool AllowDragDrop
        {
            get { return _allowDragDrop; }
            set { _allowDragDrop = value; }
        }

        /// <summary>
        /// Determines whether an item with the specified id is contained.
        /// </summary>
        /// <param name="Id">The id.</param>
        /// <returns>
        /// 	<c>true</c> if an item with the specified id is contained; otherwise, <c>false</c>.
        /// </returns>
        public bool Contains(string Id)
        {
            // Only top-level items are checked. Each item's Data must be an XElement with an Id
            // child, or this throws.
            foreach (TreeviewItemControl tmp in ItemsStack.Children)
            {
                if (((tmp).Data as System.Xml.Linq.XElement).Element("Id").Value == Id)
                {
                    return true;
                }
            }

            return false;
        }

        public TreeviewItemControl AddItem(string heading, string smartobjectnames, object data, string imageName, string collapsedIcon)
        {
            TreeviewItemControl newTreeViewItemControl = null;

            newTreeViewItemControl = new TreeviewItemControl(heading, smartobjectnames, data, imageName, this, collapsedIcon);
            // The item is added to _items and to the visual stack in the same call, which keeps
            // both in step.
            _items.Add(newTreeViewItemControl);
            ItemsStack.Children.Add(newTreeViewItemControl);

            return newTreeViewItemControl;
        }

        /// <summary>
        /// Adds the item.
        /// </summary>
        /// <param name="heading">The heading.</param>
        /// <param name="data">The data.</param>
        /// <param name="imageName">Name of the image.</param>
        public TreeviewItemControl AddItem(string heading, object data, string imageName, string collapsedIcon)
        {
            TreeviewItemControl newTreeViewItemControl = null;

            newTreeViewItemControl = new TreeviewItemControl(heading, data, imageName, this, collapsedIcon);
            _items.Add(newTreeViewItemControl);
            ItemsStack.Children.Add(newTreeViewItemControl);

            return newTreeViewItemControl;
        }

        /// <summary>
        /// Adds the item.
        /// </summary>
        /// <param name="heading">The heading.</param>
        /// <param name="data">The data.</param>
        /// <param name="imageName">Name of the image.</param>
        public TreeviewItemControl AddItem(string heading, object data, string imageName)
        {
            TreeviewItemControl newTreeViewItemControl = null;

            newTreeViewItemControl = new TreeviewItemControl(heading, data, imageName, this);
            _items.Add(newTreeViewItemControl);
            ItemsStack.Children.Add(newTreeViewItemControl);

            return newTreeViewItemControl;
        }

        /// <summary>
        /// Folders the layout setup.
        /// This function will remove the padding applied to non-folder objects when there isnt a folder object in the list.
        /// Example: "Datafields" in the Object Designer tree have this problem.
        /// </summary>
        public void folderLayoutSetup()
        {
            // This affects only items already in the stack, so call it after all items are added.
            // Setting width, MinWidth and MaxWidth to 0 keeps the expander column from taking any
            // room.
            foreach (TreeviewItemControl tmp in ItemsStack.Children)
            {
                tmp.grdExpand.Visibility = Visibility.Collapsed;

                //Remove the column padding from the standard tree layout
                tmp.grdExpand.ColumnDefinitions[0].Width = new GridLength(0.0);
                tmp.grdExpand.ColumnDefinitions[0].MinWidth = 0.0;
                tmp.grdExpand.ColumnDefinitions[0].MaxWidth = 0.0;
            }
        }

        /// <summary>
        /// The items contained in this control
        /// </summary>
        public List<ITreeviewItem> Items
        {
            get { return _items; }
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            // Items are disposed and removed from the stack, but _items and _selectedItem keep
            // their references; Clear resets those as well.
            foreach (TreeviewItemControl tmp in ItemsStack.Children)
            {
                tmp.Dispose();
            }

            ItemsStack.Children.Clear();
        }

        /// <summary>
        /// Select the specified element
        /// </summary>
        public void Select(TreeviewItemControl treeViewGroupItemControl)
        {
            // Every item is deselected first so at most one ends up marked. SelectionChanged fires
            // only when the selected item actually changes. Reselecting the current item re-marks
            // it without raising the event.
            foreach (TreeviewItemControl tmp in ItemsStack.Children)
            {
                tmp.Deselect();
            }

            treeViewGroupItemControl.IsSelected = true;

            if (_selectedItem != treeViewGroupItemControl)
            {
                _selectedItem = treeViewGroupItemControl;

                if (SelectionChanged != null)
                    SelectionChanged(this, EventArgs.Empty);
            }
        }

        public void Select(object data)
        {
            TreeviewItemControl foundItem;

            // Everything is deselected even if no match is found later.
            foreach (TreeviewItemControl tmp in ItemsStack.Children)
            {
                tmp.Deselect();
            }

            foundItem = null;

            foreach (TreeviewItemControl tmp in ItemsStack.Children)
            {
                // Each top-level item searches for the data itself, and the first match wins.
                foundItem = tmp.Select(data);
                if (foundItem != null)
                    break;
            }

            // If nothing matches, no item stays marked, yet _selectedItem still refers to the
            // previous item and no event fires.
            if (foundItem != null)
            {
                foundItem.IsSelected = true;

                if (_selectedItem != foundItem)
                {
                    _selectedItem = foundItem;

                    if (SelectionChanged != null)
                        SelectionChanged(this, EventArgs.Empty);
                }
            }
        }

        public TreeviewItemControl SelectedItem
        {
            set
            {
                // Items that are not selectable, and the item already selected, are ignored here.
                if (value.IsSelectable && _selectedItem != value)
                {
                    Select(value);
                }
            }
            get { return _selectedItem; }
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            foreach (TreeviewItemControl tmp in ItemsStack.Children)
            {
                // Each item is cleared before it is disposed. The selection is then reset without
                // raising SelectionChanged.
                tmp.Clear();
                tmp.Dispose();
            }

            ItemsStack.Children.Clear();
            _items.Clear();
            _selectedItem = null;
        }

        /// <summary>
        /// Fires when the selection is changed
        /// </summary>
        public event EventHandler SelectionChanged;

        public bool ShowBorder
        {
            get
            {
                return _showBorder;
            }
            set
            {
                // CheckBorder runs only on a real change. The constructor calls it once for the
                // default of true.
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
                Group_Copy.Visibility = Visibility.Visible;
                // The 1 pixel margin keeps the scrolled content inside the visible border.
                ContentScroller.Margin = new Thickness(1);
            }
            else
            {
                Group_Copy.Visibility = Visibility.Collapsed;
                ContentScroller.Margin = new Thickness(0);
            }
        }

        #region IContextMenu Members

        public void OnContextMenu(ContextMenuEventArgs e)
        {
            // Every top-level item and all of its descendants, recursively, receive the event.
            // This lets each IContextMenu in the tree update its menu.
            foreach (object ob in ItemsStack.Children)
            {
                if (ob is IContextMenu)
                    (ob as IContextMenu).OnContextMenu(e);
                if (ob is TreeviewItemControl)
                    if (((ob as TreeviewItemControl).ItemsStack.Children.Count > 0))
                        OnContextMenuChildren(e, (ob as TreeviewItemControl).ItemsStack);
            }
        }

        /// <summary>
        /// Does the context menu for children.
        /// </summary>
        private void OnContextMenuChildren(ContextMenuEventArgs e, StackPanel itemStack)
        {
            foreach (object ob in itemStack.Children)
            {
                if (ob is IContextMenu)
                    (ob as IContextMenu).OnContextMenu(e);
                if (((ob as TreeviewItemControl).ItemsStack.Children.Count > 0))
                    OnContextMenuChildren(e, (ob as TreeviewItemControl).ItemsStack);
            }
        }
        #endregion
    }
}
