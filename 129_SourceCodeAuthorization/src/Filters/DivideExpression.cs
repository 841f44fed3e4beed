#region Using Directives

using System;
using System.Globalization;
using SourceCode.HostClientAPI;

#endregion

namespace SourceCode.Authorization.Filters
{
    /// <summary>
    /// Supports evaluating the quotient of its operands. Textual representations of amounts (such as dates) are converted to numbers 
    /// for reasons of simplifying the calculation.
    /// </summary>
    public class DivideExpression : OperatorExpression
    {
        #region Constructors

        /// <summary>
        /// Instantiates a DivideExpression.
        /// </summary>
        public DivideExpression()
            : base(OperatorType.Divide, OperatorArity.Binary, ExpressionType.Number, ExpressionTypes.Number)
        {
        }

        /// <summary>
        /// Instantiates a DivideExpression with the specified operands.
        /// </summary>
        /// <param name="dividend">A number expression.</param>
        /// <param name="divisor">A number expression.</param>
        public DivideExpression(Expression dividend, Expression divisor)
            : base(OperatorType.Divide, OperatorArity.Binary, ExpressionType.Number, ExpressionTypes.Number, dividend, divisor)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Get or set the <see cref="Expression" /> that provides the dividend to be divided.
        /// </summary>
        public Expression Dividend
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

                // Only Number is accepted, even though the class summary mentions dates. DateTime
                // operands throw FilterException here.
                if (value.ExpressionType != ExpressionType.Number)
                {
                    throw new FilterException(String.Format(CultureInfo.CurrentCulture, Resources.ErrorNumberExpressionExpected));
                }
                
                // Assigning a new dividend replaces only slot 0. The result type stays Number as
                // fixed by the constructors.
                Operands[0] = value;
            }
        }

        /// <summary>
        /// Get or set the <see cref="Expression" /> that provides the divisor to do the dividing.
        /// </summary>
        public Expression Divisor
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
                
                // Only the type is checked here; a zero divisor is accepted at this point.
                if (value.ExpressionType != ExpressionType.Number)
                {
                    throw new FilterException(String.Format(CultureInfo.CurrentCulture, Resources.ErrorNumberExpressionExpected));
                }
                
                Operands[1] = value;
            }
        }

        #endregion
    }
}
