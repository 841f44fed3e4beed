using System.Collections.Generic;

namespace SourceCode.Forms.Client.Filters
{
   /// <summary>
   /// Provides the ability to pass bitwise negation predicate in filters.
   /// </summary>
   public class BitwiseNot : LogicalExpression
   {
      /// <summary>
      /// Constructs a new BitwiseNot expression. It can be used to pass a bitwise negation predicate to a filter.
      /// </summary>
      public BitwiseNot()
         : base(OperatorType.BitwiseNot, OperatorArity.Variadic, ExpressionTypes.Number)
      { }

      /// <summary>
      /// Constructs a new BitwiseNot expression. It can be used to pass a bitwise negation predicate to a filter.
      /// </summary>
      /// <paramref name="predicates" >An array containing the predicates</paramref>
      public BitwiseNot(params Expression[] predicates)
         : base(OperatorType.BitwiseNot, OperatorArity.Variadic, ExpressionTypes.Number, predicates)
      { }

      /// <summary>
      /// The collection of predicates.
      /// </summary>
      public IList<Expression> Predicates
      {
         get
         {
            // Returns the live operand list, so items added here skip any type check a constructor
            // would do.
            return Operands;
         }
      }
   }
}
