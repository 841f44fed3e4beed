/*
 * Unary negation node whose single operand must have ExpressionType Boolean.
 */
using System;

namespace SourceCode.Forms.Runtime.Filters
{
    public class Not : LogicalExpression
    {
        /// <summary>
        /// The cast picks the base overload that takes an operand array, with null in place of
        /// operands.
        /// </summary>
        internal Not() : base(OperatorType.Not, OperatorArity.Unary, ExpressionTypes.Boolean, (Expression[])null)
        {
        }

        public Not(Expression predicate) : base(OperatorType.Not, OperatorArity.Unary, ExpressionTypes.Boolean, predicate)
        {
            // Checks run after the base constructor has received predicate; a non-Boolean
            // predicate throws FilterException and no instance is returned.
            ThrowHelper.CheckNull(nameof(predicate), predicate);
            if (predicate.ExpressionType != ExpressionType.Boolean)
                throw new FilterException(SR.GetString("ErrorBooleanExpressionExpected"));
         }

        public Expression Predicate
        {
            get => Operands[0];
            set
            {
                ThrowHelper.CheckNull(nameof(value), value);
                if (value.ExpressionType != ExpressionType.Boolean)
                    throw new FilterException(SR.GetString("ErrorBooleanExpressionExpected"));
                Operands[0] = value;
            }
        }
    }
}
