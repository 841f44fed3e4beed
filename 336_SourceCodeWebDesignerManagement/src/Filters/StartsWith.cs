namespace SourceCode.WebDesigner.Management.Filters
{
	using System;
	using System.Text;

	/// <summary>
	/// Binary text test; operand 0 is the text and operand 1 the prefix.
	/// </summary>
	public class StartsWith : LogicalExpression
	{
		public StartsWith()
			: base(OperatorType.StartsWith, OperatorArity.Binary, Expression.ExpressionTypes.Text)
		{ }

		/// <summary>This constructor initializes a new instance of the StartsWith expression that tests if the text parameter starts with the pattern parameter</summary>
		/// <param name="text">Text to check.</param>
		/// <param name="pattern">Pattern to check for.</param>
		public StartsWith(Expression text, Expression pattern)
			: base(OperatorType.StartsWith, OperatorArity.Binary, Expression.ExpressionTypes.Text, text, pattern)
		{ }

		// Properties
		public Expression Text
		{
			get
			{ return this.Operands[0]; }
			set
			{
				// Rejects null, then any expression that is not Text.
				if (value == null)
					throw new ArgumentNullException("value");
				else if (value.ExpressionType != ExpressionType.Text)
					throw new FilterException(SR.GetString("ErrorTextExpressionExpected"));

				this.Operands[0] = value;
			}
		}

		public Expression Pattern
		{
			get
			{ return this.Operands[1]; }
			set
			{
				// The prefix must be Text as well.
				if (value == null)
					throw new ArgumentNullException("value");
				else if (value.ExpressionType != ExpressionType.Text)
					throw new FilterException(SR.GetString("ErrorTextExpressionExpected"));

				this.Operands[1] = value;
			}
		}
	}
}
