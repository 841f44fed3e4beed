using System.Collections.Generic;

namespace SourceCode.Forms.Client.Filters
{
   /// <summary>
   /// Provides the ability to pass multiplication expressions to filters.
   /// </summary>
   public class Multiply : OperatorExpression
   {
      /// <summary>
      /// Constructs a Multiply object. It can be used to pass in variadic multiplication expression to a filter.
      /// </summary>
      public Multiply()
         : base(OperatorType.Multiply, OperatorArity.Variadic, ExpressionType.Number, ExpressionTypes.Number)
      { }

      /// <summary>
      /// Constructs the Multiply object. It can be used to pass in variadic multiplication expression to a filter.
      /// </summary>
      /// <paramref name="operands" >An array containing either a field or a parameter expression of type 'Number.'</paramref>
      public Multiply(Expression[] operands)
         : base(OperatorType.Multiply, OperatorArity.Variadic, ExpressionType.Number, ExpressionTypes.Number, operands)
      { }

      /// <summary>
      /// Gets the list of operands for multiplication.
      /// </summary>
      public IList<Expression> Items
      {
         get
         {
            // Returns the live operand list; operands added through it are not checked here.
            return Operands;
         }
      }
   }
}
