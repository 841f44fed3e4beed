using System;
using System.Collections;


namespace SourceCode.Forms.Authoring.Filters
{
    /// <summary>
    /// Represents a blank logical expression.
    /// </summary>
    public class IsBlank : LogicalExpression
    {
        /// <summary>
        /// Gets or sets the property to test.
        /// </summary>
        public PropertyExpression Property
        {
            // The cast throws if slot 0 holds an expression that is not a PropertyExpression.
            get { return (PropertyExpression)Operands[0]; }
            set
            {
                if (null == value)
                    throw new ArgumentNullException("value");

                Operands[0] = value;
            }
        }

        /// <summary>
        /// Gets the parent logical expression.
        /// </summary>
        public LogicalExpression LogicalExpression
        {
            // Null when the container is not a LogicalExpression.
            get { return Container as LogicalExpression; }
        }

        #region Construction & Destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="IsBlank"/> class.
        /// </summary>
        public IsBlank()
            : base(OperatorType.IsBlank, OperatorArity.Unary, Expression.ExpressionTypes.All)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IsBlank"/> class.
        /// </summary>
        /// <param name="property">The property to test.</param>
        public IsBlank(PropertyExpression property)
            : base(OperatorType.IsBlank, OperatorArity.Unary, Expression.ExpressionTypes.All, property)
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
            // Operands appear in the logical tree only while nested in another operator.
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
            // No local resources; disposal goes entirely to the base.
            if (!IsDisposed)
            {
            }

            base.Dispose(disposing);
        }

        #endregion OperatorExpression Members
    }
}
