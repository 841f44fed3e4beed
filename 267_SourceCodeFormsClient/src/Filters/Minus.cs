using System;

namespace SourceCode.Forms.Client.Filters
{
   /// <summary>
   /// Provides the ability to pass binary subtraction expressions to filters.
   /// </summary>
   public class Minus : OperatorExpression
   {
      /// <summary>
      /// Constructs a Minus object. It can be used to pass in binary subtraction expression to a filter.
      /// </summary>
      public Minus()
         : base(OperatorType.Minus, OperatorArity.Binary, ExpressionTypes.Number)
      { }

      /// <summary>
      /// Constructs a Minus object. It can be used to pass in binary subtraction expression to a filter.
      /// The subtraction expression is defined as a binary operator expression composed by the subtraction of the two given expressions.(Expression = Left - Right.))
      /// </summary>
      /// <paramref name="left" >The parameter or field expression of type 'Number' or 'DateTime'</paramref>
      /// <paramref name="right" >The parameter or field expression of type 'Number' or 'DateTime'</paramref>
      /// <exception cref="System.ArgumentNullException">System.ArgumentNullException is thrown if the <paramref>left</paramref> or <paramref>right</paramref> is null.</exception>
      public Minus(Expression left, Expression right)
         : base(OperatorType.Minus, OperatorArity.Binary, ExpressionTypes.Number | ExpressionTypes.DateTime, left, right)
      {
         // The result takes the operands' shared type; unequal types throw a plain Exception
         // rather than a FilterException.
         if (left.ExpressionType == right.ExpressionType)
            ExpressionType = left.ExpressionType;
         else
            throw new Exception(SR.GetString("ErrorSameExpressionTypeExpected"));

      }

      /// <summary>
      /// Gets/sets the left operand
      /// </summary>
      /// <exception cref="FilterException">FilterException is thrown if the <paramref >value</paramref> type is not 'number' or 'datetime'.</exception>
      /// <exception cref="System.ArgumentNullException">System.ArgumentNullException is thrown if the <paramref >value</paramref> is null.</exception>
      public Expression Left
      {
         get
         {
            return Operands[0];
         }
         set
         {
            ThrowHelper.CheckNull<Expression>("value", value);
            // Each side must be Number or DateTime, and must match the other side once it is set.
            if (value.ExpressionType != ExpressionType.Number && value.ExpressionType != ExpressionType.DateTime)
               throw new FilterException(SR.GetString("ErrorWrongExpressionType", "DateTime|Number", value.ExpressionType));
            if ((Operands[1] != null) && (value.ExpressionType != Operands[1].ExpressionType))
               throw new FilterException(SR.GetString("ErrorSameExpressionTypeExpected"));

            // The result type is the type both operands share.
            ExpressionType = value.ExpressionType;
            Operands[0] = value;

         }
      }

      /// <summary>
      /// Gets/sets the right operand
      /// </summary>
      /// <exception cref="FilterException">FilterException is thrown if the <paramref >value</paramref> type is not 'number' or 'datetime'.</exception>
      /// <exception cref="System.ArgumentNullException">System.ArgumentNullException is thrown if the <paramref >value</paramref> is null.</exception>
      public Expression Right
      {
         get
         {
            return Operands[1];
         }
         set
         {
            ThrowHelper.CheckNull<Expression>("value", value);
            if (value.ExpressionType != ExpressionType.Number && value.ExpressionType != ExpressionType.DateTime)
               throw new FilterException(SR.GetString("ErrorWrongExpressionType", "DateTime|Number", value.ExpressionType));
            if ((Operands[0] != null) && (value.ExpressionType != Operands[0].ExpressionType))
               throw new FilterException(SR.GetString("ErrorSameExpressionTypeExpected"));

            // As with the left setter, the result type is the type both operands share.
            ExpressionType = value.ExpressionType;
            Operands[1] = value;
         }
      }
   }
}
