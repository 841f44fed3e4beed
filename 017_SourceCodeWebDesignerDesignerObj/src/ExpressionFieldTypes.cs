namespace SourceCode.WebDesigner.Designer.ObjectModel;

/// <summary>
/// Defines the different types of field values that can potentially
/// be stored within a compiled expression instance.
/// </summary>
public enum ExpressionFieldTypes
{
  /// <summary>
  /// An operator that can perform some operation in between other fields.
  /// </summary>
  Operator,
  /// <summary>
  /// Literal value that is entered without context.
  /// </summary>
  Text,
  /// <summary>
  /// Typically used to define a reference that is to be resolved as part oif a larger contextual
  /// result.
  /// </summary>
  Template
}
