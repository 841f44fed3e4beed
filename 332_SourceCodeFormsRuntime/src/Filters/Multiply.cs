/*
 * Variadic node tagged OperatorType.Multiply, passing ExpressionType.Number and
 * ExpressionTypes.Number to OperatorExpression.
 */
namespace SourceCode.Forms.Runtime.Filters
{
    public class Multiply : OperatorExpression
    {
        public Multiply() : base(OperatorType.Multiply, OperatorArity.Variadic, Filters.ExpressionType.Number, ExpressionTypes.Number)
        {
        }

        /// <summary>
        /// The parameter is not params, so callers pass an Expression[] explicitly.
        /// </summary>
        public Multiply(Expression[] operands) : base(OperatorType.Multiply, OperatorArity.Variadic, Filters.ExpressionType.Number, ExpressionTypes.Number, operands)
        {
        }

        public System.Collections.Generic.IList<Expression> Items => Operands;
    }
}
