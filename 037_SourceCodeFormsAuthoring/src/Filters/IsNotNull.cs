namespace SourceCode.Forms.Authoring.Filters
{
	using System;
	using System.Xml.XPath;
	using System.Collections;

	/// <summary>
	/// Represents an Is Not Null operator for a <see cref="Filter"/>.
	/// </summary>
	public class IsNotNull : LogicalExpression
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="IsNotNull"/> class.
		/// </summary>
		public IsNotNull() : base(OperatorType.IsNotNull, OperatorArity.Unary, ExpressionTypes.All) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="IsNotNull"/> class.
		/// </summary>
		/// <param name="property">The <see cref="PropertyExpression"/> that must not be null.</param>
		public IsNotNull(PropertyExpression property) : base(OperatorType.IsNotNull, OperatorArity.Unary, ExpressionTypes.All, property) { }

		/// <summary>
		/// Gets or sets the <see cref="PropertyExpression"/> which must not be null.
		/// </summary>
		public PropertyExpression Property
		{
			// This cast throws if the operand is not a PropertyExpression, for example one read
			// from XML.
			get {return (PropertyExpression)Operands[0];}
			set
			{
				// No type check here; any PropertyExpression is accepted.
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
				// Gives null unless the container is an OperatorExpression.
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
