namespace SourceCode.Forms.Client.Filters
{
   /// <summary>
   /// Provides the ability to pass equality comparison predicates in filters.
   /// </summary>
   public class Equals : LogicalExpression
   {
      /// <summary>
      /// Constructs a new Equals expression. It can be used to pass equality comparison predicate to a filter.
      /// </summary>
      public Equals()
         : base(OperatorType.Equals, OperatorArity.Binary, Expression.ExpressionTypes.All)
      {
      }

      /// <summary>
      /// Constructs a new Equals expression. It can be used to pass equality comparison predicate to a filter.
      /// </summary>
      /// <paramref name="left" >The left operand</paramref>
      /// <paramref name="right" >The right operand</paramref>
      /// <exception cref="System.ArgumentNullException">System.ArgumentNullException is thrown if the <paramref>left</paramref> or <paramref>right</paramref> is null.</exception>
      public Equals(Expression left, Expression right)
         : base(OperatorType.Equals, OperatorArity.Binary, Expression.ExpressionTypes.All, left, right)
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
            // Index 0 holds the left operand and index 1 the right; the other accessors rely on
            // this order.
            return Operands[0];
         }
         set
         {
            ThrowHelper.CheckNull<Expression>("value", value);
            // The type check runs only once the right operand is set, so on an empty expression
            // the first operand assigned fixes the type the other must match.
            if ((Operands[1] != null) && (value.ExpressionType != Operands[1].ExpressionType))
               throw new FilterException(SR.GetString("ErrorSameExpressionTypeExpected"));

            // Assigned only after both checks pass, so a rejected value leaves the previous left
            // operand in place.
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
            // Mirrors the left setter: with no left operand yet, any non-null type is accepted and
            // becomes the type the left must match.
            if ((Operands[0] != null) && (value.ExpressionType != Operands[0].ExpressionType))
               throw new FilterException(SR.GetString("ErrorSameExpressionTypeExpected"));

            // Reached only when the value is non-null and agrees in type with any left operand
            // present.
            Operands[1] = value;
         }
      }
   }
}
