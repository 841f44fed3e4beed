using System.Collections.Generic;

namespace SourceCode.Forms.Management.Filters
{
    /// <summary>Boolean And expression.</summary>
    public class And :
        LogicalExpression
    {
        /// <summary>Constructs a new And.</summary>
        public And() : base(OperatorType.And, OperatorArity.Variadic, ExpressionTypes.Boolean) {}

        /// <summary>Constructs a new And.</summary>
        /// <param name="predicates">The nested predicates for the And expression.</param>
        public And(params Expression[] predicates) : base(OperatorType.And, OperatorArity.Variadic, ExpressionTypes.Boolean, predicates) {}

        /// <summary>The nested inner expressions.</summary>
        public IList<Expression> Predicates
        {
            // Gives direct access to the operand list, so predicates added here are not
            // type-checked.
            get { return this.Operands; }
        }
    } // class And
}
