namespace SourceCode.WebDesigner.Management.Filters
{
	using System;
	using System.Text;

	/// <summary>
	/// Accepts any operand types; only the setters require the two sides to share a type.
	/// </summary>
	public class GreaterThanEquals : LogicalExpression
	{
		public GreaterThanEquals()
			: base(OperatorType.GreaterThanEquals, OperatorArity.Binary, Expression.ExpressionTypes.All)
		{ }

		/// <summary>This constructor initializes a new instance of the GreaterThanEquals expression that tests if the left parameter is greater than or equal to the right parameter</summary>
		/// <param name="left">The left side of the expression.</param>
		/// <param name="right">The right side of the expression.</param>
		public GreaterThanEquals(Expression left, Expression right)
			: base(OperatorType.GreaterThanEquals, OperatorArity.Binary, Expression.ExpressionTypes.All, left, right)
		{ }

		// Properties
		public Expression Left
		{
			get
			{ return this.Operands[0]; }
			set
			{
				// Compared only against a Right that is set; the constructor path does not run
				// this check.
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
				// A mismatch with an existing Left, such as DateTime against Number, raises
				// FilterException.
				if (value == null)
					throw new ArgumentNullException("value");
				else if (this.Operands[0] != null && value.ExpressionType != this.Operands[0].ExpressionType)
					throw new FilterException(SR.GetString("ErrorSameExpressionTypeExpected"));

				this.Operands[1] = value;
			}
		}
	}

}
