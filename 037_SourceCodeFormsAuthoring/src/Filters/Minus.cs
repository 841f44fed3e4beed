namespace SourceCode.Forms.Authoring.Filters
{
	using System;
	using System.Xml.XPath;
	using System.Collections;
	using filters = SourceCode.Forms.Authoring.Filters;

	/// <summary>
	/// Subtraction whose result type follows its operands, Number or DateTime.
	/// </summary>
	public class Minus : OperatorExpression
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Minus"/> class.
		/// </summary>
		public Minus() : base(OperatorType.Minus, OperatorArity.Binary, ExpressionTypes.Number)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Minus"/> class.
		/// </summary>
		public Minus(Expression left, Expression right)
			: base(OperatorType.Minus, OperatorArity.Binary, ExpressionTypes.Number | ExpressionTypes.DateTime, left, right)
		{
			// The constructor requires both operands to share one type and takes that type for the
			// result.
			if (left.ExpressionType == right.ExpressionType)
			{
				ExpressionType = left.ExpressionType;

				return;
			}

			throw new ArgumentException(SR.GetString("ErrorSameExpressionTypeExpected"));
		}

		public Expression Left
		{
			get {return Operands[0];}
			set
			{
				if (value == null) throw new ArgumentNullException("value");

				// Each side is checked only against Number and DateTime, not against the other
				// side.
				if (value.ExpressionType != filters.ExpressionType.Number && value.ExpressionType != filters.ExpressionType.DateTime)
				{
					throw new FilterException(SR.GetString("ErrorWrongExpressionType", "DateTime|Number", value.ExpressionType));
				}

				// The result type follows whichever side was set last.
				ExpressionType = value.ExpressionType;
				Operands[0] = value;
			}
		}
		public Expression Right
		{
			get {return Operands[1];}
			set
			{
				if (value == null) throw new ArgumentNullException("value");

				if (value.ExpressionType != filters.ExpressionType.Number && value.ExpressionType != filters.ExpressionType.DateTime)
				{
					throw new FilterException(SR.GetString("ErrorWrongExpressionType", "DateTime|Number", value.ExpressionType));
				}

				// Setting Right alone can change the result type even when Left differs.
				ExpressionType = value.ExpressionType;
				Operands[1] = value;
			}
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
				// The operand list is returned only when the container is an operator.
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
