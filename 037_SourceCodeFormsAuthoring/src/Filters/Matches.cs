using System;
using System.Collections;


namespace SourceCode.Forms.Authoring.Filters
{
    /// <summary>
    /// Represents a matching (LIKE) logical expression.
    /// </summary>
    public class Matches : LogicalExpression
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

                // Both operands must be Text. The type is checked per assignment, with no
                // comparison to the other operand.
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

                // The pattern must also be Text. A number or boolean pattern throws
                // FilterException.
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
            // Null when this test is not nested in a logical parent.
            get { return Container as LogicalExpression; }
        }

        #region Construction & Destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="Matches"/> class.
        /// </summary>
        public Matches()
            : base(OperatorType.Matches, OperatorArity.Binary, Expression.ExpressionTypes.Text)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Matches"/> class.
        /// </summary>
        /// <param name="text">The first text expression.</param>
        /// <param name="pattern">The second text expression.</param>
        /// <exception cref="FilterException">Both expressions are not textual.</exception>
        public Matches(Expression text, Expression pattern)
            : base(OperatorType.Matches, OperatorArity.Binary, Expression.ExpressionTypes.Text, text, pattern)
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
            // Operands are logical children only under an operator container.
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
