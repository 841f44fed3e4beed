using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer.DragDrop;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.DesignerPlugin.General.SmartObject
{
    /// <summary>
    /// Defines one line of the input section of the SmartObject Filter.
    /// </summary>
    public partial class SmartObjectInputLine : UserControl, IDisposable, IDragDrop
    {
        SmartObjectFilterPlugin _parent;
        FilterControl _parentFilter;
        string _name;
        bool _isRequired;
        private string _soType;
        bool _isDisposed = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="SmartObjectInputLine"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="element">The element.</param>
        /// <param name="value">The value.</param>
        public SmartObjectInputLine(SmartObjectFilterPlugin parent, XElement element, XElement value)
        {
            _parent = parent;
            // Name, SOType, Title, Required and Type must all exist in element. A missing one
            // makes .Value throw, and bool.Parse throws on text other than true or false.
            _name = element.Element("Name").Value;
            InitializeComponent();
            // Simple expressions are enabled before the expression type and value are set, and
            // InitializeComponent must run first so Value exists.
            Value.EnableSimpleExpressions();

            _soType = element.Element("SOType").Value;
            InputName.Text = element.Element("Title").Value;
            _isRequired = bool.Parse(element.Element("Required").Value);
            Required.Visibility = _isRequired ? Visibility.Visible : Visibility.Collapsed;
            Value.ExpressionType = element.Element("Type").Value;
            if (value != null)
            {
                Value.SetValue(value);
            }
        }

        /// <summary>
        /// Same setup as the constructor above, but owned by a FilterControl instead of a
        /// SmartObjectFilterPlugin. Only one of the two parent fields is ever set.
        /// </summary>
        public SmartObjectInputLine(FilterControl parent, XElement element, XElement value)
        {
            _parentFilter = parent;
            _name = element.Element("Name").Value;
            InitializeComponent();
            Value.EnableSimpleExpressions();

            _soType = element.Element("SOType").Value;
            InputName.Text = element.Element("Title").Value;
            _isRequired = bool.Parse(element.Element("Required").Value);
            Required.Visibility = _isRequired ? Visibility.Visible : Visibility.Collapsed;
            Value.ExpressionType = element.Element("Type").Value;
            if (value != null)
            {
                Value.SetValue(value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is disposed.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is disposed; otherwise, <c>false</c>.
        /// </value>
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Dispose only marks the line and drops the parent references so they are not held
            // through this line. Nothing else is released.
            _isDisposed = true;
            _parent = null;
            _parentFilter = null;
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            
        }

        /// <summary>
        /// Handles the OnDragOver event of the Value control.
        /// </summary>
        /// <param name="dragData">The data associated with the event.</param>
        /// <param name="e">The MouseEventArgs.</param>
        /// <returns>An IDragDrop object.</returns>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            // Only date-typed inputs restrict what can be dropped. Every other type passes the
            // drag straight to the value box.
            if (string.Compare(_soType, "date", StringComparison.OrdinalIgnoreCase) == 0)
            {
                if (dragData is ContextRuleTemplate)
                {
                    ContextRuleTemplate ruleTemplate = (ContextRuleTemplate)dragData;
                    string[] sp = ruleTemplate.ExtraData.Split('|');
                    string soType = string.Empty;
                    // The type in segment 6 is read only when ExtraData has at least nine
                    // segments. With fewer segments, only a ContextRuleTemplate whose Type is
                    // System.DateTime (case-insensitive) is accepted.
                    if (sp.GetUpperBound(0) > 7)
                    {
                        soType = sp[6];
                    }

                    // The segment comparison is case-sensitive, unlike the SOType check above.
                    if (string.Equals(soType, _soType) || string.Compare(ruleTemplate.Type, "system.datetime", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return (IDragDrop)Value.OnDragOver(dragData, e);
                    }
                }
            }
            else
            {
                return (IDragDrop)Value.OnDragOver(dragData, e);
            }

            // Returning null refuses the drop target for anything else dragged onto a date input.
            return null;
        }

        /// <summary>
        /// Handles the OnDragLeave event of the Value control.
        /// </summary>
        /// <param name="dragdata">The dragdata.</param>
        /// <param name="e">The MouseEventArgs.</param>
        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
            
        }

        /// <summary>
        /// Handles the OnDrop event of the Value control.
        /// </summary>
        /// <param name="dragData">The data associated with the event.</param>
        /// <param name="e">The MouseEventArgs.</param>
        public void OnDrop(object dragData, MouseEventArgs e)
        {
            
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// Gets the XML.
        /// </summary>
        /// <returns></returns>
        internal string GetXml()
        {
            XElement valueXml = new XElement(XName.Get("Input", string.Empty));
            valueXml.Add(new XElement(XName.Get("Name", string.Empty)) { Value = _name });
            valueXml.Add(new XElement(XName.Get("Type", string.Empty)) { Value = _soType });
            // The value box's XML is stored as the text of Value, so it is escaped and not nested
            // as child elements.
            valueXml.Add(new XElement(XName.Get("Value", string.Empty)) { Value = Value.GetXml() });

            return valueXml.ToString();
        }
        /// <summary>
        /// Determines whether this instance can finish the specified show message.
        /// </summary>
        /// <param name="showMessage">If set to <c>true</c> [show message].</param>
        /// <returns>
        /// 	<c>true</c> if this instance can finish the specified show message; otherwise, <c>false</c>.
        /// </returns>
        internal bool CanFinish(bool showMessage)
        {
            // Only emptiness is checked here, and optional lines always pass. Format checks are
            // left to the validators.
            if (_isRequired && Value.IsEmpty())
            {
                if (showMessage) 
                {
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(string.Format(SourceCode.WebDesigner.DesignerPlugin.General.Resources.SmartObjectInput_RequiredFieldMissing, InputName.Text), false);
                }

                return false;
            }

            return true;
        }
    }
}
