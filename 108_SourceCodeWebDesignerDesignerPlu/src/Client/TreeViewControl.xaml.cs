/*
 * Hosts a flat list of TreeViewItemControl items. Each item is added both to _items and to the
 * ItemsStack panel. The selection is kept in _selectedItem, and SelectionChanged fires only when a
 * different item becomes selected. Both Select overloads first deselect every top-level item.
 * Select(data) takes the first match returned by a top-level item. ShowBorder switches the border
 * through CheckBorder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.Loaders;
using Sourcecode.WebDesigner.Designer.WizardIcons;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer.MVC;
namespace SourceCode.WebDesigner.DesignerPlugin.General.Client
{
	public partial class TreeViewControl : UserControl, IDisposable, IContextMenu
	{
		#region private Members
		/// <summary>
		/// Gets one entry for each AddItem call, in step with ItemsStack. Clear empties it, but
		/// Dispose does not.
		/// </summary>
		private List<ITreeViewItem> _items;
		private TreeViewItemControl _selectedItem;
		#endregion

		public event EventHandler SelectionChanged;

		#region Constructor
		public TreeViewControl()
		{
			InitializeComponent();
			// _showBorder defaults to true, so the border starts out visible.
			CheckBorder();
			_items = new List<ITreeViewItem>();
			LoaderAnimation.Visibility = Visibility.Collapsed;
		}
		#endregion

		#region Public Methods

		#region Implementation of IContextMenu
		public void OnContextMenu(ContextMenuEventArgs e)
		{
		}
		#endregion
		
		private bool _allowDragDrop = true;
		
		public bool AllowDragDrop
		{
			get { return this._allowDragDrop; }
			set { this._allowDragDrop = value; }
		}

		/// <summary>
		/// Only top-level items are checked. Each must hold XElement data with an Id child, and the
		/// first item whose Id value matches returns true.
		/// </summary>
		public Boolean Contains(string Id)
		{			
			foreach ( var item in  ItemsStack.Children)
	         {
				 XElement element = (( TreeViewItemControl)item).Data as XElement;
				if(element.Element("Id").Value == Id)
				{
					 return true;
				}
	         }
			return false;
		}


		/// <summary>
		/// Both icons are 16 px. The second one is the icon shown while the item is collapsed.
		/// </summary>
		public TreeViewItemControl AddItem(string heading, object data, string imageName, string collapsedIcon)
		{
			TreeViewItemControl newItem = null;
			newItem = new TreeViewItemControl(heading, data, new ServerWizardIcon(imageName, ServerWizardIconSizes.s16), this, new ServerWizardIcon(collapsedIcon, ServerWizardIconSizes.s16));
			_items.Add(newItem);
			ItemsStack.Children.Add(newItem);
			return newItem;
		}
		public TreeViewItemControl AddItem(string heading, object data, string imageName)
		{
			TreeViewItemControl newItem = null;
			newItem = new TreeViewItemControl(heading, data, new ServerWizardIcon(imageName, ServerWizardIconSizes.s16), this);
			_items.Add(newItem);
			ItemsStack.Children.Add(newItem);
			return newItem;
		}

		public TreeViewItemControl AddItem(string heading, object data, string imageName, bool Expand)
		{
			TreeViewItemControl newItem = null;
			newItem = new TreeViewItemControl(heading, data, new ServerWizardIcon(imageName, ServerWizardIconSizes.s16), this, Expand);
			_items.Add(newItem);
			ItemsStack.Children.Add(newItem);
			return newItem;
		}
		/// <summary>
		/// Hides the expand column of each top-level item and forces its width to 0, so the content
		/// moves into that space.
		/// </summary>
		public void folderLayoutSetup()
		{
			foreach (TreeViewItemControl control in ItemsStack.Children)
			{
				control.grdExpand.Visibility = Visibility.Collapsed;
				control.grdExpand.ColumnDefinitions[0].Width = new GridLength(0);
				control.grdExpand.ColumnDefinitions[0].MinWidth = 0;
				control.grdExpand.ColumnDefinitions[0].MaxWidth = 0;
			}
		}

		public List<ITreeViewItem> Items
		{
			get
			{
				return this._items;
			}
		}


		public void Dispose()
		{
			foreach (TreeViewItemControl control in ItemsStack.Children)
			{
				control.Dispose();
			}
			ItemsStack.Children.Clear();
		}
		#endregion

		#region Internal Methods

		/// <summary>
		/// Every item is deselected before the target is marked. The event fires only for a change,
		/// so selecting the current item again just reasserts IsSelected.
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
					SelectionChanged(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// This is used to programmatically set the selected treeview item. Passing in the data will select the item with that data.
		/// </summary>
		/// <param name="data"></param>
		public void Select(Object data)
		{
			foreach (TreeViewItemControl control in ItemsStack.Children)
			{
				control.Deselect();
			}
			TreeViewItemControl tvic = null;
			// The search stops at the first top-level item whose Select returns a control, which
			// may be a different control from that item. If none matches, every item stays
			// deselected, the old _selectedItem is kept and no event fires.
			foreach (TreeViewItemControl control in ItemsStack.Children)
			{
				tvic = control.Select(data);
				if (tvic != null)
					break;
			}
			if (tvic != null)
			{
				tvic.IsSelected = true;
				if (_selectedItem != tvic)
				{
					_selectedItem = tvic;
					if (SelectionChanged != null)
					{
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
			set
			{
				// Non-selectable values and the current item are ignored. Because value is typed
				// TreeViewItemControl, the internal Select overload is chosen.
				if (value.IsSelectable && (_selectedItem != value))
				{
					Select(value);
				}
			}
		}

		/// <summary>
		/// Unlike Dispose, this also clears each item before disposing it, and empties _items and
		/// the selection.
		/// </summary>
		internal void Clear()
		{
			foreach (TreeViewItemControl control in ItemsStack.Children)
			{
				control.Clear();
				control.Dispose();
			}
			ItemsStack.Children.Clear();
			_items.Clear();
			_selectedItem = null;
		}
		#endregion

		private bool _showBorder = true;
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

		/// <summary>
		/// With the border shown, the scroller gets a 1 px margin. With it hidden, the border is
		/// collapsed and the margin is 0.
		/// </summary>
		private void CheckBorder()
		{
			if (_showBorder)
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
	}
}
