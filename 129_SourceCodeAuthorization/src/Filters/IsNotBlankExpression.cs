#region Using Directives

using System;

#endregion

namespace SourceCode.Authorization.Filters
{
    /// <summary>
    /// Tests if an object expression is not blank.
    /// </summary>
    public class IsNotBlankExpression : LogicalExpression
    {
        #region Constructors

        /// <summary>
        /// Instantiate an empty IsNotBlankExpression.
        /// </summary>
        public IsNotBlankExpression()
            : base(OperatorType.IsNotBlank, OperatorArity.Unary, ExpressionTypes.All)
        {
        }

        /// <summary>
        /// Instantiate a new IsNotBlankExpression.
        /// </summary>
        /// <param name="property">The <see cref="PropertyExpression" /> to operate on.</param>
        public IsNotBlankExpression(PropertyExpression property)
            : base(OperatorType.IsNotBlank, OperatorArity.Unary, ExpressionTypes.All, property)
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
                // The cast assumes slot 0 holds a PropertyExpression; other expression kinds
                // stored through Operands make this getter throw InvalidCastException.
                return (PropertyExpression)Operands[0];
            }
            set
            {
                // Null is rejected, so once the operand is set it stays non-null when changed
                // through this property.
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
