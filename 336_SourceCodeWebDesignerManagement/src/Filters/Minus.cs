namespace SourceCode.WebDesigner.Management.Filters
{
	using System;
	using System.Text;

	/// <summary>Represents an expression that evaluates to the difference of two operands.</summary>
	public class Minus : OperatorExpression
	{
		/// <summary>This constructor is reserved for internal use only.</summary>
		public Minus()
			: base(OperatorType.Minus, OperatorArity.Binary, Expression.ExpressionTypes.Number)
		{
		}

		/// <summary>
		/// Allows DateTime operands, which the parameterless constructor's Number-only constraint
		/// does not.
		/// </summary>
		public Minus(Expression left, Expression right)
			: base(OperatorType.Minus, OperatorArity.Binary, Expression.ExpressionTypes.Number | Expression.ExpressionTypes.DateTime, left, right)
		{
			// Both sides must share one type, which then becomes the result type; a mismatch
			// throws a plain Exception.
			if (left.ExpressionType == right.ExpressionType)
				this.ExpressionType = left.ExpressionType;
			else
				throw new Exception(SR.GetString("ErrorSameExpressionTypeExpected"));
		}


		// Properties
		public Expression Left
		{
			get
			{ return this.Operands[0]; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");

				// Accepts Number or DateTime that matches the other side, once that side is set.
				if ((value.ExpressionType != ExpressionType.Number) && (value.ExpressionType != ExpressionType.DateTime))
					throw new FilterException(SR.GetString("ErrorWrongExpressionType", "DateTime|Number", value.ExpressionType));
				else if (this.Operands[1] != null && value.ExpressionType != this.Operands[1].ExpressionType)
					throw new FilterException(SR.GetString("ErrorSameExpressionTypeExpected"));

				// The result type is the type both sides share.
				this.ExpressionType = value.ExpressionType;
				this.Operands[0] = value;
			}
		}

		public Expression Right
		{
			get
			{ return this.Operands[1]; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");

				if ((value.ExpressionType != ExpressionType.Number) && (value.ExpressionType != ExpressionType.DateTime))
					throw new FilterException(SR.GetString("ErrorWrongExpressionType", "DateTime|Number", value.ExpressionType));
				else if (this.Operands[0] != null && value.ExpressionType != this.Operands[0].ExpressionType)
					throw new FilterException(SR.GetString("ErrorSameExpressionTypeExpected"));

				// As with Left, the result type is the type both sides share.
				this.ExpressionType = value.ExpressionType;
				this.Operands[1] = value;
			}
		}
	}
}
