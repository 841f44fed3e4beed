using System;

namespace SourceCode.Forms.Runtime.Filters {
    /// <summary>
    /// Represents a bracket expression (...), possibly multi-value.
    /// </summary>
    [global::System.Diagnostics.DebuggerDisplay("({InnerExpression})")]
    public class Bracket : OperatorExpression {
        /// <summary>
        /// Initializes a new instance of the <see cref="Bracket"/> class.
        /// </summary>
        public Bracket() : base(OperatorType.Bracket, OperatorArity.Unary, ExpressionTypes.All, Array.Empty<Expression>()) {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Bracket"/> class.
        /// </summary>
        public Bracket(params Expression[] items) : base(OperatorType.Bracket, OperatorArity.Unary, ExpressionTypes.All, items) {
        }

        /// <summary>
        /// Gets or sets the inner expression.
        /// </summary>
        public Expression InnerExpression
        {
            // This property assumes at least one operand. The parameterless constructor passes an
            // empty array, so it depends on the base class for what happens there.
            get { return base.Operands[0]; }
            set { base.Operands[0] = value; }
        }
    }
}
