#region Using Directives

using System;
using System.Globalization;
using SourceCode.HostClientAPI;

#endregion

namespace SourceCode.Authorization.Filters
{
    /// <summary>
    /// Supports evaluating the difference of its operands (both of which must have the same expression type).
    /// Textual representations of amounts (such as dates) are converted to numbers for reasons of simplifying
    /// the calculation.
    /// </summary>
    public class MinusExpression : OperatorExpression
    {
        #region Constructors

        /// <summary>
        /// Instantiates a MinusExpression.
        /// </summary>
        public MinusExpression()
            : base(OperatorType.Minus, OperatorArity.Binary, ExpressionTypes.Number)
        {
        }

        /// <summary>
        /// Instantiates a MinusExpression with the specified operands.
        /// </summary>
        /// <param name="left">A number or date/time expression.</param>
        /// <param name="right">A number or date/time expression.</param>
        /// <exception cref="System.ArgumentNullException" />
        /// <exception cref="SourceCode.Authorization.Filters.FilterException" />
        public MinusExpression(Expression left, Expression right)
            : base(OperatorType.Minus, OperatorArity.Binary, ExpressionTypes.Number | ExpressionTypes.DateTime, left, right)
        {
            // The null checks happen after the base constructor has been given the operands; they
            // guard the type comparison and ExpressionType assignment below.
            if (left == null)
            {
                throw new ArgumentNullException("left");
            }

            if (right == null)
            {
                throw new ArgumentNullException("right");
            }

            // Both operands must share one type, and the result takes that type. For example,
            // Number minus Number gives Number, and DateTime minus Number throws.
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

        #endregion

        #region Properties

        /// <summary>
        /// Get or set the Left-hand <see cref="Expression" /> for this expression.
        /// </summary>
        /// <exception cref="System.ArgumentNullException" />
        /// <exception cref="SourceCode.Authorization.Filters.FilterException" />
        public Expression Left
        {
            get
            {
                return Operands[0];
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                // Unlike the constructor, each setter checks only that its value is Number or
                // DateTime. It does not require the value to match the other operand.
                if (value.ExpressionType != ExpressionType.Number && value.ExpressionType != ExpressionType.DateTime)
                {
                    throw new FilterException(
                                    String.Format(CultureInfo.CurrentCulture,
                                    Resources.ErrorWrongExpressionType, "DateTime|Number", value.ExpressionType));
                }
                
                // The result type is taken from whichever operand was set last. Setting Left to
                // DateTime and then Right to Number leaves the expression typed Number.
                ExpressionType = value.ExpressionType;
                Operands[0] = value;
            }
        }

        /// <summary>
        /// Get or set the Right-hand <see cref="Expression" /> for this expression.
        /// </summary>
        /// <exception cref="System.ArgumentNullException" />
        /// <exception cref="SourceCode.Authorization.Filters.FilterException" />
        public Expression Right
        {
            get
            {
                return Operands[1];
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                // Right accepts Number or DateTime on its own, without comparing against Left. An
                // accepted value also overwrites the result type below.
                if (value.ExpressionType != ExpressionType.Number && value.ExpressionType != ExpressionType.DateTime)
                {
                    throw new FilterException(
                                        String.Format(CultureInfo.CurrentCulture,
                                        Resources.ErrorWrongExpressionType, "DateTime|Number", value.ExpressionType));
                }

                // This overwrites whatever type Left established, so the order of assignment
                // decides the final result type.
                ExpressionType = value.ExpressionType;
                Operands[1] = value;
            }
        }

        #endregion
    }
}
