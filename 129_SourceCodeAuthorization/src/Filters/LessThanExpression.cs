#region Using Directives

using System;
using System.Globalization;
using SourceCode.HostClientAPI;

#endregion

namespace SourceCode.Authorization.Filters
{
    /// <summary>
    /// Tests if one expression is Less Than (lt) another.
    /// For numbers and dates this is determined by magnitude.
    /// </summary>
    public class LessThanExpression : LogicalExpression
    {
        #region Constructors

        /// <summary>
        /// Instantiate an empty LessThanExpression.
        /// </summary>
        public LessThanExpression()
            : base(OperatorType.LessThan, OperatorArity.Binary, ExpressionTypes.All)
        {
        }

        /// <summary>
        /// Instantiate a new LessThanExpression.
        /// </summary>
        /// <param name="left">The left-hand side of the LessThan expression.</param>
        /// <param name="right">The right-hand side of the LessThan expression.</param>
        public LessThanExpression(Expression left, Expression right)
            : base(OperatorType.LessThan, OperatorArity.Binary, ExpressionTypes.All, left, right)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Get or set the Left-hand <see cref="Expression" /> for this expression.
        /// </summary>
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

                // Types are compared only once the other side exists, so either side may be set
                // first. Setting Left to Text while Right is Number throws and leaves Left
                // unchanged.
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

                // Mirrors the Left check, so both operands always share one expression type once
                // both are set through these setters. The constructor path is not checked here.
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
