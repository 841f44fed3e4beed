using System.Collections;


namespace SourceCode.Forms.Authoring.Filters
{
    /// <summary>
    /// Represents a conjunction logical operator.
    /// </summary>
    public class And : LogicalExpression
    {
        /// <summary>
        /// Gets the predicates.
        /// </summary>
        /// <value>The predicates.</value>
        public ExpressionCollection Predicates
        {
            // The predicates are the operand list itself, so edits here change the operands
            // directly.
            get { return Operands; }
        }

        /// <summary>
        /// Gets the parent logical expression.
        /// </summary>
        public LogicalExpression LogicalExpression
        {
            // Null when the conjunction has no logical parent.
            get { return Container as LogicalExpression; }
        }

        #region Construction & Destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="And"/> class.
        /// </summary>
        public And()
            : base(OperatorType.And, OperatorArity.Variadic, Expression.ExpressionTypes.Boolean)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="And"/> class.
        /// </summary>
        /// <param name="predicates">Predicates to perform boolean conjunction upon.</param>
        /// <exception cref="FilterException">A passed expression is not boolean.</exception>
        public And(params Expression[] predicates)
            : base(OperatorType.And, OperatorArity.Variadic, Expression.ExpressionTypes.Boolean, predicates)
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
            // Nothing of its own is held.
            if (!IsDisposed)
            {
            }

            base.Dispose(disposing);
        }

        #endregion OperatorExpression Members
    }
}
