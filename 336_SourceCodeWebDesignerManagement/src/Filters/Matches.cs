namespace SourceCode.WebDesigner.Management.Filters
{
	using System;
	using System.Text;

	/// <summary>Evaluate a string on a supplied pattern</summary>
	public class Matches : LogicalExpression
	{
		/// <summary>Constructs the Matches condition</summary>
		public Matches()
			: base(OperatorType.Matches, OperatorArity.Binary, Expression.ExpressionTypes.Text)
		{
		}

		/// <summary>This constructor initializes a new instance of the Matches expression that tests if the text parameter matches the pattern parameter</summary>
		/// <param name="text">Text to check in.</param>
		/// <param name="pattern">Pattern to check for.</param>
		public Matches(Expression text, Expression pattern)
			: base(OperatorType.Matches, OperatorArity.Binary, Expression.ExpressionTypes.Text, text, pattern)
		{ }


		// Properties
		public Expression Text
		{
			// Operand 0 holds the text and operand 1 the pattern; the setters below keep both as
			// Text.
			get
			{ return this.Operands[0]; }
			set
			{
				// A null value is rejected before the type is checked; a non-Text value raises
				// FilterException.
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
				// The pattern follows the same Text-only rule as the text.
				if (value == null)
					throw new ArgumentNullException("value");
				else if (value.ExpressionType != ExpressionType.Text)
					throw new FilterException(SR.GetString("ErrorTextExpressionExpected"));

				this.Operands[1] = value;
			}
		}
	}
}
