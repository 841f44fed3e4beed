namespace SourceCode.WebDesigner.Management.Filters
{
	using System;
	using System.Text;

	/// <summary>
	/// Binary inequality of any type; both sides must share one type.
	/// </summary>
	public class NotEquals : LogicalExpression
	{
		public NotEquals()
			: base(OperatorType.NotEquals, OperatorArity.Binary, Expression.ExpressionTypes.All)
		{ }

		/// <summary>This constructor initializes a new instance of the NotEquals expression that tests if the left two parameters are not equal</summary>
		/// <param name="left">Expression to check its value.</param>
		/// <param name="right">Expression to check its value.</param>
		public NotEquals(Expression left, Expression right)
			: base(OperatorType.NotEquals, OperatorArity.Binary, Expression.ExpressionTypes.All, left, right)
		{ }



		// Properties
		public Expression Left
		{
			get
			{ return this.Operands[0]; }
			set
			{
				// A type check is made only against a Right that is already set, so the first side
				// assigned sets the required type.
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
				// Must match Left's type when Left is present; a mismatch raises FilterException.
				if (value == null)
					throw new ArgumentNullException("value");
				else if (this.Operands[0] != null && value.ExpressionType != this.Operands[0].ExpressionType)
					throw new FilterException(SR.GetString("ErrorSameExpressionTypeExpected"));

				this.Operands[1] = value;
			}
		}
	}
}
