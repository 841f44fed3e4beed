namespace SourceCode.WebDesigner.Management.Filters
{
	using System;
	using System.Text;

	/// <summary>This class defines a logical expression that returns true when the input value is false and vice-versa.</summary>
	public class Not : LogicalExpression
	{
		/// <summary>
		/// Passes null as the operands so the single slot stays empty until a loader or the setter
		/// fills it.
		/// </summary>
		internal Not()
			: base(OperatorType.Not, OperatorArity.Unary, Expression.ExpressionTypes.Boolean, null)
		{
		}

		public Not(Expression predicate)
			: base(OperatorType.Not, OperatorArity.Unary, Expression.ExpressionTypes.Boolean, predicate)
		{
			// Checked only after the base has stored the predicate, so a bad argument fails after
			// construction has begun.
			if (predicate == null)
				throw new ArgumentNullException("predicate");

			if (predicate.ExpressionType != ExpressionType.Boolean)
				throw new FilterException(SR.GetString("ErrorBooleanExpressionExpected"));

		}

		/// <summary>Specifies the expression evaluated by this operator.</summary>
		public Expression Predicate
		{
			get
			{ return this.Operands[0]; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");
				// Only a Boolean predicate may be negated.
				if (value.ExpressionType != ExpressionType.Boolean)
					throw new FilterException(SR.GetString("ErrorBooleanExpressionExpected"));

				this.Operands[0] = value;
			}
		}

	}
}
