using System.Collections.Generic;

namespace SourceCode.Forms.Client.Filters
{
   /// <summary>
   /// Provides the ability to pass bitwise exclusive disjunction predicate in filters.
   /// </summary>
   public class BitwiseExclusiveOr : LogicalExpression
   {
      /// <summary>
      /// Constructs a new BitwiseExclusiveOr expression. It can be used to pass a bitwise exclusive disjunction predicate to a filter.
      /// </summary>
      public BitwiseExclusiveOr()
         : base(OperatorType.BitwiseExclusiveOr, OperatorArity.Variadic, ExpressionTypes.Number)
      { }

      /// <summary>
      /// Constructs a new BitwiseExclusiveOr expression. It can be used to pass a bitwise exclusive disjunction predicate to a filter.
      /// </summary>
      /// <paramref name="predicates" >An array containing the predicates</paramref>
      public BitwiseExclusiveOr(params LogicalExpression[] predicates)
         : base(OperatorType.BitwiseExclusiveOr, OperatorArity.Variadic, ExpressionTypes.Number, predicates)
      { }

      /// <summary>
      /// The collection of predicates.
      /// </summary>
      public IList<Expression> Predicates
      {
         get
         {
            // Returns the operand list directly, so predicates added or removed here bypass any
            // check in this class.
            return Operands;
         }
      }
   }
}
