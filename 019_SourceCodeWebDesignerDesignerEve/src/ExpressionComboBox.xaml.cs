/*
 * A user control that lets a value be picked from a list of keyed items or entered as an
 * expression, with a toggle button switching between the two editors. ComboVisible and the
 * editors' visibility mark the current editor, and GetValue reads from it. Text changes, key
 * release, focus loss and the toggle all run TryEnableComboBox. It falls back to the list when the
 * expression is empty and falling back is allowed, then calls ValueChangedHandler when GetValue
 * differs from the last value seen. Items mirrors the list's entries so that selected data can be
 * checked against it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer.DragDrop;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;


namespace SourceCode.WebDesigner.Designer.Events.Controls
{
    public partial class ExpressionComboBox : UserControl
    {
        /// <summary>
        /// Holds the last value set or reported; TryEnableComboBox compares GetValue against it to
        /// decide whether ValueChangedHandler runs.
        /// </summary>
        private string oldValue="";
        public delegate void ValueChanged();
        /// <summary>
        /// Filled by AddItem alongside the list; GetValue, GetTextValue and SetValue check data
        /// against its values.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, object> Items { get; set; }
        /// <summary>
        /// Backing field for ComboVisible; btnToggle_Click writes it directly and sets the editor
        /// visibilities itself.
        /// </summary>
        private bool _comboVisible=true;

        /// <summary>
        /// While true, TryEnableComboBox may switch an empty expression back to the list.
        /// SetValue's expression path and toggling to the expression clear it; toggling to the list
        /// sets it.
        /// </summary>
        public bool CollapseOndragLeave = true;

        /// <summary>
        /// Called with no arguments from TryEnableComboBox when the value has changed; when null,
        /// no notification is made.
        /// </summary>
        public ValueChanged ValueChangedHandler = null;

        public ExpressionComboBox()
            : this("system.string")
        {
          
        }

        /// <summary>
        /// Copies this control's size and alignment onto both editors as they stand at construction
        /// time; values assigned to this control later are not copied. Starts in list view with the
        /// toggle hidden.
        /// </summary>
        public ExpressionComboBox(string expressionType)
        {
           
            InitializeComponent();
            Items = new System.Collections.Generic.Dictionary<string, object>();
            // Stays hidden until AddItem adds an entry and hidden again by ClearItems.
            btnToggle.Visibility = Visibility.Collapsed;
            DropDownComboBox.TextChanged += DropDownComboBoxTextChanged;

            DropDownComboBox.MinHeight = this.MinHeight;
            DropDownComboBox.Height = this.Height;
            DropDownComboBox.MinWidth = this.MinWidth;
            DropDownComboBox.Width = this.Width;
            DropDownComboBox.VerticalAlignment = this.VerticalAlignment;
            DropDownComboBox.HorizontalAlignment = this.HorizontalAlignment;
            
            ExpressionType = expressionType;

            ExpressionBuilderTextBox.EnableExtendedStringDragDrop();

            ExpressionBuilderTextBox.MinHeight = this.MinHeight;
            ExpressionBuilderTextBox.Height = this.Height;
            ExpressionBuilderTextBox.MinWidth = this.MinWidth;
            ExpressionBuilderTextBox.Width = this.Width;
            ExpressionBuilderTextBox.VerticalAlignment = this.VerticalAlignment;
            ExpressionBuilderTextBox.HorizontalAlignment = this.HorizontalAlignment;

            ExpressionBuilderTextBox.LostFocus += HideExpressionBuilderTextBoxControlLostFocus;
            ExpressionBuilderTextBox.KeyUp += HideExpressionBuilderTextBoxControlKeyUp;
            
            ExpressionBuilderTextBox.Visibility = Visibility.Collapsed;
            btnToggle.ShowExpression = false;
        }

        /// <summary>
        /// Runs the same fall-back and change check as the other editor events.
        /// </summary>
        public void HideExpressionBuilderTextBoxControlMouseLeave(object sender, MouseEventArgs e)
        {
            TryEnableComboBox();
        }

        /// <summary>
        /// Setting it switches the editors and the toggle's ShowExpression together, with true
        /// showing the list and false the builder. It leaves CollapseOndragLeave unchanged.
        /// </summary>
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
                    btnToggle.ShowExpression = false;
                    ExpressionBuilderTextBox.Visibility = Visibility.Collapsed;
                    DropDownComboBox.Visibility = Visibility.Visible;
                }
                else
                {
                    btnToggle.ShowExpression = true;
                    ExpressionBuilderTextBox.Visibility = Visibility.Visible;
                    DropDownComboBox.Visibility = Visibility.Collapsed;
                }
            }
        }

        private Visibility _visibility;
        /// <summary>
        /// Hides UserControl.Visibility. It stores the value and applies it to both inner editors
        /// rather than to the control itself.
        /// </summary>
        public new Visibility Visibility
        {
            get
            {
                return _visibility;
            }
            set
            {
                _visibility=value;
                ExpressionBuilderTextBox.Visibility = value;
                DropDownComboBox.Visibility = value;
            }
        }

        /// <summary>
        /// Read from the builder; setting it also sets the builder's parent type to the same value.
        /// </summary>
        public string ExpressionType
        {
            get
            {
                return ExpressionBuilderTextBox.ExpressionType;
            }
            set
            {
                ExpressionBuilderTextBox.ExpressionType = value;
                ExpressionBuilderTextBox.SetParentType(value, true);
            }
        }

        /// <summary>
        /// Works in two independent steps. The first shows the list when the builder is empty, the
        /// list has items and CollapseOndragLeave allows it. The second compares GetValue with
        /// oldValue whether or not the first step switched, updates oldValue and calls the handler
        /// once. Because the switch comes first, clearing the expression text with items present
        /// makes GetValue read the list's selection, possibly null. If that differs from the
        /// previous XML, the handler fires.
        /// </summary>
        private void TryEnableComboBox()
        {
            if (ExpressionBuilderTextBox!=null && ExpressionBuilderTextBox.IsEmpty() && DropDownComboBox.ItemCount > 0 && CollapseOndragLeave)
            {
                ComboVisible = true;
            }

            if (ValueChangedHandler != null && oldValue != GetValue())
            {
                oldValue = GetValue();
                ValueChangedHandler();
           
            }
        }

        

        public void HideExpressionBuilderTextBoxControlLostFocus(object sender, RoutedEventArgs e)
        {
            TryEnableComboBox();
        }

        public void HideExpressionBuilderTextBoxControlKeyUp(object sender, KeyEventArgs e)
        {
            TryEnableComboBox();
        }

        public void DropDownComboBoxTextChanged(object sender, EventArgs e)
        {
            TryEnableComboBox();
        }



        /// <summary>
        /// Forwards the drag only while the pointer lies inside the given builder, using the same
        /// bounds rule as the other drag helpers.
        /// </summary>
        private IDragDrop ControlDragOver(ExpressionBuilder control, object dragData, MouseEventArgs e)
        {
            IDragDrop result = null;
            Point mousePos = e.GetPosition(control);
            if (mousePos.X > 0 && mousePos.X < control.ActualWidth && mousePos.Y > 0 && mousePos.Y <= control.ActualHeight)
            {
                result = control.OnDragOver(dragData, e);
            }

            return result;
        }

        /// <summary>
        /// A drag inside the list's bounds switches to the expression view so the builder can take
        /// the drop; it returns the builder's OnDragOver result, or null outside the bounds.
        /// </summary>
        private IDragDrop DropDownComboBoxDragOver(object dragData, MouseEventArgs e)
        {
            IDragDrop result = null;
            Point mousePos = e.GetPosition(DropDownComboBox);
            if (mousePos.X > 0 && mousePos.X < DropDownComboBox.ActualWidth && mousePos.Y > 0 && mousePos.Y <= DropDownComboBox.ActualHeight)
            {
                ComboVisible = false;
                result = ExpressionBuilderTextBox.OnDragOver(dragData, e);
            }

            return result;
        }

        private IDragDrop ExpressionBuilderTextBoxDragOver(object dragData, MouseEventArgs e)
        {
            IDragDrop result = null;
            Point mousePos = e.GetPosition(ExpressionBuilderTextBox);
            if (mousePos.X > 0 && mousePos.X < ExpressionBuilderTextBox.ActualWidth && mousePos.Y > 0 && mousePos.Y <= ExpressionBuilderTextBox.ActualHeight)
            {
                result = ExpressionBuilderTextBox.OnDragOver(dragData, e);
            }

            return result;
        }

        /// <summary>
        /// Dispatches by ComboVisible rather than by pointer position. When the list branch
        /// switches views, the ComboVisible setter raises ShowExpression again.
        /// </summary>
        public IDragDrop ControlDragOver(object dragData, MouseEventArgs e)
        {
            IDragDrop result = null;

            if (ComboVisible)
            {
                btnToggle.ShowExpression = false;
                result = DropDownComboBoxDragOver(dragData, e);
            }
            else
            {
                btnToggle.ShowExpression = true;
                result = ExpressionBuilderTextBoxDragOver(dragData, e);
            }

            return result;
        }



       

        /// <summary>
        /// Dictionary.Add throws on a duplicate key before the list is touched. Margins are
        /// assigned rather than added to, so repeated adds keep the 26-pixel offset for the toggle.
        /// </summary>
        public void AddItem(string key, object data)
        {
            Items.Add(key, data);
            DropDownComboBox.AddItem(key, data);
            ExpressionBuilderTextBox.Margin = new Thickness(26,0,0,0);
            DropDownComboBox.Margin = new Thickness(26, 0, 0, 0);

            btnToggle.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Reverses AddItem's layout: the toggle is hidden and both editors return to zero margin.
        /// </summary>
        public void ClearItems()
        {
            Items.Clear();
            DropDownComboBox.ClearItems();
            btnToggle.Visibility = Visibility.Collapsed;

            ExpressionBuilderTextBox.Margin = new Thickness(0, 0, 0, 0);
            DropDownComboBox.Margin = new Thickness(0, 0, 0, 0);
        }

        public int ItemCount
        {
            get
            {
                return DropDownComboBox.ItemCount;
            }
        }


        /// <summary>
        /// Takes the expression path when the control is already in expression view or the value is
        /// a simple Expression element; otherwise the value is treated as list item data.
        /// </summary>
        public void SetValue(string valueToSet)
        {
            oldValue = valueToSet;

            bool isSimpleExpression = (valueToSet != null) ? valueToSet.Contains("<Expression Simple=\"True\"") : false;

            if (!ComboVisible || isSimpleExpression)
            {
                
                CollapseOndragLeave = false;
                btnToggle.ShowExpression = true;

                // With no items, the toggle and list are hidden, leaving only the builder.
                if (DropDownComboBox.ItemCount == 0)
                {
                    btnToggle.Visibility = Visibility.Collapsed;
                    DropDownComboBox.Visibility = Visibility.Collapsed;
                    ExpressionBuilderTextBox.Visibility = Visibility.Visible;

                }

                // A null value leaves the builder's content as it is. A simple expression is
                // parsed as XML, and any other text is handed to the builder as a string.
                if (valueToSet != null)
                {
                    ComboVisible = false;
                    if (isSimpleExpression)
                        ExpressionBuilderTextBox.SetValue(XElement.Parse(valueToSet));
                    else
                        ExpressionBuilderTextBox.SetValue(valueToSet);
                }

                // Runs after the value is loaded, with oldValue taken from the loaded content;
                // CollapseOndragLeave is already false here, so it neither swaps back to the list
                // nor reports a change.
                oldValue = GetValue();
                TryEnableComboBox();


            }
            else
            {
                btnToggle.ShowExpression = false;
                // Data not among Items falls back to the first entry; with no items nothing is
                // selected, and oldValue keeps the value passed in.
                if (Items.ContainsValue(valueToSet))
                {
                    DropDownComboBox.SelectedItemData = valueToSet;
                    DropDownComboBox.Select();
                    
                }
                else if (ItemCount > 0)
                {
                    DropDownComboBox.SelectFirst();
                }
            }
        }
        public void SelectFirst()
        {
            if (DropDownComboBox.ItemCount > 0)
            {
                DropDownComboBox.SelectFirst();
            }
        }
        /// <summary>
        /// In list view, returns null unless the selected data is one of Items' values, so nothing
        /// selected with items present gives null. Data matching an entry gives its ToString. In
        /// expression view, returns the builder's XML.
        /// </summary>
        public string GetValue()
        {
            if (DropDownComboBox.Visibility == Visibility.Visible)
            {
                if (this.ItemCount > 0 && DropDownComboBox.SelectedItemData == null ||
                    !this.Items.ContainsValue(DropDownComboBox.SelectedItemData))
                    return null;
                else if (DropDownComboBox.SelectedItemData == null)
                    return null;
                else
                return DropDownComboBox.SelectedItemData.ToString();
            }
            else
            {
                return ExpressionBuilderTextBox.GetXml();
            }
        }
        /// <summary>
        /// Same list rules as GetValue, but in expression view returns the builder's plain text
        /// instead of its XML.
        /// </summary>
        public string GetTextValue()
        {
            if (DropDownComboBox.Visibility == Visibility.Visible)
            {
                if (this.ItemCount > 0 && DropDownComboBox.SelectedItemData == null ||
                    !this.Items.ContainsValue(DropDownComboBox.SelectedItemData))
                    return null;
                else if (DropDownComboBox.SelectedItemData == null)
                    return null;
                else
                    return DropDownComboBox.SelectedItemData.ToString();
            }
            else
            {
                return ExpressionBuilderTextBox.GetText();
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
        /// Counts null, an empty string, or text holding a simple Expression marker whose parsed
        /// root element has no child elements as empty; for example, a bare self-closing simple
        /// Expression element counts as empty. XML is parsed only when the marker is present, and
        /// XElement.Parse throws on text that is not well-formed.
        /// </summary>
        public static bool IsEmptyValue(string stringToCheck)
        {
            if (string.IsNullOrEmpty(stringToCheck))
            {
                return true;
            }

            //HACK: in order to tell if this combo control is empty when the value:
            //<Values>
            //  <Value Type="System.String" xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation">
            //    <Expression Simple="True" />
            //  </Value>
            //</Values>
            //is returned.
            if ((stringToCheck != null && stringToCheck.Contains("<Expression Simple=\"True\""))
                && XElement.Parse(stringToCheck).HasElements == false)
            {
                return true;
            }

            return false;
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
        /// Disposes the builder and drops both editor references; the list is not disposed here.
        /// </summary>
        public void Dispose()
        {
            ExpressionBuilderTextBox.Dispose();
            ExpressionBuilderTextBox = null;
            DropDownComboBox = null;
        }

        #endregion

        /// <summary>
        /// Unlike the ComboVisible setter, this leaves btnToggle.ShowExpression unchanged. Both
        /// branches end with TryEnableComboBox to report a change. In the expression branch
        /// CollapseOndragLeave is already false, so an empty builder is not switched straight back.
        /// </summary>
        private void btnToggle_Click(object sender, RoutedEventArgs e)
        {
            if (ExpressionBuilderTextBox.Visibility == Visibility.Visible)
            {
                CollapseOndragLeave = true;
                _comboVisible = true;
                ExpressionBuilderTextBox.Visibility = Visibility.Collapsed;
                DropDownComboBox.Visibility = Visibility.Visible;
                if (DropDownComboBox.ItemCount > 0 && DropDownComboBox.SelectedItemData == null)
                {
                    DropDownComboBox.SelectFirst();
                }
                TryEnableComboBox();
            }
            else
            {
                _comboVisible = false;
                CollapseOndragLeave = false;
                ExpressionBuilderTextBox.Visibility = Visibility.Visible;
                DropDownComboBox.Visibility = Visibility.Collapsed;
                TryEnableComboBox();
            }
        }
    }
}
