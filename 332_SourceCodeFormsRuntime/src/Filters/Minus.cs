/*
 * Binary subtraction node whose operands are both Number or both DateTime, and whose
 * ExpressionType follows them. The two-argument constructor compares the operand types and copies
 * the shared one into ExpressionType, throwing otherwise; each setter runs the same checks and
 * updates ExpressionType before storing its operand.
 */
using System;

namespace SourceCode.Forms.Runtime.Filters
{
    public class Minus : OperatorExpression
    {
        public Minus() : base(OperatorType.Minus, OperatorArity.Binary, ExpressionTypes.Number)
        {
        }

        public Minus(Expression left, Expression right) : base(OperatorType.Minus, OperatorArity.Binary, ExpressionTypes.Number | ExpressionTypes.DateTime, left, right)
        {
            // A null left or right fails here with NullReferenceException; two DateTime operands
            // give ExpressionType DateTime, while a Number and a DateTime throw System.Exception.
            if (left.ExpressionType == right.ExpressionType)
                this.ExpressionType = left.ExpressionType;
            else
                throw new Exception(SR.GetString("ErrorSameExpressionTypeExpected"));
        }

        public Expression Left
        {
            get => Operands[0];
            set
            {
                ThrowHelper.CheckNull(nameof(value), value);
                // Each side accepts a Number or a DateTime that matches the other side, once set.
                if (value.ExpressionType != ExpressionType.Number && value.ExpressionType != ExpressionType.DateTime)
                    throw new FilterException(SR.GetString("ErrorWrongExpressionType", "DateTime|Number", value.ExpressionType));
                // Example: with Right a DateTime, a Number Left throws here; every check precedes
                // the assignments below, so a rejected value leaves both ExpressionType and
                // Operands[0] untouched.
                if (Operands[1] != null && value.ExpressionType != Operands[1].ExpressionType)
                    throw new FilterException(SR.GetString("ErrorSameExpressionTypeExpected"));
                // The result type is the type both operands share.
                ExpressionType = value.ExpressionType;
                Operands[0] = value;
            }
        }

        public Expression Right
        {
            get => Operands[1];
            set
            {
                ThrowHelper.CheckNull(nameof(value), value);
                if (value.ExpressionType != ExpressionType.Number && value.ExpressionType != ExpressionType.DateTime)
                    throw new FilterException(SR.GetString("ErrorWrongExpressionType", "DateTime|Number", value.ExpressionType));
                if (Operands[0] != null && value.ExpressionType != Operands[0].ExpressionType)
                    throw new FilterException(SR.GetString("ErrorSameExpressionTypeExpected"));
                this.ExpressionType = value.ExpressionType;
                Operands[1] = value;
            }
        }
    }
}
