/*
 * Addition node over Number or DateTime operands, built empty, from two operands or from an array.
 */
using System;

namespace SourceCode.Forms.Runtime.Filters
{
    public class Plus : OperatorExpression
    {
        public Plus() : base(OperatorType.Plus, OperatorArity.Binary, ExpressionTypes.Number | ExpressionTypes.DateTime)
        {
        }

        public Plus(Expression left, Expression right) : base(OperatorType.Plus, OperatorArity.Binary, ExpressionTypes.Number | ExpressionTypes.DateTime, left, right)
        {
            // Both operands must share a type, which is copied into ExpressionType; two Numbers
            // give Number, while a Number and a DateTime throw.
            if (left.ExpressionType == right.ExpressionType)
                this.ExpressionType = left.ExpressionType;
            else
                throw new Exception(SR.GetString("ErrorSameExpressionTypeExpected"));
        }

        /// <summary>
        /// Variadic form; this constructor makes no operand type comparison.
        /// </summary>
        public Plus(Expression[] operands) : base(OperatorType.Plus, OperatorArity.Variadic, ExpressionTypes.Number | ExpressionTypes.DateTime, operands)
        {
        }

        public System.Collections.Generic.IList<Expression> Items => Operands;
    }
}
