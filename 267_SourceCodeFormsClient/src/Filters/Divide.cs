using System;

namespace SourceCode.Forms.Client.Filters
{
   /// <summary>
   /// Provides the ability to pass binary division expressions to filters.
   /// </summary>
   public class Divide : OperatorExpression
   {
      /// <summary>
      /// Constructs the Divide object. It can be used to pass in binary division expression to a filter.
      /// </summary>
      public Divide()
         : base(OperatorType.Divide, OperatorArity.Binary, ExpressionType.Number, ExpressionTypes.Number)
      { }

      /// <summary>
      /// Constructs the Divide object. It can be used to pass in binary division expression to a filter.
      /// The division expression is defined as a binary operator expression composed by the division of the two given expressions. (Expression = Dividend / Divisor.)
      /// </summary>
      /// <paramref name="dividend" >The dividend</paramref>
      /// <paramref name="divisor" >The divisor</paramref>
      /// <exception cref="System.ArgumentNullException">System.ArgumentNullException is thrown if the <paramref>dividend</paramref> or <paramref>divisor</paramref> is null.</exception>
      public Divide(Expression dividend, Expression divisor)
         : base(OperatorType.Divide, OperatorArity.Binary, ExpressionType.Number, ExpressionTypes.Number, dividend, divisor)
      { }

      /// <summary>
      /// Gets/sets the dividend
      /// </summary>
      /// <exception cref="FilterException">FilterException is thrown if the <paramref >value</paramref> type is not a 'number' expression.</exception>
      /// <exception cref="System.ArgumentNullException">System.ArgumentNullException is thrown if the <paramref >value</paramref> is null.</exception>
      public Expression Dividend
      {
         get
         {
            return Operands[0];
         }
         set
         {
            ThrowHelper.CheckNull<Expression>("value", value);
            // Only Number is accepted, so a DateTime dividend is rejected with FilterException.
            if (value.ExpressionType != ExpressionType.Number)
               throw new FilterException(SR.GetString("ErrorNumberExpressionExpected"));

            // Stored only after the null and Number checks succeed.
            Operands[0] = value;
         }
      }

      /// <summary>
      /// Gets/sets the divisor
      /// </summary>
      /// <exception cref="FilterException">FilterException is thrown if the <paramref >value</paramref> type is not a 'number' expression.</exception>
      /// <exception cref="System.ArgumentNullException">System.ArgumentNullException is thrown if the <paramref >value</paramref> is null.</exception>
      public Expression Divisor
      {
         get
         {
            return Operands[1];
         }
         set
         {
            ThrowHelper.CheckNull<Expression>("value", value);
            // The divisor must also be a Number; no check is made for a zero value.
            if (value.ExpressionType != ExpressionType.Number)
               throw new FilterException(SR.GetString("ErrorNumberExpressionExpected"));

            // Written only once the value is non-null and a Number.
            Operands[1] = value;
         }
      }
   }
}
