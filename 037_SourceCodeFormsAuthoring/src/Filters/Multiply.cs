namespace SourceCode.Forms.Authoring.Filters
{
	using System.Xml.XPath;
	using System.Collections;
	using filters = SourceCode.Forms.Authoring.Filters;

	/// <summary>
	/// Numeric product whose result is always Number; the params constructor allows any number of
	/// operands.
	/// </summary>
	public class Multiply : OperatorExpression
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Multiply"/> class.
		/// </summary>
		public Multiply() : base(OperatorType.Multiply, OperatorArity.Binary, filters.ExpressionType.Number, ExpressionTypes.Number)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Multiply"/> class.
		/// </summary>
		public Multiply(Expression left, Expression right)
			: base(OperatorType.Multiply, OperatorArity.Binary, filters.ExpressionType.Number, ExpressionTypes.Number, left, right)
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="Multiply"/> class.
		/// </summary>
		public Multiply(params Expression[] expressions)
			: base(OperatorType.Multiply, OperatorArity.Variadic, filters.ExpressionType.Number, ExpressionTypes.Number, expressions)
		{}

		/// <summary>
		/// The live operand collection, not a copy.
		/// </summary>
		public ExpressionCollection Items
		{
			get {return Operands;}
		}

		/// <summary>
		/// Gets the <see cref="Expression"/> that contains this expression.
		/// </summary>
		public Expression Expression
		{
			get {return this.Container as Expression;}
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
