/*
 * Overlays a DropDownCombo and a WatermarkExpressionBuilder in the same grid cell and shows one at
 * a time, so a value is either picked from a list or entered as an expression. ComboVisible
 * switches between them, and GetValue reads from whichever is showing: the combo's selected data
 * or the builder's XML. The key-up, lost-focus and text-changed handlers compare GetValue against
 * oldValue, and only on a change call TryEnableComboBox. That method falls back to the combo when
 * the builder is empty and the combo has items, then raises ValueChangedHandler. Drag-over is
 * routed to the visible control, and a drag onto the combo swaps in the builder first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;


namespace SourceCode.WebDesigner.Designer.Events.Exchange
{
	using Designer = Sourcecode.WebDesigner.Designer;
	public class ExpressionBuilderComboBoxHelper : UserControl, IDisposable
	{
		private Visibility _visibility;

		public delegate void ValueChanged();
		/// <summary>
		/// Raised by TryEnableComboBox, which also runs on every mouse leave of the builder, so
		/// subscribers can be called when nothing changed.
		/// </summary>
		public ExpressionBuilderComboBoxHelper.ValueChanged ValueChangedHandler;

		private bool _isDisposed;

		public System.Collections.Generic.Dictionary<string, object> Items { get; set; }
		public DropDownCombo DropDownComboBox { get; set; }
		public Grid LayoutGrid { get; set; }
		public WatermarkExpressionBuilder ExpressionBuilderTextBox { get; set; }

		public ExpressionBuilderComboBoxHelper(DropDownCombo dropDownComboBox, Grid layoutGrid)
			: this(dropDownComboBox, layoutGrid, "system.string")
		{
		}

		/// <summary>
		/// Last value seen by the change handlers, used to suppress repeat notifications; SetValue
		/// and the drag-over paths also refresh it.
		/// </summary>
		private string oldValue = "";

		private bool _comboVisible = true;
		/// <summary>
		/// The builder starts Collapsed while _comboVisible is true, so the combo is what shows
		/// first.
		/// </summary>
		public ExpressionBuilderComboBoxHelper(DropDownCombo dropDownComboBox, Grid layoutGrid, string expressionType)
		{
			Items = new System.Collections.Generic.Dictionary<string, object>();

			DropDownComboBox = dropDownComboBox;
			DropDownComboBox.TextChanged += DropDownComboBoxTextChanged;

			LayoutGrid = layoutGrid;

			ExpressionBuilderTextBox = new WatermarkExpressionBuilder();
			ExpressionBuilderTextBox.Name = Guid.NewGuid().ToString();
			ExpressionBuilderTextBox.ExpressionType = expressionType;
			ExpressionBuilderTextBox.SetParentType(expressionType, true);
			ExpressionBuilderTextBox.EnableExtendedStringDragDrop();
			ExpressionBuilderTextBox.EnableSimpleExpressions();

			ExpressionBuilderTextBox.MinHeight = 24;
			ExpressionBuilderTextBox.VerticalAlignment = dropDownComboBox.VerticalAlignment;
			ExpressionBuilderTextBox.MouseLeave += HideExpressionBuilderTextBoxControlMouseLeave;
			ExpressionBuilderTextBox.LostFocus += HideExpressionBuilderTextBoxControlLostFocus;
			ExpressionBuilderTextBox.KeyUp += HideExpressionBuilderTextBoxControlKeyUp;
			ExpressionBuilderTextBox.Visibility = Visibility.Collapsed;

			// Row and column are copied once here, so the builder covers the combo's cell; moving
			// the combo later does not move the builder.
			ExpressionBuilderTextBox.SetValue(Grid.RowProperty, dropDownComboBox.GetValue(Grid.RowProperty));
			ExpressionBuilderTextBox.SetValue(Grid.ColumnProperty, dropDownComboBox.GetValue(Grid.ColumnProperty));

			layoutGrid.Children.Add(ExpressionBuilderTextBox);
		}

		public void HideExpressionBuilderTextBoxControlMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			TryEnableComboBox();
		}

		public bool ComboVisible
		{
			get
			{
				return _comboVisible;
			}
			set
			{
				_comboVisible = value;
				if (value)
				{
					ExpressionBuilderTextBox.Visibility = Visibility.Collapsed;
					DropDownComboBox.Visibility = Visibility.Visible;
				}
				else
				{
					ExpressionBuilderTextBox.Visibility = Visibility.Visible;
					DropDownComboBox.Visibility = Visibility.Collapsed;
				}
			}
		}

		/// <summary>
		/// Hides UserControl.Visibility and applies the value to both children at once without
		/// touching _comboVisible, so setting Visible shows both controls together.
		/// </summary>
		public new Visibility Visibility
		{
			get
			{
				return _visibility;
			}
			set
			{
				_visibility = value;
				ExpressionBuilderTextBox.Visibility = value;
				DropDownComboBox.Visibility = value;
			}
		}

		private void TryEnableComboBox()
		{
			// The null check lets this run after Dispose has cleared the builder; the combo only
			// returns if there is something to choose from.
			if ((ExpressionBuilderTextBox != null && ExpressionBuilderTextBox.IsEmpty() && DropDownComboBox.ItemCount > 0))
			{
				ComboVisible = true;
			}
			if (ValueChangedHandler != null)
			{
				ValueChangedHandler();
			}
		}

		public void HideExpressionBuilderTextBoxControlLostFocus(object sender, System.Windows.RoutedEventArgs e)
		{
			// GetValue can select the first combo item as a side effect, so merely reading the
			// value may change the selection.
			if (oldValue != GetValue())
			{
				oldValue = GetValue();
				TryEnableComboBox();
			}
		}

		public void HideExpressionBuilderTextBoxControlKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (oldValue != GetValue())
			{
				oldValue = GetValue();
				TryEnableComboBox();
			}
		}

		public void DropDownComboBoxTextChanged(object sender, EventArgs e)
		{
			if (oldValue != GetValue())
			{
				oldValue = GetValue();
				TryEnableComboBox();
			}
		}

		private Designer.DragDrop.IDragDrop ControlDragOver(WatermarkExpressionBuilder control, object dragData, System.Windows.Input.MouseEventArgs e)
		{
			Designer.DragDrop.IDragDrop idd = null;
			Point controlLocation = e.GetPosition(control);
			// Accepts X strictly inside the width but Y up to and including the height; points on
			// the left or top edge are rejected.
			if ((controlLocation.X > 0 && controlLocation.X < control.ActualWidth) && (controlLocation.Y > 0 && controlLocation.Y <= control.ActualHeight))
			{
				idd = control.OnDragOver(dragData, e);
			}
			return idd;
		}

		private Designer.DragDrop.IDragDrop DropDownComboBoxDragOver(object dragData, System.Windows.Input.MouseEventArgs e)
		{
			Designer.DragDrop.IDragDrop idd = null;
			Point controlLocation = e.GetPosition(DropDownComboBox);
			// A drag entering the combo's area swaps to the builder before forwarding, and
			// oldValue is refreshed after the swap so it holds the builder's XML rather than the
			// combo selection.
			if ((controlLocation.X > 0 && controlLocation.X < DropDownComboBox.ActualWidth) && (controlLocation.Y > 0 && controlLocation.Y <= DropDownComboBox.ActualHeight))
			{
				ComboVisible = false;
				oldValue = GetValue();
				idd = ExpressionBuilderTextBox.OnDragOver(dragData, e);
			}
			return idd;
		}

		private Designer.DragDrop.IDragDrop ExpressionBuilderTextBoxDragOver(object dragData, System.Windows.Input.MouseEventArgs e)
		{
			Designer.DragDrop.IDragDrop idd = null;
			Point controlLocation = e.GetPosition(ExpressionBuilderTextBox);
			if ((controlLocation.X > 0 && controlLocation.X < ExpressionBuilderTextBox.ActualWidth) && (controlLocation.Y > 0 && controlLocation.Y <= ExpressionBuilderTextBox.ActualHeight))
			{
				oldValue = GetValue();
				idd = ExpressionBuilderTextBox.OnDragOver(dragData, e);
			}
			return idd;
		}

		public Designer.DragDrop.IDragDrop ControlDragOver(object dragData, System.Windows.Input.MouseEventArgs e)
		{
			Designer.DragDrop.IDragDrop idd = null;
			if (ComboVisible)
			{
				idd = DropDownComboBoxDragOver(dragData, e);
			}
			else
			{
				idd = ExpressionBuilderTextBoxDragOver(dragData, e);
			}
			return idd;
		}

		public void AddItem(string key, object data)
		{
			// Dictionary.Add throws on a duplicate key before the combo is touched, which keeps
			// Items and the combo in step.
			Items.Add(key, data);
			DropDownComboBox.AddItem(key, data);
		}

		public void ClearItems()
		{
			Items.Clear();
			DropDownComboBox.ClearItems();
		}

		public int ItemCount
		{
			get
			{
				return DropDownComboBox.ItemCount;
			}
		}

		public void SetValue(string valueToSet)
		{
			//Set the old value for the text changed so it and check for changes
			oldValue = valueToSet;
			// An expression is recognised only by this substring; such values are parsed as XML
			// below and throw if malformed.
			bool isExpression = valueToSet != null && valueToSet.Contains(@"<Expression Simple=""True""");
			// Builder path when it is already showing or the value is an expression; a null value
			// then leaves both controls as they are.
			if (!ComboVisible | isExpression)
			{
				if (valueToSet != null)
				{
					ComboVisible = false;
					if (isExpression)
					{
						ExpressionBuilderTextBox.SetValue(XElement.Parse(valueToSet));
					}
					else
					{
						ExpressionBuilderTextBox.SetValue(valueToSet);
					}
				}
			}
			else
			{
				// For example, with Items {"A": "a"} and the combo showing, SetValue("b") finds no
				// match and selects "a" as the first item.
				if (Items.ContainsValue(valueToSet))
				{
					DropDownComboBox.SelectedItemData = valueToSet;
					DropDownComboBox.Select();
				}
				else
				{
					if (ItemCount > 0)
					{
						DropDownComboBox.SelectFirst();
					}
				}
			}
		}

		public string GetValue()
		{
			// Checks actual visibility rather than ComboVisible, so when the Visibility setter has
			// collapsed both controls the builder's XML is returned.
			if (DropDownComboBox.Visibility == Visibility.Visible)
			{
				// With any items present, an empty selection is replaced by the first item, so
				// null comes back only from an empty combo.
				if ((ItemCount > 0) && (DropDownComboBox.SelectedItemData == null))
				{
					DropDownComboBox.SelectFirst();
				}

				if (DropDownComboBox.SelectedItemData != null)
				{
					return DropDownComboBox.SelectedItemData.ToString();
				}
				else
				{
					return null;
				}
			}
			else
			{
				return ExpressionBuilderTextBox.GetXml();
			}
		}

		public bool IsEmpty
		{
			get
			{
				return IsEmptyValue(GetValue());
			}
		}

		/// <summary>
		/// Null or "" is empty; so is a simple expression whose root has no child elements, e.g.
		/// &lt;Expression Simple="True" /&gt; yields true.
		/// </summary>
		public static bool IsEmptyValue(string stringToCheck)
		{
			bool result = false;
			if (String.IsNullOrEmpty(stringToCheck))
			{
				result = true;
			}
			else
			{
				if ((stringToCheck != null && stringToCheck.Contains(@"<Expression Simple=""True""")) && XElement.Parse(stringToCheck).HasElements != true)
				{
					result = true;
				}
			}
			return result;
		}

		#region IDisposable Members

		public bool IsDisposed
		{
			get { return _isDisposed; }
		}

		/// <summary>
		/// Clears both control references; the builder stays in LayoutGrid's children and the
		/// handlers hooked in the constructor stay attached.
		/// </summary>
		public void Dispose()
		{
			ExpressionBuilderTextBox.Dispose();
			ExpressionBuilderTextBox = null;
			DropDownComboBox = null;
			_isDisposed = true;
		}
		#endregion

	}
}
