/*
 * Unary boolean test on a single PropertyExpression, the counterpart of IsNotNull.
 */
using System;

namespace SourceCode.WebDesigner.Management.Filters
{
	public class IsNull : LogicalExpression
	{
		public IsNull()
			: base(OperatorType.IsNull, OperatorArity.Unary, Expression.ExpressionTypes.All)
		{ }

		public IsNull(PropertyExpression property)
			: base(OperatorType.IsNull, OperatorArity.Unary, Expression.ExpressionTypes.All, property)
		{ }

		public PropertyExpression Property
		{
			get
			{ return (PropertyExpression)this.Operands[0]; }
			set
			{
				// A null property is rejected here, and the value is stored as the first operand
				// without any type check.
				if (value == null)
					throw new ArgumentNullException("value");

				this.Operands[0] = value;
			}
		}
	}
}
