/*
 * Hosts a vertical stack of DetailTreeViewItemControl rows, keeps one of them selected, and lets
 * the host collect the values edited in the rows. Rows come in through AddItem, which puts each
 * one both in _items and in ItemsStack. Selecting a row clears the marks on every top-level row,
 * marks the chosen one and raises SelectionChanged. saveAndClearEditValues walks the first
 * top-level row and all its nested rows, raising Expression_Save once per row. Drag-over searches
 * the rows depth-first and uses findDragData as shared scratch state during the recursion.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.DragDrop;
using Sourcecode.WebDesigner.Designer.WizardIcons;
using Sourcecode.WebDesigner.Designer.Loaders;


using System.Xml.Linq;

namespace SourceCode.WebDesigner.Designer.Events
{
	public partial class DetailTreeViewControl : UserControl, IDisposable, IDragDrop
	{
		#region "Events"
		public event EventHandler SelectionChanged;
		public event EventHandler Expression_Save;
		/// <summary>
		/// Raised only by the internal Select overload, with the chosen row as sender rather than
		/// this control.
		/// </summary>
		public event EventHandler DetaiExpression;
		#endregion

		#region "Private Member Variables"
		/// <summary>
		/// Filled only by AddItem and emptied by Clear; Dispose clears ItemsStack but leaves this
		/// list as it is.
		/// </summary>
		private List<ITreeViewItem> _items;
		private bool _isDisposed;
        private DetailTreeViewItemControl _selectedItem;
		/// <summary>
		/// Holds the result of the recursive drag search; OnDragOver resets it to null before
		/// searching each top-level row.
		/// </summary>
		private IDragDrop findDragData;
		#endregion

		#region "Public Properties"

		public bool IsDisposed
		{
			get
			{
				return _isDisposed;
			}
		}

		private bool _allowDragDrop = true;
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
		#endregion

		#region "Public Methods"
		/// <summary>
		/// CheckBorder runs with the default _showBorder of true, so a new control starts with the
		/// border visible.
		/// </summary>
		public DetailTreeViewControl()
		{
			InitializeComponent();
			CheckBorder();
			_items = new List<ITreeViewItem>();
			LoaderAnimation.Visibility = System.Windows.Visibility.Collapsed;
		}

		/// <summary>
		/// Checks only top-level rows, and each row's Data must be an XElement with an Id child,
		/// whose text is compared exactly.
		/// </summary>
		public bool Contains(string Id)
		{
			foreach (DetailTreeViewItemControl child in ItemsStack.Children)
			{
				if ((child.Data as XElement).Element("Id").Value == Id)
				{
					return true;
				}
			} 
			return false;
		}

		/// <summary>
		/// The new row goes to the end of both _items and ItemsStack, so their order matches as
		/// long as rows are added only here.
		/// </summary>
		public DetailTreeViewItemControl AddItem(string heading, object data, string imageName)
		{
			DetailTreeViewItemControl item = null;
			item = new DetailTreeViewItemControl(heading, data, new ServerWizardIcon(imageName, ServerWizardIconSizes.s16), this);
			_items.Add(item);
			ItemsStack.Children.Add(item);
			return item;
		}

		/// <summary>
		/// Width, MinWidth and MaxWidth are all set to zero so that the collapsed expander column
		/// cannot take up layout space again.
		/// </summary>
		public void folderLayoutSetup()
		{
			foreach (DetailTreeViewItemControl des in ItemsStack.Children)
			{
				des.grdExpand.Visibility = System.Windows.Visibility.Collapsed;
				des.grdExpand.ColumnDefinitions[0].Width = new GridLength(0);
				des.grdExpand.ColumnDefinitions[0].MinWidth = 0;
				des.grdExpand.ColumnDefinitions[0].MaxWidth = 0;
			}
		}


		public List<ITreeViewItem> Items
		{
			get
			{
				return _items;
			}
		}
		#endregion

		#region "IDisposable Members"
		/// <summary>
		/// The flag is set before the rows are disposed, and ItemsStack is emptied afterwards.
		/// </summary>
		public void Dispose()
		{
			_isDisposed = true;
			foreach (DetailTreeViewItemControl child in ItemsStack.Children)
			{
				this.Expression_Save -= this.Expression_Save;
				child.Dispose();
			}
			ItemsStack.Children.Clear();
		}
		/// <summary>
		/// Handles only the first top-level row. Its nested rows raise their events first, through
		/// the recursive overload, and the row itself raises its event last. The event sender is a
		/// one-entry dictionary keyed by Data.ToString(). For example, a row with empty text yields
		/// {key: ""} and its selection rectangle is hidden.
		/// </summary>
		public void saveAndClearEditValues()
		{
			if (ItemsStack.Children.Count > 0 && ItemsStack.Children[0] is DetailTreeViewItemControl)
			{
				var currentTreeviewItemCntrl = (DetailTreeViewItemControl)ItemsStack.Children[0];
				saveAndClearEditValues(currentTreeviewItemCntrl);

				if (Expression_Save != null)
				{
					Dictionary<string, string> dataToExpress = new Dictionary<string, string>();
					string value = string.Empty;
					if (!currentTreeviewItemCntrl.txtValue.IsEmpty())
					{
						value = currentTreeviewItemCntrl.txtValue.GetXml();
						currentTreeviewItemCntrl.SelectionRectangle.Visibility = Visibility.Visible;
					}
					//Cannot send this to be expressed as its null. Set the edit to have no Value
					if (value.Length == 0)
					{
						currentTreeviewItemCntrl.SelectionRectangle.Visibility = Visibility.Collapsed; //Since hes can set null for the text we need to hide it from view
					}
					string element = currentTreeviewItemCntrl.Data.ToString();
					dataToExpress.Add(element, value);
					this.Expression_Save(dataToExpress, System.EventArgs.Empty);
				}
			}

		}
		/// <summary>
		/// Walks the rows depth-first in pre-order: each child raises its own event before its
		/// children are visited. If no handler is attached, the walk still recurses but raises
		/// nothing.
		/// </summary>
		internal void saveAndClearEditValues(DetailTreeViewItemControl currentTreeviewItemCntrl)
		{
			foreach (DetailTreeViewItemControl item in currentTreeviewItemCntrl.ItemsStack.Children)
			{
				if (Expression_Save != null)
				{
					Dictionary<string, string> dataToExpress = new Dictionary<string, string>();
					string value = string.Empty;
					if (!item.txtValue.IsEmpty())
					{
						value = item.txtValue.GetXml();
					}
					//Cannot send this to be expressed as its null. Set the edit to have no Value
					if (value.Length == 0)
					{
						item.SelectionRectangle.Visibility = Visibility.Collapsed; //Since hes can set null for the text we need to hide it from view
					}
					string element = item.Data.ToString();
					dataToExpress.Add(element, value);
					this.Expression_Save(dataToExpress, System.EventArgs.Empty);
				}
				//Clearing the value for the edit
				saveAndClearEditValues(item);
			}
		}
		#endregion

		#region "Private Methods"
		/// <summary>
		/// Raises SelectionChanged and DetaiExpression even when the row is already selected,
		/// unlike the public Select(object), which raises SelectionChanged only on a change.
		/// </summary>
		internal void Select(DetailTreeViewItemControl treeViewGroupItemControl)
		{

			foreach (DetailTreeViewItemControl item in ItemsStack.Children)
			{
				item.Deselect();
				item.SelectionRectangle.Visibility = Visibility.Collapsed;
				item.txtValue.HideBorder();
			}

			treeViewGroupItemControl.IsSelected = true;
			_selectedItem = treeViewGroupItemControl;
			_selectedItem.txtValue.ShowBorder();

			if (SelectionChanged != null)
			{
				SelectionChanged(this, EventArgs.Empty);
			}
			if (DetaiExpression != null)
			{
				DetaiExpression(treeViewGroupItemControl, EventArgs.Empty);
			}
		}
		#endregion

		#region "Public TreeView Methods"
		/// <summary>
		/// Each top-level row's Select searches for the data, possibly among nested rows, and the
		/// first non-null match ends the search. If nothing matches, the marks stay cleared and
		/// _selectedItem keeps its old value.
		/// </summary>
		public void Select(object data)
		{

			foreach (DetailTreeViewItemControl item in ItemsStack.Children)
			{
				item.txtValue.HideBorder();
				item.SelectionRectangle.Visibility = Visibility.Collapsed; //Since we can set nulls for the text we need to hide it from view unless there is text
				item.Deselect();
			}

			DetailTreeViewItemControl selectedItem = null;
			foreach (DetailTreeViewItemControl item in ItemsStack.Children)
			{
				selectedItem = item.Select(data);
				if (selectedItem != null)
				{
					break;
				}
			}

			if (selectedItem != null)
			{
				selectedItem.IsSelected = true;
				if (_selectedItem != selectedItem)
				{
					_selectedItem = selectedItem;
					if (SelectionChanged != null)
					{
						SelectionChanged(this, EventArgs.Empty);
					}
					_selectedItem.txtValue.ShowBorder();
				}
			}
		}
		public DetailTreeViewItemControl SelectedItem
		{
			get
			{
				return _selectedItem;
			}
			set
			{
				// An item is selected directly. Null goes to the Select(object data) overload,
				// which only clears the marks, and then the selection is emptied.
				if (_selectedItem != value)
				{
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
		/// Each row is cleared and then disposed, and both collections are emptied, so Items and
		/// ItemsStack stay in step.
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
		#endregion

		#region "Show Border"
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
		/// A visible border gets a 1-pixel margin on the scroller, which keeps the content inside
		/// the border; without the border the margin is 0.
		/// </summary>
		private void CheckBorder()
		{
			if (_showBorder)
			{
				Group_Copy.Visibility = System.Windows.Visibility.Visible;
                ContentScroller.Margin = new Thickness(1);
			}
			else
			{
				Group_Copy.Visibility = System.Windows.Visibility.Collapsed;
				ContentScroller.Margin = new System.Windows.Thickness(0);
			}
		}
		#endregion

		#region "IDragDrop"
		/// <summary>
		/// For each top-level row, the row's own OnDragOver is asked first and then its nested rows
		/// are searched. The first non-null result is returned, and null means no row accepted the
		/// drag.
		/// </summary>
		public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
		{
			IDragDrop dragDrop = null;

			foreach (var obj in ItemsStack.Children)
			{
				if (obj is DetailTreeViewItemControl)
				{
					dragDrop = ((DetailTreeViewItemControl)obj).OnDragOver(dragData, e);
					if (dragDrop != null)
					{
						return dragDrop;
					}
					this.findDragData = null;
					ondrag(dragData, e, (DetailTreeViewItemControl)(obj));
					dragDrop = this.findDragData;
					if (dragDrop != null)
					{
						return dragDrop;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Once findDragData is set, deeper calls return at once. The sibling loop still goes on,
		/// though, so a later sibling that also matches replaces the stored result.
		/// </summary>
		internal void ondrag(object dragData, MouseEventArgs e, DetailTreeViewItemControl currentTreeviewItemCntrl)
		{
			IDragDrop dragDrop = null;
			if (this.findDragData == null)
			{
				foreach (var childobj in currentTreeviewItemCntrl.ItemsStack.Children)
				{
					dragDrop = ((DetailTreeViewItemControl)childobj).OnDragOver(dragData, e);
					if (dragDrop != null)
					{
						this.findDragData = dragDrop;
					}
					ondrag(dragData, e, (DetailTreeViewItemControl)childobj);
				}
			}
		}
		/// <summary>
		/// Leave and drop need no handling at this level.
		/// </summary>
		public void OnDragLeave(object dragdata, MouseEventArgs e)
		{
		}
		public void OnDrop(object dragData, MouseEventArgs e)
		{
		}
		#endregion
	}
}
