#region Using Directives

using System;

#endregion

namespace SourceCode.Authorization.Filters
{
    /// <summary>
    /// Test if an object expression is Not Null.
    /// </summary>
    public class IsNotNullExpression : LogicalExpression
    {
        #region Constructors

        /// <summary>
        /// Instantiate an empty IsNotNullExpression.
        /// </summary>
        public IsNotNullExpression()
            : base(OperatorType.IsNotNull, OperatorArity.Unary, ExpressionTypes.All)
        {
        }

        /// <summary>
        /// Instantiate a new IsNotNullExpression.
        /// </summary>
        /// <param name="property">The <see cref="PropertyExpression" /> to operate on.</param>
        public IsNotNullExpression(PropertyExpression property)
            : base(OperatorType.IsNotNull, OperatorArity.Unary, ExpressionTypes.All, property)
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
                // The cast assumes slot 0 holds a PropertyExpression; any other expression put
                // into Operands directly makes this getter throw InvalidCastException.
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
