using System;
using System.Collections.Generic;

namespace SourceCode.WebDesigner.Management.Filters
{
	/// <summary>Represents an expression that evalutes to true when at least one operand is evalulates to true.</summary>
	public class Or : LogicalExpression
	{
		/// <summary>This constructor is reserved for internal use only.</summary>
		public Or()
			: base(OperatorType.Or, OperatorArity.Variadic, Expression.ExpressionTypes.Boolean)
		{
		}

		/// <summary>
		/// Unlike And, which accepts any Expression, this constructor takes only logical
		/// expressions.
		/// </summary>
		public Or(params LogicalExpression[] predicates)
			: base(OperatorType.Or, OperatorArity.Variadic, Expression.ExpressionTypes.Boolean, predicates)
		{
		}


		// Properties
		/// <summary>Gets the collection of predicates that form this <see cref="Or"/>.</summary>
		/// <value>An IList<Expression> as a collection of predicates.</value>
		public IList<Expression> Predicates
		{
			// The live operand list; edits change this Or directly.
			get { return this.Operands; }
		}
	}
}
