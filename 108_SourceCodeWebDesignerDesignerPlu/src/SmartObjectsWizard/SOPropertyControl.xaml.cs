/*
 * Editor row for one SmartObject property: a name label, a required marker, a value editor and an
 * optional update checkbox. The update argument picks the mode. With null, the row shows a normal
 * editor, and Boolean and DateTime types get a dedicated control that replaces the expression
 * builder in the same grid column. With a value, the row shows the expression builder limited to
 * one dropped data field and ties the update checkbox to whether a field is present.
 * UpdateSelected, HasValue and GetXml each consult whichever editor is visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using C1.Silverlight;
using C1.Silverlight.RichTextBox;
using SourceCode.WebDesigner.DesignerPlugin.General.ExpressionControls;
using SourceCode.WebDesigner.Designer.ObjectModel;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;
using System.Windows.Input;
using Sourcecode.WebDesigner.Designer.DragDrop;
using System.Xml.Linq;

namespace SourceCode.WebDesigner.DesignerPlugin.General.SmartObjectsWizard
{
    public partial class SOPropertyControl : UserControl, IDragDrop, IDisposable
    {
        private string _type;
        private String _name;
        /// <summary>
        /// Expression builder created in code in grid column 2; it is hidden when a type-specific
        /// control takes its place.
        /// </summary>
        private WatermarkExpressionBuilder _value;
        /// <summary>
        /// Data-field mode: set, together with _showUpdate, whenever an update flag is passed, and
        /// restricts drops to data fields.
        /// </summary>
        private bool _allowOnlyDataFields;
        private bool _showUpdate;
        private bool _isRequired;
        /// <summary>
        /// Holds the ExpressionBooleanControl or ExpressionDateTimePickerControl that replaced
        /// _value, otherwise null.
        /// </summary>
        private object _typeControl;

        public SOPropertyControl()
        {
            InitializeComponent();
        }

        public SOPropertyControl(string name, string type, string valueXml, bool required, bool? update)
        {
            _isRequired = required;
            _name = name;
            _type = type;
            _allowOnlyDataFields = update != null;
            _showUpdate = update != null;

            InitializeComponent();

            // The required marker shows only for required properties outside data-field mode.
            if (!required || update != null)
            {
                RequiredIndicator.Visibility = Visibility.Collapsed;
            }

            _value = new WatermarkExpressionBuilder();
            _value.Height = 24;            
            Grid.SetColumn(_value, 2);
            LayoutRoot.Children.Add(_value);
            _value.ExpressionType = type;
            
            PropertyName.Text = name;

            // config for data field only expression
            if (update == null)
            {
                // Without an update flag, the update column collapses to zero width and its 30
                // pixels go to the name column.
                UpdateColumn.Width = new GridLength(0);
                NameColumn.Width = new GridLength(NameColumn.Width.Value + 30);
            }
            else
            {
                // In data-field mode, typing and multiple drops are blocked, so the value can only
                // be a single dropped field.
                _value.DisableUserType();
                _value.DisableMultipleDrop();
                _value.Watermark = SourceCode.WebDesigner.DesignerPlugin.General.Resources.ExpressionDropOnlydataFields;
                PropertyUpdate.IsChecked = update;
            }

            // valueXml is tried as XML first. If parsing or loading throws, the same text is set
            // as a plain value and the controls are built without data. Empty input also builds
            // the controls with no data.
            if (!String.IsNullOrEmpty(valueXml))
            {                
                // attempt load the value
                try
                {
                    XElement exp = XElement.Parse(valueXml);
                    _value.SetValue(exp);
                    LoadApplicableControls(exp);
                }
                catch
                {
                    _value.SetValue(valueXml);
                    LoadApplicableControls(null);
                }
            }
            else
            {
                LoadApplicableControls(null);
            }            
        }

        private void LoadApplicableControls(XElement data)
        {
            // controls only for data fields (which will be target of update)
            if (_allowOnlyDataFields)
            {
                // Data-field mode keeps the expression builder for every type and only watches its
                // text to drive the update checkbox.
                _value.TextChanged += new EventHandler<C1TextChangedEventArgs>(_value_TextChanged);
                return;
            }            

            // controls for everything else
            if (Utilities.IsBoolean(_type))
            {
                // A Boolean type gets a dedicated control with _value's margin, placed in _value's
                // column while _value is collapsed; any stored XML is loaded into it.
                ExpressionBooleanControl ebc = new ExpressionBooleanControl();
                ebc.Margin = new Thickness(_value.Margin.Left, _value.Margin.Top, _value.Margin.Right, _value.Margin.Bottom);
                ebc.HorizontalAlignment = HorizontalAlignment.Stretch;
                ebc.ValueChanged += new RoutedEventHandler(ebc_ValueChanged);
                _typeControl = ebc;
                Grid.SetColumn(ebc, Grid.GetColumn(_value));
                LayoutRoot.Children.Add(ebc);
                _value.Visibility = Visibility.Collapsed;
                if (data != null)
                {
                    ebc.Load(data);
                }
            }
            else if (Utilities.IsDateTime(_type))
            {
                // A DateTime type follows the same pattern with a date picker.
                ExpressionDateTimePickerControl edc = new ExpressionDateTimePickerControl(false);
                edc.Margin = new Thickness(_value.Margin.Left, _value.Margin.Top, _value.Margin.Right, _value.Margin.Bottom);
                edc.HorizontalAlignment = HorizontalAlignment.Stretch;
                edc.DateChangedEvent += new System.EventHandler(edc_DateChangedEvent);
                _typeControl = edc;
                Grid.SetColumn(edc, Grid.GetColumn(_value));
                LayoutRoot.Children.Add(edc);
                _value.Visibility = Visibility.Collapsed;
                if (data != null)
                {
                    edc.Load(data);
                }
            }
            else
            {
                // Any other type keeps the expression builder as its editor.
                _value.ExpressionType = _type;
                _value.TextChanged += new EventHandler<C1TextChangedEventArgs>(_value_TextChanged);
            }
        }

        /// <summary>
        /// Determines if the updated should be marked or not.
        /// When the control is dedicated to set a value from the expression builder
        /// then it should be shown only when it has data
        /// </summary>
        void _value_TextChanged(object sender, C1TextChangedEventArgs e)
        {
            // Example: dropping a field makes the text non-empty and checks the box; clearing it
            // unchecks the box.
            if (_allowOnlyDataFields)
            {
                // data field setter
                if (_value.IsEmpty())
                {
                    PropertyUpdate.IsChecked = false;
                }
                else
                {
                    PropertyUpdate.IsChecked = true;
                }
            }            
        }

        void edc_DateChangedEvent(object sender, System.EventArgs e)
        {
            if (_allowOnlyDataFields)
            {
                // data field setter
                if ((_typeControl as ExpressionDateTimePickerControl).IsValid())
                {
                    PropertyUpdate.IsChecked = true;
                }
                else
                {
                    PropertyUpdate.IsChecked = false;
                }
            }
        }

        void ebc_ValueChanged(object sender, RoutedEventArgs e)
        {
            if (_allowOnlyDataFields)
            {
                // data field setter
                if ((_typeControl as ExpressionBooleanControl).IsValid())
                {
                    PropertyUpdate.IsChecked = true;
                }
                else
                {
                    PropertyUpdate.IsChecked = false;
                }
            }
        }

        public String Name
        {
            get { return _name; }
        }

        #region IDragDrop Members

        private bool _isDisposed = false;

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
        }

        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            // Outside data-field mode any drag is passed on. In data-field mode only a
            // ContextRuleTemplate whose ResolverClass is DataFieldContext is accepted.
            bool isValidDrag = !_allowOnlyDataFields;
            if (!isValidDrag)
            {
                ContextRuleTemplate crt = dragData as ContextRuleTemplate;
                if (crt != null)
                {
                    isValidDrag = crt.ResolverClass == "DataFieldContext";
                }
            }
            
            if (isValidDrag)
            {
                // The drag goes to whichever editor is showing; returning null refuses the drop
                // target.
                if (_value.Visibility != Visibility.Visible)
                {
                    return (_typeControl as IDragDrop).OnDragOver(dragData, e);
                }
                else
                {
                    return _value.OnDragOver(dragData, e);
                }
                
            }

            return null;
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {
        }

        #endregion

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }
            _isDisposed = true;

            // Removing the handler with a new delegate instance works because delegates compare
            // equal by target and method.
            _value.TextChanged -= new EventHandler<C1TextChangedEventArgs>(_value_TextChanged);
            _value.Dispose();

            // Whichever Boolean or date control was created has its handler removed and is
            // disposed.
            if (_typeControl != null)
            {
                ExpressionBooleanControl ebc = _typeControl as ExpressionBooleanControl;
                if (ebc != null)
                {
                    ebc.ValueChanged -= new RoutedEventHandler(ebc_ValueChanged);
                    ebc.Dispose();
                }
                else
                {
                    ExpressionDateTimePickerControl edc = _typeControl as ExpressionDateTimePickerControl;
                    if (edc != null)
                    {
                        edc.DateChangedEvent -= new System.EventHandler(edc_DateChangedEvent);
                        edc.Dispose();
                    }
                }                
                _typeControl = null;
            }
        }

        internal bool UpdateSelected
        {
            get
            {
                // Without the update checkbox, every property counts as selected for update.
                return _showUpdate ? PropertyUpdate.IsChecked.Value : true;
            }
        }

        internal bool IsRequired
        {
            get
            {
                return _isRequired;
            }
        }

        internal bool HasValue
        {
            get
            {
                // A collapsed _value means a type control is the editor, so its IsValid decides;
                // otherwise any text in the builder counts as a value.
                if (_value.Visibility == Visibility.Collapsed)
                {
                    // it is custom type control
                    if (_typeControl is ExpressionBooleanControl)
                    {
                        return (_typeControl as ExpressionBooleanControl).IsValid();
                    }
                    else if (_typeControl is ExpressionDateTimePickerControl)
                    {
                        return (_typeControl as ExpressionDateTimePickerControl).IsValid();
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    return !_value.IsEmpty();
                }
            }
        }

        internal string GetXml()
        {
            // Returns the visible editor's XML, or an empty string if no editor applies.
            if (_value.Visibility == Visibility.Visible)
            {
                return _value.GetXml();
            }
            else if (_typeControl is ExpressionBooleanControl)
            {
                return (_typeControl as ExpressionBooleanControl).GetXml();
            }
            else if (_typeControl is ExpressionDateTimePickerControl)
            {
                return (_typeControl as ExpressionDateTimePickerControl).GetXml();
            }
            return String.Empty;
        }


    }
}
