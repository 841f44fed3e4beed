namespace SourceCode.Forms.Client.Filters
{
    /// <summary>Represents an operator that evaluates to a Boolean value.</summary>
    public abstract class LogicalExpression : OperatorExpression
    {
        /// <summary>Initializes a new instance of the <see cref="T:SourceCode.Forms.Client.Filters.LogicalExpression" /> class.</summary>
        protected LogicalExpression()
        {
        }

        /// <summary>Initializes a new instance of the <see cref="T:SourceCode.Forms.Client.Filters.LogicalExpression" /> class with the specified operator, arity, operand types, and operands.</summary>
        /// <param name="logicalOperator">The operator applied by the expression.</param>
        /// <param name="operatorArity">The expression arity.</param>
        /// <param name="operandTypes">The types of the expression operands.</param>
        /// <param name="operands">The operands to which the operator is applied.</param>
        protected LogicalExpression(OperatorType logicalOperator, OperatorArity operatorArity, ExpressionTypes operandTypes, params Expression[] operands)
            : base(logicalOperator, operatorArity, ExpressionType.Boolean, operandTypes, operands)
        {
        }
    }
}
