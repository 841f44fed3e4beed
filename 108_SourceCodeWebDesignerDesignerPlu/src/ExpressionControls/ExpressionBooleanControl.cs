/*
 * A Boolean input that holds either a constant, picked with two radio buttons, or an expression
 * typed or dropped into the expression box txtBooleanValue. In constant mode the expression box is
 * collapsed, and a hidden watermark builder mirrors the checked button by holding a True() or
 * False() inline function; GetText reads from that builder. Dragging over the control, turning the
 * toggle on, or loading non-constant XML switches to expression mode. Leaving an empty expression
 * box switches back unless the toggle forced expression mode. GetXml runs EnsureValue first, so in
 * constant mode the checked value is written into the expression box before it is serialised.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using C1.Silverlight.RichTextBox;
using SourceCode.WebDesigner.Designer;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer.DragDrop;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;
using System.Xml.Linq;

namespace SourceCode.WebDesigner.DesignerPlugin.General.ExpressionControls
{
    public partial class ExpressionBooleanControl : UserControl, IDragDrop, IDisposable
    {
        /// <summary>
        /// Shadow builder that holds the function matching the checked radio button and supplies
        /// the display text while the expression box is collapsed; every update calls Clear and
        /// then OnDrop, so it holds one function at a time.
        /// </summary>
        private WatermarkExpressionBuilder _tempExpressionBuilder;
        private bool _isDisposed;
        /// <summary>
        /// Set when the user turns on expression mode with the toggle, so txtBooleanValue_LostFocus
        /// will not fall back to the radio buttons while the box is empty.
        /// </summary>
        private bool forceExpression = false;

        /// <summary>
        /// A fresh GUID as group name gives each instance its own radio group, so checking a button
        /// in one control does not uncheck buttons in another.
        /// </summary>
        public ExpressionBooleanControl()
            : this(Guid.NewGuid().ToString())
        { }
        
        public ExpressionBooleanControl(string id)
        {
            InitializeComponent();

            chkFalse.GroupName = id;
            chkTrue.GroupName = id;

            chkFalse.Content = General.Resources.BooleanFalseValue;
            chkTrue.Content = General.Resources.BooleanTrueValue;

            btnToggle.ShowExpression = false;

            _tempExpressionBuilder = new WatermarkExpressionBuilder();
            txtBooleanValue.DragDropped += txtBooleanValue_DragDropped;
            txtBooleanValue.TextChanged += txtBooleanValue_TextChanged;
            // Seeds the shadow builder with True() so GetText has text to return before the user
            // picks anything.
            _tempExpressionBuilder.OnDrop(GetTrueContextRule(), null);
            txtBooleanValue.SetType("System.Boolean");
        }

        private void txtBooleanValue_TextChanged(object sender, C1TextChangedEventArgs e)
        {
            if (ValueChanged != null)
            {
                ValueChanged(this, new RoutedEventArgs());
            }
        }

        private void txtBooleanValue_DragDropped(object sender, EventArgs e)
        {
            if (ValueChanged != null)
            {
                ValueChanged(this, new RoutedEventArgs());
            }
        }

        #region IDisposable
        /// <summary>
        /// Only reports whether Dispose has run; nothing else in this control reads the flag.
        /// </summary>
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }
        #endregion

        #region Properties
        public object ContentTrue
        {
            get { return chkTrue.Content.ToString(); }
            set { chkTrue.Content = value; }
        }

        public object ContentFalse
        {
            get { return chkFalse.Content.ToString(); }
            set { chkFalse.Content = value; }
        }

        #endregion

        #region IDragDrop Members

        /// <summary>
        /// When dragging takes place over this control, only when the mouse is actually inside the control will the txtBooleanValue.OnDragOver method be called.
        /// Also the expression icon button is unhidden.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            Point point = e.GetPosition(this);
            // The left and top edges are exclusive and the bottom edge inclusive: with ActualWidth
            // 200 and ActualHeight 30, the points (0,10) and (200,10) are rejected but (10,30) is
            // accepted.
            if (point.X > 0 && point.X < this.ActualWidth && point.Y > 0 && point.Y <= this.ActualHeight)
            {
                // Entering the control during a drag switches it to expression mode, and the
                // expression box's own drag target is returned; outside the bounds it returns null
                // and leaves the mode unchanged.
                btnToggle.ShowExpression = true;
                txtBooleanValue.Visibility = System.Windows.Visibility.Visible;
                IDragDrop data = txtBooleanValue.OnDragOver(dragData, e);
                if (ValueChanged != null)
                {
                    ValueChanged(this, new RoutedEventArgs());
                }
                return data;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// In constant mode, replaces the box contents with the True() or False() function so
        /// GetXml serialises the checked value; in expression mode it leaves the user's expression
        /// alone and raises nothing.
        /// </summary>
        private void EnsureValue()
        {
            if (txtBooleanValue.Visibility == Visibility.Collapsed)
            {
                txtBooleanValue.Clear();
                // Anything other than a checked False button yields True().
                if (chkFalse.IsChecked.Value)
                {
                    txtBooleanValue.OnDrop(GetFalseContextRule(), null);
                }
                else
                {
                    txtBooleanValue.OnDrop(GetTrueContextRule(), null);
                }

                if (ValueChanged != null)
                {
                    ValueChanged(this, new RoutedEventArgs());
                }
            }

        }

        public string GetXml()
        {
            EnsureValue();
            return txtBooleanValue.GetXml();
        }

        #endregion

        public event RoutedEventHandler ValueChanged;

        /// <summary>
        /// The getter reads only chkTrue, so it returns false when neither button is checked. The
        /// setter checks one button, rebuilds the shadow builder and raises ValueChanged, but does
        /// not change which mode is visible.
        /// </summary>
        public bool Value
        {
            get
            {
                return chkTrue.IsChecked.Value;
            }
            set
            {
                if (value)
                {
                    chkTrue.IsChecked = true;
                    _tempExpressionBuilder.Clear();
                    _tempExpressionBuilder.OnDrop(GetTrueContextRule(), null);
                    if (ValueChanged != null)
                    {
                        // This raise passes null event args, unlike the other raises, so handlers
                        // must cope with a null argument.
                        ValueChanged(this, null);
                    }
                }
                else
                {
                    chkFalse.IsChecked = true;
                    _tempExpressionBuilder.Clear();
                    _tempExpressionBuilder.OnDrop(GetFalseContextRule(), null);
                    if (ValueChanged != null)
                    {
                        ValueChanged(this, null);
                    }
                }
            }
        }

        #region Context Rule
        /// <summary>
        /// Retrieves a context rule object that can be used to drop onto a items
        /// </summary>
        /// <returns>ContextRuleTemplate</returns>
        private ContextRuleTemplate GetFalseContextRule()
        {
            // Builds a new template describing the False() inline function, ready to be dropped
            // into an expression builder; its XML is passed through unchanged.
            return new ContextRuleTemplate("InlineFunctions", "Functions/LogicFalse.png",
              "<Field drag=\"true\">\r\n" +
              "                      <Name>False</Name>\r\n" +
              "                      <Title>False() (Boolean)</Title>\r\n" +
              "                      <Type>System.Boolean</Type>\r\n" +
              "                      <Image>Functions/LogicFalse.png</Image>\r\n" +
              "                      <ExtraData>False|False()|System.Boolean|Gets the Boolean value of false.|SourceCode.Workflow.Functions.Logic, SourceCode.Workflow.Functions, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d|Functions/LogicFalse.png</ExtraData>\r\n" +
              "                      <ContextType>InlineFunction</ContextType>\r\n" +
              "                      <DisplayType>Inline Function</DisplayType>\r\n" +
              "                      <SpecialTitle>False()</SpecialTitle>\r\n" +
              "                    </Field>"
              );
        }
        /// <summary>
        /// Same as GetFalseContextRule, for the True() inline function.
        /// </summary>
        private ContextRuleTemplate GetTrueContextRule()
        {
            return new ContextRuleTemplate("InlineFunctions", "Functions/LogicTrue.png",
              "<Field drag=\"true\">\r\n" +
              "                      <Name>True</Name>\r\n" +
              "                      <Title>True() (Boolean)</Title>\r\n" +
              "                      <Type>System.Boolean</Type>\r\n" +
              "                      <Image>Functions/LogicTrue.png</Image>\r\n" +
              "                      <ExtraData>True|True()|System.Boolean|Gets the Boolean value of true.|SourceCode.Workflow.Functions.Logic, SourceCode.Workflow.Functions, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d|Functions/LogicTrue.png</ExtraData>\r\n" +
              "                      <ContextType>InlineFunction</ContextType>\r\n" +
              "                      <DisplayType>Inline Function</DisplayType>\r\n" +
              "                      <SpecialTitle>True()</SpecialTitle>\r\n" +
              "                    </Field>"
              );
        }
        #endregion

        /// <summary>
        /// Clicking a radio button discards any expression text and re-seeds the shadow builder
        /// with the clicked value, then forwards the click's own event args to ValueChanged.
        /// </summary>
        private void chkFalse_Click(object sender, RoutedEventArgs e)
        {
            txtBooleanValue.Clear();
            _tempExpressionBuilder.Clear();
            _tempExpressionBuilder.OnDrop(GetFalseContextRule(), null);
            if (ValueChanged != null)
            {
                ValueChanged(this, e);
            }
        }

        private void chkTrue_Click(object sender, RoutedEventArgs e)
        {
            txtBooleanValue.Clear();
            _tempExpressionBuilder.Clear();
            _tempExpressionBuilder.OnDrop(GetTrueContextRule(), null);
            if (ValueChanged != null)
            {
                ValueChanged(this, e);
            }
        }

        #region IDragDrop Members

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
          // Nothing to do
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {
          // Nothing to do
        }
        #endregion

        /// <summary>
        /// Turning expression mode on empties the box and sets forceExpression. Turning it off
        /// restores the radio buttons, re-seeds the shadow builder from them and empties the box.
        /// Neither branch raises ValueChanged.
        /// </summary>
        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            if (btnToggle.ShowExpression)
            {
                txtBooleanValue.Clear();
                txtBooleanValue.Visibility = Visibility.Visible;
                DefaultBooleanValue.Visibility = Visibility.Collapsed;
                forceExpression = true;
            }
            else
            {
                txtBooleanValue.Visibility = Visibility.Collapsed;
                DefaultBooleanValue.Visibility = Visibility.Visible;
                _tempExpressionBuilder.Clear();
                if (chkFalse.IsChecked.Value)
                    _tempExpressionBuilder.OnDrop(GetFalseContextRule(), null);
                else
                    _tempExpressionBuilder.OnDrop(GetTrueContextRule(), null);

                forceExpression = false;

                txtBooleanValue.Clear();
            }
        }

        private void txtBooleanValue_LostFocus(object sender, RoutedEventArgs e)
        {
            // Falls back only when the box is empty and the toggle did not force expression mode;
            // in that case the control returns to constant mode and reports the change.
            if (txtBooleanValue.IsEmpty() && !forceExpression)
            {
                DefaultBooleanValue.Visibility = Visibility.Visible;
                txtBooleanValue.Visibility = Visibility.Collapsed;
                btnToggle.ShowExpression = false;
                _tempExpressionBuilder.Clear();
                if (chkFalse.IsChecked.Value)
                    _tempExpressionBuilder.OnDrop(GetFalseContextRule(), null);
                else
                    _tempExpressionBuilder.OnDrop(GetTrueContextRule(), null);
                if (ValueChanged != null)
                {
                    ValueChanged(this, new RoutedEventArgs());
                }
            }
        }

        #region Methods
        /// <summary>
        /// Takes the text from whichever side is showing: the expression box in expression mode,
        /// otherwise the shadow builder.
        /// </summary>
        internal string GetText()
        {
            if (txtBooleanValue.Visibility == Visibility.Visible)
            {
                return txtBooleanValue.GetText(true);
            }
            else
            {
                return _tempExpressionBuilder.GetText(true);
            }
        }

        internal void Load(XElement xElement)
        {
            CheckConstantValue(xElement);
        }

        /// <summary>
        /// Data counts as a constant only when it has exactly one child, ExpressionField, whose
        /// TemplateName trims to "True" or "False"; for example a TemplateName of " True " sets
        /// Value to true and switches to constant mode. Null data, extra children or any other
        /// template name goes into the expression box in expression mode.
        /// </summary>
        private void CheckConstantValue(XElement data)
        {
            bool constantValue = false;
           
            if (data != null)
            {
                XElement content = data.Element("ExpressionField");
                if (data.Elements().Count() == 1 && content != null)
                {
                    if (content.Element("TemplateName").Value.Trim() == "True")
                    {
                        Value = true;
                        constantValue = true;
                        _tempExpressionBuilder.Clear();
                        _tempExpressionBuilder.OnDrop(GetTrueContextRule(), null);
                    }
                    else if (content.Element("TemplateName").Value.Trim() == "False")
                    {
                        Value = false;
                        constantValue = true;
                        _tempExpressionBuilder.Clear();
                        _tempExpressionBuilder.OnDrop(GetFalseContextRule(), null);
                    }
                }
            }

            if (!constantValue)
            {
                btnToggle.ShowExpression = true;
                txtBooleanValue.Visibility = Visibility.Visible;
                txtBooleanValue.SetValue(data);
            }
            else
            {
                btnToggle.ShowExpression = false;
                txtBooleanValue.Visibility = Visibility.Collapsed;
            }
          
        }

        /// <summary>
        /// Constant mode is always valid, because a radio value is always available; expression
        /// mode is valid only when the box has content.
        /// </summary>
        internal bool IsValid()
        {
            if (txtBooleanValue.Visibility == Visibility.Collapsed)
            {
                return true;
            }
            else
            {
                return !txtBooleanValue.IsEmpty();
            }
        }

        /// <summary>
        /// Marks the control disposed and detaches the two expression-box handlers subscribed in
        /// the constructor.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;
            txtBooleanValue.DragDropped -= txtBooleanValue_DragDropped;
            txtBooleanValue.TextChanged -= txtBooleanValue_TextChanged;

        }
        #endregion


    }
}
