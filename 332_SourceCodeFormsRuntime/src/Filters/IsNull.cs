/*
 * Unary node tagged OperatorType.IsNull that wraps one PropertyExpression in Operands[0].
 */
namespace SourceCode.Forms.Runtime.Filters
{
    public class IsNull : LogicalExpression
    {
        public IsNull() : base(OperatorType.IsNull, OperatorArity.Unary, ExpressionTypes.All)
        {
        }

        public IsNull(PropertyExpression property) : base(OperatorType.IsNull, OperatorArity.Unary, ExpressionTypes.All, property)
        {
        }

        public PropertyExpression Property
        {
            get => (PropertyExpression)Operands[0];
            set
            {
                // Null is refused; the parameter type already limits values to PropertyExpression,
                // so the getter's cast holds for them.
                ThrowHelper.CheckNull(nameof(value), value);
                Operands[0] = value;
            }
        }
    }
}
