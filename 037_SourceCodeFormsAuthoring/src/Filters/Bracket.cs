using System.Collections;


namespace SourceCode.Forms.Authoring.Filters
{
    /// <summary>
    /// Represents a parenthesized expression.
    /// </summary>
    public class Bracket : OperatorExpression
    {
        /// <summary>
        /// Gets or sets the inner expression.
        /// </summary>
        public Expression InnerExpression
        {
            // Operand slot 0 always holds the inner term, because the base is built with unary
            // arity.
            get { return Operands[0]; }
            set { Operands[0] = value; }
        }

        #region Construction & Destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="Bracket"/> class.
        /// </summary>
        public Bracket()
            : base(OperatorType.Bracket, OperatorArity.Unary, Expression.ExpressionTypes.All)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Bracket"/> class.
        /// </summary>
        /// <param name="innerExpression">The inner expression.</param>
        public Bracket(Expression innerExpression)
            : base(OperatorType.Bracket, OperatorArity.Unary, Expression.ExpressionTypes.All, innerExpression)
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
            // Operands are exposed as logical children only while this bracket sits inside another
            // operator. At the top level, with no container, it reports no children.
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
            // Nothing of its own is held; operand cleanup is left to the base class.
            if (!IsDisposed)
            {
            }

            base.Dispose(disposing);
        }

        #endregion OperatorExpression Members
    }
}
