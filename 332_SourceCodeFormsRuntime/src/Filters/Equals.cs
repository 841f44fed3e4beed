/*
 * Binary equality node over operands of any expression type, provided both sides share one
 * ExpressionType when assigned through Left or Right.
 */
using System;

namespace SourceCode.Forms.Runtime.Filters
{
    public class Equals : LogicalExpression
    {
        public Equals() : base(OperatorType.Equals, OperatorArity.Binary, ExpressionTypes.All)
        {
        }

        public Equals(Expression left, Expression right) : base(OperatorType.Equals, OperatorArity.Binary, ExpressionTypes.All, left, right)
        {
        }

        public Expression Left
        {
            get => Operands[0];
            set
            {
                ThrowHelper.CheckNull(nameof(value), value);
                // The check applies only once the other side is set, so the first side assigned
                // may be any type; after both are set, changing both to another type needs a new
                // instance, since each setter compares against the other's current type.
                if (Operands[1] != null && value.ExpressionType != Operands[1].ExpressionType)
                    throw new FilterException(SR.GetString("ErrorSameExpressionTypeExpected"));
                Operands[0] = value;
            }
        }

        public Expression Right
        {
            get => Operands[1];
            set
            {
                ThrowHelper.CheckNull(nameof(value), value);
                if (Operands[0] != null && value.ExpressionType != Operands[0].ExpressionType)
                    throw new FilterException(SR.GetString("ErrorSameExpressionTypeExpected"));
                Operands[1] = value;
            }
        }
    }
}
