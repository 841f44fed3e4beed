namespace SourceCode.Forms.Client.Filters
{
   /// <summary>
   /// Provides the ability to pass IsBlank predicate in filters
   /// </summary>
   public class IsBlank : LogicalExpression
   {
      /// <summary>
      /// Constructs a new IsBlank expression. It can be used to pass IsBlank predicate to a filter.
      /// </summary>
      public IsBlank()
         : base(OperatorType.IsBlank, OperatorArity.Unary, Expression.ExpressionTypes.All)
      {
      }

      /// <summary>
      /// Constructs a new IsBlank expression. It can be used to pass IsBlank predicate to a filter.
      /// </summary>
      /// <paramref name="property" >The property</paramref>
      /// <exception cref="System.ArgumentNullException">System.ArgumentNullException is thrown if the <paramref >value</paramref> is null.</exception>
      public IsBlank(PropertyExpression property)
         : base(OperatorType.IsBlank, OperatorArity.Unary, Expression.ExpressionTypes.All, property)
      { }

      /// <summary>
      /// Gets/sets the property
      /// </summary>
      /// <exception cref="System.ArgumentNullException">System.ArgumentNullException is thrown if the <paramref >value</paramref> is null.</exception>
      public PropertyExpression Property
      {
         get
         {
            // The cast assumes slot 0 holds a PropertyExpression, as the typed constructor and
            // setter guarantee.
            return (PropertyExpression)Operands[0];
         }
         set
         {
            // Null is rejected; the property's expression type is not checked here.
            ThrowHelper.CheckNull<PropertyExpression>("value", value);
            // Replaces the one operand this unary expression holds.
            Operands[0] = value;
         }
      }
   }
}
