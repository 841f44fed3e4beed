/*
 * Binary text test whose first operand is the text and whose second is the pattern it should start
 * with. Both operands are expected to be Text expressions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

using SourceCode.Framework;

namespace SourceCode.Forms.Authoring.Filters
{
    [Serializable]
    public class StartsWith : LogicalExpression
    {
        #region Constructors

        public StartsWith()
            : base(OperatorType.StartsWith, OperatorArity.Binary, Expression.ExpressionTypes.Text)
        {
        }

        /// <summary>
        /// This constructor does not check that the operands are Text; only the base's count check
        /// applies.
        /// </summary>
        public StartsWith(Expression text, Expression pattern)
            : base(OperatorType.StartsWith, OperatorArity.Binary, Expression.ExpressionTypes.Text, text, pattern)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Reads and replaces the first operand slot. The setter rejects a null value and any
        /// non-Text expression before touching the collection.
        /// </summary>
        public Expression Text
        {
            get
            {
                return this.Operands[0];
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                else if (value.ExpressionType != ExpressionType.Text)
                {
                    throw new FilterException(SR.GetString("ErrorTextExpressionExpected"));
                }

                this.Operands[0] = value;
            }
        }

        /// <summary>
        /// Follows the same rules as Text, applied to the second operand slot.
        /// </summary>
        public Expression Pattern
        {
            get
            {
                return this.Operands[1];
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                else if (value.ExpressionType != ExpressionType.Text)
                {
                    throw new FilterException(SR.GetString("ErrorTextExpressionExpected"));
                }

                this.Operands[1] = value;
            }
        }

        public LogicalExpression LogicalExpression
        {
            get
            {
                return this.Container as LogicalExpression;
            }
        }

        /// <summary>
        /// Operands are exposed as the contained list only while nested in another operator, and
        /// null otherwise.
        /// </summary>
        protected override IEnumerable ContainedList
        {
            get
            {
                // Only return a collection if we're an operator (this is used for deserialization issues)
                if (this.Container != null && this.Container is OperatorExpression)
                {
                    return this.Operands;
                }

                return null;
            }
        }

        #endregion

        #region Methods
        #region Protected Methods

        protected override void Dispose(bool disposing)
        {
            if (!base.IsDisposed)
            {
            }

            base.Dispose(disposing);
        }

        #endregion
        #endregion
    }
}
