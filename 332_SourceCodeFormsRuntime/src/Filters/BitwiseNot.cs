/*
 * Node tagged OperatorType.BitwiseNot with variadic arity and ExpressionTypes.Number; its params
 * constructor takes any Expression rather than only LogicalExpression.
 */
namespace SourceCode.Forms.Runtime.Filters
{
    public class BitwiseNot : LogicalExpression
    {
        public BitwiseNot() : base(OperatorType.BitwiseNot, OperatorArity.Variadic, ExpressionTypes.Number)
        {
        }

        public BitwiseNot(params Expression[] predicates) : base(OperatorType.BitwiseNot, OperatorArity.Variadic, ExpressionTypes.Number, predicates)
        {
        }

        /// <summary>
        /// Alias for Operands.
        /// </summary>
        public System.Collections.Generic.IList<Expression> Predicates => Operands;
    }
}
