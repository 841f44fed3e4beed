namespace SourceCode.Forms.Client.Filters
{
    /// <summary>Represents the equality operator that is evaluated by comparing the first operand to a specified string.</summary>
    public class Matches : LogicalExpression
    {
        /// <summary>Initializes a new instance of the <see cref="T:SourceCode.Forms.Client.Filters.Matches" /> class.</summary>
        public Matches()
            : base(OperatorType.Matches, OperatorArity.Binary, ExpressionTypes.Text)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="T:SourceCode.Forms.Client.Filters.Matches" /> class with the specified text and pattern to match.</summary>
        /// <param name="text">The text to search.</param>
        /// <param name="pattern">The pattern to search for.</param>
        public Matches(Expression text, Expression pattern)
            : base(OperatorType.Matches, OperatorArity.Binary, ExpressionTypes.Text, text, pattern)
        {
        }

        /// <summary>Gets or sets the text to search.</summary>
        public Expression Text
        {
            // Binary: the text being compared is operand 0 and the pattern is operand 1.
            get
            {
                return Operands[0];
            }
            set
            {
                // Null throws. Any expression whose type is not Text raises FilterException, for
                // example a number or Boolean literal.
                ThrowHelper.CheckNull("value", value);
                if(value.ExpressionType != ExpressionType.Text)
                {
                    throw new FilterException(SR.GetString("ErrorTextExpressionExpected"));
                }
                Operands[0] = value;
            }
        }

        /// <summary>Gets or sets the pattern to search for.</summary>
        public Expression Pattern
        {
            get
            {
                return Operands[1];
            }
            set
            {
                // The same rule as for Text: only non-null Text expressions are accepted.
                ThrowHelper.CheckNull("value", value);
                if(value.ExpressionType != ExpressionType.Text)
                {
                    throw new FilterException(SR.GetString("ErrorTextExpressionExpected"));
                }
                Operands[1] = value;
            }
        }
    }
}
