/*
 * Wraps a model Parameter as a tree node that stays hidden and cannot be removed. On property
 * resolution the base runs first, then the node's Type comes from the parameter's item-type label
 * and its Value from the expression visitor's string form of the parameter value.
 * ResolveProperties and CheckVisibility both force Visible to false, so re-checking visibility
 * never shows it.
 */
namespace SourceCode.Management.Controls
{
    using SourceCode.ComponentModel;
    using SourceCode.Management.Controls.Framework;

    internal class ParameterNode : ModelViewNodeBase
    {
        private string _value;

        private string _dataType;

        public ParameterNode(Parameter parameter)
            : base(parameter)
        {
        }

        public string Value
        {
            get
            {
                return _value;
            }

            // Only ResolveProperties assigns this, and there is no equality check, so every
            // resolve raises a Value change notification.
            private set
            {
                _value = value;
                OnPropertyChanged("Value");
            }
        }

        public string DataType
        {
            get
            {
                return _dataType;
            }

            set
            {
                // Assigning the same string raises no notification.
                if (_dataType != value)
                {
                    _dataType = value;
                    OnPropertyChanged("DataType");
                }
            }
        }

        protected internal override void ResolveProperties()
        {
            base.ResolveProperties();
            Parameter parameter = (Parameter)UnderlyingItem;
            Type = UIModelConstants.GetItemType(parameter);
            Value = SourceCode.Management.Controls.Framework.ExpressionVisitor.Default.GetExpressionString(parameter.Value);
            // Set last so base resolution cannot leave the node visible.
            Visible = false;
        }

        public override bool CanRemove
        {
            get
            {
                return false;
            }
        }

        protected internal override void CheckVisibility()
        {
            // Replaces the base check outright, so no condition can make this node visible.
            Visible = false;
        }
    }
}
