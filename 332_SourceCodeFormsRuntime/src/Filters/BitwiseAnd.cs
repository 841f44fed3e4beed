using System;
using System.Collections.Generic;

namespace SourceCode.Forms.Runtime.Filters {
    /// <summary>
    /// Represents a bitwise conjunction (AND) of multiple expressions.
    /// </summary>
    /// <seealso cref="T:SourceCode.Forms.Runtime.Filters.LogicalExpression"/>
    /// <seealso cref="T:SourceCode.Forms.Runtime.Filters.OperatorExpression"/>
    /// <seealso cref="F:SourceCode.Forms.Runtime.Filters.OperatorExpression.OperatorType.BitwiseAnd"/>
    /// <seealso cref="F:SourceCode.Forms.Runtime.Filters.OperatorExpression.OperatorArity.Variadic"/>
    /// <seealso cref="F:SourceCode.Forms.Runtime.Filters.ExpressionType.Number"/>
    /// <seealso cref="F:SourceCode.Forms.Runtime.Filters.Expression.ExpressionTypes.Number"/>
    public class BitwiseAnd : LogicalExpression {
        /// <summary>
        /// Initializes a new instance of the <see cref="BitwiseAnd"/> class.
        /// </summary>
        public BitwiseAnd() : base(OperatorType.BitwiseAnd, OperatorArity.Variadic, ExpressionTypes.Number, Array.Empty<Expression>()) {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BitwiseAnd"/> class.
        /// </summary>
        /// <param name="predicates">The predicates.</param>
        public BitwiseAnd(params Expression[] predicates) : base(OperatorType.BitwiseAnd, OperatorArity.Variadic, ExpressionTypes.Number, predicates) {
        }

        /// <summary>
        /// Gets the predicates.
        /// </summary>
        public IList<Expression> Predicates
        {
            // Predicates returns the base operand list itself, not a copy. The operand types are
            // Number, so this is a numeric bitwise combination even though the class derives from
            // LogicalExpression.
            get { return base.Operands; }
        }
    }
}
