namespace SourceCode.Forms.Authoring.Filters
{
	using System;
	using System.Xml.XPath;
	using System.Collections;
	using SourceCode.Framework;

	/// <summary>
	/// Represents a less than (&lt;) operator for a <see cref="Filter"/>.
	/// </summary>
	public class LessThan : LogicalExpression
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="LessThan"/> class.
		/// </summary>
		public LessThan() : base(OperatorType.LessThan, OperatorArity.Binary, ExpressionTypes.All)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LessThan"/> class.
		/// </summary>
		public LessThan(Expression left, Expression right)
			: base(OperatorType.LessThan, OperatorArity.Binary, ExpressionTypes.All, left, right)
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
				// The type check runs only once Right is set, so the first side assigned fixes the
				// type.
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
				if (value == null) throw new ArgumentNullException("value");

				// While Left is unset, any type is accepted for Right.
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
				// Returns null unless the container is an OperatorExpression.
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
