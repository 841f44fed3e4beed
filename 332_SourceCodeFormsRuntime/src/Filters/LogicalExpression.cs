namespace SourceCode.Forms.Runtime.Filters {
    /// <summary>
    /// Represents a boolean logical expression.
    /// </summary>
    /// <seealso cref="T:SourceCode.Forms.Runtime.Filters.OperatorExpression"/>
    public abstract class LogicalExpression : OperatorExpression {
        /// <summary>
        /// Initializes a new instance of the <see cref="LogicalExpression"/> class.
        /// </summary>
        protected LogicalExpression() {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogicalExpression"/> class.
        /// </summary>
        protected LogicalExpression(OperatorExpression.OperatorType logicalOperator, OperatorExpression.OperatorArity operatorArity, Expression.ExpressionTypes operandTypes, params Expression[] operands)
            : base(logicalOperator, operatorArity, ExpressionType.Boolean, operandTypes, operands) {
        }
    }
}
