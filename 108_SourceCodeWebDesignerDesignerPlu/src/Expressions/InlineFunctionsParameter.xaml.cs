/*
 * Presents one inline-function parameter as a grid row showing its name, friendly type name,
 * description tooltip and a required marker, with an editor for its value. The value is edited in
 * an ExpressionBuilder unless the type is System.Boolean or System.DateTime, in which case a
 * dedicated control takes the builder's column and the builder is collapsed. Changes in those
 * controls, and plugin clicks and closes in the builder, are reported to the owning
 * InlineFunctions. Whether the builder is visible decides which editor answers for XML, text,
 * validation and drag-over, and GetXml writes a <Parameter> fragment in the shape the XElement
 * constructor reads back.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer.DragDrop;
using C1.Silverlight.RichTextBox;
using SourceCode.WebDesigner.DesignerPlugin.General.ExpressionControls;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Expressions
{
    public class InlineFunctionsParameter : UserControl, IDragDrop, IDisposable
    {
        private string _name;
        private string _type;
        private string _description;
        private bool _isOptional;

        private InlineFunctions _parent;
        /// <summary>
        /// Holds the ExpressionBooleanControl or ExpressionDateTimePickerControl created by
        /// LoadApplicableControls; it stays null for every other parameter type.
        /// </summary>
        private Object _typeControl;

        bool _isDisposed;

        /// <summary>
        /// Filled by InitializeComponent from the named elements of the loaded XAML, so they are
        /// null until it has run.
        /// </summary>
        internal System.Windows.Controls.Grid LayoutRoot;
        internal System.Windows.Controls.TextBlock ParamName;
        internal System.Windows.Controls.TextBlock Type;
        internal System.Windows.Shapes.Rectangle NotOptional;
        internal ExpressionBuilder Value;
        private bool _contentLoaded;
        
        /// <summary>
        /// Rebuilds a saved parameter: Name, Type, Description, Optional and Value must each occur
        /// exactly once among the element's children, because Single throws otherwise, and Optional
        /// must parse as True or False.
        /// </summary>
        public InlineFunctionsParameter(InlineFunctions parent, XElement element)
        {
            _parent = parent;

            _name = element.Elements().Single(tmp => tmp.Name == "Name").Value;
            _type = element.Elements().Single(tmp => tmp.Name == "Type").Value;
            _description = element.Elements().Single(tmp => tmp.Name == "Description").Value;
            _isOptional = Boolean.Parse(element.Elements().Single(tmp => tmp.Name == "Optional").Value);

            InitializeComponent();
            ParamName.Text = _name;
            Type.Text = Utilities.GetComplexFriendlyTypeName(_type);
            ToolTipService.SetToolTip(ParamName, _description);

            // Optional parameters hide the required marker and drop the builder's margin; this
            // must happen before LoadApplicableControls, which copies the builder's margin into
            // any boolean or date control.
            if (_isOptional)
            {
                NotOptional.Visibility = System.Windows.Visibility.Collapsed;
                Value.Margin = new Thickness(0.0D);
            }

            Value.EnableSimpleExpressions();

            // The first child element of <Value>, if any, is the saved expression; an empty
            // <Value> passes null to the builder.
            Value.SetValue(element.Elements().Single(tmp => tmp.Name == "Value").Elements().Count() > 0 ? element.Elements().Single(tmp => tmp.Name == "Value").Elements().First() : null);

            Value.EnableExtendedStringDragDrop();
            // NaN is the Auto width in Silverlight layout, so the builder sizes from its grid slot
            // rather than a fixed width.
            Value.Width = Double.NaN;

            Value.PluginClicked += new EventHandler(Value_PluginClicked);
            Value.PluginClosed += new EventHandler(Value_PluginClosed);

            // Runs last so a replacement control copies the final margin, and gets the element so
            // a saved boolean or date can be reloaded into it.
            LoadApplicableControls(element);
        }

        void Value_PluginClosed(object sender, EventArgs e)
        {
            _parent.OnPluginClosed(this);
        }

        void Value_PluginClicked(object sender, EventArgs e)
        {
            _parent.OnPluginClicked(this);
        }

        /// <summary>
        /// Creates a fresh parameter from its metadata alone; no value is loaded and the builder
        /// keeps the width from its XAML.
        /// </summary>
        public InlineFunctionsParameter(InlineFunctions parent, string parameterName, string parameterType, string parameterDescription, Boolean isOptional)
        {
            _parent = parent;

            _name = parameterName;
            _type = parameterType;
            _description = parameterDescription;
            _isOptional = isOptional;

            InitializeComponent();
            ParamName.Text = parameterName;
            Type.Text = Utilities.GetComplexFriendlyTypeName(parameterType);
            ToolTipService.SetToolTip(ParamName, parameterDescription);

            if (isOptional)
            {
                NotOptional.Visibility = System.Windows.Visibility.Collapsed;
                Value.Margin = new Thickness(0.0D);
            }


            Value.EnableSimpleExpressions();
            Value.EnableExtendedStringDragDrop();

            Value.PluginClicked += new EventHandler(Value_PluginClicked);
            Value.PluginClosed += new EventHandler(Value_PluginClosed);

            LoadApplicableControls(null);
        }


        /// <summary>
        /// Chooses the editor by a case-insensitive match on _type, so "System.Boolean" and
        /// "SYSTEM.BOOLEAN" both select the boolean control. A chosen control takes the builder's
        /// margin and grid column, is added to LayoutRoot, and the builder is collapsed, which is
        /// the signal the other methods test to find the active editor. For any other type the
        /// builder keeps the type itself as its ExpressionType.
        /// </summary>
        private void LoadApplicableControls(XElement data)
        {
            ExpressionBooleanControl ebc;
            ExpressionDateTimePickerControl edc;


            if (_type.ToLower().Equals("system.boolean"))
            {
                ebc = new ExpressionBooleanControl() { Margin = new Thickness(Value.Margin.Left, Value.Margin.Top, Value.Margin.Right, Value.Margin.Bottom), HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch };
                ebc.ValueChanged += new RoutedEventHandler(ebc_ValueChanged);
                _typeControl = ebc;

                Grid.SetColumn(ebc, Grid.GetColumn(Value));
                LayoutRoot.Children.Add(ebc);

                Value.Visibility = System.Windows.Visibility.Collapsed;

                // Loads the first child of <Value> as in the constructor; data is null when the
                // row is built from plain metadata, and the control then keeps its own default.
                if (data != null)
                    ebc.Load(data.Elements().Single(tmp => tmp.Name == "Value").Elements().Count() > 0 ? data.Elements().Single(tmp => tmp.Name == "Value").Elements().First() : null);

                // Reports to the parent straight away so it sees the control's initial value even
                // before any user edit.
                _parent.OnValueChanged(this);
            }
            else if (_type.ToLower().Equals("system.datetime"))
            {
                edc = new ExpressionDateTimePickerControl(false) { Margin = new Thickness(Value.Margin.Left, Value.Margin.Top, Value.Margin.Right, Value.Margin.Bottom), HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch };
                edc.DateChangedEvent += new EventHandler(edc_DateChangedEvent);
                _typeControl = edc;

                Grid.SetColumn(edc, Grid.GetColumn(Value));
                LayoutRoot.Children.Add(edc);
                Value.Visibility = System.Windows.Visibility.Collapsed;

                if (data != null)
                    edc.Load(data.Elements().Single(tmp => tmp.Name == "Value").Elements().Count() > 0 ? data.Elements().Single(tmp => tmp.Name == "Value").Elements().First() : null);

                _parent.OnValueChanged(this);
            }
            else
            {
                Value.ExpressionType = _type;
            }
        }

        void edc_DateChangedEvent(object sender, EventArgs e)
        {
            _parent.OnValueChanged(this);
        }

        void ebc_ValueChanged(object sender, RoutedEventArgs e)
        {
            _parent.OnValueChanged(this);
        }

        #region IDragDrop Members

        /// <summary>
        /// When a dragged ContextRuleTemplate's ExtraData has "Split" (any case) before its first
        /// '|' and the builder expects an Int32, Int64 or Decimal array, the builder's
        /// TransverseDropValidation is switched on. The drag is then handed to whichever editor is
        /// visible, with the type control used as IDragDrop.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            if (dragData != null && dragData is ContextRuleTemplate)
            {
                ContextRuleTemplate template = (ContextRuleTemplate)dragData;

                if (template.ExtraData != null)
                {
                    if (template.ExtraData.Split('|')[0].Equals("Split", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // LastIndexOf > -1 works as a substring test, so "System.Int32[]" matches
                        // as well as "Int32[]".
                        if (Value.ExpressionType.LastIndexOf("Int32[]") > -1 || Value.ExpressionType.LastIndexOf("Int64[]") > -1 || Value.ExpressionType.LastIndexOf("Decimal[]") > -1)
                        {
                            Value.TransverseDropValidation = true;
                        }
                    }
                }
            }

            if (Value.Visibility == System.Windows.Visibility.Visible)
                return Value.OnDragOver(dragData, e);
            else
                return (_typeControl as IDragDrop).OnDragOver(dragData, e);
        }

        /// <summary>
        /// Leave and drop need no work here; OnDragOver forwards to the active editor.
        /// </summary>
        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {
        }

        #endregion

        /// <summary>
        /// Returns the active editor's XML, or an empty string when the builder is hidden and the
        /// type control is neither known kind.
        /// </summary>
        private string GetValueXml()
        {
            if (Value.Visibility == System.Windows.Visibility.Visible)
            {
                return Value.GetXml();
            }
            else if (_typeControl is ExpressionBooleanControl)
            {
                return (_typeControl as ExpressionBooleanControl).GetXml();
            }
            else if (_typeControl is ExpressionDateTimePickerControl)
            {
                return (_typeControl as ExpressionDateTimePickerControl).GetXml();
            }
            return string.Empty;
        }

        /// <summary>
        /// The parameter's name, type and description are written as escaped XML text; the result
        /// is the shape the XElement constructor reads back.
        /// </summary>
        internal string GetXml()
        {
            StringBuilder builder = new System.Text.StringBuilder();

            builder.Append("<Parameter>");
            builder.Append(new XElement("Name", _name).ToString(SaveOptions.DisableFormatting));
            builder.Append(new XElement("Type", _type).ToString(SaveOptions.DisableFormatting));
            builder.Append(new XElement("Description", _description).ToString(SaveOptions.DisableFormatting));
            // bool.ToString writes True or False, the form Boolean.Parse in the constructor reads
            // back.
            builder.Append("<Optional>" + _isOptional.ToString() + "</Optional>");
            // The value XML is appended without escaping so its elements nest inside <Value>,
            // where the constructor takes the first child.
            builder.Append("<Value>" + GetValueXml() + "</Value>");
            builder.Append("</Parameter>");

            return builder.ToString();
        }

        #region IDisposable Members

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// Marks the row disposed, which IsDisposed reports, and passes disposal on to the builder.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;
            Value.Dispose();
        }

        #endregion

        private void Value_TextChanged(object sender, C1TextChangedEventArgs e)
        {
            _parent.OnValueChanged(this);
        }

        /// <summary>
        /// Text form of the value: the builder's text while it is visible, otherwise the boolean or
        /// date control's text, or an empty string if neither exists.
        /// </summary>
        internal string GetText()
        {
            if (Value.Visibility == System.Windows.Visibility.Visible)
            {
                return Value.GetText(true);
            }
            else
            {
                return GetTypeValue();
            }
        }
        private string GetTypeValue()
        {
            if (_typeControl is ExpressionBooleanControl)
            {
                return (_typeControl as ExpressionBooleanControl).GetText();
            }
            else if (_typeControl is ExpressionDateTimePickerControl)
            {
                return (_typeControl as ExpressionDateTimePickerControl).GetText();
            }
            return string.Empty;
        }
        internal string GetParamName()
        {
            return _name;
        }

        internal void EmbedDatafieldParameter(string dataFieldName, string dataFieldType)
        {
            Value.EmbedDatafieldParameter(dataFieldName, dataFieldType);
        }

        /// <summary>
        /// Inline functions go through a loader that also takes initData; any other dropped object
        /// uses the expression loader, which does not take it.
        /// </summary>
        internal void EmbedDroppedObject(Boolean isInlineFunction, string functionName, string templateName, string templateData, string imageName, string objectXml, string initData)
        {
            if (isInlineFunction)
                Value.LoadDroppedObjectInlineFunctionXml(functionName, templateName, templateData, imageName, objectXml, initData);
            else
                Value.LoadDroppedObjectExpressionXml(functionName, templateName, templateData, imageName, objectXml);
        }

        /// <summary>
        /// Optional parameters are always valid. A required one fails when the visible builder is
        /// empty, a required date defers to the picker's own check, and a required boolean always
        /// passes.
        /// </summary>
        internal bool IsValid()
        {
            if (!_isOptional)
            {
                if (Value.Visibility == Visibility.Visible && Value.IsEmpty())
                    return false;

                if (_typeControl is ExpressionDateTimePickerControl)
                    return (_typeControl as ExpressionDateTimePickerControl).IsValid();
            }
            return true;
        }

        /// <summary>
        /// Meant for a date-typed parameter checked against another parameter: it returns false
        /// when that other parameter's value is an expression field whose template is marked as a
        /// list. expectedType stays empty unless this parameter has a date picker, in which case it
        /// takes the type read from that template.
        /// </summary>
        internal bool IsListAllowed(InlineFunctionsParameter param, out string expectedType)
        {
            expectedType = String.Empty;

            if (_typeControl is ExpressionDateTimePickerControl)
            {
                if (CheckIfList(param, out expectedType))
                    return false;
            }

            return true;
        }

        private bool CheckIfList(InlineFunctionsParameter param, out string expectedType)
        {
            string result = GetTemplateData(param, out expectedType);
            if (StringComparer.OrdinalIgnoreCase.Equals(result, "list"))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Parses param's value XML and takes the first ExpressionField child, then its first
        /// Template child, both matched by case-insensitive local name; if either is missing, both
        /// outputs are empty. The template text is split on '|' with empty entries dropped, so
        /// positions count only non-empty fields. Field 5 becomes expectedType and field 7 the
        /// returned kind: "a|b|c|d|e|System.String|g|List" gives System.String and List.
        /// </summary>
        private string GetTemplateData(InlineFunctionsParameter param, out string expectedType)
        {
            expectedType = String.Empty;
            var xml = XElement.Parse(param.GetValueXml());
            var expressionParam = xml.Elements().FirstOrDefault(element => StringComparer.OrdinalIgnoreCase.Equals(element.Name.LocalName, "ExpressionField"));
            if (expressionParam == null)
                return String.Empty;
            var templateParam = expressionParam.Elements().FirstOrDefault(element => StringComparer.OrdinalIgnoreCase.Equals(element.Name.LocalName, "Template"));
            if (templateParam == null)
                return String.Empty;
            var templatedata = templateParam.Value.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            var totalElements = templatedata.Count();
            expectedType = (totalElements > 5) ? templatedata[5].ToString() : String.Empty;
            return (totalElements > 7) ? templatedata[7].ToString() : String.Empty;
        }
        /// <summary>
        /// Loads the XAML at most once, since _contentLoaded makes later calls return early, then
        /// binds the named elements so both constructors can use them right after calling it.
        /// </summary>
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/SourceCode.WebDesigner.DesignerPlugin.General;component/Expressions/Inli" +
                        "neFunctionsParameter.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.ParamName = ((System.Windows.Controls.TextBlock)(this.FindName("ParamName")));
            this.Type = ((System.Windows.Controls.TextBlock)(this.FindName("Type")));
            this.NotOptional = ((System.Windows.Shapes.Rectangle)(this.FindName("NotOptional")));
            this.Value = ((SourceCode.WebDesigner.DesignerPlugin.General.Expressions.ExpressionBuilder)(this.FindName("Value")));
        }
    }
}
