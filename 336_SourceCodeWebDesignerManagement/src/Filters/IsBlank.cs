/*
 * Unary boolean test that takes one PropertyExpression operand, accepting any expression type.
 */
using System;

namespace SourceCode.WebDesigner.Management.Filters
{
	public class IsBlank : LogicalExpression
	{
		public IsBlank()
			: base(OperatorType.IsBlank, OperatorArity.Unary, Expression.ExpressionTypes.All)
		{ }

		public IsBlank(PropertyExpression property)
			: base(OperatorType.IsBlank, OperatorArity.Unary, Expression.ExpressionTypes.All, property)
		{ }

		public PropertyExpression Property
		{
			get
			{ return (PropertyExpression)this.Operands[0]; }
			set
			{
				// Only null is rejected, because the parameter type already limits the value to a
				// PropertyExpression.
				if (value == null)
					throw new ArgumentNullException("value");

				this.Operands[0] = value;
			}
		}
	}
}
