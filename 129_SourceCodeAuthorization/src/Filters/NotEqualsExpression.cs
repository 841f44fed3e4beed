#region Using Directives

using System;
using System.Globalization;
using SourceCode.HostClientAPI;

#endregion

namespace SourceCode.Authorization.Filters
{
    /// <summary>
    /// Tests if two expressions are inequal.
    /// </summary>
    public class NotEqualsExpression : LogicalExpression
    {
        #region Constructors

        /// <summary>
        /// Instantiate an empty NotEqualsExpression.
        /// </summary>
        public NotEqualsExpression()
            : base(OperatorType.NotEquals, OperatorArity.Binary, ExpressionTypes.All)
        {
        }

        /// <summary>
        /// Instantiate a new NotEqualsExpression.
        /// </summary>
        /// <param name="left">The left-hand side of the NotEquals expression.</param>
        /// <param name="right">The right-hand side of the NotEquals expression.</param>
        public NotEqualsExpression(Expression left, Expression right)
            : base(OperatorType.NotEquals, OperatorArity.Binary, ExpressionTypes.All, left, right)
        {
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

                // Type agreement is enforced only when Right is already present, so the first
                // operand assigned may be of any type. The second must then match it exactly.
                if (Operands[1] != null && value.ExpressionType != Operands[1].ExpressionType)
                {
                    throw new FilterException(String.Format(CultureInfo.CurrentCulture, Resources.ErrorSameExpressionTypeExpected));
                }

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

                // Mirrors the Left check: a mismatched Right throws FilterException before the
                // slot is written, so a failed assignment keeps the previous operand.
                if (Operands[0] != null && value.ExpressionType != Operands[0].ExpressionType)
                {
                    throw new FilterException(String.Format(CultureInfo.CurrentCulture, Resources.ErrorSameExpressionTypeExpected));
                }

                Operands[1] = value;
            }
        }

        #endregion
    }
}
