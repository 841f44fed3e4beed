/*
 * Binary node tagged OperatorType.StartsWith with Text and Pattern in Operands[0] and Operands[1];
 * both setters accept only non-null Text expressions.
 */
using System;

namespace SourceCode.Forms.Runtime.Filters
{
    public class StartsWith : LogicalExpression
    {
        public StartsWith() : base(OperatorType.StartsWith, OperatorArity.Binary, ExpressionTypes.Text)
        {
        }

        public StartsWith(Expression text, Expression pattern) : base(OperatorType.StartsWith, OperatorArity.Binary, ExpressionTypes.Text, text, pattern)
        {
        }

        public Expression Text
        {
            get => Operands[0];
            set
            {
                ThrowHelper.CheckNull(nameof(value), value);
                // Each side is checked against Text alone, not against the other side, so the
                // order in which Text and Pattern are set does not matter.
                if (value.ExpressionType != ExpressionType.Text)
                    throw new FilterException(SR.GetString("ErrorTextExpressionExpected"));
                Operands[0] = value;
            }
        }

        public Expression Pattern
        {
            get => Operands[1];
            set
            {
                ThrowHelper.CheckNull(nameof(value), value);
                // A Number or DateTime pattern throws FilterException.
                if (value.ExpressionType != ExpressionType.Text)
                    throw new FilterException(SR.GetString("ErrorTextExpressionExpected"));
                Operands[1] = value;
            }
        }
    }
}
