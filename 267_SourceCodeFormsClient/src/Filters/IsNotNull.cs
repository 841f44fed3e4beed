namespace SourceCode.Forms.Client.Filters
{
   /// <summary>
   /// Provides the ability to pass IsNotNull predicate in filters
   /// </summary>
   public class IsNotNull : LogicalExpression
   {
      /// <summary>
      /// Constructs a new IsNotNull expression. It can be used to pass in IsNotNull predicate to a filter.
      /// </summary>
      public IsNotNull()
         : base(OperatorType.IsNotNull, OperatorArity.Unary, Expression.ExpressionTypes.All)
      {
      }

      /// <summary>
      /// Constructs a new IsNotNull expression. It can be used to pass in IsNotNull predicate to a filter.
      /// </summary>
      /// <paramref name="property" >The property</paramref>
      /// <exception cref="System.ArgumentNullException">System.ArgumentNullException is thrown if the <paramref >value</paramref> is null.</exception>
      public IsNotNull(PropertyExpression property)
         : base(OperatorType.IsNotNull, OperatorArity.Unary, Expression.ExpressionTypes.All, property)
      { }

      /// <summary>
      /// Gets/sets the property
      /// </summary>
      /// <exception cref="System.ArgumentNullException">System.ArgumentNullException is thrown if the <paramref >value</paramref> is null.</exception>
      public PropertyExpression Property
      {
         get
         {
            // The cast relies on slot 0 being set only through the typed constructor or setter.
            return (PropertyExpression)Operands[0];
         }
         set
         {
            // Null is rejected; no check is made on the property's expression type.
            ThrowHelper.CheckNull<PropertyExpression>("value", value);
            // Overwrites the only operand of this unary expression.
            Operands[0] = value;
         }
      }
   }
}
