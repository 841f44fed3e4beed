/*
 * Binary node tagged OperatorType.Divide whose Dividend and Divisor map to Operands[0] and
 * Operands[1]; both setters accept only non-null Number expressions.
 */
namespace SourceCode.Forms.Runtime.Filters
{
    public class Divide : OperatorExpression
    {
        public Divide() : base(OperatorType.Divide, OperatorArity.Binary, Filters.ExpressionType.Number, ExpressionTypes.Number)
        {
        }

        public Divide(Expression dividend, Expression divisor) : base(OperatorType.Divide, OperatorArity.Binary, Filters.ExpressionType.Number, ExpressionTypes.Number, dividend, divisor)
        {
        }

        public Expression Dividend
        {
            get => Operands[0];
            set
            {
                // Null is rejected before value.ExpressionType is read, and the type check runs
                // before the store, so a rejected value leaves Operands[0] unchanged.
                ThrowHelper.CheckNull(nameof(value), value);
                if (value.ExpressionType != ExpressionType.Number)
                    throw new FilterException(SR.GetString("ErrorNumberExpressionExpected"));
                Operands[0] = value;
            }
        }

        public Expression Divisor
        {
            get => Operands[1];
            set
            {
                // Same rule as Dividend; a Text or DateTime divisor throws FilterException.
                ThrowHelper.CheckNull(nameof(value), value);
                if (value.ExpressionType != ExpressionType.Number)
                    throw new FilterException(SR.GetString("ErrorNumberExpressionExpected"));
                Operands[1] = value;
            }
        }
    }
}
