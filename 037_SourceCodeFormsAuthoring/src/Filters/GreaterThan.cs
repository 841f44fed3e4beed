namespace SourceCode.Forms.Authoring.Filters
{
	using System;
	using System.Xml.XPath;
	using System.Collections;
	using SourceCode.Framework;

	/// <summary>
	/// Represents a greater than (&gt;) operator for a <see cref="Filter"/>.
	/// </summary>
	public class GreaterThan : LogicalExpression
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="GreaterThan"/> class.
		/// </summary>
		public GreaterThan() : base(OperatorType.GreaterThan, OperatorArity.Binary, ExpressionTypes.All)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GreaterThan"/> class.
		/// </summary>
		public GreaterThan(Expression left, Expression right)
			: base(OperatorType.GreaterThan, OperatorArity.Binary, ExpressionTypes.All, left, right)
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
				// Left must match Right only once Right exists; until then any type is accepted.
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
				// Null is refused, so a side cannot be cleared once it has been set.
				if (value == null) throw new ArgumentNullException("value");

				// Compared against Left only when Left exists; a mismatch raises FilterException.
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
