/*
 * Variadic Boolean-typed logical node tagged OperatorType.Or, whose params constructor accepts
 * LogicalExpression predicates; Predicates returns the base Operands list.
 */
using System;

namespace SourceCode.Forms.Runtime.Filters
{
    public class Or : LogicalExpression
    {
        public Or() : base(OperatorType.Or, OperatorArity.Variadic, ExpressionTypes.Boolean)
        {
        }

        public Or(params LogicalExpression[] predicates) : base(OperatorType.Or, OperatorArity.Variadic, ExpressionTypes.Boolean, predicates)
        {
        }

        public System.Collections.Generic.IList<Expression> Predicates => Operands;
    }
}
