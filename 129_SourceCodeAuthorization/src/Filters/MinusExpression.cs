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

                // Like the constructor, each setter checks that its value is Number or
                // DateTime and that it matches the other operand, when one is set.
                if (value.ExpressionType != ExpressionType.Number && value.ExpressionType != ExpressionType.DateTime)
                {
                    throw new FilterException(
                                    String.Format(CultureInfo.CurrentCulture,
                                    Resources.ErrorWrongExpressionType, "DateTime|Number", value.ExpressionType));
                }

                if (Operands[1] != null && Operands[1].ExpressionType != value.ExpressionType)
                {
                    throw new FilterException(String.Format(CultureInfo.CurrentCulture,
                                    Resources.ErrorSameExpressionTypeExpected));
                }
                
                // The result type is the type shared by both operands.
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

                // Right accepts Number or DateTime, and must match Left when Left is set. An
                // accepted value also sets the result type below.
                if (value.ExpressionType != ExpressionType.Number && value.ExpressionType != ExpressionType.DateTime)
                {
                    throw new FilterException(
                                        String.Format(CultureInfo.CurrentCulture,
                                        Resources.ErrorWrongExpressionType, "DateTime|Number", value.ExpressionType));
                }

                if (Operands[0] != null && Operands[0].ExpressionType != value.ExpressionType)
                {
                    throw new FilterException(String.Format(CultureInfo.CurrentCulture,
                                        Resources.ErrorSameExpressionTypeExpected));
                }

                // This matches the type Left established, so the result type is the shared type.
                ExpressionType = value.ExpressionType;
                Operands[1] = value;
            }
        }

        #endregion
    }
}
