/*
 * Shows a header label above an expression editor and exposes the editor's content as a string.
 * Value returns the editor's XML or an empty string, and on write it first tries to parse
 * XML-looking text into an element. Drag-over is passed to the editor only while the control is
 * enabled. Dispose only raises a flag that callers can read through IsDisposed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;
using Sourcecode.WebDesigner.Designer.DragDrop;
using Sourcecode.WebDesigner.Designer.WizardIcons;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
using static Sourcecode.WebDesigner.Designer.MainApplication;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Controls
{
    public partial class ListItemControl : UserControl, IDragDrop
    {
        bool _isDisposed = false;
        public ListItemControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The header is stored only in lblHeader, so this property and the label always hold the
        /// same text.
        /// </summary>
        public string Text
        {
            get { return lblHeader.Text; }
            set { lblHeader.Text = value; }
        }

        public string Value
        {
            // When txtExpression reports it is empty, the result is an empty string rather than
            // whatever XML GetXml would build.
            get 
            {
                if (!txtExpression.IsEmpty())
                {
                    return txtExpression.GetXml();
                }
                else
                    return string.Empty;
            }
            set 
            {
                // The value must not be null, because StartsWith is called on it before anything
                // else.
                if (value.StartsWith("<"))
                {
                    // Text that starts with "<" is parsed as an element. If parsing fails, for
                    // example "<a" with no closing bracket, the same text is stored as a plain
                    // string.
                    try
                    {
                        txtExpression.SetValue(XElement.Parse(value));
                    }
                    catch
                    {
                        txtExpression.SetValue(value);
                    }
                }
                else
                {
                    txtExpression.SetValue(value);
                }
            }
        }

        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }

        /// <summary>
        /// Only sets the flag. No handlers are detached and no children are released here.
        /// </summary>
        public void Dispose()
        {
            this._isDisposed = true;
        }

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
            
        }

        /// <summary>
        /// A disabled control returns null instead of asking the expression editor for a drop
        /// target.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            if (this.IsEnabled)
                return txtExpression.OnDragOver(dragData, e);
            else
                return null;
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {
        }

        private bool _contentLoaded;
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/SourceCode.WebDesigner.DesignerPlugin.General;component/Controls/ListItemCont" +
                        "rol.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.lblHeader = ((System.Windows.Controls.TextBlock)(this.FindName("lblHeader")));
            this.txtExpression = ((SourceCode.WebDesigner.DesignerPlugin.General.Expressions.WatermarkExpressionBuilder)(this.FindName("txtExpression")));
        }

        /// <summary>
        /// txtExpression__name__ control.
        /// </summary>
        internal SourceCode.WebDesigner.DesignerPlugin.General.Expressions.WatermarkExpressionBuilder txtExpression;
        
        /// <summary>
        /// lblHeader__name__ control.
        /// </summary>
        internal System.Windows.Controls.TextBlock lblHeader;
        
        /// <summary>
        /// LayoutRoot__name__ control.
        /// </summary>
        internal System.Windows.Controls.Grid LayoutRoot;
    }
}
