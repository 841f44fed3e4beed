using System;

namespace SourceCode.Forms.Client.Filters
{
    /// <summary>Represents the function <i>Contains(arg,arg)</i> that applies a test to determine if a string contains another string.</summary>
    public class Contains : LogicalExpression
    {
        /// <summary>Initializes a new instance of the <see cref="T:SourceCode.Forms.Client.Filters.Contains" /> class.</summary>
        public Contains()
            : base(OperatorType.Contains, OperatorArity.Binary, ExpressionTypes.Text)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="T:SourceCode.Forms.Client.Filters.Contains" /> class with the specified text and pattern.</summary>
        /// <param name="text">The text to search.</param>
        /// <param name="pattern">The pattern to search for.</param>
        public Contains(Expression text, Expression pattern)
            : base(OperatorType.Contains, OperatorArity.Binary, ExpressionTypes.Text, text, pattern)
        {
        }

        /// <summary>Gets or sets the text to search.</summary>
        public Expression Text
        {
            // Binary: the searched text is operand 0 and the pattern is operand 1.
            get
            {
                return Operands[0];
            }
            set
            {
                // Null throws. Any expression whose type is not Text raises FilterException, for
                // example a PropertyExpression for a date or Guid property.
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
