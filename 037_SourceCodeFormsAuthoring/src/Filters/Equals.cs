namespace SourceCode.Forms.Authoring.Filters
{
	using System;
	using System.Xml.XPath;
	using System.Collections;
	using SourceCode.Framework;

	/// <summary>
	/// Equality comparison whose two sides must share one ExpressionType once both are set.
	/// </summary>
	public class Equals : LogicalExpression
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Equals"/> class.
		/// </summary>
		public Equals() : base(OperatorType.Equals, OperatorArity.Binary, ExpressionTypes.All)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Equals"/> class.
		/// </summary>
		public Equals(Expression left, Expression right)
			: base(OperatorType.Equals, OperatorArity.Binary, ExpressionTypes.All, left, right)
		{
		}

		/// <summary>
		/// Expression for the left side of comparison.
		/// </summary>
		public Expression Left
		{
			get {return Operands[0];}
			set
			{
				if (value == null) throw new ArgumentNullException("value"); 
				// Skipped while Right is unset, so Left may take any type until Right is assigned.
				if (Operands[1] != null)
				{
					if (value.ExpressionType != Operands[1].ExpressionType) throw new FilterException(SR.GetString("ErrorSameExpressionTypeExpected"));
				}

				Operands[0] = value;
			}
		}
		/// <summary>
		/// Expression for the right side of comparison.
		/// </summary>
		public Expression Right
		{
			get {return Operands[1];}
			set
			{
				// Null is refused even though the default constructor leaves the slot empty.
				if (value == null) throw new ArgumentNullException("value");
				// Compared against Left only when Left exists; mismatched types raise
				// FilterException.
				if (Operands[0] != null)
				{
					if (value.ExpressionType != Operands[0].ExpressionType) throw new FilterException(SR.GetString("ErrorSameExpressionTypeExpected"));
				}

				Operands[1] = value;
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
				// Only an operator container yields a list; any other container gives null.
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
