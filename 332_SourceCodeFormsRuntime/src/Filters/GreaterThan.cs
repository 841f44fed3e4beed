/*
 * Binary greater-than node accepting any expression type for its operands, with Left and Right
 * required to match each other's ExpressionType.
 */
namespace SourceCode.Forms.Runtime.Filters
{
    public class GreaterThan : LogicalExpression
    {
        public GreaterThan() : base(OperatorType.GreaterThan, OperatorArity.Binary, ExpressionTypes.All)
        {
        }

        public GreaterThan(Expression left, Expression right) : base(OperatorType.GreaterThan, OperatorArity.Binary, ExpressionTypes.All, left, right)
        {
        }

        public Expression Left
        {
            get => Operands[0];
            set
            {
                ThrowHelper.CheckNull(nameof(value), value);
                // The first side assigned is unconstrained because the other slot is null;
                // afterwards, for example, a Text Left against a Number Right throws
                // FilterException.
                if (Operands[1] != null && value.ExpressionType != Operands[1].ExpressionType)
                    throw new FilterException(SR.GetString("ErrorSameExpressionTypeExpected"));
                Operands[0] = value;
            }
        }

        public Expression Right
        {
            get => Operands[1];
            set
            {
                ThrowHelper.CheckNull(nameof(value), value);
                // Mirrors Left's rule with the roles swapped.
                if (Operands[0] != null && value.ExpressionType != Operands[0].ExpressionType)
                    throw new FilterException(SR.GetString("ErrorSameExpressionTypeExpected"));
                Operands[1] = value;
            }
        }
    }
}
