namespace SourceCode.WebDesigner.Management.Filters
{
	using System;
	using System.Text;

	/// <summary>
	/// Accepts any operand type; the setters require both sides to match.
	/// </summary>
	public class LessThan : LogicalExpression
	{
		public LessThan()
			: base(OperatorType.LessThan, OperatorArity.Binary, Expression.ExpressionTypes.All)
		{ }

		/// <summary>This constructor initializes a new instance of the LessThan expression that tests if the left parameter is less than the right parameter</summary>
		/// <param name="left">Expression to check its value.</param>
		/// <param name="right">Expression to check its value.</param>
		public LessThan(Expression left, Expression right)
			: base(OperatorType.LessThan, OperatorArity.Binary, Expression.ExpressionTypes.All, left, right)
		{ }

		// Properties
		public Expression Left
		{
			get
			{ return this.Operands[0]; }
			set
			{
				// Compared only with a Right that is already set; null is rejected.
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
				// Must match Left's type when Left is set, or FilterException is raised.
				if (value == null)
					throw new ArgumentNullException("value");
				else if (this.Operands[0] != null && value.ExpressionType != this.Operands[0].ExpressionType)
					throw new FilterException(SR.GetString("ErrorSameExpressionTypeExpected"));

				this.Operands[1] = value;
			}
		}
	}

}
