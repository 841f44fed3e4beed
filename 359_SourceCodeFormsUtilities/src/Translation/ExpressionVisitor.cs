/*
 * Walks a filter expression and collects its string values: until the template collection reports
 * started, each non-empty string value goes to the caller's key callback; after that, values and
 * property display paths are appended to its current builder. Function, operator and logical nodes
 * add nothing.
 */
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Filters;

using System;

namespace SourceCode.Forms.Utilities.Translation
{
    internal class ExpressionVisitor : IExpressionVisitor
    {
        /// <summary>
        /// Returns the same collection instance, so state changed through the traversal context is
        /// what the visit methods read.
        /// </summary>
        public ITraverseContext Context => TemplateBuilderCollection;

        public TemplateBuilderCollection TemplateBuilderCollection { get; set; }

        public ExpressionVisitor(Action<string> addKey)
        {
            AddKey = addKey;

            TemplateBuilderCollection = new TemplateBuilderCollection();
        }

        internal Action<string> AddKey { get; }

        public void Visit(FunctionExpression expression)
        {
        }

        public void Visit(OperatorExpression expression)
        {
        }

        public void Visit(PropertyExpression expression)
        {
            if (TemplateBuilderCollection.IsStarted)
            {
                TemplateBuilderCollection.Current.AddContext(expression.DisplayPath);
            }
        }

        public void Visit(ValueExpression expression)
        {
            // Values with child items are skipped, so only leaf values are collected.
            if (expression.Items.Count == 0)
            {
                string text = expression.Value as string;

                // Null, empty and non-string values add nothing; a numeric value, for example,
                // becomes null through the cast.
                if (string.IsNullOrEmpty(text))
                {
                    return;
                }

                if (!TemplateBuilderCollection.IsStarted)
                {
                    AddKey(text);

                    return;
                }

                TemplateBuilderCollection.Current.AddValue(text);
            }
        }

        public void Visit(LogicalExpression expression)
        {
        }
    }
}
