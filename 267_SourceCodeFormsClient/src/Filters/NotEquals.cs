namespace SourceCode.Forms.Client.Filters
{
   /// <summary>
   /// Provides the ability to pass inequality comparison predicate in filters.
   /// </summary>
   public class NotEquals : LogicalExpression
   {
      /// <summary>
      /// Constructs a new NotEquals expression. It can be used to pass NotEquals comparison predicate to a filter.
      /// </summary>
      public NotEquals()
         : base(OperatorType.NotEquals, OperatorArity.Binary, Expression.ExpressionTypes.All)
      {
      }

      /// <summary>
      /// Constructs a new NotEquals expression. It can be used to pass NotEquals comparison predicate to a filter.
      /// </summary>
      /// <paramref name="left" >The left operand</paramref>
      /// <paramref name="right" >The right operand</paramref>
      /// <exception cref="System.ArgumentNullException">System.ArgumentNullException is thrown if the <paramref>left</paramref> or <paramref>right</paramref> is null.</exception>
      public NotEquals(Expression left, Expression right)
         : base(OperatorType.NotEquals, OperatorArity.Binary, Expression.ExpressionTypes.All, left, right)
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
            // Slot 0 is the left operand and slot 1 the right, matching the order given to the
            // base constructor.
            return Operands[0];
         }
         set
         {
            ThrowHelper.CheckNull<Expression>("value", value);
            // The type check applies only once the right operand exists, so the first operand set
            // on an empty expression decides the shared type.
            if ((Operands[1] != null) && (value.ExpressionType != Operands[1].ExpressionType))
               throw new FilterException(SR.GetString("ErrorSameExpressionTypeExpected"));

            // Stored only after both checks pass; a rejected value keeps the old left operand.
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
            // With no left operand yet, any non-null type is accepted here and the left must later
            // match it.
            if ((Operands[0] != null) && (value.ExpressionType != Operands[0].ExpressionType))
               throw new FilterException(SR.GetString("ErrorSameExpressionTypeExpected"));

            // Reached only for a non-null value whose type equals that of any left operand already
            // set.
            Operands[1] = value;
         }
      }
   }
}
