namespace SourceCode.Forms.Client.Filters
{
    /// <summary>Represents the bracket operator which is used primarly for overriding the default precedance of operators.</summary>
    public class Bracket : OperatorExpression
    {
        /// <summary>Initializes a new instance of the <see cref="T:SourceCode.Forms.Client.Filters.Bracket" /> class.</summary>
        public Bracket()
            : base(OperatorType.Bracket, OperatorArity.Unary, ExpressionTypes.All)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="T:SourceCode.Forms.Client.Filters.Bracket" /> class with the specified items.</summary>
        /// <param name="items">The items to include in the bracket.</param>
        public Bracket(params Expression[] items)
            : base(OperatorType.Bracket, OperatorArity.Unary, ExpressionTypes.All, items)
        {
        }

        /// <summary>Gets or sets the item that is inside the bracket.</summary>
        public Expression InnerExpression
        {
            // Unary: the bracketed expression is the single operand, at index 0. The setter
            // applies no type check, since the bracket accepts all expression types.
            get
            {
                return Operands[0];
            }
            set
            {
                Operands[0] = value;
            }
        }
    }
}
