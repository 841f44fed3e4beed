namespace SourceCode.Forms.Client.Filters
{
   /// <summary>
   /// Provides the ability to pass 'greater than or equal to' comparison predicate in filters.
   /// </summary>
   public class GreaterThanEquals : LogicalExpression
   {
      /// <summary>
      /// Constructs a new GreaterThanEquals expression. It can be used to pass 'greater than or equal to' comparison predicate to a filter.
      /// </summary>
      public GreaterThanEquals()
         : base(OperatorType.GreaterThanEquals, OperatorArity.Binary, Expression.ExpressionTypes.All)
      {
      }

      /// <summary>
      /// Constructs a new GreaterThanEquals expression. It can be used to pass 'greater than or equal to' comparison predicate to a filter.
      /// </summary>
      /// <paramref name="left" >The left operand</paramref>
      /// <paramref name="right" >The right operand</paramref>
      /// <exception cref="System.ArgumentNullException">System.ArgumentNullException is thrown if the <paramref>left</paramref> or <paramref>right</paramref> is null.</exception>
      public GreaterThanEquals(Expression left, Expression right)
         : base(OperatorType.GreaterThanEquals, OperatorArity.Binary, Expression.ExpressionTypes.All, left, right)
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
            // Operands[0] is the left side and Operands[1] the right, the order the two-argument
            // constructor passes them in.
            return Operands[0];
         }
         set
         {
            ThrowHelper.CheckNull<Expression>("value", value);
            // Types are compared only when a right operand is present, so on an empty expression
            // whichever side is set first fixes the type.
            if ((Operands[1] != null) && (value.ExpressionType != Operands[1].ExpressionType))
               throw new FilterException(SR.GetString("ErrorSameExpressionTypeExpected"));

            // Written only after both checks succeed, so a failed assignment leaves the existing
            // left operand untouched.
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
            // If the left operand is still unset, any non-null type is taken and becomes the type
            // the left must later have.
            if ((Operands[0] != null) && (value.ExpressionType != Operands[0].ExpressionType))
               throw new FilterException(SR.GetString("ErrorSameExpressionTypeExpected"));

            // Stored only when non-null and matching the type of any left operand already in
            // place.
            Operands[1] = value;
         }
      }
   }
}
