namespace SourceCode.Forms.Client.Filters
{
   /// <summary>
   /// Provides the ability to pass 'greater than' comparison predicate in filters.
   /// </summary>
   public class GreaterThan : LogicalExpression
   {
      /// <summary>
      /// Constructs a new GreaterThan expression. It can be used to pass 'greater than' comparison predicate to a filter.
      /// </summary>
      public GreaterThan()
         : base(OperatorType.GreaterThan, OperatorArity.Binary, Expression.ExpressionTypes.All)
      {
      }

      /// <summary>
      /// Constructs a new GreaterThan expression. It can be used to pass 'greater than' comparison predicate to a filter.
      /// </summary>
      /// <param name="left" >The left operand</param>
      /// <param name="right" >The right operand</param>
      public GreaterThan(Expression left, Expression right)
         : base(OperatorType.GreaterThan, OperatorArity.Binary, Expression.ExpressionTypes.All, left, right)
      { }

      /// <summary>
      /// Gets/sets the left operand
      /// </summary>
      /// <exception cref="FilterException">FilterException is thrown if the <paramref >value</paramref> type differs from the type of the right operand.</exception>
      /// <exception cref="System.ArgumentNullException">System.ArgumentNullException is thrown if the <paramref >value</paramref> is null.</exception>
      public Expression Left
      {
         get
         {
            // Index 0 is the left operand, index 1 the right.
            return Operands[0];
         }
         set
         {
            ThrowHelper.CheckNull<Expression>("value", value);
            // Compared only when a right operand exists, so the first side set on an empty
            // expression decides the shared type.
            if ((Operands[1] != null) && (value.ExpressionType != Operands[1].ExpressionType))
               throw new FilterException(SR.GetString("ErrorSameExpressionTypeExpected"));

            // Stored only after both checks pass, so a rejected value keeps the earlier left
            // operand.
            Operands[0] = value;
         }
      }

      /// <summary>
      /// Gets/sets the right operand
      /// </summary>
      /// <exception cref="FilterException">FilterException is thrown if the <paramref >value</paramref> type differs from the type of the left operand.</exception>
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
            // While the left is unset any non-null type is accepted, and the left must then match
            // it.
            if ((Operands[0] != null) && (value.ExpressionType != Operands[0].ExpressionType))
               throw new FilterException(SR.GetString("ErrorSameExpressionTypeExpected"));

            // Reached only when the value is non-null and matches any left operand's type.
            Operands[1] = value;
         }
      }
   }
}
