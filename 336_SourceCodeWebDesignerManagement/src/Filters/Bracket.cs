/*
 * Wraps one inner expression of any type as a unary operator; InnerExpression reads and replaces
 * the first operand without any null or type check.
 */
namespace SourceCode.WebDesigner.Management.Filters
{
	public class Bracket : OperatorExpression
	{
		public Bracket()
			: base(OperatorType.Bracket, OperatorArity.Unary, Expression.ExpressionTypes.All)
		{ }

		public Bracket(params Expression[] items)
			: base(OperatorType.Bracket, OperatorArity.Unary, Expression.ExpressionTypes.All, items)
		{ }

		public Expression InnerExpression
		{
			get
			{ return this.Operands[0]; }
			set
			{ this.Operands[0] = value; }
		}
	}
}
