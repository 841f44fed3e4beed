/*
 * Pairs an existing drop-down combo in a layout grid with a watermark expression builder and a
 * small toggle button, all placed in the combo's grid cell, so that only one of the two editors
 * shows at a time. The constructor builds both extra controls and picks the starting view from
 * whether the combo has any items. Focus loss, key release, drag-over, the toggle click and
 * SetValue each swap the visibility of the two editors. CollapseOndragLeave decides whether an
 * empty expression may fall back to the combo. GetValue and IsEmpty read from whichever editor is
 * currently visible.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
using Sourcecode.WebDesigner.Designer.DragDrop;
using System.Windows.Input;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;




namespace SourceCode.WebDesigner.Designer.Events.Controls
{
    public class ExpressionBuilderComboBoxHelper : IDisposable
    {
        /// <summary>
        /// Shown only when the combo has items; its ShowExpression flag is kept in step with which
        /// editor is visible.
        /// </summary>
        private ToggleButton _toggleButton;

      
        public Sourcecode.WebDesigner.Designer.DropDownCombo DropDownComboBox { get; set; }

        public Grid LayoutGrid { get; set; }

        /// <summary>
        /// Created in the constructor and owned by this helper; Dispose disposes it and clears this
        /// reference.
        /// </summary>
        public WatermarkExpressionBuilder ExpressionBuilderTextBox { get; set; }

        public ExpressionBuilderComboBoxHelper(Sourcecode.WebDesigner.Designer.DropDownCombo dropDownComboBox, Grid layoutGrid)
            : this(dropDownComboBox, layoutGrid, "system.string")
        {
        }

        /// <summary>
        /// While true, an empty expression editor gives way to the combo on focus loss or key
        /// release. The constructor clears it when the combo has no items, and both SetValue paths
        /// clear it; only a toggle click back to the combo sets it again.
        /// </summary>
        public bool CollapseOndragLeave = true;

        /// <summary>
        /// expressionType becomes both the builder's ExpressionType and its parent type; the
        /// two-argument overload passes "system.string".
        /// </summary>
        public ExpressionBuilderComboBoxHelper(Sourcecode.WebDesigner.Designer.DropDownCombo dropDownComboBox, Grid layoutGrid, string expressionType)
        {
            DropDownComboBox = dropDownComboBox;
            LayoutGrid = layoutGrid;

            // Create toggle button
            _toggleButton = new ToggleButton();
            _toggleButton.HorizontalAlignment = HorizontalAlignment.Left;
            // Copying the combo's row and column puts the toggle in the combo's cell; top-left
            // alignment and the 24-pixel caps keep it in that cell's corner.
            _toggleButton.SetValue(Grid.RowProperty, dropDownComboBox.GetValue(Grid.RowProperty));
            _toggleButton.SetValue(Grid.ColumnProperty, dropDownComboBox.GetValue(Grid.ColumnProperty));
            _toggleButton.VerticalAlignment = VerticalAlignment.Top;
            _toggleButton.HorizontalAlignment = HorizontalAlignment.Left;
            _toggleButton.MaxHeight = 24;
            _toggleButton.MaxWidth = 24;
            _toggleButton.Click += ToggleButton_Click;
            layoutGrid.Children.Add(_toggleButton);

            // Create expression builder
            ExpressionBuilderTextBox = new WatermarkExpressionBuilder();
            ExpressionBuilderTextBox.ExpressionType = expressionType;
            ExpressionBuilderTextBox.SetParentType(expressionType, true);
            ExpressionBuilderTextBox.EnableExtendedStringDragDrop();
            ExpressionBuilderTextBox.EnableSimpleExpressions();

            ExpressionBuilderTextBox.MaxHeight = 24;
            ExpressionBuilderTextBox.Height =24;
            ExpressionBuilderTextBox.VerticalAlignment = VerticalAlignment.Stretch;
            // Same cell as the combo, so the builder overlays it and the two are switched by
            // visibility rather than by layout.
            ExpressionBuilderTextBox.SetValue(Grid.RowProperty, dropDownComboBox.GetValue(Grid.RowProperty));
            ExpressionBuilderTextBox.SetValue(Grid.ColumnProperty, dropDownComboBox.GetValue(Grid.ColumnProperty));
            ExpressionBuilderTextBox.LostFocus += HideExpressionBuilderTextBoxControlLostFocus;
            ExpressionBuilderTextBox.KeyUp += HideExpressionBuilderTextBoxControlKeyUp;
            // Copied before the item check; when the combo has items it is replaced below by the
            // shifted margin.
            ExpressionBuilderTextBox.Margin = dropDownComboBox.Margin;
            layoutGrid.Children.Add(ExpressionBuilderTextBox);

            // Select control to display
            if (dropDownComboBox.ItemCount == 0)
            {
                // With no items there is nothing to pick, so only the builder shows, and clearing
                // CollapseOndragLeave keeps it from collapsing back to an empty combo.
                _toggleButton.Visibility = Visibility.Collapsed;
                ExpressionBuilderTextBox.Visibility = Visibility.Visible;
                DropDownComboBox.Visibility = Visibility.Collapsed;
                CollapseOndragLeave = false;
            }
            else
            {
                _toggleButton.Visibility = Visibility.Visible;
                _toggleButton.ShowExpression = false;
                ExpressionBuilderTextBox.Visibility = Visibility.Collapsed;
                DropDownComboBox.Visibility = Visibility.Visible;


                var margin = new Thickness();
                margin = dropDownComboBox.Margin;

                // Both editors move right by 26 pixels to leave room for the 24-pixel toggle; for
                // example, a left margin of 4 becomes 30.
                DropDownComboBox.Margin = new Thickness(margin.Left + 26, margin.Top, margin.Right, margin.Bottom);
                ExpressionBuilderTextBox.Margin = dropDownComboBox.Margin ;
            }
        }

       

        /// <summary>
        /// Both branches need CollapseOndragLeave. An empty visible builder gives way to the combo,
        /// selecting the first entry when nothing is selected. A hidden builder that still holds
        /// content is shown again.
        /// </summary>
        public void HideExpressionBuilderTextBoxControlLostFocus(object sender, RoutedEventArgs e)
        {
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
        /// Handles only the collapse direction, so deleting the last character swaps back to the
        /// combo as soon as the key is released.
        /// </summary>
        public void HideExpressionBuilderTextBoxControlKeyUp(object sender, KeyEventArgs e)
        {
            if (ExpressionBuilderTextBox != null && ExpressionBuilderTextBox.IsEmpty() && CollapseOndragLeave)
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

        public IDragDrop ControlDragOver(object dragData, MouseEventArgs e)
        {
            IDragDrop result = null;

            // Positions are taken relative to each editor so each one can be hit-tested against
            // its own size. X excludes both edges while Y includes the bottom edge; for a 100×24
            // combo, X must lie strictly between 0 and 100 and Y in the range (0, 24].
            Point mPos = e.GetPosition(DropDownComboBox);
            Point mPos1 = e.GetPosition(ExpressionBuilderTextBox);

            // Check if dropdown is being dragged over
            if (mPos.X > 0 && mPos.X < DropDownComboBox.ActualWidth && mPos.Y > 0 && mPos.Y <= DropDownComboBox.ActualHeight)
            {
                // Over the combo, the builder takes its place so that it can receive the drag.
                // ShowExpression is raised only when the builder accepts the data.
                ExpressionBuilderTextBox.Visibility = Visibility.Visible;
                DropDownComboBox.Visibility = Visibility.Collapsed;

                result = ExpressionBuilderTextBox.OnDragOver(dragData, e);
                if (result != null)
                {
                    _toggleButton.ShowExpression = true;
                }
            }
            // Check if expressionBuilderTextBox is being dragged over
            else if (mPos1.X > 0 && mPos1.X < ExpressionBuilderTextBox.ActualWidth && mPos1.Y > 0 && mPos1.Y <= ExpressionBuilderTextBox.ActualHeight)
            {
                result = ExpressionBuilderTextBox.OnDragOver(dragData, e);
            }

           
            
            // Show clickable field items
            if (ToggleClicked != null)
                ToggleClicked(null, e);

            return result;
        }



        /// <summary>
        /// Same as SetValue(value, false), so the toggle stays visible.
        /// </summary>
        public void SetValue(string valueToSet)
        {
            SetValue(valueToSet, false);
        }

        /// <summary>
        /// A value containing a simple Expression element is parsed as XML and loaded into the
        /// builder. Any other value is treated as item data and selected in the combo.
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

                // With forceToShowOnlyExpression, the toggle is hidden and the constructor's
                // 26-pixel shift is undone, so a left margin of 30 returns to 4. Because the check
                // requires a visible toggle, a second call leaves the margin alone.
                if ((_toggleButton.Visibility == Visibility.Visible && forceToShowOnlyExpression))
                {
                    _toggleButton.Visibility = Visibility.Collapsed;
                    Thickness d = new Thickness(ExpressionBuilderTextBox.Margin.Left -26, ExpressionBuilderTextBox.Margin.Top, ExpressionBuilderTextBox.Margin.Right, ExpressionBuilderTextBox.Margin.Bottom);

                    ExpressionBuilderTextBox.Margin = d;
                }
            }
            else
            {
                _toggleButton.ShowExpression = false;
                CollapseOndragLeave = false;

                DropDownComboBox.Visibility = Visibility.Visible;
                ExpressionBuilderTextBox.Visibility = Visibility.Collapsed;
                DropDownComboBox.SelectedItemData = valueToSet;
                DropDownComboBox.Select();
            }
        }

        /// <summary>
        /// Returns the combo's selected item data as text when the combo is visible, otherwise the
        /// builder's XML.
        /// </summary>
        public string GetValue()
        {
            if (DropDownComboBox.Visibility == Visibility.Visible)
            {
                return DropDownComboBox.SelectedItemData.ToString();
            }
            else
            {
                return ExpressionBuilderTextBox.GetXml();
            }
        }

        /// <summary>
        /// Only the expression view can count as empty; while the combo is visible the result stays
        /// false whatever is selected.
        /// </summary>
        public bool IsEmpty()
        {
            bool result = false;

            //Check for expression value
            if (DropDownComboBox.Visibility == Visibility.Collapsed)
            {
                result = string.IsNullOrEmpty(ExpressionBuilderTextBox.GetText());
                
            }

            return result;
        }

        /// <summary>
        /// Raised after each toggle click, and on each ControlDragOver call with a null sender,
        /// whether or not the pointer hit either editor.
        /// </summary>
        public event EventHandler ToggleClicked;

        /// <summary>
        /// Going back to the combo re-enables CollapseOndragLeave and selects the first item when
        /// nothing is selected. Going to the builder clears the flag, so an empty builder stays
        /// open until toggled back.
        /// </summary>
        public void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            if (ExpressionBuilderTextBox.Visibility == Visibility.Visible)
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

            // Show clickable field items
            if (ToggleClicked != null)
                ToggleClicked(sender, e);
        }

        #region IDisposable Members

        private bool _isDisposed;

        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }

        /// <summary>
        /// Disposes the builder this helper created and drops both editor references; the combo
        /// itself is not disposed here.
        /// </summary>
        public void Dispose()
        {
            ExpressionBuilderTextBox.Dispose();
            ExpressionBuilderTextBox = null;
            DropDownComboBox = null;
        }

        #endregion
    }
}
