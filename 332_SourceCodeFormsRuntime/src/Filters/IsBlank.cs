/*
 * Unary node tagged OperatorType.IsBlank whose single operand is a PropertyExpression.
 */
namespace SourceCode.Forms.Runtime.Filters
{
    public class IsBlank : LogicalExpression
    {
        public IsBlank() : base(OperatorType.IsBlank, OperatorArity.Unary, ExpressionTypes.All)
        {
        }

        public IsBlank(PropertyExpression property) : base(OperatorType.IsBlank, OperatorArity.Unary, ExpressionTypes.All, property)
        {
        }

        public PropertyExpression Property
        {
            // The cast throws InvalidCastException if Operands[0] holds some other Expression
            // kind; a null slot casts to null.
            get => (PropertyExpression)Operands[0];
            set
            {
                ThrowHelper.CheckNull(nameof(value), value);
                Operands[0] = value;
            }
        }
    }
}
