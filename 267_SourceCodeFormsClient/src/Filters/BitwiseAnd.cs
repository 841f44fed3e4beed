namespace SourceCode.Forms.Client.Filters
{
    /// <summary>Represents a logical operator <c>&amp;</c> applied to two or more expressions that produces a number.</summary>
    public class BitwiseAnd : LogicalExpression
    {
        /// <summary>Initializes a new instance of the <see cref="T:SourceCode.Forms.Client.Filters.BitwiseAnd" /> class.</summary>
        public BitwiseAnd()
            : base(OperatorType.BitwiseAnd, OperatorArity.Variadic, ExpressionTypes.Number)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="T:SourceCode.Forms.Client.Filters.BitwiseAnd" /> class with the specified predicates.</summary>
        /// <param name="predicates">A variable argument list of expressions that are to have a bitwise AND operation applied to them.</param>
        public BitwiseAnd(params Expression[] predicates)
            : base(OperatorType.BitwiseAnd, OperatorArity.Variadic, ExpressionTypes.Number, predicates)
        {
        }

        /// <summary>Gets a collection of the predicates.</summary>
        /// <returns>A collection of predicates.</returns>
        public System.Collections.Generic.IList<Expression> Predicates
        {
            // The same list as Operands. Unlike And, the operands are declared as Number. The
            // operator is variadic, so more than two may be given.
            get
            {
                return Operands;
            }
        }
    }
}
