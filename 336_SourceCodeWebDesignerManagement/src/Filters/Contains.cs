namespace SourceCode.WebDesigner.Management.Filters
{
	using System;

	/// <summary>This class defines a logical expression that results in a boolean value. This class creates an instance of the Contains expression and allows to you perform fitlering operation on that instance based on a certain condition</summary>
	public class Contains : LogicalExpression
	{
		/// <summary>Initializes a new instance of the Contains expression</summary>
		public Contains()
			: base(OperatorType.Contains, OperatorArity.Binary, Expression.ExpressionTypes.Text)
		{
		}

		/// <summary>This constructor initializes a new instance of the Contains expression that tests if the text parameter contains the pattern parameter</summary>
		/// <param name="text">Text to check in.</param>
		/// <param name="pattern">Pattern to check for.</param>
		public Contains(Expression text, Expression pattern)
			: base(OperatorType.Contains, OperatorArity.Binary, Expression.ExpressionTypes.Text, text, pattern)
		{ }


		// Properties
		public Expression Text
		{
			// Operands[0] is assumed to exist; a Contains built with no operands may fail here.
			get
			{ return this.Operands[0]; }
			set
			{
				// Only Text operands are accepted; anything else raises FilterException, not
				// ArgumentException.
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
			// Same rule as Text: the pattern must be non-null and of Text type.
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");
				else if (value.ExpressionType != ExpressionType.Text)
					throw new FilterException(SR.GetString("ErrorTextExpressionExpected"));

				this.Operands[1] = value;
			}
		}
	}
}
