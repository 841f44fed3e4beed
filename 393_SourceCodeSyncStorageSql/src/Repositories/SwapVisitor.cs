using System.Linq.Expressions;

namespace SourceCode.Sync.Storage.Sql.Repositories
{
	/// <summary>
	/// Replaces one expression with another wherever it occurs, so the body of one lambda can be
	/// combined with another lambda's parameter.
	/// </summary>
	internal sealed class SwapVisitor : ExpressionVisitor
	{
		private readonly Expression _from;
		private readonly Expression _to;

		public SwapVisitor(Expression from, Expression to)
		{
			_from = from;
			_to = to;
		}

		public override Expression Visit(Expression node)
		{
			return node == _from ? _to : base.Visit(node);
		}
	}
}
