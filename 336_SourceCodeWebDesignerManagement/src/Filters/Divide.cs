namespace SourceCode.WebDesigner.Management.Filters
{
	using System;
	using System.Text;

	/// <summary>Represents an expression that divides two operands.</summary>
	public class Divide : OperatorExpression
	{
		/// <summary>This constructor is reserved for internal use only.</summary>
		public Divide()
			: base(OperatorType.Divide, OperatorArity.Binary, ExpressionType.Number, Expression.ExpressionTypes.Number)
		{
		}

		/// <summary>
		/// The result is always Number; the constructor does not guard against division by zero.
		/// </summary>
		public Divide(Expression dividend, Expression divisor)
			: base(OperatorType.Divide, OperatorArity.Binary, ExpressionType.Number, Expression.ExpressionTypes.Number, dividend, divisor)
		{
		}


		// Properties
		/// <summary>Gets or sets the expression which represents the dividend for the divide operation.</summary>
		/// <value>An Expression instance that evalutes down to a number.</value>
		public Expression Dividend
		{
			get
			{ return this.Operands[0]; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");
				// A non-Number dividend raises FilterException.
				if (value.ExpressionType != ExpressionType.Number)
					throw new FilterException(SR.GetString("ErrorNumberExpressionExpected"));

				this.Operands[0] = value;
			}
		}

		/// <summary>Gets or sets the expression which represents the divisor for the divide operation.</summary>
		/// <value>An Expression instance that evalutes down to a number.</value>
		public Expression Divisor
		{
			get
			{ return this.Operands[1]; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");
				// Only the type is checked; a zero divisor is accepted here.
				if (value.ExpressionType != ExpressionType.Number)
					throw new FilterException(SR.GetString("ErrorNumberExpressionExpected"));

				this.Operands[1] = value;
			}
		}
	}
}
