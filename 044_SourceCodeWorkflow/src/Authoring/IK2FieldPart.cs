namespace SourceCode.Workflow.Authoring
{
  /// <summary>
  /// Field Part interface
  /// </summary>
  public interface IK2FieldPart
  {
    /// <summary>
    /// Text of the String value, converted into XPath for example data, and the actual name for the instance created.
    /// </summary>
    string Text { get; }

    /// <summary>
    /// K2Field that is being used at Runtime. Does not resolve to names, but resolves to XPath Expressions.
    /// </summary>
    K2Field K2Field { get; }

    /// <summary>
    /// The value for the ValueType. This will be used if K2Field is null.
    /// </summary>
    object Value { get; set; }

    /// <summary>
    /// Contains formatting options for the Value.
    /// </summary>
    string FormattingOptions { get; set; }

    /// <summary>
    /// Allows designtime to override the resolve Value back to a name, instead of using XPath expressions.
    /// </summary>
    string DesignTimeValue { get; }
  }
}
