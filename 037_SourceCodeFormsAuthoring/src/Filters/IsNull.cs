namespace SourceCode.Forms.Authoring.Filters
{
	using System;
	using System.Xml.XPath;
	using System.Collections;

	/// <summary>
	/// Represents an Is Null operator for a <see cref="Filter"/>.
	/// </summary>
	public class IsNull : LogicalExpression
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="IsNull"/> class.
		/// </summary>
		public IsNull() : base(OperatorType.IsNull, OperatorArity.Unary, ExpressionTypes.All) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="IsNull"/> class.
		/// </summary>
		/// <param name="property">The <see cref="PropertyExpression"/> that must be null.</param>
		public IsNull(PropertyExpression property) : base(OperatorType.IsNull, OperatorArity.Unary, ExpressionTypes.All, property) { }

		/// <summary>
		/// Gets or sets the <see cref="PropertyExpression"/> which must be null.
		/// </summary>
		public PropertyExpression Property
		{
			// This cast throws when the operand is another kind of Expression.
			get {return (PropertyExpression)Operands[0];}
			set
			{
				// Null is refused; the operand type is not checked.
				if (value == null) throw new ArgumentNullException("value"); 
				Operands[0] = value;
			}
		}

		/// <summary>
		/// Gets the <see cref="LogicalExpression"/> that contains this expression.
		/// </summary>
		public LogicalExpression LogicalExpression
		{
			get {return this.Container as LogicalExpression;}
		}

		protected override IEnumerable ContainedList
		{
			get
			{
				// Only an operator container yields the operand list.
				if (this.Container != null && this.Container is OperatorExpression)
				{
					return this.Operands;
				}

				return null;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (!this.IsDisposed)
			{
			}

			base.Dispose(disposing);
		}
	}
}
