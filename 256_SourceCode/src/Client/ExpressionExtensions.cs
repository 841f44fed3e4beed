using System;
using System.Linq.Expressions;

namespace SourceCode.Client
{
    internal static class ExpressionExtensions
    {
        /// <summary>
        /// Reduces a reducible node one step; a node that reduces to nothing or to itself is an error.
        /// </summary>
        public static Expression ReduceAndCheck(this Expression expression)
        {
            Expression reduced = expression.Reduce();
            if (reduced == null || reduced == expression)
                throw new ArgumentException("The expression must reduce to a different node.", nameof(expression));
            return reduced;
        }
    }
}
