namespace SourceCode.Forms.Client.Filters
{
	/// <summary>
	/// The EndsWith class models the string suffix operator.
	/// </summary>
	public class EndsWith : LogicalExpression
	{
		/// <summary>
		/// Initializes a new instance of the EndsWith class with no text or pattern expressions.
		/// </summary>
		public EndsWith()
			: base(OperatorType.EndsWith, OperatorArity.Binary, ExpressionTypes.Text) { }

		/// <summary>
		/// Initializes a new instance of the EndsWith class with the specified text and pattern
		/// </summary>
		public EndsWith(Expression text, Expression pattern)
			: base(OperatorType.EndsWith, OperatorArity.Binary, ExpressionTypes.Text, text, pattern) { }

		/// <summary>
		/// Gets or sets the text expression to search within.
		/// </summary>
		public Expression Text
		{
			get => this.Operands[0];
            set
			{
                ThrowHelper.CheckNull(nameof(value), value);
                if (value.ExpressionType != ExpressionType.Text)
                    throw new FilterException(SR.GetString("ErrorTextExpressionExpected"));

				this.Operands[0] = value;
			}
		}

		/// <summary>
		/// Gets or sets the suffix pattern to search for.
		/// </summary>
		public Expression Pattern
		{
			get => this.Operands[1];
            set
			{
                ThrowHelper.CheckNull(nameof(value), value);
                // The suffix must be Text, the same rule Text follows.
                if (value.ExpressionType != ExpressionType.Text)
                    throw new FilterException(SR.GetString("ErrorTextExpressionExpected"));

				this.Operands[1] = value;
			}
		}
	}
}
