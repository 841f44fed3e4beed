/*
 * Unary boolean test whose single operand is a PropertyExpression; the result type is Boolean, set
 * by LogicalExpression.
 */
namespace SourceCode.WebDesigner.Management.Filters
{
	using System;

	public class IsNotBlank : LogicalExpression
	{
		public IsNotBlank()
			: base(OperatorType.IsNotBlank, OperatorArity.Unary, Expression.ExpressionTypes.All)
		{ }

		public IsNotBlank(PropertyExpression property)
			: base(OperatorType.IsNotBlank, OperatorArity.Unary, Expression.ExpressionTypes.All, property)
		{ }

		public PropertyExpression Property
		{
			// The cast throws InvalidCastException if the first operand holds some other
			// Expression kind.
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
