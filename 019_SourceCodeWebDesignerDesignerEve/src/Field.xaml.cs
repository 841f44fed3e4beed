/*
 * A WPF control that shows one named field with a Selected checkbox and an editor picked from the
 * field's type: a date picker for System.DateTime, a yes/no control for System.Boolean, and an
 * expression builder for every other type. The constructor stores the starting value and then
 * builds the editor in slot 0 of controlPlaceHolder. Date and boolean fields can switch to an
 * expression builder held in slot 1, either through the toggle button or when a drag is accepted
 * over the editor. FieldValue reads back from whichever slot is visible, and the event handlers
 * keep Selected in step with whether the editor holds a value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Sourcecode.WebDesigner.Designer.DragDrop;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;
using System.Xml.Linq;

namespace SourceCode.WebDesigner.Designer.Events.Controls
{
    public partial class Field : UserControl, IDragDrop, IDisposable
    {
        /// <summary>
        /// Stays empty until a non-empty pattern is assigned, because the setter ignores null or
        /// empty input.
        /// </summary>
        protected string _regularExpression = string.Empty;
        protected string _invalidChars = string.Empty;
        /// <summary>
        /// Set to true by the InvalidChars setter. Nothing in this class sets it back to false.
        /// </summary>
        public bool ValidateInvalidChars = false;

        /// <summary>
        /// InitializeComponent must run first, because FieldDisplayName writes to lblName and
        /// addRequiredControl fills controlPlaceHolder. FieldType and _value must both be set
        /// before addRequiredControl, which reads them to choose and prefill the editor.
        /// </summary>
        public Field(string Name, string Value, string Type, string DisplayName)
        {
            InitializeComponent();
            FieldName = Name;
            FieldType = Type;
            FieldValue = Value;
            _value = Value;
            FieldDisplayName = DisplayName;
            addRequiredControl();
        }

        public string FieldType { get; set; }
        public string FieldName { get; set; }
        /// <summary>
        /// Null or empty assignments are ignored. Once a pattern is set it cannot be cleared
        /// through this property, and ValidateRegularExpression stays true.
        /// </summary>
        public string RegularExpression
        {
            get { return _regularExpression; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    _regularExpression = value;
                    ValidateRegularExpression = true;
                }
            }
        }
        public string InvalidChars
        {
            // The stored characters may arrive escaped as &lt; and &gt;. They are unescaped on
            // every read, and the stored text is left as given.
            get { return _invalidChars.Replace("&lt;", "<").Replace("&gt;", ">"); }
            // Like RegularExpression, an empty value is ignored, so a later empty assignment
            // leaves the earlier characters and the flag in place.
            set 
            { 
                if(!string.IsNullOrEmpty(value))
                {
                    _invalidChars = value;
                    ValidateInvalidChars = true;
                }
            }
        }
        public bool ValidateRegularExpression { get; set; }
        /// <summary>
        /// Has no backing field. The text lives only in the lblName label.
        /// </summary>
        public string FieldDisplayName
        {
            get
            {
                return lblName.Text;
            }
            set { lblName.Text = value; }
        }

        //this is used to indicate that an expression mode is in effect.
        private bool CheckBoxState = false;

        /// <summary>
        /// Reads IsChecked.Value, so this expects the checkbox never to be in its null
        /// (indeterminate) state.
        /// </summary>
        public bool IsSelected
        {
            get { return Selected.IsChecked.Value;  }
        }
        private string _value = string.Empty;
        
        /// <summary>
        /// The getter reads the editors every time. The setter only stores _value, which
        /// addRequiredControl consumes during construction, so a later assignment does not change
        /// what the getter returns.
        /// </summary>
        public string FieldValue
        {
            get
            {
                // For date and boolean fields, slot 0 is the plain editor and slot 1, when
                // present, is the expression builder. Whichever is visible supplies the value,
                // either as text or as the builder's XML.
                if (controlPlaceHolder.Children[0] is DateTimePickerControl)
                {
                    if (((DateTimePickerControl)controlPlaceHolder.Children[0]).Visibility == Visibility.Visible)
                        return ((DateTimePickerControl)controlPlaceHolder.Children[0]).SelectedDate.ToString();
                    else
                        return ((WatermarkExpressionBuilder)controlPlaceHolder.Children[1]).GetXml();
                }
                if (controlPlaceHolder.Children[0] is YesNoControl)
                {
                    if (((YesNoControl)controlPlaceHolder.Children[0]).Visibility == Visibility.Visible)
                        return ((YesNoControl)controlPlaceHolder.Children[0]).Value;
                    else
                        return ((WatermarkExpressionBuilder)controlPlaceHolder.Children[1]).GetXml();
                }
                    
                // Covers the default case, where the builder is the only child. Any other child
                // type yields an empty string.
                if (controlPlaceHolder.Children[0] is WatermarkExpressionBuilder)
                    return ((WatermarkExpressionBuilder)controlPlaceHolder.Children[0]).GetXml();
                else
                    return "";

            }
            set { _value = value; }
        }

        /// <summary>
        /// HideEdit_DateChanged ignores the first date change it receives and then sets this to
        /// false.
        /// </summary>
        private bool firstLoad = true;
        /// <summary>
        /// While false, the expression builder was opened with the toggle button, and
        /// HideExpresionControlLostFocus will not fold it back when it loses focus empty.
        /// </summary>
        private bool CollapseOndragLeave = true;

        /// <summary>
        /// Builds the editor for FieldType from _value. Date and boolean fields get their plain
        /// editor in slot 0 and, only when _value is an expression, a visible builder in slot 1.
        /// Every other type gets a single builder with no toggle.
        /// </summary>
        private void addRequiredControl()
        {
            bool HasExpression = false;
            // A value counts as an expression only if it contains this marker. For example, a
            // boolean value of "True" goes to the yes/no control, while XML starting with
            // <Expression Simple="True" goes to the builder.
            if (!string.IsNullOrEmpty(_value) && _value.Contains("<Expression Simple=\"True\""))
            {
                HasExpression = true;
            }
            switch (FieldType)
            {
                case "System.DateTime":
                    // The picker starts at the current time, but Selected stays unchecked unless a
                    // plain stored value is loaded below.
                    DateTimePickerControl newDateCtrl = new DateTimePickerControl(false);
                    newDateCtrl.datePicker.SelectedDateChanged += HideEdit_DateChanged;
                    newDateCtrl.KeyDown += HideEdit_DateKeyDown;
                    newDateCtrl.SelectedDate = DateTime.Now;
                    newDateCtrl.TabIndex = 3;
                    if(!HasExpression && !string.IsNullOrEmpty(_value))
                    {
                        // Convert.ToDateTime throws if the stored text is not a recognisable date.
                        newDateCtrl.SelectedDate = Convert.ToDateTime(_value);
                        Selected.IsChecked = true;
                    }

                    // Clearing first guarantees the picker is slot 0 and any builder added next is
                    // slot 1. FieldValue, OnDragOver and the toggle all index the children by that
                    // order.
                    controlPlaceHolder.Children.Clear();
                    controlPlaceHolder.Children.Add(newDateCtrl);
                    if (HasExpression)
                    {
                        WatermarkExpressionBuilder watermarkWZ = new WatermarkExpressionBuilder();
                        watermarkWZ.LostFocus += new RoutedEventHandler(HideExpresionControlLostFocus);
                        watermarkWZ.KeyUp += new KeyEventHandler(HideExpresionControlKeyUp);
                        watermarkWZ.TabIndex = 3;

                        // Column 4 is widened to fit the builder.
                        LayoutRoot.ColumnDefinitions[4].MaxWidth = 257;
                        watermarkWZ.EnableSimpleExpressions();

                        watermarkWZ.MinHeight = 24;
                        watermarkWZ.VerticalAlignment = VerticalAlignment.Stretch;
                        watermarkWZ.ExpressionType = "system.datetime";
                        watermarkWZ.SetParentType("system.datetime", false);

                        if (!string.IsNullOrEmpty(_value))
                        {
                            // XElement.Parse throws if the value contains the marker but is not
                            // well-formed XML.
                            watermarkWZ.SetValue(XElement.Parse(_value));
                            Selected.IsChecked = true;
                        }
                        controlPlaceHolder.Children.Add(watermarkWZ);
                        // With a stored expression, the builder is shown and the picker hidden,
                        // and btnToggle is set to the expression state to match.
                        controlPlaceHolder.Children[0].Visibility = Visibility.Collapsed;
                        controlPlaceHolder.Children[1].Visibility = Visibility.Visible;
                        btnToggle.ShowExpression = true;

                    }
                    else
                    {
                        btnToggle.ShowExpression = false;
                    }
                    break;
                case "System.Boolean":
                    // Name here is this control's own Name property, not the field name passed to
                    // the constructor.
                    YesNoControl newBoolCtrl = new YesNoControl(Name);
                    newBoolCtrl.TabIndex = 3;

                    if (!HasExpression && !string.IsNullOrEmpty(_value))
                    {
                        newBoolCtrl.Value = _value;
                        Selected.IsChecked = true;
                    }
                    
                    // Subscribed after the initial Value is assigned, so loading a stored value
                    // cannot reach HideEdit_CheckboxCheckedChanged.
                    newBoolCtrl.ValueChanged += HideEdit_CheckboxCheckedChanged;

                    controlPlaceHolder.Children.Clear();
                    controlPlaceHolder.Children.Add(newBoolCtrl);
                    if (HasExpression)
                    {
                        WatermarkExpressionBuilder watermarkWZ = new WatermarkExpressionBuilder();
                        watermarkWZ.LostFocus += new RoutedEventHandler(HideExpresionControlLostFocus);
                        watermarkWZ.KeyUp += new KeyEventHandler(HideExpresionControlKeyUp);
                        newBoolCtrl.TabIndex = 3;

                        LayoutRoot.ColumnDefinitions[4].MaxWidth = 257;
                        watermarkWZ.EnableSimpleExpressions();

                        watermarkWZ.MinHeight = 24;
                        watermarkWZ.VerticalAlignment = VerticalAlignment.Stretch;
                        watermarkWZ.ExpressionType = "system.boolean";
                        watermarkWZ.SetParentType("system.boolean", false);

                        if (!string.IsNullOrEmpty(_value))
                        {
                            watermarkWZ.SetValue(XElement.Parse(_value));
                            Selected.IsChecked = true;
                        }

                        controlPlaceHolder.Children.Add(watermarkWZ);
                        controlPlaceHolder.Children[0].Visibility = Visibility.Collapsed;
                        controlPlaceHolder.Children[1].Visibility = Visibility.Visible;
                        btnToggle.ShowExpression = true;
                    }
                    else
                    {
                        btnToggle.ShowExpression = false;
                    }
                    break;
                // Types other than DateTime and Boolean have no plain editor, so the builder is
                // the only child and is always visible.
                default:
                    WatermarkExpressionBuilder newExpresion = new WatermarkExpressionBuilder();
                    newExpresion.EnableSimpleExpressions();
                    newExpresion.TabIndex = 3;

                    newExpresion.MinHeight = 24;
                    newExpresion.VerticalAlignment = VerticalAlignment.Stretch;

                    // Here any non-empty value is parsed as XML, with or without the expression
                    // marker.
                    if (!string.IsNullOrEmpty(_value))
                    {
                        newExpresion.SetValue(XElement.Parse(_value));
                        Selected.IsChecked = true;
                    }
                    // Only Decimal, Int64 and String get a type set on the builder. Any other type
                    // keeps the builder's defaults.
                    if (FieldType == "System.Decimal")
                    {
                       newExpresion.ExpressionType = "System.Decimal";
                       newExpresion.SetParentType("system.decimal", false);
                    }
                    else if (FieldType == "System.Int64")
                    {
                       newExpresion.ExpressionType = "system.int64";
                       newExpresion.SetParentType("system.int64", false);
                    }
                    else if (FieldType == "System.String")
                    {
                       newExpresion.ExpressionType = "system.string";
                       newExpresion.EnableExtendedStringDragDrop(); 
                    }   
                    newExpresion.KeyUp += new KeyEventHandler(HideEdit_KeyUp);
                    newExpresion.LostFocus += HideEdit_RouteEvent;
                    newExpresion.MouseLeave += HideEdit_RouteEvent;
                    // Records the checkbox state when the pointer enters, so that
                    // HideEdit_RouteEvent on mouse leave or lost focus does not uncheck a field
                    // the user had checked.
                    newExpresion.MouseEnter += SetCheckBoxState;
                    controlPlaceHolder.Children.Clear();
                    controlPlaceHolder.Children.Add(newExpresion);
                    btnToggle.ShowExpression = true;
                    // Column 3 is shrunk to zero and the toggle is hidden, because this field has
                    // no other editor to switch to.
                    LayoutRoot.ColumnDefinitions[3].MaxWidth = 0;
                    btnToggle.Visibility = Visibility.Collapsed;
                    break;
            }
           
        }
        /// <summary>
        /// A null IsChecked is stored as false.
        /// </summary>
        public void SetCheckBoxState(object sender, MouseEventArgs e)
        {
            if (Selected.IsChecked == true)
                CheckBoxState = true;
            else
                CheckBoxState = false;
        }
        /// <summary>
        /// A yes/no control has no empty state, so any change of its value marks the field as
        /// selected.
        /// </summary>
        public void HideEdit_CheckboxCheckedChanged(object sender, RoutedEventArgs e)
        {
            if (controlPlaceHolder.Children[0] is YesNoControl)
            {
                Selected.IsChecked = true;
                CheckBoxState = true;
            }
        }
        public void HideEdit_KeyUp(object sender, KeyEventArgs e)
        {
            //the selected checkbox state is not important if the tab key is pressed.
            if (e.Key != Key.Tab)
            {
                //set the checkbox states
                if (controlPlaceHolder.Children[0] is WatermarkExpressionBuilder)
                {
                    // Clearing the builder unchecks Selected, and typing anything into it checks
                    // Selected.
                    if (((WatermarkExpressionBuilder)controlPlaceHolder.Children[0]).IsEmpty())
                        Selected.IsChecked = false;
                    else
                        Selected.IsChecked = true;
                }
            }
        }
        /// <summary>
        /// Used for both LostFocus and MouseLeave. An empty builder unchecks Selected only if the
        /// checkbox was not already checked when the pointer entered, according to CheckBoxState.
        /// </summary>
        public void HideEdit_RouteEvent(object sender, RoutedEventArgs e)
        {
            if (controlPlaceHolder.Children[0] is WatermarkExpressionBuilder
                && ((WatermarkExpressionBuilder)controlPlaceHolder.Children[0]).IsEmpty() && !CheckBoxState)
            {
                Selected.IsChecked = false;
            }
        }
        #region IDragDrop Members

        /// <summary>
        /// Returns false even after Dispose has run.
        /// </summary>
        public bool IsDisposed
        {
            get { return false; }
        }

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {}

        /// <summary>
        /// Checks the children in order and returns the first target that accepts the drag. A
        /// builder that accepts simply marks the field selected. A yes/no or date editor that
        /// accepts switches the field into expression mode instead: it hides slot 0, creates the
        /// slot 1 builder if missing, shows it, and returns the builder's own drag result so the
        /// drop lands there.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            IDragDrop result = null;
            foreach (Object itm in controlPlaceHolder.Children)
            {
                if (itm is WatermarkExpressionBuilder)
                {
                    result = ((WatermarkExpressionBuilder)itm).OnDragOver(dragData, e);
                    if (result != null)
                    {
                        Selected.IsChecked = true;
                        return result;
                    }
                }
                if (itm is YesNoControl)
                {
                    result = ((YesNoControl)itm).OnDragOver(dragData, e);
                    if (result != null)

                    {
                        Selected.IsChecked = true;
                        controlPlaceHolder.Children[0].Visibility = Visibility.Collapsed;
                        btnToggle.ShowExpression = true;
                        LayoutRoot.ColumnDefinitions[4].MaxWidth = 257;
                        WatermarkExpressionBuilder watermarkWZ = null;
                        // The builder is created only on the first accepted drag. Later drags
                        // reuse the existing slot 1, and for booleans they keep whatever type it
                        // already has.
                        if (controlPlaceHolder.Children.Count == 1)
                        {
                             watermarkWZ = new WatermarkExpressionBuilder();
                            watermarkWZ.ExpressionType = "System.String";
                            watermarkWZ.EnableSimpleExpressions();
                            watermarkWZ.MinHeight = 24;
                            watermarkWZ.VerticalAlignment = VerticalAlignment.Stretch; 
                            watermarkWZ.LostFocus += new RoutedEventHandler(HideExpresionControlLostFocus);
                            watermarkWZ.KeyUp += new KeyEventHandler(HideExpresionControlKeyUp);
                            controlPlaceHolder.Children.Add(watermarkWZ);
                        }
                        controlPlaceHolder.Children[1].Visibility = Visibility.Visible;
                        return ((WatermarkExpressionBuilder)controlPlaceHolder.Children[1]).OnDragOver(dragData, e);
                    }
                }
                if (itm is DateTimePickerControl)
                {
                    result = ((DateTimePickerControl)itm).OnDragOver(dragData, e);
                    if (result != null)
                    {
                        Selected.IsChecked = true;
                        controlPlaceHolder.Children[0].Visibility = Visibility.Collapsed;
                        btnToggle.ShowExpression = true;
                        LayoutRoot.ColumnDefinitions[4].MaxWidth = 257;
                        WatermarkExpressionBuilder watermarkWZ = null;
                        if (controlPlaceHolder.Children.Count == 1)
                        {
                            watermarkWZ = new WatermarkExpressionBuilder();
                            watermarkWZ.EnableSimpleExpressions();
                            watermarkWZ.MinHeight = 24;
                            watermarkWZ.VerticalAlignment = VerticalAlignment.Stretch; 
                            watermarkWZ.LostFocus += new RoutedEventHandler(HideExpresionControlLostFocus);
                            watermarkWZ.KeyUp += new KeyEventHandler(HideExpresionControlKeyUp);

                            controlPlaceHolder.Children.Add(watermarkWZ);
                        }
                        else
                        {
                            watermarkWZ = ((WatermarkExpressionBuilder)controlPlaceHolder.Children[1]);
                        }
                        // Unlike the boolean branch, the date type is applied whether the builder
                        // was just created or already existed.
                        watermarkWZ.ExpressionType = "System.DateTime";
                        watermarkWZ.SetParentType("System.DateTime", false);
                        controlPlaceHolder.Children[1].Visibility = Visibility.Visible;
                        return ((WatermarkExpressionBuilder)controlPlaceHolder.Children[1]).OnDragOver(dragData, e);
                    }

                }
            }
            // Null tells the caller that no editor in this field accepts the drag.
            return null;

        }

        public void OnDrop(object dragData, MouseEventArgs e)
        { }
        public void HideExpresionControlKeyUp(object sender, KeyEventArgs e)
        {
            
        }
        /// <summary>
        /// Subscribed only on builders placed in slot 1 of date and boolean fields. When the
        /// builder loses focus while empty and was not opened with the toggle, the field reverts to
        /// its plain editor and is unchecked.
        /// </summary>
        public void HideExpresionControlLostFocus(object sender, RoutedEventArgs e)
        {
            //we have to hide the control because its epmty
            if (((WatermarkExpressionBuilder)controlPlaceHolder.Children[1]).IsEmpty() && CollapseOndragLeave)
            {
                 Selected.IsChecked = false;

                 btnToggle.ShowExpression = false;
                     controlPlaceHolder.Children[0].Visibility = Visibility.Visible;
                 controlPlaceHolder.Children[1].Visibility = Visibility.Collapsed;
            }
        }
    


        #endregion


        /// <summary>
        /// Any key pressed in the date control rechecks Selected from whether the picker currently
        /// holds a date. An empty picker clears both Selected and CheckBoxState.
        /// </summary>
        public void HideEdit_DateKeyDown(object sender, KeyEventArgs e)
        {
           
           if (((DateTimePickerControl)controlPlaceHolder.Children[0]).datePicker.SelectedDate != null)
            {
                CheckBoxState = true;
                Selected.IsChecked = true;
            }
           else
            {
                CheckBoxState = false;
                Selected.IsChecked = false;
            }
        }
        /// <summary>
        /// The first change is skipped and only flips firstLoad. After that, a picked date checks
        /// Selected and a cleared date unchecks it.
        /// </summary>
        public void HideEdit_DateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (firstLoad == true)
            {
                firstLoad = false;
                return;
            }      
            if (controlPlaceHolder.Children[0] is DateTimePickerControl )
            {
                if(((DateTimePickerControl)controlPlaceHolder.Children[0]).datePicker.SelectedDate!= null)
                {
                    Selected.IsChecked = true;
                    CheckBoxState = true;
                }
                else
                {
                    CheckBoxState = false;
                    Selected.IsChecked = false;
                }
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Each child in the placeholder gets its handlers removed according to its type and is
        /// then disposed.
        /// </summary>
        public void Dispose()
        {
            //clean up all the event handlers
            
                for (int i = 0; i < controlPlaceHolder.Children.Count; i++)
                {
                    if (controlPlaceHolder.Children[i] is DateTimePickerControl)
                    {
                        DateTimePickerControl dt = (DateTimePickerControl)controlPlaceHolder.Children[i];
                        dt.datePicker.SelectedDateChanged -= HideEdit_DateChanged;
                        dt.datePicker.KeyDown -= HideEdit_DateKeyDown;
                        dt.Dispose();
                    }
                    else if (controlPlaceHolder.Children[i] is YesNoControl)
                    {
                        ((YesNoControl)controlPlaceHolder.Children[i]).ValueChanged -= HideEdit_CheckboxCheckedChanged;
                        ((YesNoControl)controlPlaceHolder.Children[i]).Dispose();
                    }
                    else if (controlPlaceHolder.Children[i] is WatermarkExpressionBuilder)
                    {
                        ((WatermarkExpressionBuilder)controlPlaceHolder.Children[i]).LostFocus -= HideExpresionControlLostFocus;
                        ((WatermarkExpressionBuilder)controlPlaceHolder.Children[i]).KeyUp -= HideExpresionControlKeyUp;
                        ((WatermarkExpressionBuilder)controlPlaceHolder.Children[i]).Dispose();
             }
                }
           
            // After this the placeholder is empty, so the slot-based members such as FieldValue
            // have no editor to read.
            controlPlaceHolder.Children.Clear();
        }

        #endregion

        /// <summary>
        /// Always marks the field selected. On the first click it creates a slot 1 builder typed
        /// System.String, then swaps which slot is visible. For example, clicking while the date
        /// picker shows hides the picker, shows the builder and sets CollapseOndragLeave to false;
        /// clicking again restores the picker and sets it back to true.
        /// </summary>
        private void btnToggle_Click(object sender, RoutedEventArgs e)
        {
            Selected.IsChecked = true;
            if (controlPlaceHolder.Children.Count == 1)
            {
                LayoutRoot.ColumnDefinitions[4].MaxWidth = 257;
                WatermarkExpressionBuilder watermarkWZ = new WatermarkExpressionBuilder();
                watermarkWZ.ExpressionType = "System.String";
                watermarkWZ.EnableSimpleExpressions();
                watermarkWZ.MinHeight = 24;
                watermarkWZ.VerticalAlignment = VerticalAlignment.Stretch;
                watermarkWZ.LostFocus += new RoutedEventHandler(HideExpresionControlLostFocus);
                watermarkWZ.KeyUp += new KeyEventHandler(HideExpresionControlKeyUp);
                controlPlaceHolder.Children.Add(watermarkWZ);
            }
            if (controlPlaceHolder.Children[0].Visibility == Visibility.Visible)
            {
                CollapseOndragLeave = false;
                controlPlaceHolder.Children[0].Visibility = Visibility.Collapsed;
                controlPlaceHolder.Children[1].Visibility = Visibility.Visible;
            }
            else
            {
                CollapseOndragLeave = true;
                controlPlaceHolder.Children[0].Visibility = Visibility.Visible;
                controlPlaceHolder.Children[1].Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Tab on the checkbox moves focus to the toggle, but only when the toggle is visible,
        /// which is only for date and boolean fields.
        /// </summary>
        private void Selected_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab && btnToggle.Visibility==Visibility.Visible)
            {
                btnToggle.Focus();
            }
        }
        
    }
}
