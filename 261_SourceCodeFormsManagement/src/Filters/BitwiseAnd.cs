using System.Collections.Generic;

namespace SourceCode.Forms.Management.Filters
{
    /// <summary>Number BitwiseAnd expression.</summary>
    public class BitwiseAnd :
        LogicalExpression
    {
        /// <summary>Constructs a new BitwiseAnd.</summary>
        public BitwiseAnd() : base(OperatorType.BitwiseAnd, OperatorArity.Variadic, ExpressionTypes.Number) {}

        /// <summary>Constructs a new BitwiseAnd.</summary>
        /// <param name="predicates">The nested predicates for the BitwiseAnd expression.</param>
        public BitwiseAnd(params Expression[] predicates) : base(OperatorType.BitwiseAnd, OperatorArity.Variadic, ExpressionTypes.Number, predicates) {}

        /// <summary>The nested inner expressions.</summary>
        public IList<Expression> Predicates
        {
            // The operands are numbers while the result type of every logical expression is
            // Boolean.
            get { return this.Operands; }
        }
    } // class BitwiseAnd
}
