#region Using Directives

using System;
using System.Collections.Generic;
using SourceCode.HostClientAPI;

#endregion

namespace SourceCode.Authorization.Filters
{
    /// <summary>
    /// Supports evaluating the product of its operands (all of which must have the same expression type).
    /// Textual representations of amounts (such as dates) are converted to numbers for reasons of simplifying
    /// the calculation.
    /// </summary>
    /// <seealso cref="OperatorExpression" />
    public class MultiplyExpression : OperatorExpression
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MultiplyExpression" /> class.
        /// </summary>
        public MultiplyExpression()
            : base(OperatorType.Multiply, OperatorArity.Variadic, ExpressionType.Number, ExpressionTypes.Number)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiplyExpression" /> class.
        /// </summary>
        /// <param name="operands">Array of expressions to multiply.</param>
        public MultiplyExpression(Expression[] operands)
            : base(OperatorType.Multiply, OperatorArity.Variadic, ExpressionType.Number, ExpressionTypes.Number, operands)
        {
        }

        /// <summary>
        /// Gets the set of items to be multiplied.
        /// </summary>
        /// <value>Returns a list of items that are multiplied together.</value>
        public IList<Expression> Items
        {
            get
            {
                // This returns the live operand list; items added through it bypass the
                // Number-only restriction declared in the constructors.
                return Operands;
            }
        }
    }
}
