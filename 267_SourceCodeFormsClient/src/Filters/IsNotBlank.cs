namespace SourceCode.Forms.Client.Filters
{
   /// <summary>
   /// Provides the ability to pass IsNotBlank predicate in filters
   /// </summary>
   public class IsNotBlank : LogicalExpression
   {
      /// <summary>
      /// Constructs a new IsNotBlank expression. It can be used to pass IsNotBlank predicate to a filter.
      /// </summary>
      public IsNotBlank()
         : base(OperatorType.IsNotBlank, OperatorArity.Unary, Expression.ExpressionTypes.All)
      {
      }

      /// <summary>
      /// Constructs a new IsNotBlank expression. It can be used to pass IsNotBlank predicate to a filter.
      /// </summary>
      /// <paramref name="property" >The property</paramref>
      /// <exception cref="System.ArgumentNullException">System.ArgumentNullException is thrown if the <paramref >value</paramref> is null.</exception>
      public IsNotBlank(PropertyExpression property)
         : base(OperatorType.IsNotBlank, OperatorArity.Unary, Expression.ExpressionTypes.All, property)
      { }

      /// <summary>
      /// Gets/sets the property
      /// </summary>
      /// <exception cref="System.ArgumentNullException">System.ArgumentNullException is thrown if the <paramref >value</paramref> is null.</exception>
      public PropertyExpression Property
      {
         get
         {
            // The cast depends on slot 0 being filled only through the typed constructor or this
            // setter.
            return (PropertyExpression)Operands[0];
         }
         set
         {
            // Null is rejected, while the property's expression type is not checked.
            ThrowHelper.CheckNull<PropertyExpression>("value", value);
            // Overwrites the single operand of this unary expression.
            Operands[0] = value;
         }
      }
   }
}
