/*
Term: Trp = Treeview Panel. These panels are like a directory structure. These can be nested.
*/

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Sourcecode.WebDesigner.Designer.MVC;
using System.Xml.Linq;


namespace SourceCode.WebDesigner.DesignerPlugin.General.Controls
{
    public partial class TreeViewControl : UserControl, IDisposable, IContextMenu
    {

        /// <summary>
        /// Read by TreeViewItemControl.ExpandCollapse_MouseClick on every node of this tree. While
        /// it is true (the default), clicking a node's expander never expands or collapses it, so
        /// AllowDragDrop must be set to false for expander clicks to toggle nodes.
        /// </summary>
        private bool _allowDragDrop = true;
        /// <summary>
        /// Defaults to true, and the constructor's CheckBorder call applies it, so a new control
        /// shows its border.
        /// </summary>
        private bool _showBorder = true;



        #region Contructor
        public TreeViewControl()
        {
            InitializeComponent();
            CheckBorder();
            _items = new List<ITreeViewItem>();
            LoaderAnimation.Visibility = Visibility.Collapsed;        
        }
        #endregion

        public bool AllowDragDrop
        {
            set { _allowDragDrop = value; }
            get { return _allowDragDrop; }
        }

        /// <summary>
        /// Only top-level rows are searched; nested child nodes are not visited. Each row's Data is
        /// read as an XElement, and the value of its Id child element is compared to the argument
        /// by exact string equality. The loop stops at the first match.
        /// </summary>
        public bool Contains(string Id)
        { 
            bool retVal = false;  
            //Look through the item panels to see if they have the same id to our parameter.
            foreach (TreeViewItemControl item in ItemsStack.Children)
            {
                XElement data = item.Data as XElement;
                if (data.Element("Id").Value == Id)
                {
                    retVal = true;
                    break;
                }
            }
            
            return retVal;
        }

        /// <summary>
        /// Adds a root-level node to both _items and the visual ItemsStack. The two must stay in
        /// step: Items returns _items, while selection, Contains and Dispose walk
        /// ItemsStack.Children.
        /// </summary>
        public TreeViewItemControl AddItem(String heading, Object data, String imageName, String collapsedIcon)
        {
            TreeViewItemControl newPanel = null;

            newPanel= new TreeViewItemControl(heading, data, imageName, this, collapsedIcon);
            _items.Add(newPanel);
            ItemsStack.Children.Add(newPanel);


            return newPanel;
        }

        /// <summary>
        /// Same as the overload above, but with no collapsed icon, so the node keeps its open icon
        /// whether it is expanded or collapsed.
        /// </summary>
        public TreeViewItemControl AddItem(String heading, Object data, String imageName)
        {
            TreeViewItemControl newPanel = null;
         

            newPanel = new TreeViewItemControl(heading, data, imageName, this);
            _items.Add(newPanel);
            ItemsStack.Children.Add(newPanel);


            return newPanel;
        }

        /// <summary>
        /// Hides the expander grid of each top-level row and forces its first column to zero width.
        /// This makes headings sit flush left. Nested rows keep their expanders.
        /// </summary>
        public void folderLayoutSetup()
        {
            //Loop through all items to set the expander arrow to hidden
            foreach (TreeViewItemControl panel in ItemsStack.Children)
            {
                panel.grdExpand.Visibility = Visibility.Collapsed;
                panel.grdExpand.ColumnDefinitions[0].Width = new GridLength(0); 
                panel.grdExpand.ColumnDefinitions[0].MinWidth = 0;
                panel.grdExpand.ColumnDefinitions[0].MaxWidth = 0;    
            }
        }

        public List<ITreeViewItem> Items
        {
            get { return _items; }
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes each top-level row and empties the visual stack. It does not call Clear on the
        /// rows, does not empty _items and does not reset _selectedItem.
        /// </summary>
        public void Dispose()
        {
            foreach (TreeViewItemControl control in ItemsStack.Children)
            {
                control.Dispose();
            }
            ItemsStack.Children.Clear();
        }

        #endregion
        #region Variables
        /// <summary>
        /// Holds the root nodes added through AddItem, in insertion order.
        /// </summary>
        private List<ITreeViewItem> _items;
        /// <summary>
        /// Remembered so SelectionChanged fires only when the selected node actually changes.
        /// </summary>
        private TreeViewItemControl _selectedItem;
        #endregion

        /// <summary>
        /// Deselect recurses, so every node at every depth is cleared first. Then the target is
        /// marked. The IsSelected setter ignores non-selectable nodes, but _selectedItem is still
        /// updated and the event can still fire.
        /// </summary>
        public void Select(TreeViewItemControl treeViewGroupItemControl)
        {
            foreach (TreeViewItemControl item in ItemsStack.Children)
            {
                item.Deselect();
            }

            treeViewGroupItemControl.IsSelected = true;
            if (_selectedItem != treeViewGroupItemControl)
            {
                _selectedItem = treeViewGroupItemControl;
                if (SelectionChanged != null)
                    SelectionChanged(this, EventArgs.Empty);
            }

        }

        /// <summary>
        /// Clears all selection, then searches depth-first through the top-level rows in order; the
        /// first node whose data is the same object wins. If nothing matches, every node is left
        /// deselected, _selectedItem keeps its old value and no event is raised.
        /// </summary>
        public void Select(object data)
        {
            TreeViewItemControl selectedTVIC;

            foreach (TreeViewItemControl item in ItemsStack.Children)
            {
                item.Deselect();
            }

            selectedTVIC = null;
            foreach (TreeViewItemControl item in ItemsStack.Children)
            {
                selectedTVIC = item.Select(data);
                if (selectedTVIC != null)
                {
                    break;
                }
            }

            if (selectedTVIC != null)
            {
                selectedTVIC.IsSelected = true;
                if (_selectedItem != selectedTVIC)
                {
                    _selectedItem = selectedTVIC;
                    if (SelectionChanged != null)
                        SelectionChanged(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler SelectionChanged;

        /// <summary>
        /// The setter ignores non-selectable nodes and re-assigning the current node; otherwise it
        /// goes through Select, which raises SelectionChanged.
        /// </summary>
        public TreeViewItemControl SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (value.IsSelectable)
                    if (_selectedItem != value)
                        Select(value);
            }
        }

        /// <summary>
        /// Recursively clears and disposes each row's descendants, then disposes the rows, empties
        /// both the visual stack and _items, and drops the selection without raising
        /// SelectionChanged.
        /// </summary>
        public void Clear()
        {
            foreach (TreeViewItemControl item in ItemsStack.Children)
            {
                item.Clear();
                item.Dispose();
            }
            ItemsStack.Children.Clear();
            _items.Clear();
            _selectedItem = null;
        }

        /// <summary>
        /// Work is done only when the value changes.
        /// </summary>
        public bool ShowBorder
        {
            set
            {
                if (value != _showBorder)
                {
                    _showBorder = value;
                    CheckBorder();
                }
            }
            get { return _showBorder; }
        }

        /// <summary>
        /// Shows or hides the Group_Copy element and sets a matching margin on ContentScroller: 1
        /// with the border, 0 without.
        /// </summary>
        private void CheckBorder()
        {
            if (_showBorder)
            {
                this.Group_Copy.Visibility = Visibility.Visible;
                this.ContentScroller.Margin = new Thickness(1);
            }
            else
            {
                this.Group_Copy.Visibility = Visibility.Collapsed;
                this.ContentScroller.Margin = new Thickness(0);
            }
        }

        public void OnContextMenu(ContextMenuEventArgs e)
        {

        }
    }
}
