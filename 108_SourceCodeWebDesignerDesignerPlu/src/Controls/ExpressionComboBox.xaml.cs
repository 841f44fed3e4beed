/*
 * Lets a value be picked from a keyed list in a drop-down combo box or written as an expression in
 * an expression builder text box, with a toggle button to switch between the two. AddItem and
 * ClearItems keep the Items dictionary and the combo's list in step, and they show or hide the
 * toggle. SetValue picks which editor to show from the incoming string, while GetValue,
 * GetTextValue and GetDisplayValue read from whichever editor is visible. The focus-loss, key-up,
 * mouse-leave and combo text-change handlers all call TryEnableComboBox. It may switch back to the
 * combo when the expression box is empty, and it raises ValueChangedHandler when GetValue differs
 * from the last value seen. Drag-over is routed to the editor in use, and Dispose unhooks the
 * stored handlers and disposes both editors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Resources;
using System.Windows.Threading;
using System.Xml.Linq;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.DragDrop;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Controls
{
    public partial class ExpressionComboBox : UserControl, IDisposable
    {
        #region Implement Interface IDiposable
        /// <summary>
        /// Property for determine which this control been disposed of already.
        /// </summary>
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// Note: Make sure clean up all event hooking.
        /// </summary>
        public void Dispose()
        {
            // The guard makes a second call do nothing. The first call removes the handlers
            // through the delegate instances kept in fields at construction, then disposes both
            // editors and drops them.
            if (!IsDisposed)
            {
                //Unhook the EventHandler
                if (ExpressionBuilderTextBox != null)
                {
                    ExpressionBuilderTextBox.LostFocus -= 
                        _hideExpressionBuilderTextBoxControlLostFocusHandler;
                    ExpressionBuilderTextBox.KeyUp -=
                        _hideExpressionBuilderTextBoxControlKeyUp;
                    ExpressionBuilderTextBox.Dispose();
                    ExpressionBuilderTextBox = null;
                }
                if (DropDownComboBox != null)
                {
                    DropDownComboBox.Dispose();
                    DropDownComboBox = null;
                }
                // With ValueChangedHandler cleared, TryEnableComboBox no longer raises the change
                // callback after disposal.
                _hideExpressionBuilderTextBoxControlLostFocusHandler = null;
                _hideExpressionBuilderTextBoxControlKeyUp = null;
                ValueChangedHandler = null;
                _isDisposed = true;
            }
        }
        #endregion
        

        /// <summary>
        /// Raised only by DropDownComboBox_TextChanged, which passes on the combo's sender and
        /// event arguments unchanged.
        /// </summary>
        public event EventHandler DropDownTextChanged;
        
        /// <summary>
        /// This dictionary contains the Item collection and its underlying binding data.
        /// Note: Because we depends on the Key to store the relationship, 
        /// the key must ensure its unique, otherwise, exception would raised.
        /// </summary>
        public Dictionary<string, object> Items { get; set; }
        /// <summary>
        /// Holds the last value seen by TryEnableComboBox or loaded by SetValue.
        /// ValueChangedHandler fires only when GetValue returns something different from this
        /// value.
        /// </summary>
        private string oldValue = "";

        /// <summary>
        /// Tracks which editor is meant to be in use: true for the combo, false for the expression
        /// box. It is written by the toggle click, the ComboVisible setter and a drag over the
        /// combo.
        /// </summary>
        private bool _comboVisible = true;

        /// <summary>
        /// When true, TryEnableComboBox may switch back to the combo once the expression box is
        /// empty and items exist. The toggle and SetValue clear it while the user works in the
        /// expression box, so an empty box is not replaced straight away.
        /// </summary>
        public bool CollapseOndragLeave = true;

        #region Constructor
        public ExpressionComboBox()
            : this("system.string")
        {
        }

        /// <summary>
        /// Starts with the expression box collapsed and the toggle hidden, because there is nothing
        /// to toggle to until AddItem adds the first item. Both editors copy this control's size
        /// and alignment as they are at construction.
        /// </summary>
        public ExpressionComboBox(string expressionType)
        {
            InitializeComponent();
            //To provide a dummy storage for KeyValue pair collection.
            this.Items = new Dictionary<string, object>();

            //To ensure during the time no selection avaibilble, 
            //the toggle will be hided
            btnToggle.Visibility = Visibility.Collapsed;

            #region Preprocessing work for comboBox
            DropDownComboBox.TextChanged += DropDownComboBoxTextChanged;
            DropDownComboBox.MinHeight = this.MinHeight;
            DropDownComboBox.Height = this.Height;
            DropDownComboBox.MinWidth = this.MinWidth;
            DropDownComboBox.Width = this.Width;
            DropDownComboBox.VerticalAlignment = this.VerticalAlignment;
            DropDownComboBox.HorizontalAlignment = this.HorizontalAlignment;
            #endregion
            
            #region Preprocessing work for expressionBuilderTextBox
            // The ExpressionType setter passes IsExtendedStringDragDropEnabled to SetParentType as
            // it stands at that moment, which is before EnableExtendedStringDragDrop is called on
            // the next line.
            this.ExpressionType = expressionType;
            ExpressionBuilderTextBox.EnableExtendedStringDragDrop();
            ExpressionBuilderTextBox.MinHeight = this.MinHeight;
            ExpressionBuilderTextBox.Height = this.Height;
            ExpressionBuilderTextBox.MinWidth = this.MinWidth;
            ExpressionBuilderTextBox.Width = this.Width;
            ExpressionBuilderTextBox.VerticalAlignment = this.VerticalAlignment;
            ExpressionBuilderTextBox.HorizontalAlignment = this.HorizontalAlignment;
            // The handlers are kept in fields so Dispose can remove exactly these delegate
            // instances.
            this._hideExpressionBuilderTextBoxControlLostFocusHandler =
                new RoutedEventHandler(this.HideExpressionBuilderTextBoxControlLostFocus);
            ExpressionBuilderTextBox.LostFocus += this._hideExpressionBuilderTextBoxControlLostFocusHandler;
            this._hideExpressionBuilderTextBoxControlKeyUp =
                new KeyEventHandler(this.HideExpressionBuilderTextBoxControlKeyUp);
            ExpressionBuilderTextBox.KeyUp += this._hideExpressionBuilderTextBoxControlKeyUp;
            ExpressionBuilderTextBox.Visibility = Visibility.Collapsed;
            this.btnToggle.ShowExpression = false;
            #endregion
            
        }
        #endregion

        private bool _isDisposed;

        /// <summary>
        /// Runs the same check as focus loss and key-up whenever the mouse leaves.
        /// </summary>
        public void HideExpressionBuilderTextBoxControlMouseLeave(object sender,MouseEventArgs e)
        {
            TryEnableComboBox();
        }

        /// <summary>
        /// Flips between the editors. Leaving the expression box turns auto-collapse back on and
        /// selects the first item if none is selected. Entering it turns auto-collapse off, so
        /// TryEnableComboBox does not switch straight back while the box is still empty.
        /// </summary>
        private void btnToggle_Click(object sender, RoutedEventArgs e)
        {
            if (ExpressionBuilderTextBox.Visibility == Visibility.Visible)                
            {
                CollapseOndragLeave = true;
                _comboVisible = true;
                ExpressionBuilderTextBox.Visibility = Visibility.Collapsed;
                DropDownComboBox.Visibility = Visibility.Visible;
                // Example: with three items and nothing selected, the first item is selected so
                // that GetValue returns its data rather than null.
                if (DropDownComboBox.ItemCount > 0 && DropDownComboBox.SelectedItemData == null )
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

            // ControlToggled is raised after either switch, with the click's routed event
            // arguments.
            if (this.ControlToggled != null)
            {
                this.ControlToggled(this, e);
            }

        }

        /// <summary>
        /// Setting this sets the toggle's ShowExpression and shows exactly one editor. Unlike the
        /// toggle click, it leaves CollapseOndragLeave unchanged and raises no ControlToggled.
        /// </summary>
        public bool ComboVisible
        {
            get {
                return _comboVisible;
            }
            set {
                _comboVisible = value;
                if(value)
                {
                    btnToggle.ShowExpression = false;
                    this.ExpressionBuilderTextBox.Visibility = Visibility.Collapsed;
                    this.DropDownComboBox.Visibility = Visibility.Visible;
                }
                else
                {
                    btnToggle.ShowExpression = true;
                    this.ExpressionBuilderTextBox.Visibility = Visibility.Visible;
                    this.DropDownComboBox.Visibility = Visibility.Collapsed;
                }
            }
        }

        private Visibility _visibility = Visibility.Visible;
        #region ExpressionBuilderTextBox's preprocessor code     
        /// <summary>
        /// This hides the inherited Visibility for callers that use this type. It stores the value
        /// and applies it to both editors at once, so setting Visible shows the combo and the
        /// expression box together. The control's own inherited Visibility is left unchanged.
        /// </summary>
        public Visibility Visibility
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

        /// <summary>
        /// The value is stored on the expression box, and setting it also updates the box's parent
        /// type using its current extended drag-drop flag.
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
                ExpressionBuilderTextBox.SetParentType(value,
                                                       ExpressionBuilderTextBox.IsExtendedStringDragDropEnabled);
            }
        }
        #endregion

        #region Utility method: To help to navigate the disabled/enable of combobox control
        //To avoid us code for multiple-times
        //To facilitate this.ComboboBox visibility changes
        private void TryEnableComboBox()
        {
            // Works in two independent steps. First it switches back to the combo when the
            // expression box is empty, items exist and auto-collapse is on. Then it compares
            // GetValue with oldValue. Because GetValue reads from the visible editor, the switch
            // in the first step can itself change the value that gets reported.
            if (ExpressionBuilderTextBox != null &&
                ExpressionBuilderTextBox.IsEmpty() &&
                DropDownComboBox.ItemCount > 0 && 
                CollapseOndragLeave)
            {
                this.ComboVisible = true;
            }
            if (ValueChangedHandler != null)
            {
                if (oldValue != this.GetValue())
                {
                    // oldValue is updated before the callback runs, so a nested call caused by the
                    // callback finds no change unless the value has moved again.
                    oldValue = this.GetValue();
                    ValueChangedHandler();
                }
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
        #endregion

        #region Type OndragOver methods
        /// <summary>
        /// A callback with no arguments, invoked by TryEnableComboBox on a value change. Being a
        /// plain field, assigning it replaces any earlier callback rather than adding to it.
        /// </summary>
        public delegate void ValueChanged();
        public ValueChanged ValueChangedHandler;

        /// <summary>
        /// Forwards the drag to the given builder only when the pointer lies inside it: X strictly
        /// between 0 and ActualWidth, and Y above 0 and at most ActualHeight.
        /// </summary>
        private IDragDrop ControlDragOver(ExpressionBuilder control, object dragData, MouseEventArgs e)
        {
            IDragDrop result = null;

            Point pos = e.GetPosition(control);
            if (pos.X > 0 &&
                pos.X < control.ActualWidth &&
                pos.Y > 0 &&
                pos.Y <= control.ActualHeight)
            {
                result = control.OnDragOver(dragData, e);
            }
            return result;
        }

        /// <summary>
        /// This method handle the drag event for the drop-down combobox control
        /// </summary>
        /// <param name="dragData"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        private IDragDrop DropDownComboBoxDragOver(object dragData, MouseEventArgs e)
        {
            IDragDrop result = null;
            
            // Dragging over the combo switches to the expression box and forwards the drag there,
            // so a value dragged onto the combo ends up in the expression box. The bounds test
            // excludes the left and top edges but includes the bottom edge: for a 100×20 combo,
            // the point (50, 20) counts and (0, 10) does not.
            Point pos = e.GetPosition(this.DropDownComboBox);
            if (pos.X > 0 &&
                pos.X < this.DropDownComboBox.ActualWidth &&
                pos.Y > 0 &&
                pos.Y <= this.DropDownComboBox.ActualHeight)
            {
                ComboVisible = false;
                result = ExpressionBuilderTextBox.OnDragOver(dragData, e);
            }
            return result;
        }

        /// <summary>
        /// This method handle the drag event for the expression builder textbox control.
        /// </summary>
        /// <param name="dragData"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        private IDragDrop ExpressionBuilderTextBoxDragOver(object dragData, MouseEventArgs e)
        {
            //null means it current area does not support this drop behavior
            IDragDrop result = null;
            
            // Uses the same bounds test as the combo case, but leaves the visible editor as it is.
            Point pos = e.GetPosition(this.ExpressionBuilderTextBox);
            if (pos.X > 0 && 
                pos.X < this.ExpressionBuilderTextBox.ActualWidth && 
                pos.Y > 0 && 
                pos.Y <= this.ExpressionBuilderTextBox.ActualHeight)
            {
                result = ExpressionBuilderTextBox.OnDragOver(dragData, e);
            }
            
            return result;
        }

        #region Add Item logic
        /// <summary>
        /// This method is handling the add item operation to add item a Keyvalue pair data into this control.
        /// Note: This method does row add to the Storage -- meaning, this.Items, and for the drop down combobox control as well.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="data"></param>
        public void AddItem(string key, object data)
        {
            // Dictionary.Add throws on a duplicate key before the combo is changed, so the two
            // lists stay in step. Both editors are shifted 26 to the right to make room for the
            // toggle, which then becomes visible.
            this.Items.Add(key, data);
            this.DropDownComboBox.AddItem(key, data);
            this.ExpressionBuilderTextBox.Margin = new Thickness(26,0,0,0);
            this.DropDownComboBox.Margin = new Thickness(26, 0, 0, 0);
            this.btnToggle.Visibility = Visibility.Visible;
        }
        #endregion
        /// <summary>
        /// Entry point for drag-over. It routes by ComboVisible, keeps the toggle's ShowExpression
        /// matched to the editor in use, and returns null when the pointer is outside that editor.
        /// </summary>
        public IDragDrop ControlDragOver(object dragData, MouseEventArgs e)
        {
            IDragDrop result = null;
            if (this.ComboVisible)
            {
                btnToggle.ShowExpression = false;
                result = this.DropDownComboBoxDragOver(dragData, e);
            }
            else
            {
                btnToggle.ShowExpression = true;
                result = this.ExpressionBuilderTextBoxDragOver(dragData, e);
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Undoes AddItem's layout by hiding the toggle and removing the 26 left margin. It does
        /// not change which editor is visible.
        /// </summary>
        public void ClearItems()
        {
            Items.Clear();
            DropDownComboBox.ClearItems();
            btnToggle.Visibility = Visibility.Collapsed;
            ExpressionBuilderTextBox.Margin = new Thickness(0, 0, 0, 0);
            DropDownComboBox.Margin = new Thickness(0, 0, 0, 0);
        }

        /// <summary>
        /// Counts the combo's list, which AddItem and ClearItems keep the same size as Items.
        /// </summary>
        public int ItemCount
        {
            get { return DropDownComboBox.ItemCount; }
        }

        public void SetValue(string valueToSet)
        {
            // oldValue is set first, and again from the loaded content below, so the
            // TryEnableComboBox call does not report the value being loaded as a user change.
            oldValue = valueToSet;
            // A value is treated as a simple expression when it contains the Expression element
            // with Simple set to True. Such a string is parsed as XML for the builder, and any
            // other string is passed in as plain text.
            bool isSimpleExpression = valueToSet != null ? valueToSet.Contains("<Expression Simple=\"True\"") : false;
            //Means something holded in the simple expression control.
            if (!this.ComboVisible || isSimpleExpression)
            {
                // In the expression path, auto-collapse is turned off so the loaded expression is
                // not swapped for the combo. With no items, the toggle and combo are hidden
                // because there is nothing to switch to.
                this.CollapseOndragLeave = false;
                btnToggle.ShowExpression = true;
                if (DropDownComboBox.ItemCount == 0)
                {
                    this.btnToggle.Visibility = Visibility.Collapsed;
                    this.DropDownComboBox.Visibility = Visibility.Collapsed;
                    this.ExpressionBuilderTextBox.Visibility = Visibility.Visible;
                }
                // A null value leaves the box's content as it is, but oldValue is still re-read
                // from GetValue below.
                if (valueToSet != null)
                {
                    ComboVisible = false;
                    if(isSimpleExpression)
                    {
                        ExpressionBuilderTextBox.SetValue(XElement.Parse(valueToSet));
                    }
                    else
                    {
                        ExpressionBuilderTextBox.SetValue(valueToSet);
                    }
                }
                oldValue = this.GetValue();
                TryEnableComboBox();
            }
            else
            {
                // In the combo path, a value found among the item data is selected; otherwise the
                // first item is selected, so an unknown value is not kept. Example: with items
                // a→"1" and b→"2", SetValue("2") selects b and SetValue("9") selects a.
                btnToggle.ShowExpression = false;
                if (this.Items.ContainsValue(valueToSet))
                {
                    DropDownComboBox.SelectedItemData = valueToSet;
                    DropDownComboBox.Select();
                }
                else
                {
                    if (this.ItemCount > 0)
                    {
                        DropDownComboBox.SelectFirst();
                    }
                }
                
            }
        }
        
        /// <summary>
        /// The item count check keeps the combo from selecting when it has no items.
        /// </summary>
        public void SelectFirst()
        {
            if (this.DropDownComboBox.ItemCount > 0)
                this.DropDownComboBox.SelectFirst();
        }

        /// <summary>
        /// Reads from the combo while it is visible, and otherwise returns the expression box's
        /// XML. The combo path gives null when items exist but nothing is selected, or when the
        /// selected data is not among Items' values; otherwise it returns the selected data's
        /// ToString, so the int 5 becomes "5".
        /// </summary>
        public String GetValue()
        {
            if (this.DropDownComboBox.Visibility == Visibility.Visible)
            {
                if ((ItemCount > 0 && (this.DropDownComboBox.SelectedItemData == null)) ||
                    !this.Items.ContainsValue(DropDownComboBox.SelectedItemData))
                {
                    return null;
                }
                if (this.DropDownComboBox.SelectedItemData == null)
                {
                    return null;
                }
                else
                {
                    return DropDownComboBox.SelectedItemData.ToString();
                }
            }
            else
            {
                return this.ExpressionBuilderTextBox.GetXml();
            }
        }

        /// <summary>
        /// Uses the same combo rule as GetValue, but returns the expression box's plain text
        /// instead of its XML.
        /// </summary>
        public string GetTextValue()
        {
            if (DropDownComboBox.Visibility == Visibility.Visible)
            {
                if ((ItemCount > 0 && (this.DropDownComboBox.SelectedItemData == null)) ||
                    !this.Items.ContainsValue(DropDownComboBox.SelectedItemData))
                {
                    return null;
                }
                if (this.DropDownComboBox.SelectedItemData == null)
                {
                    return null;
                }
                else
                {
                    return DropDownComboBox.SelectedItemData.ToString();
                }
            }
            else
            {
                return this.ExpressionBuilderTextBox.GetText();
            }
        }

        /// <summary>
        /// In the combo path this returns the selected item's shown text rather than its data; in
        /// the expression path it returns the box's plain text.
        /// </summary>
        public string GetDisplayValue()
        {
            if (DropDownComboBox.Visibility == Visibility.Visible)
            {
                if ((ItemCount > 0 && (this.DropDownComboBox.SelectedItemData == null)) ||
                    !this.Items.ContainsValue(DropDownComboBox.SelectedItemData))
                {
                    return null;
                }
                if (this.DropDownComboBox.SelectedItemData == null)
                {
                    return null;
                }
                else
                {
                    return DropDownComboBox.SelectedItemText;
                }
            }
            else
            {
                return this.ExpressionBuilderTextBox.GetText();
            }
        }

        public event RoutedEventHandler ControlToggled;

        public Boolean IsEmpty
        {
            get { return IsEmptyValue(GetValue()); }
        }
        /// <summary>
        /// Null and empty strings count as empty. A simple expression counts as empty when its root
        /// has no child elements, such as an Expression element with Simple set to True and nothing
        /// inside. Any other string counts as not empty. XElement.Parse throws if the marker is
        /// present but the whole string is not well-formed XML.
        /// </summary>
        public static Boolean IsEmptyValue(string stringToCheck)
        {
            if (string.IsNullOrEmpty(stringToCheck))
            {
                return true;
            }
            else
            {
                if ((stringToCheck != null && stringToCheck.Contains("<Expression Simple=\"True\""))
                    && !XElement.Parse(stringToCheck).HasElements)
                {
                    return true;
                }
                return false;

            }
        }

        /// <summary>
        /// For clean up the event-handler that hooked in this object life-cycle
        /// </summary>
        private RoutedEventHandler _hideExpressionBuilderTextBoxControlLostFocusHandler;
        private KeyEventHandler _hideExpressionBuilderTextBoxControlKeyUp;
        /// <summary>
        /// Passes combo text changes on to DropDownTextChanged subscribers. This is separate from
        /// DropDownComboBoxTextChanged, which runs the value check.
        /// </summary>
        private void DropDownComboBox_TextChanged(object sender, System.EventArgs e)
        {
            if (this.DropDownTextChanged != null) 
            {
                DropDownTextChanged(sender, e);
            }
        }
    }
}
