/*
 * Places an expression editor and a toggle button in the same grid cell as an existing
 * DropDownCombo, so that a field can hold either a list choice or a simple expression. The
 * constructor adds both to the grid. If the combo is empty, only the editor is shown; otherwise
 * the combo is shown and shifted right so that the 24-pixel toggle fits beside it. Which of the
 * two controls is visible is the state that GetValue and IsEmpty read. CollapseOndragLeave decides
 * whether an empty editor falls back to the combo on focus loss or key-up, and toggle clicks,
 * SetValue and the empty-combo case change it. Dragging over the combo swaps it for the editor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.DragDrop;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Controls
{
    public class ExpressionBuilderComboBoxHelper : IDisposable
    {
        public DropDownCombo DropDownComboBox { get; set; }
        public Grid LayoutGrid { get;  set; }
        /// <summary>
        /// Created by the constructor; it takes the combo's place in the same grid cell while it is
        /// visible.
        /// </summary>
        public WatermarkExpressionBuilder ExpressionBuilderTextBox { get; set; }

        /// <summary>
        /// Its ShowExpression is kept in step with the editor being shown by the focus, key, drag
        /// and SetValue handlers.
        /// </summary>
        private ToggleButton _toggleButton;

        private bool _isDisposed = false;
        /// <summary>
        /// Without an explicit type, the editor is set up for "system.string" expressions.
        /// </summary>
        public ExpressionBuilderComboBoxHelper(DropDownCombo dropDownComboBox,Grid layoutGrid) : this(dropDownComboBox, layoutGrid, "system.string")
        {
        }

        /// <summary>
        /// When true, an empty editor gives way to the combo on lost focus or key-up; it is false
        /// while the editor must stay open, e.g. after a toggle to the editor or any SetValue.
        /// </summary>
        public bool CollapseOndragLeave = true;

        /// <summary>
        /// The toggle and the editor copy the combo's grid row and column, so all three overlap in
        /// one cell and only visibility decides which one is seen.
        /// </summary>
        public ExpressionBuilderComboBoxHelper(DropDownCombo dropDownComboBox, Grid layoutGrid, string expressionType)
 
        {
            DropDownComboBox = dropDownComboBox;
            LayoutGrid = layoutGrid;

            _toggleButton = new ToggleButton();
            _toggleButton.HorizontalAlignment = HorizontalAlignment.Left;
            _toggleButton.SetValue(Grid.RowProperty, dropDownComboBox.GetValue(Grid.RowProperty));
            _toggleButton.SetValue(Grid.ColumnProperty, dropDownComboBox.GetValue(Grid.ColumnProperty));
            _toggleButton.VerticalAlignment = VerticalAlignment.Top;
            _toggleButton.HorizontalAlignment = HorizontalAlignment.Left;
            _toggleButton.MaxHeight = 24;
            _toggleButton.MaxWidth = 24;
            _toggleButton.Click += ToggleButton_Click;
            layoutGrid.Children.Add(_toggleButton);

            ExpressionBuilderTextBox = new WatermarkExpressionBuilder();
            ExpressionBuilderTextBox.ExpressionType = expressionType;
            ExpressionBuilderTextBox.SetParentType(expressionType, true);
            ExpressionBuilderTextBox.EnableExtendedStringDragDrop();
            ExpressionBuilderTextBox.EnableSimpleExpressions();
            ExpressionBuilderTextBox.MaxHeight = 24;
            ExpressionBuilderTextBox.Height = 24;
            ExpressionBuilderTextBox.VerticalAlignment = VerticalAlignment.Stretch;
            ExpressionBuilderTextBox.SetValue(Grid.RowProperty, dropDownComboBox.GetValue(Grid.RowProperty));
            ExpressionBuilderTextBox.SetValue(Grid.ColumnProperty, dropDownComboBox.GetValue(Grid.ColumnProperty));
            
            ExpressionBuilderTextBox.LostFocus += HideExpressionBuilderTextBoxControlLostFocus;
            ExpressionBuilderTextBox.KeyUp += HideExpressionBuilderTextBoxControlKeyUp;
            // The editor first takes the combo's unshifted margin, which suits the no-items case
            // where no toggle is shown.
            ExpressionBuilderTextBox.Margin = dropDownComboBox.Margin;

            //Add to the grid
            layoutGrid.Children.Add(ExpressionBuilderTextBox);

            //If there are no items to toggle, we want to hide the 'Toggle' item
            if (dropDownComboBox.ItemCount == 0)
            {
                _toggleButton.Visibility = Visibility.Collapsed;
                ExpressionBuilderTextBox.Visibility = Visibility.Visible;
                DropDownComboBox.Visibility = Visibility.Collapsed;
                CollapseOndragLeave = false;
            }
            else
            {
                _toggleButton.Visibility = Visibility.Visible;
                _toggleButton.ShowExpression = false;
                //hide the expression builder
                ExpressionBuilderTextBox.Visibility = Visibility.Collapsed;
                DropDownComboBox.Visibility = Visibility.Visible;

                // E.g. a left margin of 10 becomes 36 for the combo, leaving 26 pixels for the
                // 24-pixel toggle; since dropDownComboBox is the same object, the editor then
                // copies the shifted margin.
                var margin = new Thickness();
                margin = dropDownComboBox.Margin;
                DropDownComboBox.Margin = new Thickness(margin.Left + 26, margin.Top, margin.Right, margin.Bottom);

                ExpressionBuilderTextBox.Margin = dropDownComboBox.Margin;
            }
        }

        public void HideExpressionBuilderTextBoxControlLostFocus(object sender, RoutedEventArgs e)
        {
            // An empty editor goes back to the combo, selecting the first item if nothing is
            // chosen; a collapsed editor that holds an expression is shown instead.
            if (ExpressionBuilderTextBox.Visibility == Visibility.Visible && ExpressionBuilderTextBox.IsEmpty() && CollapseOndragLeave)
            {
                ExpressionBuilderTextBox.Visibility = Visibility.Collapsed;
                DropDownComboBox.Visibility = Visibility.Visible;

                if (DropDownComboBox.SelectedItemData == null)
                {
                    DropDownComboBox.SelectFirst();
                }

                _toggleButton.ShowExpression = false;
            }
            else if (ExpressionBuilderTextBox.Visibility == Visibility.Collapsed && CollapseOndragLeave && !ExpressionBuilderTextBox.IsEmpty())
            {
                ExpressionBuilderTextBox.Visibility = Visibility.Visible;
                DropDownComboBox.Visibility = Visibility.Collapsed;
                
                _toggleButton.ShowExpression = true;

            }
        }

        /// <summary>
        /// Fires on every key release, so clearing the text returns to the combo at once, choosing
        /// the first item if none is selected.
        /// </summary>
        public void HideExpressionBuilderTextBoxControlKeyUp(object sender, KeyEventArgs e)
        {
            if (ExpressionBuilderTextBox != null)
            {
                if (ExpressionBuilderTextBox.IsEmpty() && CollapseOndragLeave)
                {
                    ExpressionBuilderTextBox.Visibility = Visibility.Collapsed;
                    DropDownComboBox.Visibility = Visibility.Visible;
                    if (DropDownComboBox.SelectedItemData == null)
                    {
                        DropDownComboBox.SelectFirst();
                    }
                    _toggleButton.ShowExpression = false;
                }
            }

        }


        /// <summary>
        /// The combo is tested first: a pointer over it swaps in the editor before asking the
        /// editor's OnDragOver, and the toggle shows the expression state only when the editor
        /// accepts. A pointer already over the visible editor is simply passed on.
        /// </summary>
        public IDragDrop ControlDragOver(object dragData, MouseEventArgs e)
        {
            IDragDrop result = null;

            var ddlPosition = e.GetPosition(DropDownComboBox);
            var txtPosition = e.GetPosition(ExpressionBuilderTextBox);

            if (ddlPosition.X > 0 && ddlPosition.X < DropDownComboBox.ActualWidth && ddlPosition.Y > 0 &&
                ddlPosition.Y <= DropDownComboBox.ActualHeight)
            {
                ExpressionBuilderTextBox.Visibility = Visibility.Visible;
                DropDownComboBox.Visibility = Visibility.Collapsed;
                result = ExpressionBuilderTextBox.OnDragOver(dragData, e);

                if (result != null)
                {
                    _toggleButton.ShowExpression = true;
                }
            }
            else if (txtPosition.X > 0 && txtPosition.X < ExpressionBuilderTextBox.ActualWidth && txtPosition.Y > 0 &&
                     txtPosition.Y <= ExpressionBuilderTextBox.ActualHeight)
            {
                result = ExpressionBuilderTextBox.OnDragOver(dragData, e);
            }


            return result;
        }

        public void SetValue(string valueToSet)
        {
            SetValue(valueToSet, false);
        }
        /// <summary>
        /// Values containing a simple Expression element are parsed as XML into the editor; any
        /// other string is treated as combo item data. Both branches clear CollapseOndragLeave so
        /// the set value stays shown.
        /// </summary>
        public void SetValue(string valueToSet, bool forceToShowOnlyExpression)
        {
            if (valueToSet.Contains("<Expression Simple=\"True\""))
            {
                DropDownComboBox.Visibility = Visibility.Collapsed;
                ExpressionBuilderTextBox.Visibility = Visibility.Visible;
                ExpressionBuilderTextBox.SetValue(XElement.Parse(valueToSet));
                _toggleButton.ShowExpression = true;
                CollapseOndragLeave = false;

                // Hiding the toggle moves the editor back 26 pixels, undoing the constructor's
                // shift; the visibility check keeps the shift from being undone twice and skips
                // the no-items case, which was never shifted.
                if (_toggleButton.Visibility == Visibility.Visible && forceToShowOnlyExpression)
                {
                    _toggleButton.Visibility = Visibility.Collapsed;
                    Thickness thickness = new Thickness(ExpressionBuilderTextBox.Margin.Left-26, ExpressionBuilderTextBox.Margin.Top, ExpressionBuilderTextBox.Margin.Right, ExpressionBuilderTextBox.Margin.Bottom);
                    ExpressionBuilderTextBox.Margin = thickness;
                }

            }
            else
            {
                _toggleButton.ShowExpression = false;
                CollapseOndragLeave = false;
                DropDownComboBox.Visibility = Visibility.Visible;
                ExpressionBuilderTextBox.Visibility =Visibility.Collapsed;

                DropDownComboBox.SelectedItemData = valueToSet;
                DropDownComboBox.Select();
            }
        }

        /// <summary>
        /// Pairs with SetValue: it returns the combo's data as text (empty when nothing is
        /// selected) or the editor's XML, depending on which control is visible.
        /// </summary>
        public string GetValue()
        {
            if (DropDownComboBox.Visibility == Visibility.Visible)
            {
                return DropDownComboBox.SelectedItemData == null ? string.Empty : DropDownComboBox.SelectedItemData.ToString();

            }
            return ExpressionBuilderTextBox.GetXml();
        }

        /// <summary>
        /// Only the editor can count as empty; in combo mode this returns false even when no item
        /// is selected.
        /// </summary>
        public bool IsEmpty()
        {
            bool result = false;
            if (DropDownComboBox.Visibility == Visibility.Collapsed)
            {
                result = string.IsNullOrEmpty(ExpressionBuilderTextBox.GetText());

            }
            return result;
        }

        /// <summary>
        /// Going back to the combo allows auto-collapse again and selects the first item when
        /// nothing is chosen; going to the editor disables auto-collapse so an empty editor stays
        /// open.
        /// </summary>
        public void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.ExpressionBuilderTextBox.Visibility == Visibility.Visible)
            {
                CollapseOndragLeave = true;
                ExpressionBuilderTextBox.Visibility = Visibility.Collapsed;
                DropDownComboBox.Visibility = Visibility.Visible;

                if (DropDownComboBox.ItemCount > 0 && DropDownComboBox.SelectedItemData == null)
                {
                    DropDownComboBox.SelectFirst();
                }
            }
            else
            {
                CollapseOndragLeave = false;
                ExpressionBuilderTextBox.Visibility = Visibility.Visible;
                DropDownComboBox.Visibility = Visibility.Collapsed;
            }
        }

        #region IDisposable Members

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// After this, ExpressionBuilderTextBox and DropDownComboBox are null, so the other members
        /// cannot be used on this helper.
        /// </summary>
        public void Dispose()
        {
            this.ExpressionBuilderTextBox.Dispose();
            ExpressionBuilderTextBox = null;
            DropDownComboBox = null;
        }

        #endregion
    }
}
