/*
 * Adds an extension method that compiles an expression field part and throws
 * InvalidOperationException listing every compiler message, one per line, when any error or
 * warning is reported.
 */
using System;
using System.Text;
using SourceCode.Expressions;
using SourceCode.Workflow.Expressions.Design;

namespace SourceCode.WebDesigner.Authoring.SharePoint
{
    internal static class Helpers
    {
        public static void CompileAndThrowException(this ExpressionFieldPart expressionFieldPart)
        {
            var results = expressionFieldPart.Compile();

            // Warnings alone are enough to throw.
            if (results.Errors.HasErrors || results.Errors.HasWarnings)
            {
                var sb = new StringBuilder();
                foreach (ExpressionCompilerError err in results.Errors)
                {
                    sb.AppendLine(err.ToString());
                }
                throw new InvalidOperationException(sb.ToString());
            }
        }
    }
}
