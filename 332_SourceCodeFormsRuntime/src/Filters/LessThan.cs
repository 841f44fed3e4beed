/*
 * Binary less-than node: operands may be of any expression type, but Left and Right assigned
 * through the properties must share one ExpressionType.
 */
namespace SourceCode.Forms.Runtime.Filters
{
    public class LessThan : LogicalExpression
    {
        public LessThan() : base(OperatorType.LessThan, OperatorArity.Binary, ExpressionTypes.All)
        {
        }

        public LessThan(Expression left, Expression right) : base(OperatorType.LessThan, OperatorArity.Binary, ExpressionTypes.All, left, right)
        {
        }

        public Expression Left
        {
            get => Operands[0];
            set
            {
                ThrowHelper.CheckNull(nameof(value), value);
                // While Right is unset any type is accepted; once set, a mismatch throws
                // FilterException and Operands[0] keeps its old value.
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
                // Mirror of Left; whichever side is replaced first must match the other side's
                // current type.
                if (Operands[0] != null && value.ExpressionType != Operands[0].ExpressionType)
                    throw new FilterException(SR.GetString("ErrorSameExpressionTypeExpected"));
               Operands[1] = value;
            }
        }
    }
}
