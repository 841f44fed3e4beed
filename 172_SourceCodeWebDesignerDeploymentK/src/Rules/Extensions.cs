namespace SourceCode.WebDesigner.Deployment.K2Process.Rules
{
  using SourceCode.Workflow.Authoring;

  /// <summary>
  /// Helpers/extensions for rule handling
  /// </summary>
  public static class Extensions
  {
    /// <summary>
    /// Converts a field part to a K2Field.  This is used when parsing configured rules in certain places
    /// which requires expressions (K2Field) instead of a expression part.
    /// </summary>
    /// <param name="fieldPart">The field part.</param>
    /// <param name="isList">True to wrap as a list field, otherwise false.</param>
    public static K2Field WrapInK2Field(this K2FieldPart fieldPart, bool isList = false)
    {
      // The field holds exactly one part, so a single part can be passed where a whole expression
      // is required.
      K2Field retVal = new K2Field();
      retVal.Parts.Add(fieldPart);
      retVal.IsList = isList;
      return retVal;
    }

    /// <summary>
    /// Determines whether the specified string is a valid mertric compare operator.
    /// </summary>
    /// <param name="comparisonOperator">The comparisonOperator.</param>
    public static bool IsDefinedComparisonOperator(this string comparisonOperator)
    {
      // Matching is ordinal and exact, so "==", "!=" or operators with surrounding spaces return
      // false, and a null string also returns false.
      switch (comparisonOperator)
      {
        case "=":
          return true;
        case "<":
          return true;
        case "<=":
          return true;
        case ">":
          return true;
        // "<>" is the only not-equal form accepted.
        case "<>":
          return true;
        case ">=":
          return true;
        default:
          return false;
      }
    }
  }
}
