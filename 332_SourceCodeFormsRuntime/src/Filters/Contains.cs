namespace SourceCode.Forms.Runtime.Filters {
    /// <summary>
    /// Represents a containment or substring test (CONTAINS).
    /// </summary>
    /// <seealso cref="T:SourceCode.Forms.Runtime.Filters.LogicalExpression"/>
    /// <seealso cref="T:SourceCode.Forms.Runtime.Filters.OperatorExpression"/>
    /// <seealso cref="F:SourceCode.Forms.Runtime.Filters.OperatorExpression.OperatorType.Contains"/>
    /// <seealso cref="F:SourceCode.Forms.Runtime.Filters.OperatorExpression.OperatorArity.Binary"/>
    /// <seealso cref="F:SourceCode.Forms.Runtime.Filters.ExpressionType.Text"/>
    /// <seealso cref="F:SourceCode.Forms.Runtime.Filters.Expression.ExpressionTypes.Text"/>
    public class Contains : LogicalExpression {
        /// <summary>
        /// Initializes a new instance of the <see cref="Contains"/> class.
        /// </summary>
        public Contains() : base(OperatorType.Contains, OperatorArity.Binary, ExpressionTypes.Text) {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Contains"/> class.
        /// </summary>
        /// <param name="text">The text where to search.</param>
        /// <param name="pattern">The pattern to search for.</param>
        public Contains(Expression text, Expression pattern) : base(OperatorType.Contains, OperatorArity.Binary, ExpressionTypes.Text, text, pattern) {
        }

        /// <summary>
        /// Gets or sets the text where to search.
        /// </summary>
        public Expression Text
        {
            get { return base.Operands[0] ; }
            set
            {
                // Only the setter checks for null and Text type, while the constructors pass their
                // operands to the base class without these checks here.
                ThrowHelper.CheckNull("value", value);
                if (value.ExpressionType != ExpressionType.Text)
                    throw new FilterException(SR.GetString("ErrorTextExpressionExpected"));
                // Operand 0 is the text to search and operand 1 is the pattern. Swapping them
                // changes the meaning of the test.
                base.Operands[0] = value;
            }
        }

        /// <summary>
        /// Gets or sets the pattern to search for.
        /// </summary>
        public Expression Pattern {
            get { return base.Operands[1]; }
            set {
                ThrowHelper.CheckNull("value", value);
                if (value.ExpressionType != ExpressionType.Text)
                    throw new FilterException(SR.GetString("ErrorTextExpressionExpected"));
                base.Operands[1] = value;
            }
        }
    }
}
