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

				// Each side must be Number or DateTime and match the other side, when it is set.
				if (value.ExpressionType != filters.ExpressionType.Number && value.ExpressionType != filters.ExpressionType.DateTime)
				{
					throw new FilterException(SR.GetString("ErrorWrongExpressionType", "DateTime|Number", value.ExpressionType));
				}
				if (Operands[1] != null && Operands[1].ExpressionType != value.ExpressionType)
				{
					throw new FilterException(SR.GetString("ErrorSameExpressionTypeExpected"));
				}

				// The result type is the type both sides share.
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
				if (Operands[0] != null && Operands[0].ExpressionType != value.ExpressionType)
				{
					throw new FilterException(SR.GetString("ErrorSameExpressionTypeExpected"));
				}

				// Right must match Left, so the result type stays the shared type.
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
