/*
 * Passes the non-empty string of each leaf value expression to the callback given at construction.
 * Function, operator, property and logical expressions always return true, and value expressions
 * return true only when wrapping exactly one nested value expression.
 */
using System;
using SourceCode.Forms.Authoring.Filters;

namespace SourceCode.Forms.Utilities.Translation
{
    internal class ExpressionVisitor : IExpressionVisitor
    {
        public ExpressionVisitor(Action<string> addKey)
        {
            AddKey = addKey;
        }

        internal Action<string> AddKey { get; }

        public bool Visit(FunctionExpression expression)
        {
            return true;
        }

        public bool Visit(OperatorExpression expression)
        {
            return true;
        }

        public bool Visit(PropertyExpression expression)
        {
            return true;
        }

        public bool Visit(ValueExpression expression)
        {
            bool queryChildren = false;

            // Value has no child expression, it's a leaf expression.
            if (expression.Items.Count == 0)
            {
                // A non-string value gives null here and is skipped, like an empty string.
                var text = expression.Value as string;
                if (!string.IsNullOrEmpty(text))
                {
                    AddKey(text);
                }
            }

            // Only process a single nested ValueExpression.
            else if (expression.HasItems && expression.Items.Count == 1 && expression.Items[0] is ValueExpression)
            {
                queryChildren = true;
            }

            // A value with several items, or one item of another type, returns false and yields no
            // key.
            return queryChildren;
        }

        public bool Visit(LogicalExpression expression)
        {
            return true;
        }
    }
}
