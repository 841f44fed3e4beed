namespace SourceCode.Forms.Client.Filters
{
   /// <summary>
   /// Provides the ability to pass IsNull predicate in filters
   /// </summary>
   public class IsNull : LogicalExpression
   {
      /// <summary>
      /// Constructs a new IsNull expression. It can be used to pass IsNull predicate to a filter.
      /// </summary>
      public IsNull()
         : base(OperatorType.IsNull, OperatorArity.Unary, Expression.ExpressionTypes.All)
      {
      }

      /// <summary>
      /// Constructs a new IsNull expression. It can be used to pass IsNull predicate to a filter.
      /// </summary>
      /// <paramref name="property" >The property</paramref>
      /// <exception cref="System.ArgumentNullException">System.ArgumentNullException is thrown if the <paramref>property</paramref> is null.</exception>
      public IsNull(PropertyExpression property)
         : base(OperatorType.IsNull, OperatorArity.Unary, Expression.ExpressionTypes.All, property)
      { }

      /// <summary>
      /// Gets/sets the property
      /// </summary>
      /// <exception cref="System.ArgumentNullException">System.ArgumentNullException is thrown if the <paramref >value</paramref> is null.</exception>
      public PropertyExpression Property
      {
         get
         {
            // The cast assumes slot 0 holds a PropertyExpression, which the typed constructor and
            // setter both ensure.
            return (PropertyExpression)Operands[0];
         }
         set
         {
            // Null is rejected here; any property expression is accepted regardless of its type.
            ThrowHelper.CheckNull<PropertyExpression>("value", value);
            // Replaces the single operand of this unary expression.
            Operands[0] = value;
         }
      }

   }
}
