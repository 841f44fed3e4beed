using System;
using System.Collections;


namespace SourceCode.Forms.Authoring.Filters
{
    /// <summary>
    /// Represents an approximate ("equals" or "greater") (ge/>=) logical expression.
    /// </summary>
    public class GreaterThanEquals : LogicalExpression
    {
        /// <summary>
        /// Gets or sets the left relational operand.
        /// </summary>
        public Expression Left
        {
            get { return Operands[0]; }
            set
            {
                if (null == value)
                    throw new ArgumentNullException("value");

                // The operands may be any type, but both must have the same type. The check is
                // skipped while the other slot is still empty.
                if (null != Operands[1] && value.ExpressionType != Operands[1].ExpressionType)
                    throw new FilterException(SR.GetString("ErrorSameExpressionTypeExpected"));

                Operands[0] = value;
            }
        }

        /// <summary>
        /// Gets or sets the right relational operand.
        /// </summary>
        public Expression Right
        {
            get { return Operands[1]; }
            set
            {
                if (null == value)
                    throw new ArgumentNullException("value");

                // A mirror of the Left check. For example, a Number right operand against a Text
                // left operand throws.
                if (null != Operands[0] && value.ExpressionType != Operands[0].ExpressionType)
                    throw new FilterException(SR.GetString("ErrorSameExpressionTypeExpected"));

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
        /// Initializes a new instance of the <see cref="GreaterThanEquals"/> class.
        /// </summary>
        public GreaterThanEquals()
            : base(OperatorType.GreaterThanEquals, OperatorArity.Binary, Expression.ExpressionTypes.All)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GreaterThanEquals"/> class.
        /// </summary>
        /// <param name="left">The left relational operand.</param>
        /// <param name="right">The right relational operand.</param>
        /// <exception cref="FilterException">Expressions does not return values of the same type.</exception>
        public GreaterThanEquals(Expression left, Expression right)
            : base(OperatorType.GreaterThanEquals, OperatorArity.Binary, Expression.ExpressionTypes.All, left, right)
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
