using System;
using System.Collections;


namespace SourceCode.Forms.Authoring.Filters
{
    /// <summary>
    /// Represents a containing (IN) logical expression.
    /// </summary>
    public class Contains : LogicalExpression
    {
        /// <summary>
        /// Gets or sets the text to test.
        /// </summary>
        public Expression Text
        {
            get { return Operands[0]; }
            set
            {
                if (null == value)
                    throw new ArgumentNullException("value");

                // Only Text values are accepted; others throw FilterException before the slot is
                // changed.
                if (value.ExpressionType != ExpressionType.Text)
                    throw new FilterException(SR.GetString("ErrorTextExpressionExpected"));

                Operands[0] = value;
            }
        }

        /// <summary>
        /// Gets or sets the pattern.
        /// </summary>
        public Expression Pattern
        {
            get { return Operands[1]; }
            set
            {
                if (null == value)
                    throw new ArgumentNullException("value");

                // The pattern is restricted to Text as well, and is checked independently of the
                // text operand.
                if (value.ExpressionType != ExpressionType.Text)
                    throw new FilterException(SR.GetString("ErrorTextExpressionExpected"));

                Operands[1] = value;
            }
        }

        /// <summary>
        /// Gets the parent logical expression.
        /// </summary>
        public LogicalExpression LogicalExpression
        {
            // Null when the parent is not logical.
            get { return Container as LogicalExpression; }
        }

        #region Construction & Destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="Contains"/> class.
        /// </summary>
        public Contains()
            : base(OperatorType.Contains, OperatorArity.Binary, Expression.ExpressionTypes.Text)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Contains"/> class.
        /// </summary>
        /// <param name="text">The first text expression.</param>
        /// <param name="pattern">The second text expression.</param>
        /// <exception cref="FilterException">Both expressions are not textual.</exception>
        public Contains(Expression text, Expression pattern)
            : base(OperatorType.Contains, OperatorArity.Binary, Expression.ExpressionTypes.Text, text, pattern)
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
            // Operands are logical children only when nested in an operator.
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
            // Nothing local; the base disposes the operands.
            if (!IsDisposed)
            {
            }

            base.Dispose(disposing);
        }

        #endregion OperatorExpression Members
    }
}
