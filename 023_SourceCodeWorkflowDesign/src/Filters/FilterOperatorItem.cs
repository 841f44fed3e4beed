/*
 * Adds a persisted FilterOperator to a filter item, so an operator can sit in a MethodFilter's
 * item list beside the values. Load, save and clone each call the base first, which handles Level,
 * and then handle Operator.
 */
using SourceCode.Framework;

namespace SourceCode.Workflow.Design.Filters
{

    public class FilterOperatorItem : MethodFilterItem
    {

        private FilterOperator _operator;

        public FilterOperatorItem()
        {
        }

        public FilterOperatorItem(FilterOperator op)
        {
            Operator = op;
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            if (content.HasProperty("Operator"))
            {
                // A missing "Operator" property leaves the current value, which is the enum
                // default for a parameterless instance.
                Operator = (FilterOperator)content.GetPropertyAsEnum("Operator",
                    typeof(FilterOperator));
            }
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            content.SetProperty("Operator", Operator);
        }

        public override T Clone<T>()
        {
            var operatorItem = base.Clone<FilterOperatorItem>();
            // Set after base.Clone so the copy carries both Level and the operator.
            operatorItem.Operator = Operator;
            return operatorItem as T;
        }

        public FilterOperator Operator
        {
            get
            {
                return this._operator;
            }
            set
            {
                OnNotifyPropertyChanged<FilterOperator>("Operator",
                    ref _operator, value);
            }
        }

    }
}
