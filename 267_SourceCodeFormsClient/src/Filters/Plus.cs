using System;
using System.Collections.Generic;

namespace SourceCode.Forms.Client.Filters
{
   /// <summary>
   /// Provides the ability to pass fields or parameters of type 'Number' or 'DateTime' into an additon expression.
   /// </summary>
   public class Plus : OperatorExpression
   {
      /// <summary>
      /// Constructs a new Plus object. It can be used to pass a binary additon expression to a filter.
      /// </summary>
      public Plus()
         : base(OperatorType.Plus, OperatorArity.Binary, ExpressionTypes.Number | ExpressionTypes.DateTime)
      { }

      /// <summary>
      /// Constructs a new Plus object. It can be used to pass an binary addition expression to a filter.
      /// Both operands must have the same expression type.
      /// </summary>
      public Plus(Expression left, Expression right)
         : base(OperatorType.Plus, OperatorArity.Binary, ExpressionTypes.Number | ExpressionTypes.DateTime, left, right)
      {
         // The result takes the shared type of both operands, Number or DateTime; a mismatch
         // throws a plain Exception, not a FilterException.
         if (left.ExpressionType == right.ExpressionType)
            ExpressionType = left.ExpressionType;
         else
            throw new Exception(SR.GetString("ErrorSameExpressionTypeExpected"));
      }
      /// <summary>
      /// Constructs the Plus object. It can be used to pass in variadic additon expression to a filter.
      /// </summary>
      /// <paramref name="operands" >An array containing either a field or a parameter expression of type 'Number.'</paramref>
      public Plus(Expression[] operands)
         : base(OperatorType.Plus, OperatorArity.Variadic, ExpressionTypes.Number | ExpressionTypes.DateTime, operands)
      { }

      /// <summary>
      /// Gets the list of operands for addition.
      /// </summary>
      public IList<Expression> Items
      {
         get
         {
            // Returns the live operand list; items added through it are not type checked here.
            return Operands;
         }
      }
   }
}
