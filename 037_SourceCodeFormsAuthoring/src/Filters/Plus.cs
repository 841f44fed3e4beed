/*
 * Addition over Number or DateTime operands, either as a binary pair whose types must match or as
 * a variadic list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

using SourceCode.Framework;

namespace SourceCode.Forms.Authoring.Filters
{
    [Serializable]
    public class Plus : OperatorExpression
    {
        #region Constructors

        public Plus()
            : base(OperatorType.Plus, OperatorArity.Binary, Expression.ExpressionTypes.Number | Expression.ExpressionTypes.DateTime)
        {
        }

        /// <summary>
        /// The result type comes from the operands, so adding two Number values gives a Number,
        /// while a Number plus a DateTime throws. The check runs after the base constructor has
        /// already taken both operands.
        /// </summary>
        public Plus(Expression left, Expression right)
            : base(OperatorType.Plus, OperatorArity.Binary, Expression.ExpressionTypes.Number | Expression.ExpressionTypes.DateTime,
                left, right)
        {
            if (left.ExpressionType == right.ExpressionType)
            {
                this.ExpressionType = left.ExpressionType;
            }
            else
            {
                throw new ArgumentException(SR.GetString("ErrorSameExpressionTypeExpected"));
            }
        }

        /// <summary>
        /// Unlike the other constructors this one is variadic. Any operand count passes, no type
        /// match is checked, and no result type is set.
        /// </summary>
        public Plus(params Expression[] expressions)
            : base(OperatorType.Plus, OperatorArity.Variadic, Expression.ExpressionTypes.Number | Expression.ExpressionTypes.DateTime, expressions)
        {
        }

        #endregion

        #region Properties

        public ExpressionCollection Items
        {
            get
            {
                return this.Operands;
            }
        }

        /// <summary>
        /// Null when there is no container or the container is not an Expression.
        /// </summary>
        public Expression Expression
        {
            get
            {
                return this.Container as Expression;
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
