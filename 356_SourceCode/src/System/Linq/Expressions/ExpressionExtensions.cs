using System;
using System.Linq.Expressions;
using SourceCode.Linq.Expressions;

namespace System.Linq.Expressions
{
	/// <summary>
	/// Extension methods for use with expression trees.
	/// </summary>
	public static class ExpressionExtensions
	{
		/// <summary>
		/// Creates a clone of the source expression replacing occurances of the oldExpression with the newExpression.
		/// </summary>
		/// <param name="target">The target expression to replace the child expression in.</param>
		/// <param name="oldExpression">The expression to find and replace in the expression.</param>
		/// <param name="newExpression">The replacement expression.</param>
		public static T Replace<T>(this T target, Expression oldExpression, Expression newExpression) where T : Expression
		{
			// The cast through Object lets the visitor's Expression result be cast back to T; it
			// throws if the replacement changes the node type.
			return (T)(Object)new SingleReplacementVisitor(oldExpression, newExpression).Visit(target);
		}
	}
}
