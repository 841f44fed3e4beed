/*
 * Hosts the top-level tree items in ItemsStack and keeps a parallel _items list, while nested
 * children live inside each TreeViewItemControl. The AddItem overloads build items with 16-pixel
 * icons and pass this control to them. Clicks on an item at any depth therefore come back through
 * the internal Select, which clears selection across the whole tree before marking one item.
 * SelectionChanged fires only when the selected item reference changes. ShowBorder and CheckBorder
 * toggle an outer frame, and Clear or Dispose tear the items down.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Sourcecode.WebDesigner.Designer.CommonButtonIcons;
using Sourcecode.WebDesigner.Designer.WizardIcons;
using System.Linq;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.DesignerPlugin.General.Client;

namespace SourceCode.WebDesigner.Designer.Events.Controls
{
    public partial class TreeViewControl : UserControl, IDisposable, IContextMenu
    {
        /// <summary>
        /// Read by each item's expander click: while true, which is the default, clicking the
        /// expander only hides that item's selection rectangle and neither toggles nor selects.
        /// </summary>
        bool _allowDragDrop = true;
        /// <summary>
        /// Holds top-level items only, in the order added; the AddItem overloads keep it alongside
        /// ItemsStack.Children, and Clear empties it.
        /// </summary>
        List<ITreeViewItem> _items;
        bool _showBorder = true;

        public event EventHandler SelectionChanged;

        public TreeViewControl()
        {
            // Must run before CheckBorder, which touches Group_Copy and ContentScroller, the
            // elements that InitializeComponent creates.
            InitializeComponent();
            CheckBorder();

            _items = new List<ITreeViewItem>();
            this.LoaderAnimation.Visibility = System.Windows.Visibility.Collapsed;
        }

        public bool AllowDragDrop
        {
            get
            {
                return _allowDragDrop;
            }
            set
            {
                _allowDragDrop = value;
            }
        }

        /// <summary>
        /// Checks only top-level items, not nested ones. It expects each item's Data to be an
        /// XElement with an Id child, whose text is compared ordinally with the argument.
        /// </summary>
        public bool Contains(string Id)
        {
            foreach (TreeViewItemControl item in this.ItemsStack.Children)
            {
                if ((item.Data as System.Xml.Linq.XElement).Element("Id").Value == Id)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Only whether collapsedIcon yields an icon object matters: a node holding one swaps to
        /// fixed open and closed folder images when it expands or collapses, so this icon is never
        /// displayed itself.
        /// </summary>
        public TreeViewItemControl AddItem(string heading, object data, string imageName, string collapsedIcon)
        {
            TreeViewItemControl treeViewItemControl = null;
            treeViewItemControl = new TreeViewItemControl(heading, data, new ServerWizardIcon(imageName, ServerWizardIconSizes.s16), this, new ServerWizardIcon(collapsedIcon, ServerWizardIconSizes.s16));

            _items.Add(treeViewItemControl);
            this.ItemsStack.Children.Add(treeViewItemControl);

            return treeViewItemControl;
        }

        public TreeViewItemControl AddItem(string heading, object data, string imageName)
        {
            TreeViewItemControl treeViewItemControl = null;
            treeViewItemControl = new TreeViewItemControl(heading, data, new ServerWizardIcon(imageName, ServerWizardIconSizes.s16), this);

            _items.Add(treeViewItemControl);
            this.ItemsStack.Children.Add(treeViewItemControl);

            return treeViewItemControl;
        }

        public TreeViewItemControl AddItem(string heading, object data, string imageName, bool Expand)
        {
            TreeViewItemControl treeViewItemControl = null;
            treeViewItemControl = new TreeViewItemControl(heading, data, new ServerWizardIcon(imageName, ServerWizardIconSizes.s16), this, Expand);

            _items.Add(treeViewItemControl);
            this.ItemsStack.Children.Add(treeViewItemControl);

            return treeViewItemControl;
        }

        /// <summary>
        /// Hides the expander column on top-level items only. It collapses grdExpand and pins
        /// column 0's Width, MinWidth and MaxWidth to zero, so the column takes no space even if
        /// the grid becomes visible again.
        /// </summary>
        public void folderLayoutSetup()
        {
            foreach (TreeViewItemControl item in this.ItemsStack.Children)
            {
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

        /// <summary>
        /// Disposes each top-level item, which unhooks its handlers and drops its references, then
        /// empties ItemsStack.
        /// </summary>
        public void Dispose()
        {
            foreach (TreeViewItemControl item in ItemsStack.Children)
            {
                item.Dispose();
            }

            ItemsStack.Children.Clear();
        }

        #region Selection Code

        TreeViewItemControl _selectedItem;

        /// <summary>
        /// Called by items on mouse clicks. Deselect recurses, so every level is cleared before the
        /// chosen item is marked. _selectedItem is updated and SelectionChanged raised only when
        /// the item differs from the previous one, so clicking the selected item again raises
        /// nothing.
        /// </summary>
        internal void Select(TreeViewItemControl treeViewGroupItemControl)
        {
            foreach (TreeViewItemControl control in ItemsStack.Children)
            {
                control.Deselect();
            }

            treeViewGroupItemControl.IsSelected = true;

            if (_selectedItem != treeViewGroupItemControl)
            {
                _selectedItem = treeViewGroupItemControl;

                if (SelectionChanged != null)
                {
                    //have to use the delegate
                    SelectionChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Finds the item whose Data is the same object reference as data, searching each top-level
        /// subtree depth-first in order and stopping at the first hit. If nothing matches, all
        /// items are left deselected, _selectedItem keeps its old value and no event fires.
        /// </summary>
        public void Select(object data)
        {
            foreach (TreeViewItemControl item in this.ItemsStack.Children)
            {
                item.Deselect();
            }

            TreeViewItemControl selectedItem = null;

            foreach (TreeViewItemControl item in this.ItemsStack.Children)
            {
                selectedItem = item.Select(data);
                if (selectedItem != null)
                    break;
            }

            if (selectedItem != null)
            {
                selectedItem.IsSelected = true;

                if (_selectedItem != selectedItem)
                {
                    _selectedItem = selectedItem;

                    if (SelectionChanged != null)
                    {
                        //have to use the delegate
                        SelectionChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        public TreeViewItemControl SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            // Ignores items that are not selectable and reassignment of the current item;
            // otherwise it defers to the internal Select.
            set
            {
                if (value.IsSelectable)
                {
                    if (_selectedItem != value)
                    {
                        Select(value);
                    }
                }
            }
        }

        #endregion Selection Code

        /// <summary>
        /// Each child's Clear runs before its Dispose because Dispose nulls the child's item list,
        /// which Clear empties. Selection is reset here without raising SelectionChanged.
        /// </summary>
        internal void Clear()
        {
            foreach (TreeViewItemControl item in this.ItemsStack.Children)
            {
                item.Clear();
                item.Dispose();
            }

            this.ItemsStack.Children.Clear();
            _items.Clear();
            _selectedItem = null;
        }

        public bool ShowBorder
        {
            get
            {
                return _showBorder;
            }
            set
            {
                // CheckBorder runs only when the value actually changes.
                if (value != _showBorder)
                {
                    _showBorder = value;
                    CheckBorder();
                }
            }
        }

        /// <summary>
        /// When the border is on, shows Group_Copy and insets ContentScroller by one pixel;
        /// otherwise it collapses Group_Copy and removes the inset.
        /// </summary>
        void CheckBorder()
        {
            if (_showBorder)
            {
                this.Group_Copy.Visibility = System.Windows.Visibility.Visible;
                this.ContentScroller.Margin = new Thickness(1);
            }
            else
            {
                this.Group_Copy.Visibility = System.Windows.Visibility.Collapsed;
                this.ContentScroller.Margin = new Thickness(0);
            }
        }

        #region IContextMenu Members

        public void OnContextMenu(ContextMenuEventArgs e)
        {
        }

        #endregion IContextMenu Members
    }
}
