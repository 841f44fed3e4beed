using System;
using System.Windows.Controls;
using System.Windows.Input;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.DragDrop;
using SourceCode.WebDesigner.Designer.ObjectModel;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;

namespace SourceCode.WebDesigner.Designer.Events.IPC
{
    /// <summary>
    /// One data field row of the IPC pages: page 2 gives a sub-process field a value (an
    /// expression builder of the field's type), page 3 picks the sub-process field a data field is
    /// set from (a drop-down). A ticked row is mapped.
    /// </summary>
    public partial class IPCDatafield : UserControl, IDisposable, IDragDrop
    {
        private readonly bool _expression;
        private readonly string _type;
        private bool _isDisposed;

        public IPCDatafield(bool expression, string type, int fieldCount)
        {
            InitializeComponent();
            _expression = expression;
            _type = type;

            if (expression)
            {
                WatermarkExpressionBuilder builder = new WatermarkExpressionBuilder();
                builder.SetType(type);
                placeHolder.Children.Add(builder);
            }
            else
            {
                placeHolder.Children.Add(new DropDownCombo());
            }
        }

        /// <summary>
        /// The messages of a ticked row whose value is missing, or, for a numeric field, a plain
        /// value that is no number; empty when the row is fine or not ticked.
        /// </summary>
        public string GetInvalidInputs()
        {
            if (chkEdit.IsChecked != true)
                return string.Empty;

            if (_expression)
            {
                WatermarkExpressionBuilder builder = (WatermarkExpressionBuilder)placeHolder.Children[0];
                if (builder.IsEmpty())
                    return Title.Text + ": " + CallSubProcess.Resources.MessageValidateEmptyField + Environment.NewLine;

                decimal number;
                if (Utilities.IsNumeric(_type) && !builder.GetXml().Contains("<ExpressionField") && !decimal.TryParse(builder.GetText(), out number))
                    return Title.Text + ": " + CallSubProcess.Resources.MessageValidateNumericField + Environment.NewLine;
            }
            else if (((DropDownCombo)placeHolder.Children[0]).SelectedItemData == null)
            {
                return Title.Text + ": " + CallSubProcess.Resources.MessageValidateEmptyField + Environment.NewLine;
            }

            return string.Empty;
        }

        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            return ((IDragDrop)placeHolder.Children[0]).OnDragOver(dragData, e);
        }

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        public void Dispose()
        {
            if (!_isDisposed)
            {
                ((IDisposable)placeHolder.Children[0]).Dispose();
                _isDisposed = true;
            }
        }
    }
}
