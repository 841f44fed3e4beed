namespace SourceCode.WebDesigner.Management.Filters
{
	using System;
	using System.Text;

	/// <summary>
	/// Binary comparison of any type, as long as both sides end up with the same type.
	/// </summary>
	public class Equals : LogicalExpression
	{
		public Equals()
			: base(OperatorType.Equals, OperatorArity.Binary, Expression.ExpressionTypes.All)
		{ }

		/// <summary>This constructor initializes a new instance of the Equals expression that tests if the left two parameters are equal</summary>
		/// <param name="left">Expression to check its value.</param>
		/// <param name="right">Expression to check its value.</param>
		public Equals(Expression left, Expression right)
			: base(OperatorType.Equals, OperatorArity.Binary, Expression.ExpressionTypes.All, left, right)
		{ }

		// Properties
		public Expression Left
		{
			get
			{ return this.Operands[0]; }
			set
			{
				// A type check is made only once the other side is set, so the first side assigned
				// fixes the type the second side must match.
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
				// Compared with Left when it is set; for example, a Number against a Text throws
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
