using System.Linq.Expressions;

namespace SourceCode.Linq.Expressions
{
	/// <summary>
	/// Rewrites an expression tree, putting one expression in place of every occurrence of
	/// another.
	/// </summary>
	public class SingleReplacementVisitor : ExpressionVisitor
	{
		private readonly Expression _oldExpression;
		private readonly Expression _newExpression;

		public SingleReplacementVisitor(Expression oldExpression, Expression newExpression)
		{
			_oldExpression = oldExpression;
			_newExpression = newExpression;
		}

		public override Expression Visit(Expression node)
		{
			// Occurrences are matched by reference; the replacement itself is not visited again.
			if (node != null && node == _oldExpression)
				return _newExpression;

			return base.Visit(node);
		}
	}
}
