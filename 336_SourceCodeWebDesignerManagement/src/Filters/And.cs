using System;
using System.Collections.Generic;

namespace SourceCode.WebDesigner.Management.Filters
{
	/// <summary>Represents an expression that evalutes to true when all operands evaluate to true.</summary>
	public class And : LogicalExpression
	{
		/// <summary>This constructor is reserved for internal use only.</summary>
		public And()
			: base(OperatorType.And, OperatorArity.Variadic, Expression.ExpressionTypes.Boolean)
		{
		}

		/// <summary>
		/// Predicates are not type-checked here beyond what the base does with the Boolean operand
		/// constraint.
		/// </summary>
		public And(params Expression[] predicates)
			: base(OperatorType.And, OperatorArity.Variadic, Expression.ExpressionTypes.Boolean, predicates)
		{
		}

		// Properties
		/// <summary>Gets the collection of predicates of this <see cref="And"/>.</summary>
		/// <value>An IList<Expression> as a collection of predicates.</value>
		public IList<Expression> Predicates
		{
			// Returns the live operand list, so changes to it change this expression.
			get { return this.Operands; }
		}
	}
}
