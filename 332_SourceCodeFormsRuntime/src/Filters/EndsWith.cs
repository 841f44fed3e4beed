namespace SourceCode.Forms.Runtime.Filters {
    /// <summary>
    /// Represents a suffix test (ENDSWITH).
    /// </summary>
    /// <seealso cref="T:SourceCode.Forms.Runtime.Filters.LogicalExpression"/>
    /// <seealso cref="T:SourceCode.Forms.Runtime.Filters.OperatorExpression"/>
    /// <seealso cref="F:SourceCode.Forms.Runtime.Filters.OperatorExpression.OperatorType.EndsWith"/>
    /// <seealso cref="F:SourceCode.Forms.Runtime.Filters.OperatorExpression.OperatorArity.Binary"/>
    /// <seealso cref="F:SourceCode.Forms.Runtime.Filters.ExpressionType.Text"/>
    /// <seealso cref="F:SourceCode.Forms.Runtime.Filters.Expression.ExpressionTypes.Text"/>
    public class EndsWith : LogicalExpression   {
        /// <summary>
        /// Initializes a new instance of the <see cref="EndsWith"/> class.
        /// </summary>
        public EndsWith() : base(OperatorType.EndsWith, OperatorArity.Binary, ExpressionTypes.Text) {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EndsWith"/> class.
        /// </summary>
        /// <param name="text">The text where to search.</param>
        /// <param name="pattern">The pattern to search for.</param>
        public EndsWith(Expression text, Expression pattern) : base(OperatorType.EndsWith, OperatorArity.Binary, ExpressionTypes.Text, text, pattern) {
        }

        /// <summary>
        /// Gets or sets the text where to search.
        /// </summary>
        public Expression Text
        {
            get { return base.Operands[0]; }
            set
            {
                // The type check runs only on assignment. Values passed to the constructor are not
                // checked here.
                ThrowHelper.CheckNull("value", value);
                if (value.ExpressionType != ExpressionType.Text)
                    throw new FilterException(SR.GetString("ErrorTextExpressionExpected"));
                // Operand 0 is the full text and operand 1 is the suffix to look for, so their
                // order matters.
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
