#region Using Directives

using System;
using SourceCode.HostClientAPI;

#endregion

namespace SourceCode.Authorization.Filters
{
    /// <summary>
    /// Test if an object expression is Null.
    /// The semantics of the implementation are similar to the SQL IS NULL operator.
    /// </summary>
    public class IsNullExpression : LogicalExpression
    {
        #region Constructors

        /// <summary>
        /// Instantiate an empty IsNullExpression.
        /// </summary>
        public IsNullExpression()
            : base(OperatorType.IsNull, OperatorArity.Unary, ExpressionTypes.All)
        {
        }

        /// <summary>
        /// Instantiate a new IsNullExpression.
        /// </summary>
        /// <param name="property">The <see cref="PropertyExpression" /> to operate on.</param>
        public IsNullExpression(PropertyExpression property)
            : base(OperatorType.IsNull, OperatorArity.Unary, ExpressionTypes.All, property)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Get or set the <see cref="PropertyExpression" /> to operate on.
        /// </summary>
        public PropertyExpression Property
        {
            get
            {
                // The cast assumes slot 0 holds a PropertyExpression; anything else placed in
                // Operands directly makes this getter throw InvalidCastException.
                return (PropertyExpression)Operands[0];
            }
            set
            {
                // Null is rejected here, so the unary operand can only be cleared through Operands
                // itself, never through this property.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                Operands[0] = value;
            }
        }

        #endregion
    }
}
