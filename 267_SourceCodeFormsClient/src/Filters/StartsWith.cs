namespace SourceCode.Forms.Client.Filters
{
   /// <summary>
   /// Provides the ability to pass 'starts with' predicate in filters.
   /// </summary>
   public class StartsWith : LogicalExpression
   {
      /// <summary>
      /// Constructs a new StartsWith expression. It can be used to pass a 'starts with' predicate to a filter.
      /// </summary>
      public StartsWith()
         : base(OperatorType.StartsWith, OperatorArity.Binary, ExpressionTypes.Text)
      { }

      /// <summary>
      /// Constructs a new StartsWith expression. It can be used to pass 'starts with' predicate to a filter.
      /// </summary>
      /// <param name="text" >The text parameter</param>
      /// <param name="pattern" >The 'starts with' pattern</param>
      /// <exception cref="System.ArgumentNullException">System.ArgumentNullException is thrown if the <paramref>text</paramref> or <paramref>pattern</paramref> is null.</exception>
      public StartsWith(Expression text, Expression pattern)
         : base(OperatorType.StartsWith, OperatorArity.Binary, ExpressionTypes.Text, text, pattern)
      { }

      /// <summary>
      /// Gets/sets the text parameter
      /// </summary>
      /// <exception cref="System.ArgumentNullException">System.ArgumentNullException is thrown if the <paramref >value</paramref> is null.</exception>
      /// <exception cref="FilterException">FilterException is thrown if the <paramref >value</paramref> type is not a text expression.</exception>
      public Expression Text
      {
         get
         {
            return Operands[0];
         }
         set
         {
            ThrowHelper.CheckNull<Expression>("value", value);
            // Only text expressions are accepted; any other type raises FilterException, and null
            // is caught first.
            if (value.ExpressionType != ExpressionType.Text)
               throw new FilterException(SR.GetString("ErrorTextExpressionExpected"));

            // Stored only after the null and text checks pass.
            Operands[0] = value;
         }
      }

      /// <summary>
      /// Gets/sets the pattern
      /// </summary>
      /// <exception cref="System.ArgumentNullException">System.ArgumentNullException is thrown if the <paramref >value</paramref> is null.</exception>
      /// <exception cref="FilterException">FilterException is thrown if the <paramref >value</paramref> type is not a text expression.</exception>
      public Expression Pattern
      {
         get
         {
            return Operands[1];
         }
         set
         {
            ThrowHelper.CheckNull<Expression>("value", value);
            // The pattern must also be text, matching the rule for the text operand.
            if (value.ExpressionType != ExpressionType.Text)
               throw new FilterException(SR.GetString("ErrorTextExpressionExpected"));

            // Written only once the value is non-null and text.
            Operands[1] = value;
         }
      }
   }
}
