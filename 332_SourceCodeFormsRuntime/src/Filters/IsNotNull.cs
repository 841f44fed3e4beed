/*
 * Unary node tagged OperatorType.IsNotNull, built empty or around one PropertyExpression.
 */
namespace SourceCode.Forms.Runtime.Filters
{
    public class IsNotNull : LogicalExpression
    {
        public IsNotNull() : base(OperatorType.IsNotNull, OperatorArity.Unary, ExpressionTypes.All)
        {
        }

        public IsNotNull(PropertyExpression property) : base(OperatorType.IsNotNull, OperatorArity.Unary, ExpressionTypes.All, property)
        {
        }

        public PropertyExpression Property
        {
            // Returns null for an empty slot and throws InvalidCastException if the slot holds a
            // non-property Expression.
            get => (PropertyExpression)Operands[0];
            set
            {
                ThrowHelper.CheckNull(nameof(value), value);
                Operands[0] = value;
            }
        }
    }
}
