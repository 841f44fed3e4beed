namespace SourceCode.Forms.Management.Filters
{
    /// <summary>Boolean contains expression.</summary>
    public class Contains :
        LogicalExpression
    {
        /// <summary>Constructs a new Contains.</summary>
        public Contains() : base(OperatorType.Contains, OperatorArity.Binary, ExpressionTypes.Text) {}

        /// <summary>Constructs a new Contains.</summary>
        /// <param name="text">The <see cref="Expression"/> text/string.</param>
        /// <param name="pattern">The <see cref="Expression"/> search string/text/pattern.</param>
        public Contains(Expression text, Expression pattern) : base(OperatorType.Contains, OperatorArity.Binary, ExpressionTypes.Text, text, pattern) { }

        /// <summary>The expression that is the text/string.</summary>
        public Expression Text
        {
            get { return this.Operands[0]; }
            set
            {
                ThrowHelper.CheckNull("value", value);
                // Only Text expressions are accepted, matching the operand types given to the base
                // constructor.
                if (value.ExpressionType != ExpressionType.Text) { throw new FilterException(SR.GetString("ErrorTextExpressionExpected")); }
                this.Operands[0] = value;
            }
        }

        /// <summary>The expression that is the search string/text/pattern.</summary>
        public Expression Pattern
        {
            // The pattern is the second operand, after the text.
            get { return this.Operands[1]; }
            set
            {
                ThrowHelper.CheckNull("value", value);
                if (value.ExpressionType != ExpressionType.Text) { throw new FilterException(SR.GetString("ErrorTextExpressionExpected")); }
                this.Operands[1] = value;
            }
        }
    } // class Contains
}
