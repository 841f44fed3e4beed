namespace SourceCode.WebDesigner.Management.Filters
{
	using System;
	using System.Text;

	/// <summary>
	/// Accepts any operand types; the setters keep both sides the same type.
	/// </summary>
	public class LessThanEquals : LogicalExpression
	{
		public LessThanEquals()
			: base(OperatorType.LessThanEquals, OperatorArity.Binary, Expression.ExpressionTypes.All)
		{ }

		/// <summary>This constructor initializes a new instance of the LessThanEquals expression that tests if the left parameter is less than or equal to the right</summary>
		/// <param name="left">The left side of the expression.</param>
		/// <param name="right">The right side of the expression.</param>
		public LessThanEquals(Expression left, Expression right)
			: base(OperatorType.LessThanEquals, OperatorArity.Binary, Expression.ExpressionTypes.All, left, right)
		{ }

		// Properties
		public Expression Left
		{
			get
			{ return this.Operands[0]; }
			set
			{
				// The check applies only when Right is already set; null is rejected outright.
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
				// Must equal Left's type when Left is set, or FilterException is raised.
				if (value == null)
					throw new ArgumentNullException("value");
				else if (this.Operands[0] != null && value.ExpressionType != this.Operands[0].ExpressionType)
					throw new FilterException(SR.GetString("ErrorSameExpressionTypeExpected"));

				this.Operands[1] = value;
			}
		}
	}

}
