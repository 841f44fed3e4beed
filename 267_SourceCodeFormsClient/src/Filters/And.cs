using System.Collections.Generic;

namespace SourceCode.Forms.Client.Filters
{
    /// <summary>Represents the logical operator <c>&amp;&amp;</c> that is used to apply a logical AND operation to two or more expressions..</summary>
    public class And : LogicalExpression
    {
        /// <summary>Initializes a new instance of the <see cref="T:SourceCode.Forms.Client.Filters.And" /> class.</summary>
        public And()
            : base(OperatorType.And, OperatorArity.Variadic, ExpressionTypes.Boolean)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="T:SourceCode.Forms.Client.Filters.And" /> class with the specified predicates.</summary>
        /// <param name="predicates">A variable argument list of <see cref="T:SourceCode.Forms.Client.Filters.LogicalExpression" /> objects that are to have a logical AND operation applied to them.</param>
        public And(params Expression[] predicates)
            : base(OperatorType.And, OperatorArity.Variadic, ExpressionTypes.Boolean, predicates)
        {
        }

        /// <summary>Gets a collection of the predicates.</summary>
        public IList<Expression> Predicates
        {
            // The same list as Operands, so the predicates are the operands themselves. They are
            // declared Boolean, and the result is Boolean. The operator is variadic and accepts
            // two or more predicates.
            get
            {
                return Operands;
            }
        }
    }
}
