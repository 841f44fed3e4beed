namespace SourceCode.Forms.Management.Filters
{
    /// <summary>Bracket expression.</summary>
    public class Bracket : OperatorExpression
    {
        /// <summary>Constructs a new Bracket.</summary>
        public Bracket() : base(OperatorType.Bracket, OperatorArity.Unary, ExpressionTypes.All) {}

        /// <summary>Constructs a new Bracket.</summary>
        /// <param name="items">The nested <see cref="Expression"/> items for the Bracket expression.</param>
        public Bracket(params Expression[] items) : base(OperatorType.Bracket, OperatorArity.Unary, ExpressionTypes.All, items) {}

        /// <summary>The nested inner expression.</summary>
        public Expression InnerExpression
        {
            // The parameterless constructor passes no operands, so reading or setting this before
            // one is added fails.
            get { return this.Operands[0]; }
            set { this.Operands[0] = value; }
        }
    } // class Bracket
}
