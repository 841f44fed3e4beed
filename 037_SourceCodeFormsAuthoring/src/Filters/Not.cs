/*
 * Unary logical negation whose single operand must have Boolean type, checked both when
 * constructed with a predicate and when Predicate is set.
 */
namespace SourceCode.Forms.Authoring.Filters
{
	using System;
	using System.Xml.XPath;
	using System.Collections;
	using SourceCode.Framework;
	using filters = SourceCode.Forms.Authoring.Filters;

	public class Not : LogicalExpression
	{
		/// <summary>
		/// The lone null binds as a null operands array; Expression.FromXml uses this constructor
		/// and then fills the node through ReadXml.
		/// </summary>
		internal Not() : base(OperatorType.Not, OperatorArity.Unary, ExpressionTypes.Boolean, null){}

		/// <summary>
		/// Initializes a new instance of the <see cref="Not"/> class.
		/// </summary>
		public Not(Expression predicate)
			: base(OperatorType.Not, OperatorArity.Unary, ExpressionTypes.Boolean, predicate)
		{
			if (predicate == null) throw new ArgumentNullException("predicate");
			// A Number property, for example, is rejected; an Equals node passes, since
			// LogicalExpression gives it Boolean type.
			if (predicate.ExpressionType != filters.ExpressionType.Boolean) throw new FilterException(SR.GetString("ErrorBooleanExpressionExpected"));
		}

		/// <summary>
		/// Expression representing the primary expression.
		/// </summary>
		public Expression Predicate
		{
			get {return Operands[0];}
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				if (value.ExpressionType != filters.ExpressionType.Boolean) throw new FilterException(SR.GetString("ErrorBooleanExpressionExpected"));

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
				// Returns this node's own Operands only under an OperatorExpression; under a View,
				// Form or Condition it is null.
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
