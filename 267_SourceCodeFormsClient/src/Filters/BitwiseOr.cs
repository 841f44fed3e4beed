using System.Collections.Generic;

namespace SourceCode.Forms.Client.Filters
{
   /// <summary>
   /// Provides the ability to pass bitwise disjunction predicate in filters.
   /// </summary>
   public class BitwiseOr : LogicalExpression
   {
      /// <summary>
      /// Constructs a new BitwiseOr expression. It can be used to pass a bitwise disjunction predicate to a filter.
      /// </summary>
      public BitwiseOr()
         : base(OperatorType.BitwiseOr, OperatorArity.Variadic, ExpressionTypes.Number)
      { }

      /// <summary>
      /// Constructs a new BitwiseOr expression. It can be used to pass a bitwise disjunction predicate to a filter.
      /// </summary>
      /// <paramref name="predicates" >An array containing the predicates</paramref>
      public BitwiseOr(params LogicalExpression[] predicates)
         : base(OperatorType.BitwiseOr, OperatorArity.Variadic, ExpressionTypes.Number, predicates)
      { }

      /// <summary>
      /// The collection of predicates.
      /// </summary>
      public IList<Expression> Predicates
      {
         get
         {
            // Returns the live operand list itself, so predicates added here are not type checked
            // in this class.
            return Operands;
         }
      }
   }
}
