/*
 * Unary boolean test over one PropertyExpression operand. The setter refuses null and writes the
 * first operand directly.
 */
namespace SourceCode.WebDesigner.Management.Filters
{
	using System;

	public class IsNotNull : LogicalExpression
	{
		public IsNotNull()
			: base(OperatorType.IsNotNull, OperatorArity.Unary, Expression.ExpressionTypes.All)
		{ }

		public IsNotNull(PropertyExpression property)
			: base(OperatorType.IsNotNull, OperatorArity.Unary, Expression.ExpressionTypes.All, property)
		{ }

		public PropertyExpression Property
		{
			// Casts the first operand back to PropertyExpression, so any other kind stored there
			// fails at read time.
			get
			{ return (PropertyExpression)this.Operands[0]; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");

				this.Operands[0] = value;
			}
		}
	}
}
