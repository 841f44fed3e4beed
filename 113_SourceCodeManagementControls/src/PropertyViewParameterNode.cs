/*
 * Shows a model Parameter as a property-view row. During ResolveProperties, Type and Value are
 * both set to the expression visitor's string forms of the parameter's return type and value.
 */
namespace SourceCode.Management.Controls
{
    using System;
    using SourceCode.ComponentModel;
    using SourceCode.Management.Controls.Framework;

    public class PropertyViewParameterNode : PropertyViewNodeBase
    {
        private string _value;

        public PropertyViewParameterNode(Parameter parameter)
            : base(parameter)
        {
        }

        protected internal override void ResolveProperties()
        {
            base.ResolveProperties();
            Parameter parameter = (Parameter)UnderlyingItem;
            Type = SourceCode.Management.Controls.Framework.ExpressionVisitor.Default.GetExpressionString(parameter.ReturnType);
            Value = SourceCode.Management.Controls.Framework.ExpressionVisitor.Default.GetExpressionString(parameter.Value);
        }

        public string Value
        {
            get
            {
                return _value;
            }

            set
            {
                // There is no equality check, so every assignment raises a change notification;
                // the underlying Parameter is not updated here, only this row's field.
                _value = value;
                OnPropertyChanged("Value");
            }
        }
    }
}
