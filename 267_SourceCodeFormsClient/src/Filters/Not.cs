namespace SourceCode.Forms.Client.Filters
{
   /// <summary>
   /// Provides the ability to pass logical negation predicate in filters.
   /// </summary>
   public class Not : LogicalExpression
   {
      /// <summary>
      /// Construsts an empty Not object.
      /// </summary>
      internal Not()
         : base(OperatorType.Not, OperatorArity.Unary, Expression.ExpressionTypes.Boolean, (Expression[])null)
      { }

      /// <summary>
      /// Constructs a new Not expression. It can be used to pass a logical negation predicate to a filter.
      /// </summary>
      /// <paramref name="predicate" >The predicate expression</paramref>
      /// <exception cref="System.ArgumentNullException">System.ArgumentNullException is thrown if the <paramref >predicate</paramref> is null.</exception>
      public Not(Expression predicate)
         : base(OperatorType.Not, OperatorArity.Unary, Expression.ExpressionTypes.Boolean, predicate)
      {
         // This check runs after the base constructor has already received the predicate.
         ThrowHelper.CheckNull<Expression>("predicate", predicate);

         // Only a Boolean operand may be negated; any other type is rejected with FilterException.
         if (predicate.ExpressionType != ExpressionType.Boolean)
            throw new FilterException(SR.GetString("ErrorBooleanExpressionExpected"));
      }

      /// <summary>
      /// Gets/sets the operand of the logical negation expression.
      /// </summary>
      /// <exception cref="FilterException">FilterException is thrown if the <paramref >value</paramref> type is not a Boolean.</exception>
      /// <exception cref="System.ArgumentNullException">System.ArgumentNullException is thrown if the <paramref >value</paramref> is null.</exception>
      public Expression Predicate
      {
         get
         {
            return Operands[0];
         }
         set
         {
            ThrowHelper.CheckNull<Expression>("value", value);
            // The same Boolean rule as the constructor, so a predicate set later cannot break it.
            if (value.ExpressionType != ExpressionType.Boolean)
               throw new FilterException(SR.GetString("ErrorBooleanExpressionExpected"));

            // Stored only once the value is non-null and Boolean, leaving the old predicate on
            // failure.
            Operands[0] = value;
         }
      }
   }
}
