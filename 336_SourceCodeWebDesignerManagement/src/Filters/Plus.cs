/*
 * Adds Number or DateTime operands. The two-operand constructor requires both sides to share one
 * type and adopts it as the result type. The array constructor is variadic and leaves the result
 * type to the base class.
 */
namespace SourceCode.WebDesigner.Management.Filters
{
	using System;
	using System.Collections.Generic;
	using System.Text;

	/// <summary>Represents an expression that evaluates to a sum of operands.</summary>
	public class Plus : OperatorExpression
	{
		/// <summary>This constructor is reserved for internal use only.</summary>
		public Plus()
			: base(OperatorType.Plus, OperatorArity.Binary, Expression.ExpressionTypes.Number | Expression.ExpressionTypes.DateTime)
		{
		}

		public Plus(Expression left, Expression right)
			: base(OperatorType.Plus, OperatorArity.Binary, Expression.ExpressionTypes.Number | Expression.ExpressionTypes.DateTime, left, right)
		{
			// For example, a Number plus a Number gives Number, while a Number plus a DateTime
			// throws a plain Exception, not a FilterException.
			if (left.ExpressionType == right.ExpressionType)
				this.ExpressionType = left.ExpressionType;
			else
				throw new Exception(SR.GetString("ErrorSameExpressionTypeExpected"));
		}

		public Plus(Expression[] operands)
			: base(OperatorType.Plus, OperatorArity.Variadic, Expression.ExpressionTypes.Number | Expression.ExpressionTypes.DateTime, operands)
		{
		}


		// Properties
		public IList<Expression> Items
		{
			// Returns the live operand list, so callers can add or remove operands with no type
			// check.
			get { return this.Operands; }
		}
	}
}
