namespace SourceCode.Forms.Client.Filters
{
   /// <summary>
   /// Provides the ability to pass 'less than' comparison predicate in filters.
   /// </summary>
   public class LessThan : LogicalExpression
   {
      /// <summary>
      /// Constructs a new LessThan expression. It can be used to pass 'less than' comparison predicate in filters.
      /// </summary>
      public LessThan()
         : base(OperatorType.LessThan, OperatorArity.Binary, Expression.ExpressionTypes.All)
      {
      }

      /// <summary>
      /// Constructs a new LessThan expression. It can be used to pass 'less than' comparison predicate in filters.
      /// </summary>
      /// <paramref name="left" >The left operand</paramref>
      /// <paramref name="right" >The right operand</paramref>
      /// <exception cref="System.ArgumentNullException">System.ArgumentNullException is thrown if the <paramref>left</paramref> or <paramref>right</paramref> is null.</exception>
      public LessThan(Expression left, Expression right)
         : base(OperatorType.LessThan, OperatorArity.Binary, Expression.ExpressionTypes.All, left, right)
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
            // Slot 0 holds the left operand and slot 1 the right.
            return Operands[0];
         }
         set
         {
            ThrowHelper.CheckNull<Expression>("value", value);
            // The check applies only once a right operand exists, so on an empty expression the
            // first side assigned sets the shared type.
            if ((Operands[1] != null) && (value.ExpressionType != Operands[1].ExpressionType))
               throw new FilterException(SR.GetString("ErrorSameExpressionTypeExpected"));

            // Written only after both checks pass; a rejected value leaves the old left operand.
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

            // Reached only for a non-null value matching the type of any left operand present.
            Operands[1] = value;
         }
      }
   }
}
