namespace SourceCode.Forms.Authoring.Filters
{
	using System;
	using System.Xml.XPath;
	using System.Collections;
	using SourceCode.Framework;

	/// <summary>
	/// Represents a less than or equal to (&lt;=) operator for a <see cref="Filter"/>.
	/// </summary>
	public class LessThanEquals : LogicalExpression
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="LessThanEquals"/> class.
		/// </summary>
		public LessThanEquals() : base(OperatorType.LessThanEquals, OperatorArity.Binary, ExpressionTypes.All)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LessThanEquals"/> class.
		/// </summary>
		public LessThanEquals(Expression left, Expression right)
			: base(OperatorType.LessThanEquals, OperatorArity.Binary, ExpressionTypes.All, left, right)
		{
		}

		/// <summary>
		/// Expression for the left side of comparison.
		/// </summary>
		public Expression Left
		{
			// Reads the slot directly, so it can be null until both sides are assigned.
			get {return Operands[0];}
			set
			{
				if (value == null) throw new ArgumentNullException("value"); 
				// The type match is only checked once the other side is set, so the first side
				// assigned fixes the type the second must match.
				if (Operands[1] != null)
				{
					if (value.ExpressionType != Operands[1].ExpressionType) throw new FilterException(SR.GetString("ErrorSameExpressionTypeExpected"));
				}

				// Writes straight into the operand slot; the result type stays Boolean whatever
				// the operands are.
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
				if (value == null) throw new ArgumentNullException("value");

				// When Left is still null, any expression type is accepted here.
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

		/// <summary>
		/// Returns the operands only while nested inside another operator; elsewhere it returns
		/// null.
		/// </summary>
		protected override IEnumerable ContainedList
		{
			get
			{
				if (this.Container != null && this.Container is OperatorExpression)
				{
					return this.Operands;
				}

				return null;
			}
		}

		protected override void Dispose(bool disposing)
		{
			// Nothing of its own to release; the base call does the cleanup.
			if (!this.IsDisposed)
			{
			}

			base.Dispose(disposing);
		}
	}
}
