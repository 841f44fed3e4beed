using System;
using System.Collections.Generic;

namespace SourceCode.Forms.Runtime.Filters {
    /// <summary>
    /// Represents a conjunction (AND) of multiple expressions.
    /// </summary>
    /// <seealso cref="T:SourceCode.Forms.Runtime.Filters.LogicalExpression"/>
    /// <seealso cref="T:SourceCode.Forms.Runtime.Filters.OperatorExpression"/>
    /// <seealso cref="F:SourceCode.Forms.Runtime.Filters.OperatorExpression.OperatorType.And"/>
    /// <seealso cref="F:SourceCode.Forms.Runtime.Filters.OperatorExpression.OperatorArity.Variadic"/>
    /// <seealso cref="F:SourceCode.Forms.Runtime.Filters.ExpressionType.Boolean"/>
    /// <seealso cref="F:SourceCode.Forms.Runtime.Filters.Expression.ExpressionTypes.Boolean"/>
    public class And : LogicalExpression {
        /// <summary>
        /// Initializes a new instance of the <see cref="And"/> class.
        /// </summary>
        public And() : base(OperatorType.And, OperatorArity.Variadic, ExpressionTypes.Boolean, Array.Empty<Expression>()) {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="And"/> class.
        /// </summary>
        /// <param name="predicates">The predicates.</param>
        public And(params Expression[] predicates) : base(OperatorType.And, OperatorArity.Variadic, ExpressionTypes.Boolean, predicates) {
        }

        /// <summary>
        /// Gets the predicates.
        /// </summary>
        public IList<Expression> Predicates
        {
            // Predicates is the live operand list, so changes to it alter the expression directly
            // and are not validated here.
            get { return base.Operands; }
        }
    }
}
