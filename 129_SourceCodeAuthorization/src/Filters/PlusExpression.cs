#region Using Directives

using System;
using System.Collections.Generic;
using System.Globalization;
using SourceCode.HostClientAPI;

#endregion

namespace SourceCode.Authorization.Filters
{
    /// <summary>
    /// Supports evaluating the sum of its operands (all of which must have the same expression type). Textual 
    /// representations of amounts (such as dates) are converted to numbers for reasons of simplifying the calculation.
    /// </summary>
    /// <seealso cref="OperatorExpression" />
    public class PlusExpression : OperatorExpression
    {
        /// <summary>
        /// Instantiates a PlusExpression.
        /// </summary>
        public PlusExpression()
            : base(OperatorType.Plus, OperatorArity.Binary, ExpressionTypes.Number | ExpressionTypes.DateTime)
        {
        }

        /// <summary>
        /// Instantiates a PlusExpression with the specified operands.
        /// </summary>
        /// <param name="left">A <see cref="ValueExpression" /> object.</param>
        /// <param name="right">A <see cref="ValueExpression" /> object.</param>
        /// <exception cref="System.ArgumentNullException" />
        /// <exception cref="SourceCode.Authorization.Filters.FilterException" />
        public PlusExpression(Expression left, Expression right)
            : base(OperatorType.Plus, OperatorArity.Binary, ExpressionTypes.Number | ExpressionTypes.DateTime, left, right)
        {
            // These checks run after the base constructor has already received the operands, so
            // they only guard the type comparison below.
            if (left == null)
            {
                throw new ArgumentNullException("left");
            }

            if (right == null)
            {
                throw new ArgumentNullException("right");
            }

            // The result type follows the operands, so two DateTime operands give a DateTime sum.
            // Mixing Number and DateTime throws instead of choosing one.
            if (left.ExpressionType == right.ExpressionType)
            {
                ExpressionType = left.ExpressionType;
            }
            else
            {
                throw new FilterException(String.Format(CultureInfo.CurrentCulture,
                                Resources.ErrorSameExpressionTypeExpected));
            }
        }

        /// <summary>
        /// Instantiates a PlusExpression object with the array of operands specified.
        /// </summary>
        /// <param name="operands">Array of expressions to add.</param>
        public PlusExpression(Expression[] operands)
            : base(OperatorType.Plus, OperatorArity.Variadic, ExpressionTypes.Number | ExpressionTypes.DateTime, operands)
        {
        }

        /// <summary>
        /// Retrieves the collection of plus items.
        /// </summary>
        /// <value>The items list.</value>
        public IList<Expression> Items
        {
            get
            {
                // This returns the live operand list, so adding or removing items changes the
                // operands without any type check.
                return Operands;
            }
        }
    }
}
