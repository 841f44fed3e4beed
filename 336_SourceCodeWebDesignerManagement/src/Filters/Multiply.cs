namespace SourceCode.WebDesigner.Management.Filters
{
	using System.Collections.Generic;

	/// <summary>Represents an expression that multiplies its operands.</summary>
	public class Multiply : OperatorExpression
	{
		/// <summary>This constructor is reserved for internal use only.</summary>
		public Multiply()
			: base(OperatorType.Multiply, OperatorArity.Variadic, ExpressionType.Number, Expression.ExpressionTypes.Number)
		{
		}

		/// <summary>
		/// The result is always Number, and only Number operands are allowed.
		/// </summary>
		public Multiply(Expression[] operands)
			: base(OperatorType.Multiply, OperatorArity.Variadic, ExpressionType.Number, Expression.ExpressionTypes.Number, operands)
		{
		}

		// Properties
		public IList<Expression> Items
		{
			get { return this.Operands; }
		}
	}
}
