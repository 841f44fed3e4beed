/*
 * Variadic logical node tagged OperatorType.BitwiseExclusiveOr with ExpressionTypes.Number, built
 * empty or from LogicalExpression operands.
 */
namespace SourceCode.Forms.Runtime.Filters
{
    public class BitwiseExclusiveOr : LogicalExpression
    {
        public BitwiseExclusiveOr() : base(OperatorType.BitwiseExclusiveOr, OperatorArity.Variadic, ExpressionTypes.Number)
        {
        }

        public BitwiseExclusiveOr(params LogicalExpression[] predicates) : base(OperatorType.BitwiseExclusiveOr, OperatorArity.Variadic, ExpressionTypes.Number, predicates)
        {
        }

        /// <summary>
        /// Predicates hands back whatever Operands returns, so no separate list is kept.
        /// </summary>
        public System.Collections.Generic.IList<Expression> Predicates => Operands;
    }
}
