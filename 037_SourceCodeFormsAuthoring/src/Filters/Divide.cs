using System;
using System.Collections;


namespace SourceCode.Forms.Authoring.Filters
{
    /// <summary>
    /// Represents a division operator.
    /// </summary>
    public class Divide : OperatorExpression
    {
        /// <summary>
        /// Gets or sets the dividend.
        /// </summary>
        public Expression Dividend
        {
            get { return Operands[0]; }
            set
            {
                if (null == value)
                    throw new ArgumentNullException("value");

                // The dividend must be a Number expression. The check does not depend on the
                // divisor.
                if (value.ExpressionType != ExpressionType.Number)
                    throw new FilterException(SR.GetString("ErrorNumberExpressionExpected"));

                Operands[0] = value;
            }
        }

        /// <summary>
        /// Gets or sets the divisor.
        /// </summary>
        public Expression Divisor
        {
            get { return Operands[1]; }
            set
            {
                if (null == value)
                    throw new ArgumentNullException("value");

                // Only the type is checked; a constant zero divisor is not rejected here.
                if (value.ExpressionType != ExpressionType.Number)
                    throw new FilterException(SR.GetString("ErrorNumberExpressionExpected"));

                Operands[1] = value;
            }
        }

        /// <summary>
        /// Gets the parent expression.
        /// </summary>
        public Expression Expression
        {
            // Unlike the logical operators, this returns any parent expression, because a division
            // can nest in arithmetic.
            get { return Container as Expression; }
        }

        #region Construction & Destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="Divide"/> class.
        /// </summary>
        public Divide()
            : base(OperatorType.Divide, OperatorArity.Binary, ExpressionType.Number, ExpressionTypes.Number)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Divide"/> class.
        /// </summary>
        /// <param name="left">The dividend.</param>
        /// <param name="right">The divisor.</param>
        /// <exception cref="FilterException">Passed expressions are not arithemtic.</exception>
        public Divide(Expression left, Expression right)
            : base(OperatorType.Divide, OperatorArity.Binary, ExpressionType.Number, ExpressionTypes.Number, left, right)
        {
        }

        #endregion Construction & Destruction

        #region BaseObject Members

        /// <summary>
        /// Gets the logical children of this object.
        /// </summary>
        /// <value>The logical children of this object.</value>
        /// <remarks>This property returns the list that reflects the logical tree.</remarks>
        protected override System.Collections.IEnumerable ContainedList
        {
            // Operands count as children only under an operator container.
            get { return (null != Container && Container is OperatorExpression) ? this.Operands : null; }
        }

        #endregion BaseObject Members

        #region OperatorExpression Members

        /// <summary>
        /// Releases all resources used.
        /// </summary>
        /// <param name="disposing">Indicates are there any managed resources to dispose.</param>
        protected override void Dispose(bool disposing)
        {
            // Nothing local to release.
            if (!IsDisposed)
            {
            }

            base.Dispose(disposing);
        }

        #endregion OperatorExpression Members
    }
}
