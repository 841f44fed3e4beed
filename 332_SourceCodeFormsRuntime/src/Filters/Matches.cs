namespace SourceCode.Forms.Runtime.Filters {
    /// <summary>
    /// Represents a match test using wild card characters (MATCHES).
    /// </summary>
    /// <seealso cref="T:SourceCode.Forms.Runtime.Filters.LogicalExpression"/>
    /// <seealso cref="T:SourceCode.Forms.Runtime.Filters.OperatorExpression"/>
    /// <seealso cref="F:SourceCode.Forms.Runtime.Filters.OperatorExpression.OperatorType.Matches"/>
    /// <seealso cref="F:SourceCode.Forms.Runtime.Filters.OperatorExpression.OperatorArity.Binary"/>
    /// <seealso cref="F:SourceCode.Forms.Runtime.Filters.ExpressionType.Text"/>
    /// <seealso cref="F:SourceCode.Forms.Runtime.Filters.Expression.ExpressionTypes.Text"/>
    public class Matches : LogicalExpression   {

        /// <summary>
        /// Initializes a new instance of the <see cref="Matches"/> class.
        /// </summary>
        public Matches() : base(OperatorType.Matches, OperatorArity.Binary, ExpressionTypes.Text) {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Matches"/> class.
        /// </summary>
        /// <param name="text">The text where to search.</param>
        /// <param name="pattern">The pattern to search for.</param>
        public Matches(Expression text, Expression pattern) : base(OperatorType.Matches, OperatorArity.Binary, ExpressionTypes.Text, text, pattern) {
        }

        /// <summary>
        /// Gets or sets the text where to search.
        /// </summary>
        public Expression Text
        {
            get { return base.Operands[0]; }
            set
            {
                // The same null and Text checks as Pattern apply, and they run only through this
                // setter.
                ThrowHelper.CheckNull("value", value);
                if (value.ExpressionType != ExpressionType.Text)
                    throw new FilterException(SR.GetString("ErrorTextExpressionExpected"));
                // Operand 0 is the text being searched and operand 1 holds the wildcard pattern.
                base.Operands[0] = value;
            }
        }

        /// <summary>
        /// Gets or sets the pattern to search for.
        /// </summary>
        public Expression Pattern
        {
            get { return base.Operands[1]; }
            set
            {
                ThrowHelper.CheckNull("value", value);
                if (value.ExpressionType != ExpressionType.Text)
                    throw new FilterException(SR.GetString("ErrorTextExpressionExpected"));
                base.Operands[1] = value;
            }
        }

    }
}
