/*
 * Binary inequality node taking operands of any expression type, with Left and Right kept at one
 * shared ExpressionType by their setters.
 */
namespace SourceCode.Forms.Runtime.Filters
{
    public class NotEquals : LogicalExpression
    {
        public NotEquals() : base(OperatorType.NotEquals, OperatorArity.Binary, ExpressionTypes.All)
        {
        }

        public NotEquals(Expression left, Expression right) : base(OperatorType.NotEquals, OperatorArity.Binary, ExpressionTypes.All, left, right)
        {
        }

        public Expression Left
        {
            get => Operands[0];
            set
            {
                ThrowHelper.CheckNull(nameof(value), value);
                // The other side is compared only when it is non-null; a DateTime Left is refused
                // once Right holds a Text expression, and Operands[0] keeps its value.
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
                // Same as Left, checked against Operands[0].
                if (Operands[0] != null && value.ExpressionType != Operands[0].ExpressionType)
                    throw new FilterException(SR.GetString("ErrorSameExpressionTypeExpected"));
                Operands[1] = value;
            }
        }
    }
}
