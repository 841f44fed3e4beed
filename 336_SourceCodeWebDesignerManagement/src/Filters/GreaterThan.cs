namespace SourceCode.WebDesigner.Management.Filters
{
	using System;
	using System.Text;

	/// <summary>
	/// Any operand type is allowed, but the setters require both sides to share it.
	/// </summary>
	public class GreaterThan : LogicalExpression
	{
		public GreaterThan()
			: base(OperatorType.GreaterThan, OperatorArity.Binary, Expression.ExpressionTypes.All)
		{ }

		/// <summary>This constructor initializes a new instance of the GreaterThan expression that tests if the left parameter is greater than the right parameter</summary>
		/// <param name="left">The left side of the expression.</param>
		/// <param name="right">The right side of the expression.</param>
		public GreaterThan(Expression left, Expression right)
			: base(OperatorType.GreaterThan, OperatorArity.Binary, Expression.ExpressionTypes.All, left, right)
		{ }

		// Properties
		public Expression Left
		{
			get
			{ return this.Operands[0]; }
			set
			{
				// Right is checked only when present, so the first assignment chooses the type.
				if (value == null)
					throw new ArgumentNullException("value");
				else if (this.Operands[1] != null && value.ExpressionType != this.Operands[1].ExpressionType)
					throw new FilterException(SR.GetString("ErrorSameExpressionTypeExpected"));

				this.Operands[0] = value;
			}
		}

		public Expression Right
		{
			get
			{ return this.Operands[1]; }
			set
			{
				// A type different from an existing Left raises FilterException.
				if (value == null)
					throw new ArgumentNullException("value");
				else if (this.Operands[0] != null && value.ExpressionType != this.Operands[0].ExpressionType)
					throw new FilterException(SR.GetString("ErrorSameExpressionTypeExpected"));

				this.Operands[1] = value;
			}
		}
	}
}
