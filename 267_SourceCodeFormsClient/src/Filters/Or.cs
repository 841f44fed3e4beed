using System.Collections.Generic;

namespace SourceCode.Forms.Client.Filters
{
   /// <summary>
   /// Provides the ability to pass logical disjunction predicate in filters.
   /// </summary>
   public class Or : LogicalExpression
   {
      /// <summary>
      /// Constructs a new Or expression. It can be used to pass a logical disjunction predicate to a filter.
      /// </summary>
      public Or()
         : base(OperatorType.Or, OperatorArity.Variadic, ExpressionTypes.Boolean)
      { }

      /// <summary>
      /// Constructs a new Or expression. It can be used to pass a logical disjunction predicate to a filter.
      /// </summary>
      /// <paramref name="predicates" >An array containing the predicates</paramref>
      public Or(params LogicalExpression[] predicates)
         : base(OperatorType.Or, OperatorArity.Variadic, ExpressionTypes.Boolean, predicates)
      { }

      /// <summary>
      /// The collection of predicates.
      /// </summary>
      public IList<Expression> Predicates
      {
         get
         {
            // Returns the live operand list; predicates added through it are not type checked
            // here.
            return Operands;
         }
      }
   }
}
