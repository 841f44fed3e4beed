namespace SourceCode.Forms.Client.Filters
{
   /// <summary>
   /// Provides the ability to pass 'less than or equal to' comparison predicate in filters.
   /// </summary>
   public class LessThanEquals : LogicalExpression
   {
      /// <summary>
      /// Constructs a new LessThanEquals expression. It can be used to pass 'less than or equal to' comparison predicate to a filter.
      /// </summary>
      public LessThanEquals()
         : base(OperatorType.LessThanEquals, OperatorArity.Binary, Expression.ExpressionTypes.All)
      {
      }

      /// <summary>
      /// Constructs a new LessThanEquals expression. It can be used to pass 'less than or equal to' comparison predicate in filters.
      /// </summary>
      /// <param name="left" >The left operand</param>
      /// <param name="right" >The rigt operand</param>
      /// <exception cref="System.ArgumentNullException">System.ArgumentNullException is thrown if the <paramref>left</paramref> or <paramref>right</paramref> is null.</exception>
      public LessThanEquals(Expression left, Expression right)
         : base(OperatorType.LessThanEquals, OperatorArity.Binary, Expression.ExpressionTypes.All, left, right)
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
            // Slot 0 is the left operand and slot 1 the right, the same order the constructor
            // uses.
            return Operands[0];
         }
         set
         {
            ThrowHelper.CheckNull<Expression>("value", value);
            // The check is skipped while the right operand is unset, so the first side assigned on
            // an empty expression fixes the type both must share.
            if ((Operands[1] != null) && (value.ExpressionType != Operands[1].ExpressionType))
               throw new FilterException(SR.GetString("ErrorSameExpressionTypeExpected"));
            
            // Assigned only after both checks pass; a rejected value leaves the prior left operand
            // in place.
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
            // With no left operand yet, any non-null type is accepted and the left must later
            // match it.
            if ((Operands[0] != null) && (value.ExpressionType != Operands[0].ExpressionType))
               throw new FilterException(SR.GetString("ErrorSameExpressionTypeExpected"));

            // Reached only for a non-null value agreeing in type with any existing left operand.
            Operands[1] = value;
         }
      }
   }
}
