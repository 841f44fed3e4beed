/*
 * Variadic logical node tagged OperatorType.BitwiseOr with ExpressionTypes.Number; the params
 * constructor accepts only LogicalExpression operands.
 */
namespace SourceCode.Forms.Runtime.Filters
{
    public class BitwiseOr : LogicalExpression
    {
        public BitwiseOr() : base(OperatorType.BitwiseOr, OperatorArity.Variadic, ExpressionTypes.Number)
        {
        }

        public BitwiseOr(params LogicalExpression[] predicates) : base(OperatorType.BitwiseOr, OperatorArity.Variadic, ExpressionTypes.Number, predicates)
        {
        }

        /// <summary>
        /// Predicates is an alias that returns the base Operands list.
        /// </summary>
        public System.Collections.Generic.IList<Expression> Predicates => Operands;
    }
}
